/*
 * Checks presets through the page bridge. Stored presets are kept as text. The current preset is
 * built from the registry's clients and their wall indexes. Applying a preset writes driver
 * settings, opens or closes calibration screens and sends the updated preset to the page. Client
 * and Arranged build the inputs, and LastPresetSent reads back the most recent updatePreset script
 * from the captured output. Tests that set a WallIndex in the registry remove it right after the
 * call.
 */
using System.Linq;
using System.Windows.Forms;
using ChromiumConcept.BusinessLayer.Helpers;
using ChromiumConcept.BusinessLayer.Models;
using ChromiumConcept.Util;
using Newtonsoft.Json;
using Xunit;

namespace ChromiumConcept.Tests
{
    public class PresetTests : ProgramTest
    {
        private static Monitor Client(int k)
        {
            // All fields are fixed except Id, ScreenName and LeftPosition, which is 10·k, so
            // client1 starts at x = 10.
            return new Monitor { Id = "client" + k, ScreenName = "client" + k, Width = 1280, Height = 720, Angle = 90, LeftPosition = 10 * k, Brightness = 5, CompressionQuality = 80 };
        }

        /// <summary>
        /// client1 extended, client2 and client3 in video wall 16, client4 in mirror group 0.
        /// </summary>
        private static Preset Arranged()
        {
            // Covers each kind of group: extended, video wall 16 at 2560 × 1440 and mirror group
            // 0.
            return new Preset
            {
                _ExtendedGroup = new Wall { Monitors = { Client(1) } },
                _VideoWalls = { new Wall { WallIndex = 16, ResolutionW = 2560, ResolutionH = 1440, Monitors = { Client(2), Client(3) } } },
                _MirrorGroups = { new Wall { WallIndex = 0, Monitors = { Client(4) } } }
            };
        }

        private Preset LastPresetSent()
        {
            // The last matching line is taken, since several updatePreset scripts may have been
            // printed.
            string line = Output.Split('\n').Last(l => l.StartsWith("script: window.updatePreset("));
            // Takes the text between the first '(' and the last ')', the quoted JSON string
            // literal passed to updatePreset.
            string literal = line.Substring(line.IndexOf('(') + 1, line.LastIndexOf(')') - line.IndexOf('(') - 1);
            // Two passes: the first unescapes the string literal and the second reads the preset
            // from it.
            return JsonConvert.DeserializeObject<Preset>(JsonConvert.DeserializeObject<string>(literal));
        }

        private static int CalibrationScreens => Application.OpenForms.Cast<Form>().Count(f => f.BackgroundImage != null);

        [Fact]
        public void PresetsAreEmptyUntilStoredAndThenKept()
        {
            Assert.Equal("=> []", Call("GetStoredPresets"));
            // The argument is a JSON array holding one string; GetStoredPresets later returns that
            // string's content unchanged.
            Call("StorePresets [\"[{\\\"_Title\\\":\\\"Evening\\\"}]\"]");
            Assert.Equal("=> [{\"_Title\":\"Evening\"}]", Call("GetStoredPresets"));
        }

        [Fact]
        public void TheCurrentPresetHoldsTheConnectedClientsAndTheirWalls()
        {
            // Only client2 is put in wall 17, so the other three connected clients should appear
            // in the extended group.
            Driver.SetValue("client2", "WallIndex", 17);
            var preset = JsonConvert.DeserializeObject<Preset>(Call("GetCurrentPreset").Substring("=> ".Length));
            Driver.SetValue("client2", "WallIndex", null);
            var client3 = preset._ExtendedGroup.Monitors.Single(m => m.Id == "client3");
            Assert.Equal(new object[] { 3, "127.0.0.3", true, 1920, 1080 }, new object[] { client3.MonitorIndex, client3.ClientIP, client3.IsActive, client3.Width, client3.Height });
            Assert.Equal(3, preset._ExtendedGroup.Monitors.Count);
            Assert.Equal("client2", preset._VideoWalls.Single(w => w.WallIndex == 17).Monitors.Single().Id);
        }

        [Fact]
        public void MonitorsAreGroupedByTheRangeOfTheirWallIndex()
        {
            // 15 and 16 lie on either side of the boundary: 15 is expected in a mirror group and
            // 16 in a video wall.
            Driver.SetValue("client1", "WallIndex", 15);
            Driver.SetValue("client2", "WallIndex", 16);
            var preset = JsonConvert.DeserializeObject<Preset>(Call("GetCurrentPreset").Substring("=> ".Length));
            Driver.SetValue("client1", "WallIndex", null);
            Driver.SetValue("client2", "WallIndex", null);
            Assert.Equal("client1", preset._MirrorGroups.Single(w => w.WallIndex == 15).Monitors.Single().Id);
            Assert.Equal("client2", preset._VideoWalls.Single(w => w.WallIndex == 16).Monitors.Single().Id);
        }

