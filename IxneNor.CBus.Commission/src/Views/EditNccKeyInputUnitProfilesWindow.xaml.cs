/*
 * Code-behind for a dialog that edits key input unit profiles. When the view activates, it passes
 * the view model's model provider to an embedded profile-enable control, then binds view-model
 * properties to the four profile name boxes, the enable check boxes, the power recovery combo box,
 * the error message and the OK button. Every subscription is added to the activation's disposable,
 * so it ends on deactivation and is rebuilt on the next activation.
 */
using IxneNor.CBus.Commission.ViewModels;
using DynamicData.Binding;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for  EditNCCKeyInputUnitProfilesWindow.xaml
    /// </summary>
    public partial class EditNccKeyInputUnitProfilesWindow :
        BaseReactiveWindow<EditNccKeyInputUnitProfilesViewModel>
    {
        public EditNccKeyInputUnitProfilesWindow()
        {
            InitializeComponent();

            // WhenActivated calls ViewModelActivated on each activation and disposes the supplied
            // CompositeDisposable on deactivation.
            this.WhenActivated(this.ViewModelActivated);
        }

        private void ViewModelActivated(CompositeDisposable d)
        {
            // The provider is assigned before the control's ViewActivated call, which gets the
            // same disposable so its subscriptions share this activation's lifetime.
            ProfileEnableGroupGroupPEControl.PropertyModelProvider = ViewModel.ModelProvider;
            ProfileEnableGroupGroupPEControl.ViewActivated(d);

            this.Bind(ViewModel, vm => vm.Profile1Name, v => v.ProfileName1TextBox.Text)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.Profile2Name, v => v.ProfileName2TextBox.Text)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.Profile3Name, v => v.ProfileName3TextBox.Text)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.Profile4Name, v => v.ProfileName4TextBox.Text)
                .DisposeWith(d);

            // Check boxes 2–4 and the disable-keys box share the one CanModifyProfiles flag;
            // profile 1 has no enable check box.
            this.Bind(ViewModel, vm => vm.CanModifyProfiles, v => v.ProfileName2CheckBox.IsEnabled)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.CanModifyProfiles, v => v.ProfileName3CheckBox.IsEnabled)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.CanModifyProfiles, v => v.ProfileName4CheckBox.IsEnabled)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.CanModifyProfiles, v => v.DisableKeysCheckBox.IsEnabled)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.IsProfile2Enabled, v => v.ProfileName2CheckBox.IsChecked)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.IsProfile3Enabled, v => v.ProfileName3CheckBox.IsChecked)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.IsProfile4Enabled, v => v.ProfileName4CheckBox.IsChecked)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.IsDisableKeysEnabled, v => v.DisableKeysCheckBox.IsChecked)
                .DisposeWith(d);

            // Text box 1 and the combo box follow CanModifyProfiles, while text boxes 2–4 follow
            // their own per-profile flags.
            this.OneWayBind(ViewModel, vm => vm.CanModifyProfiles, v => v.ProfileName1TextBox.IsEnabled)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CanModifyProfile2, v => v.ProfileName2TextBox.IsEnabled)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CanModifyProfile3, v => v.ProfileName3TextBox.IsEnabled)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CanModifyProfile4, v => v.ProfileName4TextBox.IsEnabled)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CanModifyProfiles, v => v.PowerRecoveryComboBox.IsEnabled)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.PowerRecoveryList, v => v.PowerRecoveryComboBox.ItemsSource)
                .DisposeWith(d);

            // Only selection changes that add an item are used as the view-to-model signal, so an
            // event that just clears the selection leaves PowerRecoveryValue unchanged.
            var selectionChanged = this.PowerRecoveryComboBox.Events().SelectionChanged
                .Where(x => x.AddedItems.Count > 0);

            this.Bind(
                    ViewModel,
                    vm => vm.PowerRecoveryValue,
                    v => v.PowerRecoveryComboBox.SelectedValue,
                    selectionChanged)
                .DisposeWith(d);

            // When the list's contents change, the selection may be lost, so the current
            // view-model value is reapplied on the view model's dispatcher scheduler.
            ViewModel.PowerRecoveryList.ObserveCollectionChanges()
                .ObserveOn(ViewModel.SchedulerDispatcher)
                .Subscribe(_ => PowerRecoveryComboBox.SelectedValue = ViewModel.PowerRecoveryValue)
                .DisposeWith(d);

            // A null message collapses the text block; any non-null message, even an empty one,
            // makes it visible.
            this.OneWayBind(ViewModel, vm => vm.ErrorMessage, v => v.ErrorMessageTextBlock.Visibility,
                    x => (x == null) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ErrorMessage, v => v.ErrorMessageRun.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.OkCommand, v => v.OkButton)
                .DisposeWith(d);

            // Because this binding is two-way, the view model can close the dialog by setting
            // DialogResult.
            this.Bind(ViewModel, x => x.DialogResult, x => x.DialogResult)
                .DisposeWith(d);
        }
    }
}
