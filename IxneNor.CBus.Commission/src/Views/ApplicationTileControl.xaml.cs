/*
 * Binds an application tile's name, description, address and top-layer count from its view model
 * onto text blocks, tooltips and a progress bar. The groups label and the bar value are computed
 * by CBusUtilities from the address.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for ApplicationTileControl.xaml
/// </summary>
public partial class ApplicationTileControl : BaseReactiveView<ApplicationTileViewModel>
{
    public ApplicationTileControl()
    {
        InitializeComponent();

        // Each binding is handed to d so it is disposed when the view deactivates, which leaves no
        // subscriptions on a stale view model.
        this.WhenActivated(d =>
        {
            d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.ApplicationNameTextBlock.Text));
            d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.ApplicationNameTextBlock.ToolTip));

            d(this.OneWayBind(ViewModel, vm => vm.Description, v => v.ApplicationDescriptionTextBlock.Text));
            d(this.OneWayBind(ViewModel, vm => vm.Description, v => v.ApplicationDescriptionTextBlock.ToolTip));

            d(this.OneWayBind(ViewModel, vm => vm.Address, v => v.ApplicationAddressTextBlock.Text));

            d(this.OneWayBind(ViewModel, vm => vm.TopLayerCount, v => v.GroupsUsedTextBlock.Text));
            // The converter reads ViewModel.Address when each count arrives, so the bar value
            // combines the current address with the count.
            d(this.OneWayBind(ViewModel, vm => vm.TopLayerCount, v => v.GroupsUsedProgressBar.Value, value => CBusUtilities.GetProgressBarValue(ViewModel.Address, value)));

            d(this.OneWayBind(ViewModel, vm => vm.Address, v => v.GroupsLabelTextBlock.Text, value => CBusUtilities.GetGroupsLabelTitle(value)));



        });
    }
}
