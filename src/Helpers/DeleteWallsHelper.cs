using ChromiumConcept.BusinessLayer.Models;
using ChromiumConcept.DataLayer;

namespace ChromiumConcept.BusinessLayer.Helpers
{
    /// <summary>
    /// Takes monitors out of their walls in the driver's registry.
    /// </summary>
    public static class DeleteWallsHelper
    {
        /// <summary>
        /// Every extended group monitor loses its wall index, so a monitor moved out of a wall
        /// leaves it.
        /// </summary>
        public static void DeleteMonitorsFromWalls(Preset preset)
        {
            foreach (var monitor in preset._ExtendedGroup.Monitors)
            {
                RegistryManager.DeleteMonitorFromWall(monitor.Id);
            }
        }
    }
}
