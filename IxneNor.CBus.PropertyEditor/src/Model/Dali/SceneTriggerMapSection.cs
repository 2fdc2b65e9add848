/*
 * Builds an editor section that pairs one trigger group selector with sixteen action selectors,
 * each picking a level address on that group. The constructor creates the group, derives an
 * observable of the selected group, and builds each selector with a filter that hides addresses
 * chosen by the other selectors, so only NONE can repeat. A change of group address raises a
 * change notification for the selector array, whose visibility also depends on that address. Two
 * static methods copy the state to and from a DaliLineSceneTriggerMapResponse, keyed by the slot
 * index as a string.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

using DynamicData;

using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.PropertyEditor.Model.Dali;

[TypeConverter(typeof(ExpandableObjectConverter))]
public class SceneTriggerMapSection : BasePropertyEditorObject
{
	private readonly CbusObservableGroup _triggerGroup;
	/// <summary>
	/// Holds the same sixteen selectors as the array below, so reactive queries can watch every
	/// selector's choice at once.
	/// </summary>
	private readonly DynamicData.SourceList<SceneTriggerMapObservableLevel> _actionSelectors;
	/// <summary>
	/// Fixed sixteen-slot view of the selectors, indexed directly by the editor and by the
	/// serialise and initialise methods.
	/// </summary>
	private readonly SceneTriggerMapObservableLevel[] _actionSelectorsArray;
	private readonly SceneTriggerMapConfig _sceneTriggerMapConfig;

	public SceneTriggerMapSection(IPropertyEditorObject propertyEditor,
								  IObservable<Network> networkObservable,
								  IObservable<Application> applicationTriggerObservable,
								  SceneTriggerMapServices sceneTriggerMapServices,
								  SceneTriggerMapConfig? sceneTriggerMapConfig = null,
								  CbusObservableGroup.GroupConfig? triggerGroupConfig = null)

	{
		// With no config the defaults apply: format "{0}" with Index 0 gives the display name "1".
		_sceneTriggerMapConfig = sceneTriggerMapConfig ?? new SceneTriggerMapConfig();
		DisplayName = _sceneTriggerMapConfig.DisplayName;

		var groupServices = new BaseGroupVM.GroupServices(
			sceneTriggerMapServices.SchedulerService,
			sceneTriggerMapServices.NetworkService,
			sceneTriggerMapServices.DialogService);

		var levelServices = new BaseLevelVM.LevelServices(
			sceneTriggerMapServices.SchedulerService,
			sceneTriggerMapServices.NetworkService,
			sceneTriggerMapServices.DialogService);

		_triggerGroup = new CbusObservableGroup(networkObservable, applicationTriggerObservable, null, triggerGroupConfig, groupServices);
		_triggerGroup.BindIsModifiedTo(propertyEditor);

		var selectedGroupAddressObservable = this.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress);
		// Re-raising ActionSelectors on every group change keeps the array property in step with
		// the address that GetPropertyVisibility reads.
		selectedGroupAddressObservable.Subscribe(RaiseActionSelectorChanged);

		var selectedGroupObservable = networkObservable
			.TryLatestGroupObservable(applicationTriggerObservable, selectedGroupAddressObservable, sceneTriggerMapServices.NetworkService)
			.WhereNotNull();

		_actionSelectors = new SourceList<SceneTriggerMapObservableLevel>();
		var sceneActionSelectorLevelConfig = new SceneTriggerMapObservableLevel.LevelConfig();
		_actionSelectorsArray = new SceneTriggerMapObservableLevel[16];
		for (var index = 0; index < 16; index++)
		{
			// A for-loop variable is shared by all closures, so each slot captures its own copy
			// for the exclusion query below.
			var currentIndex = index;
			// For this slot, returns the addresses held by every other slot, leaving out NONE, and
			// re-runs whenever any selector's address changes. Example: slot 0 holds 5 and slot 1
			// holds 9, so slot 0 excludes 9 and slot 1 excludes 5.
			var excludedLevelsObservable = _actionSelectors.Connect()
				.AutoRefresh(x => x.SelectedLevelAddress) //I need to refresh this list when an item changes
				.Transform(x => x.SelectedLevelAddress, true) //to hold onto only the already selected levels
				.QueryWhenChanged(levels =>
				{
					// The source list stays empty until the single Edit after the loop, so an
					// out-of-range slot yields no exclusions.
					if (currentIndex >= levels.Count) return Enumerable.Empty<int>(); //keep it smooth at start up when select group is not there

					var currentAddress = levels.ElementAt(currentIndex);
					return levels
						.Where(a => a != currentAddress && a != SceneTriggerMapEntry.NONE);
				});

			// Each slot gets a new config. Only slot 0 has LoadLevelsIfNotLoadedByOwner set. The
			// filter keeps NONE and addresses from 0 to 255, then drops those excluded for this
			// slot.
			sceneActionSelectorLevelConfig = sceneActionSelectorLevelConfig with
			{
				LoadLevelsIfNotLoadedByOwner = currentIndex == 0,
				Filter = o => o
					.Filter(l => l.Address == SceneTriggerMapEntry.NONE/*always show NONE always*/ || (0 <= l.Address && l.Address <= 255))
					.Filter(excludedLevelsObservable.Select(excludedLevels => 
						new Func<Level, bool>(l => !excludedLevels.Any(x => x == l.Address)))),
			};

			_actionSelectorsArray[currentIndex] = new SceneTriggerMapObservableLevel(
				networkObservable,
				applicationTriggerObservable,
				selectedGroupObservable,
				null,
				sceneActionSelectorLevelConfig,
				levelServices);
			_actionSelectorsArray[currentIndex].BindIsModifiedTo(propertyEditor);
		}
		// Adding all sixteen in one edit gives the exclusion queries a complete list in a single
		// change.
		_actionSelectors.Edit(levels =>
		{
			levels.AddRange(_actionSelectorsArray);
		});
	}

	[Display(
		Name = "CDG_Line_Scenes_TriggerGroup",
		Description = "CDG_Line_Scenes_TriggerGroupDescription",
		GroupName = "Category_Dali_Scenes",
		ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor),
		Order = 1)]
	[Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
	public CbusObservableGroup TriggerGroup => _triggerGroup;

	[Display(
		Name = "CDG_Line_Scenes_ActionSelectorIndexed",
		Description = "Category_Dali_Scene",
		GroupName = "CategoryErrorReporting",
		ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor),
		Order = 2)]
	[Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
	[PromoteItems(UseExpandableObjectConverter = false)]
	public SceneTriggerMapObservableLevel[] ActionSelectors => _actionSelectorsArray;

	public override string ToString() => string.Empty;

	private void RaiseActionSelectorChanged(int groupAddress)
	{
		this.RaisePropertyChanged(nameof(ActionSelectors));
	}

	public override bool GetPropertyVisibility(string propertyname)
	{
		switch (propertyname)
		{
			// Action selectors are shown only while the group address is not 255.
			case nameof(ActionSelectors): return TriggerGroup.SelectedGroupAddress != 255;
			default: return base.GetPropertyVisibility(propertyname);
		}
	}

	public static void SerialiseToDaliLineAttributes(SceneTriggerMapSection sceneTriggerMapSection, DaliLineSceneTriggerMapResponse sceneTriggerMap)
	{
		// The group is copied first, then the sixteen slots, using the keys "0" to "15".
		sceneTriggerMap.TriggerGroup = sceneTriggerMapSection.TriggerGroup.SelectedGroupAddress;
		for (var i = 0; i < 16; i++)
		{
			var index = $"{i}";
			var selectedAddress = sceneTriggerMapSection.ActionSelectors[i].SelectedLevelAddress;
			// A NONE slot has its key removed, so a missing key is what means there is no
			// selection.
			if (selectedAddress != SceneTriggerMapEntry.NONE) sceneTriggerMap.ActionSelector[index] = sceneTriggerMapSection.ActionSelectors[i].SelectedLevelAddress;
			else sceneTriggerMap.ActionSelector.Remove(index); //do not store NONE in the ExtParams, simply remove the index
		}
	}

	public static void InitialiseToSceneTriggerMapSection(DaliLineSceneTriggerMapResponse sceneTriggerMap, SceneTriggerMapSection sceneTriggerMapSection)
	{
		// The group is set before the slots are read back from the response.
		sceneTriggerMapSection.TriggerGroup.SelectedGroupAddress = sceneTriggerMap.TriggerGroup;
		for(var i = 0; i < 16; i++)
		{
			var index = $"{i}";
			// A missing key maps back to NONE, matching how serialisation removes it.
			var selectedAddress = sceneTriggerMap.ActionSelector.TryGetValue(index, out var address) ? address : SceneTriggerMapEntry.NONE; 
			sceneTriggerMapSection.ActionSelectors[i].SelectedLevelAddress = selectedAddress;
		}
	}

	public record SceneTriggerMapServices(
		ISchedulerService SchedulerService,
		INetworkService NetworkService,
		IDialogService DialogService);

	public readonly record struct SceneTriggerMapConfig
	{
		public string IndexedDisplayName { get; init; }
		public int Index { get; init; }
		public bool ApplyIndexedFormat { get; init; }

		public SceneTriggerMapConfig()
		{
			IndexedDisplayName = "{0}";
			Index = 0;
			ApplyIndexedFormat = true;
		}

		/// <summary>
		/// With ApplyIndexedFormat the one-based index is inserted: format "Scene {0}" with Index 2
		/// gives "Scene 3". Without it the format string is returned as is.
		/// </summary>
		public string DisplayName => ApplyIndexedFormat ? string.Format(IndexedDisplayName, Index + 1) : IndexedDisplayName;
	}
}
