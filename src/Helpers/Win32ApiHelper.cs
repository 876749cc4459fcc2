/*
 * Maps each active display source reported by the Windows display-configuration API to its desktop
 * rectangle and a 1-based monitor number, and keeps the results in static caches.
 * GetPositionsAndWindowsIdsByScreenNumber queries the active paths and modes, then matches each
 * source mode's rectangle against the screen bounds from GetWindowsIdByScreenRectangle. That
 * method numbers each screen by its position in the monitorsInfo list. The list is built from
 * DisplayDevInformation's monitors, filtered and sorted by the number after UID in each registry
 * key. Each cache is rebuilt on the next read when it is null or empty, and
 * ResetDisplayPositionsCache clears all three so the next call queries the system again.
 */
using ChromiumConcept.BusinessLayer.Constants;
using ChromiumConcept.BusinessLayer.Enumerations;
using ChromiumConcept.BusinessLayer.Structures;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using DisplayDevInformation;

namespace ChromiumConcept.BusinessLayer.Helpers
{
    /// <summary>
   /// Provides access to the native windows api.
   /// 
   /// Source: https://pinvoke.net/default.aspx/user32/SetWindowPos.html
   /// </summary>
    public static class Win32ApiHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Keyed by the source mode id as text; each value pairs the screen's bounds with its
        /// monitor number.
        /// </summary>
        private static Dictionary<String, Tuple<Rectangle, int>> _positionsAndWindowsIdsByScreenNumber = null;
        /// <summary>
        /// Screen.AllScreens bounds in enumeration order, each paired with its monitor number.
        /// </summary>
        private static List<Tuple<Rectangle, int>> _rectangleByWindowsId = null;
        /// <summary>
        /// Backs the monitorsInfo property; a monitor's number is its index in this list plus one.
        /// </summary>
        private static List<DisplayDevInformation.DisplayDevInformation.MONITOR_INFORMATION> _monitorsInfo = null;
        private static object lockGetMonitorsInfo = new object();

        [DllImport("User32.dll", EntryPoint = "SetWindowPos")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);

        // ref:https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-showwindowasync
        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Reports how many path and mode entries QueryDisplayConfig needs for the given flags;
        /// returns a Win32 error code, 0 on success.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetDisplayConfigBufferSizes")]
        public static extern int GetDisplayConfigBufferSizes(Win32ApiEnumerations.QUERY_DEVICE_CONFIG_FLAGS Flags,
            out UInt32 NumPathArrayElements, out UInt32 NumModeInfoArrayElements);

        /// <summary>
        /// Fills arrays that the caller allocates; the counts are passed by ref because on return
        /// they hold how many entries were written.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "QueryDisplayConfig")]
        public static extern int QueryDisplayConfig(Win32ApiEnumerations.QUERY_DEVICE_CONFIG_FLAGS Flags,
            ref UInt32 NumPathArrayElements, [Out] Win32ApiStructures.DISPLAYCONFIG_PATH_INFO[] PathInfoArray,
            ref UInt32 NumModeInfoArrayElements, [Out] Win32ApiStructures.DISPLAYCONFIG_MODE_INFO[] ModeInfoArray,
            IntPtr CurrentTopologyId);

        [DllImport("user32.dll", EntryPoint = "DisplayConfigGetDeviceInfo")]
        public static extern int DisplayConfigGetDeviceInfo(ref Win32ApiStructures.DISPLAYCONFIG_TARGET_DEVICE_NAME deviceName);

