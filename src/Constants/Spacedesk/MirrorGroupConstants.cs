namespace ChromiumConcept.BusinessLayer.Constants.Spacedesk
{
    /// <summary>
    /// Summary description for MirrorGroupConstants.
    /// </summary>
    public static class MirrorGroupConstants
    {
        /// <summary>
        /// The inclusive range 0 to 15. VideoWallConstants starts at 16, so the two ranges never
        /// overlap.
        /// </summary>
        public static readonly int MinIndex = 0;

        public static readonly int MaxIndex = 15;
    }
}
