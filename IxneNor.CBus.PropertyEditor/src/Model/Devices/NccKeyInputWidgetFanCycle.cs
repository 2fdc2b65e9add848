/*
 * Backs the property-editor view of a fan-cycle key input widget, which holds three C-Bus
 * selections: an application group, a trigger group and an action selector level. The constructor
 * resolves services from the Splat locator, builds the three observable selection models, ties
 * their modified state to this widget and binds network address and project name from the parent
 * object. Changes to the application index are paired by Buffer(2, 1) and passed to
 * OnApplicationIndexChanged, which may ask the user and then create or paste the selected group
 * into the new application. State moves to and from an int bucket whose slots 0 to 3 carry group,
 * trigger group, level and application index, and Group.IsInitialising is set while restoring so
 * that no dialog or group creation runs.
 */
using ReactiveUI;
using Splat;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Interfaces;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using static IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableApplicationGroup;
using static IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableGroup;
using static IxneNor.CBus.PropertyEditor.Model.CBus.CbusObservableLevel;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

public class NccKeyInputWidgetFanCycle : BaseNccKeyInputWidget, IGroupWidgetProperty, ITriggerGroupActionSelectorWidgetProperty
{
    private readonly INetworkService networkService;

    private readonly IDialogService dialogService;

    private readonly ISchedulerService schedulerService;

    /// <summary>
    /// Main group selection, including its application index, exposed through Group and written to
    /// bucket slots 0 and 3.
    /// </summary>
    private readonly CbusObservableApplicationGroup group;

    /// <summary>
    /// Trigger group selection, drawn from the trigger control application and written to bucket
    /// slot 1.
    /// </summary>
    private readonly CbusObservableGroup triggergroup;

    /// <summary>
    /// Level selection whose levels follow the chosen trigger group, written to bucket slot 2.
    /// </summary>
    private readonly CbusObservableLevel actionselector;

    public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.FanCycle;

    /// <summary>
    /// A new collection is built on each read, and it only ever holds MODE_NOT_USED, so no other
    /// key function can be chosen for this widget.
    /// </summary>
    public override ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => new ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(
        new List<NccKeyInputWidgetCustomFunctionType>()
        {
            NccKeyInputWidgetCustomFunctionType.MODE_NOT_USED
        });

    public NccKeyInputWidgetFanCycle(int widgetIndex, BasePropertyEditorObject parentObject, IObservable<DynamicData.IChangeSet<CbusObservableApplication>> applications, IObservable<Network> networkObservable) : base(widgetIndex, parentObject)
    {
        networkService = Splat.Locator.Current.GetService<INetworkService>();
        dialogService = Splat.Locator.Current.GetService<IDialogService>();
        schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();

        // PasteHandler is needed by OnApplicationIndexChanged when a group is copied from the
        // previous application.
        PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);
        group = new CbusObservableApplicationGroup(networkObservable, applications, schedulerService, networkService, dialogService);
        group.BindIsModifiedTo(this);

        // Buffer(2, 1) emits overlapping pairs of consecutive values, so bfr[0] is the previous
        // index and bfr[1] the new one; for values 1, 3, 2 the handler gets (1, 3) and then (3,
        // 2).
        Group.WhenAnyValue(x=> x.ApplicationIndex).Buffer(2, 1).Subscribe(
        bfr=> OnApplicationIndexChanged(bfr[0], bfr[1]),
        ex => Log.Error(ex));

