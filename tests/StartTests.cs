/*
 * Checks how the program starts: the main window's title and bridge, the display settings alert
 * shown on the first load only, the exit on an argument that names no file, dev tools, the
 * escaping of alert text and the ShowLicenseLink setting. Most tests use the window that the base
 * class opened. Some open further Index windows to see what a fresh load does.
 */
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CefSharp.WinForms;
using ChromiumConcept.DataLayer;
using Xunit;

namespace ChromiumConcept.Tests
{
    public class StartTests : ProgramTest
    {
        [Fact]
        public void TheMainWindowBindsTheBridgeToThePage()
        {
            Assert.Equal("Spacewall", Window.Text);
            Assert.Equal("=> True", Call("IsLicenseLinkVisible"));
        }

        [Fact]
        public void TheDisplaySettingsAlertShowsTheActiveExtendedMonitorsAtTheFirstLoadOnly()
        {
            // Clearing the flag makes the next load count as the first; client2, placed in wall
            // 16, must be left out of the alert.
            RegistryManager.DisplaySettingsWasSet = false;
            Driver.SetValue("client2", "WallIndex", 16);
            // Earlier output is skipped, so only these two windows' alerts are checked.
            int before = Output.Length;
            // Two windows load in turn, and exactly one alert line may appear.
            using (var window = new Index())
            {
                window.Show();
            }
            using (var window = new Index())
            {
                window.Show();
            }
            Driver.SetValue("client2", "WallIndex", null);
            string alerts = Output.Substring(before);
            Assert.Contains("script: window.displaySettingsAlert([\"client", alerts);
            Assert.DoesNotContain("client2", alerts);
            Assert.Single(alerts.Split('\n'), line => line.Contains("displaySettingsAlert"));
        }

        [Fact]
        public void AnArgumentThatIsNoFileEndsTheProgramAtOnce()
        {
            // Runs the program as a separate mono process with a path to a file that does not
            // exist; it must end by itself within 20 s with exit code 0.
            var start = new ProcessStartInfo("mono", $"\"{typeof(Index).Assembly.Location}\" \"{Path.GetTempPath()}no-such.olic\"")
            {
                UseShellExecute = false
            };
            using (var program = Process.Start(start))
            {
                Assert.True(program.WaitForExit(20000));
                Assert.Equal(0, program.ExitCode);
            }
        }

        [Fact]
        public void DevToolsAreAskedOfTheBrowser()
        {
            Call("DevTools");
            Assert.Contains("devtools", Output);
        }

        [Fact]
        public void AnAlertMessageReachesThePageAsOneStringLiteral()
        {
            // The rest of the line, quotes included, is the one string argument; the script must
            // carry it as a single JSON-escaped literal.
            Call("ShowAlertMessage Say \"hi\"");
            Assert.Contains("script: window.alertFromBackend(\"Say \\\"hi\\\"\")", Output);
        }

        [Fact]
        public void TheLicenseLinkFollowsTheSettingAndIsShownWhenItIsNoBool()
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            try
            {
                // The setting is saved before a new window reads it. "maybe" is no bool, so the
                // link is shown; finally removes the setting again for later tests.
                configuration.AppSettings.Settings.Add("ShowLicenseLink", "false");
                configuration.Save();
                Assert.Equal("=> False", IsLicenseLinkVisibleInANewWindow());
                configuration.AppSettings.Settings["ShowLicenseLink"].Value = "maybe";
                configuration.Save();
                Assert.Equal("=> True", IsLicenseLinkVisibleInANewWindow());
            }
            finally
            {
                configuration.AppSettings.Settings.Remove("ShowLicenseLink");
                configuration.Save();
            }
        }

        private static string IsLicenseLinkVisibleInANewWindow()
        {
            using (var window = new Index())
            {
                return window.Controls.OfType<ChromiumWebBrowser>().Single().Call("IsLicenseLinkVisible");
            }
        }
    }
}
