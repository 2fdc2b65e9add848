/*
 * Connects the general-settings controls to GeneralSettingsViewModel through ReactiveUI bindings
 * created each time the view is activated. Log level, log-extract period and default temperature
 * unit are two-way bound to combo-box indexes, and the remember-layout toggle is bound directly.
 * Each setting's IsModified flag shows a "changed" marker and makes its label demi-bold. Two
 * buttons run view-model commands. Each binding's disposable is handed to the activation callback
 * so it is released on deactivation.
 */
using System;
using System.Windows;
using NLog;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Services;
using ReactiveUI;
using Expression = System.Linq.Expressions.Expression;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for GeneralSettingsControl.xaml
/// </summary>
public partial class GeneralSettingsControl : BaseReactiveView<GeneralSettingsViewModel>
{
    public GeneralSettingsControl()
    {
        Log.Trace("Entered constructor (GeneralSettingsControl)");
        InitializeComponent();
        // This assigns the reference ViewModel holds right now; a later change to ViewModel does
        // not update DataContext here.
        DataContext = ViewModel;

        // The bindings are built on activation, not in the constructor, so they exist only while
        // the view is active.
        this.WhenActivated(disposable => ViewActivated(disposable));
        Log.Trace("Exited constructor (GeneralSettingsControl)");
    }

    private new void ViewActivated(Action<IDisposable> disposable)
    {
        Log.Trace("Entered ViewActivated");

        // A null callback is only logged. Because of the ?. calls below, no Bind arguments are
        // evaluated in that case, so no bindings are created at all.
        if (disposable == null)
        {
            Log.Warn("Parameter disposable is null");
        }

        // The enum is sent to SelectedIndex through ToInt, and the index comes back through
        // ParseEnum, so the combo-box item order must match what those conversions produce.
        disposable?.Invoke(this.Bind
        (
            ViewModel,
            viewmodel => viewmodel.LogLevel.Current,
            view => view.LoggingLevelComboBox.SelectedIndex,
            x => x.ToInt(),
            x => x.ParseEnum<LoggingLevel>()
        ));

        disposable?.Invoke(this.Bind
        (
            ViewModel,
            viewmodel => viewmodel.ExtractDays,
            view => view.ExtractLogComboBox.SelectedIndex,
            x => x.ToInt(),
            x => x.ParseEnum<ExtractLog>()
        ));

        // Hidden, not Collapsed, keeps the marker's layout space, so nearby controls do not shift
        // when a value changes.
        disposable?.Invoke(this.OneWayBind
        (
            ViewModel,
            vm => vm.LogLevel.IsModified,
            view => view.LoggingLevelChangedTextBlock.Visibility,
            x => x ? Visibility.Visible : Visibility.Hidden
        ));

        disposable?.Invoke(this.OneWayBind
        (
            ViewModel,
            vm => vm.LogLevel.IsModified,
            view => view.LoggingLevelTextBlock.FontWeight,
            x => x ? FontWeights.DemiBold : FontWeights.Normal
        ));

        disposable?.Invoke(this.Bind
        (
            ViewModel,
            vm => vm.RememberWindowLayout.Current,
            view => view.RememberLayoutToggleSwitch.IsChecked
        ));

        disposable?.Invoke(this.OneWayBind
        (
            ViewModel,
            vm => vm.RememberWindowLayout.IsModified,
            view => view.RememberWindowLayoutChangedTextBlock.Visibility,
            x => x ? Visibility.Visible : Visibility.Hidden
        ));

        disposable?.Invoke(this.OneWayBind
        (
            ViewModel,
            vm => vm.RememberWindowLayout.IsModified,
            view => view.RememberWindowLayoutTextBlock.FontWeight,
            x => x ? FontWeights.DemiBold : FontWeights.Normal
        ));
        // The current ExtractDays value is passed as the command parameter each time the button
        // runs the command.
        disposable?.Invoke(this.BindCommand
        (
            ViewModel,
            viewmodel => viewmodel.ExtractLogCommand,
            view => view.ExtractLogButton,
            viewmodel => viewmodel.ExtractDays
        ));
        disposable?.Invoke(this.BindCommand
        (
            ViewModel,
            viewmodel => viewmodel.ResetWindowLayoutCommand,
            view => view.ResetWindowLayoutButton
        ));

        disposable?.Invoke(this.Bind
        (
            ViewModel,
            viewmodel => viewmodel.DefaultTemperature.Current,
            view => view.DefaultTemperatureUnitComboBox.SelectedIndex,
            x => x.ToInt(),
            x => x.ParseEnum<Temperature>()
        ));
        disposable?.Invoke(this.OneWayBind
        (
            ViewModel,
            viewmodel => viewmodel.DefaultTemperature.IsModified,
            view => view.DefaultTemperatureUnitChangedTextBlock.Visibility,
            x => x ? Visibility.Visible : Visibility.Hidden
        ));

        disposable?.Invoke(this.OneWayBind
        (
            ViewModel,
            viewmodel => viewmodel.DefaultTemperature.IsModified,
            view => view.DefaultTemperatureUnitTextBlock.FontWeight,
            x => x ? FontWeights.DemiBold : FontWeights.Normal
        ));
    }

}
