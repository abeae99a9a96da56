// Stand-in for Xceed.Wpf.Toolkit.IntegerUpDown of the Extended WPF Toolkit, which no registry
// serves. Only what the presentation editors use: a box for a whole number with up and down
// buttons, an int? Value (null while the box is empty) and the ValueChanged routed event.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Steps Value by a fixed 1, counting from 0 when the box is empty, without the toolkit
    /// control's Minimum, Maximum and Increment properties. It is built from a text box and two
    /// repeat buttons rather than as a templated control.
    /// </summary>
    public class IntegerUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(IntegerUpDown));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public IntegerUpDown()
        {
            RepeatButton up = new RepeatButton { Content = "\u25B2", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            RepeatButton down = new RepeatButton { Content = "\u25BC", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            up.Click += (sender, e) => Value = (Value ?? 0) + 1;
            down.Click += (sender, e) => Value = (Value ?? 0) - 1;
            textBox.LostFocus += (sender, e) => ReadText();
            textBox.KeyDown += (sender, e) => { if (e.Key == System.Windows.Input.Key.Enter) ReadText(); };

            UniformGrid buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            Content = panel;
        }

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>Takes the typed number; text that is no number puts the last value back.</summary>
        private void ReadText()
        {
            int number;
            if (string.IsNullOrWhiteSpace(textBox.Text))
                Value = null;
            else if (int.TryParse(textBox.Text.Trim(), out number))
                Value = number;
            else
                textBox.Text = Value.HasValue ? Value.Value.ToString() : string.Empty;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IntegerUpDown upDown = (IntegerUpDown)d;
            upDown.textBox.Text = e.NewValue == null ? string.Empty : e.NewValue.ToString();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
