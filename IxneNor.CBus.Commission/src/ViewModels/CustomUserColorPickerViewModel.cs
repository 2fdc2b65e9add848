/*
 * Presents a custom user colour for editing in a picker. The constructor copies the colour's name,
 * converts its sextant and angle into a picker hue, and converts its saturation into a picker
 * saturation. A subscription holds Brightness at 1.0 by setting any other value back on the
 * dispatcher scheduler. The save command only sets DialogResult to true and does not write the
 * colour anywhere itself.
 */
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.Services;
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;

namespace IxneNor.CBus.Commission.ViewModels
{
	public class CustomUserColorPickerViewModel : ValidatableViewModel
	{
		private ISchedulerService schedulerService;
		private IDialogService dialogService;

		private const double fixedBrightnessValue = 1.0;

		public CustomUserColorPickerViewModel(CustomUserColor userColor, ISchedulerService schedulersvc = null, IDialogService dgsvc = null)
		{
			Log.Trace("Entered constructor CustomUserColorPickerViewModel");
			// Injected services take precedence, and a null argument falls back to the Splat
			// locator.
			schedulerService = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
			dialogService = dgsvc ?? Splat.Locator.Current.GetService<IDialogService>();

			userColourName = userColor.UserColourName;
			hue = DataHelper.ConvertToColorPickerHue(userColor.Sextant, userColor.Angle);
			saturation = DataHelper.ConvertToColorPickerSaturation(userColor.Saturation);
			brightness = fixedBrightnessValue;

			// If the picker writes 0.6, the filter passes it and 1.0 is set back on the
			// dispatcher. That reset emits 1.0, which the filter drops, so it does not loop.
			this.WhenAnyValue(x => x.Brightness).Where(x => (x != fixedBrightnessValue)).ObserveOn(schedulerService.Dispatcher).Subscribe(x => Brightness = fixedBrightnessValue);

			SaveUserColor = ReactiveCommand.Create(SaveUserColorToDevice);
			Log.Trace("Exited constructor CustomUserColorPickerViewModel");
		}

		private bool? dialogResult;
		public bool? DialogResult
		{
			get => dialogResult;
			set => this.RaiseAndSetIfChanged(ref dialogResult, value);
		}

		public ReactiveCommand<Unit, Unit> SaveUserColor { get; private set; }

		private string userColourName;
		public string UserColourName
		{
			get => userColourName;
			set => this.RaiseAndSetIfChanged(ref userColourName, value);
		}

		private double hue;
		public double Hue
		{
			get => hue;
			set => this.RaiseAndSetIfChanged(ref hue, value);
		}

		private double saturation;
		public double Saturation
		{
			get => saturation;
			set => this.RaiseAndSetIfChanged(ref saturation, value);
		}

		private double brightness;
		public double Brightness
		{
			get => brightness;
			set => this.RaiseAndSetIfChanged(ref brightness, value);
		}

		private void SaveUserColorToDevice()
		{
			DialogResult = true;
		}
	}
}
