/*
 * Holds one key input sequence as an ordered list of step view models and supports adding,
 * removing, reordering, retyping, copying and pasting them. Steps live in a source cache keyed by
 * their Index, and a sorted binding mirrors that cache into SequenceItemsCollection for display.
 * The counts of all steps and of checked steps are derived reactively from that collection.
 * Because the key is the index, every operation that changes the order rewrites all indices from
 * zero and rebuilds the cache contents inside one edit, which keeps the keys contiguous and
 * unique. New steps are built either from a stored model item or from per-type defaults, then
 * wrapped in the view model that matches their type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;

using ReactiveUI;

using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;

using Splat;

namespace IxneNor.CBus.PropertyEditor.Model;

public class NccKeyInputSequenceVM : ValidatableModel
{
    public NccKeyInputSequenceVM(
            ValidatableDevice parentDevice,
            IObservable<Network>networkObservable,
            IObservable<IChangeSet<CbusObservableApplication>> applicationsChangeSet,
            SourceCache<KeyValueSelectionPair, int> sequenceStringSourceCache,
            Action<KeyValueSelectionPair> updateAction
        )
    {
        _parentDevice = parentDevice;
        _networkObservable = networkObservable;
        _applicationsChangeSet = applicationsChangeSet;

        // The cache is published sorted by Index into the bound collection. Empty change sets are
        // suppressed, and a change holding more than 25 updates resets the collection instead of
        // applying the updates one by one.
        _sequenceItemsCache
            .Connect(null, true)
            .SortBy(x => x.Index)
            .Bind(out _sequenceItemsCollection, 25)
            .Subscribe();

        _actionsUsedHelper = this
            .WhenAnyValue(x => x.SequenceItemsCollection.Count)
            .ToProperty(this, _ => _.ActionsUsed, scheduler: schedulerService.Dispatcher);

        // Example: three steps give ActionsUsed 3 and the text "3 Actions", while no steps give
        // "Empty".
        _actionsUsedTextHelper = this
            .WhenAnyValue(x => x.ActionsUsed)
            .Select(x => x == 0 ? "Empty" : $"{x} Actions")
            .ToProperty(this, _ => _.ActionsUsedText, scheduler: schedulerService.Dispatcher);

        // AutoRefresh re-runs the count whenever any step's IsChecked changes, not only when steps
        // are added or removed. With two of five steps checked the value is 2.
        _sequenceItemsSelectedCountHelper = SequenceItemsCollection
            .ToObservableChangeSet()
            .AutoRefresh(x => x.IsChecked)
            .QueryWhenChanged(x => x.Count(a => a.IsChecked))
            .ToProperty(this, _ => _.SequenceItemsSelectedCount, scheduler: schedulerService.Dispatcher);

        _sequenceStringSourceCache = sequenceStringSourceCache;
        _cacheUpdateAction = updateAction;
    }

    /// <summary>
    /// Chooses the view model by the stored item's runtime type. Label steps also receive the
    /// shared string cache and its update action. Any other item type throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private BaseNccKeyInputSequenceItemVM CreateNewSequenceItemVM(BaseNccKeyInputSequenceItem sequenceItem)
    {
        var item = sequenceItem switch
        {
            NccKeyInputSequenceItemDelay x => new NccKeyInputSequenceItemDelayVM(x) as BaseNccKeyInputSequenceItemVM,

            NccKeyInputSequenceItemLighting x => new NccKeyInputSequenceItemLightingVM(x, _parentDevice, _networkObservable, _applicationsChangeSet),

            NccKeyInputSequenceItemTrigger x => new NccKeyInputSequenceItemTriggerVM(x, _parentDevice, _networkObservable),

            NccKeyInputSequenceItemEnable x => new NccKeyInputSequenceItemEnableVM(x, _parentDevice, _networkObservable),

            NccKeyInputSequenceItemSecurity x => new NccKeyInputSequenceItemSecurityVM(x),

            NccKeyInputSequenceItemLightingLabel x => new NccKeyInputSequenceItemLightingLabelVM(x, _parentDevice, _networkObservable, _applicationsChangeSet, _sequenceStringSourceCache, _cacheUpdateAction),

            NccKeyInputSequenceItemSceneTriggerLabel x => new NccKeyInputSequenceItemSceneTriggerLabelVM(x, _parentDevice, _networkObservable, _sequenceStringSourceCache, _cacheUpdateAction),

            _ => throw new ArgumentOutOfRangeException(nameof(sequenceItem))
        };

        return item;
    }

    public void AddSequenceItem(BaseNccKeyInputSequenceItem sequenceItem, bool isChecked)
    {
        var itemVM = CreateNewSequenceItemVM(sequenceItem);
        // The new step is keyed by the current count. That key is free only because the other
        // operations keep the indices 0..n-1 contiguous. With four steps, the new one gets index 4
        // and goes to the end, whereas a taken key would make AddOrUpdate replace that step.
        itemVM.Index = this._sequenceItemsCache.Count;
        itemVM.IsChecked = isChecked;
        this._sequenceItemsCache.AddOrUpdate(itemVM);
    }

    private static BaseNccKeyInputSequenceItem CreateDefaultSequenceItemFromType(NccKeyInputSequenceItemType sequenceItemType)
    {
        // Each type starts from fixed values, and every type that carries a group address starts
        // it at 255. Unknown types throw.
        BaseNccKeyInputSequenceItem item = sequenceItemType switch
        {
            NccKeyInputSequenceItemType.Delay => new NccKeyInputSequenceItemDelay()
            {
                Delay = 2
            },

            NccKeyInputSequenceItemType.Lighting => new NccKeyInputSequenceItemLighting()
            {
                ApplicationIndex = 1,
                RampRate = 0,
                GroupAddress = 255,
                Level = 0
            },

            NccKeyInputSequenceItemType.Trigger => new NccKeyInputSequenceItemTrigger()
            {
                GroupAddress = 255,
                Level = 0
            },

            NccKeyInputSequenceItemType.Enable => new NccKeyInputSequenceItemEnable()
            {
                GroupAddress = 255,
                Level = 0
            },

            NccKeyInputSequenceItemType.Security => new NccKeyInputSequenceItemSecurity()
            {
                ArmMode = 0
            },

            NccKeyInputSequenceItemType.LightingLabel => new NccKeyInputSequenceItemLightingLabel()
            {
                ApplicationIndex = 1,
                Variant = 0,
                LabelIndex = 0,
                GroupAddress = 255,
                Language = 0
            },

            NccKeyInputSequenceItemType.SceneTriggerLabel => new NccKeyInputSequenceItemSceneTriggerLabel()
            {
                Variant = 0,
                LabelIndex = 0,
                GroupAddress = 255,
                Level = 0,
                Language = 0
            },

            _ => throw new ArgumentOutOfRangeException(nameof(sequenceItemType))
        };

        return item;
    }

    public void AddDefaultSequenceItem(NccKeyInputSequenceItemType sequenceItemType, bool isChecked)
    {
        var sequenceItem = CreateDefaultSequenceItemFromType(sequenceItemType);
        AddSequenceItem(sequenceItem, isChecked);
    }

    public void RemoveSequenceItems(IEnumerable<int> indexList)
    {
        // Removing keys leaves gaps, for example 0, 2, 3 after removing 1. The remaining steps are
        // therefore renumbered to 0, 1, 2, which keeps the next index used by AddSequenceItem
        // free.
        this._sequenceItemsCache.RemoveKeys(indexList);
        ReorderSequenceItems();
    }

    private void ReorderSequenceItems()
    {
        this._sequenceItemsCache.Edit(x

            => {
                var sortedItems
                    = x.Items
                    .OrderBy(e => e.Index)
                    .ToList();

                var newIndex = 0;

                foreach (var item in sortedItems)
                {
                    item.Index = newIndex++;
                }

                // The cache does not rekey an item when its Index property changes, so the items
                // are cleared and re-added to store them under their new keys. Doing this inside
                // Edit publishes a single change set.
                x.Clear();
                x.AddOrUpdate(sortedItems);
            }

        );
    }

    public void MoveSequenceItems((int srcIndex, int newIndex) args)
    {
        this._sequenceItemsCache.Edit(x
            => {
                var sortedItems
                    = x.Items
                    .OrderBy(e => e.Index)
                    .ToList();

                // The target position is clamped to 0..Count, where Count means after the last
                // step.
                if (args.newIndex > sortedItems.Count)
                {
                    args.newIndex = sortedItems.Count;
                }

                else if (args.newIndex < 0)
                {
                    args.newIndex = 0;
                }

                // newIndex is a position in the list before the step is removed. When the step
                // moves down, removing it shifts later positions up by one, so it is inserted at
                // newIndex - 1. With five steps, moving 1 to 3 puts it at position 2, just before
                // the step that was at 3. Moving 3 to 1 inserts it at 1, and moving 1 to 5 places
                // it at the end.
                var insertAfter = args.srcIndex >= args.newIndex;

                var item = sortedItems[args.srcIndex];

                sortedItems.Remove(item);

                if (insertAfter)
                {
                    sortedItems.Insert(args.newIndex, item);
                }

                else
                {
                    sortedItems.Insert(args.newIndex - 1, item);
                }

                // The steps are renumbered in their new list order, then the cache is rebuilt the
                // same way as in ReorderSequenceItems.
                var newIndex = 0;

                foreach (var sortedItem in sortedItems)
                {
                    sortedItem.Index = newIndex++;
                }

                x.Clear();
                x.AddOrUpdate(sortedItems);
            }
        );
    }

    public void ChangeTypeSequenceItem((int srcIndex, NccKeyInputSequenceItemType newType) args)
    {
        this._sequenceItemsCache.Edit(x
            => {
                // Lookup is by key, which equals the step's Index. A missing key or an unchanged
                // type is logged as a warning and leaves the cache untouched.
                var item = x.Lookup(args.srcIndex);
                if (!item.HasValue)
                {
                    this.Log.Warn($"skipped: srcIndex not found {args.srcIndex}");
                    return;
                }
                if (item.Value.Type == args.newType)
                {
                    this.Log.Warn($"skipped: same newType {args.newType}");
                    return;
                }
                x.RemoveKey(args.srcIndex);
                var sequenceItem = CreateDefaultSequenceItemFromType(args.newType);
                var itemVM = CreateNewSequenceItemVM(sequenceItem);
                // The replacement is a default step of the new type that keeps the old position
                // and checked state, so the indices stay contiguous without renumbering.
                itemVM.Index = item.Value.Index;
                itemVM.IsChecked = item.Value.IsChecked;
                x.AddOrUpdate(itemVM);
            }
        );
    }

    public void ClearAllSequenceItems()
    {
        // Clearing needs no renumbering, and the next added step gets index 0.
        this._sequenceItemsCache.Clear();
    }

    public IEnumerable<BaseNccKeyInputSequenceItem> CreateCopyAllSequenceItems()
    {
        // ToList snapshots the cached steps, but Serialise runs only when the caller enumerates
        // the result, and it runs in Index order.
        return _sequenceItemsCache.Items
            .ToList()
            .OrderBy(x => x.Index)
            .Select(x => x.Serialise());
    }

    public void PasteAllSequenceItems(IEnumerable<BaseNccKeyInputSequenceItem> sequenceItems)
    {
        // Pasted steps are appended after the existing ones in the order given, and each is added
        // as checked.
        foreach (var item in sequenceItems)
        {
            AddSequenceItem(item, true);
        }
    }

    #region VM Properties

    public int Index { get; init; }

    /// <summary>
    /// One-based number for this sequence, so Index 0 shows as 1.
    /// </summary>
    public int Number => Index + 1;

    private readonly ObservableAsPropertyHelper<int> _actionsUsedHelper;
    public int ActionsUsed => _actionsUsedHelper?.Value ?? 0;

    private readonly ObservableAsPropertyHelper<string> _actionsUsedTextHelper;
    public string ActionsUsedText => _actionsUsedTextHelper?.Value ?? string.Empty;

    private string _label = string.Empty;
    public string Label
    {
        get => _label;
        set => this.RaiseAndSetIfChanged(ref _label, value);
    }

    private int _groupAddress = 255;
    public int GroupAddress
    {
        get => _groupAddress;
        set => this.RaiseAndSetIfChanged(ref _groupAddress, value);
    }

    private int _actionSelectorValue = 0;
    public int ActionSelectorValue
    {
        get => _actionSelectorValue;
        set => this.RaiseAndSetIfChanged(ref _actionSelectorValue, value);
    }

    /// <summary>
    /// Keyed by Index, so each position holds at most one step.
    /// </summary>
    private readonly SourceCache<BaseNccKeyInputSequenceItemVM, int> _sequenceItemsCache = new(x => x.Index);
    private readonly ReadOnlyObservableCollection<BaseNccKeyInputSequenceItemVM> _sequenceItemsCollection;
    public ReadOnlyObservableCollection<BaseNccKeyInputSequenceItemVM> SequenceItemsCollection => _sequenceItemsCollection;

    private readonly ObservableAsPropertyHelper<int> _sequenceItemsSelectedCountHelper;
    public int SequenceItemsSelectedCount => _sequenceItemsSelectedCountHelper?.Value ?? 0;

    #endregion VM Properties

    private readonly ValidatableDevice _parentDevice;
    private readonly IObservable<Network>_networkObservable;
    private readonly IObservable<IChangeSet<CbusObservableApplication>> _applicationsChangeSet;

    private readonly SourceCache<KeyValueSelectionPair, int> _sequenceStringSourceCache;
    private Action<KeyValueSelectionPair> _cacheUpdateAction;

    /// <summary>
    /// Field initializers run before the constructor body, so the scheduler is ready for the
    /// ToProperty calls made there.
    /// </summary>
    private readonly ISchedulerService schedulerService = Locator.Current.GetService<ISchedulerService>()!;
}
