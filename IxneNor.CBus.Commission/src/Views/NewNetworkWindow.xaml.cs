/*
 * Connects a new-network dialog to its NewNetworkViewModel. Each time the window is activated, the
 * view model's fields are bound to the controls, and every binding is registered for disposal when
 * the window deactivates. The interface radio buttons decide which of the serial, Ethernet and
 * C-Bus field grids is shown. Each field's validation object supplies a tooltip and the visibility
 * of an error indicator. The view model ends the dialog by setting DialogResult, its Refresh
 * command runs whenever that property changes, and the Ethernet port box accepts only typed
 * digits.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for NewNetworkWindow.xaml
    /// </summary>
    public partial class NewNetworkWindow : BaseReactiveWindow<NewNetworkViewModel>
    {
        /// <summary>
        /// InitializeComponent creates the named controls from the XAML. ViewActivated refers to
        /// those controls, so activation is registered only after they exist.
        /// </summary>
        public NewNetworkWindow()
        {
            InitializeComponent();

            // ReactiveUI calls ViewActivated each time the window is activated and passes it a
            // callback that collects the subscriptions to dispose on deactivation.
            this.WhenActivated(ViewActivated);
        }

        /// <summary>
        /// Every binding and subscription created here is passed to disposables. Anything left out
        /// of that call would keep the window and view model linked after deactivation, and a
        /// second activation would add a duplicate.
        /// </summary>
        private void ViewActivated(Action<IDisposable> disposables)
        {
            // Log is not declared in this class, so it comes from BaseReactiveWindow or its
            // ancestors.
            Log.Trace("Entered ViewActivated()");

            // This converter is used for the interface field grids. False maps to Collapsed, so an
            // unselected grid takes no layout space.
            Func<bool, Visibility> trueIsVisible = v => v ? Visibility.Visible : Visibility.Collapsed;
            // This converter is used with validation IsValid flags, so its meaning is inverted.
            // For example, IsValid true gives Hidden, which hides the indicator but keeps its
            // space so the layout does not shift. IsValid false gives Visible.
            Func<bool, Visibility> trueIsHidden = v => v ? Visibility.Hidden : Visibility.Visible;
            // This converter turns a view-model flag meaning "disable" into a control's IsEnabled
            // value.
            Func<bool, bool> invertBool = v => !v;

            //
            // Network fields 
            //

            disposables(this.Bind(ViewModel,
                vm => vm.NetworkName,
                v => v.NetworkNameTextBox.Text));

            // The validation message becomes the error indicator's tooltip, so the user sees it by
            // hovering over the indicator.
            disposables(this.OneWayBind(ViewModel,
                vm => vm.NetworkNameValidation.ErrorString,
                v => v.NetworkNameErrorTextBlock.ToolTip));

            // The indicator shows only while the network name is invalid.
            disposables(this.OneWayBind(ViewModel,
                vm => vm.NetworkNameValidation.IsValid,
                v => v.NetworkNameErrorTextBlock.Visibility,
                trueIsHidden));

            //
            // Interface types
            //

            disposables(this.Bind(ViewModel,
                vm => vm.IsSerialChecked,
                v => v.InterfaceTypeSerialRadioButton.IsChecked));

            // These radio bindings are two-way, so a click writes the checked state back to the
            // view model. The view model can also change which option is checked.
            disposables(this.Bind(ViewModel,
                vm => vm.IsEthernetChecked,
                v => v.InterfaceTypeEthernetRadioButton.IsChecked));

            disposables(this.Bind(ViewModel,
                vm => vm.IsCbusChecked,
                v => v.InterfaceTypeCBusRadioButton.IsChecked));

            // The view model alone decides whether the C-Bus option can be chosen.
            disposables(this.Bind(ViewModel,
                vm => vm.IsCbusEnabled,
                v => v.InterfaceTypeCBusRadioButton.IsEnabled));

            // When CbusBridgeSelectedExclusively is true, invertBool yields false, which disables
            // the serial and Ethernet radio buttons.
            disposables(this.OneWayBind(ViewModel,
                vm => vm.CbusBridgeSelectedExclusively,
                v => v.InterfaceTypeSerialRadioButton.IsEnabled,
                invertBool));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CbusBridgeSelectedExclusively,
                v => v.InterfaceTypeEthernetRadioButton.IsEnabled,
                invertBool));

            // Each field grid is Visible exactly while its own Is...Checked flag is true and
            // Collapsed otherwise.
            disposables(this.OneWayBind(ViewModel,
                vm => vm.IsSerialChecked,
                v => v.SerialFieldsGrid.Visibility,
                trueIsVisible));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.IsEthernetChecked,
                v => v.EthernetFieldsGrid.Visibility,
                trueIsVisible));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.IsCbusChecked,
                v => v.CBusFieldsGrid.Visibility,
                trueIsVisible));

            //
            // Serial fields
            //

            disposables(this.OneWayBind(ViewModel,
                vm => vm.SerialDeviceTypeItems,
                v => v.SerialTypeComboBox.ItemsSource));

            // The selection is two-way, and the selected object is one of the items supplied by
            // SerialDeviceTypeItems.
            disposables(this.Bind(ViewModel,
                vm => vm.SerialDeviceType,
                v => v.SerialTypeComboBox.SelectedItem));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.SerialDeviceTypeValidation.ErrorString,
                v => v.SerialTypeErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.SerialDeviceTypeValidation.IsValid,
                v => v.SerialTypeErrorTextBlock.Visibility,
                trueIsHidden));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.SerialPortItems,
                v => v.SerialPortComboBox.ItemsSource));

            // The port is bound through the combo box's Text rather than SelectedItem, so the view
            // model receives the displayed string and not a list item.
            disposables(this.Bind(ViewModel,
                vm => vm.SerialPort,
                v => v.SerialPortComboBox.Text));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.SerialPortValidation.ErrorString,
                v => v.SerialPortErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.SerialPortValidation.IsValid,
                v => v.SerialPortErrorTextBlock.Visibility,
                trueIsHidden));

            //
            // Ethernet fields
            //

            disposables(this.OneWayBind(ViewModel,
                vm => vm.EthernetDeviceTypeItems,
                v => v.EthernetTypeComboBox.ItemsSource));

            disposables(this.Bind(ViewModel,
                vm => vm.EthernetDeviceType,
                v => v.EthernetTypeComboBox.SelectedItem));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.EthernetDeviceTypeValidation.ErrorString,
                v => v.EthernetTypeErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.EthernetDeviceTypeValidation.IsValid,
                v => v.EthernetTypeErrorTextBlock.Visibility,
                trueIsHidden));

            // The host text is passed as typed, and NetworkAddressValidation judges whether it is
            // acceptable.
            disposables(this.Bind(ViewModel,
                vm => vm.NetworkAddress,
                v => v.EthernetHostTextBox.Text));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.NetworkAddressValidation.ErrorString,
                v => v.EthernetHostErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.NetworkAddressValidation.IsValid,
                v => v.EthernetHostErrorTextBlock.Visibility,
                trueIsHidden));

            // The port travels as text. EthernetPortTextBox_PreviewTextInput keeps typed
            // non-digits out of this box.
            disposables(this.Bind(ViewModel,
                vm => vm.NetworkPort,
                v => v.EthernetPortTextBox.Text));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.NetworkPortValidation.ErrorString,
                v => v.EthernetPortErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.NetworkPortValidation.IsValid,
                v => v.EthernetPortErrorTextBlock.Visibility,
                trueIsHidden));

            //
            // C-Bus fields
            //

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusDeviceTypeItems,
                v => v.CBusTypeComboBox.ItemsSource));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusDeviceTypeValidation.ErrorString,
                v => v.CBusTypeErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusDeviceTypeValidation.IsValid,
                v => v.CBusTypeErrorTextBlock.Visibility,
                trueIsHidden));

            // The C-Bus device type selection is two-way and uses the items supplied by
            // CBusDeviceTypeItems.
            disposables(this.Bind(ViewModel,
                vm => vm.CbusDeviceType,
                v => v.CBusTypeComboBox.SelectedItem));

            // Serial numbers A and B are separate text fields, and each has its own validation and
            // error indicator.
            disposables(this.Bind(ViewModel,
                vm => vm.CbusSerialNumberA,
                v => v.CBusSerialNoA.Text));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusSerialNoAValidation.ErrorString,
                v => v.CBusSerislNoAErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusSerialNoAValidation.IsValid,
                v => v.CBusSerislNoAErrorTextBlock.Visibility,
                trueIsHidden));

            disposables(this.Bind(ViewModel,
                vm => vm.CbusSerialNumberB,
                v => v.CBusSerialNoB.Text));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusSerialNoBValidation.ErrorString,
                v => v.CBusSerislNoBErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusSerialNoBValidation.IsValid,
                v => v.CBusSerislNoBErrorTextBlock.Visibility,
                trueIsHidden));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.AvailableTransitNetworks,
                v => v.CBusTransistNetworkComboBox.ItemsSource));

            // The combo box allows a single selection, so the view model receives one item from
            // AvailableTransitNetworks.
            disposables(this.Bind(ViewModel,
                vm => vm.SelectedTransitNetworks,
                v => v.CBusTransistNetworkComboBox.SelectedItem));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusTransitNetworkValidation.ErrorString,
                v => v.CBusTransistNetworkErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusTransitNetworkValidation.IsValid,
                v => v.CBusTransistNetworkErrorTextBlock.Visibility,
                trueIsHidden));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.AvailableNetworkAddresses,
                v => v.CBusNetworkAddressComboBox.ItemsSource));

            // This combo box is bound by position, not by item, so the view model works with an
            // index into AvailableNetworkAddresses. In WPF, -1 means nothing is selected.
            disposables(this.Bind(ViewModel,
                vm => vm.SelectedNetworkAddressesIndex,
                v => v.CBusNetworkAddressComboBox.SelectedIndex));

            // The error for this address combo box comes from CBusNewBridgeNetworkAValidation.
            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusNewBridgeNetworkAValidation.ErrorString,
                v => v.CBusNetworkAddressErrorTextBlock.ToolTip));

            disposables(this.OneWayBind(ViewModel,
                vm => vm.CBusNewBridgeNetworkAValidation.IsValid,
                v => v.CBusNetworkAddressErrorTextBlock.Visibility,
                trueIsHidden));

            //
            // Buttons
            //

            disposables(this.BindCommand(ViewModel,
                vm => vm.Create,
                v => v.CreateButton));

            //
            // Misc.
            //

            // Set the window's DialogResult from the ViewModel

            disposables(this
                .WhenAnyValue(x => x.ViewModel.DialogResult)
                .WhereNotNull()
                .Subscribe(result => DialogResult = result));


            // WhenAnyValue emits the current Refresh command on activation and again whenever the
            // property changes. SelectMany executes each emitted command and waits for its result.
            // The empty Subscribe is what starts the chain.
            disposables(this
                .WhenAnyValue(x => x.ViewModel.Refresh)
                .SelectMany(async cmd => await cmd.Execute())
                .Subscribe());

            Log.Trace("Exited ViewActivated()");
        }

        /// <summary>
        /// The handler runs before typed text reaches the Ethernet port box. For example, "7"
        /// passes through, while "a" or "4x" contains a non-digit and is rejected as a whole.
        /// </summary>
        private void EthernetPortTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of one or more characters outside 0–9.
            Regex regex = new Regex("[^0-9]+");
            // Setting Handled to true stops WPF from inserting the text into the TextBox.
            e.Handled = regex.IsMatch((e.Text));
        }
    }
}
