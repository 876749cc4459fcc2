/*
 * One monitor group or video wall as the page sees it, with layout, resolution, bezel and lock
 * settings. Only its width and height are written to the registry.
 */
namespace ChromiumConcept.BusinessLayer.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Microsoft.Win32;
    using Constants;
    using Spacedesk = Constants.Spacedesk;

    public class Wall
    {
        public int Id { get; set; }
        public int WallIndex { get; set; }
        public bool IsAligned { get; set; }
        public int? WallWidth { get; set; }
        public int? WallHeight { get; set; }
        public int? ResolutionW { get; set; }
        public int? ResolutionH { get; set; }

        public int? Rows { get; set; }
        public int? Columns { get; set; }
        public int BeselCorrectionW { get; set; }
        public int BeselCorrectionH { get; set; }
        public double Zoom { get; set; }
        public bool IsGridVisible { get; set; } 
        public bool IsSizeLocked { get; set; }
        public bool IsCalibrated { get; set; }

        [IgnoreDataMember]
        public string AdapterLUID { get; set; }

        [IgnoreDataMember]
        public int? VideoPresentTargetID { get; set; }

        public void Save(RegistryKey registryKey)
        {
            // Creates or opens a subkey named WallName followed by the wall index, so index 2 gets
            // the name with "2" appended. The key is volatile, so Windows drops it on restart.
            using (var wallKey = registryKey.CreateSubKey(WallFieldNamesConstants.WallName + WallIndex, true, RegistryOptions.Volatile))
            {
                // A width or height the page did not set is saved as the default wall resolution.
                wallKey.SetValue(WallFieldNamesConstants.Width, WallWidth ?? Spacedesk.MonitorDefaultValuesConstants.WallResolutionW);
                wallKey.SetValue(WallFieldNamesConstants.Height, WallHeight ?? Spacedesk.MonitorDefaultValuesConstants.WallResolutionH);
            }
        }
        /// <summary>
        /// Starts empty so callers can count or enumerate it without a null check, unless JSON sets
        /// it to null.
        /// </summary>
        public List<Monitor> Monitors { get; set; } = new List<Monitor>();
        public LockedArea LockedArea { get; set; } = new LockedArea();
        public LockedCoords LockedCoords { get; set; } = new LockedCoords();

    }
}
