/*
 * Hosts a time stepper for a PropertyEditorDynamicPropertyModel whose Target supplies bounds
 * through ITimerStepperControlOptions. Activation sets numeric, non-null input and ties the step
 * size to the part being edited. It then looks up Minimum and Maximum by the property's Name.
 * Typed text containing any non-digit character is discarded.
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
    /// Interaction logic for TimeStepperControlHour.xaml
    /// </summary>
    public partial class TimeStepperControlHour : BaseReactiveView<UserControl>
    {
        private readonly Regex hasNumbers = new Regex("[^0-9]+");

        public TimeStepperControlHour()
        {
            InitializeComponent();
            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        /// <summary>
        /// This is null when the data context is not a PropertyEditorDynamicPropertyModel or its
        /// Target does not implement ITimerStepperControlOptions.
        /// </summary>
        public ITimerStepperControlOptions? TimerStepperControlOptions => (DataContext as PropertyEditorDynamicPropertyModel)?.Target as ITimerStepperControlOptions;
        
        private void ViewActivated(Action<IDisposable> d)
        {
            TimeEditStepper.InputScopeNameValue = InputScopeNameValue.Number;
            TimeEditStepper.IsNullAllowed = false;

            // The subscription is passed to the activation callback so it is disposed on
            // deactivation. It comes before the checks below, so step sizes still change when
            // bounds cannot be read.
            d(TimeEditStepper
                .WhenAnyValue(x => x.ActivePartIndex)
                .Subscribe(UpdateSmallChange));

            var deviceModel = TimerStepperControlOptions;
            if (deviceModel == null)
            {
                Log.Error($"DeviceModel of the {nameof(DataContext)} of {nameof(TimeStepperControlHour)} cannot be null");
                return;
            }
            // get name
            var name = (DataContext as PropertyEditorDynamicPropertyModel)?.Name;
            // On either early return, the error is logged and the stepper keeps whatever Minimum
            // and Maximum it already had.
            if (string.IsNullOrEmpty(name))
            {
                Log.Error($"{nameof(DataContext)} of {nameof(TimeStepperControlHour)} must be PropertyModel with Name defined");
                return;
            }
            TimeEditStepper.Minimum = deviceModel.Minimum(name) ?? TimeSpan.Zero;
            // Missing bounds fall back to zero and to 18 hours 12 minutes 15 seconds.
            TimeEditStepper.Maximum = deviceModel.Maximum(name) ?? new TimeSpan(18, 12, 15);
        }

        /// <summary>
        /// Index 0 steps by one hour, 2 by one minute and 4 by five seconds, and any other index
        /// keeps the previous SmallChange.
        /// </summary>
        private void UpdateSmallChange(int activePartIndex)
        {
            if(activePartIndex == 0)
            {
                TimeEditStepper.SmallChange = new TimeSpan(1, 0, 0);
            }
            else if (activePartIndex == 2)
            {
                TimeEditStepper.SmallChange = new TimeSpan(0, 1, 0);
            }
            else if(activePartIndex == 4)
            {
                TimeEditStepper.SmallChange = new TimeSpan(0, 0, 5);
            }
        }

        private void TimeEditStepper_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = hasNumbers.IsMatch(e.Text);
        }
    }
}
