/*
 * Lets the user move a unit, either a network device or a project device, to a new address. On
 * activation, the view model's current address and available addresses are shown one way, and the
 * selected address and the match-device flag are kept in step both ways. The readdress button runs
 * the view model's command, and the window closes when the view model sets a non-null dialog
 * result. The checkbox text and window title are chosen from IsNetworkDevice each time the window
 * activates.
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
    /// Interaction logic for the ReaddressUnitWindow.
    /// </summary>
    public partial class ReaddressUnitWindow : BaseReactiveWindow<ReaddressUnitViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReaddressUnitWindow"/> class.
        /// </summary>
        public ReaddressUnitWindow()
        {
            InitializeComponent();

            this.WhenActivated(d => this.ViewActivated(d));
        }

        private void ViewActivated(Action<IDisposable> disposables)
        {
            Log.Trace("Entered ViewActivated");
            // Turns IsMatchDevicePossible into a Visibility value: false gives Collapsed, so the
            // checkbox takes no layout space instead of leaving a blank gap.
            Func<bool, Visibility> booleanToVisibility = v => v ? Visibility.Visible : Visibility.Collapsed;

            disposables(this.OneWayBind(this.ViewModel, vm => vm.CurrentAddress, v => v.CurrentAddressTextBox.Text));
            disposables(this.OneWayBind(this.ViewModel, vm => vm.AvailableAddress, v => v.AvailableAddressCombobox.ItemsSource));
            disposables(this.Bind(this.ViewModel, vm => vm.SelectedAddress, v => v.AvailableAddressCombobox.SelectedItem));

            disposables(this.BindCommand(this.ViewModel, vm => vm.Readdress, v => v.ReaddressButton));

            disposables(this.OneWayBind(this.ViewModel, vm => vm.IsMatchDevicePossible, v => v.MatchSelectionCheckbox.Visibility, booleanToVisibility));
            // IsChecked is a nullable bool, so this two-way binding also carries the checkbox
            // state back into MatchDevice when the user toggles it.
            disposables(this.Bind(this.ViewModel, vm => vm.MatchDevice, v => v.MatchSelectionCheckbox.IsChecked));

            disposables(this.WhenAnyValue(x => x.ViewModel.DialogResult).WhereNotNull().Subscribe(result => this.DialogResult = result));

            // This is read once per activation and not bound, so a later change to IsNetworkDevice
            // leaves the text unchanged until the window activates again; it also needs ViewModel
            // set by then.
            if (this.ViewModel.IsNetworkDevice)
            {
                this.MatchSelectionCheckbox.Content = CBus.Language.Networks.ReaddressMatchingDeviceProject;
                this.Title = CBus.Language.Networks.ReaddressNetworkDevice;
            }
            else
            {
                this.MatchSelectionCheckbox.Content = CBus.Language.Networks.ReaddressMatchingDeviceNetwork;
                this.Title = CBus.Language.Projects.ReaddressProjectDevice;
            }

            Log.Trace("Exited ViewActivated");
        }
    }
}
