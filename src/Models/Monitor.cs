/*
 * Describes one monitor as exchanged with the page, and writes its display settings into an
 * existing registry subkey. A property left null is written as its default from
 * MonitorDefaultValuesConstants.
 */
namespace ChromiumConcept.BusinessLayer.Models
{
    using System.Runtime.Serialization;
    using Constants;
    using Microsoft.Win32;
    using static ChromiumConcept.BusinessLayer.Constants.MonitorFieldNamesConstants;
    using Spacedesk = Constants.Spacedesk;

    /// <summary>
    /// This class is recieved from the FE.
    /// It must correspond to monitorSchema.js
    /// </summary>
    
    public class Monitor
    {
        public string Id { get; set; }
        /// <summary>
        /// The setter is internal, so code outside this assembly can read this value but not set
        /// it.
        /// </summary>
        public string IdMappingValue { get; internal set; }
        public string ClientIP { get; set; }
        public FunctionType FunctionType { get; set; }
        public int? Column { get; set; }
        public int? Row { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? Angle { get; set; }
        public int? WallIndex { get; set; }
        public int? LeftPosition { get; set; }
        public int? TopPosition { get; set; }
        public string DisplayText { get; set; }
        public string ScreenName { get; set; }
        public int? Brightness { get; set; }
        public int? Contrast { get; set; }
        public int? CompressionSubSampling { get; set; }
        public int? CompressionQuality { get; set; }

        [IgnoreDataMember]
        public int? MonitorAssignment { get; set; }
        public int? MonitorIndex { get; set; }

        [IgnoreDataMember]
        public string AdapterLUID { get; set; }
        /// <summary>
        /// Starts as an empty instance, so the coordinates are non-null unless deserialized JSON
        /// sets them to null.
        /// </summary>
        public LockedCoords LockedCoords { get; set; } = new LockedCoords();
        public bool IsActive { get; set; }

        /// <summary>
        /// ScreenName must name an existing subkey of settingsKey, opened writable, because
        /// OpenSubKey returns null for a missing key. Size, rotation, origin, brightness, contrast
        /// and compression values are written on every call, each null replaced by its default.
        /// </summary>
        public void Save(RegistryKey settingsKey)
        {
            using (var screenMonitorKey = settingsKey.OpenSubKey(ScreenName, true))
            {
                screenMonitorKey.SetValue(MonitorFieldNamesConstants.Width, Width ?? Spacedesk.MonitorDefaultValuesConstants.MonitorWidth);
                screenMonitorKey.SetValue(MonitorFieldNamesConstants.Height, Height ?? Spacedesk.MonitorDefaultValuesConstants.MonitorHeight);
                screenMonitorKey.SetValue(Rotation, Angle ?? Spacedesk.MonitorDefaultValuesConstants.MonitorAngle);

                screenMonitorKey.SetValue(OriginX, LeftPosition ?? Spacedesk.MonitorDefaultValuesConstants.MonitorLeftPosition);
                screenMonitorKey.SetValue(OriginY, TopPosition ?? Spacedesk.MonitorDefaultValuesConstants.MonitorTopPosition);

                screenMonitorKey.SetValue(MonitorFieldNamesConstants.Brightness, Brightness ?? Spacedesk.MonitorDefaultValuesConstants.Brightness);
                screenMonitorKey.SetValue(MonitorFieldNamesConstants.Contrast, Contrast ?? Spacedesk.MonitorDefaultValuesConstants.Contrast);
                screenMonitorKey.SetValue(MonitorFieldNamesConstants.CompressionSubSampling, CompressionSubSampling ?? Spacedesk.MonitorDefaultValuesConstants.CompressionSubSampling);
                screenMonitorKey.SetValue(MonitorFieldNamesConstants.CompressionQuality, CompressionQuality ?? Spacedesk.MonitorDefaultValuesConstants.CompressionQuality);

                // WallIndex is written only when it is set and differs from the stored value. A
                // missing stored value reads as null, so it counts as different and is written.
                if (WallIndex != null)
                {
                    if ((int?)screenMonitorKey.GetValue(MonitorFieldNamesConstants.WallIndex) != WallIndex)
                    {
                        screenMonitorKey.SetValue(MonitorFieldNamesConstants.WallIndex, WallIndex);
                    }
                }
            }
        }
    }
}
