/*
 * Checks the program's licence handling through the page bridge and the licence file helpers:
 * trial status from an encrypted start date in the registry, expiry one month after that date,
 * expiry when the time server cannot be reached, the licence form and request, and the refusal of
 * licence files that are foreign or unreadable. The constructor writes a start date of now before
 * each test, so every test begins in trial. The shared TimeServer comes from the Program
 * collection fixture.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using ChromiumConcept.BusinessLayer.Models;
using ChromiumConcept.Util;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace ChromiumConcept.Tests
{
    public class LicenseTests : ProgramTest
    {
        /// <summary>
        /// Full registry path, as Registry.SetValue needs it; the first test opens the same key
        /// relative to HKEY_CURRENT_USER to delete the value.
        /// </summary>
        private const string StartDateKey = @"HKEY_CURRENT_USER\Software\Bravavan Technologies\Spacewall";

        private readonly TimeServer _timeServer;

        /// <summary>
        /// xUnit makes a new instance for each test, so the trial start is reset before every test.
        /// </summary>
        public LicenseTests(TimeServer timeServer)
        {
            _timeServer = timeServer;
            TrialStarted(DateTime.Now);
        }

        private static void TrialStarted(DateTime date)
        {
            // The date is stored as its ToString text, encrypted with
            // CustomerProperties.EncryptionKey.
            Registry.SetValue(StartDateKey, "StartDate", EncDec.Encrypt(date.ToString(), true, CustomerProperties.EncryptionKey));
        }

        [Fact]
        public void AFreshMachineIsInTrialAndThePageIsToldSo()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Bravavan Technologies\Spacewall", true))
            {
                // Without a stored start date, as on a first start, the status must be Trial
                // rather than Expired.
                key.DeleteValue("StartDate");
            }
            Assert.Equal("=> \"Trial\"", Call("GetLicenseStatus"));
            Call("UpdateLicenseStatus");
            // Output holds everything printed since the window opened, so the script line is
            // searched for instead of matched exactly.
            Assert.Contains("script: window.updateLicenseStatus(\"Trial\")", Output);
        }

        [Fact]
        public void TheTrialEndsOneMonthAfterItsStart()
        {
            // One hour on either side of the boundary: a start one month less an hour ago is still
            // Trial, and one month plus an hour ago is Expired.
            TrialStarted(DateTime.Now.AddMonths(-1).AddHours(1));
            Assert.Equal("=> \"Trial\"", Call("GetLicenseStatus"));
            TrialStarted(DateTime.Now.AddMonths(-1).AddHours(-1));
            Assert.Equal("=> \"Expired\"", Call("GetLicenseStatus"));
        }

        [Fact]
        public void WithoutTheTimeServerTheLicenseHasExpired()
        {
            // Closing the listener makes requests to the time server fail; finally starts a new
            // listener, so later tests that share the fixture get answers again.
            _timeServer.Dispose();
            try
            {
                Assert.Equal("=> \"Expired\"", Call("GetLicenseStatus"));
            }
            finally
            {
                _timeServer.Start();
            }
        }

        [Fact]
        public void TheLicenseFormStartsBlankWithTheProductVersionInTrial()
        {
            // The "=> " prefix is cut off so that the rest parses as License JSON.
            var license = JsonConvert.DeserializeObject<License>(Call("GetLicense").Substring("=> ".Length));
            Assert.Null(license.FirstName);
            Assert.Equal(typeof(Index).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion, license.Version);
        }

        [Fact]
        public void TheLicenseRequestHoldsTheEnteredDetailsAndThisMachinesAddressesButIsNoLicense()
        {
            // In trial, SendLicense is expected to show the alert with a link; clicking it writes
            // License.xml to the desktop.
            Call("SendLicense {\"FirstName\":\"Ada\",\"Email\":\"ada@example.com\",\"NumberOfDisplays\":6}");
            Assert.Contains("script: window.errorWithLinkAlert()", Output);
            Call("OnOKErrorLinkClicked");
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "License.xml");
            var request = CustomerProperties.Read(path);
            Assert.Equal("Ada", request.FirstName);
            Assert.Equal(6, request.MonitorsNum);
            // The request carries this machine's MAC addresses, yet activating it still leaves
            // isAppLicensed false, so a request file does not license the program.
            Assert.Equal(CustomerProperties.GetMACAddresses(), request.MacAddresses);
            // Starts as true so that the assertion shows Activate set it to false.
            bool isAppLicensed = true;
            CustomerProperties.Activate(path, ref isAppLicensed);
            Assert.False(isAppLicensed);
        }

        [Fact]
        public void AMailLinkOpensTheDefaultBrowser()
        {
            string state = Environment.GetEnvironmentVariable("SPACEWALL_STATE");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/browser.exe"), state + "/browser.exe", true);
            using (var command = Registry.ClassesRoot.CreateSubKey(@"HTTP\shell\open\command"))
            {
                command.SetValue(null, $"\"{state}/browser.exe\" %1");
            }
            // A bare address gets the mailto: prefix, and the call returns the link it opened.
            Assert.Equal("=> mailto:someone@example.com", Call("OnLinkClicked someone@example.com"));
            // The browser runs as its own process, so its log is polled up to 50 × 100 ms = 5 s
            // before it is read.
            for (int i = 0; i < 50 && !File.Exists(state + "/browser.log"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains("mailto:someone@example.com", File.ReadAllText(state + "/browser.log"));
        }

        [Fact]
        public void ALicenseForAnotherMachineIsRefused()
        {
            string path = Path.GetTempFileName();
            // A licence that lists only a made-up MAC address must be refused and leave the
            // program in trial.
            new CustomerProperties { MacAddresses = { "0A0B0C0D0E0F" } }.Write(path);
            bool isAppLicensed = true;
            CustomerProperties.Activate(path, ref isAppLicensed);
            Assert.False(isAppLicensed);
            Assert.True(CustomerProperties.IsTrial());
        }

        [Fact]
        public void AnUnreadableLicenseFileIsRefused()
        {
            string path = Path.GetTempFileName();
            // Content that cannot be read as a licence must lead to the same refusal.
            File.WriteAllText(path, "not a licence");
            bool isAppLicensed = true;
            CustomerProperties.Activate(path, ref isAppLicensed);
            Assert.False(isAppLicensed);
            Assert.True(CustomerProperties.IsTrial());
        }
    }
}
