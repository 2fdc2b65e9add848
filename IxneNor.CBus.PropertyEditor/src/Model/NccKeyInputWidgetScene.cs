/*
 * Models one scene key of a key input unit as an object edited in a property grid. The constructor
 * links a scene row chosen from the shared scene labels with two pickers: a trigger group and an
 * action selector, whose levels come from that group. Each picker's value is copied into the row,
 * and each row change is copied back to its picker. Actions already used by other rows on the same
 * group are hidden from the action selector. The bucket methods pack the scene index, ramp rate
 * and scene-repair flag into one integer and store the key function in the next. The grid hooks
 * decide which properties are shown, enabled or offered as a fixed list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model
{
	using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

	/// <summary>
	/// Scene key widget; also exposes a ramp rate through IRampRateWidgetProperty, so another
	/// widget can take over its ramp rate when the key type changes.
	/// </summary>
	public class NccKeyInputWidgetScene : BaseNccKeyInputWidget, IRampRateWidgetProperty
	{
		private readonly INetworkService networkService;
		private readonly IDialogService dialogService;
		private readonly ISchedulerService schedulerService;
		private readonly int supportedSceneCount = 8;
		/// <summary>
		/// Filled once by InitialiseRampRates and given to the grid as the fixed choices for
		/// RampRate; each SelectedValue is the 4-bit code stored in the bucket.
		/// </summary>
		private readonly ObservableCollectionExtended<KeyValueSelectionPair> rampRates = new ObservableCollectionExtended<KeyValueSelectionPair>();
		private ObservableSceneLabels sceneLabels;
		/// <summary>
		/// Pushed into SceneLabels.SelectedSceneIndex by a subscription in the constructor;
		/// SerialiseToBucket reads that copy, not this field.
		/// </summary>
		private int selectedSceneIndex = 0;
		private int rampRate;
		private readonly CbusObservableGroup triggerGroup;
		private readonly CbusObservableLevel actionSelector;
		private bool enablescenerepair;

		public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.Scene;

		/// <summary>
		/// The scene functions; anything else falls back to DaliUnit_SceneScan.
		/// </summary>
		public override System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => new System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(
		    new List<NccKeyInputWidgetCustomFunctionType>() { NccKeyInputWidgetCustomFunctionType.DaliUnit_SceneScan, NccKeyInputWidgetCustomFunctionType.DaliUnit_DimFromCurrent, NccKeyInputWidgetCustomFunctionType.DaliUnit_FadeToNextScene });

		[Browsable(false)]
		public PEPasteHandler PasteHandler { get; private set; }

		[Browsable(false)]
		public int SelectedSceneIndex
		{
			get => selectedSceneIndex;
			set => this.SetPropertyIfChanged(ref selectedSceneIndex, value, nameof(SelectedSceneIndex));
		}

		[Browsable(true)]
		[Display(Name = nameof(PropertyEditor.KeyInputUnit_SceneLabel), Description = nameof(PropertyEditor.KeyInputUnit_SceneLabel), GroupName = nameof(PropertyEditor.CategoryKeys), ResourceType = typeof(PropertyEditor), Order = 1)]
		[Editor(typeof(NccKeyInputSceneLabelComboBoxEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public ObservableSceneLabels SceneLabels
		{
			get => sceneLabels;
			set => this.SetPropertyIfChanged(ref sceneLabels, value, nameof(SceneLabels));
		}

		[Browsable(true)]
		[Display(Name = nameof(PropertyEditor.WidgetType_RampRate), Description = nameof(PropertyEditor.WidgetType_RampRate), ResourceType = typeof(PropertyEditor), Order = 2)]
		[Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public int RampRate
		{
			get => rampRate;
			set => this.SetPropertyIfChanged(ref rampRate, value, nameof(RampRate));
		}

		[Browsable(true)]
		[Display(Name = nameof(PropertyEditor.KeyInputUnit_TriggerGroup), Description = nameof(PropertyEditor.KeyInputUnit_TriggerGroup), GroupName = nameof(PropertyEditor.CategoryKeys), ResourceType = typeof(PropertyEditor), Order = 3)]
		[Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public CbusObservableGroup TriggerGroup => triggerGroup;

		[Browsable(true)]
		[Display(Name = nameof(PropertyEditor.KeyInputUnit_ActionSelector), Description = nameof(PropertyEditor.KeyInputUnit_ActionSelector), GroupName = nameof(PropertyEditor.CategoryKeys), ResourceType = typeof(PropertyEditor), Order = 7)]
		[Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public CbusObservableLevel ActionSelector => actionSelector;

		[Browsable(true)]
		[Display(Name = nameof(PropertyEditor.KeyInputUnit_EnableSceneRepair), Description = nameof(PropertyEditor.KeyInputUnit_EnableSceneRepair), GroupName = nameof(PropertyEditor.CategoryKeys), ResourceType = typeof(PropertyEditor), Order = 8)]
		[Info(typeof(PropertyEditor), nameof(PropertyEditor.KeyInputUnit_EnableSceneRepairInfo))]
		public bool EnableSceneRepair
		{
			get => enablescenerepair;
			set => this.SetPropertyIfChanged(ref enablescenerepair, value, nameof(EnableSceneRepair));
		}

		public NccKeyInputWidgetScene(int widgetIndex,
									 BaseNccKeyInputDevice parentObject,
									 ObservableSceneLabels sceneObservable,
									 IObservable<Network> networkObservable) : base(widgetIndex, parentObject)
		{
			networkService = Locator.Current.GetService<INetworkService>();
			dialogService = Locator.Current.GetService<IDialogService>();
			schedulerService = Locator.Current.GetService<ISchedulerService>();
			PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);

			sceneLabels = new ObservableSceneLabels(sceneObservable);

			// Fixed application id, wrapped in Observable.Return because the helper takes a stream
			// of application ids.
			var ApplicationLightingScene = 202;
			// creates observable which yields the lighting application upon network update
			var lightingApplicationObservable = networkObservable.TryLatestApplicationObservable(Observable.Return(ApplicationLightingScene), networkService);

			var groupServices = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);
			var groupConfig = new CbusObservableGroup.GroupConfig { Sort = CbusObservableGroup.GroupConfig.SortNameAsc };
			triggerGroup = new CbusObservableGroup(networkObservable,
												   lightingApplicationObservable,
												   config: groupConfig,
												   services: groupServices);

			triggerGroup.BindIsModifiedTo(this);
			// Follows the group chosen in the picker, so the action selector built below lists the
			// levels of that group.
			var selectedTriggerGroupObservable = this.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress);
			var triggerGroupObservable = networkObservable.TryLatestGroupObservable(lightingApplicationObservable,
																					selectedTriggerGroupObservable,
																					networkService);

			// filter to exclude existing scene defined levels
			var excludedLevelsObservable =
				this.WhenAnyValue(x => x.SceneLabels.SelectedSceneRow)
					.WhereNotNull()
					.Select(selected => SceneLabels.SceneRowsCollection.ToObservableChangeSet()
								 .AutoRefresh()
								 .QueryWhenChanged(x =>
												   {
													   // Runs again when any row property changes
													   // (AutoRefresh), and Switch drops the old query when
													   // another row is selected. If the selected row has
													   // group 255 the result is empty. Otherwise it lists
													   // actions of rows on the same group, ignoring 256
													   // and the selected row's own action, so the current
													   // choice stays available. Example: rows on group 5
													   // with actions 10, 20 and 256 and selected action 10
													   // give {20}.
													   return x.Where(a => selected.GroupAddress != 255)
														   .Where(b => b.GroupAddress == selected.GroupAddress)
														   .Where(c => c.ActionSelected != 256)
														   .Where(d => d.ActionSelected != selected.ActionSelected)
														   .Select(e => e.ActionSelected).Distinct();
												   }))
					.Switch()
					.DistinctUntilChanged();

			var levelConfig = new CbusObservableLevel.LevelConfig { Sort = CbusObservableLevel.LevelConfig.SortNameAsc };
			levelConfig.LoadLevelsIfNotLoadedByOwner = true;
			// Two filters in series: the fixed one keeps levels 0 to 255 and the off level 256,
			// and the live one drops every address in the current exclusion list.
			levelConfig.Filter = o => o.Filter(l => (l.Address == 256) ||  // allow off level
												     ((l.Address >= 0) &&  // Allow 0-255 range.
												      (l.Address <= 255))) 
									   .Filter(excludedLevelsObservable.Select(excludedLevels =>
																				new
																				Func<Level, bool>(l =>
																								   !excludedLevels
																										.Any(x =>
																												 x ==
																												 l.Address))),
															true);

			var levelServices = new BaseLevelVM.LevelServices(schedulerService, networkService, dialogService);
			actionSelector = new CbusObservableLevel(networkObservable,
													 lightingApplicationObservable,
													 triggerGroupObservable,
													 config: levelConfig,
													 services: levelServices);
			actionSelector.BindIsModifiedTo(this);
			// RampRate's visibility depends on KeyFunction, so a change notice for RampRate is
			// raised whenever the key function changes.
			this.WhenAnyValue(x => x.KeyFunction).Subscribe(x => this.RaisePropertyChanged(nameof(RampRate)));

			// Keeps the scene labels' index equal to this widget's index, including the value set
			// by InitialiseFromBucket.
			this.WhenAnyValue(x => x.SelectedSceneIndex).Subscribe(x => SceneLabels.SelectedSceneIndex = x);
			// On each new selected row, follows that row's GroupAddress and puts it into the group
			// picker; Switch stops listening to the row selected before.
			this.WhenAnyValue(x => x.SceneLabels.SelectedSceneRow).WhereNotNull().Select(x => x == null ? Observable.Return(255) : x.WhenAnyValue(a => a.GroupAddress)).Switch().Subscribe(x => TriggerGroup.SelectedGroupAddress = x);
			// Same as the line above, for the row's ActionSelected and the level picker.
			this.WhenAnyValue(x => x.SceneLabels.SelectedSceneRow).WhereNotNull().Select(x => x == null ? Observable.Return(0) : x.WhenAnyValue(a => a.ActionSelected)).Switch().Subscribe(x => ActionSelector.SelectedLevelAddress = x);
			// Reverse direction: picker choices are written into the selected row, so editing in
			// the grid changes the scene row.
			this.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress).Subscribe(x => SetTriggerGroupAddress());
			this.WhenAnyValue(x => x.ActionSelector.SelectedLevelAddress).Subscribe(x => SetActionSelector());

			// ActionSelector is enabled only when a group is chosen (see GetPropertyEnabled), so
			// it is re-announced on every group change.
			this.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress).Subscribe(x =>
			{
				this.RaisePropertyChanged(nameof(ActionSelector));
			});

			InitialiseRampRates();
		}

		protected override void PopulateBucketWithDefault()
		{
			// bucket[0] = 8 decodes as scene 0, ramp code 1 (8 >> 3), scene repair off; bucket[1]
			// is SceneScan.
			InitialWidgetPropertyStructBucket = new int[]
			{
				8 ,(int)NccKeyInputWidgetCustomFunctionType.DaliUnit_SceneScan,
				0xFF, 0xFF, 0xFF, 0xFF,0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF
			};
		}

		public override void InitialiseFromBucket(int[] bucket)
		{
			base.InitialiseFromBucket(bucket);

			// bucket[0] layout: bits 0-2 scene index, bits 3-6 ramp code, bit 7 scene repair.
			// Example: 154 gives scene 154 & 7 = 2, ramp (154 & 120) >> 3 = 3 ("12 seconds"),
			// repair bit 1.
			var sceneIndex = bucket[0] & 0b00111;

			if (sceneIndex >= 0 && sceneIndex <= 7)
			{
				SelectedSceneIndex = sceneIndex;
			}
			else
			{
				Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(SelectedSceneIndex)} parse {bucket[0]}");
			}

			var rampIndex = (bucket[0] & 0b01111000) >> 3;

			if (rampIndex >= 0 && rampIndex <= 15)
			{
				RampRate = rampIndex;
			}
			else
			{
				Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(RampRate)} parse {bucket[0]}");
			}

			var sceneRepairEnable = (bucket[0] & 0b10000000) >> 7;
			EnableSceneRepair = sceneRepairEnable == 1;

			// A number that parses but is not a scene function falls back to SceneScan without a
			// warning; only a number that does not parse is logged.
			if (NccKeyInputWidgetCustomFunctionTypeHelper.TryParseFromInt(bucket[1], out var result))
			{
				KeyFunction = ValidKeyFunctions.Contains(result)
								  ? result
								  : NccKeyInputWidgetCustomFunctionType.DaliUnit_SceneScan;
			}
			else
			{
				KeyFunction = NccKeyInputWidgetCustomFunctionType.DaliUnit_SceneScan;
				Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(KeyFunction)} parse {bucket[1]}");
			}
		}

		public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
		{
			// Resets to the stored bucket first, so the values copied from the old widget in the
			// next steps overwrite it.
			InitialiseFromBucket(InitialWidgetPropertyStructBucket);
			base.InitializeFromWidget(oldWidget);

			if (oldWidget is IRampRateWidgetProperty oldRampRateWidget)
			{
				// Ramp rate is carried over only from widgets that have one; otherwise the value
				// from the bucket stays.
				RampRate = oldRampRateWidget.RampRate;
			}
			// Key functions that do not belong to scene keys, e.g. from another widget type,
			// become SceneScan.
			KeyFunction = ValidKeyFunctions.Contains(oldWidget.KeyFunction)
							  ? oldWidget.KeyFunction
							  : NccKeyInputWidgetCustomFunctionType.DaliUnit_SceneScan;
			this.RaisePropertyChanged(nameof(KeyFunction));
			SerialiseToBucket();
		}

		public override int[] SerialiseToBucket()
		{
			var bucket = base.SerialiseToBucket();
			// Each value is masked to its bit field before shifting, so an out-of-range ramp such
			// as 17 is stored as 1. Example: scene 2, ramp 3, repair on gives 2 | 24 | 128 = 154,
			// the reverse of InitialiseFromBucket.
			bucket[0] = ((SceneLabels.SelectedSceneIndex & 0b0111)) | ((RampRate & 0b1111) << 3) | ((EnableSceneRepair ? 1 : 0) << 7);
			bucket[1] = (int)KeyFunction;
			return bucket;
		}

		public override bool GetPropertyEnabled(string propertyname)
		{
			switch (propertyname)
			{
				case nameof(ActionSelector):
					// 255 counts as no group here, as in the exclusion filter, so no action can be
					// picked before a trigger group is chosen.
					return TriggerGroup != null && TriggerGroup.SelectedGroupAddress != 255;

				default:
					return base.GetPropertyEnabled(propertyname);
			}
		}

		public override bool GetPropertyVisibility(string propertyname)
		{
			switch (propertyname)
			{
				case nameof(RestoreLevel):
					// Restore level is always hidden for scene keys.
					return false;

				case nameof(RampRate):
					// Ramp rate is shown only for the dimming and fading functions; with SceneScan
					// it is hidden but is still packed into the bucket.
					return KeyFunction == NccKeyInputWidgetCustomFunctionType.DaliUnit_DimFromCurrent || KeyFunction == NccKeyInputWidgetCustomFunctionType.DaliUnit_FadeToNextScene;
			}

			return base.GetPropertyVisibility(propertyname);
		}

		public override bool GetPropertyHasStandardValues(string propertyname)
		{
			switch (propertyname)
			{
				case nameof(RampRate):
					return true;
			}

			return base.GetPropertyHasStandardValues(propertyname);
		}

		public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
		{
			switch (propertyname)
			{
				case nameof(RampRate):
					// Gives the grid's combo box the 16 code and name pairs.
					return rampRates;
			}

			return base.GetStandardValuesForProperty(propertyname);
		}

		private void InitialiseRampRates()
		{
			// Cleared first so a second call does not add the entries twice.
			rampRates.Clear();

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

		private void SetTriggerGroupAddress()
		{
			// Does nothing when no scene row is selected; otherwise copies the group picker's
			// choice into the row.
			var selectedrow = SceneLabels.SelectedSceneRow;
			if (selectedrow != null)
			{
				selectedrow.GroupAddress = TriggerGroup.SelectedGroupAddress;
			}
		}
		private void SetActionSelector()
		{
			// Like SetTriggerGroupAddress, for the chosen level address.
			var selectedrow = SceneLabels.SelectedSceneRow;
			if (selectedrow != null)
			{
				selectedrow.ActionSelected = ActionSelector.SelectedLevelAddress;
			}
		}
	}
}
