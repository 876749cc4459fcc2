/*
 * Brightness, contrast and compression settings for the monitor with this Id, deserialized in
 * ApplyMonitorAdjustments.
 */
namespace ChromiumConcept.BusinessLayer.Models
{
    public class MonitorAdjustments
    {
        public string Id { get; set; }
        public int CompressionSubSampling { get; set; }
        public int Contrast { get; set; }
        public int Brightness { get; set; }
        public int CompressionQuality { get; set; }
    }
}
