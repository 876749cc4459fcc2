/*
 * Reads and writes the display-client configuration kept under the local machine registry hive:
 * per-monitor settings, wall groupings, and two flags for video walls and display settings. Save
 * writes a preset in a fixed order (extended group, then mirror groups, then video walls); each
 * step opens the shared base settings key and lets each wall and monitor model write itself into
 * it. The static readers list registry monitors and match them to connected Windows displays. Each
 * of them takes its display order from GetMonitorsWithIndexes, which reverses the connector
 * numbering. Every registry access goes through the shared static HKeyLocalMachine handle chosen
 * in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ChromiumConcept.BusinessLayer.Constants;
using ChromiumConcept.BusinessLayer.Models;
using ChromiumConcept.DataLayer.Exceptions;
using ChromiumConcept.Util;
using log4net;
using Microsoft.Win32;
using WindowsDisplayAPI;

namespace ChromiumConcept.DataLayer
{
    /// <summary>
    /// Holds no instance state: the Save methods are instance methods, but everything else,
    /// including the root key, is static and shared by all callers.
    /// </summary>
    public class RegistryManager
    {
        /// <summary>
        /// The logger is named after the declaring type, so its messages can be filtered by this
        /// class.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs once, before first use of the type, and touches the registry right away: assigning
        /// VideoWallEnabled writes the flag and may create the settings key and restart the
        /// service.
        /// </summary>
        static RegistryManager()
        {
            // On a 64-bit OS the 64-bit view is opened explicitly, so a 32-bit process reads the
            // same keys as native services instead of being redirected to the WOW6432Node copies.
            if (Environment.Is64BitOperatingSystem)
            {
                HKeyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                HKeyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            // Forces the video wall flag on at every start of the process, whatever value was
            // stored before.
            VideoWallEnabled = true;
        }

        /// <summary>
        /// Every method resolves its keys through this property, so replacing it redirects all
        /// reads and writes.
        /// </summary>
        public static RegistryKey HKeyLocalMachine { get; set; }

        public RegistryManager()
        {
        }

        /// <summary>
        /// Returns true only if all three steps finish. Any exception, including the wrapped ones
        /// the steps throw after logging, gives false. Writes made by earlier steps stay in the
        /// registry.
        /// </summary>
        public bool Save(Preset preset)
        {
            Log.Info("Save preset called.");
            try
            {
                SaveExtendedGroup(preset._ExtendedGroup);
                SaveMirrorGroups(preset._MirrorGroups);
                SaveVideoWalls(preset._VideoWalls);
            }
            catch (Exception)
            {
                // The exception is discarded here; its details survive only in the log entry
                // written by the step that failed.
                return false;
            }
            Log.Info("Save preset finished.");
            return true;
        }

        public void SaveExtendedGroup(Wall extendedGroup)
        {
            Log.Info("Save extended group called.");
            try
            {
                // A null or empty monitor list is skipped without opening the key, so an empty
                // extended group writes nothing.
                if (extendedGroup.Monitors != null && extendedGroup.Monitors.Any())
                {
                    // The key is opened writable and disposed after the loop; each monitor writes
                    // its own values through this one handle.
                    using (var baseSettingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true))
                    {
                        foreach (var monitor in extendedGroup.Monitors)
                        {
                            monitor.Save(baseSettingsKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while trying to set extended group.", ex);
                // The original exception is kept as the inner exception, so callers can still
                // reach the registry error.
                throw new Exception("Error while trying to set extended group.", ex);
            }
            Log.Info("Save extended group finished.");
        }
        public void SaveMirrorGroups(IEnumerable<Wall> mirrorGroups)
        {
            Log.Info("Save mirror groups called.");
            try
            {
                // As with the extended group, null or empty input leaves the registry untouched.
                if (mirrorGroups != null && mirrorGroups.Any())
                {
                    using (RegistryKey baseSettingsKey =
                        HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true))
                    {
                        foreach (var group in mirrorGroups)
                        {
                            // The group is saved before its monitors. The foreach over
                            // group.Monitors throws on a null list, and that failure is logged and
                            // wrapped like any other.
                            group.Save(baseSettingsKey);
                            foreach (var monitor in group.Monitors)
                            {
                                monitor.Save(baseSettingsKey);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while trying to set mirror monitors.", ex);
                throw new Exception("Error while trying to set mirror monitors.", ex);
            }
            Log.Info("Save mirror groups finished.");
        }
        /// <summary>
        /// Follows the same open, save group, save members sequence as SaveMirrorGroups, and wraps
        /// failures with its own message.
        /// </summary>
        public void SaveVideoWalls(IEnumerable<Wall> videoWalls)
        {
            Log.Info("Save video walls called.");
            try
            {
                if (videoWalls != null && videoWalls.Any())
                {
                    using (RegistryKey baseSettingsKey =
                        HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true))
                    {
                        foreach (var group in videoWalls)
                        {
                            group.Save(baseSettingsKey);
                            foreach (var monitor in group.Monitors)
                            {
                                monitor.Save(baseSettingsKey);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while trying to set video walls.", ex);
                throw new Exception("Error while trying to set video walls.", ex);
            }
            Log.Info("Save video walls finished.");
        }

        #region Settings
        /// <summary>
        /// Stored as an integer; the getter reads true only for the exact indicator value, so a
        /// missing key, missing value or any other number all read as false.
        /// </summary>
        public static bool VideoWallEnabled
        {
            get
            {
                using (var baseSettingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey))
                {
                    // The nullable cast throws InvalidCastException if the value was stored as a
                    // non-integer kind, such as a string.
                    int? isEnabled = (int?)baseSettingsKey?.GetValue(SpacedeskConstants.VideoWallEnabled);
                    return isEnabled.HasValue && isEnabled == SpacedeskConstants.VideoWallEnabledIndicator;
                }
            }
            set
            {
                // The service restart happens only when the settings key has to be created here,
                // after the flag is written, so the service starts with it.
                var baseSettingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true);
                // A null result from OpenSubKey means the key is absent; the flag records that
                // case for the restart below.
                bool isCreated = baseSettingsKey == null;
                if (isCreated)
                {
                    baseSettingsKey = HKeyLocalMachine.CreateSubKey(SpacedeskConstants.BaseSettingsKey, true);
                }
                // Convert.ToInt32 turns true into 1 and false into 0, and SetValue stores an Int32
                // as a DWORD.
                baseSettingsKey.SetValue(SpacedeskConstants.VideoWallEnabled, Convert.ToInt32(value));
                baseSettingsKey.Close();
                if (isCreated)
                {
                    Utils.RestartService("spacedeskService");
                }
            }   
        }

        /// <summary>
        /// Same indicator rule as VideoWallEnabled: only the exact indicator value reads as true.
        /// </summary>
        public static bool DisplaySettingsWasSet
        {
            get
            {
                using (var baseSettingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, false))
                {
                    int? isSet = (int?)baseSettingsKey?.GetValue(SpacedeskConstants.DisplaySettingsWasSet);
                    return isSet.HasValue && isSet == SpacedeskConstants.DisplaySettingsWasSetIndicator;
                }
            }
            set
            {
                // Opens the key or creates it, but unlike VideoWallEnabled never restarts the
                // service.
                var baseSettingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true) ??
                         HKeyLocalMachine.CreateSubKey(SpacedeskConstants.BaseSettingsKey, true);
                baseSettingsKey.SetValue(SpacedeskConstants.DisplaySettingsWasSet, Convert.ToInt32(value));
                baseSettingsKey.Close();
            }
        }
        #endregion

        #region Identify

        /// <summary>
        /// Pairs each non-primary Windows display with the registry monitor whose volatile target
        /// ID appears in the display's device path. It returns index, client address and display
        /// name for each pair, and an empty list when the settings key is missing.
        /// </summary>
        public static List<IdentityScreenModel> GetScreensDetails()
        {
            var monitorWithIndexes = GetMonitorsWithIndexes();
            var screensDetails = new List<IdentityScreenModel>();

            // The primary display is left out, so only extra displays can be matched.
            var displays = Display.GetDisplays()
                .Where(d => !d.IsGDIPrimary);
            using (var baseSettingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey))
            {
                // The list is returned empty here, before any display is examined.
                if (baseSettingsKey == null) return screensDetails;
                foreach (var display in displays)
                {
                    var screenName = display.DisplayName;
                    // Takes the first "UID" followed by digits from the device path. Example: a
                    // path containing UID4352 yields "UID4352". With no match the result is an
                    // empty string, which never equals the "UID" plus id text below, so that
                    // display adds nothing.
                    var uidDevicePath = Regex.Match(display.DevicePath, @"(UID)\d+").ToString();
                    foreach (var subKeyName in baseSettingsKey.GetSubKeyNames())
                    {
                        using (var monitor = baseSettingsKey.OpenSubKey(subKeyName))
                        {
                            // Split() with no arguments splits on whitespace; the last word of the
                            // client description is used as the address, and a missing value gives
                            // null.
                            string ip = monitor
                                .GetValue(MonitorFieldNamesConstants.ClientDescription)?
                                .ToString()
                                .Split()?
                                .Last();
                            using (var volatileMonitors =
                                monitor.OpenSubKey(SpacedeskConstants.VolatileSubKey))
                            {
                                if (volatileMonitors != null)
                                {
                                    string videoPresentTargetID = volatileMonitors
                                        .GetValue(MonitorFieldNamesConstants.VideoPresentTargetID)?.ToString();

                                    // A display matched by several monitor subkeys adds one entry
                                    // for each.
                                    if (videoPresentTargetID != null &&
                                        uidDevicePath == "UID" + videoPresentTargetID)
                                    {
                                        // The subkey name must be a key in the connector map, or
                                        // the indexer throws KeyNotFoundException.
                                        screensDetails.Add(new IdentityScreenModel()
                                        {
                                            Index = monitorWithIndexes[subKeyName],
                                            ClientIp = ip,
                                            DisplayName = screenName
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return screensDetails;
        }

        #endregion

        #region Registry Manipulation methods

        /// <summary>
        /// Gets the monitors from registry.
        /// </summary>
        public static IDictionary<string, int> GetMonitorsWithIndexes()
        {
            IDictionary<string, int> monitorWithIndexes = new Dictionary<string, int>();

            // Requires the connectors key to exist; CreateMainSubKeys creates it when missing. The
            // map is keyed by the stored monitor name, so two connectors naming the same monitor
            // make Add throw.
            using (RegistryKey connectorsAdapterKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.ConnectorsAdapter0Key))
            {
                // Get all writed monitors.
                var clientDeviceIdValueNames = connectorsAdapterKey.GetValueNames()
                    .Where(vn => vn.Contains("ClientDeviceID"));

                foreach (var monitorValueName in clientDeviceIdValueNames)
                {
                    string monitorName = connectorsAdapterKey.GetValue(monitorValueName).ToString();
                    // Example: "Connector3_ClientDeviceID" captures "3" and gives index 16 - 3 =
                    // 13. A capture that is not an integer makes int.Parse throw.
                    var connectorIndex = Regex.Match(monitorValueName, @"Connector(.*)_ClientDeviceID");
                    // Revers indexing.
                    int index = 16 - int.Parse(connectorIndex.Groups[1].Value);
                    monitorWithIndexes.Add(monitorName, index);
                }
            }
            
            return monitorWithIndexes;
        }

        /// <summary>
        /// Deletes the wall.
        /// </summary>
        /// <param name="wallIndex">Index of the wall with the same identity value.</param>
        public static void DeleteWall(string wallIndex)
        {
            // Names are collected before any change, because clearing WallIndex below would stop
            // these monitors from matching the wall.
            string[] monitorNamesInWall = GetMonitorsNamesInWall(wallIndex);

            using (RegistryKey baseSettingsKey =
                HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true))
            {
                foreach (var monitorName in monitorNamesInWall)
                {
                    // Each monitor only loses its WallIndex value; its key and other settings
                    // stay.
                    DeleteMonitorFromWall(monitorName);
                }
                // Deletes the wall key and all its subkeys; DeleteSubKeyTree throws if no key with
                // that name exists.
                baseSettingsKey.DeleteSubKeyTree(SpacedeskConstants.WallName + wallIndex);
            }
        }

        /// <summary>
        /// Deletes the monitor from wall.
        /// </summary>
        /// <param name="monitorName">Name of the monitor.</param>
        public static void DeleteMonitorFromWall(string monitorName)
        {
            // Opens its own writable handle, so it can also be called on its own, outside
            // DeleteWall.
            using (RegistryKey monitorKey =
                HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey + "\\" + monitorName, true))
            {
                // Checking first makes the call a no-op for a monitor not in any wall, since
                // DeleteValue would throw for a missing value.
                if (monitorKey.GetValue(MonitorFieldNamesConstants.WallIndex) != null)
                {
                    monitorKey.DeleteValue(MonitorFieldNamesConstants.WallIndex);
                }
            }
        }

        /// <summary>
        /// Gets the name of the monitors.
        /// </summary>
        /// <param name="wallIndex">Index of the wall with the same identity value.</param>
        /// <returns>Monitors in wall.</returns>
        public static string[] GetMonitorsNamesInWall(string wallIndex)
        {
            // Wall keys are told apart from monitor keys only by containing the wall name prefix.
            using (RegistryKey baseSettingsKey =
                HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, false))
            {
                return baseSettingsKey.GetSubKeyNames()
                    .Where(m => !m.Contains(SpacedeskConstants.WallName))
                    .Where(m =>
                    {
                        using (var monitor = baseSettingsKey.OpenSubKey(m, false))
                        {
                            // Compares text: a stored DWORD 2 becomes "2", so wallIndex must be
                            // passed in that plain decimal form.
                            return monitor.GetValue(WallFieldNamesConstants.WallIndex)?.ToString() == wallIndex;
                        }
                    })
                    .ToArray();
            }
        }

        /// <summary>
        /// Gets the active monitors in extended group from registry.
        /// </summary>
        /// <returns>Array of monitor names.</returns>
        public static string[] GetActiveMonitorsNamesInExtendedGroup()
        {
            // Lists monitors that belong to no wall and whose volatile connection flag equals the
            // connected indicator.
            using (var baseSettingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, false))
            {
                return baseSettingsKey.GetSubKeyNames()
                    .Where(name => !name.Contains(SpacedeskConstants.WallName))
                    .Where(mn =>
                    {
                        using (var monitor = baseSettingsKey.OpenSubKey(mn, false))
                        using (var volatileMonitor = monitor.OpenSubKey(SpacedeskConstants.VolatileSubKey, false))
                        {
                            // Convert.ToInt32 turns a missing ClientConnected value into 0.
                            return monitor.GetValue(MonitorFieldNamesConstants.WallIndex) == null 
                                   && 
                                   Convert.ToInt32(volatileMonitor
                                       .GetValue(MonitorFieldNamesConstants.ClientConnected)) ==
                                   SpacedeskConstants.MonitorConnectedIndicator;
                        }
                    })
                    .ToArray();
            }
        }

        /// <summary>
        /// Gets the monitors from registry.
        /// </summary>
        /// <returns>Monitors list.</returns>
        public static IEnumerable<Monitor> GetMonitorsFromRegistry()
        {
            // Only subkeys that also appear in the connector map are read, so the index lookups
            // below cannot miss.
            var monitorWithIndexes = GetMonitorsWithIndexes();

            var monitorsList = new List<Monitor>();

            using (RegistryKey baseSettingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey))
            {
                // Monitors without a connector entry are dropped, and so are keys whose name
                // contains the wall prefix.
                var subKeyNames = baseSettingsKey.GetSubKeyNames()
                    .Where(skn => !skn.Contains(SpacedeskConstants.WallName))
                    .Where(monitorWithIndexes.Keys.Contains);
                foreach (var monitorName in subKeyNames)
                {
                    using (var monitorKey = baseSettingsKey.OpenSubKey(monitorName))
                    {
                        using (var volatileMonitorKey =
                            monitorKey.OpenSubKey(SpacedeskConstants.VolatileSubKey))
                        {
                            string ip = monitorKey
                                .GetValue(MonitorFieldNamesConstants.ClientDescription)?.ToString()
                                .Split()?
                                .Last();

                            // A missing volatile subkey or value reads as 0 through the
                            // null-conditional call and Convert.ToInt32, which is then compared
                            // with the connected indicator.
                            var isActive = Convert.ToInt32(
                                       volatileMonitorKey?.GetValue(MonitorFieldNamesConstants.ClientConnected))
                                   ==
                                           SpacedeskConstants.MonitorConnectedIndicator;

                            // These optional settings stay null when absent; a value stored as
                            // anything other than a DWORD makes the cast throw.
                            int? wallIndex =
                                (int?)monitorKey.GetValue(MonitorFieldNamesConstants.WallIndex);

                            int? brightness =
                                (int?)monitorKey.GetValue(MonitorFieldNamesConstants.Brightness);

                            int? contrast =
                                (int?)monitorKey.GetValue(MonitorFieldNamesConstants.Contrast);

                            int? compressionSubSampling =
                                (int?)monitorKey.GetValue(MonitorFieldNamesConstants.CompressionSubSampling);

                            int? compressionQuality =
                                (int?)monitorKey.GetValue(MonitorFieldNamesConstants.CompressionQuality);

                            // Id and ScreenName both hold the registry subkey name; DisplayText is
                            // the reversed connector index as text, e.g. 13 shows as "13".
                            monitorsList.Add(new Monitor()
                            {
                                Id = monitorName,
                                ClientIP = ip,
                                ScreenName = monitorName,
                                MonitorIndex = monitorWithIndexes[monitorName],
                                DisplayText = monitorWithIndexes[monitorName].ToString(),
                                IsActive = isActive,
                                WallIndex = wallIndex,
                                Brightness = brightness,
                                Contrast = contrast,
                                CompressionSubSampling = compressionSubSampling,
                                CompressionQuality = compressionQuality
                            });
                        }
                    }
                }
            }

            return monitorsList;
        }

        /// <summary>
        /// Creates the main sub keys.
        /// </summary>
        public static void CreateMainSubKeys()
        {
            // Creates the connectors key only when it is missing.
            using (var connectorsAdapterKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.ConnectorsAdapter0Key))
            {
                // The created key is closed at once; this method only ensures it exists for
                // GetMonitorsWithIndexes.
                if (connectorsAdapterKey == null)
                    HKeyLocalMachine.CreateSubKey(SpacedeskConstants.ConnectorsAdapter0Key).Close();
            }
        }

        /// <summary>
        /// Sets the monitor value.
        /// </summary>
        /// <param name="monitorName">Name of the monitor.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">Sets as a DWORD.</param>
        public static void SetDwordToMonitor(string monitorName, string valueName, object value)
        {
            try
            {
                // The monitor key must already exist; when it is missing OpenSubKey returns null
                // and the SetValue call fails.
                using (var monitorRegistryKey =
                    HKeyLocalMachine.OpenSubKey(string.Concat(SpacedeskConstants.BaseSettingsKey, @"\",
                            monitorName),
                        true))
                {
                    // SetValue picks the registry kind from the runtime type, so the value is
                    // stored as a DWORD only if an Int32 is passed.
                    monitorRegistryKey.SetValue(valueName, value);
                }
            }
            catch
            {
                Log.Error("Error while setting value into monitor value");
                // Every failure, whether a missing key, denied access or a bad value, becomes a
                // RegistryException carrying the monitor name. The original exception is not
                // attached.
                throw new RegistryException("Can not read registry key '" + monitorName + "'", monitorName);
            }
        }

        /// <summary>
        /// Determines whether is spacedesk registry key exist that meen - is spacedesk installed.
        /// </summary>
		/// <returns>if is exist true, otherwise false.</returns>
        public static bool IsSpacedeskRegistryKeyExist()
        {
            // Only the presence of the base settings key is tested; its values and subkeys are not
            // checked.
            using (var baseSettingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true))
            {
                return baseSettingsKey != null;
            }
        }
        #endregion
    }
}