        public static Dictionary<String, Tuple<Rectangle, Int32>> GetPositionsAndWindowsIdsByScreenNumber()
        {
            // Rebuilds whenever the cache is null or empty, so a build that ends with no matches
            // is retried on every call.
            if (_positionsAndWindowsIdsByScreenNumber == null || !_positionsAndWindowsIdsByScreenNumber.Any())
            {
                log.Info("Starting init. of positionsAndWindowsIdsByScreenNumber");

                // The dictionary is stored before the queries, so if a later step throws, the
                // entries added so far stay cached and are returned.
                _positionsAndWindowsIdsByScreenNumber = new Dictionary<String, Tuple<Rectangle, Int32>>();

                try
                {
                    const Win32ApiEnumerations.QUERY_DEVICE_CONFIG_FLAGS flags = Win32ApiEnumerations.QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS;
                    UInt32 pathCount, modeCount;
                    int result = GetDisplayConfigBufferSizes(flags, out pathCount, out modeCount);
                    // Any nonzero code becomes a Win32Exception, which the catch below logs
                    // instead of passing on.
                    if (result != DesktopConstants.ErrorSuccess)
                    {
                        throw new Win32Exception(result);
                    }

                    log.InfoFormat("GetPositionsAndWindowsIdsByScreenNumber: PathCount is {0}. ModeCount is {1}.", pathCount, modeCount);
                    Win32ApiStructures.DISPLAYCONFIG_PATH_INFO[] DisplayPaths = new Win32ApiStructures.DISPLAYCONFIG_PATH_INFO[pathCount];
                    Win32ApiStructures.DISPLAYCONFIG_MODE_INFO[] DisplayModes = new Win32ApiStructures.DISPLAYCONFIG_MODE_INFO[modeCount];
                    // The display setup can change between the two calls; QueryDisplayConfig then
                    // returns a nonzero code and the build ends in the catch.
                    result = QueryDisplayConfig(flags, ref pathCount, DisplayPaths, ref modeCount, DisplayModes, IntPtr.Zero);
                    if (result != DesktopConstants.ErrorSuccess)
                    {
                        throw new Win32Exception(result);
                    }
                    log.InfoFormat("GetPositionsAndWindowsIdsByScreenNumber, After QueryDisplayConfig: PathCount is {0}. ModeCount is {1}.", pathCount, modeCount);

                    // If this throws because a screen has no monitorsInfo entry, nothing has been
                    // added yet, so the empty dictionary is rebuilt on the next call.
                    List<Tuple<Rectangle, Int32>> windowsIdByScreenRectangle = GetWindowsIdByScreenRectangle();

                    // Get all the relevant modes, and loop through each one:
                    var relevantModes = DisplayModes.Where(d => DisplayPaths.Select(p => p.sourceInfo.id).Contains(d.id) && d.infoType == Win32ApiEnumerations.DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE);
                    // relevantModes is a lazy query, so this Count() and the loop each evaluate
                    // it. Only source modes are taken, as the loop reads their source mode.
                    log.InfoFormat("GetPositionsAndWindowsIdsByScreenNumber: Relevant modes count is {0}.", relevantModes.Count());

                    foreach (var m in relevantModes)
                    {
                        // The key is the source id, for example "2" for a mode with id 2, and not
                        // the monitor number.
                        String key = m.id.ToString();

                        // Source mode position and Screen.Bounds are both desktop coordinates, so
                        // they can be compared directly; the unsigned width and height are cast to
                        // int.
                        Rectangle rect = new Rectangle(m.modeInfo.sourceMode.position.x, m.modeInfo.sourceMode.position.y,
                            (int)m.modeInfo.sourceMode.width, (int)m.modeInfo.sourceMode.height);

                        // Rectangle.Equals needs all four values to match: a source at 1920,0
                        // sized 1920x1080 pairs only with a screen that has exactly those bounds.
                        // If two screens share bounds, the first one wins.
                        var rectAndId = windowsIdByScreenRectangle.FirstOrDefault(p => p.Item1.Equals(rect));

                        if (rectAndId != null)
                        {
                            // Dictionary.Add throws on a repeated key, which ends the loop and
                            // keeps only the entries added before it.
                            _positionsAndWindowsIdsByScreenNumber.Add(key, rectAndId);
                        }
                        else
                        {
                            // A source with no matching screen is logged and left out of the
                            // result.
                            log.InfoFormat("GetPositionsAndWindowsIdsByScreenNumber: rectAndId not found for key {0}.", key);
                        }
                    }
                }
                catch (Exception exc)
                {
                    log.Error("GetPositionsAndWindowsIdsByScreenNumber error", exc);
                }

                log.InfoFormat("Init. of positionsAndWindowsIdsByScreenNumber finished. Returning {0} items.", _positionsAndWindowsIdsByScreenNumber.Count);
            }
            
            return _positionsAndWindowsIdsByScreenNumber;
        }

        public static void ResetDisplayPositionsCache()
        {
            log.Info("ResetDisplayPositionsCache() called.");
            // Each getter rebuilds its cache when it finds null, so clearing all three here makes
            // the next call query the display configuration and monitor list again.
            _monitorsInfo = null;
            _rectangleByWindowsId = null;
            _positionsAndWindowsIdsByScreenNumber = null;
        }

