using System;
using System.Windows.Controls;


namespace Lorravel
{
    /// <summary>
    /// This declaration hides System.EventHandler inside the Lorravel namespace and takes
    /// ExtendedEventArgs instead of EventArgs.
    /// </summary>
    public delegate void EventHandler(object sender, LaNet.Utilits.ExtendedEventArgs e);
    public delegate void ViewUI_Loaded();
}
