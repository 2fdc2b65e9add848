/*
 * Drives a WPF dialog for adding or editing a level by wiring an AddEditLevelViewModel to the
 * window's controls through ReactiveUI once the window is activated. The two-argument constructor
 * records the mode and the level to edit, and ViewActivated reads these to pick the title, decide
 * whether the address combo box gets bindings, and prefill the form. Every binding and
 * subscription is passed to the activation callback so it is disposed on deactivation. The window
 * closes when the view model publishes a non-null DialogResult, which is copied onto the window.
 */
namespace IxneNor.CBus.Commission.Views
{
    using ReactiveUI;
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ViewModels;
    using IxneNor.CBus.Models;
    /// <summary>
    /// Interaction logic for AddEditLevelWindow.xaml
    /// </summary>
    public partial class AddEditLevelWindow : BaseReactiveWindow<AddEditLevelViewModel>
    {
        /// <summary>
        /// Set only by the two-argument constructor, which runs after the chained this() call, so
        /// both fields hold their values before the activation callback reads them.
        /// </summary>
        private bool isEdit = false;
        private Models.Level selectedLevel;

        public AddEditLevelWindow()
        {
            this.InitializeComponent();
            this.WhenActivated(d => this.ViewActivated(d));
        }

        public AddEditLevelWindow(bool iseidt,Models.Level level) : this()
        {
            this.isEdit = iseidt;
            this.selectedLevel = level;
        }

        public void ViewActivated(Action<IDisposable> d)
        {
            // Needs ViewModel to be assigned before activation, since LocalizationTexts is read
            // without a null check.
            this.Title = isEdit ? this.ViewModel.LocalizationTexts.editlevel : this.ViewModel.LocalizationTexts.addlevel;
            this.GoupAddHeaderTextblock.Visibility = Visibility.Collapsed;

            d(
                //address
                this.Bind(this.ViewModel,
                    vm => vm.LocalizationTexts.leveladdresslabeltext,
                    v => v.GroupAddressTextBlock.Text));

            d(
              //name
              this.Bind(this.ViewModel,
                  vm => vm.LocalizationTexts.levelnamelabeltext,
                  v => v.GroupNameTextBlock.Text));
            // In edit mode the combo box gets no selection, items or validation bindings. The
            // address is instead written to its Text further down, and the box is disabled.
            if (!this.isEdit)
            {
                d(
                    //group address
                    this.Bind(this.ViewModel,
                        vm => vm.Address,
                        v => v.GroupAddressComboBox.SelectedItem));

                d(
                     //group address combo box items
                     this.OneWayBind(this.ViewModel,
                         vm => vm.AvailableLevelAddresses,
                         v => v.GroupAddressComboBox.ItemsSource));

                d(
                     //group address error text block
                     this.OneWayBind(this.ViewModel,
                         vm => vm.LevelAddressValidation.ErrorString,
                         v => v.GroupAddressErrorTextBlock.ToolTip));

                // A valid address maps to Hidden rather than Collapsed, so the error marker keeps
                // its layout space and the row does not shift when it appears.
                d(
                    //group address error visibility
                    this.OneWayBind(this.ViewModel,
                        vm => vm.LevelAddressValidation.IsValid,
                        v => v.GroupAddressErrorTextBlock.Visibility,
                        v => v ? Visibility.Hidden : Visibility.Visible));
            }

            d(
                //Group name text box
                this.Bind(this.ViewModel,
                vm => vm.Name,
                v => v.GroupNameTextBox.Text));

            d(
                //Group name error string
                this.OneWayBind(this.ViewModel,
                vm => vm.LevelNameValidation.ErrorString,
                v => v.GroupNameErrorTextBlock.ToolTip));

            d(
                //Group name error visibility
                this.OneWayBind(this.ViewModel,
                vm => vm.LevelNameValidation.IsValid,
                v => v.GroupNameErrorTextBlock.Visibility,
                v => v ? Visibility.Hidden : Visibility.Visible));

            // Observable.Return(isEdit) emits one constant value, so Accept always receives the
            // mode flag as its parameter when CreateButton is clicked.
            d(
                //command handling
                this.BindCommand(
                    this.ViewModel,
                    vm => vm.Accept,
                    v => v.CreateButton,
                    Observable.Return(isEdit)
                )
            );

            // WhereNotNull ignores the initial null, so the window's DialogResult is set only once
            // the view model decides. Setting it on a window shown with ShowDialog closes that
            // window.
            d(
                //Result
                this.WhenAnyValue(v => v.ViewModel.DialogResult)
                .WhereNotNull()
                .Subscribe(result => this.DialogResult = result));

            this.ViewModel.IsEditMode = isEdit;
            this.GroupAddressComboBox.IsEnabled = !isEdit;

            // Prefills the form from the edited level. Address validation is forced to valid
            // because the address is fixed and never chosen through the unbound combo box.
            if (isEdit && selectedLevel != null)
            {
                ViewModel.CurrentLevelAddress = selectedLevel.Address;
                ViewModel.Name = selectedLevel?.Name;
                ViewModel.LevelAddressValidation.IsValid = true;
                this.GroupAddressComboBox.Text = selectedLevel.Address.ToString();
                this.GroupAddressErrorTextBlock.Visibility = Visibility.Hidden;
                this.GoupAddHeaderTextblock.Visibility = Visibility.Collapsed;
            }

            this.GroupNameTextBox.Focus();
            // Puts the caret after the last character with nothing selected. For a name of
            // "Kitchen" (length 7), the caret sits at index 7.
            this.GroupNameTextBox.Select(this.GroupNameTextBox.Text.Length, 0);
        }
    }
}
