/*
 * Hosts a time stepper for a PropertyEditorDynamicPropertyModel whose Target, through
 * ITimerStepperControlOptions, supplies bounds looked up by the property's Name. Activation sets
 * numeric, non-null input and ties the step size to the part being edited before it reads the
 * bounds. Typed text containing any non-digit character is discarded.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Controls;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for TimeStepperUnitParameterControl.xaml
    /// </summary>
    public partial class TimeStepperUnitParameterControl : BaseReactiveView<UserControl>
    {
        private readonly Regex hasNumbers = new Regex("[^0-9]+");

        public TimeStepperUnitParameterControl()
        {
            InitializeComponent();
            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        public ITimerStepperControlOptions? TimerStepperControlOptions => (DataContext as PropertyEditorDynamicPropertyModel)?.Target as ITimerStepperControlOptions;

        private void ViewActivated(Action<IDisposable> d)
        {
            TimeEditStepper.InputScopeNameValue = InputScopeNameValue.Number;
            TimeEditStepper.IsNullAllowed = false;

            // The subscription is disposed on deactivation through the callback. It comes before
            // the checks, so stepping still adapts when bounds are unavailable.
            d(TimeEditStepper
                .WhenAnyValue(x => x.ActivePartIndex)
                .Subscribe(UpdateSmallChange));

            var deviceModel = TimerStepperControlOptions;                
            if (deviceModel == null)
            {
                Log.Error($"DeviceModel of the {nameof(DataContext)} of {nameof(TimeStepperUnitParameterControl)} cannot be null");
                return;
            }
            // get name
            var name = (DataContext as PropertyEditorDynamicPropertyModel)?.Name;
            // Either early return logs the problem and leaves Minimum and Maximum unchanged.
            if (string.IsNullOrEmpty(name))
            {
                Log.Error($"{nameof(DataContext)} of {nameof(TimeStepperUnitParameterControl)} must be PropertyModel with Name defined");
                return;
            }
            TimeEditStepper.Minimum = deviceModel.Minimum(name) ?? TimeSpan.Zero;
            // Missing bounds default to zero and to 4 minutes 15 seconds.
            TimeEditStepper.Maximum = deviceModel.Maximum(name) ?? new TimeSpan(0, 4, 15);
        }

        private void UpdateSmallChange(int activePartIndex)
        {
            // Index 2 steps by one second, and every other index steps by one minute.
            TimeEditStepper.SmallChange = activePartIndex == 2 ? new TimeSpan(0, 0, 1) : new TimeSpan(0, 1, 0);
        }
        private void TimeEditStepper_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = hasNumbers.IsMatch(e.Text);
        }
    }
}
