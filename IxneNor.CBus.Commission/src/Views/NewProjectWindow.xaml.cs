/*
 * Code-behind for a WPF dialog that collects a new project's name, description, customer contact,
 * country, state, address, city and post code. On construction it sets the data context and
 * watches the view model's DialogResult, copying any non-null value onto the window. When the view
 * activates, it binds each input two-way to the view model, shows each field's error text as a
 * tooltip on a marker that appears only while that field is invalid, and binds the Create and
 * Cancel buttons to commands. Every binding is handed to the activation disposables, so ReactiveUI
 * removes them when the view deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using IxneNor.CBus.Commission.ViewModels;
using NLog;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views
{
    public partial class NewProjectWindow : BaseReactiveWindow<NewProjectViewModel>
    {
        public NewProjectWindow()
        {
            Log.Trace("Entered constructor");
            InitializeComponent();
            // The data context is assigned before activation so any XAML bindings can resolve;
            // ViewActivated assigns it again.
            DataContext = ViewModel;
            this.WhenActivated(ViewActivated);

            // WhereNotNull skips the unset state, so the window's DialogResult is set only once
            // the view model reports an outcome; in WPF, setting it on a window shown with
            // ShowDialog closes that window.
            this.WhenAnyValue(x => x.ViewModel!.DialogResult).WhereNotNull().Subscribe(result => DialogResult = result);

            Log.Trace("Exited constructor");
        }

        private void ViewActivated(Action<IDisposable> disposables)
        {
            Log.Trace("Entered ViewActivated()");
            disposables(this.Bind(ViewModel, vm => vm.Name, v => v.ProjectNameTextBox.Text));
            disposables(this.OneWayBind(ViewModel, vm => vm.NameErrors, v => v.NameErrorTextBlock.ToolTip));
            // The converter inverts validity: true hides the marker and false shows it. Hidden
            // rather than Collapsed keeps the marker's space, so the layout does not shift. The
            // same pattern repeats for each field below.
            disposables(this.OneWayBind(ViewModel, vm => vm.IsNameValid, v => v.NameErrorTextBlock.Visibility, value => value ? Visibility.Hidden : Visibility.Visible));

            disposables(this.Bind(ViewModel, vm => vm.Description, v => v.ProjectDescriptionTextBox.Text));
            disposables(this.OneWayBind(ViewModel, vm => vm.DescriptionErrors, v => v.ProjectDescriptionErrorTextBlock.ToolTip));
            disposables(this.OneWayBind(ViewModel, vm => vm.IsDescriptionValid, v => v.ProjectDescriptionErrorTextBlock.Visibility, value => value ? Visibility.Hidden : Visibility.Visible));

            disposables(this.Bind(ViewModel, vm => vm.CustomerContact, v => v.ProjectCustomerContactTextBox.Text));
            disposables(this.OneWayBind(ViewModel, vm => vm.CustomerContactErrors, v => v.ProjectCustomerContactErrorTextBlock.ToolTip));
            disposables(this.OneWayBind(ViewModel, vm => vm.IsCustomerContactValid, v => v.ProjectCustomerContactErrorTextBlock.Visibility, value => value ? Visibility.Hidden : Visibility.Visible));

            // The combo box items come from CountryList, while the chosen value travels through
            // Text, so the view model receives a string.
            disposables(this.OneWayBind(ViewModel, vm => vm.CountryList, v => v.ProjectCountryComboBox.ItemsSource));
            disposables(this.Bind(ViewModel, vm => vm.Country, v => v.ProjectCountryComboBox.Text));
            disposables(this.OneWayBind(ViewModel, vm => vm.CountryErrors, v => v.CountryErrorTextBlock.ToolTip));
            disposables(this.OneWayBind(ViewModel, vm => vm.IsCountryValid, v => v.CountryErrorTextBlock.Visibility, value => value ? Visibility.Hidden : Visibility.Visible));

            disposables(this.Bind(ViewModel, vm => vm.State, v => v.ProjectStateComboBox.Text));
            disposables(this.OneWayBind(ViewModel, vm => vm.StateErrors, v => v.StateErrorTextBlock.ToolTip));
            disposables(this.OneWayBind(ViewModel, vm => vm.IsStateValid, v => v.StateErrorTextBlock.Visibility, value => value ? Visibility.Hidden : Visibility.Visible));

            disposables(this.Bind(ViewModel, vm => vm.Address, v => v.ProjectAddressTextBox.Text));
            disposables(this.OneWayBind(ViewModel, vm => vm.AddressErrors, v => v.ProjectAddressErrorTextBlock.ToolTip));
            disposables(this.OneWayBind(ViewModel, vm => vm.IsAddressValid, v => v.ProjectAddressErrorTextBlock.Visibility, value => value ? Visibility.Hidden : Visibility.Visible));

            disposables(this.Bind(ViewModel, vm => vm.City, v => v.ProjectCityTextBox.Text));
            disposables(this.OneWayBind(ViewModel, vm => vm.CityErrors, v => v.ProjectCityErrorTextBlock.ToolTip));
            disposables(this.OneWayBind(ViewModel, vm => vm.IsCityValid, v => v.ProjectCityErrorTextBlock.Visibility, value => value ? Visibility.Hidden : Visibility.Visible));

            disposables(this.Bind(ViewModel, vm => vm.PostCode, v => v.ProjectPostCodeTextBox.Text));
            disposables(this.OneWayBind(ViewModel, vm => vm.PostCodeErrors, v => v.ProjectPostCodeErrorTextBlock.ToolTip));
            disposables(this.OneWayBind(ViewModel, vm => vm.IsPostCodeValid, v => v.ProjectPostCodeErrorTextBlock.Visibility, value => value ? Visibility.Hidden : Visibility.Visible));

            // With BindCommand, each button's enabled state follows its command's CanExecute.
            disposables(this.BindCommand(ViewModel, vm => vm.Create, v => v.CreateButton));
            disposables(this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton));

            // Puts the cursor in the name box so typing can start as soon as the dialog opens.
            ProjectNameTextBox.Focus();
            DataContext = ViewModel;

            Log.Trace("Exited ViewActivated()");
        }
    }
}
