/*
 * Hosts a time stepper whose bounds come from a StepperControlVM and whose step size follows the
 * part of the time being edited. Activation sets numeric input, forbids a null value and copies
 * ValidMinValue and ValidMaxValue onto the stepper. It also subscribes to ActivePartIndex, so each
 * change calls UpdateSmallChange with the new index. Typed text containing any non-digit character
 * is discarded.
 */
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for TimeStepperControl.xaml
    /// </summary>
    public partial class TimeStepperControl : BaseReactiveCompositePropertyView<StepperControlVM, ValidatableDevice>
    {
        /// <summary>
        /// Matches one or more non-digit characters.
        /// </summary>
        private readonly Regex hasNumbers = new Regex("[^0-9]+");

        public TimeStepperControl()
        {
            InitializeComponent();
            this.WhenActivated(ViewActivated);
        }

        protected void ViewActivated(CompositeDisposable d)
        {
            base.ViewActivated(d);

            TimeEditStepper.InputScopeNameValue = InputScopeNameValue.Number;
            TimeEditStepper.IsNullAllowed = false;
            
            TimeEditStepper.Minimum = ViewModel.ValidMinValue;
            TimeEditStepper.Maximum = ViewModel.ValidMaxValue;

            TimeEditStepper
                .WhenAnyValue(x => x.ActivePartIndex)
                .Subscribe(UpdateSmallChange);
        }

        /// <summary>
        /// Picks the step from the view model's IsHours, IsMinutes and IsSeconds flags, and any
        /// flag combination not tested here leaves SmallChange as it was. With only minutes and
        /// seconds shown, index 2 uses SecondsChangeInterval and index 0 uses
        /// MinutesChangeInterval. With all three shown, index 4 means seconds, 2 means minutes and
        /// any other index means hours.
        /// </summary>
        private void UpdateSmallChange(int activePartIndex)
        {
            if(!ViewModel.IsHours && !ViewModel.IsMinutes && ViewModel.IsSeconds)
            {
                TimeEditStepper.SmallChange = ViewModel.SecondsChangeInterval;
            }
            if(!ViewModel.IsHours && ViewModel.IsMinutes && ViewModel.IsSeconds)
            {
                TimeEditStepper.SmallChange = activePartIndex == 2 ? ViewModel.SecondsChangeInterval : ViewModel.MinutesChangeInterval;
            }
            if(ViewModel.IsHours && ViewModel.IsMinutes && ViewModel.IsSeconds)
            {
                TimeEditStepper.SmallChange = activePartIndex switch
                {
                    4 => ViewModel.SecondsChangeInterval,
                    2 => ViewModel.MinutesChangeInterval,
                    _ => ViewModel.HoursChangeInterval
                    };
            }
            if(ViewModel.IsHours && ViewModel.IsMinutes && !ViewModel.IsSeconds)
            {
                TimeEditStepper.SmallChange = activePartIndex == 2 ? ViewModel.MinutesChangeInterval : ViewModel.HoursChangeInterval;
            }
        }

        private void TimeEditStepper_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = hasNumbers.IsMatch(e.Text);
        }
    }
}
