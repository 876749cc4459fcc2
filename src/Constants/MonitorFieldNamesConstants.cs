/*
 * Gathers monitor field names as string constants, each spelled exactly like the field that holds
 * it, so callers can share one spelling instead of repeating literals. Because they are static
 * readonly rather than const, the values are read at run time and are not copied into calling
 * code. The class is internal, so only its own assembly can use it.
 */
namespace ChromiumConcept.BusinessLayer.Constants
{
    /// <summary>
    /// Summary description for MonitorFieldNamesConstants.
    /// </summary>
    internal static class MonitorFieldNamesConstants
    {
        public static readonly string AdapterLUID = "AdapterLUID";

        public static readonly string Row = "Row";

        public static readonly string Column = "Column";

        public static readonly string Width = "Width";

        public static readonly string Height = "Height";

        public static readonly string Rotation = "Rotation";

        public static readonly string WallIndex = "WallIndex";

        public static readonly string OriginX = "OriginX";

        public static readonly string OriginY = "OriginY";

        public static readonly string Brightness = "Brightness";

        public static readonly string Contrast = "Contrast";

        public static readonly string CompressionSubSampling = "CompressionSubSampling";

        public static readonly string CompressionQuality = "CompressionQuality";

        public static readonly string MonitorAssignment = "MonitorAssignment";

        public static readonly string VideoPresentTargetID = "VideoPresentTargetID";

        public static readonly string ClientDescription = "ClientDescription";

        public static readonly string ClientConnected = "ClientConnected";
    }
}
