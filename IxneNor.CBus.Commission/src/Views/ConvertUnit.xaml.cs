/*
 * Code-behind for a dialog that confirms converting a unit to a chosen device. On activation it
 * binds the convert command, the selection checkbox and a description to the view model. The
 * window closes when the view model sets a result, and both Cancel and unloading report the close
 * through one command.
 */
using ReactiveUI;

using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views;

public partial class ConvertUnit : BaseReactiveWindow<ViewModels.ConvertUnitViewModel>
{
    public ConvertUnit()
    {
        InitializeComponent();
        this.WhenActivated(ViewActivated);

        // Lives for the whole window, not just while active; nulls are skipped so only a decided
        // result is copied, which ends a ShowDialog call.
        this.WhenAnyValue(x => x.ViewModel.DialogResult)
            .WhereNotNull()
            .Subscribe(result => DialogResult = result);
    }

    private void ViewActivated(Action<IDisposable> disposables)
    {
        Log.Trace("Entered ViewActivated");

        disposables(this.BindCommand(ViewModel, vm => vm.ConvertUnit, v => v.ConvertUnitButton));

        disposables(this.Bind(ViewModel, vm => vm.IsConvertToDeviceIsSelected, v => v.DevicesToConvertSelectionCheckbox.IsChecked));
        // The checkbox flag also gates the button, so Convert is clickable only while it is
        // ticked.
        disposables(this.OneWayBind(ViewModel, vm => vm.IsConvertToDeviceIsSelected, v => v.ConvertUnitButton.IsEnabled));
        disposables(this.OneWayBind(ViewModel, vm => vm.ConvertedDeviceDescription, v => v.DeviceConvertToTextBlock.Text));

        Log.Trace("Exited ViewActivated");
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ConvertUnitWindowClosed.Execute();
    }

    /// <summary>
    /// Unloading also happens when the window is closed some other way, so the view model is
    /// notified then too.
    /// </summary>
    private void Grid_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.ConvertUnitWindowClosed.Execute();
    }
}