        [Fact]
        public void ApplyingAPresetWritesTheDriverSettingsAndUpdatesThePage()
        {
            Call("ApplyPreset " + JsonConvert.SerializeObject(Arranged()));
            // For client1, the expected values are its size, Rotation 90 from Angle, OriginX 10
            // from LeftPosition, and the preset's brightness and quality. Contrast is 0 and
            // subsampling 2, since Client sets neither. It has no WallIndex because it is
            // extended.
            Assert.Equal(new object[] { 1280, 720, 90, 10, 5, 0, 2, 80, null }, new[] { "Width", "Height", "Rotation", "OriginX", "Brightness", "Contrast", "CompressionSubSampling", "CompressionQuality", "WallIndex" }.Select(name => Driver.Value("client1", name)));
            Assert.Equal(16, Driver.Value("client3", "WallIndex"));
            Assert.Equal(0, Driver.Value("client4", "WallIndex"));
            Assert.Equal(2560, Driver.Value("wall16", "Width"));
            // After applying, the progress flag is off and exactly one calibration screen is open.
            Assert.False(Utils.ShowProgressForm);
            Assert.Equal(1, CalibrationScreens);
            Assert.Equal(new[] { "client2", "client3" }, LastPresetSent()._VideoWalls.Single().Monitors.Select(m => m.Id));
        }

        [Fact]
        public void AMonitorMovedOutOfAWallLosesItsWallIndex()
        {
            var preset = Arranged();
            Call("ApplyPreset " + JsonConvert.SerializeObject(preset));
            // Moves client2 from wall 16 to the extended group before applying again.
            preset._ExtendedGroup.Monitors.Add(preset._VideoWalls[0].Monitors[0]);
            preset._VideoWalls[0].Monitors.RemoveAt(0);
            Call("ApplyPreset " + JsonConvert.SerializeObject(preset));
            Assert.Null(Driver.Value("client2", "WallIndex"));
            Assert.Equal(16, Driver.Value("client3", "WallIndex"));
        }

        [Fact]
        public void WallsWithoutASizeTakeTheirResolutionOrTheDefault()
        {
            var preset = new Preset
            {
                _MirrorGroups = { new Wall { WallIndex = 2, Monitors = { Client(1) } } },
                _VideoWalls = { new Wall { WallIndex = 20, ResolutionW = 2560, ResolutionH = 1440 }, new Wall { WallIndex = 21, WallWidth = 640, WallHeight = 480 } }
            };
            // Called directly, without the window: the unsized mirror group gets 1920 × 1080, wall
            // 20 takes its resolution, wall 21 keeps its size, and the monitor gets its group's
            // index 2.
            PresetHelper.ChangePresetProperties(preset);
            Assert.Equal(new int?[] { 1920, 1080, 2560, 1440, 640, 480 }, new[] { preset._MirrorGroups[0] }.Concat(preset._VideoWalls).SelectMany(w => new[] { w.WallWidth, w.WallHeight }));
            Assert.Equal(2, preset._MirrorGroups[0].Monitors[0].WallIndex);
        }

        [Fact]
        public void OkAppliesWithoutCalibrationScreensAndClosesTheProgram()
        {
            // Ok must write the same settings as ApplyPreset, open no calibration screen and hide
            // the window.
            Call("Ok " + JsonConvert.SerializeObject(Arranged()));
            Assert.Equal(16, Driver.Value("client2", "WallIndex"));
            Assert.Equal(0, CalibrationScreens);
            Assert.False(Window.Visible);
        }

        [Fact]
        public void CancelClosesTheProgram()
        {
            Call("Cancel");
            Assert.False(Window.Visible);
        }

        [Fact]
        public void RefreshingShowsADisconnectedMonitorInactive()
        {
            Call("ApplyPreset " + JsonConvert.SerializeObject(Arranged()));
            // Connect(3) marks client4 disconnected; the refreshed preset sent to the page must
            // still list it in the mirror group, as inactive.
            Driver.Connect(3);
            Call("RefreshMonitors");
            var monitors = LastPresetSent()._MirrorGroups.Single().Monitors;
            Assert.False(monitors.Single(m => m.Id == "client4").IsActive);
        }
    }
}
