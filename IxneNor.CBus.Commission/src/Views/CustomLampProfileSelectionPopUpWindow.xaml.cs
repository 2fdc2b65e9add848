/*
 * Modal popup that shows a caption and a combo box of custom selections bound to its view model,
 * and records in DialogOutput whether the user confirmed with OK. Closing the window any other way
 * first asks for confirmation, and the close is cancelled unless the user chooses OK in that
 * prompt. Callers show it with ShowDialog and then read DialogOutput and the view model's
 * SelectedItem.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Splat;
using System;
using ReactiveMarbles.ObservableEvents;
using IxneNor.CBus.Services;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
	/// <summary>
	/// Interaction logic for CustomLampProfileSelectionPopUpWindow.xaml.
	/// </summary>
	public partial class CustomLampProfileSelectionPopUpWindow : BaseReactiveWindow<CustomLoadProfileAndDimmingCurvePopUpViewModel>
	{
		private IDialogService dialogService;
		public CustomLampProfileSelectionPopUpWindow()
		{
			InitializeComponent();
			this.WhenActivated(disposables => ViewActivated(disposables));
			// The dialog service is resolved from the Splat locator once, here, and is only used
			// by CanCloseWindow.
			this.dialogService = Locator.Current.GetService<IDialogService>();
		}
		public void ViewActivated(Action<IDisposable> d)
		{
			d(this.OneWayBind(ViewModel, vm => vm.CaptionText, v => v.DescriptionTextBlock.Text));
			d(this.OneWayBind(this.ViewModel, vm => vm.CustomSelectionItems, v => v.CustomLampProfileComboBox.ItemsSource));
			d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.CustomLampProfileComboBox.SelectedItem));
			d(OkButton.Events().Click.Subscribe(_ => { DialogOutput = true; OkButton.IsCancel = true; }));
			// A close after OK skips the prompt because DialogOutput is already true.
			d(this.Events().Closing.Subscribe(args => { if (!this.DialogOutput) args.Cancel = !CanCloseWindow(); }));
		}

		public bool DialogOutput { get; private set; }
		private bool CanCloseWindow()
		{
			// Only OK, the second entry of the array, confirms leaving.
			return dialogService.ShowCustomDialog(CBus.Language.Common.Confirmation, CBus.Language.Common.Cancel, CBus.Language.PropertyEditor.CancelMessage, new[] { DialogButton.Cancel, DialogButton.Ok }, DialogButton.Cancel, DialogType.Confirmation, null).Reason.Equals(DialogReason.Ok);
		}

	}
}
