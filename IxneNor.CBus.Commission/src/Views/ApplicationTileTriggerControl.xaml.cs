using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for ApplicationTileTriggerControl.xaml
    /// </summary>
    public partial class ApplicationTileTriggerControl : BaseReactiveView<ApplicationTileViewModel>
    {
        public ApplicationTileTriggerControl()
        {
            InitializeComponent();
            // Bindings are made on activation and passed to d, so they are disposed when the view
            // deactivates and the view model stops holding this tile.
            this.WhenActivated((d) =>
            {
                d(this.OneWayBind(this.ViewModel,
                                 vm => vm.Name,
                                v => v.ApplicationNameTextBlock.Text));

                d(this.OneWayBind(this.ViewModel,
                                 vm => vm.Description,
                                v => v.ApplicationDescriptionTextBlock.Text));

                d(this.OneWayBind(this.ViewModel,
                                vm => vm.Address,
                                v => v.ApplicationAddressTextBlock.Text));

                d(this.OneWayBind(this.ViewModel,
                                vm => vm.TopLayerCount,
                                v => v.GroupsUsedTextBlock.Text));

                // Address is read from the current view model only when TopLayerCount changes, so a
                // change to Address alone does not redraw the bar. The bar's range is 0 to 100.
                d(this.OneWayBind(this.ViewModel,
                                 vm => vm.TopLayerCount,
                                v => v.GroupsUsedProgressBar.Value,
                                value => IxneNor.CBus.Core.CBusUtilities.GetProgressBarValue(this.ViewModel.Address, value)));

                // BottomLayerCount is shown under the Action Selectors label.
                d(this.OneWayBind(this.ViewModel,
                                vm => vm.BottomLayerCount,
                                v => v.LevelCountTextBlock.Text));
            });
        }
    }
}
