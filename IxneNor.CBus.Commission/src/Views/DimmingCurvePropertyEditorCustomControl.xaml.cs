/*
 * Edits a channel's dimming curve: a combo box lists the curves, selecting one pushes its index
 * into CurveSelection, and the edit button opens a modal editor for the selected custom curve and
 * the current lamp profile. The button is enabled only for curves that are not inbuilt. When the
 * editor is accepted, the edited curve is written back and selected, and the lamp profile is
 * selected and, for custom slots, stored. A non-empty dimming mode sets ChannelDimmingMode. A
 * profile read from a file into a custom slot first needs the user to choose which slot to
 * overwrite, through CustomLampProfileSelectionPopUpWindow.
 */
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
	/// <summary>
	/// Interaction logic for DimmingCurvePropertyEditorCustomControl.xaml.
	/// </summary>
	public partial class DimmingCurvePropertyEditorCustomControl : BaseReactiveCompositePropertyView<BaseLampProvieAndDimmingCurveVM, ValidatableDevice>
	{
		private LampProfileAndDimCurveEditViewModelHelper editWindowViewModelHelper;

		/// <summary>
		/// Returned by GetCustomSelectionToOverWrite when the user does not confirm, telling
		/// callers to stop without writing anything.
		/// </summary>
		private const int DoNotOverwrite = -1;
		/// <summary>
		/// Profile indexes at or above this value are custom slots written to the lamp profile data
		/// source; lower indexes are only selected.
		/// </summary>
		private const int MaxProfilesAllowed = 4;
		public DimmingCurvePropertyEditorCustomControl()
		{
			InitializeComponent();
			editWindowViewModelHelper = new LampProfileAndDimCurveEditViewModelHelper();
			this.WhenActivated(disposables => ViewActivated(disposables));

		}
		protected void ViewActivated(CompositeDisposable d)
		{
			base.ViewActivated(d);
			this.OneWayBind(base.ViewModel, vm => vm.DimmingCurveViewModel.DimmingCurveList, v => v.ComboBoxItem.ItemsSource).DisposeWith(d);
			// The conversion inverts IsInbuilt, so inbuilt curves cannot be edited.
			this.OneWayBind(base.ViewModel, vm => vm.DimmingCurveViewModel.SelectedDimmingCurve.IsInbuilt, v => v.EditButton.IsEnabled, a => !a);
			ComboBoxItem.Events().SelectionChanged
				.Subscribe(e =>
				{
					// A null selection leaves CurveSelection unchanged.
					var selection = base.ViewModel.DimmingCurveViewModel.SelectedDimmingCurve;
					if (selection != null)
						base.ViewModel.DimmingCurveViewModel.CurveSelection = selection.Index;
				})
				.DisposeWith(d);
			this.Bind(ViewModel, vm => vm.DimmingCurveViewModel.SelectedDimmingCurve, v => v.ComboBoxItem.SelectedItem)
				.DisposeWith(d);
		}
		private void EditButton_Click(object sender, RoutedEventArgs e)
		{
			var selItem = ComboBoxItem.SelectedItem;
			var selectedDimmingCurve = (NameBasedDimmingCurve)selItem;
			// The selected curve must have a matching entry in CustomCurveDetails; First throws
			// InvalidOperationException when none has its index.
			OpenEditWindow(base.ViewModel.DimmingCurveViewModel.CustomCurveDetails.First(x => x.CurveIndex.Equals(selectedDimmingCurve.Index)));
		}
		private void OpenEditWindow(CustomDimmingCurveDetails customDimmingCurveDetails)
		{
			CustomLoadProfileAndDimmingCurveViewModel vm = GetEditWindowViewModel(customDimmingCurveDetails);
			// WhenAnyValue emits the current value at once and again whenever the curve's
			// LoadProfileViewModel is replaced. Each time, the curve-side profile values are
			// copied onto the editor's own LoadProfileViewModel.
			vm.DimmingCurveViewModel.WhenAnyValue(x => x.LoadProfileViewModel)
				.Subscribe(x =>
				{
					vm.LoadProfileViewModel.LoadBrand = x.LoadBrand;
					vm.LoadProfileViewModel.LoadModel = x.LoadModel;
					vm.LoadProfileViewModel.LoadQuantity = x.LoadQuantity;
					vm.LoadProfileViewModel.CustomNotes = x.CustomNotes;
					vm.LoadProfileViewModel.MinBrightness = x.MinBrightness;
					vm.LoadProfileViewModel.MaxBrightness = x.MaxBrightness;
					vm.LoadProfileViewModel.SoftTurnOn = x.SoftTurnOn;
					vm.LoadProfileViewModel.SoftTurnOff = x.SoftTurnOff;
					vm.LoadProfileViewModel.KickstartDuration = x.KickstartDuration;
					// A zero kickstart duration disables the kickstart duration field; e.g. 0
					// gives false and 5 gives true.
					vm.LoadProfileViewModel.KickStartDurationEnabled = x.KickstartDuration != 0;
					vm.LoadProfileViewModel.KickstartBrightness = x.KickstartBrightness;
					vm.LoadProfileViewModel.KickstartTurnOn = x.KickstartTurnOn;
					vm.LoadProfileViewModel.KickstartRecovery = x.KickstartRecovery;
				});
			var window = new CustomLampProfileAndDimmingCurveWindow
			{
				ViewModel = vm,
				Owner = Window.GetWindow(this)
			};
			// Setting DialogResult on a window opened with ShowDialog closes it, so the view model
			// closes the editor by setting a non-null result.
			window.WhenAnyValue(x => x.ViewModel.DialogResult).WhereNotNull().Subscribe(result => window.DialogResult = result);
			if (window.ShowDialog() == true)
			{
				var updatedCustomLampProfileDimmingMode = window.ViewModel.LoadProfileViewModel.SelectedDimmingMode;
				var updatedCustomLampProfileDetails = editWindowViewModelHelper.GetCustomLampProfileDetails(window.ViewModel.LoadProfileViewModel);
				var updatedCustomDimmingCurveDetails = editWindowViewModelHelper.GetCustomDimmingCurveDetails(window.ViewModel.DimmingCurveViewModel);
				// Data read from a file with a custom profile index needs a slot chosen by the
				// user; cancelling that choice returns before anything is written.
				if (window.ViewModel.IsDataReadFromFile == true)
				{
					if (updatedCustomLampProfileDetails.LoadProfileIndex >= MaxProfilesAllowed)
					{
						var customSelectionToOverWrite = GetCustomSelectionToOverWrite();
						if (customSelectionToOverWrite == DoNotOverwrite)
							return;
						updatedCustomLampProfileDetails.LoadProfileIndex = customSelectionToOverWrite;
					}
				}

				// The edited curve replaces the entry at the currently selected curve's index,
				// then CurveSelection follows the edited details' CurveIndex.
				base.ViewModel.DimmingCurveViewModel.UpdateDataSource(base.ViewModel.DimmingCurveViewModel.SelectedDimmingCurve.Index, updatedCustomDimmingCurveDetails);
				base.ViewModel.DimmingCurveViewModel.CurveSelection = updatedCustomDimmingCurveDetails.CurveIndex;
				if (updatedCustomLampProfileDetails.LoadProfileIndex >= MaxProfilesAllowed)
				{
					base.ViewModel.LampProfileViewModel.UpdateDataSource(updatedCustomLampProfileDetails.LoadProfileIndex, updatedCustomLampProfileDetails);
				}

				// The profile index is selected even when below MaxProfilesAllowed, where no data
				// source update took place.
				base.ViewModel.LampProfileViewModel.ProfileSelection = updatedCustomLampProfileDetails.LoadProfileIndex;

				if (base.ViewModel.LampProfileViewModel.ProfileSelection >= MaxProfilesAllowed && !string.IsNullOrEmpty(updatedCustomLampProfileDimmingMode))
				{
					// Only the exact string "Trailing Edge (TE)" gives mode 0; any other non-empty
					// mode gives 1, and an empty one leaves the mode as it was.
					base.ViewModel.ChannelDimmingMode = updatedCustomLampProfileDimmingMode.Equals("Trailing Edge (TE)")
						? 0
						: 1;
				}
			}
		}
		

		private CustomLoadProfileAndDimmingCurveViewModel GetEditWindowViewModel(CustomDimmingCurveDetails customDimmingCurveDetails)
		{
			var lampProfileIndexToEdit = base.ViewModel.LampProfileViewModel.ProfileSelection;
			// Null is passed on when no custom profile has the selected index.
			var customLampProfileDetailsToEdit = base.ViewModel.LampProfileViewModel.CustomProfileDetails.FirstOrDefault(x => x.LoadProfileIndex.Equals(lampProfileIndexToEdit));
			var loadProfileViewModel = editWindowViewModelHelper.GetCustomLampProfileViewModel(customLampProfileDetailsToEdit, base.ViewModel.ChannelDimmingMode, base.ViewModel.LampProfileViewModel.ProfileSelection, base.ViewModel.IsNetworkDevice);
			var dimmingCurveViewModel = editWindowViewModelHelper.GetCustomDimmingCurveViewModel(customDimmingCurveDetails, loadProfileViewModel, base.ViewModel.DimmingCurveViewModel.CurveSelection);
			var customLoadProfileAndDimmingCurveViewModel= new CustomLoadProfileAndDimmingCurveViewModel(base.ViewModel.IsNetworkDevice, CBus.Language.PropertyEditor.DimmingCurve, null)
			{
				DimmingCurveViewModel= dimmingCurveViewModel,
				LoadProfileViewModel= loadProfileViewModel
			};
			return customLoadProfileAndDimmingCurveViewModel;
		}
		/// <summary>
		/// Applies a profile and curve loaded from a file. A match with the default profile is
		/// handled as inbuilt; otherwise the user picks a slot, and declining leaves everything
		/// unchanged.
		/// </summary>
		private void ExecuteDimmingCurveLoadedFromFile(CustomLoadProfileDetails updatedCustomLampProfileDetails, CustomDimmingCurveDetails updatedCustomDimmingCurveDetails, string customLampProfileDimmingMode)
		{
			if (ExecuteInbuiltProfileLoadedFromDimmingCurveFile(updatedCustomLampProfileDetails, updatedCustomDimmingCurveDetails))
				return;
			var lampProfileIndexToEdit = GetCustomSelectionToOverWrite();
			if (lampProfileIndexToEdit == DoNotOverwrite)
				return;
			UpdateSelectedLampProfileAndDimmingCurve(lampProfileIndexToEdit, updatedCustomLampProfileDetails, updatedCustomDimmingCurveDetails, customLampProfileDimmingMode);
		}

		private bool ExecuteInbuiltProfileLoadedFromDimmingCurveFile(CustomLoadProfileDetails updatedCustomLampProfileDetails, CustomDimmingCurveDetails updatedCustomDimmingCurveDetails)
		{
			//if the profile is for default/inbuilt lamp then update the dimming curve and load the corresponding profile
			var defaultProfileDetails = editWindowViewModelHelper.GetDefaultLampProfileDetails();
			// On a match, the profile selection goes to index 0 and only the curve is updated; the
			// loaded profile details themselves are not stored.
			if (updatedCustomLampProfileDetails.Equals(defaultProfileDetails))
			{
				base.ViewModel.LampProfileViewModel.ProfileSelection = 0;
				base.ViewModel.DimmingCurveViewModel.UpdateDataSource(base.ViewModel.DimmingCurveViewModel.SelectedDimmingCurve.Index, updatedCustomDimmingCurveDetails);
				base.ViewModel.DimmingCurveViewModel.CurveSelection = updatedCustomDimmingCurveDetails.CurveIndex;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Shows the slot popup modally and returns the Key of the chosen item when the user
		/// confirmed with OK, otherwise DoNotOverwrite.
		/// </summary>
		private int GetCustomSelectionToOverWrite()
		{
			var popUp = new CustomLampProfileSelectionPopUpWindow
			{
				ViewModel = new CustomLoadProfileAndDimmingCurvePopUpViewModel(CBus.Language.PropertyEditor.DimmingCurve),
				Owner = Window.GetWindow(this)
			};
			_ = popUp.ShowDialog();
			if (popUp.DialogOutput)
				return popUp.ViewModel.SelectedItem.Key;
			else
				return DoNotOverwrite;
		}

		/// <summary>
		/// Performs the same writes as the accepted-editor path in OpenEditWindow, but with the
		/// slot index given by the caller.
		/// </summary>
		private void UpdateSelectedLampProfileAndDimmingCurve(int lampProfileIndexToEdit, CustomLoadProfileDetails updatedCustomLampProfileDetails, CustomDimmingCurveDetails updatedCustomDimmingCurveDetails, string customLampProfileDimmingMode)
		{
			if (lampProfileIndexToEdit >= MaxProfilesAllowed)
			{
				base.ViewModel.LampProfileViewModel.UpdateDataSource(lampProfileIndexToEdit, updatedCustomLampProfileDetails);
			}
			base.ViewModel.DimmingCurveViewModel.UpdateDataSource(base.ViewModel.DimmingCurveViewModel.SelectedDimmingCurve.Index, updatedCustomDimmingCurveDetails);
			base.ViewModel.DimmingCurveViewModel.CurveSelection = updatedCustomDimmingCurveDetails.CurveIndex;
			base.ViewModel.LampProfileViewModel.ProfileSelection = lampProfileIndexToEdit;

			if (base.ViewModel.LampProfileViewModel.ProfileSelection >= MaxProfilesAllowed && !string.IsNullOrEmpty(customLampProfileDimmingMode))
			{
				base.ViewModel.ChannelDimmingMode = customLampProfileDimmingMode.Equals("Trailing Edge (TE)")
					? 0
					: 1;
			}
		}
	}
}
