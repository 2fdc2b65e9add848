// Stand-in for BrandIdentity: a whole-number box with up and down buttons.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>Edits <see cref="Value"/> between <see cref="Minimum"/> and <see cref="Maximum"/> in steps of <see cref="StepSize"/>.</summary>
    public class Stepper : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(Stepper),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((Stepper)d).OnValueChanged(), (d, v) => ((Stepper)d).Clamp((int)v)));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(int), typeof(Stepper), new PropertyMetadata(0, (d, _) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(int), typeof(Stepper), new PropertyMetadata(int.MaxValue, (d, _) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty StepSizeProperty = DependencyProperty.Register(
            nameof(StepSize), typeof(int), typeof(Stepper), new PropertyMetadata(1));

        public static readonly DependencyProperty ValueFormatStringProperty = DependencyProperty.Register(
            nameof(ValueFormatString), typeof(string), typeof(Stepper), new PropertyMetadata(null, (d, _) => ((Stepper)d).ShowValue()));

        public static readonly RoutedEvent ValueChangeEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChange), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Stepper));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public Stepper()
        {
            var up = new RepeatButton { Content = "\u25B2", FontSize = 7 };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 7 };
            up.Click += (_, _) => Value = (int)Math.Min((long)Value + StepSize, Maximum);
            down.Click += (_, _) => Value = (int)Math.Max((long)Value - StepSize, Minimum);
            textBox.LostFocus += (_, _) => ReadText();
            textBox.KeyDown += (_, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    ReadText();
                }
            };

            var buttons = new UniformGrid { Columns = 1, Rows = 2, Width = 18 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            Content = panel;
            ShowValue();
        }

        public event RoutedEventHandler ValueChange
        {
            add => AddHandler(ValueChangeEvent, value);
            remove => RemoveHandler(ValueChangeEvent, value);
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public int StepSize
        {
            get => (int)GetValue(StepSizeProperty);
            set => SetValue(StepSizeProperty, value);
        }

        public string ValueFormatString
        {
            get => (string)GetValue(ValueFormatStringProperty);
            set => SetValue(ValueFormatStringProperty, value);
        }

        private object Clamp(int value) => Math.Max(Minimum, Math.Min(Maximum, value));

        private void OnValueChanged()
        {
            ShowValue();
            RaiseEvent(new RoutedEventArgs(ValueChangeEvent, this));
        }

        private void ShowValue() => textBox.Text = Value.ToString(ValueFormatString);

        private void ReadText()
        {
            if (int.TryParse(textBox.Text, System.Globalization.NumberStyles.Number, null, out var value))
            {
                Value = value;
            }

            ShowValue();
        }
    }
}
