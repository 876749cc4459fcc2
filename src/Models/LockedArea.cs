namespace ChromiumConcept.BusinessLayer.Models
{
    /// <summary>
    /// This is for locked-state area in the backend side
    /// <see cref= "Wall.LockedArea"/>
    /// </summary>
    public class LockedArea
    {
        /// <summary>
        /// Edges of the wall's locked-state area, as set by the page.
        /// </summary>
        public double Top { get;  set; }
        public double Bottom { get;  set; }
        public double Left { get;  set; }
        public double Right { get;  set; }
    }
}
