using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ChromiumConcept.DataLayer;
using ChromiumConcept.Util;

namespace ChromiumConcept.BusinessLayer.Helpers
{
    /// <summary>
    /// Calibration screens: a grid over each screen of an uncalibrated video wall.
    /// </summary>
    public static class CalibrationHelper
    {
        private const int GridCellSize = 100;

        /// <summary>
        /// The open calibration screens by wall index.
        /// </summary>
        private static readonly Dictionary<int, List<Form>> CalibrationScreens = new Dictionary<int, List<Form>>();

        /// <summary>
        /// Closes the wall's calibration screens; opens them again over the wall's screens when the
        /// wall is not calibrated and the program is not closing after the apply.
        /// </summary>
        public static void SetBackgroundImage(bool isCalibrated, int wallIndex, bool closeAfterApply = false)
        {
            Utils.RunOnMainForm(() =>
            {
                if (CalibrationScreens.TryGetValue(wallIndex, out List<Form> openScreens))
                {
                    openScreens.ForEach(screen => screen.Close());
                    CalibrationScreens.Remove(wallIndex);
                }
                if (isCalibrated || closeAfterApply)
                {
                    return;
                }
                CalibrationScreens[wallIndex] = GetWallScreens(wallIndex).Select(screen =>
                {
                    var form = new Form
                    {
                        FormBorderStyle = FormBorderStyle.None,
                        TopMost = true,
                        ShowInTaskbar = false,
                        StartPosition = FormStartPosition.Manual,
                        Bounds = screen.Bounds,
                        BackgroundImage = DrawGrid(screen.Bounds.Size)
                    };
                    form.Show();
                    return form;
                }).ToList();
            });
        }

        /// <summary>
        /// The screens of the wall's monitors: their connector indexes matched to the client
        /// screens of the driver.
        /// </summary>
        private static List<Screen> GetWallScreens(int wallIndex)
        {
            var monitorsWithIndexes = RegistryManager.GetMonitorsWithIndexes();
            var indexes = RegistryManager.GetMonitorsNamesInWall(wallIndex.ToString())
                .Where(monitorsWithIndexes.ContainsKey)
                .Select(name => monitorsWithIndexes[name]);
            var displayNames = RegistryManager.GetScreensDetails()
                .Where(screen => indexes.Contains(screen.Index))
                .Select(screen => screen.DisplayName);
            return Screen.AllScreens.Where(screen => displayNames.Contains(screen.DeviceName)).ToList();
        }

        private static Bitmap DrawGrid(Size size)
        {
            var bitmap = new Bitmap(size.Width, size.Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Black);
                for (int x = 0; x <= size.Width; x += GridCellSize)
                {
                    graphics.DrawLine(Pens.White, x, 0, x, size.Height);
                }
                for (int y = 0; y <= size.Height; y += GridCellSize)
                {
                    graphics.DrawLine(Pens.White, 0, y, size.Width, y);
                }
                graphics.DrawLine(Pens.Red, 0, 0, size.Width, size.Height);
                graphics.DrawLine(Pens.Red, size.Width, 0, 0, size.Height);
            }
            return bitmap;
        }
    }
}
