/*
 * Models an audio key-input widget for a property grid, holding a multiplexer, zone, source, ramp
 * rate and key function that it packs into and out of an integer bucket. The constructor resolves
 * services, fills the four option lists and mirrors the parent's network address and project name.
 * InitialiseFromBucket decodes bit fields from bucket[0], the ramp rate from bucket[1] and the key
 * function from bucket[2], and SerialiseToBucket writes them back with the same masks and shifts.
 * InitializeFromWidget resets to the stored initial bucket, then carries over what it can from the
 * widget being replaced. The visibility and standard-value overrides tell the grid which
 * properties to show and which option list backs each combo box.
 */
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
	/// <summary>
	/// A key-input widget of type Audio that also exposes a ramp rate through
	/// IRampRateWidgetProperty, so another widget type can copy that value when it replaces this
	/// one.
	/// </summary>
	public class NccKeyInputWidgetAudio : BaseNccKeyInputWidget, IRampRateWidgetProperty
	{
		#region Constructor

		private readonly INetworkService networkService;
		private readonly IDialogService dialogService;
		private readonly ISchedulerService schedulerService;

		public NccKeyInputWidgetAudio(int widgetIndex, BasePropertyEditorObject parentObject) : base(widgetIndex, parentObject)
		{
			// Services come from the Splat locator and are used only to build the paste handler.
			networkService = Splat.Locator.Current.GetService<INetworkService>();
			dialogService = Splat.Locator.Current.GetService<IDialogService>();
			schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();
			PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);
			// RampRate and SourceNumber are shown or hidden according to KeyFunction in
			// GetPropertyVisibility, so a KeyFunction change raises both names to make bound views
			// re-query them.
			this.WhenAnyValue(x => x.KeyFunction).Subscribe(x => { this.RaisePropertyChanged("RampRate"); this.RaisePropertyChanged("SourceNumber"); });
			// The option lists are filled once here, before the grid can ask
			// GetStandardValuesForProperty for them.
			InitialiseRampRates();
			InitialiseMultiplexerOptions();
			InitialiseZoneNumbers();
			InitialiseSourceNumbers();
			// Keeps this widget's NetworkAddress and CurrentProjectName in step with the parent
			// object whenever those change.
			parentObject.WhenAnyValue(x => x.NetworkAddress).BindTo(this, x => x.NetworkAddress);
			parentObject.WhenAnyValue(x => x.CurrentProjectName).BindTo(this, x => x.CurrentProjectName);
		}

		#endregion Constructor

		/// <summary>
		/// Hidden from the property grid.
		/// </summary>
		[Browsable(false)]
		public PEPasteHandler PasteHandler { get; private set; }

		#region Matrix

		/// <summary>
		/// Multiplexer index held in bits 0-1 of bucket[0]; the option list offers 0 to 2.
		/// </summary>
		private int multiplexer;

		[Browsable(true)]
		[Display(Name = "WidgetType_Multiplexer", Description = "WidgetType_Multiplexer", ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 1)]
		[Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public int Multiplexer
		{
			get => multiplexer;
			set => this.SetPropertyIfChanged(ref multiplexer, value);
		}

		/// <summary>
		/// Zone index held in bits 2-4 of bucket[0], 0 to 7.
		/// </summary>
		private int zonenumber;

		[Browsable(true)]
		[Display(Name = "WidgetType_ZoneNumber", Description = "WidgetType_ZoneNumber", ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 2)]
		[Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public int ZoneNumber
		{
			get => zonenumber;
			set => this.SetPropertyIfChanged(ref zonenumber, value);
		}

		/// <summary>
		/// Ramp-rate index held in the low 4 bits of bucket[1], 0 to 15, matching the entries in
		/// rampRates.
		/// </summary>
		private int rampRate;
		[Browsable(true)]
		[Display(Name = "WidgetType_RampRate", Description = "WidgetType_RampRate", ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 3)]
		[Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public int RampRate
		{
			get => rampRate;
			set => this.SetPropertyIfChanged(ref rampRate, value);
		}
		/// <summary>
		/// Source index held in bits 5-7 of bucket[0], 0 to 7; only shown for SourceRecall.
		/// </summary>
		private int sourcenumber;
		[Browsable(true)]
		[Display(Name = "WidgetType_SourceNumber", Description = "WidgetType_SourceNumber", ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Order = 4)]
		[Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public int SourceNumber
		{
			get => sourcenumber;
			set => this.SetPropertyIfChanged(ref sourcenumber, value);
		}

		/// <summary>
		/// Each list pairs the stored integer (SelectedValue) with the text the combo box shows;
		/// the zone, source and multiplexer lists display one-based numbers for zero-based values.
		/// </summary>
		private readonly ObservableCollectionExtended<KeyValueSelectionPair> rampRates = new();

		private readonly ObservableCollectionExtended<KeyValueSelectionPair> multiplexerOptions = new();
		private readonly ObservableCollectionExtended<KeyValueSelectionPair> zoneNumbers = new();
		private readonly ObservableCollectionExtended<KeyValueSelectionPair> sourceNumbers = new();


		#endregion Matrix

		public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.Audio;

		/// <summary>
		/// The audio functions this widget reads and writes; anything else falls back to StandbyRecall.
		/// </summary>
		public override System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => new System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(
		    new List<NccKeyInputWidgetCustomFunctionType>() { NccKeyInputWidgetCustomFunctionType.StandbyRecall, NccKeyInputWidgetCustomFunctionType.StandbyToggle, NccKeyInputWidgetCustomFunctionType.StandbyIndicator, NccKeyInputWidgetCustomFunctionType.SourceRecall, NccKeyInputWidgetCustomFunctionType.SourceToggle, NccKeyInputWidgetCustomFunctionType.SourceIndicator, NccKeyInputWidgetCustomFunctionType.VolUp, NccKeyInputWidgetCustomFunctionType.VolDown, NccKeyInputWidgetCustomFunctionType.VolRecall, NccKeyInputWidgetCustomFunctionType.VolMute, NccKeyInputWidgetCustomFunctionType.MuteToggle, NccKeyInputWidgetCustomFunctionType.MuteIndicator, NccKeyInputWidgetCustomFunctionType.RestoreLevel });

		private void InitialiseRampRates()
		{
			rampRates.Clear();
			// Sixteen entries, 0 to 15, so every value the 4-bit field can hold has a label.
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = "Instant" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "4 seconds" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = "8 seconds" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 3, DisplayValue = "12 seconds" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 4, DisplayValue = "20 seconds" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 5, DisplayValue = "30 seconds" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 6, DisplayValue = "40 seconds" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 7, DisplayValue = "60 seconds" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 8, DisplayValue = "90 seconds" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 9, DisplayValue = "2 minutes" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 10, DisplayValue = "3 minutes" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 11, DisplayValue = "5 minutes" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 12, DisplayValue = "7 minutes" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 13, DisplayValue = "10 minutes" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 14, DisplayValue = "15 minutes" });
			rampRates.Add(new KeyValueSelectionPair { SelectedValue = 15, DisplayValue = "17 minutes" });
		}

		private void InitialiseMultiplexerOptions()
		{
			multiplexerOptions.Clear();
			multiplexerOptions.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = "1" });
			multiplexerOptions.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "2" });
			multiplexerOptions.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = "3" });
		}

		private void InitialiseZoneNumbers()
		{
			zoneNumbers.Clear();
			zoneNumbers.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = "1" });
			zoneNumbers.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "2" });
			zoneNumbers.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = "3" });
			zoneNumbers.Add(new KeyValueSelectionPair { SelectedValue = 3, DisplayValue = "4" });
			zoneNumbers.Add(new KeyValueSelectionPair { SelectedValue = 4, DisplayValue = "5" });
			zoneNumbers.Add(new KeyValueSelectionPair { SelectedValue = 5, DisplayValue = "6" });
			zoneNumbers.Add(new KeyValueSelectionPair { SelectedValue = 6, DisplayValue = "7" });
			zoneNumbers.Add(new KeyValueSelectionPair { SelectedValue = 7, DisplayValue = "8" });
		}

		private void InitialiseSourceNumbers()
		{
			sourceNumbers.Clear();
			sourceNumbers.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = "1" });
			sourceNumbers.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "2" });
			sourceNumbers.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = "3" });
			sourceNumbers.Add(new KeyValueSelectionPair { SelectedValue = 3, DisplayValue = "4" });
			sourceNumbers.Add(new KeyValueSelectionPair { SelectedValue = 4, DisplayValue = "5" });
			sourceNumbers.Add(new KeyValueSelectionPair { SelectedValue = 5, DisplayValue = "6" });
			sourceNumbers.Add(new KeyValueSelectionPair { SelectedValue = 6, DisplayValue = "7" });
			sourceNumbers.Add(new KeyValueSelectionPair { SelectedValue = 7, DisplayValue = "8" });
		}


		protected override void PopulateBucketWithDefault()
		{
			// Default bucket of 14 entries: bucket[0] is 0 (multiplexer, zone and source all index
			// 0), bucket[1] is 2 (the "8 seconds" ramp rate), bucket[2] is StandbyRecall, and
			// every later entry is 0xFF.
			InitialWidgetPropertyStructBucket = new int[] { 0, 2, (int)NccKeyInputWidgetCustomFunctionType.StandbyRecall, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
		}

		/// <summary>
		/// Needs a bucket of at least three entries; the base class reads its part first, then this
		/// method decodes the first three.
		/// </summary>
		public override void InitialiseFromBucket(int[] bucket)
		{
			base.InitialiseFromBucket(bucket);
			// Masking with 3 gives 0 to 3, and only 3 is rejected and reset to 0 with a warning.
			// For bucket[0] = 171 (binary 10101011): multiplexer 171 & 3 = 3 is reset to 0, zone
			// (171 >> 2) & 7 = 2, source (171 >> 5) & 7 = 5.
			if ((Multiplexer = bucket[0] & 3) < 0 || (Multiplexer > 2))
			{
				Multiplexer = 0;
				Log.Warn($"{"InitialiseFromBucket"} failed init bucket {"Multiplexer"} parse {bucket[0]}");
			}
			if ((ZoneNumber = (bucket[0] >> 2) & 7) < 0 || (ZoneNumber > 7))
			{
				ZoneNumber = 0;
				Log.Warn($"{"InitialiseFromBucket"} failed init bucket {"ZoneNumber"} parse {bucket[0]}");
			}
			if ((SourceNumber = (bucket[0] >> 5) & 7) < 0 || (SourceNumber > 7))
			{
				SourceNumber = 0;
				Log.Warn($"{"InitialiseFromBucket"} failed init bucket {"SourceNumber"} parse {bucket[0]}");
			}
			// Ramp rate comes from the low 4 bits of bucket[1]; for example 0x12 gives 2.
			if ((RampRate = bucket[1] & 15) < 0 || (RampRate > 15))
			{
				RampRate = 0x1;
				Log.Warn($"{"InitialiseFromBucket"} failed init bucket {"RampRate"} parse {bucket[1]}");
			}
			// A value that parses but is not an audio function silently becomes StandbyRecall,
			// while one that does not parse also becomes StandbyRecall but logs a warning.
			if (NccKeyInputWidgetCustomFunctionTypeHelper.TryParseFromInt(bucket[2], out var keyInputWidgetCustomFunctionType))
			{
				KeyFunction = ValidKeyFunctions.Contains(keyInputWidgetCustomFunctionType) ? keyInputWidgetCustomFunctionType : NccKeyInputWidgetCustomFunctionType.StandbyRecall;
			}
			else
			{
				KeyFunction = NccKeyInputWidgetCustomFunctionType.StandbyRecall;
				Log.Warn($"{"InitialiseFromBucket"} failed init bucket {"KeyFunction"} parse {bucket[2]}");
			}
			// Raised after all fields are set so listeners, including the constructor's
			// subscription, re-evaluate against the fully loaded state.
			this.RaisePropertyChanged("KeyFunction");
		}

		public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
		{
			// Resetting from the initial bucket first gives every field a default, so fields the
			// old widget cannot supply do not keep stale values; the base class then copies its
			// shared properties.
			InitialiseFromBucket(InitialWidgetPropertyStructBucket);
			base.InitializeFromWidget(oldWidget);

			// Only the ramp rate is carried over, and only when the old widget exposes one;
			// multiplexer, zone and source are not copied here.
			if (oldWidget is IRampRateWidgetProperty rampRateWidget)
			{
				RampRate = rampRateWidget.RampRate;
			}
			// Same fallback as when loading: a function outside ValidKeyFunctions becomes
			// StandbyRecall.
			KeyFunction = ValidKeyFunctions.Contains(oldWidget.KeyFunction) ? oldWidget.KeyFunction : NccKeyInputWidgetCustomFunctionType.StandbyRecall;
			this.RaisePropertyChanged("KeyFunction");
			SerialiseToBucket();
		}

		public override int[] SerialiseToBucket()
		{
			// The base bucket is filled first, and then its first three entries are overwritten.
			// Each field is masked to its own width before shifting so it cannot spill into its
			// neighbour: multiplexer 1, zone 3, source 5 gives 1 | (3 << 2) | (5 << 5) = 1 + 12 +
			// 160 = 173.
			var bucket = base.SerialiseToBucket();
			bucket[0] = ((Multiplexer & 3) | ((ZoneNumber & 7) << 2) | ((SourceNumber & 7) << 5));
			bucket[1] = RampRate & 15;
			// Stores the enum's integer value, which InitialiseFromBucket parses back through
			// TryParseFromInt.
			bucket[2] = (int)KeyFunction;
			return bucket;
		}

		public override bool GetPropertyVisibility(string propertyname)
		{
			switch (propertyname)
			{
				case "RampRate":
					// Of the valid audio functions, every one except SourceRecall shows RampRate,
					// and SourceRecall alone shows SourceNumber, so one of the two is always
					// visible.
					return (KeyFunction == NccKeyInputWidgetCustomFunctionType.StandbyRecall 
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.StandbyIndicator
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.StandbyToggle
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.VolMute
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.MuteIndicator
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.MuteToggle
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.VolUp
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.VolDown
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.VolRecall
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.SourceIndicator
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.SourceToggle
						|| KeyFunction == NccKeyInputWidgetCustomFunctionType.RestoreLevel);
				case "SourceNumber":
					return KeyFunction == NccKeyInputWidgetCustomFunctionType.SourceRecall;
				// A property named RestoreLevel is always hidden for this widget.
				case "RestoreLevel":
					return false;
				default:
					return base.GetPropertyVisibility(propertyname);
			}
		}

		public override bool GetPropertyHasStandardValues(string propertyname)
		{
			switch (propertyname)
			{
				// These four properties edit through a combo box backed by the lists returned by
				// GetStandardValuesForProperty.
				case "Multiplexer":
				case "RampRate":
				case "ZoneNumber":
				case "SourceNumber":
					return true;
				default:
					return base.GetPropertyHasStandardValues(propertyname);
			}
		}

		/// <summary>
		/// Returns the widget's own option collections, which are filled once in the constructor;
		/// any other name is deferred to the base class.
		/// </summary>
		public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
		{
			switch (propertyname)
			{
				case "Multiplexer":
					return multiplexerOptions;
				case "ZoneNumber":
					return zoneNumbers;
				case "RampRate":
					return rampRates;
				case "SourceNumber":
					return sourceNumbers;
				default:
					return base.GetStandardValuesForProperty(propertyname);
			}
		}
	}
}
