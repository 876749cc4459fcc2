/*
 * Checks the page bridge's monitor calls against the registry values that the Driver helper reads
 * and writes: adjustment writes, matching of clients to screens, identity windows and the
 * calibration screens shown for uncalibrated walls. Open windows are found through
 * Application.OpenForms, and a calibration screen is any form with a background image. Because the
 * identity windows live on their own threads, their count is polled rather than read once.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ChromiumConcept.BusinessLayer.Resources;
using ChromiumConcept.DataLayer;
using Xunit;

namespace ChromiumConcept.Tests
{
    public class MonitorTests : ProgramTest
    {
        /// <summary>
        /// Recomputed on every read, so each assertion sees the forms open at that moment.
        /// </summary>
        private static Form[] CalibrationScreens => Application.OpenForms.Cast<Form>().Where(f => f.BackgroundImage != null).ToArray();

        private static SplashNameId[] IdentityWindows => Application.OpenForms.OfType<SplashNameId>().ToArray();

        /// <summary>
        /// The identity windows run on their own threads: waits up to five seconds for their count.
        /// </summary>
        private static int IdentityWindowsSettledAt(int count)
        {
            // 50 tries of 100 ms give the five seconds; it returns the count actually reached, so
            // a timed-out assertion reports it.
            for (int i = 0; i < 50 && IdentityWindows.Length != count; i++)
            {
                Thread.Sleep(100);
            }
            return IdentityWindows.Length;
        }

        /// <summary>
        /// The page calls from another thread than the window's, as the browser does.
        /// </summary>
        [Fact]
        public void OnlyTheLastOfTwoQuickAdjustmentsIsWritten()
        {
            // Each call is awaited, so the second follows the first at once; the 1.5 s sleep
            // leaves time for the pending write, and client1 must not end with Brightness 1.
            Task.Run(() => Call("ApplyMonitorAdjustments {\"Id\":\"client1\",\"Brightness\":1,\"Contrast\":1,\"CompressionSubSampling\":1,\"CompressionQuality\":1}")).Wait();
            Task.Run(() => Call("ApplyMonitorAdjustments {\"Id\":\"client2\",\"Brightness\":7,\"Contrast\":8,\"CompressionSubSampling\":3,\"CompressionQuality\":60}")).Wait();
            Thread.Sleep(1500);
            // Registry values come back boxed as int, hence the object array.
            Assert.Equal(new object[] { 7, 8, 3, 60 }, new[] { "Brightness", "Contrast", "CompressionSubSampling", "CompressionQuality" }.Select(name => Driver.Value("client2", name)));
            Assert.NotEqual(1, Driver.Value("client1", "Brightness"));
        }

        [Fact]
        public void IdentifyMatchesEachClientToItsScreen()
        {
            // Driver gives client k the address 127.0.0.k; ordering by Index keeps the comparison
            // independent of enumeration order.
            var screens = RegistryManager.GetScreensDetails().OrderBy(s => s.Index);
            Assert.Equal(new[] { "1 127.0.0.1 Display 1", "2 127.0.0.2 Display 2" }, screens.Select(s => $"{s.Index} {s.ClientIp} {s.DisplayName}"));
        }

        [Fact]
        public void IdentityWindowsCloseRightAfterOpeningAndAfterTheUserClosedOne()
        {
            // Closing straight after opening must leave no window, although the windows start on
            // other threads.
            Call("IdentifyMonitors [true]");
            Assert.Null(Call("IdentifyMonitors [false]"));
            Assert.Equal(0, IdentityWindowsSettledAt(0));
            Call("IdentifyMonitors [true]");
            Assert.Equal(2, IdentityWindowsSettledAt(2));
            // Under Mono, of several modal windows only the active one, shown last, can close.
            var closedByTheUser = IdentityWindows.Last();
            // A form must be closed on its own thread, hence Invoke.
            closedByTheUser.Invoke(new Action(closedByTheUser.Close));
            Assert.Equal(1, IdentityWindowsSettledAt(1));
            // Once the user has closed one window, closing the rest must still work and leave none
            // open.
            Assert.Null(Call("IdentifyMonitors [false]"));
            Assert.Equal(0, IdentityWindowsSettledAt(0));
        }

        [Fact]
        public void AnUncalibratedWallGetsACalibrationScreenOverEachOfItsScreensUntilCalibrated()
        {
            // Wall 17, 1920 × 1080, holding only client1 and not calibrated, so a calibration
            // screen is expected.
            string wall = "{\"WallIndex\":17,\"WallWidth\":1920,\"WallHeight\":1080,\"IsCalibrated\":false,\"Monitors\":[{\"Id\":\"client1\",\"ScreenName\":\"client1\",\"WallIndex\":17}]}";
            Call("UpdateCalibrationScreens " + wall);
            Assert.Equal(1920, Driver.Value("wall17", "Width"));
            // The single calibration screen must cover the bounds of the second screen.
            Assert.Equal(Screen.AllScreens[1].Bounds, CalibrationScreens.Single().Bounds);
            // The same wall, now marked calibrated, must close its screen.
            Call("UpdateCalibrationScreens " + wall.Replace("false", "true"));
            Assert.Empty(CalibrationScreens);
        }

        [Fact]
        public void AWallWithoutASizeIsSavedAtTheDefaultSize()
        {
            // WallWidth and WallHeight are absent; the wall must be saved as 1920 × 1080.
            Assert.Null(Call("UpdateCalibrationScreens {\"WallIndex\":19,\"IsCalibrated\":true,\"Monitors\":[{\"Id\":\"client1\",\"ScreenName\":\"client1\",\"WallIndex\":19}]}"));
            Assert.Equal(new object[] { 1920, 1080 }, new[] { "Width", "Height" }.Select(name => Driver.Value("wall19", name)));
        }

        [Fact]
        public void AWallWithoutMonitorsChangesNothing()
        {
            // With an empty monitor list, no wall key is written and no screen is shown.
            Call("UpdateCalibrationScreens {\"WallIndex\":18,\"WallWidth\":1920,\"WallHeight\":1080,\"Monitors\":[]}");
            Assert.Null(Driver.Value("wall18", "Width"));
            Assert.Empty(CalibrationScreens);
        }
    }
}
