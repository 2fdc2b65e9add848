/*
 * Bindable state for a numeric stepper: its lower and upper bounds, step size, current value and
 * display format. Each setter raises change notification only when the value actually changes.
 */
using DynamicData.Binding;
using ReactiveUI;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class NumberStepperControlVM : BaseCompositeVM
    {
        double minValue;

        double maxValue;

        double smallChange;

        double selectedValue;

        /// <summary>
        /// Custom numeric format with at least one integer digit and exactly one decimal place, so
        /// 5 shows as "5.0" and 0.25 as "0.3".
        /// </summary>
        string format = "#0.0";

        public NumberStepperControlVM() : base()
        {
            // Only Value is passed to TrackProperties; the bounds, step and format are not.
            TrackProperties(nameof(Value));
        }

        public double MinValue
        {
            get => minValue;
            set => this.RaiseAndSetIfChanged(ref minValue, value, nameof(MinValue));
        }

        public double MaxValue
        {
            get => maxValue;
            set => this.RaiseAndSetIfChanged(ref maxValue, value, nameof(MaxValue));
        }
        public double SmallChange
        {
            get => smallChange;
            set => this.RaiseAndSetIfChanged(ref smallChange, value, nameof(SmallChange));
        }

        /// <summary>
        /// Stored as given: nothing here clamps it to MinValue and MaxValue or snaps it to a
        /// multiple of SmallChange.
        /// </summary>
        public double Value
        {
            get => selectedValue;
            set => this.RaiseAndSetIfChanged(ref selectedValue, value, nameof(Value));
        }

        public string Format
        {
            get => format;
            set => this.RaiseAndSetIfChanged(ref format, value, nameof(Format));
        }
    }
}
