/*
 * Lets the user pick a compatible device from a list and readdress to it, wiring the list, its
 * selection and the readdress button to the view model each time the window activates. The
 * window's result follows the view model's DialogResult, and the title and header depend on
 * whether the device is a network device.
 */
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Language;
using System;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for MatchedUnitsWindow.xaml
    /// </summary>
    public partial class MatchedUnitsWindow : BaseReactiveWindow<ReaddressUnitViewModel>
    {
        public MatchedUnitsWindow()
        {
            InitializeComponent();
            // Bindings are registered through the activation's disposables so they are released on
            // deactivation.
            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        private void ViewActivated(Action<IDisposable> disposables)
        {
            Log.Trace("Entered ViewActivated");

            disposables(this.OneWayBind(ViewModel, vm => vm.MatchedDevices, v => v.MatchedDevices.ItemsSource));
            // Two-way, so a list selection reaches the view model and a view-model selection shows
            // in the list.
            disposables(this.Bind(ViewModel, vm => vm.SelectedMatchedDevice, v => v.MatchedDevices.SelectedItem));
            disposables(this.BindCommand(ViewModel, vm => vm.ReaddressToMatchedDevice, v => v.ReaddressButton));
            // WhereNotNull skips null results, so only a value the view model actually sets is
            // copied to the window's DialogResult.
            disposables(this.WhenAnyValue(x => x.ViewModel!.DialogResult).WhereNotNull()
                .Subscribe(result => DialogResult = result));

            // The header asks for the opposite kind: a network device is matched against project
            // devices, and a project device against network devices.
            if (ViewModel!.IsNetworkDevice)
            {
                Title = Networks.ReaddressNetworkDevice;
                HeaderMessage.Text = Projects.Readdress_SelectCompatibleProjectDevice;
            }
            else
            {
                Title = Projects.ReaddressProjectDevice;
                HeaderMessage.Text = Projects.Readdress_SelectCompatibleNetworkDevice;
            }

            Log.Trace("Exited ViewActivated");
        }
    }
}
