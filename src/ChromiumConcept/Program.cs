/*
 * Starts the desktop app, letting only one instance run at a time, using a named mutex. A process
 * without administrator rights offers to relaunch itself elevated and then exits. An elevated
 * process given an argument treats it as a license file path and offers to activate it instead of
 * opening the main window. Otherwise it shows the Index form until that form closes.
 */
using ChromiumConcept.BusinessLayer.Constants;
using ChromiumConcept.Util;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace ChromiumConcept
{
    static class Program
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the life of the process.
        /// </summary>
        private static Mutex _mutex;

        [STAThread]
        static void Main(string[] args)
        {
            // A second launch quits silently here, before any elevation prompt.
            if (IsApplicationInstanceRunning()) return;
            string msg = "You should open " + Application.ProductName + " with \"Run as Administrator\" option." +
                "Would tou like to restart " + Application.ProductName + " as Administrator?";
            if (!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                if (MessageBox.Show(msg, Application.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    try
                    {
                        // Only the first argument is forwarded, so a license file path passed to
                        // the unelevated process reaches the elevated one.
                        Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName) { Verb = "runas", Arguments = args.Any() ? args.First() : string.Empty });
                    }
                    catch (Win32Exception)
                    {
                        // The user declined the elevation prompt: the program just quits.
                    }
                }
                // The unelevated process exits whether or not the elevated relaunch started.
                return;

            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Any())
            {
                string licenseFilePath = args.First();
                if (File.Exists(licenseFilePath) && MessageBox.Show("Would you like to activate the license?", Application.ProductName,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    bool isAppLicensed = false;
                    // The activation outcome comes back through the ref flag rather than a return
                    // value.
                    CustomerProperties.Activate(licenseFilePath, ref isAppLicensed);
                    if (isAppLicensed)
                    {
                        MessageBox.Show(string.Format($"{Application.ProductName} is {{0}}activated!", isAppLicensed ? string.Empty : "NOT "), @"License activation",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("Activation failed.");
                    }
                }
            }
            else
            {
                Application.Run(new Index());
            }
            Environment.Exit(0);
        }

        private static bool IsApplicationInstanceRunning()
        {
            // Requests ownership on creation; createdNew is false when a mutex with this name
            // already exists, which signals another running instance.
            _mutex = new Mutex(true, DesktopConstants.ApplicationName, out bool createdNew);
            return !createdNew;
        }
    }
}
