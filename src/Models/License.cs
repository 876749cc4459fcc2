/*
 * Page-facing license form. Its defaults apply to any field the JSON omits: one display, a
 * Permanent type and the version text "not set".
 */
namespace ChromiumConcept.BusinessLayer.Models
{
    public class License
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OrganizationName { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public int NumberOfDisplays { get; set; } = 1;
        public LicenseType LicenseType { get; set; } = LicenseType.Permanent;
        public string Version { get; set; } = "not set";
        public string AmazonOrderId { get; set; }
    }
}
