/*
 * Dialog for editing an EEL device's CDG address and name, line address and name, object id and
 * EEL name. On activation it binds each control to the view model, shows an error marker beside
 * any name that fails validation, and wires the accept command to the edit button. The window
 * closes once the view model sets a non-null DialogResult.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;

using ReactiveUI;

using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views {
    public partial class EditEELDeviceWindow : BaseReactiveWindow<EditEELDeviceViewModel> {
        public EditEELDeviceWindow() {
            InitializeComponent();

            // Each binding is passed to d, so it is disposed when the window deactivates.
            this.WhenActivated(d => ViewActivated(d));
        }

        public void ViewActivated(Action<IDisposable> d) {
            // Maps IsValid inversely: true hides the error marker and false shows it; Hidden keeps
            // the marker's layout space.
            Func<bool, Visibility> visConverter = v => v ? Visibility.Hidden : Visibility.Visible;

            d(this.Bind(ViewModel, vm => vm.CDGAddress, v => v.CDGAddressComboBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.AvailableCDGAddresses, v => v.CDGAddressComboBox.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.CDGName, v => v.CDGNameTextBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.CDGNameValidation.ErrorString, v => v.CDGNameErrorTextBlock.ToolTip));
            d(this.OneWayBind(ViewModel, vm => vm.CDGNameValidation.IsValid, v => v.CDGNameErrorTextBlock.Visibility, visConverter));
            d(this.Bind(ViewModel, vm => vm.LineAddress, v => v.LineAddressComboBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.AvailableLineAddresses, v => v.LineAddressComboBox.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.LineName, v => v.LineNameTextBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.LineNameValidation.ErrorString, v => v.LineNameErrorTextBlock.ToolTip));
            d(this.OneWayBind(ViewModel, vm => vm.LineNameValidation.IsValid, v => v.LineNameErrorTextBlock.Visibility, visConverter));
            d(this.Bind(ViewModel, vm => vm.ObjectId, v => v.ObjectIdComboBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.AvailableObjectIds, v => v.ObjectIdComboBox.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.EELName, v => v.EELNameTextBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.EELNameValidation.ErrorString, v => v.EELNameErrorTextBlock.ToolTip));
            d(this.OneWayBind(ViewModel, vm => vm.EELNameValidation.IsValid, v => v.EELNameErrorTextBlock.Visibility, visConverter));
            d(this.BindCommand(ViewModel, vm => vm.Accept, v => v.EditButton));
            // Uses the opposite mapping to the validation markers, so true shows the failure text.
            d(this.OneWayBind(ViewModel, vm => vm.EditFailed, v => v.FailedEditTextTextBlock.Visibility,
                v => v ? Visibility.Visible : Visibility.Hidden));
            // WhereNotNull skips the unset null value, so the window only closes once the view
            // model assigns true or false.
            d(this.WhenAnyValue(v => v.ViewModel.DialogResult)
                                .WhereNotNull()
                                .Subscribe(result => this.DialogResult = result));

            // Runs after the ItemsSource bindings, so each combo box starts on the first entry of
            // its bound list.
            CDGAddressComboBox.SelectedIndex = 0;
            LineAddressComboBox.SelectedIndex = 0;
            ObjectIdComboBox.SelectedIndex = 0;
            CDGNameTextBox.Focus();
            // Puts the caret after the existing text with nothing selected.
            CDGNameTextBox.Select(CDGNameTextBox.Text.Length, 0);
        }
    }
}
