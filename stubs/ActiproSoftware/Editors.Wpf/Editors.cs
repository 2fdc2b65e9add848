// Stand-in for the Actipro editors library: plain WPF edit boxes (text box with parse, clamp and arrow-key stepping), own code written from the callers.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/editors", "ActiproSoftware.Windows.Controls.Editors")]
[assembly: System.Windows.Markup.XmlnsPrefix("http://schemas.actiprosoftware.com/winfx/xaml/editors", "editors")]

namespace ActiproSoftware.Windows.Controls.Editors
{
    /// <summary>
    /// A text box editing a <typeparamref name="T"/>: text is parsed on Enter or focus loss and the
    /// value kept within Minimum..Maximum; Up/Down step by SmallChange.
    /// </summary>
    public abstract class EditBoxBase<T> : TextBox where T : struct, IComparable<T>
    {
        /// <summary>
        /// These boxes show no spin buttons and do not step on the mouse wheel; only the Up and
        /// Down keys change the value. The library edit boxes also offer spinner buttons.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T?), typeof(EditBoxBase<T>), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((EditBoxBase<T>)d).ShowValue()));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T?), typeof(EditBoxBase<T>));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T?), typeof(EditBoxBase<T>));
        public static readonly DependencyProperty IsNullAllowedProperty = DependencyProperty.Register(nameof(IsNullAllowed), typeof(bool), typeof(EditBoxBase<T>), new PropertyMetadata(true));

