/*
 * Code-behind for a WPF window that edits a custom lamp load profile and a dimming curve through a
 * ReactiveUI view model. On each activation, ViewActivated binds text boxes, validator tooltips
 * and error markers, the load type combo box, the frequency radio buttons, the OxyPlot view and
 * the buttons to LoadProfileViewModel, DimmingCurveViewModel and the root commands. Every binding
 * and subscription is added to the activation's CompositeDisposable, so all of them end when the
 * view deactivates. Numeric boxes are reshaped on LostFocus in two steps: first to a fixed number
 * of decimals, or to zero or a default when empty, and then checked against the value the view
 * model recalculates, which replaces the text when the two differ. Changing min/max brightness or
 * kick-start brightness repeats that check on the boxes whose values the view model derives from
 * them.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Commission.ViewModels;
using System.Text.RegularExpressions;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for CustomLampProfileAndDimmingCurveWindow.xaml
/// </summary>
public partial class CustomLampProfileAndDimmingCurveWindow
{
    /// <summary>
    /// Unanchored, so IsMatch succeeds when the text contains at least one digit anywhere, not only
    /// when it is all digits.
    /// </summary>
    private readonly Regex numericregex = new Regex("[0-9]+");
    /// <summary>
    /// Matches text that ends in one to three digits, a dot and exactly one digit; with no start
    /// anchor "1234.5" also matches through its tail "234.5", while "5.55" and ".5" do not match.
    /// </summary>
    private readonly Regex singleDigitDecimalRegex = new Regex(@"[0-9]{1,3}\.[0-9]{1}$");
    /// <summary>
    /// Matches text that ends in a digit, a dot and exactly two digits, such as "12.34" through its
    /// tail "2.34"; "1.234" and "1.5" do not match.
    /// </summary>
    private readonly Regex doubleDigitDecimalRegex = new Regex(@"[0-9]\.[0-9]{1}[0-9]{1}$");
    /// <summary>
    /// Separator used to split and rebuild decimal text in the reshaping methods and in
    /// IsEnteredValueZero.
    /// </summary>
    private const char dot = '.';
    /// <summary>
    /// Used as the pad digit, as the text written into emptied boxes, and as the prefix that turns
    /// ".5" into "0.5" before splitting.
    /// </summary>
    private const char zero = '0';
    public CustomLampProfileAndDimmingCurveWindow()
    {
        InitializeComponent();

        // ViewActivated runs on every activation with a fresh CompositeDisposable, so the bindings
        // are rebuilt each time and never pile up.
        this.WhenActivated(disposables => ViewActivated(disposables));
    }

    /// <summary>
    /// View model bindings here
    /// </summary>
    /// <param name="d">disposable</param>
    public void ViewActivated(CompositeDisposable d)
    {
        // Turns a validator's IsValid into the error marker's visibility: valid hides the marker
        // (Hidden, so it keeps its layout space) and invalid shows it.
        Func<bool, Visibility> visibilityFalseOrTrue = v => v ? Visibility.Hidden : Visibility.Visible;
        // Maps null or empty text to 0 and converts other text with Convert.ToInt32; it is passed
        // to the numeric two-way bindings below.
        Func<string, int> emptyStringToZero = v => string.IsNullOrEmpty(v) ? 0 : Convert.ToInt32(v);
        // The load type combo box is enabled only when the view model supplies at least one load
        // type.
        Func<System.Collections.Generic.IEnumerable<object>, bool> loadTypesEna = objectList => objectList.Any();
        // Section opacity: fully opaque when enabled and 0.4 when disabled, so a disabled area
        // looks faded as well as being inactive.
        Func<bool, double> fadeInOut = v => v ? 1 : 0.4;

        // A close without an accepted result (DialogResult null or false) is cancelled while
        // ViewModel.CanCloseWindow is false; once DialogResult is true, the window always closes.
        this.Events().Closing
            .Subscribe(
                args =>
                {
                    if (DialogResult == null || DialogResult == false)
                        args.Cancel = !ViewModel.CanCloseWindow;
                })
            .DisposeWith(d);

        // WhenAnyValue emits the current KickStartDurationEnabled value when subscribed, so the
        // kick-start controls get their state at activation and again on every change.
        ViewModel.LoadProfileViewModel.WhenAnyValue(x => x.KickStartDurationEnabled)
            .Subscribe(ToggleKickStartEnableState)
            .DisposeWith(d);

        // Each validated field follows the same three-part pattern: the value is bound two-way to
        // its text box, the validator's ErrorString goes to the error marker's tooltip, and the
        // validator's IsValid sets the marker's visibility.
        this.Bind(ViewModel,
            vm => vm.LoadProfileViewModel.LoadBrand,
            v => v.LoadBrandTextBox.Text)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.LampBrandValidator.ErrorString,
                v => v.LoadBrandErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.LampBrandValidator.IsValid,
                v => v.LoadBrandErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        this.Bind(ViewModel,
            vm => vm.LoadProfileViewModel.LoadModel,
            v => v.LoadModelTextBox.Text)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.LampModelValidator.ErrorString,
                v => v.LoadModelErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.LampModelValidator.IsValid,
                v => v.LoadModelErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.LoadQuantity,
                v => v.LoadQuantityTextBox.Text)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.LampQuantityValidator.ErrorString,
                v => v.LoadQuantityErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.LampQuantityValidator.IsValid,
                v => v.LoadQuantityErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.CustomNotes,
                v => v.CustomNotesTextBox.Text)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.CustomNotesValidator.ErrorString,
                v => v.CustomNotesErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.CustomNotesValidator.IsValid,
                v => v.CustomNotesErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        // ItemsSource, SelectedValue and IsEnabled of the combo box all come from the same
        // LoadTypes collection and selection in the view model.
        this.OneWayBind(ViewModel,
            vm => vm.LoadProfileViewModel.LoadTypes,
            v => v.LoadTypeComboBox.ItemsSource)
            .DisposeWith(d);
        
        this.Bind(ViewModel,
            vm => vm.LoadProfileViewModel.SelectedLoadType,
            v => v.LoadTypeComboBox.SelectedValue)
            .DisposeWith(d);
        
        this.OneWayBind(ViewModel,
            vm => vm.LoadProfileViewModel.LoadTypes,
            v => v.LoadTypeComboBox.IsEnabled,
            loadTypesEna)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.SelectedDimmingMode,
                v => v.DimmingModeTextBox.Text)
            .DisposeWith(d);

        // Each frequency radio button is bound to its own boolean in the view model rather than to
        // one shared value.
        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.FiftyHzFrequency,
                v => v.FiftyHertzRadioButton.IsChecked)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.SixtyHzFrequency,
                v => v.SixtyHertzRadioButton.IsChecked)
            .DisposeWith(d);

        // The numeric fields pass emptyStringToZero to the binding; the LostFocus handlers further
        // down also rewrite emptied boxes to "0" or to a default.
        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.MinBrightness,
                v => v.TxtMinBrightnessValue.Text, emptyStringToZero)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.MinBrightnessValidator.ErrorString,
                v => v.MinBrightnessErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.MinBrightnessValidator.IsValid,
                v => v.MinBrightnessErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        // The min and max brightness range labels use two-way Bind, while the soft-turn and
        // kick-start range labels use OneWayBind.
        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.MinBrightnessRange,
                v => v.LabelMinBrightnessRange.Content)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.MaxBrightness,
                v => v.TxtMaxBrightnessValue.Text, emptyStringToZero)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.MaxBrightnessValidator.ErrorString,
                v => v.MaxBrightnessErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.MaxBrightnessValidator.IsValid,
                v => v.MaxBrightnessErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.MaxBrightnessRange,
                v => v.LabelMaxBrightnessRange.Content)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.SoftTurnOn,
                v => v.TxtSoftTurnOnValue.Text, emptyStringToZero)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.SoftTurnOnValidator.ErrorString,
                v => v.SoftTurnOnErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.SoftTurnOnValidator.IsValid,
                v => v.SoftTurnOnErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.SoftTurnOnRange,
                v => v.LabelSoftTurnOnRange.Content)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.SoftTurnOff,
                v => v.TxtSoftTurnOffValue.Text, emptyStringToZero)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.SoftTurnOffValidator.ErrorString,
                v => v.SoftTurnOffErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.SoftTurnOffValidator.IsValid,
                v => v.SoftTurnOffErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.SoftTurnOffRange,
                v => v.LabelSoftTurnOffRange.Content)
            .DisposeWith(d);

        // The checkbox drives KickStartDurationEnabled, which in turn runs
        // ToggleKickStartEnableState through the subscription near the top of this method.
        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.KickStartDurationEnabled,
                v => v.KickStartEnabledCheckBox.IsChecked)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.KickstartDuration,
                v => v.TxtKickstartDurationValue.Text, emptyStringToZero)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.KickStartDurationValidator.ErrorString,
                v => v.KickstartDurationErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.KickStartDurationValidator.IsValid,
                v => v.KickstartDurationErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.KickstartDurationRange,
                v => v.LabelKickstartDurationRange.Content)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.KickstartBrightness,
                v => v.TxtKickstartBrightnessValue.Text, emptyStringToZero)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.KickStartBrightnessValidator.ErrorString,
                v => v.KickstartBrightnessErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.KickStartBrightnessValidator.IsValid,
                v => v.KickstartBrightnessErrorTextBlock.Visibility,
                visibilityFalseOrTrue)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.KickstartBrightnessRange,
                v => v.LabelKickstartBrightnessRange.Content)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.KickstartTurnOn,
                v => v.TxtKickstartTurnOnValue.Text, emptyStringToZero)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.KickStartTurnOnValidator.ErrorString,
                v => v.KickstartTurnonErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.KickStartTurnOnValidator.IsValid,
                v => v.KickstartTurnonErrorTextBlock.Visibility, visibilityFalseOrTrue)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.KickstartTurnOnRange,
                v => v.LabelKickstartTurnOnRange.Content)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.KickstartRecovery,
                v => v.TxtKickstartRecoveryValue.Text, emptyStringToZero)
            .DisposeWith(d);

        this.Bind(ViewModel,
                vm => vm.LoadProfileViewModel.KickStartRecoveryValidator.ErrorString,
                v => v.KickstartRecoveryErrorTextBlock.ToolTip)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.KickStartRecoveryValidator.IsValid,
                v => v.KickstartRecoveryErrorTextBlock.Visibility, visibilityFalseOrTrue)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.KickstartRecoveryRange,
                v => v.LabelKickstartRecoveryRange.Content)
            .DisposeWith(d);

        this.BindCommand(
                ViewModel,
                vm => vm.LoadProfileViewModel.ResetLampProfile,
                v => v.ResetLoadProfileButton)
            .DisposeWith(d);

        // LoadProfileViewModel.IsEnabled gates the lamp details, custom notes, load type and
        // profile property grids and the profile reset button together; only the property grid is
        // also faded.
        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.IsEnabled,
                v => v.GridLampDetails.IsEnabled)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.IsEnabled,
                v => v.GridCustomNotesDetails.IsEnabled)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.IsEnabled,
                v => v.GridLoadTypeDetails.IsEnabled)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.IsEnabled,
                v => v.GridLoadProfileProperties.IsEnabled)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.IsEnabled,
                v => v.GridLoadProfileProperties.Opacity, fadeInOut)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.LoadProfileViewModel.IsEnabled,
                v => v.ResetLoadProfileButton.IsEnabled)
            .DisposeWith(d);

        // The plot's model comes from the dimming curve view model; the plot, its reset button and
        // its fade follow DimmingCurveViewModel.IsEnabled, separately from the load profile's
        // flag.
        this.Bind(ViewModel,
                vm => vm.DimmingCurveViewModel.DimmingCurveModel,
                v => v.DimmingCurvePlotView.Model)
            .DisposeWith(d);

        this.BindCommand(
                ViewModel,
                vm => vm.DimmingCurveViewModel.AddCurvePoint,
                v => v.AddDimCurvePoint)
            .DisposeWith(d);

        this.BindCommand(
                ViewModel,
                vm => vm.DimmingCurveViewModel.DeleteCurvePoint,
                v => v.DeleteDimCurvePoint)
            .DisposeWith(d);

        this.BindCommand(
                ViewModel,
                vm => vm.DimmingCurveViewModel.ResetDimmingCurve,
                v => v.ResetDimmingCurveButton)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.DimmingCurveViewModel.IsEnabled,
                v => v.ResetDimmingCurveButton.IsEnabled)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.DimmingCurveViewModel.IsEnabled,
                v => v.DimmingCurvePlotView.IsEnabled)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                vm => vm.DimmingCurveViewModel.IsEnabled,
                v => v.DimmingCurvePlotView.Opacity, fadeInOut)
            .DisposeWith(d);

        // Root-level commands: reset everything, read from file, save to file, and the OK button,
        // which runs SaveToDevice.
        this.BindCommand(
               ViewModel,
               vm => vm.ResetAll,
               v => v.ResetAllButton)
            .DisposeWith(d);

        this.BindCommand(
                ViewModel,
                vm => vm.ReadFromFile,
                v => v.ReadFromFileButton)
            .DisposeWith(d);

        this.BindCommand(
                ViewModel,
                vm => vm.SaveToFile,
                v => v.SaveToFileButton)
            .DisposeWith(d);

        this.BindCommand(
             ViewModel,
             vm => vm.SaveToDevice,
             v => v.OkButton)
            .DisposeWith(d);

        // Empty text becomes "0" before the dependent boxes are rechecked; when soft-turn text
        // does not parse, it falls back to SoftTurnMinRange with two decimals.
        TxtMinBrightnessValue.Events().LostFocus
            .Subscribe(x =>
            {
               SetEmptyValueToZeroOnFocusLost(TxtMinBrightnessValue);

                // When the Min Brightness changes the Soft Turn on/off and Kick start values are recalculated in the ViewModel.
                UpdateSoftTurnWithRecalculatedUiValue(TxtSoftTurnOnValue, $"{ViewModel.LoadProfileViewModel.SoftTurnMinRange:N2}");
                UpdateSoftTurnWithRecalculatedUiValue(TxtSoftTurnOffValue, $"{ViewModel.LoadProfileViewModel.SoftTurnMinRange:N2}");
                UpdateKickStartTurnOnWithRecalculatedUiValue();
                UpdateKickStartRecoveryWithRecalculatedUiValue();
            })
            .DisposeWith(d);

        // Max brightness feeds only the soft-turn pair, so the kick-start boxes are not rechecked
        // here.
        TxtMaxBrightnessValue.Events().LostFocus
            .Subscribe(x =>
            {
                SetEmptyValueToZeroOnFocusLost(TxtMaxBrightnessValue);

                // When the Max Brightness changes the Soft Turn on/off values are recalculated in the ViewModel.
                UpdateSoftTurnWithRecalculatedUiValue(TxtSoftTurnOnValue, $"{ViewModel.LoadProfileViewModel.SoftTurnMinRange:N2}");
                UpdateSoftTurnWithRecalculatedUiValue(TxtSoftTurnOffValue, $"{ViewModel.LoadProfileViewModel.SoftTurnMinRange:N2}");
            })
            .DisposeWith(d);

        // Both soft-turn boxes share one path: they are reshaped to two decimals and then given
        // the view model's recalculated value.
        TxtSoftTurnOnValue.Events().LostFocus
            .Subscribe(x =>
            {
                UpdateOnLostFocusSoftTurn(TxtSoftTurnOnValue);
            })
            .DisposeWith(d);

        TxtSoftTurnOffValue.Events().LostFocus
            .Subscribe(x =>
            {
                UpdateOnLostFocusSoftTurn(TxtSoftTurnOffValue);
            })
            .DisposeWith(d);

        // Kick-start duration uses one decimal and "0" as its default, so a zero or empty entry
        // first becomes "0". That text still parses and is then replaced by whatever
        // GetRecalculatedUiValueForKickStartDuration returns for 0.
        TxtKickstartDurationValue.Events().LostFocus
            .Subscribe(x =>
            {
                UpdateWithSingleDigitDecimalOnLostFocus(TxtKickstartDurationValue, zero.ToString());

                // Check the entered KickstartDuration against the recalculated value in the ViewModel
                string enteredKickStartDurationRaw = TxtKickstartDurationValue.Text;
                bool isKickStartDurationValueRawValid = decimal.TryParse(enteredKickStartDurationRaw, out decimal kickStartDurationUiValue);
                if (!isKickStartDurationValueRawValid)
                {
                    // Use default value if the input is not valid
                    TxtKickstartDurationValue.Text = $"{ViewModel.LoadProfileViewModel.KickstartDurationMinRange:N1}";
                }
                else
                {
                    decimal recalculatedValue = ViewModel.LoadProfileViewModel.GetRecalculatedUiValueForKickStartDuration(kickStartDurationUiValue);
                    // The recalculated value replaces the text only when it differs as a number,
                    // so "2.0" and a recalculated 2 leave the typed text unchanged.
                    if (decimal.Compare(kickStartDurationUiValue, recalculatedValue) != 0)
                    {
                        TxtKickstartDurationValue.Text = $"{recalculatedValue:N1}";
                    }
                }
            })
            .DisposeWith(d);

        // Kick-start brightness feeds the turn-on and recovery recalculations, so both are
        // rechecked after an empty box is set to "0".
        TxtKickstartBrightnessValue.Events().LostFocus
            .Subscribe(x =>
            {
                SetEmptyValueToZeroOnFocusLost(TxtKickstartBrightnessValue);
                UpdateKickStartTurnOnWithRecalculatedUiValue();
                UpdateKickStartRecoveryWithRecalculatedUiValue();
            })
            .DisposeWith(d);

        TxtKickstartTurnOnValue.Events().LostFocus
            .Subscribe(x =>
            {
                // Turn-on is reshaped to two decimals, with KickstartTurnOnMinRange as the
                // fallback for zero or unusable input, and is then checked against the
                // recalculated value.
                UpdateWithDoubleDigitDecimalOnLostFocus(TxtKickstartTurnOnValue, $"{ViewModel.LoadProfileViewModel.KickstartTurnOnMinRange:N2}");
                UpdateKickStartTurnOnWithRecalculatedUiValue();
            })
            .DisposeWith(d);

        TxtKickstartRecoveryValue.Events().LostFocus
            .Subscribe(x =>
            {
                // Recovery is reshaped to one decimal, with KickstartRecoveryMinRange as its
                // fallback, and is then checked against the recalculated value.
                UpdateWithSingleDigitDecimalOnLostFocus(TxtKickstartRecoveryValue, $"{ViewModel.LoadProfileViewModel.KickstartRecoveryMinRange:N1}");
                UpdateKickStartRecoveryWithRecalculatedUiValue();
            })
            .DisposeWith(d);
    }


    /// <summary>
    /// Reshaping runs first because the recalculation step that follows only works on text that
    /// parses as a decimal; any other text is replaced by its default.
    /// </summary>
    private void UpdateOnLostFocusSoftTurn(System.Windows.Controls.TextBox propertyTextBox)
    {
        UpdateWithDoubleDigitDecimalOnLostFocus(propertyTextBox, $"{ViewModel.LoadProfileViewModel.SoftTurnMinRange:N2}");
        UpdateSoftTurnWithRecalculatedUiValue(propertyTextBox, $"{ViewModel.LoadProfileViewModel.SoftTurnMinRange:N2}");
    }


    /// <summary>
    /// Parses the box, asks the view model for the recalculated soft-turn value and writes it back
    /// with two decimals only if it differs; text that does not parse is replaced by defaultvalue.
    /// Example: if the box holds "0.05" and the view model returns 0.10, the box becomes "0.10".
    /// </summary>
    private void UpdateSoftTurnWithRecalculatedUiValue(System.Windows.Controls.TextBox propertyTextBox, string? defaultvalue)
    {
        // Check the current SoftTurn value against the recalculated value in the ViewModel
        string enteredSoftTurnRaw = propertyTextBox.Text;
        bool isSoftTurnValueRawValid = decimal.TryParse(enteredSoftTurnRaw, out decimal softTurnUiValue);

        if (!isSoftTurnValueRawValid)
        {
            // Use default value if the input is not valid
            propertyTextBox.Text = defaultvalue;
        }
        else
        {
            decimal recalculatedValue = ViewModel.LoadProfileViewModel.GetRecalculatedUiValueForSoftTurn(softTurnUiValue);
            if (decimal.Compare(softTurnUiValue, recalculatedValue) != 0)
            {
                propertyTextBox.Text = $"{recalculatedValue:N2}";
            }
        }

    }

    /// <summary>
    /// Same check as the soft-turn version, but for the kick-start turn-on box, with two decimals
    /// and KickstartTurnOnMinRange as the fallback.
    /// </summary>
    private void UpdateKickStartTurnOnWithRecalculatedUiValue()
    {
        // Check the current KickstartTurnOn value against the recalculated value in the ViewModel
        string enteredKickStartTurnOnRaw = TxtKickstartTurnOnValue.Text;
        bool isKickStartTurnOnValueRawValid = decimal.TryParse(enteredKickStartTurnOnRaw, out decimal kickstartTurnOnUiValue);

        if (!isKickStartTurnOnValueRawValid)
        {
            // Use default value if the input is not valid
            TxtKickstartTurnOnValue.Text = $"{ViewModel.LoadProfileViewModel.KickstartTurnOnMinRange:N2}";
        }
        else
        {
            decimal recalculatedValue = ViewModel.LoadProfileViewModel.GetRecalculatedUiValueForKickStart(kickstartTurnOnUiValue);
            if (decimal.Compare(kickstartTurnOnUiValue, recalculatedValue) != 0)
            {
                TxtKickstartTurnOnValue.Text = $"{recalculatedValue:N2}";
            }
        }
    }

    /// <summary>
    /// Recovery calls the same GetRecalculatedUiValueForKickStart as turn-on, but formats with one
    /// decimal and falls back to KickstartRecoveryMinRange.
    /// </summary>
    private void UpdateKickStartRecoveryWithRecalculatedUiValue()
    {
        // Check the current KickstartRecovery value against the recalculated value in the ViewModel
        string enteredKickStartRecoveryRaw = TxtKickstartRecoveryValue.Text;
        bool isKickStartRecoveryValueRawValid = decimal.TryParse(enteredKickStartRecoveryRaw, out decimal kickstartRecoveryUiValue);
        
        if (!isKickStartRecoveryValueRawValid)
        {
            // Use default value if the input is not valid
            TxtKickstartRecoveryValue.Text = $"{ViewModel.LoadProfileViewModel.KickstartRecoveryMinRange:N1}";
        }
        else
        {
            decimal recalculatedValue = ViewModel.LoadProfileViewModel.GetRecalculatedUiValueForKickStart(kickstartRecoveryUiValue);
            if (decimal.Compare(kickstartRecoveryUiValue, recalculatedValue ) != 0)
            {
                TxtKickstartRecoveryValue.Text = $"{recalculatedValue:N1}";
            }
        }
    }

    /// <summary>
    /// Reshapes the text to a number with exactly two decimals and uses defaultValue when the
    /// result would be zero, empty or unusable. Examples: "5" becomes "5.00", "1.5" becomes "1.50",
    /// "1.234" becomes "1.23", and "0.001" ends up as defaultValue.
    /// </summary>
    private void UpdateWithDoubleDigitDecimalOnLostFocus(System.Windows.Controls.TextBox propertyTextBox, string? defaultValue)
    {
        // check new value validity
        string sampleText = propertyTextBox.Text;

        if (decimal.TryParse(sampleText, out decimal doubleDigitValue))
        {
            // Text that already parses and ends in d.dd is left as typed, unless every part of it
            // is zero.
            if (doubleDigitDecimalRegex.IsMatch(sampleText))
            {
                // 2 decimal point value
                if (IsEnteredValueZero(sampleText))
                {
                    // Invalid input so use default value.
                    propertyTextBox.Text = defaultValue;
                }

                return;
            }
        }

        // No dot: "", "000" or whitespace-only text (after removing zeros) takes the default;
        // other text is parsed and formatted with N2, which follows the current culture, so "1234"
        // gains a group separator where the culture uses one.
        if (!sampleText.Contains(dot))
        {
            if (string.IsNullOrEmpty(sampleText.Replace(zero.ToString(), string.Empty).Trim()))
            {
                propertyTextBox.Text = defaultValue;
            }
            else
            {
                bool isEnteredValueValid = decimal.TryParse(sampleText, out decimal enteredValue);
                propertyTextBox.Text = isEnteredValueValid ? $"{enteredValue:N2}" : defaultValue;
            }
        }
        else
        {
            // A leading dot gets a "0" prefix so ".5" splits as ["0", "5"]; RemoveEmptyEntries
            // drops the empty piece after a trailing dot, so "5." splits as ["5"].
            string[] tempList = (sampleText.StartsWith(dot) ? zero + sampleText : sampleText).Split(dot, StringSplitOptions.RemoveEmptyEntries);

            if (tempList.Length == 0)
            {
                propertyTextBox.Text = defaultValue;
            }
            else if (tempList.Length < 2)
            {
                // Only an integer part remained, as with "5.", so it is formatted as "5.00"; a
                // lone "." arrives here as "0" and becomes "0.00".
                propertyTextBox.Text = $"{Convert.ToDecimal(tempList[0]):N2}";
            }
            else if (tempList.Length > 2)
            {
                // More than one dot: only the first two pieces are kept, unpadded, so "1.2.3"
                // becomes "1.2".
                propertyTextBox.Text = tempList[0] + dot + tempList[1];
            }
            else
            {
                // Exactly one dot: the fraction is cut to two digits ("1.234" to "1.23",
                // truncated, not rounded) or padded with zeros ("1.5" to "1.50").
                if (tempList[1].Length >= 2)
                {
                    string fraction = tempList[1].Substring(0, 2);
                    propertyTextBox.Text = tempList[0] + dot + fraction;
                }
                else
                {
                    string fraction = tempList[1].PadRight(2, zero);
                    propertyTextBox.Text = tempList[0] + dot + fraction;
                }
            }

            // Any rebuilt text whose pieces are all zero, such as "0.00" from "." or from "0.001",
            // is replaced by the default.
            if (IsEnteredValueZero(propertyTextBox.Text))
            {
                propertyTextBox.Text = defaultValue;
            }
        }
    }

    /// <summary>
    /// Same reshaping as the two-decimal version, but to one decimal, with singleDigitDecimalRegex
    /// for the early exit. Examples: "5" becomes "5.0", ".5" becomes "0.5", and "0.0" or "0.05" end
    /// up as defaultValue.
    /// </summary>
    private void UpdateWithSingleDigitDecimalOnLostFocus(System.Windows.Controls.TextBox propertyTextBox, string? defaultValue)
    {
        // check new value validity
        string sampleText = propertyTextBox.Text;

        if (decimal.TryParse(sampleText, out decimal singleDigitValue))
        {
            // Ends in up to three digits, a dot and one digit, so the text is left as typed unless
            // every part of it is zero.
            if (singleDigitDecimalRegex.IsMatch(sampleText))
            {
                // Single decimal point value
                if (IsEnteredValueZero(sampleText))
                {
                    propertyTextBox.Text = defaultValue;
                }

                return;
            }
        }

        if (!sampleText.Contains(dot))
        {
            if (string.IsNullOrEmpty(sampleText.Replace(zero.ToString(), string.Empty).Trim()))
            {
                propertyTextBox.Text = defaultValue;
            }
            else
            {
                bool isEnteredValueValid = decimal.TryParse(sampleText, out decimal enteredValue);
                // N1 formatting, so "12" becomes "12.0".
                propertyTextBox.Text = isEnteredValueValid ? $"{enteredValue:N1}" : defaultValue;
            }
        }
        else
        {
            string[] tempList = (sampleText.StartsWith(dot) ? zero + sampleText : sampleText).Split(dot, StringSplitOptions.RemoveEmptyEntries);

            if (tempList.Length == 0)
            {
                propertyTextBox.Text = defaultValue;
            }
            else if (tempList.Length < 2)
            {
                propertyTextBox.Text = $"{Convert.ToDecimal(tempList[0]):N1}";
            }
            else if (tempList.Length > 2)
            {
                propertyTextBox.Text = tempList[0] + dot + tempList[1];
            }
            else
            {
                // Keeps only the first fraction digit, so "2.75" becomes "2.7" (truncated, not
                // rounded).
                if (tempList[1].Length >= 1)
                {
                    string fraction = tempList[1].Substring(0, 1);
                    propertyTextBox.Text = tempList[0] + dot + fraction;
                }
                else
                {
                    string fraction = tempList[1].PadRight(1, zero);
                    propertyTextBox.Text = tempList[0] + dot + fraction;
                }
            }

            // Zero check after rebuilding, so "0.04", rebuilt as "0.0", takes the default.
            if (IsEnteredValueZero(propertyTextBox.Text))
            {
                propertyTextBox.Text = defaultValue;
            }
        }
    }

    /// <summary>
    /// Splits on the dot and reports zero unless some piece parses as a non-zero int; pieces that
    /// do not parse are skipped. So "0.00" and "00" give true, "0.05" gives false because "05" is
    /// 5, and text with no numeric piece gives true.
    /// </summary>
    private bool IsEnteredValueZero(string inputText)
    {
        string[] arr = inputText.Split(dot, StringSplitOptions.RemoveEmptyEntries);
        foreach (string t in arr)
        {
            if (int.TryParse(t, out int intValue))
            {
                if (intValue != 0)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Enables or disables every kick-start label, unit, range label and text box together; the
    /// text boxes are also dimmed to 0.2 opacity when disabled.
    /// </summary>
    private void ToggleKickStartEnableState(bool kickStartDurationEnabled)
    {
        TxtKickstartDurationValue.IsEnabled = kickStartDurationEnabled;
        TxtKickstartDurationValue.Opacity = kickStartDurationEnabled ? 1 : 0.2;
        LblKickstartDurationUnit.IsEnabled = kickStartDurationEnabled;
        LabelKickstartDurationRange.IsEnabled = kickStartDurationEnabled;
        LblKickstartBrightness.IsEnabled = kickStartDurationEnabled;
        TxtKickstartBrightnessValue.IsEnabled = kickStartDurationEnabled;
        TxtKickstartBrightnessValue.Opacity = kickStartDurationEnabled ? 1 : 0.2;
        LabelKickstartBrightnessRange.IsEnabled = kickStartDurationEnabled;
        LblKickstartTurnOn.IsEnabled = kickStartDurationEnabled;
        TxtKickstartTurnOnValue.IsEnabled = kickStartDurationEnabled;
        TxtKickstartTurnOnValue.Opacity = kickStartDurationEnabled ? 1 : 0.2;
        LblKickstartTurnOnUnit.IsEnabled = kickStartDurationEnabled;
        LabelKickstartTurnOnRange.IsEnabled = kickStartDurationEnabled;
        LblKickstartRecovery.IsEnabled = kickStartDurationEnabled;
        TxtKickstartRecoveryValue.IsEnabled = kickStartDurationEnabled;
        TxtKickstartRecoveryValue.Opacity = kickStartDurationEnabled ? 1 : 0.2;
        LblKickstartRecoveryUnit.IsEnabled = kickStartDurationEnabled;
        LabelKickstartRecoveryRange.IsEnabled = kickStartDurationEnabled;
    }

    /// <summary>
    /// Only null or empty text is replaced by "0"; whitespace and any other text are left for the
    /// binding and the later checks.
    /// </summary>
    private void SetEmptyValueToZeroOnFocusLost(System.Windows.Controls.TextBox?propertyTextBox)
    {
        if (propertyTextBox == null) return;
        string sampleText = propertyTextBox.Text;
        if (string.IsNullOrEmpty(sampleText)) // empty
        {
            propertyTextBox.Text = zero.ToString();
        }
    }

    /// <summary>
    /// Setting Handled to true rejects the typed text; it is accepted when it contains at least one
    /// digit (the test is not digits-only) or is exactly ".".
    /// </summary>
    private void ValidateInputForNumericWithDotValue(object sender, TextCompositionEventArgs e)
    {
        var isValid = numericregex.IsMatch(e.Text) || (e.Text == ".");
        e.Handled = !isValid;
    }

    /// <summary>
    /// Rejects typed text whenever DataHelper.HasNonNumericCharacters matches it; unlike the
    /// handler above, there is no exception for the dot.
    /// </summary>
    private void ValidateInputForNumericValue(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        e.Handled = DataHelper.HasNonNumericCharacters.IsMatch(e.Text);
    }
}