        /// <summary>
        /// This method gets the windows id number for each screen (and the other part is that we need to know the rectangle
        /// of each screen in the system, in order to return this part too). 
        /// </summary>
        /// <returns></returns>
        private static List<Tuple<Rectangle, int>> GetWindowsIdByScreenRectangle()
        {
            if (_rectangleByWindowsId == null || !_rectangleByWindowsId.Any())
            {
                log.Info("Starting init. of windowsIdByScreenRectangle");

                List<Tuple<Rectangle, Int32>> toReturn = new List<Tuple<Rectangle, Int32>>();

                var allScreenList = Screen.AllScreens;
                int allScreenLength = allScreenList.Count();

                // First we need the list that will order the screen's devices by order as expected.
                for (int i = 0; i < allScreenLength; i++)
                {
                    int windowsId = 0;
                    // An empty monitorsInfo, left by an unsupported OS or a failed build, falls
                    // back to enumeration order: the third screen gets number 3.
                    if (!monitorsInfo.Any())
                    {
                        windowsId = i + 1;
                    }
                    else if (i == 0 && allScreenList[i].Primary)
                    {
                        // Only the first enumerated screen, and only when it is the primary one,
                        // is set to 1 without a lookup.
                        log.Info("Function 'windowsIdByScreenRectangle', Rule exception - Id is set to 1.");
                        windowsId = 1;
                    }
                    else
                    {
                        int length = 0;

                        // Cuts the device name at the first space or NUL character, so trailing
                        // padding is dropped before the lookup.
                        while (length < allScreenList[i].DeviceName.Length &&
                               (allScreenList[i].DeviceName[length] != ' ' && allScreenList[i].DeviceName[length] != '\0'))
                        {
                            length++;
                        }

                        // The added backslash stops a shorter display number from matching a
                        // longer one: \\.\DISPLAY2\ is found in a name under \\.\DISPLAY2\ but not
                        // in one under \\.\DISPLAY21\.
                        string deviceName = allScreenList[i].DeviceName.Substring(0, length) + @"\";

                        if (!monitorsInfo.Any(m => m.Device_Name.Contains(deviceName)))
                        {
                            string msg = string.Join(Environment.NewLine, monitorsInfo.Select(m => $"Device_Name: {m.Device_Name}, Device_ID: {m.Device_ID}, Device_String: {m.Device_String}, Hardware_ID: {m.Hardware_ID};"));
                            log.Error($"monitorsInfo Device_Name's has no item that contains '{deviceName}'. monitorsInfo Listing: {msg}");
                            // Not caught here: it ends the loop, leaves the cache unset and
                            // reaches the catch in GetPositionsAndWindowsIdsByScreenNumber.
                            throw new Exception("deviceName not found in monitorsInfo");
                        }
                        else
                        {
                            // When several entries match, the last one decides; its zero-based
                            // index plus one is the number, so index 0 gives 1.
                            var lastMonitorInfo = monitorsInfo.LastOrDefault(m => m.Device_Name.Contains(deviceName));
                            int index = monitorsInfo.ToList().IndexOf(lastMonitorInfo);
                            windowsId = index + 1;
                        }
                    }
                    toReturn.Add(new Tuple<Rectangle, int>(allScreenList[i].Bounds, windowsId));
                }

                // Stored only after every screen has been numbered, so a failed lookup never
                // caches a partial list.
                _rectangleByWindowsId = toReturn;
                log.Info($"Init. of windowsIdByScreenRectangle finished. Returning {_rectangleByWindowsId.Count} items: { string.Join(",", _rectangleByWindowsId.Select(w => w.Item2)) }");
            }
            
            return _rectangleByWindowsId;
        }

