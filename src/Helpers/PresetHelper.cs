using System.Linq;
using ChromiumConcept.BusinessLayer.Constants.Spacedesk;
using ChromiumConcept.BusinessLayer.Models;
using ChromiumConcept.DataLayer;

namespace ChromiumConcept.BusinessLayer.Helpers
{
    /// <summary>
    /// Prepares a preset from the page for saving to the driver's registry.
    /// </summary>
    public static class PresetHelper
    {
        /// <summary>
        /// Extended group monitors take their connector index from the registry.
        /// </summary>
        public static void SetMonitorIndexesInExtendedGroup(Preset preset)
        {
            var monitorsWithIndexes = RegistryManager.GetMonitorsWithIndexes();
            foreach (var monitor in preset._ExtendedGroup.Monitors)
            {
                if (monitorsWithIndexes.TryGetValue(monitor.Id, out int index))
                {
                    monitor.MonitorIndex = index;
                    monitor.DisplayText = index.ToString();
                }
            }
        }

        /// <summary>
        /// Monitors of mirror groups and video walls take their wall's index; a wall without a size
        /// takes its resolution, or the default wall resolution.
        /// </summary>
        public static void ChangePresetProperties(Preset preset)
        {
            foreach (var wall in preset._MirrorGroups.Concat(preset._VideoWalls))
            {
                wall.WallWidth = wall.WallWidth ?? wall.ResolutionW ?? MonitorDefaultValuesConstants.WallResolutionW;
                wall.WallHeight = wall.WallHeight ?? wall.ResolutionH ?? MonitorDefaultValuesConstants.WallResolutionH;
                foreach (var monitor in wall.Monitors)
                {
                    monitor.WallIndex = wall.WallIndex;
                }
            }
        }
    }
}
