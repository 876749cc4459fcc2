/*
 * Holds a screen's index, client IP and device name for identity splash windows.
 */
namespace ChromiumConcept.BusinessLayer.Models
{
    public class IdentityScreenModel
    {
        public int Index { get; set; }
        public string ClientIp { get; set; }
        public string DisplayName { get; set; }
    }
}
