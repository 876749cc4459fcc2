/*
 * Supplies default values for a wall and for a single monitor: a 1920x1080 resolution, zero angle
 * and position, and default brightness, contrast and compression settings. The import brings in
 * FunctionType for the default monitor type.
 */
using ChromiumConcept.BusinessLayer.Models;


namespace ChromiumConcept.BusinessLayer.Constants.Spacedesk
{
    /// <summary>
    /// Summary description for MonitorDefaultValuesConstants.
    /// </summary>
    public static class MonitorDefaultValuesConstants
    {
        public const int WallZoom = 1;

        public const int WallRatio = 27;

        public const int WallResolutionW = 1920;

        public const int WallResolutionH = 1080;

        public const int WallCanvasWidth = 437;

        public const int WallCanvasHeight = 250;

        public const bool WallIsAligned = true;

        public const int MonitorWidth = 1920;

        public const int MonitorHeight = 1080;

        public const int MonitorAngle = 0;

        public const int MonitorLeftPosition = 0;

        public const int MonitorTopPosition = 0;

        public const FunctionType MonitorType = FunctionType.iDisplay;

        /// <summary>
        /// From here on the values are static readonly rather than const, so they are read at run
        /// time instead of being copied into callers.
        /// </summary>
        public static readonly int Brightness = 0;

        public static readonly int Contrast = 0;

        public static readonly int CompressionSubSampling = 2;

        public static readonly int CompressionQuality = 70;

        public static readonly int ZeroValue = 0;
    }
}
