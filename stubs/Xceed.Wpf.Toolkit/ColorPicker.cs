// Stands in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): a colour button whose drop-down shows sliders for
// alpha, red, green and blue (ColorCanvas, the mode the tree sets).
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// ColorMode here has only ColorCanvas, while the toolkit's enum also has ColorPalette, which
    /// is its default.
    /// </summary>
    public enum ColorMode
    {
        ColorCanvas
    }

    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color?),
            typeof(ColorPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool),
            typeof(ColorPicker), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => { if ((bool)e.NewValue) ((ColorPicker)d).FillPopup(); }));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private readonly Rectangle swatch = new Rectangle() { Margin = new Thickness(2) };
        private readonly Popup popup;
        private readonly Slider[] sliders = new Slider[4];
        private bool fromSliders;

        public ColorPicker()
        {
            ToggleButton btnOpen = new ToggleButton() { Content = swatch, HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch };
            btnOpen.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
            popup = new Popup() { PlacementTarget = this, StaysOpen = false };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
            Grid grid = new Grid();
            grid.Children.Add(btnOpen);
            grid.Children.Add(popup);
            Content = grid;
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// This is a plain property that nothing reads, so the drop-down is always the sliders. In
        /// the toolkit, ColorMode is a dependency property that switches the drop-down between
        /// palette and canvas.
        /// </summary>
        public ColorMode ColorMode { get; set; }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            Color? color = (Color?)e.NewValue;
            picker.swatch.Fill = color.HasValue ? new SolidColorBrush(color.Value) : null;
            if (!picker.fromSliders && picker.sliders[0] != null && color.HasValue)
                picker.SetSliders(color.Value);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, color, SelectedColorChangedEvent));
        }

        /// <summary>
        /// Builds the drop-down each time it opens.
        /// </summary>
        private void FillPopup()
        {
            // The toolkit's ColorCanvas also shows a colour spectrum, a shading area and a hex
            // field. This drop-down has only the four sliders from 0 to 255.
            Border border = new Border() { Background = SystemColors.ControlBrush, BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1), Padding = new Thickness(4) };
            StackPanel canvas = new StackPanel() { Width = 200 };
            string[] names = { "A", "R", "G", "B" };
            for (int i = 0; i < 4; i++)
            {
                sliders[i] = new Slider() { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, ToolTip = names[i] };
                sliders[i].ValueChanged += (s, e) => FromSliders();
                canvas.Children.Add(sliders[i]);
            }
            SetSliders(SelectedColor ?? Colors.Black);
            border.Child = canvas;
            popup.Child = border;
        }

        private void SetSliders(Color color)
        {
            byte[] parts = { color.A, color.R, color.G, color.B };
            fromSliders = true;
            for (int i = 0; i < 4; i++) sliders[i].Value = parts[i];
            fromSliders = false;
        }

        private void FromSliders()
        {
            if (fromSliders || sliders.Any(s => s == null)) return;
            fromSliders = true;
            SelectedColor = Color.FromArgb((byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value, (byte)sliders[3].Value);
            fromSliders = false;
        }
    }
}
