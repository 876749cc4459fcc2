// Stand-in for the WindowsDisplayAPI library (Windows display devices), which these machines
// lack: one display per Screen.AllScreens entry, with "UID<n>" in its device path, n its position.
namespace WindowsDisplayAPI
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public class Display
    {
        public string DisplayName { get; private set; }

        public bool IsGDIPrimary { get; private set; }

        public string DevicePath { get; private set; }

        public static IEnumerable<Display> GetDisplays()
        {
            return Screen.AllScreens.Select((screen, n) => new Display
            {
                DisplayName = screen.DeviceName,
                IsGDIPrimary = screen.Primary,
                DevicePath = @"\\?\DISPLAY#SPACEDESK#UID" + n
            }).ToList();
        }
    }
}
