// Stands in for the WPFTaskbarNotifier library: a WPF element that shows a Windows Forms tray icon. The icon
// stays while the window is hidden; the element's Visibility shows or hides it, its ContextMenu opens on a
// right click, and the tray clicks come back as MouseClick and MouseDoubleClick.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Forms = System.Windows.Forms;

namespace WPFTaskbarNotifier
{
    public class NotifyIcon : FrameworkElement
    {
        private readonly Forms.NotifyIcon trayIcon = new Forms.NotifyIcon();
        private ImageSource icon;

        public event MouseButtonEventHandler MouseClick;
        public event MouseButtonEventHandler MouseDoubleClick;

        public NotifyIcon()
        {
            trayIcon.MouseClick += (s, e) => OnTrayClick(e, false);
            trayIcon.MouseDoubleClick += (s, e) => OnTrayClick(e, true);
            Loaded += (s, e) => UpdateShown();
            Unloaded += (s, e) => trayIcon.Visible = false;
            Dispatcher.ShutdownStarted += (s, e) => trayIcon.Dispose();
        }

        /// <summary>
        /// A BitmapImage of an .ico resource, given by its pack URI.
        /// </summary>
        public ImageSource Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                using (var stream = Application.GetResourceStream(((BitmapImage)value).UriSource).Stream)
                    trayIcon.Icon = new System.Drawing.Icon(stream, Forms.SystemInformation.SmallIconSize);
                UpdateShown();
            }
        }

        /// <summary>
        /// The tip; the tray holds at most 63 characters.
        /// </summary>
        public string Text
        {
            get { return trayIcon.Text; }
            set { trayIcon.Text = value != null && value.Length > 63 ? value.Substring(0, 63) : value; }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty) UpdateShown();
        }

        private void UpdateShown()
        {
            trayIcon.Visible = Visibility == Visibility.Visible && trayIcon.Icon != null;
        }

        private void OnTrayClick(Forms.MouseEventArgs e, bool doubleClick)
        {
            MouseButton button = e.Button == Forms.MouseButtons.Right ? MouseButton.Right
                : e.Button == Forms.MouseButtons.Middle ? MouseButton.Middle : MouseButton.Left;
            if (!doubleClick && button == MouseButton.Right && ContextMenu != null)
            {
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
            }
            var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, button);
            if (doubleClick)
                MouseDoubleClick?.Invoke(this, args);
            else
                MouseClick?.Invoke(this, args);
        }
    }
}
