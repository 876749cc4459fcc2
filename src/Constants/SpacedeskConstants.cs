/*
 * Collects registry key names, subkey paths, value names and indicator values. The first four
 * entries are single key names without separators, while the @ strings are complete subkey paths.
 * SYSTEM, CurrentControlSet and Services follow the standard Windows registry layout under which
 * service settings are stored.
 */
namespace ChromiumConcept.BusinessLayer.Constants
{
    internal static class SpacedeskConstants
    {
        public static readonly string SystemKeyName = "SYSTEM";

        public static readonly string CurrentControlSetKeyName = "CurrentControlSet";

        public static readonly string ServicesKeyName = "Services";

        public static readonly string SpacedeskServiceKeyName = "spacedeskService";

        public static readonly string BaseSettingsKey = @"SOFTWARE\datronicsoft\spacedesk";

        /// <summary>
        /// Holds the same text as VolatileSubKey below.
        /// </summary>
        public static readonly string WAllInfo = "Volatile";

        public static readonly string WallPaperKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Wallpapers";

        public static readonly string EnumSubKey = @"SOFTWARE\datronicsoft\v3DDK\Enum";

        public static readonly string ConnectorsAdapter0Key = @"SOFTWARE\datronicsoft\spcdsk\ConnectorsAdapter0";

        public static readonly string EnumCreativeWallsSubKey = @"SOFTWARE\datronicsoft\spcdsk\EnumCreativeWalls";

        public static readonly string WallName = "Wall";

        public static readonly string VolatileSubKey = "Volatile";

        public static readonly string VideoWallEnabled = "VideoWallEnabled";

        public static readonly string DisplaySettingsWasSet = "DisplaySettingsWasSet";

        /// <summary>
        /// All three indicators share the value 1.
        /// </summary>
        public static readonly int VideoWallEnabledIndicator = 1;

        public static readonly int DisplaySettingsWasSetIndicator = 1;

        public static readonly int MonitorConnectedIndicator = 1;
    }
}
