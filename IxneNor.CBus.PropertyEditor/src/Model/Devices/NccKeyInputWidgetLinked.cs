/*
 * Models a "linked" key-input widget for the property grid and converts its settings to and from
 * an integer bucket array. InitialiseFromBucket loads the bucket and SerialiseToBucket writes it
 * back, and the two must stay mirror images. Slots 0 and 1 are shared: LinkedAction decides
 * whether they hold the Group/PresetLevel pair, the TriggerGroup/ActionSelector pair or the
 * EnableGroup/EnableValue pair. Reactive subscriptions in the constructor keep the control-widget
 * choice, the selector lists and the grid's visibility in step. Changing Group's application index
 * can copy a missing group into the new application after the user agrees.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Interfaces;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using Splat;
using static IxneNor.CBus.Language.PropertyEditor;
using ActiproPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;
using CbusLevel = IxneNor.CBus.Models.Level;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

/// <summary>
/// It implements IGroupWidgetProperty, IRampRateWidgetProperty and IPresetLevelWidgetProperty,
/// which are the same interfaces InitializeFromWidget tests on an old widget when copying values
/// across.
/// </summary>
public class NccKeyInputWidgetLinked
    : BaseNccKeyInputWidget,
    ITimerStepperControlOptions,
    ILevelSliderOptions,
    IGroupWidgetProperty,
    IRampRateWidgetProperty,
    IPresetLevelWidgetProperty
{
    /// <summary>
    /// The constructor resolves these once from the Splat locator and shares them with the paste
    /// handler and with the group and level selector helpers.
    /// </summary>
    private readonly INetworkService networkService;
    private readonly IDialogService dialogService;
    private readonly ISchedulerService schedulerService;

    // bits 207-202
    private CbusObservableApplicationGroup group;

    // bits 201-196
    private int presetLevel;

    // bits 191-188 ; bit 187
    private int rampRate;

    // bits 186-171
    private TimeSpan timerValueDuration;

    // bits 169-162 (thincontroller) ; bits 169-160 (ledtouch)
    private int expiryLevel;

    // bits 158-155
    private int expiryRampRate;

    // bits 154-147
    private int _widgetIndexSelected;
    /// <summary>
    /// Cached type of the selected control widget. It is recomputed together with _controlwidget
    /// whenever the cache, the key section or the candidate list changes, and falls back to the
    /// enum's zero value when no widget has the selected index.
    /// </summary>
    private NccKeyInputWidgetType _widgetTypeSelected;
    /// <summary>
    /// The entry in _widgets whose WidgetIndex equals _widgetIndexSelected, or null when none
    /// matches.
    /// </summary>
    private BaseNccKeyInputWidget _controlwidget;

    // bits 135-133
    private int linkedevent;

    // bits 131-129
    private int linkedaction;

    // bits 127-120 (ledtouch) ; bit 127-120 (thincontroller)
    private CbusObservableGroup triggergroup;

    // bits 119-112 (ledtouch) ; bit 119-112 (thincontroller)
    private CbusObservableLevel actionselector;

    // bits 111-104 ; bits 103-96
    private CbusObservableGroup enablegroup;

    // bits 95-88
    private CbusObservableLevel enablevalue;

    /// <summary>
    /// Set only when the parent object implements INccKeyInputWidgetParent. DisableLinkedWidget
    /// reads and writes the parent's EnableLinkedWidgets through it, so that flag lives on the
    /// parent and not on this widget.
    /// </summary>
    private INccKeyInputWidgetParent _widgetParent;

    /// <summary>
    /// Key section handed in by UpdateWidget. UpdateWidgetItems builds the control-widget choices
    /// from its widgets.
    /// </summary>
    private NccKeyInputWidgetKeySection _currentkey;

    public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.Linked;

    /// <summary>
    /// No key functions are offered, and GetPropertyVisibility also hides KeyFunction and
    /// RestoreLevel.
    /// </summary>
    public override ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => new(new NccKeyInputWidgetCustomFunctionType[] { });

    /// <summary>
    /// KeySectionRefreshTriggeredHandler replaces _keysection as a whole. The constructor's Bind on
    /// the dispatcher keeps _widgets in step with the widget cache.
    /// </summary>
    private DynamicData.Binding.ObservableCollectionExtended<NccKeyInputWidgetKeySection> _keysection = new();
    private DynamicData.Binding.ObservableCollectionExtended<BaseNccKeyInputWidget> _widgets = new();
    /// <summary>
    /// Combo-box item lists that GetStandardValuesForProperty returns. The constructor fills them
    /// once.
    /// </summary>
    private readonly DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> expiryLevels = new();
    private readonly DynamicData.Binding.ObservableCollectionExtended<KeyValueSelectionPair> rampRates = new();
    /// <summary>
    /// Candidate control widgets. UpdateWidgetItems replaces this list, and
    /// KeySectionRefreshTriggeredHandler seeds it with one entry while it is empty.
    /// </summary>
    private List<KeyValueSelectionPair> _widgetIndexItems = new();
    private readonly List<NccKeyInputWidgetTypeKeyValueSelectionPair> _widgetTypeItems = new();
    private readonly List<KeyValueSelectionPair> _linkedEventTypeItems = new();
    private readonly List<KeyValueSelectionPair> _linkedActionTypeItems = new();
    /// <summary>
    /// Gates editing of WidgetIndexSelected through GetPropertyEnabled. InitializeFromWidget turns
    /// it on, and any assignment to WidgetIndexSelected turns it off again.
    /// </summary>
    private bool controlwidgetselectionenabled = false;
    private int _linkedKeyIndex = -1;

    /// <summary>
    /// The child selectors are created before the WhenAnyValue calls that go through TriggerGroup
    /// and EnableGroup, because those calls dereference the fields directly. The combo lists are
    /// built after all subscriptions are in place.
    /// </summary>
    public NccKeyInputWidgetLinked(int widgetIndex,
        BasePropertyEditorObject parentObject,
        IObservableCache<BaseNccKeyInputWidget, int> widgetCache,
        IObservable<IChangeSet<CbusObservableApplication>> applications,
        IObservable<Network> networkObservable)
        : base(widgetIndex, parentObject)
    {
        networkService = Locator.Current.GetService<INetworkService>();
        dialogService = Locator.Current.GetService<IDialogService>();
        schedulerService = Locator.Current.GetService<ISchedulerService>();

        PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);

        // Each cache change set is marshalled to the dispatcher and mirrored into _widgets. The
        // selected control widget and its type are then resolved again, so a widget that is added,
        // removed or retyped elsewhere shows up in WidgetTypeSelected.
        widgetCache.Connect()
            .ObserveOn(schedulerService.Dispatcher)
            .Bind(_widgets)
            .Subscribe(_ =>
            {
                _controlwidget = _widgets.FirstOrDefault(x => x.WidgetIndex == _widgetIndexSelected);
                _widgetTypeSelected = _controlwidget?.ClassWidgetType ?? 0;
                this.RaisePropertyChanged(nameof(WidgetIndexSelected));
                this.RaisePropertyChanged(nameof(WidgetTypeSelected));
            });

        if (parentObject is INccKeyInputWidgetParent widgetparent)
        {
            _widgetParent = widgetparent;
            _widgetParent.KeySectionRefreshTriggered += KeySectionRefreshTriggeredHandler;
            // Emits when either the parent's EnableLinkedWidgets flag or the profile enable group
            // address changes.
            _widgetParent.WhenAnyValue(x => x.EnableLinkedWidgets,
                    x => x.ProfileEnableGroupSection.ProfileEnableGroup.SelectedGroupAddress)
                .ObserveOn(schedulerService.Dispatcher)
                .Subscribe(x =>
                {
                    if (!IsInitialising)
                    {
                        // Outside initialisation, an enable group of 255 (unassigned) forces
                        // DisableLinkedWidget to false, which sets the parent's
                        // EnableLinkedWidgets to true. GetPropertyEnabled also greys out the
                        // checkbox in that state, so the link cannot stay disabled without an
                        // enable group.
                        if (x.Item2 == 255)
                        {
                            DisableLinkedWidget = false;
                        }
                    }

                    // This is raised on every emission, including during initialisation, so the
                    // grid re-reads the value held by the parent.
                    this.RaisePropertyChanged(nameof(DisableLinkedWidget));
                });
        }

        // Group holds both an application index and a group address. BindIsModifiedTo reports its
        // edits as modifications of this widget, and the trigger and enable selectors are wired
        // the same way below.
        group = new CbusObservableApplicationGroup(networkObservable, applications, schedulerService, networkService, dialogService);
        group.BindIsModifiedTo(this);
        // Buffer(2, 1) pairs each application index with the one before it. For example, a change
        // from 1 to 3 emits [1, 3], which OnApplicationIndexChanged receives as previous and
        // current. The initial value produces nothing until the first change arrives.
        group.WhenAnyValue(x => x.ApplicationIndex)
            .Buffer(2, 1)
            .Subscribe(bfr => OnApplicationIndexChanged(bfr[0], bfr[1]));

        var groupserviceoptions = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);
        var levelserviceoptions = new BaseLevelVM.LevelServices(schedulerService, networkService, dialogService);

        // Both group pickers share one name-sorted config, and both level pickers share another.
        var groupconfig = new CbusObservableGroup.GroupConfig
        {
            Sort = CbusObservableGroup.GroupConfig.SortNameAsc
        };

        var levelconfig = new CbusObservableLevel.LevelConfig
        {
            Sort = CbusObservableLevel.LevelConfig.SortNameAsc
        };

        // The fixed application address 202 is wrapped as an observable and resolved against the
        // latest network. TriggerGroup and ActionSelector both draw their lists from that
        // application.
        var triggerlightngapp = Observable.Return(202);
        var triggerApplicationObservable = CbusObservableHelper.TryLatestApplicationObservable(networkObservable, triggerlightngapp, networkService);
        // Address 203 is resolved the same way and feeds EnableGroup and EnableValue.
        var actionlightngapp = Observable.Return(203);
        var actionApplicationObservable = CbusObservableHelper.TryLatestApplicationObservable(networkObservable, actionlightngapp, networkService);

        triggergroup = new CbusObservableGroup(networkObservable, triggerApplicationObservable, config: groupconfig, services: groupserviceoptions);
        triggergroup.BindIsModifiedTo(this);
        // ActionSelector's levels follow the group chosen in TriggerGroup. The selected-address
        // stream is turned into the matching group observable before the level selector is built
        // from it.
        var triggerGroupAddressObservable = this.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress);
        var actiongroupobservable = CbusObservableHelper.TryLatestGroupObservable(networkObservable, triggerApplicationObservable, triggerGroupAddressObservable, networkService);

        actionselector = new CbusObservableLevel(networkObservable, triggerApplicationObservable, actiongroupobservable, config: levelconfig, services: levelserviceoptions);
        actionselector.BindIsModifiedTo(this);

        enablegroup = new CbusObservableGroup(networkObservable, actionApplicationObservable, config: groupconfig, services: groupserviceoptions);
        enablegroup.BindIsModifiedTo(this);
        // Same chaining as the trigger pair: EnableValue lists the levels of whichever group
        // EnableGroup selects.
        var enableGroupAddressObservable = this.WhenAnyValue(x => x.EnableGroup.SelectedGroupAddress);
        var enablegroupobservable = CbusObservableHelper.TryLatestGroupObservable(networkObservable, actionApplicationObservable, enableGroupAddressObservable, networkService);

        enablevalue = new CbusObservableLevel(networkObservable, actionApplicationObservable, enablegroupobservable, config: levelconfig, services: levelserviceoptions);
        enablevalue.BindIsModifiedTo(this);

        // When LinkedAction selection changes, we need to clear out the virtuals.
        // We also need to show the fields for the selected LinkedAction (handled in GetPropertyVisibility)
        this.WhenAnyValue(x => x.LinkedAction)
            .Subscribe(_ =>
            {
                // Every property whose visibility depends on LinkedAction is re-announced so the
                // grid queries GetPropertyVisibility again. A new action-dependent property needs
                // adding to this list as well.
                this.RaisePropertyChanged(nameof(Group));
                this.RaisePropertyChanged(nameof(RampRate));
                this.RaisePropertyChanged(nameof(PresetLevel));
                this.RaisePropertyChanged(nameof(TimerValueDuration));
                this.RaisePropertyChanged(nameof(ExpiryLevel));
                this.RaisePropertyChanged(nameof(ExpiryRampRate));
                this.RaisePropertyChanged(nameof(TriggerGroup));
                this.RaisePropertyChanged(nameof(ActionSelector));
                this.RaisePropertyChanged(nameof(EnableGroup));
                this.RaisePropertyChanged(nameof(EnableValue));
            });

        // A new trigger group changes ActionSelector's enabled state in GetPropertyEnabled and the
        // levels it lists, so its notification is re-raised. EnableValue gets the same treatment
        // when EnableGroup changes.
        this.TriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(ActionSelector)));
        this.EnableGroup
            .WhenAnyValue(x => x.SelectedGroupAddress)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(EnableValue)));

        // Builds the expiry-level and ramp-rate lists that GetStandardValuesForProperty serves.
        InitialiseExpiryLevels();

        InitialiseRampRates();

        // Adds one combo entry per enum value, in enum order, with display text from
        // NccKeyInputWidgetConstants. The linked event and linked action lists below are built the
        // same way but store the value as an int to match LinkedEvent and LinkedAction.
        _widgetTypeItems.Clear();
        var widgettypes = Enum.GetValues<NccKeyInputWidgetType>();
        foreach (var widgettype in widgettypes)
        {
            var widgetdisplay = NccKeyInputWidgetConstants.ToDisplayNccKeyInputWidgetType(widgettype);
            _widgetTypeItems.Add(new NccKeyInputWidgetTypeKeyValueSelectionPair { SelectedValue = widgettype, DisplayValue = widgetdisplay });
        }

        _linkedEventTypeItems.Clear();
        var lineventtypes = Enum.GetValues<NccKeyInputLinkedEventType>();
        foreach (var lineventtype in lineventtypes)
        {
            var linkeventdisplay = NccKeyInputWidgetConstants.ToDisplayNccKeyInputLinkedEventType(lineventtype);
            _linkedEventTypeItems.Add(new KeyValueSelectionPair { SelectedValue = (int)lineventtype, DisplayValue = linkeventdisplay });
        }

        _linkedActionTypeItems.Clear();
        var linkactiontypes = Enum.GetValues<NccKeyInputLinkedActionType>();
        foreach (var linkactiontype in linkactiontypes)
        {
            var linkactiondisplay = NccKeyInputWidgetConstants.ToDisplayNccKeyInputLinkedActionType(linkactiontype);
            _linkedActionTypeItems.Add(new KeyValueSelectionPair { SelectedValue = (int)linkactiontype, DisplayValue = linkactiondisplay });
        }

        // NetworkAddress and CurrentProjectName follow the parent. OnApplicationIndexChanged uses
        // both for application lookups and for the group paste.
        parentObject.WhenAnyValue(x => x.NetworkAddress)
            .BindTo(this, x => x.NetworkAddress);

        parentObject.WhenAnyValue(x => x.CurrentProjectName)
            .BindTo(this, x => x.CurrentProjectName);
    }

    /// <summary>
    /// Holds a widget index on the same key, picked from _widgetIndexItems and written to
    /// bucket[6]. The setter raises no notification and does not refresh _controlwidget. It locks
    /// further selection and asks the parent to refresh key assignments. The notifications for this
    /// property are raised by KeySectionRefreshTriggeredHandler and UpdateWidgetItems.
    /// </summary>
    [Browsable(true)]
    [Editor(typeof(NccKeyInputLinkedWidgetEditor), typeof(ActiproPropertyEditor))]
    [Display(Name = nameof(WidgetType_ControlWidget), Description = nameof(WidgetType_ControlWidget), GroupName = nameof(CategoryKeys), ResourceType = typeof(Language.PropertyEditor), Order = 1)]
    public int WidgetIndexSelected
    {
        get => _widgetIndexSelected;
        set
        {
            _widgetIndexSelected = value;
            controlwidgetselectionenabled = false;
            _widgetParent.RefreshKeyWidgetAssignements();
        }
    }

    /// <summary>
    /// Hidden from the grid. It is set internally from the control widget's ClassWidgetType, or the
    /// enum's zero value when there is none.
    /// </summary>
    [Browsable(false)]
    public NccKeyInputWidgetType WidgetTypeSelected
    {
        get => _widgetTypeSelected;
        set => this.RaiseAndSetIfChanged(ref _widgetTypeSelected, value);
    }

    [Browsable(false)]
    public ReadOnlyCollection<NccKeyInputWidgetTypeKeyValueSelectionPair> WidgetTypeItems => new(_widgetTypeItems);

    /// <summary>
    /// Created in the constructor. OnApplicationIndexChanged uses it to paste a missing group into
    /// the newly chosen application.
    /// </summary>
    [Browsable(false)]
    public PEPasteHandler PasteHandler { get; private set; }

    /// <summary>
    /// InitialiseFromBucket reads this from bits 5-7 of bucket[8], giving 0 to 7, and the value
    /// indexes _linkedEventTypeItems.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_LinkedEvent), Description = nameof(WidgetType_LinkedEvent), ResourceType = typeof(Language.PropertyEditor), Order = 2)]
    [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
    public int LinkedEvent { get => linkedevent; set => this.SetPropertyIfChanged(ref linkedevent, value); }

    /// <summary>
    /// Read from bits 2-4 of bucket[8] (0 to 7) and cast to NccKeyInputLinkedActionType. It decides
    /// which selector pair owns bucket slots 0 and 1 and which fields the grid shows.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_LinkedAction), Description = nameof(WidgetType_LinkedAction), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
    [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
    public int LinkedAction { get => linkedaction; set => this.SetPropertyIfChanged(ref linkedaction, value); }

    /// <summary>
    /// Used for every linked action except TriggerAction and TriggerToggle. Its application index
    /// is stored in the low two bits of bucket[8] as the index minus one.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_Group), Description = nameof(WidgetType_Group), ResourceType = typeof(Language.PropertyEditor), Order = 4)]
    [Editor(typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproPropertyEditor))]
    public CbusObservableApplicationGroup Group { get => group; set => this.SetPropertyIfChanged(ref group, value); }

    /// <summary>
    /// Written to bucket[1] only for non-trigger actions. For the two trigger actions that slot
    /// carries the ActionSelector or EnableValue level instead.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_Level), Description = nameof(WidgetType_Level), ResourceType = typeof(Language.PropertyEditor), Order = 5)]
    [Editor(typeof(LevelSliderCustomEditor), typeof(ActiproPropertyEditor))]
    public int PresetLevel { get => presetLevel; set => this.SetPropertyIfChanged(ref presetLevel, value); }

    /// <summary>
    /// Low nibble of bucket[7]. Values 0-15 index the rampRates list; for example, 10 shows as "3
    /// minutes".
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_RampRate), Description = nameof(WidgetType_RampRate), ResourceType = typeof(Language.PropertyEditor), Order = 6)]
    [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
    public int RampRate { get => rampRate; set => this.SetPropertyIfChanged(ref rampRate, value); }

    /// <summary>
    /// Stored as whole seconds, with the low byte in bucket[2] and the high byte in bucket[3]. The
    /// int cast in SerialiseToBucket drops fractional seconds.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_Duration), Description = nameof(WidgetType_Duration), ResourceType = typeof(Language.PropertyEditor), Order = 7)]
    [Editor(typeof(TimeStepperHourPropertyEditor), typeof(ActiproPropertyEditor))]
    public TimeSpan TimerValueDuration
    {
        get => timerValueDuration;
        set => this.SetPropertyIfChanged(ref timerValueDuration, value);
    }

    /// <summary>
    /// -1 is the first expiryLevels entry ("return to previous level"). InitialiseFromBucket passes
    /// other loaded values through DaliLevelHelper.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_ExpiryLevel), Description = nameof(WidgetType_ExpiryLevel), ResourceType = typeof(Language.PropertyEditor), Order = 8)]
    [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
    public int ExpiryLevel { get => expiryLevel; set => this.SetPropertyIfChanged(ref expiryLevel, value); }

    /// <summary>
    /// High nibble of bucket[7]. It shares the rampRates list with RampRate.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_ExpiryRampRate), Description = nameof(WidgetType_ExpiryRampRate), ResourceType = typeof(Language.PropertyEditor), Order = 9)]
    [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
    public int ExpiryRampRate { get => expiryRampRate; set => this.SetPropertyIfChanged(ref expiryRampRate, value); }

    /// <summary>
    /// Each read wraps whatever list is current at that moment. A wrapper taken earlier keeps
    /// pointing at the old list after UpdateWidgetItems replaces it.
    /// </summary>
    [Browsable(false)]
    public ReadOnlyCollection<KeyValueSelectionPair> WidgetIndexItems => new(_widgetIndexItems);

    /// <summary>
    /// Visible only for TriggerAction. In that case its address goes to bucket[0] and
    /// ActionSelector's level goes to bucket[1].
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_TriggerGroup), Description = nameof(WidgetType_TriggerGroup), ResourceType = typeof(Language.PropertyEditor), Order = 11)]
    [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproPropertyEditor))]
    public CbusObservableGroup TriggerGroup => triggergroup;

    /// <summary>
    /// Enabled only while TriggerGroup has an address other than 255.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_ActionSelector), Description = nameof(WidgetType_ActionSelector), ResourceType = typeof(Language.PropertyEditor), Order = 12)]
    [Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproPropertyEditor))]
    public CbusObservableLevel ActionSelector => actionselector;

    /// <summary>
    /// Visible only for TriggerToggle. In that case its address and EnableValue's level occupy
    /// bucket[0] and bucket[1].
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_EnableGroup), Description = nameof(WidgetType_EnableGroup), ResourceType = typeof(Language.PropertyEditor), Order = 11)]
    [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproPropertyEditor))]
    public CbusObservableGroup EnableGroup => enablegroup;

    /// <summary>
    /// Enabled only while EnableGroup has an address other than 255.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_EnableValue), Description = nameof(WidgetType_EnableValue), ResourceType = typeof(Language.PropertyEditor), Order = 12)]
    [Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproPropertyEditor))]
    public CbusObservableLevel EnableValue => enablevalue;

    /// <summary>
    /// An inverted view of the parent's EnableLinkedWidgets with no local storage. Every instance
    /// under the same parent therefore shows the same value.
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(WidgetType_DisableLinkInThisProfile), Description = nameof(WidgetType_DisableLinkInThisProfile), ResourceType = typeof(Language.PropertyEditor), Order = 13)]
    [Info(typeof(Language.PropertyEditor), nameof(WidgetType_DisableLinkInThisProfileInfo))]
    public bool DisableLinkedWidget { get => !_widgetParent.EnableLinkedWidgets; set => _widgetParent.EnableLinkedWidgets = !value; }

    /// <summary>
    /// 18:12:14 equals 65,534 seconds (18×3600 + 12×60 + 14), the largest duration
    /// InitialiseFromBucket accepts from its two bytes. Other option names get no limit.
    /// </summary>
    TimeSpan? ITimerStepperControlOptions.Maximum(string timerStepperOptionName) => timerStepperOptionName switch
    {
        nameof(TimerValueDuration) => new TimeSpan(18, 12, 14),
        _ => null
    };

    TimeSpan? ITimerStepperControlOptions.Minimum(string timerStepperOptionName) => timerStepperOptionName switch
    {
        nameof(TimerValueDuration) => TimeSpan.Zero,
        _ => null
    };

    /// <summary>
    /// Runs for each (previous, current) application index pair of Group. When the selected group
    /// address is absent from the new application, it either unassigns the group or, if the user
    /// agrees, pastes that group from the previous application and then checks again.
    /// </summary>
    private async void OnApplicationIndexChanged(int previousAppIndex, int currentAppIndex)
    {
        // Returns early while loading code has Group.IsInitialising set, so loading a bucket or
        // converting a widget never prompts the user.
        if (Group.IsInitialising)
        {
            return;
        }
        try
        {
        // Looks up both indexes in Group's item source to get application addresses. If either
        // index is missing there, the check ends without changing anything.
        var previouseAppAddress = Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(previousAppIndex))?.Address;
        var currentAppAddress = Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(currentAppIndex))?.Address;

        if (!previouseAppAddress.HasValue || !currentAppAddress.HasValue)
        {
            return;
        }

        if (Group.SelectedGroupAddress == 255)
        {
            // Do not check when group is set to unassigned
            return;
        }

        // If either application cannot be found on the network, there is nothing to compare or
        // copy, so the group is set to 255 (unassigned).
        var previousApplication = networkService.LookupApplication(NetworkAddress, Convert.ToInt32(previouseAppAddress));

        if (previousApplication is null)
        {
            Group.SelectedGroupAddress = 255;
            return;
        }

        var newApplication = networkService.LookupApplication(NetworkAddress, currentAppAddress.Value);

        if (newApplication is null)
        {
            Group.SelectedGroupAddress = 255;
            return;
        }

        // Checks the new application's cached groups, matching by address only.
        var isGroupAvailableInCurrentSelectedApplication = newApplication.ObservableGroupsCache.Items.Any(group => group.Address.Equals(Group.SelectedGroupAddress));

        if (!isGroupAvailableInCurrentSelectedApplication)
        {
            // Awaits a Yes/No dialog. Any result other than Yes unassigns the group.
            var usersChoice = await IsUserWillingToCreateGroup(newApplication.Name);

            if (!usersChoice)
            {
                Group.SelectedGroupAddress = 255;
                return;
            }

            // Only the currently selected address is copied. The paste data describes that group
            // in the previous application for the current project and network, and it is pasted
            // into the new application.
            var missingGroups = new[] { Group.SelectedGroupAddress };

            var pastedata = new CommissionPaste(
                    copysource: CBusDataFactory.CreateGroupsDataObject(
                        CurrentProjectName,
                        NetworkAddress,
                        previousApplication.Address,
                        missingGroups.ToList()));
            // ConfigureAwait(true) keeps the continuations on the captured context, which is where
            // Group's properties are set afterwards.
            await PasteHandler.PasteGroupsForPEApplicationChange(NetworkAddress, newApplication.Address, 0..(byte.MaxValue - 1), pastedata).ConfigureAwait(true);

            // Fetches the new application's groups again to learn whether the paste created the
            // address, then reduces missingGroups to those still absent.
            var groupsInCurrentSelectedApplication = await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, newApplication.Address, missingGroups).ConfigureAwait(true);

            missingGroups = missingGroups
                .Where(x => !groupsInCurrentSelectedApplication
                    .Select(g => g.Address)
                    .Contains(x))
                .ToArray();

            // Once the group exists, the unchanged address is re-announced so bound editors read
            // it again after the paste.
            if (!missingGroups.Contains(Group.SelectedGroupAddress))
            {
                Group.RaisePropertyChanged(nameof(Group.SelectedGroupAddress));
            }

            // A final check against the freshly fetched groups. If the group is still absent
            // there, the selection is unassigned rather than left pointing at nothing.
            if (missingGroups.Contains(Group.SelectedGroupAddress))
                Group.SelectedGroupAddress = 255;
        }
        }
        catch (Exception ex)
        {
            // Exceptions are logged here because an async void method has no caller to receive
            // them.
            Log.Error(ex);
        }
    }

    /// <summary>
    /// Returns true only when the dialog closes with DialogReason.Yes. No is the default button.
    /// </summary>
    private async Task<bool> IsUserWillingToCreateGroup(string newApplicationName)
    {
        var dialogResult = await dialogService.ShowCustomDialogAsync(Language.Common.Confirmation, Language.PropertyEditor.AddMissingGroupsCaption, string.Format(Language.PropertyEditor.AddMissingGroupsDescription, newApplicationName), new[] { DialogButton.No, DialogButton.Yes }, DialogButton.No, DialogType.Confirmation, null).ConfigureAwait(true);

        return dialogResult.Reason == DialogReason.Yes;
    }

    /// <summary>
    /// -1 is placed first so "return to previous level" comes before the percentage options.
    /// InitialiseFromBucket keeps -1 as it is instead of normalising it.
    /// </summary>
    private void InitialiseExpiryLevels()
    {
        expiryLevels.Clear();
        expiryLevels.Add(new KeyValueSelectionPair { SelectedValue = -1, DisplayValue = Language.PropertyEditor.WidgetType_ReturnToPreviousLevel });
        expiryLevels.AddRange(ComboBoxItemsHelper.MakeAlternateDefaultPercentageOptions());
    }

    /// <summary>
    /// Sixteen entries, 0-15, one for each value of the four bits each ramp rate gets in bucket[7].
    /// </summary>
    private void InitialiseRampRates()
    {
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

    /// <summary>
    /// Called through the parent's KeySectionRefreshTriggered event. It takes a copy of the key
    /// section, re-resolves the control widget from _widgets by WidgetIndexSelected, and
    /// re-announces the three properties the grid shows for it.
    /// </summary>
    private void KeySectionRefreshTriggeredHandler(IEnumerable<NccKeyInputWidgetKeySection> keySection)
    {
        _keysection = new ObservableCollectionExtended<NccKeyInputWidgetKeySection>(keySection);

        if (_widgets != null)
        {
            _controlwidget = _widgets.FirstOrDefault(x => x.WidgetIndex == WidgetIndexSelected);
            _widgetTypeSelected = _controlwidget?.ClassWidgetType ?? 0;
        }

        // The list is seeded only when it is empty and a control widget exists, so the combo can
        // show the current choice before UpdateWidgetItems supplies the full list. The display
        // number is the index plus one, so index 0 is formatted with "1".
        if (!_widgetIndexItems.Any() && _controlwidget != null)
        {
            _widgetIndexItems.Clear();
            _widgetIndexItems.Add(new KeyValueSelectionPair { SelectedValue = _controlwidget.WidgetIndex, DisplayValue = string.Format(Language.PropertyEditor.KeyInputUnit_WidgetX, $"{_controlwidget.WidgetIndex + 1}") });
        }

        this.RaisePropertyChanged(nameof(DisableLinkedWidget));
        this.RaisePropertyChanged(nameof(WidgetIndexSelected));
        this.RaisePropertyChanged(nameof(WidgetTypeSelected));
    }

    /// <summary>
    /// Rebuilds the candidate list from _currentkey and keeps the selection valid. It does nothing
    /// until UpdateWidget has supplied a key.
    /// </summary>
    private void UpdateWidgetItems()
    {
        if (_currentkey is { } currentkey)
        {
            // Candidates are the current key's entries whose WidgetIndexSelected differs from this
            // widget's own index and whose widget is KeysOnly or PresetLevel.
            _widgetIndexItems = currentkey.WidgetsCollection
                .Where(x => x.WidgetIndexSelected != WidgetIndex && x.Widget.ClassWidgetType is NccKeyInputWidgetType.KeysOnly or NccKeyInputWidgetType.PresetLevel)
                .Select(w => new KeyValueSelectionPair
                {
                    SelectedValue = w.Widget.WidgetIndex,
                    DisplayValue = string.Format(Language.PropertyEditor.KeyInputUnit_WidgetX, $"{w.Widget.WidgetIndex + 1}")
                })
                .ToList();

            // With no candidates, the empty list stays, but the selection, control widget and type
            // are left unchanged.
            if (!_widgetIndexItems.Any())
                return;

            // If there is no widget selected - meaning when widget index changes
            _widgetIndexSelected = _widgetIndexItems.Any(x => x.SelectedValue == _widgetIndexSelected)
                ? _widgetIndexSelected
                : _widgetIndexItems.FirstOrDefault().SelectedValue;

            // The selection is kept if it is still a candidate, otherwise it moves to the first
            // one. For example, candidates 2 and 4 with selection 7 give 2, and selection 4 stays
            // 4.
            _controlwidget = _widgets.FirstOrDefault(x => x.WidgetIndex == _widgetIndexSelected);
            _widgetTypeSelected = _controlwidget?.ClassWidgetType ?? 0;

            this.RaisePropertyChanged(nameof(WidgetIndexSelected));
            this.RaisePropertyChanged(nameof(WidgetTypeSelected));
        }
    }

    /// <summary>
    /// Group is hidden for the two trigger actions, whose addresses live in TriggerGroup or
    /// EnableGroup instead.
    /// </summary>
    private bool IsGroupVisible()
    {
        switch ((NccKeyInputLinkedActionType)LinkedAction)
        {
            case NccKeyInputLinkedActionType.TriggerAction:
            case NccKeyInputLinkedActionType.TriggerToggle:
                return false;
        }

        return true;
    }

    /// <summary>
    /// Ramp rate applies only to the dimmer set/off/toggle actions and the timer set/off actions.
    /// </summary>
    private bool IsRampRateVisible()
    {
        switch ((NccKeyInputLinkedActionType)LinkedAction)
        {
            case NccKeyInputLinkedActionType.DimmerSetLevel:
            case NccKeyInputLinkedActionType.DimmerOff:
            case NccKeyInputLinkedActionType.DimmerToggle:
            case NccKeyInputLinkedActionType.TimerSetLevel:
            case NccKeyInputLinkedActionType.TimerOff:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Duration, expiry level and expiry ramp rate share this rule: they are shown for TimerOff,
    /// TimerSetLevel and TimerStart.
    /// </summary>
    private bool IsTimerValueVisible()
    {
        switch ((NccKeyInputLinkedActionType)LinkedAction)
        {
            case NccKeyInputLinkedActionType.TimerOff:
            case NccKeyInputLinkedActionType.TimerSetLevel:
            case NccKeyInputLinkedActionType.TimerStart:
                return true;
        }

        return false;
    }

    /// <summary>
    /// The preset level slider is shown only for actions that set a level: DimmerSetLevel,
    /// DimmerToggle and TimerSetLevel.
    /// </summary>
    private bool IsLevelVisible()
    {
        switch ((NccKeyInputLinkedActionType)LinkedAction)
        {
            case NccKeyInputLinkedActionType.DimmerSetLevel:
            case NccKeyInputLinkedActionType.DimmerToggle:
            case NccKeyInputLinkedActionType.TimerSetLevel:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Traced through InitialiseFromBucket, these defaults give group 255 (unassigned) and level
    /// 255 in slots 0-1, and a duration of 44 + 1×256 = 300 seconds. Slots 4-5 hold expiry level 0,
    /// slot 6 holds widget index 0, and slot 7 holds both ramp rates 0. Slot 8 holds application
    /// index 1, linked action 0 and linked event 0.
    /// </summary>
    protected override void PopulateBucketWithDefault()
    {
        InitialWidgetPropertyStructBucket =
                    new[]
                    {
                        0xFF, 255, 44, 1, 0,
                        0, 0, 0, 0, 255, 255,
                        255, 255, 255
                    };
    }

    /// <summary>
    /// Decodes slots 0-8 after the base class has read its part. Values are range-checked where
    /// shown, and a bad value is replaced by a default with a warning instead of aborting the load.
    /// LinkedAction must be set before SetGroupAndLevelAddress, because it chooses where slots 0
    /// and 1 go.
    /// </summary>
    public override void InitialiseFromBucket(int[] bucket)
    {
        base.InitialiseFromBucket(bucket);

        // bits 207-202
        var selectedGroupAddress = 255;
        // An out-of-range address falls back to 255 (unassigned).
        if (bucket[0] >= 0 && bucket[0] <= 255)
        {
            selectedGroupAddress = bucket[0];
        }
        else
        {
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(Group.SelectedGroupAddress)} parse {bucket[0]}");
        }

        // bits 201-196 or 123-112
        var levelValue = 0;
        // Held until LinkedAction is known, because this slot belongs to PresetLevel,
        // ActionSelector or EnableValue depending on the action.
        if (bucket[1] >= 0 && bucket[1] <= 255)
        {
            levelValue = bucket[1];
        }
        else
        {
            levelValue = 0;
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(PresetLevel)} or {nameof(ActionSelector)} parse {bucket[1]}");
        }

        // bits 186-171
        var timerDurationSeconds = bucket[2] | (bucket[3] << 8);
        // Example: bytes 44 and 1 give 300 seconds, a 5-minute duration. Anything above 65534
        // becomes zero.
        if (timerDurationSeconds >= 0 && timerDurationSeconds <= 65534)
        {
            TimerValueDuration = TimeSpan.FromSeconds(timerDurationSeconds);
        }
        else
        {
            TimerValueDuration = TimeSpan.Zero;
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(TimerValueDuration)} parse {bucket[2]} and {bucket[3]}");
        }

        // bits 169-162 (thincontroller) ; bits 169-160 (ledtouch)
        var expirylevel = (short)(bucket[4] | (bucket[5] << 8));
        // The short cast turns bytes 255 and 255 into -1 (65535 as a 16-bit signed value), which
        // is kept as "return to previous level". Values 0-255 are normalised, and anything else
        // becomes 0.
        if (expirylevel >= -1 && expirylevel <= 255)
        {
            if (expirylevel == -1)
            {
                ExpiryLevel = expirylevel;
            }
            else
            {
                //Normalise Level output to 1-254
                ExpiryLevel = DaliLevelHelper.CbusLevelToNormalisedCbusLevel(expirylevel);
            }
        }
        else
        {
            ExpiryLevel = 0;
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(ExpiryLevel)} parse {bucket[4]} and {bucket[5]}");
        }

        // bits 154-147
        _widgetIndexSelected = bucket[6];

        // bits 191-188 ; bit 187
        var ramprate = (bucket[7] & 0b00001111);
        // Example: bucket[7] = 0x5A gives RampRate 10 (low nibble) and ExpiryRampRate 5 (high
        // nibble).
        if (ramprate >= 0 && ramprate <= 15)
        {
            RampRate = ramprate;
        }
        else
        {
            RampRate = 0;
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(RampRate)} parse {bucket[7]}");
        }

        // bits 158-155 ; bit 156
        var expiryramprate = (bucket[7] & 0b11110000) >> 4;
        if (expiryramprate >= 0 && expiryramprate <= 15)
        {
            ExpiryRampRate = expiryramprate;
        }
        else
        {
            ExpiryRampRate = 0;
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(ExpiryRampRate)} parse {bucket[7]}");
        }

        // bits 131-129
        LinkedAction = (bucket[8] & 0b00011100) >> 2;

        // bits 135-133
        LinkedEvent = (bucket[8] & 0b11100000) >> 5;

        // bits 207-202
        Group.IsInitialising = true;
        // Example: bucket[8] = 0xAE (1010 1110) gives application index 0b10 + 1 = 3, LinkedAction
        // 0b011 = 3 and LinkedEvent 0b101 = 5. An index not present in Group's item source falls
        // back to 1.
        var groupAppIndex = ((bucket[8] & 0b00000011) + 1);
        if (groupAppIndex >= 1 && groupAppIndex <= 4 && Group.SelectedAppIndexItemSource.Any(x => x.Index.Equals(groupAppIndex)))
        {
            Group.ApplicationIndex = groupAppIndex;
        }
        else
        {
            Group.ApplicationIndex = 1;
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(Group.ApplicationIndex)} parse {bucket[8]}");
        }

        // bits 201-196 or 123-112
        SetGroupAndLevelAddress(selectedGroupAddress, levelValue);
        // IsInitialising stays true across the ApplicationIndex change and
        // SetGroupAndLevelAddress, so OnApplicationIndexChanged returns early and neither prompts
        // nor unassigns during the load.
        Group.IsInitialising = false;
    }

    /// <summary>
    /// Routes the loaded address and level to the pair that owns them for the current LinkedAction
    /// and resets the other pairs: group addresses to 255 and levels to 0. GetGroupValue and
    /// GetLevelValue read them back the same way when serialising.
    /// </summary>
    private void SetGroupAndLevelAddress(int selectedGroupAddress, int levelValue)
    {
        switch ((NccKeyInputLinkedActionType)LinkedAction)
        {
            case NccKeyInputLinkedActionType.TriggerAction:
                Group.SelectedGroupAddress = 255;
                PresetLevel = 0;
                TriggerGroup.SelectedGroupAddress = selectedGroupAddress;
                ActionSelector.SelectedLevelAddress = levelValue;
                EnableGroup.SelectedGroupAddress = 255;
                EnableValue.SelectedLevelAddress = 0;
                break;
            case NccKeyInputLinkedActionType.TriggerToggle:
                Group.SelectedGroupAddress = 255;
                PresetLevel = 0;
                TriggerGroup.SelectedGroupAddress = 255;
                ActionSelector.SelectedLevelAddress = 0;
                EnableGroup.SelectedGroupAddress = selectedGroupAddress;
                EnableValue.SelectedLevelAddress = levelValue;
                break;
            default:
                Group.SelectedGroupAddress = selectedGroupAddress;
                PresetLevel = levelValue;
                TriggerGroup.SelectedGroupAddress = 255;
                ActionSelector.SelectedLevelAddress = 0;
                EnableGroup.SelectedGroupAddress = 255;
                EnableValue.SelectedLevelAddress = 0;
                break;
        }
    }

    /// <summary>
    /// Resets to the defaults from PopulateBucketWithDefault, applies the base conversion, then
    /// copies each value the old widget exposes through a shared interface. Control-widget
    /// selection is enabled at the end, and the widget is serialised.
    /// </summary>
    public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
    {
        InitialiseFromBucket(InitialWidgetPropertyStructBucket);
        base.InitializeFromWidget(oldWidget);

        // The group copy runs with IsInitialising set, so the application index change does not
        // trigger the missing-group check.
        if (oldWidget is IGroupWidgetProperty applicationGroupSelectedWidget)
        {
            Group.IsInitialising = true;
            Group.ApplicationIndex = applicationGroupSelectedWidget.Group.ApplicationIndex;
            Group.SelectedGroupAddress = applicationGroupSelectedWidget.Group.SelectedGroupAddress;
            Group.IsInitialising = false;
        }

        // Duration and both expiry settings are copied only from widgets that implement
        // ILightingTimerWidgetProperty.
        if (oldWidget is ILightingTimerWidgetProperty lightingTimerWidgetProperty)
        {
            TimerValueDuration = lightingTimerWidgetProperty.TimerValueDuration;
            ExpiryLevel = lightingTimerWidgetProperty.ExpiryLevel;
            ExpiryRampRate = lightingTimerWidgetProperty.ExpiryRampRate;
        }

        if (oldWidget is IPresetLevelWidgetProperty LevelWidgetProperty)
        {
            PresetLevel = LevelWidgetProperty.PresetLevel;
        }

        if (oldWidget is IRampRateWidgetProperty RampRateWidgetProperty)
        {
            RampRate = RampRateWidgetProperty.RampRate;
        }

        controlwidgetselectionenabled = true;
        SerialiseToBucket();
    }

    /// <summary>
    /// Writes slots 0-8 into the array from the base class. Slot 8 packs application index minus
    /// one, LinkedAction shifted left by 2 and LinkedEvent shifted left by 5. For example, index 3,
    /// action 3 and event 5 give 2 | 12 | 160 = 174 (0xAE), which InitialiseFromBucket decodes back
    /// to the same three values.
    /// </summary>
    public override int[] SerialiseToBucket()
    {
        var bucketbase = base.SerialiseToBucket();

        // bits 207-202
        bucketbase[0] = GetGroupValue();

        // bits 201-196 or 123-112
        bucketbase[1] = GetLevelValue();

        // bits 186-171
        var timerseconds = (int)TimerValueDuration.TotalSeconds;
        // Example: 300 seconds is split into a low byte of 44 and a high byte of 1.
        bucketbase[2] = timerseconds & 0b0000000011111111;
        bucketbase[3] = (timerseconds >> 8) & 0b0000000011111111;

        // bits 169-162 (thincontroller) ; bits 169-160 (ledtouch)
        bucketbase[4] = ExpiryLevel & 0b0000000011111111;
        // The arithmetic shift makes -1 serialise as 255 and 255, which the short cast in
        // InitialiseFromBucket turns back into -1.
        bucketbase[5] = (ExpiryLevel >> 8) & 0b0000000011111111;

        // bits 154-147
        bucketbase[6] = WidgetIndexSelected;

        // bits 191-188 ; bit 187
        // bits 158-155 ; bit 156
        bucketbase[7] = (RampRate & 0b00001111) | ((ExpiryRampRate & 0b00001111) << 4);

        // bits 131-129
        // bits 135-133
        // bits 207-202
        bucketbase[8] = ((Group.ApplicationIndex - 1) & 0b00000011) | (LinkedAction << 2) | (LinkedEvent << 5);

        return bucketbase;
    }

    /// <summary>
    /// The inverse of SetGroupAndLevelAddress for slot 0: it takes the address from TriggerGroup,
    /// EnableGroup or Group according to LinkedAction.
    /// </summary>
    private int GetGroupValue()
    {
        var selectedGroupAddress = (NccKeyInputLinkedActionType)LinkedAction switch
        {
            NccKeyInputLinkedActionType.TriggerAction => TriggerGroup.SelectedGroupAddress,
            NccKeyInputLinkedActionType.TriggerToggle => EnableGroup.SelectedGroupAddress,
            _ => Group.SelectedGroupAddress,
        };

        return selectedGroupAddress;
    }

    /// <summary>
    /// The inverse for slot 1: it takes the level from ActionSelector, EnableValue or PresetLevel
    /// according to LinkedAction.
    /// </summary>
    private int GetLevelValue()
    {
        var levelValue = (NccKeyInputLinkedActionType)LinkedAction switch
        {
            NccKeyInputLinkedActionType.TriggerAction => ActionSelector.SelectedLevelAddress,
            NccKeyInputLinkedActionType.TriggerToggle => EnableValue.SelectedLevelAddress,
            _ => PresetLevel,
        };

        return levelValue;
    }

    /// <summary>
    /// Visibility depends only on LinkedAction for the properties listed here. The constructor
    /// re-announces them when LinkedAction changes so this method is asked again.
    /// </summary>
    public override bool GetPropertyVisibility(string propertyname)
    {
        switch (propertyname)
        {
            case nameof(KeyFunction):
            case nameof(RestoreLevel):
                return false;
            case nameof(Group):
                return IsGroupVisible();
            case nameof(PresetLevel):
                return IsLevelVisible();
            case nameof(RampRate):
                return IsRampRateVisible();
            case nameof(ExpiryRampRate):
            case nameof(ExpiryLevel):
            case nameof(TimerValueDuration):
                return IsTimerValueVisible();
            case nameof(TriggerGroup):
            case nameof(ActionSelector):
                return LinkedAction == (int)NccKeyInputLinkedActionType.TriggerAction;
            case nameof(EnableGroup):
            case nameof(EnableValue):
                return LinkedAction == (int)NccKeyInputLinkedActionType.TriggerToggle;
        }

        return base.GetPropertyVisibility(propertyname);
    }

    /// <summary>
    /// The level pickers need a chosen group first. The disable-link checkbox needs a parent with a
    /// profile enable group other than 255. The control-widget combo is open only after
    /// InitializeFromWidget.
    /// </summary>
    public override bool GetPropertyEnabled(string propertyname)
    {
        switch (propertyname)
        {
            case nameof(ActionSelector):
                return TriggerGroup.SelectedGroupAddress != 255;
            case nameof(EnableValue):
                return EnableGroup.SelectedGroupAddress != 255;
            case nameof(DisableLinkedWidget):
                return _widgetParent is not null && _widgetParent.ProfileEnableGroupSection is not null && _widgetParent.ProfileEnableGroupSection.ProfileEnableGroup is not null && _widgetParent.ProfileEnableGroupSection.ProfileEnableGroup.SelectedGroupAddress != 255;
            case nameof(WidgetIndexSelected):
                return controlwidgetselectionenabled;
        }

        return base.GetPropertyEnabled(propertyname);
    }

    /// <summary>
    /// These properties are edited as combo boxes fed by GetStandardValuesForProperty.
    /// </summary>
    public override bool GetPropertyHasStandardValues(string propertyname)
    {
        switch (propertyname)
        {
            case nameof(LinkedAction):
            case nameof(LinkedEvent):
            case nameof(RampRate):
            case nameof(ExpiryLevel):
            case nameof(ExpiryRampRate):
            case nameof(WidgetIndexSelected):
                return true;
        }

        return base.GetPropertyHasStandardValues(propertyname);
    }

    /// <summary>
    /// Returns the live lists rather than copies. For WidgetIndexSelected it returns whichever list
    /// UpdateWidgetItems last assigned.
    /// </summary>
    public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
    {
        switch (propertyname)
        {
            case nameof(RampRate):
            case nameof(ExpiryRampRate):
                return rampRates;
            case nameof(ExpiryLevel):
                return expiryLevels;
            case nameof(WidgetIndexSelected):
                return _widgetIndexItems;
            case nameof(LinkedEvent):
                return _linkedEventTypeItems;
            case nameof(LinkedAction):
                return _linkedActionTypeItems;
        }

        return base.GetStandardValuesForProperty(propertyname);
    }

    /// <summary>
    /// Stores the key and rebuilds the candidate control widgets from it straight away.
    /// </summary>
    internal void UpdateWidget(NccKeyInputWidgetKeySection currentKey)
    {
        _currentkey = currentKey;
        UpdateWidgetItems();
    }
}
