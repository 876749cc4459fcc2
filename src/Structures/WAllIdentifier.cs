/*
 * Value type pairing a string identifier with a wall index.
 */
namespace ChromiumConcept.BusinessLayer.Structures
{
    public struct WAllIdentifier
    {
        public string UID { get; set; }
        public int WallIndex { get; set; }
    }
}
