using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace CallView
{
    public static class WindowsHelper
    {
        /// <summary>
        /// Picks the screen that holds the window's top-left corner, so a window straddling two
        /// monitors reports the one its corner is on. CallPopup's helper scales the corner by the
        /// window's DPI to the pixels that Screen uses.
        /// </summary>
        public static Screen CurrentScreen(this Window window)
        {
            return CallPopup.WindowsHelper.CurrentScreen(window);
        }
    }
}
