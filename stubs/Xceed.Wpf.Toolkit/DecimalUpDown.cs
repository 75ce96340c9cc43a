// Stands in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): a number field with up and down buttons (step 1).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Unlike the toolkit's DecimalUpDown, this has no Increment, Minimum, Maximum or ValueChanged.
    /// It always steps by 1 with no bounds, and the arrow keys and mouse wheel do not step it.
    /// </summary>
    public class DecimalUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal?),
            typeof(DecimalUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DecimalUpDown)d).ShowValue()));

        private readonly TextBox txbValue = new TextBox() { VerticalContentAlignment = VerticalAlignment.Center };

        public DecimalUpDown()
        {
            RepeatButton btnUp = new RepeatButton() { Content = "\u25B2", FontSize = 6 };
            RepeatButton btnDown = new RepeatButton() { Content = "\u25BC", FontSize = 6 };
            btnUp.Click += (s, e) => Value = (Value ?? 0) + 1;
            btnDown.Click += (s, e) => Value = (Value ?? 0) - 1;
            UniformGrid buttons = new UniformGrid() { Rows = 2, Width = 16 };
            buttons.Children.Add(btnUp);
            buttons.Children.Add(btnDown);
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(txbValue);
            Content = panel;

            txbValue.LostFocus += (s, e) => ReadText();
            txbValue.KeyDown += (s, e) => { if (e.Key == Key.Enter) ReadText(); };
        }

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private void ShowValue()
        {
            txbValue.Text = Value.HasValue ? Value.Value.ToString() : string.Empty;
        }

        /// <summary>
        /// A text that is no number puts the shown value back.
        /// </summary>
        private void ReadText()
        {
            decimal typed;
            if (decimal.TryParse(txbValue.Text, out typed))
                Value = typed;
            ShowValue();
        }
    }
}
