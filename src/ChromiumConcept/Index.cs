using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using ChromiumConcept.BusinessLayer;
using ChromiumConcept.BusinessLayer.Constants;
using ChromiumConcept.DataLayer;
using ChromiumConcept.Util;
using log4net;

namespace ChromiumConcept
{
    /// <summary>
    /// The main window: the browser with the page, bound to the FrontEndInteraction bridge.
    /// </summary>
    public class Index : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const string PageFilename = "index.html";

        private readonly ChromiumWebBrowser _browser;

        private readonly FrontEndInteraction _frontEndInteraction;

        public Index()
        {
            Text = Application.ProductName;
            Utils.MainForm = this;
            try
            {
                RegistryManager.CreateMainSubKeys();
            }
            catch (Exception ex)
            {
                // Where the driver is not installed, its registry cannot be prepared.
                Log.Error("Spacedesk registry can not be prepared.", ex);
                MessageBox.Show(SpacedeskErrorMessageConstants.Stopped + ex.GetBaseException().Message, Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Load += (sender, e) => BeginInvoke(new Action(Close));
                return;
            }
            _browser = new ChromiumWebBrowser(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PageFilename))
            {
                Dock = DockStyle.Fill
            };
            _frontEndInteraction = new FrontEndInteraction(_browser, this);
            _browser.RegisterJsObject("frontEndInteraction", _frontEndInteraction);
            _browser.FrameLoadEnd += OnFrameLoadEnd;
            Controls.Add(_browser);
        }

        /// <summary>
        /// Once, at the first page load, tells the page which monitors to arrange in the display
        /// settings.
        /// </summary>
        private void OnFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (!RegistryManager.DisplaySettingsWasSet)
            {
                _frontEndInteraction.ShowDisplaySettingsAlert(RegistryManager.GetActiveMonitorsNamesInExtendedGroup().ToList());
                RegistryManager.DisplaySettingsWasSet = true;
            }
        }
    }
}
