namespace ChromiumConcept.BusinessLayer.Constants.Spacedesk
{
    /// <summary>
    /// Summary description for VideoWallConstants.
    /// </summary>
    public static class VideoWallConstants
    {
        /// <summary>
        /// The inclusive range 16 to 31, directly after the mirror group range 0 to 15.
        /// </summary>
        public static readonly int MinIndex = 16;

        public static readonly int MaxIndex = 31;
    }
}
