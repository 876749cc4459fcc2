using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ChromiumConcept.BusinessLayer.Models.Enumerations
{
    /// <summary>
    /// The licence state reported to the page, by name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LicenseStatus
    {
        Trial,
        Registered,
        Expired
    }
}
