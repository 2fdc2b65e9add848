/*
 * Window for adding a new group or editing an existing one, wired to an AddEditGroupViewModel in
 * ViewActivated whenever the view activates. Each binding goes to the disposal callback, so it
 * ends on deactivation. When adding, the user picks an address from the available list. When
 * editing, the address is locked and the view model is filled from the given group.
 */
using System;
using System.Windows;
using ReactiveUI;
using System.Windows.Controls;
using System.Reactive.Linq;
using IxneNor.CBus.Models;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for AddEditGroupWindow.xaml
    /// </summary>
    public partial class AddEditGroupWindow : BaseReactiveWindow<AddEditGroupViewModel>
    {
        /// <summary>
        /// Set by the two-argument constructor and read only in ViewActivated, which runs on
        /// activation after construction.
        /// </summary>
        Group selectedGroup;
        bool isEdit = false;
        public AddEditGroupWindow()
        {
            InitializeComponent();
            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        /// <summary>
        /// Chaining to the parameterless constructor registers the activation handler first, and
        /// these fields are set before it runs.
        /// </summary>
        public AddEditGroupWindow(bool iseidt, Group group) :this()
        {
            isEdit = iseidt; 
            selectedGroup = group;
        }
        public void ViewActivated(Action<IDisposable> d)
        {
            // A valid result gives Hidden, so the error marker disappears but keeps its layout
            // space; an invalid one shows it.
            Func<bool, Visibility> visibility = (v) => v ? Visibility.Hidden : Visibility.Visible;
            Title = isEdit ? ViewModel.LocalizationTexts.editgroup : ViewModel.LocalizationTexts.addgroup;
            GoupAddHeaderTextblock.Text = Networks.Group_AddGroupHeader + ViewModel.GetApplicationName();
            d(this.Bind(ViewModel,
            vm => vm.LocalizationTexts.groupaddresslabeltext,
                v => v.GroupAddressTextBlock.Text));
            d(this.Bind(ViewModel,
           vm => vm.LocalizationTexts.groupnamelabeltext,
               v => v.GroupNameTextBlock.Text));

            // Address bindings are made only when adding, because in edit mode the address comes
            // from selectedGroup below.
            if (!isEdit)
            {
                d(this.Bind(ViewModel,
                vm => vm.Address,
                    v => v.GroupAddressComboBox.SelectedItem));
                d(this.OneWayBind(ViewModel,
                    vm => vm.AvailableGroupAddresses,
                    v => v.GroupAddressComboBox.ItemsSource));

                d(this.OneWayBind(ViewModel,
                    vm => vm.GroupAddressValidation.ErrorString,
                    v => v.GroupAddressErrorTextBlock.ToolTip));

                d(this.OneWayBind(ViewModel,
                    vm => vm.GroupAddressValidation.IsValid,
                    v => v.GroupAddressErrorTextBlock.Visibility,
                    visibility));
            }

            d(this.Bind(ViewModel,
               vm => vm.Name,
                   v => v.GroupNameTextBox.Text));

            d(this.OneWayBind(ViewModel,
                vm => vm.GroupNameValidation.ErrorString,
                v => v.GroupNameErrorTextBlock.ToolTip));

            d(this.OneWayBind(ViewModel,
                vm => vm.GroupNameValidation.IsValid,
                v => v.GroupNameErrorTextBlock.Visibility,
                visibility));

            // The edit flag is passed to Accept as its command parameter.
            d(this.BindCommand(ViewModel,
                vm => vm.Accept,
                v => v.CreateButton,
                Observable.Return(isEdit)));

            // WhereNotNull skips the unset state, so the window result is set only once the view
            // model decides.
            d(this.WhenAnyValue(v => v.ViewModel.DialogResult)
                   .WhereNotNull()
                   .Subscribe((result) => this.DialogResult = result));
            ViewModel.IsEditMode = isEdit;
            GroupAddressComboBox.IsEnabled = !isEdit;
            // Address validation is forced valid because the disabled combo box never supplies an
            // address.
            if(isEdit && selectedGroup != null)
            {
                ViewModel.CurrentGroupAddress = selectedGroup.Address;
                ViewModel.Name = selectedGroup?.Name;
                ViewModel.GroupAddressValidation.IsValid = true;
                GroupAddressComboBox.Text = selectedGroup.Address.ToString();
                GroupAddressErrorTextBlock.Visibility = Visibility.Hidden;
                GoupAddHeaderTextblock.Visibility=Visibility.Collapsed;
            }
            // Puts the caret after any prefilled name.
            GroupNameTextBox.Focus();
            GroupNameTextBox.Select(GroupNameTextBox.Text.Length, 0);
        }
    }
}
