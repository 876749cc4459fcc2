/*
 * Holds one user-facing error text, built at type initialization with
 * DesktopConstants.ApplicationName spliced in.
 */
namespace ChromiumConcept.BusinessLayer.Constants
{
    internal static class SpacedeskErrorMessageConstants
    {
        public static readonly string Stopped = "In order to run the " + DesktopConstants.ApplicationName + " application, Spacedesk driver should be installed and its service running. ";
    }
}
