namespace ChromiumConcept.BusinessLayer.Models
{
    /// <summary>
    /// What a client monitor is used as.
    /// </summary>
    public enum FunctionType
    {
        iDisplay
    }
}
