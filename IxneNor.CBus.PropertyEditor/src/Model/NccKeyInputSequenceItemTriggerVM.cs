/*
 * Edits one trigger step of a key input sequence by pairing a group picker for the trigger
 * application with a level picker that follows whichever group is selected. The constructor builds
 * both pickers from the shared network stream and exposes each through a model provider bound to
 * the parent device. It then loads the stored group address and level into the pickers. Serialise
 * reads the current picker selections back into a new trigger item, so the pickers are the only
 * place this step keeps its values.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

using ReactiveUI;

using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.Core;

using Splat;

namespace IxneNor.CBus.PropertyEditor.Model;

public class NccKeyInputSequenceItemTriggerVM : BaseNccKeyInputSequenceItemVM
{
    public override NccKeyInputSequenceItemType Type => NccKeyInputSequenceItemType.Trigger;

    public bool IsReadOnly { get; set; } = false;

    public NccKeyInputSequenceItemTriggerVM(NccKeyInputSequenceItemTrigger sequenceItem, ValidatableDevice parentDevice, IObservable<Network> networkObservable)
    {
        _parentDevice = parentDevice;
        _networkObservable = networkObservable;

        // The application address is fixed, so this stream emits the trigger application's address
        // once and feeds the application lookup below.
        IObservable<int> applicationAddressObservable = Observable.Return((int)KnownApplication.TRIGGER);

        IObservable<Application?> applicationObservable
            = _networkObservable
            .TryLatestApplicationObservable(applicationAddressObservable, networkService);

        BaseGroupVM.GroupServices groupServices = new(schedulerService, networkService, dialogService)
        {
        };

        CbusObservableGroup.GroupConfig groupConfig = new()
        {
            Sort = CbusObservableGroup.GroupConfig.SortNameAsc,
            AddButtonIsVisible = false,
            EditButtonIsVisible = false
        };

        _triggerGroup = new(_networkObservable, applicationObservable, null, groupConfig, groupServices);

        var triggerGroupAddressObservable
            = _triggerGroup
            .WhenAnyValue(x => x.SelectedGroupAddress);

        // The level picker's group stream comes from the group picker's current selection, so
        // choosing another group changes which group the levels are taken from.
        var triggerGroupObservable
            = _networkObservable
            .TryLatestGroupObservable(applicationObservable, triggerGroupAddressObservable, networkService);

        CbusObservableLevel.LevelConfig levelConfig = new()
        {
            Sort = CbusObservableLevel.LevelConfig.SortNameAsc,
            LoadLevelsIfNotLoadedByOwner = true,
            AddButtonIsVisible = false,
            EditButtonIsVisible = false
        };

        BaseLevelVM.LevelServices levelServices = new(schedulerService, networkService, dialogService);

        _actionSelector = new(_networkObservable, applicationObservable, triggerGroupObservable, null, levelConfig, levelServices);

        _triggerGroupModelProvider = new StaticPropertyModelProvider<BaseGroupVM, ValidatableDevice>(_triggerGroup, _parentDevice);
        _actionSelectorModelProvider = new StaticPropertyModelProvider<BaseLevelVM, ValidatableDevice>(_actionSelector, _parentDevice);

        // The level picker is enabled only while the selected group address is not 255, the
        // address that default trigger items are created with in NccKeyInputSequenceVM. The flag
        // is published on the dispatcher scheduler.
        _actionSelectorIsEnabledHelper = _triggerGroup
            .WhenAnyValue(x => x.SelectedGroupAddress)
            .Select(x => x != 255)
            .ToProperty(this, _ => _.ActionSelectorIsEnabled, scheduler: schedulerService.Dispatcher);

        // The stored values are assigned only after every subscription above exists, so the
        // enabled flag and the level picker's group stream both see the loaded group address.
        _triggerGroup.SelectedGroupAddress = sequenceItem.GroupAddress;
        _actionSelector.SelectedLevelAddress = sequenceItem.Level;
    }

    public override NccKeyInputSequenceItemTrigger Serialise()
    {
        // A fresh item is built on each call from the pickers' current selections, so edits made
        // in the pickers are included.
        return new()
        {
            GroupAddress = this._triggerGroup.SelectedGroupAddress,
            Level = this._actionSelector.SelectedLevelAddress,
        };
    }

    #region VM Properties

    /// <summary>
    /// Field initializers run before the constructor body, which is why these services are already
    /// set when the constructor builds the pickers.
    /// </summary>
    protected readonly Services.INetworkService networkService = Locator.Current.GetService<Services.INetworkService>()!;
    protected readonly Services.IDialogService dialogService = Locator.Current.GetService<Services.IDialogService>()!;

    private readonly CbusObservableGroup _triggerGroup;
    private readonly CbusObservableLevel _actionSelector;

    private readonly IPropertyModelProvider<BaseGroupVM, ValidatableDevice> _triggerGroupModelProvider;
    public IPropertyModelProvider<BaseGroupVM, ValidatableDevice> TriggerGroupModelProvider => _triggerGroupModelProvider;

    private readonly IPropertyModelProvider<BaseLevelVM, ValidatableDevice> _actionSelectorModelProvider;
    public IPropertyModelProvider<BaseLevelVM, ValidatableDevice> ActionSelectorModelProvider => _actionSelectorModelProvider;

    private readonly ObservableAsPropertyHelper<bool> _actionSelectorIsEnabledHelper;
    public bool ActionSelectorIsEnabled => _actionSelectorIsEnabledHelper?.Value ?? false;

    #endregion VM Properties

    private readonly ValidatableDevice _parentDevice;
    private readonly IObservable<Network> _networkObservable;
}
