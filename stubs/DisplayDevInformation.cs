// Stand-in for the DisplayDevInformation library (Windows display device enumeration), which these
// machines lack: one monitor per Screen.AllScreens entry, with "UID<n>" in its registry key.
namespace DisplayDevInformation
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public class DisplayDevInformation
    {
        public class MONITOR_INFORMATION
        {
            public string Device_Name;
            public string Device_ID;
            public string Device_String;
            public string Hardware_ID;
            public string Registry_Key;
        }

        public List<MONITOR_INFORMATION> AllMonitors
        {
            get
            {
                return Screen.AllScreens.Select((screen, n) => new MONITOR_INFORMATION
                {
                    Device_Name = screen.DeviceName + @"\Monitor0",
                    Device_ID = @"MONITOR\SPACEDESK\UID" + n,
                    Device_String = "spacedesk monitor",
                    Hardware_ID = @"MONITOR\SPACEDESK",
                    Registry_Key = @"DISPLAY\SPACEDESK\UID" + n
                }).ToList();
            }
        }
    }
}
