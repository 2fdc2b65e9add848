/*
 * Property-editor view that pairs a check box with a state button, bound to CheckBoxWithButtonVM
 * over a ValidatableDevice. Each activation sets up ReactiveUI bindings and a handler for the
 * shared DisplaySecondaryWindow interaction. All of these are tied to that activation's
 * CompositeDisposable and are released on deactivation. When the interaction asks for a
 * control-tester or device-status window, the handler opens a modal window owned by this view's
 * window. It then hands the window's result back as the interaction output.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows.Media;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using CheckBox = System.Windows.Controls.CheckBox;
using Resources = IxneNor.CBus.Language.Networks;

namespace IxneNor.CBus.Commission.Views
{
	/// <summary>
	///     Interaction logic for CheckBoxWithButton.xaml
	/// </summary>

	[ReactiveUiViewPropertyEditor(typeof(CheckBoxWithButtonVM))]
public partial class CheckBoxWithButton : BaseReactiveCompositePropertyView<CheckBoxWithButtonVM, ValidatableDevice>
	{
		public CheckBoxWithButton()
		{
			InitializeComponent();

			// ViewActivated runs on every activation, so the bindings and the handler are set up
			// again each time the view reappears.
			this.WhenActivated(ViewActivated);
		}

		protected override void ViewActivated(CompositeDisposable d)
		{
			base.ViewActivated(d);

			// Setting DataContext lets the plain XAML bindings see the same view model as the
			// ReactiveUI bindings below.
			DataContext = ViewModel;

			var SEGreenBrush = FindResource("SELifeGreenBrush") as Brush;
			var SEDarkGreyBrush = FindResource("SEDarkGreyBrush") as Brush;

			this.Bind(ViewModel, vm => vm.CheckBoxIsChecked, v => v.EnabledStateCheckBox.IsChecked)
			    .DisposeWith(d);

			this.OneWayBind(ViewModel, vm => vm.ButtonEnableState, v => v.BtnState.IsEnabled)
			    .DisposeWith(d);

			// ButtonEnableState drives both enablement and colour: true shows the green brush and
			// false shows the dark grey one.
			this.OneWayBind(ViewModel, vm => vm.ButtonEnableState, v => v.BtnState.Foreground, x => x ? SEGreenBrush : SEDarkGreyBrush)
				.DisposeWith(d);

			this.OneWayBind(ViewModel, vm => vm.ButtonText, v => v.BtnState.Content)
			    .DisposeWith(d);

			this.BindCommand(ViewModel, vm => vm.OnButtonClick, v => v.BtnState)
			    .DisposeWith(d);

			Interactions.DisplaySecondaryWindow.RegisterHandler(DisplayModalWindowAsSecondaryWindow)
			    .DisposeWith(d);
		}

		private void DisplayModalWindowAsSecondaryWindow(IInteractionContext<SecondaryWindowArgs, object> context)
		{
			// Other window types return without calling SetOutput, which leaves the interaction
			// for any other registered handler.
			if (context.Input.WindowType is not (SecondaryWindow.ControlTester or SecondaryWindow.TurnOnDeviceStatus)) return;
			else
			{
				// A CBusDevice as the first window parameter selects the status-loading dialog;
				// any other first parameter selects the power-supply dialog.
				if (context.Input.WindowParameters[0] as CBusDevice is { } cbusDevice)
				{
					context.SetOutput(GetUpdateOfStatusInitalizationInPE(cbusDevice));
				}
				else
					context.SetOutput(UpdateInbuiltPowerSupply(ViewModel.CheckBoxIsChecked));
			}
		}

		private bool GetUpdateOfStatusInitalizationInPE(CBusDevice cbusDevice)
		{
			var cbusDeviceStatusProgressVM = new CBusDeviceStatusProgressVM(cbusDevice)
			{
				ButtonText = CBus.Language.Networks.Cancel,
				Message = CBus.Language.PropertyEditor.StatusPropertiesLoadingPleaseWait
			};
			var window = new GenericModalWindow()
			{
				ViewModel = cbusDeviceStatusProgressVM,
				Owner = System.Windows.Window.GetWindow(this)
			};
			// The subscription closes the dialog as soon as ReturnValue becomes true; ShowDialog
			// blocks until then or until the user closes the window, and the cast below requires
			// ReturnValue to hold a bool by that point.
			window.ViewModel.WhenAnyValue(x => x.ReturnValue).Subscribe(statusUpdated => { if ((bool?)statusUpdated == true) window.Close(); });
			window.ShowDialog();
			return (bool)window.ViewModel.ReturnValue;
		}


		private object UpdateInbuiltPowerSupply(bool inbuiltPowerSupplyEnabled)
		{
			InbuiltCbusPowerSupplyStatusUpdateVM inbuiltCbusPowerSupplyStatusUpdateVM = new InbuiltCbusPowerSupplyStatusUpdateVM()
			{
				ButtonText = CBus.Language.Networks.OK,
				Message = inbuiltPowerSupplyEnabled ?
					CBus.Language.PropertyEditor.DisablingInbuiltPowerSupply
					: CBus.Language.PropertyEditor.EnablingInbuiltPowerSupply
			};
			var window = new GenericModalWindow()
			{
				ViewModel = inbuiltCbusPowerSupplyStatusUpdateVM,
				Owner = System.Windows.Window.GetWindow(this)
			};
			// Parameters are network address, unit address and the negated check box state; the
			// message above is chosen from the non-negated state, so a checked box shows the
			// disabling text.
			var parameters = new List<object>() { ViewModel.NetworkAddress, ViewModel.UnitAddress, !ViewModel.CheckBoxIsChecked };
			window.ViewModel.PreWindowLoadExecution(parameters);
			window.ShowDialog();
			return window.ViewModel.ReturnValue;

		}
	}
}
