/*
 * Sets up the Create a Network Application dialog each time it is activated. It binds the address,
 * name and description fields both ways to the view model, and fills the address list. Each
 * field's error marker is shown only while that field is invalid, with the error text as its
 * tooltip. The Create command is bound to its button, and a non-null view-model result becomes the
 * window's DialogResult, closing the dialog. The name box gets focus, and the address box accepts
 * only typed digits.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for the Create a Network Application window.
    /// </summary>
    public partial class NewApplicationWindow
    {

        public NewApplicationWindow()
        {
            InitializeComponent();

            this.WhenActivated(disposables => this.ViewActivated(disposables));
        }

        /// <summary>
        ///  Binds the view to the view model when the window is activated.
        /// </summary>
        /// <param name="d">Disposable</param>
        public void ViewActivated(Action<IDisposable> d)
        {
            // The mapping is inverted, so that IsValid true gives Hidden and false gives Visible.
            // Hidden keeps the marker's layout space, so fields do not shift when it appears.
            Func<bool, Visibility> convertBoolToVisibility = v => v ? Visibility.Hidden : Visibility.Visible;

            // Map view properties to view model properties

            d(this.Bind(ViewModel, vm => vm.ApplicationAddress, v => v.ApplicationAddressComboBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.AvailableApplicationAddresses, v => v.ApplicationAddressComboBox.ItemsSource));
            d(this.OneWayBind(ViewModel, vm => vm.ApplicationAddressValidation.ErrorString, v => v.ApplicationAddressErrorTextBlock.ToolTip));
            d(this.OneWayBind(ViewModel, vm => vm.ApplicationAddressValidation.IsValid, v => v.ApplicationAddressErrorTextBlock.Visibility, convertBoolToVisibility));

            d(this.Bind(ViewModel, vm => vm.ApplicationName, v => v.ApplicationNameTextBox.Text));
            // One view-model flag enables or disables both the name and description boxes
            // together.
            d(this.OneWayBind(ViewModel, vm => vm.ApplicationNameIsEnabled, v => v.ApplicationNameTextBox.IsEnabled));
            d(this.OneWayBind(ViewModel, vm => vm.ApplicationNameIsEnabled, v => v.ApplicationDescriptionTextBox.IsEnabled));
            d(this.OneWayBind(ViewModel, vm => vm.ApplicationNameValidation.ErrorString, v => v.ApplicationNameErrorTextBlock.ToolTip));
            d(this.OneWayBind(ViewModel, vm => vm.ApplicationNameValidation.IsValid, v => v.ApplicationNameErrorTextBlock.Visibility, convertBoolToVisibility));

            d(this.Bind(ViewModel, vm => vm.ApplicationDescription, v => v.ApplicationDescriptionTextBox.Text));
            d(this.OneWayBind(ViewModel, vm => vm.ApplicationDescriptionValidation.ErrorString, v => v.ApplicationDescriptionErrorTextBlock.ToolTip));
            d(this.OneWayBind(ViewModel, vm => vm.ApplicationDescriptionValidation.IsValid, v => v.ApplicationDescriptionErrorTextBlock.Visibility, convertBoolToVisibility));

            d(this.BindCommand(ViewModel, vm => vm.Create, v => v.CreateButton));
            // Null is filtered out, so DialogResult is set only once the view model produces a
            // result, such as after Create.
            d(
                this.WhenAnyValue(v => v.ViewModel!.DialogResult)
                    .WhereNotNull()
                    .Subscribe(result => DialogResult = result)
            );

            ApplicationNameTextBox.Focus();
            // This puts the caret after any existing text with nothing selected. For example, with
            // the text "Lighting" the caret goes to index 8 and the selection length is 0.
            ApplicationNameTextBox.Select(ApplicationNameTextBox.Text.Length, 0);
        }

        /// <summary>
        /// The pattern matches any run of non-digits, and setting Handled cancels that input. So
        /// typing "5" is accepted, while "a" or "-" is rejected.
        /// </summary>
        private void ApplicationAddressComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