        public T? Value { get => (T?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public bool IsNullAllowed { get => (bool)GetValue(IsNullAllowedProperty); set => SetValue(IsNullAllowedProperty, value); }

        /// <summary>The input scope name of the text box.</summary>
        public InputScopeNameValue InputScopeNameValue
        {
            get => InputScope?.Names.OfType<InputScopeName>().FirstOrDefault()?.NameValue ?? InputScopeNameValue.Default;
            set => InputScope = new InputScope { Names = { new InputScopeName(value) } };
        }

        protected T? MinimumCore { get => (T?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        protected T? MaximumCore { get => (T?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        protected abstract string FormatValue(T value);
        protected abstract bool TryParse(string text, out T value);
        protected abstract T Step(T value, bool up);

        /// <summary>Sets the value after clamping; null only when allowed.</summary>
        protected void Commit(T? value)
        {
            if (value == null && !IsNullAllowed)
            {
                ShowValue();
                return;
            }
            if (value is T v)
            {
                if (MinimumCore is T min && v.CompareTo(min) < 0) v = min;
                if (MaximumCore is T max && v.CompareTo(max) > 0) v = max;
                value = v;
            }
            Value = value;
            ShowValue();
        }

        private void ShowValue() => Text = Value is T v ? FormatValue(v) : string.Empty;

        private void CommitText()
        {
            if (string.IsNullOrWhiteSpace(Text))
                Commit(null);
            else if (TryParse(Text.Trim(), out var parsed))
                Commit(parsed);
            else
                ShowValue();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            CommitText();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled)
                return;
            if (e.Key == Key.Enter)
            {
                CommitText();
                e.Handled = true;
            }
            else if ((e.Key == Key.Up || e.Key == Key.Down) && !IsReadOnly)
            {
                var caret = CaretIndex;
                Commit(Step(Value ?? default, e.Key == Key.Up));
                CaretIndex = Math.Min(caret, Text.Length);
                e.Handled = true;
            }
        }
    }

    /// <summary>Edits an <see cref="int"/>.</summary>
    public class Int32EditBox : EditBoxBase<int>
    {
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(nameof(SmallChange), typeof(int), typeof(Int32EditBox), new PropertyMetadata(1));

        public int Minimum { get => MinimumCore ?? int.MinValue; set => MinimumCore = value; }
        public int Maximum { get => MaximumCore ?? int.MaxValue; set => MaximumCore = value; }
        public int SmallChange { get => (int)GetValue(SmallChangeProperty); set => SetValue(SmallChangeProperty, value); }

        protected override string FormatValue(int value) => value.ToString(CultureInfo.CurrentCulture);
        protected override bool TryParse(string text, out int value) => int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        protected override int Step(int value, bool up) => up ? value + SmallChange : value - SmallChange;
    }

    /// <summary>Edits a <see cref="double"/>, shown with <see cref="Format"/>.</summary>
    public class DoubleEditBox : EditBoxBase<double>
    {
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(nameof(SmallChange), typeof(double), typeof(DoubleEditBox), new PropertyMetadata(1d));
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(nameof(Format), typeof(string), typeof(DoubleEditBox), new PropertyMetadata(null));

        public DoubleEditBox()
        {
            IsNullAllowed = false;
        }

        public new double Value { get => base.Value ?? 0d; set => base.Value = value; }
        public double Minimum { get => MinimumCore ?? double.MinValue; set => MinimumCore = value; }
        public double Maximum { get => MaximumCore ?? double.MaxValue; set => MaximumCore = value; }
        public double SmallChange { get => (double)GetValue(SmallChangeProperty); set => SetValue(SmallChangeProperty, value); }

        /// <summary>Numeric format string of the shown text, e.g. "F0".</summary>
        public new string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }

        protected override string FormatValue(double value) => value.ToString(Format, CultureInfo.CurrentCulture);
        protected override bool TryParse(string text, out double value) => double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        protected override double Step(double value, bool up) => up ? value + SmallChange : value - SmallChange;
    }

    /// <summary>Edits a <see cref="TimeSpan"/> as h:mm:ss; Up/Down step by <see cref="SmallChange"/>, which callers set from <see cref="ActivePartIndex"/>.</summary>
    public class TimeSpanEditBox : EditBoxBase<TimeSpan>
    {
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(nameof(SmallChange), typeof(TimeSpan), typeof(TimeSpanEditBox), new PropertyMetadata(TimeSpan.FromSeconds(1)));
        public static readonly DependencyProperty ActivePartIndexProperty = DependencyProperty.Register(nameof(ActivePartIndex), typeof(int), typeof(TimeSpanEditBox));

        public TimeSpan Minimum { get => MinimumCore ?? TimeSpan.MinValue; set => MinimumCore = value; }
        public TimeSpan Maximum { get => MaximumCore ?? TimeSpan.MaxValue; set => MaximumCore = value; }
        public TimeSpan SmallChange { get => (TimeSpan)GetValue(SmallChangeProperty); set => SetValue(SmallChangeProperty, value); }

        /// <summary>The part under the caret: 0 hours, 1 minutes, 2 seconds.</summary>
        public int ActivePartIndex { get => (int)GetValue(ActivePartIndexProperty); set => SetValue(ActivePartIndexProperty, value); }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ActivePartIndex = Text.Substring(0, Math.Min(CaretIndex, Text.Length)).Count(c => c == ':');
        }

        protected override string FormatValue(TimeSpan value) => $"{(int)value.TotalHours}:{value.Minutes:00}:{value.Seconds:00}";

        protected override bool TryParse(string text, out TimeSpan value)
        {
            value = TimeSpan.Zero;
            var parts = text.Split(':');
            if (parts.Length > 3 || parts.Any(p => !int.TryParse(p, out _)))
                return false;
            var numbers = parts.Select(int.Parse).ToList();
            while (numbers.Count < 3)
                numbers.Add(0);
            value = new TimeSpan(numbers[0], numbers[1], numbers[2]);
            return true;
        }

        /// <summary>
        /// Up and Down always add or subtract SmallChange, whichever part the caret is in. This
        /// stub leaves choosing the step from ActivePartIndex to callers, whereas the library box
        /// steps the part under the caret by itself.
        /// </summary>
        protected override TimeSpan Step(TimeSpan value, bool up) => up ? value + SmallChange : value - SmallChange;
    }

    /// <summary>A text box that offers matching items of <see cref="ItemsControl.ItemsSource"/>: an editable combo box.</summary>
    public class AutoCompleteBox : ComboBox
    {
        /// <summary>
        /// This editable combo box with text search only completes the typed text from the first
        /// item that starts with it. It shows no filtered list of suggestions, unlike the library
        /// box, which filters its popup as the user types.
        /// </summary>
        public AutoCompleteBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = true;
        }
    }

    /// <summary>Shows the colour of <see cref="Hue"/> (0-360), <see cref="Saturation"/> and <see cref="Brightness"/> (0-1).</summary>
    public class HsbColorPicker : Border
    {
        public static readonly DependencyProperty HueProperty = DependencyProperty.Register(nameof(Hue), typeof(double), typeof(HsbColorPicker), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));
        public static readonly DependencyProperty SaturationProperty = DependencyProperty.Register(nameof(Saturation), typeof(double), typeof(HsbColorPicker), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));
        public static readonly DependencyProperty BrightnessProperty = DependencyProperty.Register(nameof(Brightness), typeof(double), typeof(HsbColorPicker), new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        public double Hue { get => (double)GetValue(HueProperty); set => SetValue(HueProperty, value); }
        public double Saturation { get => (double)GetValue(SaturationProperty); set => SetValue(SaturationProperty, value); }
        public double Brightness { get => (double)GetValue(BrightnessProperty); set => SetValue(BrightnessProperty, value); }

        /// <summary>
        /// This stub only paints its background with the chosen colour and offers no spectrum or
        /// slider for the user to pick a colour. In the library control, the user picks hue,
        /// saturation and brightness interactively.
        /// </summary>
        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (HsbColorPicker)d;
            picker.Background = new SolidColorBrush(FromHsb(picker.Hue, picker.Saturation, picker.Brightness));
        }

        private static Color FromHsb(double hue, double saturation, double brightness)
        {
            hue = ((hue % 360) + 360) % 360;
            saturation = Math.Clamp(saturation, 0, 1);
            brightness = Math.Clamp(brightness, 0, 1);
            var c = brightness * saturation;
            var x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
            var m = brightness - c;
            var (r, g, b) = (int)(hue / 60) switch
            {
                0 => (c, x, 0d),
                1 => (x, c, 0d),
                2 => (0d, c, x),
                3 => (0d, x, c),
                4 => (x, 0d, c),
                _ => (c, 0d, x),
            };
            return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
        }
    }
}
