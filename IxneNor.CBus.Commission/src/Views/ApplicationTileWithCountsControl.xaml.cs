/*
 * Binds an application tile's name, description, address, top-layer count and bottom-layer count
 * onto text blocks and a progress bar, without tooltips. The titles of both layer labels are
 * computed by CBusUtilities from the address.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for ApplicationTileWithCountsControl.xaml
/// </summary>
public partial class ApplicationTileWithCountsControl : BaseReactiveView<ApplicationTileViewModel>
{
    public ApplicationTileWithCountsControl()
    {
        InitializeComponent();

        // Every binding goes through d, so each one is disposed on deactivation.
        this.WhenActivated(d =>
        {
            d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.ApplicationNameTextBlock.Text));
            d(this.OneWayBind(ViewModel, vm => vm.Description, v => v.ApplicationDescriptionTextBlock.Text));

            d(this.OneWayBind(ViewModel, vm => vm.Address, v => v.ApplicationAddressTextBlock.Text));

            d(this.OneWayBind(ViewModel, vm => vm.TopLayerCount, v => v.TopLayerUsedTextBlock.Text));
            // Only the top-layer count drives the progress bar, and its converter also reads
            // ViewModel.Address at conversion time.
            d(this.OneWayBind(ViewModel, vm => vm.TopLayerCount, v => v.TopLayerUsedProgressBar.Value, value => CBusUtilities.GetProgressBarValue(ViewModel.Address, value)));

            d(this.OneWayBind(ViewModel, vm => vm.BottomLayerCount, v => v.LevelCountTextBlock.Text));

            d(this.OneWayBind(ViewModel, vm => vm.Address, v => v.TopLayerLabel.Text, conv => CBusUtilities.GetGroupsLabelTitle(conv)));
            d(this.OneWayBind(ViewModel, vm => vm.Address, v => v.BottomLayerLabel.Text, conv => CBusUtilities.GetLevelsLabelTitle(conv)));
        });
    }
}
