/*
 * Shows a small always-on-top pop-up near the bottom-right corner of the screen under the window
 * and stacks several pop-ups by sharing a "Position" count in the current user's registry. On
 * load, the window raises the stored count by one and sits one slot of 70 units higher for each
 * step of that count. A one-shot timer or the close button reads the count back, stores it lowered
 * by one and closes the window. Clicking the content text raises EventNumberClicked with that
 * text. WindowsHelper finds which screen the window is on.
 */
using Microsoft.Win32;
using System;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Imaging;

namespace CallPopup
{
    /// <summary>
    /// Receives the pop-up's full content text, not a parsed part of it.
    /// </summary>
    public delegate void ClickOnNumberHandler(string number);

    public partial class CallPopupWindow : Window
    {
        /// <summary>
        /// Runs once on a thread-pool thread, which is why TimerElapsed goes through the
        /// Dispatcher.
        /// </summary>
        System.Threading.Timer showTimer;
        /// <summary>
        /// Milliseconds before the pop-up closes itself.
        /// </summary>
        int timeToShow = 5000;
        int position = 0;
        private string contentText;
        private string titleText;
        BitmapImage icon;
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER holding the shared count; a non-empty owner adds a child
        /// subkey, e.g. "Phone" gives software\CallPopup\Phone, so each owner stacks separately.
        /// </summary>
        string registryKeyLocation = @"software\CallPopup";
        public int yPosition = 0;

        /// <summary>
        /// Static, so the last pop-up to position itself sets it for all; it holds the screen's
        /// width in pixels.
        /// </summary>
        public static int currentDisplayWidth = 0;

        public event ClickOnNumberHandler EventNumberClicked;

        public CallPopupWindow(string titleText, string contentText, int timeToShow = 5000, string owner = "", BitmapImage icon = null)
        {
            this.contentText = contentText;
            this.titleText = titleText;
            this.icon = icon;
            this.timeToShow = timeToShow;

            if (!String.IsNullOrEmpty(owner))
            {
                registryKeyLocation = $@"{registryKeyLocation}\{owner}";
            }

            InitializeComponent();

            ContentText.Text = contentText;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (icon != null)
            {
                imgIcon.Source = icon;
            }
            ContentText.Text = contentText;
            TitleText.Text = titleText;

            // A period of -1 means no repeat; the state argument is not read by the callback.
            showTimer = new System.Threading.Timer(TimerElapsed, this, timeToShow, -1);

            // Claims the next slot: a stored count of 2 becomes 3 and is written back.
            SetCurrentPosition(false);
            // Going from minimized to normal with Topmost set brings the pop-up in front of other
            // windows.
            WindowState = WindowState.Minimized;

            if (!IsActive)
            {
                Show();
            }

            Topmost = true;
            WindowState = WindowState.Normal;

        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Stops the pending timeout so it does not start its own close path.
            if (this.showTimer != null)
            {
                this.showTimer.Dispose();
            }
            if (position != 0)
            {
                position--;
            }
            // With true, position is reloaded from the stored count, replacing the decrement
            // above.
            SetCurrentPosition(true);
            
            RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKeyLocation, RegistryKeyPermissionCheck.ReadWriteSubTree);
            // A stored count of 3 is written as 2; a count of 0 stays 0.
            key.SetValue("Position", Math.Max(position - 1, 0));
            key.Close();

            Close();

        }

        private void TimerElapsed(object state)
        {
            showTimer.Dispose();
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (position != 0)
                {
                    position--;
                }
                SetCurrentPosition(true);

                RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKeyLocation, RegistryKeyPermissionCheck.ReadWriteSubTree);
                // The stored count, just read into position, drops by one for this closing pop-up,
                // so the others still open keep their slots.
                key.SetValue("Position", Math.Max(position - 1, 0));
                key.Close();

                Close();
            }));

        }

        /// <summary>
        /// When the subkey is missing, it is created holding 1 on open or 0 on close. The cast
        /// assumes "Position" was stored as an integer, as SetValue with an int does.
        /// </summary>
        private void SetCurrentPosition(bool IsClosed)
        {
            currentDisplayWidth = WindowsHelper.CurrentScreen(this).WorkingArea.Width;

            RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKeyLocation, RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (key == null)
            {
                RegistryKey keyNew = Registry.CurrentUser.CreateSubKey(registryKeyLocation, RegistryKeyPermissionCheck.ReadWriteSubTree);

                position = IsClosed ? 0 : 1;
                keyNew.SetValue("Position", position);
                keyNew.Close();

            }
            else
            {
                position = (int)key.GetValue("Position");

                if (!IsClosed)
                {
                    position++;
                }
                key.SetValue("Position", position);
                key.Close();
            }

            // With a working area at top 0 and height 1040, slot 2 gives Top = 1040 - 140 = 900.
            Top = WindowsHelper.CurrentScreen(this).WorkingArea.Top + (double)WindowsHelper.CurrentScreen(this).WorkingArea.Height - (position * 70);
            // Keeps a 5-unit gap from the right edge, using the measured width of the window.
            Left = WindowsHelper.CurrentScreen(this).WorkingArea.Left + (double)WindowsHelper.CurrentScreen(this).WorkingArea.Width - 5 - this.DesiredSize.Width;
        }

        private void ContentText_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           this.EventNumberClicked?.Invoke(contentText);
        }
    }

    public static class WindowsHelper
    {
        public static Screen CurrentScreen(Window window)
        {
            // The corner is in device-independent units; Screen works in pixels.
            DpiScale dpi = System.Windows.Media.VisualTreeHelper.GetDpi(window);
            // Screen.FromPoint returns the screen holding the point, or the nearest one.
            return Screen.FromPoint(new System.Drawing.Point((int)(window.Left * dpi.DpiScaleX), (int)(window.Top * dpi.DpiScaleY)));
        }
    }
}
