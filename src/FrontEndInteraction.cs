/*
 * Connects the embedded Chromium page to the desktop side. Public methods take JSON strings from
 * the page and return JSON. Updates go back to the page by running window.* script functions
 * through ExecuteScriptAsync. License methods read and write CustomerProperties. Preset methods
 * deserialize page JSON into a Preset, run the helper passes on it, and persist it through
 * RegistryManager and PresetsManager. Monitor identification opens and closes splash windows
 * through ScreensIdentifier. The license request and the open identity windows live in static
 * fields, so every instance shares them, and SendLicense must run before OnOKErrorLinkClicked can
 * save anything.
 */
namespace ChromiumConcept.BusinessLayer
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;
    using System.Windows.Forms;
    using log4net;
    using Microsoft.Win32;
    using Models;
    using CefSharp;
    using CefSharp.WinForms;
    using Resources;
    using ChromiumConcept.BusinessLayer.BusinessLogic;
    using Newtonsoft.Json;
    using DataLayer;
    using Util;
    using ChromiumConcept.BusinessLayer.Constants;
    using System.Runtime.CompilerServices;
    using ChromiumConcept.DataLayer.Exceptions;
    using ChromiumConcept.BusinessLayer.Helpers;

    public class FrontEndInteraction
    {
        #region Public methods

        /// <summary>
        /// Splash windows opened by IdentifyMonitors(true). Because the field is static, a later
        /// open replaces the list, and IdentifyMonitors(false) closes these windows and empties it.
        /// </summary>
        private static List<SplashNameId> identityWindows;
        /// <summary>
        /// License request built by SendLicense and saved by OnOKErrorLinkClicked. It is null until
        /// SendLicense has run in this process.
        /// </summary>
        private static CustomerProperties licenseInfo;

        private readonly ChromiumWebBrowser _browser;

        private Index _form;

        private readonly PresetService _presetService = new PresetService();
        private readonly MonitorAdjustmentService _monitorAdjustmentService = new MonitorAdjustmentService();
        private readonly RegistryManager _registryManager;
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Opened once per instance at construction, so IsLicenseLinkVisible sees the config file
        /// as it was when this object was created.
        /// </summary>
        private readonly System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

        // For closing previous monitor adjustment task
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The form is stored only when one is passed; a null argument leaves _form unset.
        /// </summary>
        public FrontEndInteraction(ChromiumWebBrowser browser, Index form = null)
        {
            _browser = browser;
            _registryManager = new RegistryManager();
            if (form != null)
            {
                _form = form;
            }
        }

        public bool IsLicenseLinkVisible
        {
            get
            {
                // A missing, blank or non-boolean ShowLicenseLink value (for example "yes") falls
                // through to true, so only a parsable "false" hides the link.
                KeyValueConfigurationElement keyValueConfig = configuration.AppSettings.Settings["ShowLicenseLink"];
                if (keyValueConfig != null && keyValueConfig.Value != null && !String.IsNullOrWhiteSpace(keyValueConfig.Value))
                {
                    bool isVisible;
                    if (bool.TryParse(keyValueConfig.Value, out isVisible))
                    {
                        return isVisible;
                    }
                }
                return true;
            }
        }

        public void DevTools()
        {
            _browser.ShowDevTools();
        }

        /// <summary>
        /// Prefixes href with mailto: and starts the browser found by getBrowserPath, using
        /// iexplore when that returns an empty path. Quotes inside href are removed and trailing
        /// backslashes trimmed so the outer quotes stay balanced and no backslash escapes the
        /// closing quote. The mailto form is returned.
        /// </summary>
        public string OnLinkClicked(string href)
        {
            href = "mailto:" + href;
            string browserPath = getBrowserPath();
            if (browserPath == string.Empty)
            {
                browserPath = "iexplore";
            }
            // Disposing the Process object releases only its handle; the started browser keeps
            // running.
            using (Process browserProcess = new Process())
            {
                browserProcess.StartInfo = new ProcessStartInfo(browserPath);
                browserProcess.StartInfo.Arguments = "\"" + href.Replace("\"", string.Empty).TrimEnd('\\') + "\"";
                browserProcess.Start();
            }
            return href;
        }

        /// <summary>
        /// Saves the request stored by SendLicense; if SendLicense has not run yet, licenseInfo is
        /// still null here.
        /// </summary>
        public void OnOKErrorLinkClicked()
        {
            Utils.SaveLicenseRequestInfo(licenseInfo);
        }

        public string GetLicenseStatus()
        {
            // Valid and trial gives Trial, valid and not trial gives Registered, and anything not
            // valid gives Expired.
            var licenseStatus = CustomerProperties.IsValid() ? CustomerProperties.IsTrial() ? Models.Enumerations.LicenseStatus.Trial : Models.Enumerations.LicenseStatus.Registered : Models.Enumerations.LicenseStatus.Expired;
            return JsonConvert.SerializeObject(licenseStatus);
        }

        public void UpdateLicenseStatus()
        {
            string licenseStatus = GetLicenseStatus();
            // The serialized status is inlined as the script argument, so the page receives a
            // JavaScript value rather than a string.
            _browser.ExecuteScriptAsync($"window.updateLicenseStatus({licenseStatus})");
        }

        public void ShowAlertMessage(string message)
        {
            // Serializing the message yields a quoted, escaped string literal, so quotes or
            // newlines in it cannot break the generated script.
            string messageString = JsonConvert.SerializeObject(message);
            _browser.ExecuteScriptAsync($"window.alertFromBackend({messageString})");
        }

        public void ShowErrorWithLinkAlert()
        {
            _browser.ExecuteScriptAsync($"window.errorWithLinkAlert()");
        }

        public void ApplyCalibration()
        {
            Debugger.Break();
        }

        public void DiscardCalibration()
        {
            Debugger.Break();
        }

        public string GetLicense()
        {
            // During a trial no license file is read. A blank record carrying only the product
            // version and the Permanent type is sent, so the page's form starts empty.
            CustomerProperties cp = CustomerProperties.IsTrial() ? new CustomerProperties{Version = Application.ProductVersion, LicenseType = Enumerations.LicenseTypes.Permanent} : CustomerProperties.LoadDecrypted();
            // Create license file
            if (cp == null)
            {
                // No decrypted license exists yet: InitLicense creates one, it is reloaded, and
                // its Version is set to the running product version.
                CustomerProperties.InitLicense();
                cp = CustomerProperties.LoadDecrypted();
                cp.Version = Application.ProductVersion;
            }
            // Maps the stored record onto the page's License shape; every license type other than
            // Permanent becomes Term.
            var license = new License()
            {
                FirstName = cp.FirstName,
                LastName = cp.LastName,
                OrganizationName = cp.BusinessName,
                Email = cp.Email,
                Telephone = cp.TelNumber,
                NumberOfDisplays = cp.MonitorsNum,
                LicenseType = cp.LicenseType == Enumerations.LicenseTypes.Permanent ? LicenseType.Permanent : LicenseType.Term,
                Version = cp.Version,
                AmazonOrderId = cp.AmazonOrderId,
            };
            return JsonConvert.SerializeObject(license);
        }

        public void SendLicense(string json)
        {
            // Stores the page's form data in the static licenseInfo with this machine's MAC
            // addresses added. The alert it then shows leads to OnOKErrorLinkClicked, which saves
            // this request.
            License licInfo = JsonConvert.DeserializeObject<License>(json);
            licenseInfo = new CustomerProperties
            {
                FirstName = licInfo.FirstName,
                LastName = licInfo.LastName,
                BusinessName = licInfo.OrganizationName,
                Email = licInfo.Email,
                TelNumber = licInfo.Telephone,
                MonitorsNum = licInfo.NumberOfDisplays,
                LicenseType = licInfo.LicenseType == LicenseType.Permanent ? Enumerations.LicenseTypes.Permanent : Enumerations.LicenseTypes.Term,
                Version = licInfo.Version,

                AmazonOrderId = licInfo.AmazonOrderId,
                MacAddresses = CustomerProperties.GetMACAddresses(),
            };

            //Show error alert with license request link
            this.ShowErrorWithLinkAlert();
        }

        /// <summary>
        /// Lets the user pick an .olic file and activates it. On success it refreshes the page's
        /// status, clears cached calibration screens and reapplies the current preset.
        /// </summary>
        public void ActivateLicense()
        {
            OpenFileDialog fd = new OpenFileDialog
            {
                InitialDirectory = @"c:\",
                Filter = @"License Activation (*.olic)|*.olic|All files (*.*)|*.*",
                FilterIndex = 1,
                RestoreDirectory = true
            };

            DialogResult dlgResult = DialogResult.Cancel;

            // The dialog runs on the main form's thread. Invoke blocks until it returns, so
            // dlgResult is already set when it is checked below.
            if (Utils.MainForm.InvokeRequired)
            {
                Utils.MainForm.Invoke((MethodInvoker)delegate
                {
                    dlgResult = fd.ShowDialog();
                });
            }
            else
            {
                dlgResult = fd.ShowDialog();
            }

            if (dlgResult == DialogResult.OK)
            {
                bool res = false;
                // Activate reports success through res, which starts false so an unchanged value
                // counts as failure.
                CustomerProperties.Activate(fd.FileName, ref res);

                if (res)
                {
                    MessageBox.Show(Application.ProductName + " is activated!", "License activation", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    UpdateLicenseStatus();

                    // clean calibration screens.
                    Utils.CleanScreensCache();
                    // Reapplies the current preset with saveData false, so only the helper passes
                    // run and nothing is written or pushed back to the page.
                    var presetJson = GetCurrentPreset();
                    ApplyPreset(presetJson, false, false);
                }
                else
                {
                    MessageBox.Show("Activation failed.");
                }
            }
        }

        public void CurrentLicenseInfo()
        {
            CustomerProperties emCUser = CustomerProperties.LoadDecrypted();
            string message = string.Empty;
            if (CustomerProperties.IsTrial() || emCUser == null)
            {
                // The trial start date is read from the registry and decrypted before it is
                // parsed.
                var expiredDate = Convert.ToDateTime(EncDec.Decrypt(CustomerProperties.RegistryGetStartDate(), true, "ENCRYPTION_KEY_PLACEHOLDER"));
                // If the time server call fails, serverTime stays at MaxValue, so the trial counts
                // as expired, as it does in the licence check.
                var serverTime = DateTime.MaxValue;
                try
                {
                    serverTime = SSHUtilities.GetDate();

                }
                catch (Exception)
                {
                }
                // add one month for free trial
                expiredDate = expiredDate.AddMonths(1);

                if (expiredDate.CompareTo(serverTime) < 0)
                {
                    message = "Your license has expired.";
                }
                else
                {
                    // what's the diff between the two dates?
                    TimeSpan diffResult = expiredDate.Subtract(serverTime);
                    // TimeSpan.Days drops the fraction. For example, with the server time 9.5 days
                    // before expiry, the message reports 9 days.
                    message = string.Format("Free trial license.\nNo. of extended monitors: {0}.\nYou currently have {1} days left before your license expires."
                        , DesktopConstants.AllowedNumberOfMonitorsForTrialPeriod
                        , diffResult.Days);
                }
            }
            else
            {
                if (CustomerProperties.IsValid())
                {
                    // isPermanent always has a value. It is true only for a Permanent license with
                    // no expiration date, which is shown as Permanent; otherwise the date is
                    // shown, or "-" when none is stored.
                    bool? isPermanent = emCUser.LicenseType == Enumerations.LicenseTypes.Permanent && emCUser.ExpirationData == null;

                    message = $"Licensed to: {emCUser.FirstName} {emCUser.LastName}, {emCUser.BusinessName}.\nNo. of extended monitors: {emCUser.MonitorsNum}.\nExpiration date: " +
                                            $"{ (isPermanent.HasValue && isPermanent == false ? (emCUser.ExpirationData == null ? "-" : emCUser.ExpirationData.Value.ToShortDateString()) : "Permanent") }.";
                }
                else
                {
                    // A null ExpirationData makes this lifted comparison false, so such a license
                    // is reported as not valid rather than expired.
                    if (emCUser.ExpirationData <= SSHUtilities.GetDate())
                    {
                        message = "Your license has expired.";
                    }
                    else
                    {
                        message = "The license is not valid.";
                    }
                }
            }

            MessageBox.Show(message, "Current License Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public string GetStoredPresets()
        {
            // Presets are read already serialized as JSON and passed to the page unchanged.
            var storedPresets = PresetsManager.ReadStoredPresetsAsJson();
            return storedPresets;
        }

        public void StorePresets(string json)
        {
            PresetsManager.WritePresets(json);
        }


        /// <summary>
        /// Deserializes the page's preset and runs the helper passes on it. With saveData set, it
        /// then writes the preset to the registry and as the last preset, sets wall backgrounds and
        /// pushes the current preset back to the page. The progress form is shown for the whole
        /// call.
        /// </summary>
        public void ApplyPreset(string json, bool closeAfterApply = false, bool saveData = true)
        {
            try
            {
                /* Apply Preset:
                 * 1. All virtual monitors from the preset object needs to be active.
                 * 2. All inactive monitors must be removed.
                 * 3. Set properties for all virtual monitors.
                 */

                Utils.ShowIdSplash = false;
                Utils.ShowProgressForm = true;
                var preset = JsonConvert.DeserializeObject<Preset>(json);
                // The three helper passes mutate the preset in this order before anything is
                // persisted.
                PresetHelper.SetMonitorIndexesInExtendedGroup(preset);
                DeleteWallsHelper.DeleteMonitorsFromWalls(preset);
                PresetHelper.ChangePresetProperties(preset);
                // save data.

                if (saveData)
                {
                    // The registry result is checked only after the last preset is written and the
                    // backgrounds are set. A failed driver update therefore still leaves those in
                    // place and only skips UpdatePreset.
                    bool isSaved = _registryManager.Save(preset);

                    PresetsManager.WriteLast(preset);
                    foreach (var wall in preset._VideoWalls)
                    {
                        // A wall with monitors gets its own calibration flag and index; an empty
                        // wall is reset with (false, 0, false).
                        if (wall.Monitors.Count > 0)
                        {
                            CalibrationHelper.SetBackgroundImage(wall.IsCalibrated, wall.WallIndex, closeAfterApply);
                        }
                        else
                        {
                            CalibrationHelper.SetBackgroundImage(false, 0, false);
                        }
                    }

                    if (!isSaved)
                    {
                        MessageBox.Show("Failed to update driver settings.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // Sends the preset as re-read from _presetService, not the one just received,
                    // back to the page.
                    UpdatePreset();
                }

            }
            catch (System.Exception ex)
            {
                // Failures in deserializing, the helpers or saving all end here. The early return
                // above also passes through finally, so the progress form is hidden on every path.
                _log.Error("Exception in Apply.", ex);
                MessageBox.Show("The service didn't restart properly.\n Please restart your PC to apply your configuration.");
            }
            finally
            {
                Utils.ShowProgressForm = false;
            }
        }

        public void Ok(string json)
        {
            // closeAfterApply only reaches the SetBackgroundImage calls. The app closes even when
            // the apply failed, because ApplyPreset reports its own errors.
            this.ApplyPreset(json, true);
            Utils.CloseApp();
        }

        public void Cancel()
        {
            Utils.CloseApp();
        }

        public void ShowDisplaySettingsAlert(List<string> monitors)
        {
            var monitorsString = JsonConvert.SerializeObject(monitors);
            _browser.ExecuteScriptAsync($"window.displaySettingsAlert({monitorsString})");
        }

        public void UpdatePreset()
        {
            var presetJson = GetCurrentPreset();
            // GetCurrentPreset already returns JSON. Serializing it again turns it into a string
            // literal, so window.updatePreset receives a JSON string to parse.
            _browser.ExecuteScriptAsync($"window.updatePreset({JsonConvert.SerializeObject(presetJson)})");
        }

        public string GetCurrentPreset()
        {
            var currentPreset = _presetService.GetCurrentPreset();
            return JsonConvert.SerializeObject(currentPreset);
        }

        #region Monitors Identity

        public void IdentifyMonitors(bool isOpen)
        {
            List<IdentityScreenModel> spaceDScreens = RegistryManager.GetScreensDetails();
            if (isOpen)
            {
                // Blocks until every matched splash window is shown, then keeps them in the static
                // list for the closing call.
                identityWindows = ScreensIdentifier.IdentifyScreen(ref spaceDScreens);
            }
            else
            {
                ScreensIdentifier.CloseWindows(ref identityWindows);
            }
        }

        #endregion

        #endregion


        /// <summary>
        /// This method is async void, so callers cannot await it and every failure is handled here.
        /// Each call cancels the previous call's token and keeps its own source in a local
        /// variable.
        /// </summary>
        public async void ApplyMonitorAdjustments(string json)
        {
            // Close previous adjustments pipline
            _cancellationTokenSource?.Cancel();
            var newCancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = newCancellationTokenSource;

            try
            {
                MonitorAdjustments adjustment = JsonConvert.DeserializeObject<MonitorAdjustments>(json);

                // Uses the source created above, even when a newer call has already replaced the
                // field.
                await _monitorAdjustmentService.ApplyMonitorAdjustments(adjustment, newCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // Reached when a newer call cancelled this one, so only the latest adjustments
                // finish.
                _log.Info($"{nameof(ApplyMonitorAdjustments)} method called more, than once. Continuing... Running only last call of the method.");
            }
            catch (RegistryException ex)
            {
                _log.Error($"Registry error in ApplyMonitorAdjustments: {ex.Message}");
                MessageBox.Show(ex.Message, "Registry error",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                _log.Error($"Fatal error in ApplyMonitorAdjustments: {ex.Message}");
                MessageBox.Show(ex.Message, "Fatal error",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The field is cleared only if no newer call has replaced it. For example, call A
                // is running when call B cancels A and stores its own source; A's finally then
                // sees B's source and leaves it, so a third call can still cancel B.
                if (_cancellationTokenSource == newCancellationTokenSource)
                {
                    _cancellationTokenSource = null;
                }
            }
        }

        public void UpdateCalibrationScreens(string json)
        {
            Wall updatedWall = JsonConvert.DeserializeObject<Wall>(json);
            // A null wall or one with no monitors is ignored; otherwise only this one wall is
            // saved and its background updated.
            if (updatedWall != null && updatedWall.Monitors.Any())
            {
                var walls = new List<Wall> { updatedWall };
                _registryManager.SaveVideoWalls(walls);
                CalibrationHelper.SetBackgroundImage(updatedWall.IsCalibrated, updatedWall.WallIndex);
            }
        }

        /// <summary>
        /// Looks up the http open command under HKEY_CLASSES_ROOT, then under the current user's
        /// URL associations, and returns the executable part lowercased with quotes removed.
        /// </summary>
        private static string getBrowserPath()
        {
            string key = @"HTTP\shell\open\command";
            string browser = string.Empty;
            RegistryKey registryKey = null;
            try
            {
                registryKey = Registry.ClassesRoot.OpenSubKey(key, false);
                if (registryKey == null)
                {
                    //Trying in CURRENT_USER
                    key = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http";
                    registryKey = Registry.CurrentUser.OpenSubKey(key, false);
                }

                if (registryKey != null)
                {
                    //getting path
                    browser = registryKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                    // Cuts off arguments after the last .exe. For example, c:\apps\web.exe -- %1
                    // becomes c:\apps\web.exe.
                    if (!browser.EndsWith("exe"))
                    {
                        browser = browser.Substring(0, browser.LastIndexOf(".exe") + 4);
                    }
                }
            }
            catch
            {
                // Any failure, including a key with no default value (where GetValue returns
                // null), gives an empty path, which OnLinkClicked replaces with iexplore.
                return string.Empty;
            }
            finally
            {
                registryKey?.Close();
            }
            return browser;
        }

        public void RefreshMonitors()
        {
            // Activity flags are refreshed before the preset is read, and the preset is then sent
            // double-encoded, the same way UpdatePreset sends it.
            _presetService.UpdateActivityStatusOfMonitors();
            var presetJson = JsonConvert.SerializeObject(_presetService.GetCurrentPreset());
            _browser.ExecuteScriptAsync($"window.updatePreset({JsonConvert.SerializeObject(presetJson)})");
        }
    }
}
