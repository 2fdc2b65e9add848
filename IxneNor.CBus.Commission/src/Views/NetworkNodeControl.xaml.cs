/*
 * Shows a network node's details in a WPF control by binding view-model properties one way to text
 * blocks, and colours the current-supply label and value red when the network is overpowered. The
 * constructor registers ViewActivated with WhenActivated, so the bindings are made on activation
 * and disposed on deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using IxneNor.CBus.Commission.ViewModels;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for NetworkNodeControl.xaml
    /// </summary>
    public partial class NetworkNodeControl : BaseReactiveView<NetworkNodeViewModel>
    {
        public NetworkNodeControl()
        {
            Log.Trace($"Entered constructor (NetworkNodeControl)");

            InitializeComponent();
            // WhenActivated calls ViewActivated on each activation and disposes whatever it
            // registered when the view deactivates.
            this.WhenActivated(ViewActivated);

            Log.Trace($"Exited constructor (NetworkNodeControl)");
        }

        private void ViewActivated(Action<IDisposable> disposable)
        {
            Log.Trace($"Entered ViewActivated");

            if (disposable == null) { throw new ArgumentNullException(nameof(disposable)); }

            // FindResource throws if a key cannot be found, and the "as" cast yields null when a
            // resource exists but is not a Brush.
            var seRedBrush = this.FindResource("SERedBrush") as Brush;
            var seBlackBrush = this.FindResource("SEBlackBrush") as Brush;
            var seUltraLightGrey6Brush = this.FindResource("SEUltraLightGrey6Brush") as Brush;

            // Setting DataContext lets any XAML bindings resolve against the same view model used
            // by the code bindings below.
            DataContext = ViewModel;
            // Each binding is handed to the disposable callback so it ends on deactivation;
            // one-way means text-block edits never flow back.
            disposable(this.OneWayBind(ViewModel, vm => vm.NetworkTitle, v => v.TxtBlockTitle.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.NetworkAddress, v => v.TxtBlockAddressValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.NetworkName, v => v.TxtBlockNameValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.NetworkConnection, v => v.TxtBlockConnectionValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.NetworkState, v => v.TxtBlockStateValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.DeviceCount, v => v.TxtBlockDeviceCountValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.CurrentConsumption, v => v.TxtBlockCurrentConsumptionValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.CurrentSupply, v => v.TxtBlockCurrentSupplyValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.Impedance, v => v.TxtBlockImpedanceValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.DevicesCalculated, v => v.TxtBlockDeviceCalculatedValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.DevicesNotCalculated, v => v.TxtBlockDeviceNotCalculatedValue.Text));
            disposable(this.OneWayBind(ViewModel, vm => vm.ResultsAndRecomendation, v => v.TxtBlockResultAndRecomendationValue.Text));
            // The value text turns red when OverpoweredNetwork is true and ultra-light grey when
            // it is false.
            disposable(this.OneWayBind(ViewModel, vm => vm.OverpoweredNetwork, v => v.TxtBlockCurrentSupplyValue.Foreground, x => x ? seRedBrush : seUltraLightGrey6Brush));
            // The label watches the same flag, red when true and black otherwise, so it switches
            // together with its value.
            disposable(this.OneWayBind(ViewModel, vm => vm.OverpoweredNetwork, v => v.TxtBlockCurrentSupply.Foreground, x => x ? seRedBrush : seBlackBrush));

            Log.Trace($"Exited ViewActivated");
        }
    }
}
