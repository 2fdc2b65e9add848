/*
 * Code-behind for a property view that lists lamp profiles in a combo box and lets the user edit a
 * non-inbuilt profile, together with a dimming curve, in a modal window. On activation it binds
 * the profile list, ties the edit button to the selected profile, and copies the selected
 * profile's Index into ProfileSelection. The edit click looks up the custom details for
 * ProfileSelection and builds the edit view model through the helper. It then shows the dialog
 * and, if the user accepts, writes the profile and curve back into the view model. For data read
 * from a file, it first asks which custom curve slot to overwrite.
 */
using System;
using System.Reactive.Disposables;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.PropertyEditor.Model;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ReactiveMarbles.ObservableEvents;
using static IxneNor.CBus.Language.PropertyEditor;

namespace IxneNor.CBus.Commission.Views
{
    public partial class LampProfilePropertyEditorCustomControl :
        BaseReactiveCompositePropertyView<BaseLampProvieAndDimmingCurveVM, ValidatableDevice>
    {
        /// <summary>
        /// Builds the edit window's view models from stored details and turns the edited view
        /// models back into detail objects; it is created once per control and reused for every
        /// edit.
        /// </summary>
        private LampProfileAndDimCurveEditViewModelHelper editWindowViewModelHelper;
        /// <summary>
        /// Sentinel that GetCustomSelectionToOverWrite returns when the user cancels the slot
        /// picker, which makes OpenEditWindow skip the whole save.
        /// </summary>
        private const int DoNotOverwrite = -1;

        public LampProfilePropertyEditorCustomControl() : base()
        {
            this.InitializeComponent();
            editWindowViewModelHelper = new LampProfileAndDimCurveEditViewModelHelper();

            // The bindings are made on activation so that those added to the disposable are
            // released when the view deactivates.
            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        /// <summary>
        /// Hides the base method with new; the constructor's lambda calls this version, which calls
        /// the base first so its bindings are also made.
        /// </summary>
        protected new void ViewActivated(CompositeDisposable d)
        {
            base.ViewActivated(d);
            this.OneWayBind(ViewModel, vm => vm.LampProfileViewModel.LampProfilesList, v => v.ComboBoxItem.ItemsSource).DisposeWith(d);
            // Inbuilt profiles cannot be edited, so the button's IsEnabled is the inverse of
            // IsInbuilt.
            this.OneWayBind(ViewModel, vm => vm.LampProfileViewModel.SelectedLampProfile.IsInbuilt, v => v.EditButton.IsEnabled, x=>!x);
            
            // A null selection is ignored, so clearing the combo box leaves ProfileSelection at
            // its last value.
            ComboBoxItem.Events().SelectionChanged.Subscribe(e =>
            {
                var selectedLampProfile = ViewModel.LampProfileViewModel.SelectedLampProfile;
                if (selectedLampProfile != null)
                {
                    ViewModel.LampProfileViewModel.ProfileSelection = selectedLampProfile.Index;
                }
            }).DisposeWith(d);

            this.Bind(ViewModel, x => x.LampProfileViewModel.SelectedLampProfile, v => v.ComboBoxItem.SelectedItem).DisposeWith(d);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            int selectedIndex = ViewModel.LampProfileViewModel.ProfileSelection;
            // First throws InvalidOperationException when no entry in CustomProfileDetails has a
            // LoadProfileIndex equal to ProfileSelection.
            OpenEditWindow(ViewModel.LampProfileViewModel.CustomProfileDetails.First(x => x.LoadProfileIndex.Equals(selectedIndex)));
        }

        private void OpenEditWindow(CustomLoadProfileDetails customLampProfileDetails)
        {
            var editWindowViewModel = GetEditWindowViewModel(customLampProfileDetails, ViewModel.ChannelDimmingMode);            
            var editWindow = new CustomLampProfileAndDimmingCurveWindow() { ViewModel = editWindowViewModel, Owner = Window.GetWindow(this) };
            // Copies the view model's DialogResult to the window once it is non-null; in WPF,
            // setting DialogResult on a window opened with ShowDialog closes it.
            editWindow.WhenAnyValue(x => x.ViewModel.DialogResult).WhereNotNull().Subscribe(result => editWindow.DialogResult = result);
            if (editWindow.ShowDialog() == true)
            {
                string dimmingMode = editWindow.ViewModel.LoadProfileViewModel.SelectedDimmingMode;
                var customLampProfileDetail = editWindowViewModelHelper.GetCustomLampProfileDetails(editWindow.ViewModel.LoadProfileViewModel);
                var customDimmingCurveDetails = editWindowViewModelHelper.GetCustomDimmingCurveDetails(editWindow.ViewModel.DimmingCurveViewModel);
               
                // With file data and a nonzero curve index, the user picks the custom curve slot
                // to overwrite; cancelling returns before either the profile or the curve is
                // saved.
                if (editWindow.ViewModel.IsDataReadFromFile)
                {
                    if (customDimmingCurveDetails.CurveIndex != 0)
                    {
                        int result = GetCustomSelectionToOverWrite();
                        if (result == DoNotOverwrite) return;
                        customDimmingCurveDetails.CurveIndex = result;
                    }
                }
                // Stores the edited profile under the currently selected profile's Index, then
                // selects it by the index the edited details carry.
                ViewModel.LampProfileViewModel.UpdateDataSource(ViewModel.LampProfileViewModel.SelectedLampProfile.Index,customLampProfileDetail);
                ViewModel.LampProfileViewModel.ProfileSelection = customLampProfileDetail.LoadProfileIndex;

                // A curve index of 0 is not written to the curve data source and only sets
                // CurveSelection to 0.
                if(customDimmingCurveDetails.CurveIndex != 0)
                {
                   
                    ViewModel.DimmingCurveViewModel.UpdateDataSource(
                    customDimmingCurveDetails.CurveIndex,
                    customDimmingCurveDetails);
                   
                }  
                ViewModel.DimmingCurveViewModel.CurveSelection = customDimmingCurveDetails.CurveIndex;

                // From profile selection 4 upward with a non-empty mode, "Trailing Edge (TE)" maps
                // to 0 and any other string maps to 1.
                if (ViewModel.LampProfileViewModel.ProfileSelection >= 4 && !string.IsNullOrEmpty(dimmingMode))
                {
                    ViewModel.ChannelDimmingMode = dimmingMode.Equals("Trailing Edge (TE)") ? 0 : 1;
                }
            }
        }

        /// <summary>
        /// Finds the curve details matching CurveSelection, which is null when none match, and
        /// builds the profile view model from the details, dimming mode, profile selection and
        /// network flag. It then builds the curve view model linked to that profile view model and
        /// combines both.
        /// </summary>
        private CustomLoadProfileAndDimmingCurveViewModel GetEditWindowViewModel(
            CustomLoadProfileDetails customLampProfileDetails,int channelDimmingMode)
        {
           
            var selectedDimmingIndex = ViewModel.DimmingCurveViewModel.CurveSelection;
            var customDimmingCurveDetail = ViewModel.DimmingCurveViewModel.CustomCurveDetails.FirstOrDefault(details => details.CurveIndex.Equals(selectedDimmingIndex));
            var customLampProfileViewModel = editWindowViewModelHelper.GetCustomLampProfileViewModel(customLampProfileDetails,channelDimmingMode,ViewModel.LampProfileViewModel.ProfileSelection, ViewModel.IsNetworkDevice);
            var customDimmingCurveViewModel = editWindowViewModelHelper.GetCustomDimmingCurveViewModel(customDimmingCurveDetail, customLampProfileViewModel, ViewModel.DimmingCurveViewModel.CurveSelection);
            return new CustomLoadProfileAndDimmingCurveViewModel(ViewModel.IsNetworkDevice, LoadProfile)
            {
                LoadProfileViewModel = customLampProfileViewModel,
                DimmingCurveViewModel = customDimmingCurveViewModel
            };
        }

        /// <summary>
        /// Shows the slot picker modally and returns the selected item's Key when DialogOutput is
        /// true, otherwise DoNotOverwrite (-1).
        /// </summary>
        private int GetCustomSelectionToOverWrite()
        {
            var customLampProfileSelectionWindow = new CustomLampProfileSelectionPopUpWindow() { ViewModel = new CustomLoadProfileAndDimmingCurvePopUpViewModel(LoadProfile), Owner = Window.GetWindow(this) };
            customLampProfileSelectionWindow.ShowDialog();
            return customLampProfileSelectionWindow.DialogOutput ? customLampProfileSelectionWindow.ViewModel.SelectedItem.Key : DoNotOverwrite;
        }
    }
}
