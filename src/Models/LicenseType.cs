namespace ChromiumConcept.BusinessLayer.Models
{
    /// <summary>
    /// Licence type as the page sends and receives it.
    /// </summary>
    public enum LicenseType
    {
        Permanent,
        Term
    }
}
