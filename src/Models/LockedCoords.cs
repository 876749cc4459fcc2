namespace ChromiumConcept.BusinessLayer.Models
{
    /// <summary>
    /// This is for locked-state coordinates in the backend side
    /// <see cref="Wall.LockedCoords"/>
    /// </summary>
    public class LockedCoords
    {
        /// <summary>
        /// Position of the item in its locked state.
        /// </summary>
        public double Top { get; set; }
        public double Left { get; set; }
    }
}
