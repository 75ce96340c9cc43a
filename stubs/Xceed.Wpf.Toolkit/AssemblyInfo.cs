// Stands in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): the XAML namespace its controls are used under.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