        // Get a list of all of the monitors, sorted in the standard way:
        private static List<DisplayDevInformation.DisplayDevInformation.MONITOR_INFORMATION> monitorsInfo
        {
            get
            {
                // Every failure path below stores an empty list, so the build is tried again on
                // the next read.
                if (_monitorsInfo is null || !_monitorsInfo.Any())
                {
                    log.Info("Starting init. of monitorsInfo");

                    try
                    {
                        OperatingSystem OS = System.Environment.OSVersion;
                        // Only a Windows NT platform that reports a major version of 6 or higher
                        // and a minor version of 1 or higher gets the lookup; any other version
                        // takes the else branch.
                        if (OS.Platform == PlatformID.Win32NT &&
                            OS.Version.Major >= 6 &&
                            OS.Version.Minor >= 1)
                        {
                            // Using the AllMonitors, get a list of the physical monitors which are NOT mirrored...
                            var di = new DisplayDevInformation.DisplayDevInformation();

                            // Entries whose Device_Name does not end in '0', one per Registry_Key,
                            // keeping the first of each group; this query is lazy and runs again
                            // each time it is read below.
                            var monitorsNo0 = di.AllMonitors
                                .Where(m => m.Device_Name.Last() != '0')
                                .GroupBy(m => m.Registry_Key)
                                .Select(y => y.First());

                            // ... and see what multi displays we have, by finding all of the monitors that are mirrored...
                            var monitorsMirrored = di.AllMonitors
                                .Where(m => m.Device_Name.Last() == '0')
                                .Where(m => !monitorsNo0.Select(m0 => Convert.ToInt64(m0.Registry_Key.Substring(m0.Registry_Key.IndexOf("UID") + 3))).Contains(Convert.ToInt64(m.Registry_Key.Substring(m.Registry_Key.IndexOf("UID") + 3))))
                                .GroupBy(m => m.Registry_Key)
                                .Select(y => y.First());

                            // ... and adding them at the end of the list:
                            _monitorsInfo = monitorsNo0.ToList();
                            // The '0' entries are added after all the others, and only those whose
                            // number after UID differs from every number in the first group, so a
                            // display already listed there is not added twice.
                            _monitorsInfo.AddRange(monitorsMirrored);

                            // When a Registry_Key repeats, entries are first ordered by the single
                            // character after DISPLAY, which puts DISPLAY1 and DISPLAY10 in the
                            // same group.
                            if (_monitorsInfo.GroupBy(m => m.Registry_Key)
                                .Any(x => x.Count() > 1))
                            {
                                // In WINDOWS 10, the wallision monitors are mirrored by nature:
                                _monitorsInfo = _monitorsInfo
                                    .OrderBy(m => m.Device_Name.Substring(m.Device_Name.IndexOf("DISPLAY") + "DISPLAY".Length, 1))
                                    .ThenBy(monitor => Convert.ToInt64(monitor.Registry_Key.Substring(monitor.Registry_Key.IndexOf("UID") + 3)))
                                    .ToList();
                            }
                            else
                            {
                                // The number after UID is read as a long, so UID999 sorts before
                                // UID1000, unlike text order; text that is not a number throws and
                                // is handled by the catch below.
                                _monitorsInfo = _monitorsInfo.OrderBy(monitor => Convert.ToInt64(monitor.Registry_Key.Substring(monitor.Registry_Key.IndexOf("UID") + 3))).ToList();
                            }

                            // Compares the two characters after DISPLAY with "1\", so DISPLAY1 is
                            // picked but DISPLAY10 is not.
                            var monitorPrimary = _monitorsInfo.FirstOrDefault(m => m.Device_Name.Substring(m.Device_Name.IndexOf("DISPLAY") + "DISPLAY".Length, 2) == "1\\");
                            if (monitorPrimary != null && _monitorsInfo.First().Device_Name != monitorPrimary.Device_Name)
                            {
                                // Moves the DISPLAY1 entry to index 0, so it gets number 1; the
                                // entries that stood before it each move one place back.
                                _monitorsInfo.Remove(monitorPrimary);
                                _monitorsInfo.Insert(0, monitorPrimary);
                            }
                        }
                        else
                        {
                            log.Info("Property Get of 'monitorsInfo': Old OS detected.");
                            _monitorsInfo = new List<DisplayDevInformation.DisplayDevInformation.MONITOR_INFORMATION>();
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Property Get of 'monitorsInfo' error.", ex);
                        // Any failure, such as a parse error in a UID number, leaves an empty
                        // list, which sends GetWindowsIdByScreenRectangle to its enumeration-order
                        // fallback.
                        _monitorsInfo = new List<DisplayDevInformation.DisplayDevInformation.MONITOR_INFORMATION>();
                    }

                    log.InfoFormat("Init. of monitorsInfo finished. Returning {0} items.", _monitorsInfo.Count);
                }

                return _monitorsInfo;
            }
        }
    }
}
