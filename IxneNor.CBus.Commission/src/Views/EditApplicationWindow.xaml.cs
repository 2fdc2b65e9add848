/*
 * Dialog window for editing an application. It ties an address combo box, name and description
 * text boxes and an edit button to the view model. Validation results drive each field's error
 * marker and tooltip. When the view model's DialogResult becomes non-null, the window copies it
 * into its own DialogResult. All bindings are created on activation and handed to the disposal
 * callback.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for EditApplicationWindow.xaml
    /// </summary>
    public partial class EditApplicationWindow : BaseReactiveWindow<EditApplicationViewModel>
    {
        public EditApplicationWindow()
        {
            InitializeComponent();

            // ReactiveUI runs ViewActivated on each activation and disposes the registered
            // bindings on deactivation.
            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        public void ViewActivated(Action<IDisposable> d)
        {
            // Maps IsValid true to Hidden, so an error marker appears only for invalid input and
            // keeps its layout space when hidden.
            static Visibility Visibilify(bool v) => v ? Visibility.Hidden : Visibility.Visible;


            d(this.Bind(ViewModel,
                vm => vm.ApplicationAddress,
                v => v.ApplicationAddressComboBox.Text));

            d(this.OneWayBind(ViewModel,
                vm => vm.AvailableApplicationAddresses,
                v => v.ApplicationAddressComboBox.ItemsSource));

            d(this.Bind(ViewModel,
                vm => vm.ApplicationName,
                v => v.ApplicationNameTextBox.Text));

            d(this.OneWayBind(ViewModel,
                vm => vm.ApplicationNameValidation.ErrorString,
                v => v.ApplicationNameErrorTextBlock.ToolTip));

            d(this.OneWayBind(ViewModel,
                vm => vm.ApplicationNameValidation.IsValid,
                v => v.ApplicationNameErrorTextBlock.Visibility,
                Visibilify));

            d(this.Bind(ViewModel,
                vm => vm.ApplicationDescription,
                v => v.ApplicationDescriptionTextBox.Text));

            d(this.OneWayBind(ViewModel,
                vm => vm.ApplicationDescriptionValidation.ErrorString,
                v => v.ApplicationDescriptionErrorTextBlock.ToolTip));

            d(this.OneWayBind(ViewModel,
                vm => vm.ApplicationDescriptionValidation.IsValid,
                v => v.ApplicationDescriptionErrorTextBlock.Visibility,
                Visibilify));

            d(this.BindCommand(ViewModel,
                vm => vm.Edit,
                v => v.EditButton));

            // WhereNotNull skips the initial null result, so the window's DialogResult is set only
            // once the view model supplies a true or false value.
            d(this
                .WhenAnyValue(v => v.ViewModel.DialogResult)
                .WhereNotNull()
                .Subscribe(result => DialogResult = result));

            // Default value for combobox
            ApplicationAddressComboBox.SelectedIndex = 0;
            ApplicationNameTextBox.Focus();
            // Puts the caret after any existing name text without selecting it.
            ApplicationNameTextBox.Select(ApplicationNameTextBox.Text.Length, 0);
        }

        private void ApplicationAddressComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled discards typed text that the DataHelper pattern matches.
            e.Handled = DataHelper.HasNonNumericCharacters.IsMatch(e.Text);
        }
    }
}
