using System;
using System.Threading;
using System.Threading.Tasks;
using ChromiumConcept.BusinessLayer.Constants;
using ChromiumConcept.BusinessLayer.Models;
using ChromiumConcept.DataLayer;

namespace ChromiumConcept.BusinessLayer.BusinessLogic
{
    /// <summary>
    /// Writes a monitor's image settings to the driver's registry.
    /// </summary>
    public class MonitorAdjustmentService
    {
        /// <summary>
        /// How long an adjustment waits for a newer one to replace it.
        /// </summary>
        private static readonly TimeSpan Delay = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Waits a moment, so a newer adjustment can cancel this one through the token, then writes
        /// the four values to the monitor's key.
        /// </summary>
        public async Task ApplyMonitorAdjustments(MonitorAdjustments adjustment, CancellationToken token)
        {
            await Task.Delay(Delay, token);
            RegistryManager.SetDwordToMonitor(adjustment.Id, MonitorFieldNamesConstants.Brightness, adjustment.Brightness);
            RegistryManager.SetDwordToMonitor(adjustment.Id, MonitorFieldNamesConstants.Contrast, adjustment.Contrast);
            RegistryManager.SetDwordToMonitor(adjustment.Id, MonitorFieldNamesConstants.CompressionSubSampling, adjustment.CompressionSubSampling);
            RegistryManager.SetDwordToMonitor(adjustment.Id, MonitorFieldNamesConstants.CompressionQuality, adjustment.CompressionQuality);
        }
    }
}
