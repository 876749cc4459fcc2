using System;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using ChromiumConcept.BusinessLayer.Constants;
using ChromiumConcept.BusinessLayer.Helpers;

namespace ChromiumConcept.Util
{
    /// <summary>
    /// Program-wide state and actions on the main window.
    /// </summary>
    public static class Utils
    {
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(30);

        private static Form _progressForm;

        public static Form MainForm { get; set; }

        /// <summary>
        /// Whether the identity windows are to be shown.
        /// </summary>
        public static bool ShowIdSplash { get; set; }

        /// <summary>
        /// True shows a small modeless progress window over the main window; false closes it.
        /// </summary>
        public static bool ShowProgressForm
        {
            get { return _progressForm != null; }
            set
            {
                RunOnMainForm(() =>
                {
                    if (value && _progressForm == null)
                    {
                        _progressForm = new Form
                        {
                            Text = Application.ProductName,
                            FormBorderStyle = FormBorderStyle.FixedDialog,
                            ControlBox = false,
                            ShowInTaskbar = false,
                            StartPosition = FormStartPosition.CenterParent,
                            Size = new Size(300, 100)
                        };
                        _progressForm.Controls.Add(new Label { Text = "Applying...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
                        _progressForm.Show(MainForm);
                    }
                    else if (!value && _progressForm != null)
                    {
                        _progressForm.Close();
                        _progressForm = null;
                    }
                });
            }
        }

        public static void CloseApp()
        {
            RunOnMainForm(MainForm.Close);
        }

        public static void CleanScreensCache()
        {
            Win32ApiHelper.ResetDisplayPositionsCache();
        }

        /// <summary>
        /// Stops the service and starts it again, waiting for each.
        /// </summary>
        public static void RestartService(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
            }
        }

        /// <summary>
        /// Writes the licence request, in the licence file format, to the user's desktop for the
        /// user to send to the publisher. It carries the earliest expiration date, so that it is no licence.
        /// </summary>
        public static void SaveLicenseRequestInfo(CustomerProperties customerProperties)
        {
            customerProperties.ExpirationData = DateTime.MinValue;
            customerProperties.Write(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), DesktopConstants.LicenseFilename));
        }

        /// <summary>
        /// Runs the action on the main window's thread.
        /// </summary>
        internal static void RunOnMainForm(Action action)
        {
            if (MainForm.InvokeRequired)
            {
                MainForm.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
