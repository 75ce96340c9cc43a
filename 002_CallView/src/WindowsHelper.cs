using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace CallView
{
    public static class WindowsHelper
    {
        /// <summary>
        /// Picks the screen that holds the window's top-left corner, so a window straddling two
        /// monitors reports the one its corner is on. The corner is in device-independent units and
        /// is scaled by the window's DPI to the pixels that Screen uses.
        /// </summary>
        public static Screen CurrentScreen(this Window window)
        {
            DpiScale dpi = System.Windows.Media.VisualTreeHelper.GetDpi(window);
            return Screen.FromPoint(new System.Drawing.Point((int) (window.Left * dpi.DpiScaleX), (int) (window.Top * dpi.DpiScaleY)));
        }
    }
}
