/*
 * Holds application-wide values: product name strings, the license file name and its link flag, a
 * trial monitor limit, and Win32 window constants.
 */
namespace ChromiumConcept.BusinessLayer.Constants
{
    public static class DesktopConstants
    {
        public static readonly int AllowedNumberOfMonitorsForTrialPeriod = 4;

        public static readonly string PublisherName = "Bravavan Technologies";
        public static readonly string ApplicationName = "Spacewall";
        public const int SW_SHOW = 5;
        /// <summary>
        /// SWP values are bit flags for SetWindowPos and can be combined with bitwise OR; each SW
        /// value names a single ShowWindow command.
        /// </summary>
        public const short SWP_NOMOVE = 0x2;
        public const short SWP_NOSIZE = 1;
        public const short SWP_NOZORDER = 0x4;
        public const short SWP_SHOWWINDOW = 0x40;
        public const short SWP_HIDEWINDOW = 0x80;
        public const int SW_SHOWMAXIMIZED = 3; //maximizes the specified window.
        public const int RotateMonitor = 180;
        public const string TrailingZeros = "00000000";
        public const int ErrorSuccess = 0;
        public const bool DefaultShowLicenseLinkFlag = true;
        public const string LicenseFilename = "License.xml";
    }
}