        var groupconfig = new CbusObservableGroup.GroupConfig
        {
            Sort = GroupConfig.SortNameAsc // alphabetical
        };
        var groupservices = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);

        var levelservices = new BaseLevelVM.LevelServices(schedulerService, networkService, dialogService);
        var config = new CbusObservableLevel.LevelConfig
        {
            Sort = CbusObservableLevel.LevelConfig.SortNameAsc // Name
        };
        // The application stream is fixed to the trigger application, so both the trigger group
        // and the action selector draw from that one application.
        var applicationAddressesStream = Observable.Return((int)KnownApplication.TRIGGER);

        // trigger control application referenced through networkService
        var applicationObservable = CbusObservableHelper.TryLatestApplicationObservable(
            networkObservable,
            applicationAddressesStream,
            networkService);

        // Feeds the level lookup with the trigger group address, so the action selector lists the
        // levels of whichever trigger group is selected.
        var groupAddressesStream = this.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress);

        var groupObservable = CbusObservableHelper.TryLatestGroupObservable(
            networkObservable,
            applicationObservable,
            groupAddressesStream,
            networkService);


        triggergroup = new CbusObservableGroup(networkObservable, applicationObservable, null, groupconfig, groupservices);
        triggergroup.BindIsModifiedTo(this);
        actionselector = new CbusObservableLevel(networkObservable, applicationObservable, groupObservable, null, config, levelservices);
        actionselector.BindIsModifiedTo(this);

        // Refresh the action selector whenever the trigger group changes

        TriggerGroup.WhenAnyValue(x => x.SelectedGroupAddress).Subscribe(x =>
            {
                // Notifying on ActionSelector lets bound views re-read it; GetPropertyEnabled
                // enables it only once a trigger group is selected.
                this.RaisePropertyChanged(nameof(ActionSelector));
            });

        // NetworkAddress and CurrentProjectName follow the parent object;
        // OnApplicationIndexChanged uses both for lookups, group creation and paste data.
        parentObject.WhenAnyValue(x => x.NetworkAddress).BindTo(this, x => x.NetworkAddress);
        parentObject.WhenAnyValue(x => x.CurrentProjectName).BindTo(this, x => x.CurrentProjectName);
    }

    /// <summary>
    /// Defines the handler for paste operations on this object in the Commissioning Tool.
    /// </summary>
    [Browsable(false)]
    public PEPasteHandler PasteHandler { get; private set; }

    [Browsable(true)]
    [Display(Name = nameof(Language.PropertyEditor.WidgetType_Group),
          Description = nameof(Language.PropertyEditor.WidgetType_Group),
          ResourceType = typeof(Language.PropertyEditor), Order = 1)]
    [Editor(typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public CbusObservableApplicationGroup Group { get => group; }

    [Browsable(true)]
    [Display(Name = nameof(Language.PropertyEditor.WidgetType_TriggerGroup),
          Description = nameof(Language.PropertyEditor.WidgetType_TriggerGroup),
          ResourceType = typeof(Language.PropertyEditor), Order = 2)]
    [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public CbusObservableGroup TriggerGroup { get => triggergroup; }

    [Browsable(true)]
    [Display(Name = nameof(Language.PropertyEditor.WidgetType_ActionSelector),
          Description = nameof(Language.PropertyEditor.WidgetType_ActionSelector),
          ResourceType = typeof(Language.PropertyEditor), Order = 3)]
    [Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public CbusObservableLevel ActionSelector { get => actionselector; }

    /// <summary>
    /// Updates the main group ApplicationIndex by finding their respective application addresses,
    /// Checks if current selected group is available in new application address - if not, clear the backlog.
    /// </summary>
    private async void OnApplicationIndexChanged(int previousAppIndex, int currentAppIndex)
    {
        // InitialiseFromBucket and InitializeFromWidget set this flag while they change the
        // application index, so restoring a saved widget never prompts the user or creates groups.
        if (Group.IsInitialising)
        {
            return;
        }
        try
        {
        // Obtain the previous and current application addresses in reference based on the previous and current application indices
        var previousAppAddress = Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(previousAppIndex))?.Address;
        // Both indices are mapped to application addresses through the group's item source; an
        // index with no matching item yields null and ends the handler below.
        var currentAppAddress = Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(currentAppIndex))?.Address;

        // Early exit if either are null
        if (!previousAppAddress.HasValue || !currentAppAddress.HasValue) return;

        // Early exit if selected group address is 255
        if (Group.SelectedGroupAddress == CBusConstants.NoSelectedGroupOrApplicationAddress) return;
        
        // The new application must exist in the network service's cache, since its groups cache
        // decides whether the selected group already exists there.
        var newApplication = networkService.LookupApplication(NetworkAddress, currentAppAddress.Value);
        if (newApplication == null)
        {
            Log.Warn($"C-Bus application {currentAppAddress.Value} not found in cache for index {currentAppIndex}");
            return;
        }

        // Check selected group address in group items source
        var isGroupAvailableInCurrentSelectedApplication = newApplication.ObservableGroupsCache.Items.Any(group => group.Address.Equals(Group.SelectedGroupAddress));

        // If group isn't available in current selected application, confirmation dialog for creating groups is required
        if (!isGroupAvailableInCurrentSelectedApplication)
        {
            // The dialog names the new application; any answer other than Yes is treated as a
            // refusal.
            bool usersChoice = await IsUserWillingToCreateGroup(newApplication.Name);
            if (!usersChoice) // User declined group creation - unassign group address from widget (255) and leave.
            {
                Group.SelectedGroupAddress = CBusConstants.NoSelectedGroupOrApplicationAddress;
                return;
            }
            
            // Verify which selected groups are available in the new application. Go into the paste rabit hole if any are missing.

            int[] missingGroups = new[] { Group.SelectedGroupAddress };

            // Verify if previous application actually exists in database. If not, skip PasteData
            var previousApplication = networkService.LookupApplication(NetworkAddress, Convert.ToInt32(previousAppAddress));

            // With no previous application there is nothing to paste from, so a single group is
            // created directly under a formatted name.
            if (previousApplication == null)
            {
                // Simply create the groups without stress.
                string groupName = GetFormattedGroupName(Group.SelectedGroupAddress);
                await networkService.CreateGroupAsync(this.NetworkAddress, currentAppAddress.Value, Group.SelectedGroupAddress, groupName);
            }
            else
            {
                // Execute PasteData Construction
                var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(CurrentProjectName, NetworkAddress, previousApplication.Address, missingGroups.ToList()));
                var rng = new Range(0, 254); // standard copy entire application range for groups.
                // Continuing on the captured context keeps the following property changes on the
                // thread the widget was created on.
                await PasteHandler.PasteGroupsForPEApplicationChange(NetworkAddress, newApplication.Address, rng, pastedata).ConfigureAwait(true);
            }

            // Groups are re-read after creation or paste to learn which of the requested addresses
            // really exist in the new application now.
            var groupsInCurrentSelectedApplication = await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, newApplication.Address, missingGroups).ConfigureAwait(true);
            missingGroups = missingGroups.Where(x =>
                !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).ToArray();

            // Verify if group is now available for selected application. If after the Paste operation the group is not
            // available, it is because it wasn't specified in the CPT file as referenced on the previous application.

            if (!missingGroups.Contains(Group.SelectedGroupAddress))
            {
                // The address itself is unchanged, so only a change notification is raised to make
                // editors re-resolve the group against the new application.
                Group.RaisePropertyChanged(nameof(CbusObservableApplicationGroup.SelectedGroupAddress));
            }

            // Double-check if the selected group address is in the freshly fetched groups, fallback to 255 (undefined group address) if false.
            if (missingGroups.Contains(Group.SelectedGroupAddress))
                Group.SelectedGroupAddress = CBusConstants.NoSelectedGroupOrApplicationAddress;
        }

        // Builds the formatted name for the selected group in the new application; if that name
        // already exists on the network, "(1)" is appended once and not checked again.
        string GetFormattedGroupName(int groupAddress)
        {
            string name = CBusConstants.GetFormattedGroupName(currentAppAddress.Value, Group.SelectedGroupAddress);
            if (networkService.GroupNameExists(NetworkAddress, currentAppAddress.Value, name))
            {
                name += "(1)";
            }
            return name;
        }
        }
        catch (Exception ex)
        {
            // The method is async void, so this catch is the only place its failures, including
            // from the dialog, group creation or paste, are handled.
            Log.Error(ex);
        }
    }

    /// <summary>
    /// Shows a Yes or No warning dialog with Yes as default and returns true only when the dialog
    /// closes with reason Yes.
    /// </summary>
    private async Task<bool> IsUserWillingToCreateGroup(string newApplicationName)
    {
        // Show a message box, telling the user the group address is not available and if they want to accept it or not.
        var dialogResult =  await dialogService.ShowCustomDialogAsync(Common.Confirmation, Language.PropertyEditor.AddMissingGroupsCaption,
                string.Format(Language.PropertyEditor.AddMissingGroupsDescription, newApplicationName),
                new DialogButton[] { DialogButton.Yes, DialogButton.No }, DialogButton.Yes, DialogType.Warning)
            .ConfigureAwait(true);

        return dialogResult.Reason == DialogReason.Yes;
    }

    #region IBaseNccWidgetProperty
    /// <summary>
    /// Fourteen slots are filled: the group and trigger group start unselected, level 0, and
    /// application index slot 0, which InitialiseFromBucket reads as application index 1; the
    /// remaining slots are padding.
    /// </summary>
    protected override void PopulateBucketWithDefault()
    {
        InitialWidgetPropertyStructBucket = [
                    CBusConstants.NoSelectedGroupOrApplicationAddress, //SelectedGroupAddress
                    CBusConstants.NoSelectedGroupOrApplicationAddress, //SelectedTriggerGroupAddress
                    0, //SelectedLevelAddress
                    0, //ApplicationIndex
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            CBusConstants.NoSelectedGroupOrApplicationAddress, // Padding
            ];
    }

    /// <summary>
    /// Each slot is checked against 0 to 255 and falls back to a default with a warning when out of
    /// range; the bucket must have at least four entries or indexing throws.
    /// </summary>
    public override void InitialiseFromBucket(int[] bucket)
    {
        base.InitialiseFromBucket(bucket);

        int groupAddress = CBusConstants.NoSelectedGroupOrApplicationAddress;
        if (bucket[0] >= 0 && bucket[0] <= 255)
            groupAddress = bucket[0];
        else
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(Group.SelectedGroupAddress)} parse {bucket[0]}");
        int triggergroupAddress = CBusConstants.NoSelectedGroupOrApplicationAddress;
        if (bucket[1] >= 0 && bucket[1] <= 255)
            triggergroupAddress = bucket[1];
        else
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(Group.SelectedGroupAddress)} parse {bucket[1]}");
        // The trigger group is applied before the level so the action selector's level list
        // follows the restored trigger group.
        TriggerGroup.SelectedGroupAddress = triggergroupAddress; 
        if (bucket[2] >= 0 && bucket[2] <= 255)
            ActionSelector.SelectedLevelAddress = bucket[2];
        else
        {
            ActionSelector.SelectedLevelAddress = 0;
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(ActionSelector.SelectedLevelAddress)} parse {bucket[2]}");
        }

        // KeyFunction is forced to the only valid function, and the change is raised so the
        // property grid shows it.
        KeyFunction = NccKeyInputWidgetCustomFunctionType.MODE_NOT_USED;
        this.RaisePropertyChanged(nameof(KeyFunction));

        // The application index and group address are set while IsInitialising is true, index
        // first, so OnApplicationIndexChanged returns early and the group address is restored as
        // saved.
        Group.IsInitialising = true;

        // Only the low two bits are read, so the index is always 1 to 4; for example a slot value
        // of 6 gives 6 & 3 = 2, then index 3.
        int firstAppIndex = (bucket[3] & 3) + 1;

        if (firstAppIndex >= 1 && firstAppIndex <= 4)
        {
            Group.ApplicationIndex = firstAppIndex;
        }
        else
        {
            Group.ApplicationIndex = 1;
            groupAddress = CBusConstants.NoSelectedGroupOrApplicationAddress;
            Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(Group.ApplicationIndex)} parse {bucket[3]}");
        }

        // sideload group address

        Group.SelectedGroupAddress = groupAddress;
        // Clearing the flag here means later index changes made by the user go through the full
        // group check again.
        Group.IsInitialising = false;
    }

    /// <summary>
    /// The widget starts from its defaults, then takes what it can from the old widget: group and
    /// application index from an IGroupWidgetProperty, trigger group and level from an
    /// ITriggerGroupActionSelectorWidgetProperty.
    /// </summary>
    public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
    {
        InitialiseFromBucket(InitialWidgetPropertyStructBucket);
        base.InitializeFromWidget(oldWidget);

        if (oldWidget is IGroupWidgetProperty ogp)
        {
            // Setting the flag keeps the copied application index from triggering the
            // missing-group dialog while the old widget's values are carried over.
            Group.IsInitialising = true;
            Group.ApplicationIndex = ogp.Group.ApplicationIndex;
            Group.SelectedGroupAddress = ogp.Group.SelectedGroupAddress;
            Group.IsInitialising = false;
        }

        if (oldWidget is ITriggerGroupActionSelectorWidgetProperty itgd)
        {
            TriggerGroup.SelectedGroupAddress = itgd.TriggerGroup.SelectedGroupAddress;
            ActionSelector.SelectedLevelAddress = itgd.ActionSelector.SelectedLevelAddress;
        }

        // RestoreLevel is hidden for this widget by GetPropertyVisibility, so it is reset to 0
        // here.
        RestoreLevel = 0;
        SerialiseToBucket();
    }
    #endregion

    #region IBaseKeyInputWidgetProperty

    /// <summary>
    /// Fills slots 0 to 3 over the base output; the mirror of InitialiseFromBucket.
    /// </summary>
    public override int[] SerialiseToBucket()
    {
        var output = base.SerialiseToBucket();
        output[0] = Group.SelectedGroupAddress;
        output[1] = TriggerGroup.SelectedGroupAddress;
        output[2] = ActionSelector.SelectedLevelAddress;
        // Subtraction binds tighter than &, so this is (ApplicationIndex - 1) & 3; index 3 is
        // stored as 2, which InitialiseFromBucket reads back as 3.
        output[3] = Group.ApplicationIndex - 1 & 3;
        return output;
    }
    #endregion IBaseKeyInputWidgetProperty
    #region IBasePropertyEditable

    public override bool GetPropertyEnabled(string propertyname)
    {
        switch (propertyname)
        {

            case nameof(ActionSelector):
                // The action selector is usable only once a trigger group is chosen, since its
                // levels come from that group.
                return TriggerGroup != null && TriggerGroup.SelectedGroupAddress != CBusConstants.NoSelectedGroupOrApplicationAddress;
        }
        return base.GetPropertyEnabled(propertyname);
    }

    public override bool GetPropertyVisibility(string propertyname)
    {
        switch (propertyname)
        {
            // KeyFunction is fixed to MODE_NOT_USED and RestoreLevel is reset to 0 for this
            // widget, so neither is shown.
            case nameof(KeyFunction):
            case nameof(RestoreLevel):
                return false;
        }
        return base.GetPropertyVisibility(propertyname);
    }

    /// <summary>
    /// No property of this widget adds standard values, so the base answer is used unchanged.
    /// </summary>
    public override bool GetPropertyHasStandardValues(string propertyname)
    {
        return base.GetPropertyHasStandardValues(propertyname);
    }

    public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
    {
        return base.GetStandardValuesForProperty(propertyname);
    }
    #endregion IBasePropertyEditable

}
