/*
 * Shows a numbered splash window centred on each connected screen that matches a known display
 * name, and later closes them. Each window runs modally on its own thread. The opening call waits
 * on a semaphore until every window has been shown, and returns the list that CloseWindows later
 * uses to close them from other threads.
 */
namespace ChromiumConcept.BusinessLayer
{
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using Resources;

    public class ScreensIdentifier
    {
        public static List<SplashNameId> IdentifyScreen(ref List<IdentityScreenModel> spaceDScreens)
        {
            var identityWindows = new List<SplashNameId>();
            // Released once for each window when it is shown; the list is returned when every
            // window is in it, with its handle.
            var shown = new SemaphoreSlim(0);
            int windowsCount = 0;
            foreach (var screen in Screen.AllScreens)
            {
                // A screen is matched when its device name equals a record's DisplayName; screens
                // with no matching record get no window.
                var curScreen = spaceDScreens.FirstOrDefault(item => item.DisplayName == screen.DeviceName);
                if (curScreen != null)
                {
                    // Each window runs its own modal loop on its own thread.
                    Thread thread = new Thread(() =>
                    {
                        // The using block disposes the window once ShowDialog returns, which
                        // happens after CloseWindows posts Close to this thread.
                        using (var identityWindow = new SplashNameId(curScreen.ClientIp, curScreen.Index.ToString(), screen.Bounds))
                        {
                            identityWindow.Shown += (sender, e) =>
                            {
                                // The lock is needed because several window threads add to the
                                // same list concurrently.
                                lock (identityWindows)
                                {
                                    identityWindows.Add(identityWindow);
                                }
                                shown.Release();
                            };
                            SetFormLocation(screen, identityWindow);
                            identityWindow.WindowState = FormWindowState.Normal;
                            identityWindow.BringToFront();
                            identityWindow.TopLevel = true;
                            identityWindow.Focus();
                            identityWindow.ShowDialog();
                        }
                    });
                    thread.Start();
                    windowsCount++;
                }
            }
            // Waits once for each started thread, so the call blocks until every window has raised
            // Shown.
            for (int i = 0; i < windowsCount; i++)
            {
                shown.Wait();
            }
            shown.Dispose();
            return identityWindows;
        }

        public static void CloseWindows(ref List<SplashNameId> identityWindows)
        {
            if (identityWindows != null)
            {
                foreach (var identityWindow in identityWindows)
                {
                    // Closing is posted through BeginInvoke because each window belongs to the
                    // thread that created it; a window the user has closed has no handle left.
                    if (identityWindow.IsHandleCreated)
                    {
                        identityWindow.BeginInvoke(new Action(identityWindow.Close));
                    }
                }
                // The list is emptied at once, without waiting for the posted Close calls to run.
                identityWindows.Clear();
            }
        }

        /// <summary>
        /// Centres the window on the screen. For example, a screen at X 1920 and width 1920 with a
        /// 400-wide window gives Left = 1920 + 960 - 200 = 2680.
        /// </summary>
        private static void SetFormLocation(Screen screen, Form identityWindow)
        {
            identityWindow.Left = screen.Bounds.X + (int)Math.Round(0.5 * screen.Bounds.Width) - (int)Math.Round(0.5 * identityWindow.Width);
            identityWindow.Top = screen.Bounds.Y + (int)Math.Round(0.5 * screen.Bounds.Height) - (int)Math.Round(0.5 * identityWindow.Height);
        }
    }
}
