// Stands in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): a date and time field (culture's "G" format)
// with a calendar to pick the day.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Unlike the toolkit's DateTimePicker, whose drop-down also holds a time picker, this
    /// drop-down holds only a calendar. Here the time of day can be changed only by typing it into
    /// the field.
    /// </summary>
    public class DateTimePicker : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?),
            typeof(DateTimePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimePicker));

        private readonly TextBox txbValue = new TextBox() { VerticalContentAlignment = VerticalAlignment.Center };
        private readonly Calendar calendar = new Calendar();

        public DateTimePicker()
        {
            ToggleButton btnCalendar = new ToggleButton() { Content = "\u25BC", Width = 20 };
            Popup popup = new Popup() { Child = calendar, PlacementTarget = this, StaysOpen = false };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = btnCalendar, Mode = BindingMode.TwoWay });
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(btnCalendar, Dock.Right);
            panel.Children.Add(btnCalendar);
            panel.Children.Add(txbValue);
            panel.Children.Add(popup);
            Content = panel;

            calendar.SelectedDatesChanged += (s, e) =>
            {
                if (calendar.SelectedDate.HasValue)
                    Value = calendar.SelectedDate.Value.Date + (Value.HasValue ? Value.Value.TimeOfDay : TimeSpan.Zero);
                btnCalendar.IsChecked = false;
            };
            txbValue.LostFocus += (s, e) => ReadText();
            txbValue.KeyDown += (s, e) => { if (e.Key == Key.Enter) ReadText(); };
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker picker = (DateTimePicker)d;
            picker.ShowValue();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void ShowValue()
        {
            txbValue.Text = Value.HasValue ? Value.Value.ToString("G") : string.Empty;
            calendar.DisplayDate = Value ?? DateTime.Today;
        }

        /// <summary>
        /// A text that is no date and time puts the shown value back; an empty text clears it.
        /// </summary>
        private void ReadText()
        {
            DateTime typed;
            if (string.IsNullOrWhiteSpace(txbValue.Text))
                Value = null;
            else if (DateTime.TryParse(txbValue.Text, out typed))
                Value = typed;
            ShowValue();
        }
    }
}
