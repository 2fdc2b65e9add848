namespace IxneNor.CBus.Commission.Views;

using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using DynamicData.Binding;

using ReactiveUI;

using JaldeMex.BrandIdentity.Controls.Extensions;

using ViewModels;

/// <summary>
///     Interaction logic for ConfirmChannelDimmingModeWindow.xaml.
/// </summary>
public partial class ConfirmChannelDimmingModeWindow : BaseReactiveWindow<ConfirmChannelDimmingModeViewModel>
{

    /// <summary>
    ///     Initializes a new instance of the <see cref="ConfirmChannelDimmingModeWindow" /> class.
    /// </summary>
    public ConfirmChannelDimmingModeWindow()
    {
        // Named elements such as ChannelModeDataGrid must exist before the activation bindings
        // touch them.
        this.InitializeComponent();
        // Bindings are made on each activation and disposed through d on deactivation.
        this.WhenActivated(this.ViewActivated);
    }

    /// <summary>Handles the ViewActivated event</summary>
    /// <param name="d">Registers the disposables of the activation.</param>
    private void ViewActivated(Action<IDisposable> d)
    {
        this.Log.Trace($"Entered {nameof(this.ViewActivated)}");

        ArgumentNullException.ThrowIfNull(d);

        d(this.OneWayBind(
            this.ViewModel,
            vm => vm.PartName,
            v => v.PartNameTextbox.Text));

        d(
            this.OneWayBind(
                this.ViewModel,
                vm => vm.UnitAddress,
                v => v.UnitAddress.Text));

        d(
            this.OneWayBind(
                this.ViewModel,
                vm => vm.ChannelModes,
                v => v.ChannelModeDataGrid.ItemsSource));

        // Busy state lives on the grid's overlay, so the view side of this binding is the grid
        // itself; the converter sets the overlay and returns that same grid.
        d(
            this.Bind(
                this.ViewModel,
                vm => vm.IsInitializing,
                view => view.ChannelModeDataGrid,
                vmValue =>
                {
                    ChannelModeDataGrid.SetBusyOverlayIsBusy(vmValue);
                    return ChannelModeDataGrid;
                },
                view => view.GetBusyOverlayIsBusy()));

        this.Log.Trace($"Exited {nameof(this.ViewActivated)}");
    }

    /// <summary>Handles the TestButton Click event</summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void TestButton_Click(
        object? sender,
        RoutedEventArgs e)
    {
        // Inside the cell template the button's DataContext is the row. Execute is lazy, so
        // Subscribe is what runs the command. Nothing happens without a view model.
        if (sender is Button
            && ((FrameworkElement)sender).DataContext is ChannelModeStatusRowModel channelModeStatus)
        {
            // ReSharper disable once MustUseReturnValue
            _ = this.ViewModel?.Test.Execute(channelModeStatus)
                .Subscribe();
        }
    }

    /// <summary>Handles the ConfirmButton Click event</summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void ConfirmButton_Click(
        object? sender,
        RoutedEventArgs e)
    {
        // Same row lookup as the test button, running Confirm instead.
        if (sender is Button
            && ((FrameworkElement)sender).DataContext is ChannelModeStatusRowModel channelModeStatus)
        {
            // ReSharper disable once MustUseReturnValue
            _ = this.ViewModel?.Confirm.Execute(channelModeStatus)
                .Subscribe();
        }
    }
}
