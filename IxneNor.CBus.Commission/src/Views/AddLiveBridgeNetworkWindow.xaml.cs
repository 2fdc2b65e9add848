/*
 * Runs a WPF dialog that creates a network from a NewNetworkViewModel, binding its controls when
 * the window is activated. The network address is only displayed, while the name is edited two-way
 * with a validation error marker. The Create button runs MakeNetwork, and the window closes once
 * the view model sets a non-null DialogResult. Each binding is handed to the activation callback
 * so it is disposed on deactivation.
 */
namespace IxneNor.CBus.Commission.Views
{
    using ReactiveUI;
    using System;
    using System.Reactive.Linq;
    using System.Windows;
    using ViewModels;

    /// <summary>
    /// Interaction logic for AddLiveBridgeNetworkWindow.xaml
    /// </summary>
    public partial class AddLiveBridgeNetworkWindow : BaseReactiveWindow<NewNetworkViewModel>
    {
        public AddLiveBridgeNetworkWindow()
        {
            this.InitializeComponent();
            this.WhenActivated(d => this.ViewActivated(d));
        }

        private void ViewActivated(Action<IDisposable> disposables)
        {
            Log.Trace("Entered ViewActivated()");

            // One-way, so edits in the address text box never flow back into
            // LiveBridgeNetworkAddress.
            disposables(
                //Network address
                this.OneWayBind(this.ViewModel,
                    vm => vm.LiveBridgeNetworkAddress,
                    v => v.NetworkAddressTextBox.Text));

            disposables(
                //Network name
                this.Bind(this.ViewModel,
                    vm => vm.NetworkName,
                    v => v.NetworkNameTextBox.Text));

            disposables(
                //Network name error string
                this.OneWayBind(this.ViewModel,
                    vm => vm.NetworkNameValidation.ErrorString,
                    v => v.NetworkNameErrorTextBlock.ToolTip));

            // A valid name maps to Hidden, keeping the marker's layout space so the form does not
            // move.
            disposables(
                //Network name error visibility
                this.OneWayBind(this.ViewModel,
                    vm => vm.NetworkNameValidation.IsValid,
                    v => v.NetworkNameErrorTextBlock.Visibility,
                    v => v ? Visibility.Hidden : Visibility.Visible));

            disposables(
                //Create command handling
                this.BindCommand(
                    this.ViewModel,
                    vm => vm.MakeNetwork,
                    v => v.CreateButton));

            // Null results are skipped, so the window's DialogResult, which closes a modal window,
            // is set only after the view model decides.
            disposables(
                //Result
                this.WhenAnyValue(x => x.ViewModel.DialogResult)
                    .WhereNotNull()
                    .Subscribe(result => this.DialogResult = result));

            Log.Trace("Exited ViewActivated()");
        }
    }
}
