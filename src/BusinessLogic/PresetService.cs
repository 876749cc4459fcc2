using System.Collections.Generic;
using System.Linq;
using ChromiumConcept.BusinessLayer.Constants.Spacedesk;
using ChromiumConcept.BusinessLayer.Models;
using ChromiumConcept.DataLayer;

namespace ChromiumConcept.BusinessLayer.BusinessLogic
{
    /// <summary>
    /// Builds the current preset from the last applied one and the driver's monitors.
    /// </summary>
    public class PresetService
    {
        /// <summary>
        /// The last applied preset, or an empty one, with every registry monitor it lacks added by
        /// its wall index: none to the extended group, a mirror group index to that mirror group,
        /// a video wall index to that video wall.
        /// </summary>
        public Preset GetCurrentPreset()
        {
            var preset = PresetsManager.ReadLast() ?? Preset.GetEmptyPreset();
            foreach (var monitor in RegistryManager.GetMonitorsFromRegistry())
            {
                if (preset.GetMonitor(monitor.Id) != null)
                {
                    continue;
                }
                monitor.Width = monitor.Width ?? MonitorDefaultValuesConstants.MonitorWidth;
                monitor.Height = monitor.Height ?? MonitorDefaultValuesConstants.MonitorHeight;
                monitor.Angle = monitor.Angle ?? MonitorDefaultValuesConstants.MonitorAngle;
                monitor.LeftPosition = monitor.LeftPosition ?? MonitorDefaultValuesConstants.MonitorLeftPosition;
                monitor.TopPosition = monitor.TopPosition ?? MonitorDefaultValuesConstants.MonitorTopPosition;
                monitor.FunctionType = MonitorDefaultValuesConstants.MonitorType;

                int? wallIndex = monitor.WallIndex;
                if (wallIndex >= MirrorGroupConstants.MinIndex && wallIndex <= MirrorGroupConstants.MaxIndex)
                {
                    GetOrAddWall(preset._MirrorGroups, wallIndex.Value).Monitors.Add(monitor);
                }
                else if (wallIndex >= VideoWallConstants.MinIndex && wallIndex <= VideoWallConstants.MaxIndex)
                {
                    GetOrAddWall(preset._VideoWalls, wallIndex.Value).Monitors.Add(monitor);
                }
                else
                {
                    preset._ExtendedGroup.Monitors.Add(monitor);
                }
            }
            return preset;
        }

        /// <summary>
        /// Marks each monitor of the last applied preset active as the registry says, inactive when
        /// the registry lacks it, and stores the preset again.
        /// </summary>
        public void UpdateActivityStatusOfMonitors()
        {
            var preset = PresetsManager.ReadLast();
            if (preset == null)
            {
                return;
            }
            var activeMonitorIds = RegistryManager.GetMonitorsFromRegistry().Where(m => m.IsActive).Select(m => m.Id).ToList();
            foreach (var monitor in new[] { preset._ExtendedGroup }.Concat(preset._MirrorGroups).Concat(preset._VideoWalls).SelectMany(w => w.Monitors))
            {
                monitor.IsActive = activeMonitorIds.Contains(monitor.Id);
            }
            PresetsManager.WriteLast(preset);
        }

        private static Wall GetOrAddWall(List<Wall> walls, int wallIndex)
        {
            var wall = walls.FirstOrDefault(w => w.WallIndex == wallIndex);
            if (wall == null)
            {
                wall = new Wall
                {
                    Id = wallIndex,
                    WallIndex = wallIndex,
                    Zoom = MonitorDefaultValuesConstants.WallZoom,
                    IsAligned = MonitorDefaultValuesConstants.WallIsAligned
                };
                walls.Add(wall);
            }
            return wall;
        }
    }
}
