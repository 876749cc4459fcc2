namespace ChromiumConcept.BusinessLayer.Enumerations
{
    /// <summary>
    /// Licence type as stored in the licence file.
    /// </summary>
    public enum LicenseTypes
    {
        Permanent,
        Term
    }
}
