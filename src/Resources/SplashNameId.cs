/*
 * Builds an identity window half the screen's width and height, with the index large in the middle
 * and the client IP in a strip below; every size follows the form's height.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ChromiumConcept.BusinessLayer.Resources
{
    /// <summary>
    /// Identity window: a borderless, topmost window, a quarter of the screen's size, showing the
    /// monitor's index large and its client IP below.
    /// </summary>
    public class SplashNameId : Form
    {
        public SplashNameId(string clientIp, string index, Rectangle screenBounds)
        {
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.White;
            Size = new Size(screenBounds.Width / 2, screenBounds.Height / 2);
            Controls.Add(new Label
            {
                Text = index,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(FontFamily.GenericSansSerif, Height / 3f, GraphicsUnit.Pixel)
            });
            // Added after the filling label, so docking lays this strip out first and the index
            // label fills only what is left above it; on a 1080-pixel screen the form is 540 high,
            // this strip 90 and its font 45.
            Controls.Add(new Label
            {
                Text = clientIp,
                Dock = DockStyle.Bottom,
                Height = Height / 6,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(FontFamily.GenericSansSerif, Height / 12f, GraphicsUnit.Pixel)
            });
        }
    }
}
