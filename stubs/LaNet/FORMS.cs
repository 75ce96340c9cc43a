// Stands in for the maker's LaNet library (namespace LaNet.FORMS), which no registry serves:
// written from its callers in this tree.
using System;
using System.Windows;

namespace LaNet.FORMS
{
    /// <summary>Keeps a window above the others: sets Topmost and sets it again each time the window is deactivated.</summary>
    public class TopmostSetter
    {
        private readonly Window window;

        public TopmostSetter(Window window)
        {
            this.window = window;
            window.Topmost = true;
            window.Deactivated += Window_Deactivated;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            window.Topmost = false;
            window.Topmost = true;
        }
    }

    /// <summary>A window's saved place (XmlSerializer file).</summary>
    public class FormPosition
    {
        public double X_position { get; set; }
        public double Y_position { get; set; }
    }
}
