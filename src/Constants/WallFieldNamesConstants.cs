/*
 * Holds wall field names as strings. All but WallName equal their field names; WallName holds
 * "Wall". Five of them also appear in MonitorFieldNamesConstants with the same text.
 */
namespace ChromiumConcept.BusinessLayer.Constants
{
    /// <summary>
    /// Summary description for WallConstants.
    /// </summary>
    internal static class WallFieldNamesConstants
    {
        public static readonly string VideoPresentTargetID = "VideoPresentTargetID";

        public static readonly string WallIndex = "WallIndex";

        public static readonly string WallDisplayHeight = "WallDisplayHeight";

        public static readonly string Width = "Width";

        public static readonly string Height = "Height";

        public static readonly string WallName = "Wall";

        public static readonly string AdapterLUID = "AdapterLUID";
    }
}
