/*
 * Lets the user pick a new short address for a DALI network device. Each time the window is
 * activated, it shows the view model's current short address and fills the combo box with the
 * available addresses. The combo box selection is kept in step with the view model's selected
 * address in both directions, and the readdress button runs the view model's command. The dialog
 * closes once the view model sets a non-null result.
 */
using ReactiveUI;

using IxneNor.CBus.Commission.ViewModels;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for the ReaddressDaliNetworkDeviceShortAddressWindow.
    /// </summary>
    public partial class ReaddressDaliNetworkDeviceShortAddressWindow : BaseReactiveWindow<ReaddressDaliNetworkDeviceShortAddressViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReaddressDaliNetworkDeviceShortAddressWindow"/> class.
        /// </summary>
        public ReaddressDaliNetworkDeviceShortAddressWindow()
        {
            InitializeComponent();

            // WhenActivated runs the binding setup on each activation, and the bindings passed to
            // disposables are released on deactivation, so they do not outlive the window.
            this.WhenActivated(this.ViewActivated);
        }

        private void ViewActivated(Action<IDisposable> disposables)
        {
            Log.Trace("Entered ViewActivated");

            disposables(this.OneWayBind(this.ViewModel, vm => vm.CurrentShortAddress, v => v.CurrentAddressTextBox.Text));
            disposables(this.OneWayBind(this.ViewModel, vm => vm.AvailableAddresses, v => v.AvailableAddressCombobox.ItemsSource));
            disposables(this.Bind(this.ViewModel, vm => vm.SelectedAddress, v => v.AvailableAddressCombobox.SelectedItem));


            disposables(this.BindCommand(this.ViewModel, vm => vm.Readdress, v => v.ReaddressButton));

            // WhereNotNull skips the unset null, so only a real true or false is copied, and
            // setting Window.DialogResult closes a window opened with ShowDialog.
            disposables(this.WhenAnyValue(x => x.ViewModel.DialogResult).WhereNotNull().Subscribe(result => this.DialogResult = result));

            this.Title = CBus.Language.Networks.ReaddressNetworkDevice;

            Log.Trace("Exited ViewActivated");
        }
    }
}
