/*
 * Lets the user replace a DALI network device with one of the available devices. On activation,
 * the current device's display text and the list of candidate devices are shown one way. The combo
 * box's selected value is tied both ways to the view model's selected address. The Replace and
 * Identify buttons run their view-model commands, and the dialog closes when the view model sets a
 * non-null result.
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
    /// Interaction logic for the ReplaceDaliNetworkDeviceWindow.
    /// </summary>
    public partial class ReplaceDaliNetworkDeviceWindow : BaseReactiveWindow<ReplaceDaliNetworkDeviceViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceDaliNetworkDeviceWindow"/> class.
        /// </summary>
        public ReplaceDaliNetworkDeviceWindow()
        {
            InitializeComponent();

            this.WhenActivated(this.ViewActivated);
        }

        private void ViewActivated(Action<IDisposable> disposables)
        {
            Log.Trace("Entered ViewActivated");

            disposables(this.OneWayBind(this.ViewModel, vm => vm.CurrentDeviceDisplay, v => v.CurrentDeviceTextBox.Text));
            disposables(this.OneWayBind(this.ViewModel, vm => vm.AvailableDevices, v => v.AvailableDevicesCombobox.ItemsSource));
            // This binds SelectedValue rather than SelectedItem, so SelectedAddress gets the value
            // the combo box takes from the chosen item through its SelectedValuePath, not the
            // device item itself.
            disposables(this.Bind(this.ViewModel, vm => vm.SelectedAddress, v => v.AvailableDevicesCombobox.SelectedValue));

            disposables(this.BindCommand(this.ViewModel, vm => vm.Replace, v => v.ReplaceButton));
            disposables(this.BindCommand(this.ViewModel, vm => vm.Identify, v => v.IdentifyButton));

            // Null results are filtered out, so the dialog stays open until the view model sets
            // true or false.
            disposables(this.WhenAnyValue(x => x.ViewModel.DialogResult).WhereNotNull().Subscribe(result => this.DialogResult = result));

            this.Title = CBus.Language.Networks.DaliDeviceWorkspace_TitleReplaceDaliNetworkDevice;

            Log.Trace("Exited ViewActivated");
        }
    }
}
