/*
 * Implements a shutter-relay key-input widget that keeps an application-and-group selector in step
 * with a fixed 14-slot int bucket. Slot 0 holds the group address, slot 1 the key function and
 * slot 2 the application index. The constructor builds the group selector and watches its
 * application index as pairs of previous and current values. When the index changes outside
 * initialisation, the widget checks that the chosen group exists in the new application. If it
 * doesn't, the user can have it created or pasted from the previous application; otherwise the
 * group falls back to 255. Loading from a bucket or from an old widget sets IsInitialising around
 * the group changes, so the change handler returns early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using Splat;
using PropertyEditorLang = IxneNor.CBus.Language.PropertyEditor;
using ActiproPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Implementing IGroupWidgetProperty lets InitializeFromWidget, on this or another widget, copy
    /// this widget's Group application index and selected group address.
    /// </summary>
    public class NccKeyInputWidgetShutterRelay : BaseNccKeyInputWidget, IGroupWidgetProperty
    {
        /// <summary>
        /// The three services are resolved from the Splat locator in the constructor and shared by
        /// the paste handler, the group selector and the change handler.
        /// </summary>
        private readonly INetworkService networkService;
        private readonly IDialogService dialogService;
        private readonly ISchedulerService schedulerService;

        /// <summary>
        /// Backing field for Group; it is created once in the constructor and can be replaced
        /// through the Group setter.
        /// </summary>
        private CbusObservableApplicationGroup group;


        public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.ShutterRelay;

        /// <summary>
        /// The shutter functions; anything else falls back to None.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => new System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(
            new List<NccKeyInputWidgetCustomFunctionType>() { NccKeyInputWidgetCustomFunctionType.ShutterToggle, NccKeyInputWidgetCustomFunctionType.ShutterOpenStop, NccKeyInputWidgetCustomFunctionType.ShutterCloseStop, NccKeyInputWidgetCustomFunctionType.ShutterOpen, NccKeyInputWidgetCustomFunctionType.ShutterClose, NccKeyInputWidgetCustomFunctionType.ShutterStop });

        private readonly ObservableCollectionExtended<KeyValueSelectionPair> rampRates = new();
        private int rampRate;
        private int timerValue;
        private int expiryLevel;
        private int expiryRampRate;

        /// <summary>
        /// Wiring order matters here: the group must exist before its ApplicationIndex is observed.
        /// </summary>
        public NccKeyInputWidgetShutterRelay(int widgetIndex, BasePropertyEditorObject parentObject, IObservable<IChangeSet<CbusObservableApplication>> applications, IObservable<Models.Network> networkObservable) :
            base(widgetIndex, parentObject)
        {
            networkService = Locator.Current.GetService<INetworkService>();
            dialogService = Locator.Current.GetService<IDialogService>();
            schedulerService = Locator.Current.GetService<ISchedulerService>();
            // The paste handler is built from the same services and is used only when a missing
            // group is copied over from the previous application.
            PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);
            group = new CbusObservableApplicationGroup(networkObservable, applications, schedulerService, networkService, dialogService);
            group.BindIsModifiedTo(this);

            // Buffer(2, 1) pairs each index with the one before it. For example, indexes 1, 3, 2
            // arrive as [1,3] and then [3,2], so the first value alone triggers nothing.
            Group.WhenAnyValue(x => x.ApplicationIndex)
                 .Buffer(2, 1)
                 .Subscribe(
                     bfr => OnApplicationIndexChanged(bfr[0], bfr[1]),
                     ex => Log.Error(ex));

            // NetworkAddress and CurrentProjectName mirror the parent's values and feed the
            // lookups, group creation and paste below.
            parentObject
                .WhenAnyValue(x => x.NetworkAddress)
                .BindTo(this, x => x.NetworkAddress);

            parentObject
                .WhenAnyValue(x => x.CurrentProjectName)
               .BindTo(this, x => x.CurrentProjectName);
        }

        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }

        /// <summary>
        /// Shown in the property grid first (Order 1) through the custom application-group editor.
        /// </summary>
        [Browsable(true)]
        [Display(Name = "WidgetType_Group", Description = "WidgetType_Group", ResourceType = typeof(PropertyEditorLang), Order = 1)]
        [Editor(typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproPropertyEditor))]
        public CbusObservableApplicationGroup Group
        {
            get => group;
            // SetPropertyIfChanged raises a change notification only when the new group differs
            // from the current one.
            set => this.SetPropertyIfChanged(ref group, value);
        }

        /// <summary>
        /// Validation is skipped while loading, when either index has no known address, or when the group is 255.
        /// Otherwise the user is asked whether to add the group when the new application lacks it.
        /// </summary>
        private async void OnApplicationIndexChanged(int previousAppIndex, int currentAppIndex)
        {
            // Index changes made while loading from a bucket or an old widget are not validated.
            if (Group.IsInitialising)
            {
                return;
            }
            try
            {
            // Each index is turned into an application address through the selector's item source;
            // an index with no matching item gives null.
            var previousAppAddress = Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(previousAppIndex))?.Address;
            var currentAppAddress = Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(currentAppIndex))?.Address;
            // if either application address is unknown then there's no need to validate group and application
            if (!previousAppAddress.HasValue || !currentAppAddress.HasValue)
                return;

            // if the current selected group address is 255, then there's no need to validate group and application
            if (Group.SelectedGroupAddress == 255)
                return;

            // otherwise find the new application
            var newApplication = networkService.LookupApplication(NetworkAddress, currentAppAddress.Value);
            if (newApplication is null)
            {
                Log.Warn($"C-Bus application {currentAppAddress.Value} not found in cache for index {currentAppIndex}");
                return;
            }

            // The group counts as present only if the new application's cached groups include the
            // currently selected address.
            var isGroupAvailableInCurrentSelectedApplication = newApplication.ObservableGroupsCache.Items.Any(group => group.Address.Equals(Group.SelectedGroupAddress));
            if (!isGroupAvailableInCurrentSelectedApplication)
            {
                // then get the dialog value from user
                var usersChoice = await IsUserWillingToCreateGroup(newApplication.Name);
                // then apply the validation rule
                if (!usersChoice)
                {
                    // Declining clears the selection to 255, which the earlier 255 check treats as
                    // needing no validation.
                    Group.SelectedGroupAddress = 255;
                    return;
                }
                // The check works on a one-element array so it can be filtered against the
                // refetched groups below.
                var missingGroups = new int[] { Group.SelectedGroupAddress };
                // try to find the previous application
                var previousApplication = networkService.LookupApplication(NetworkAddress, Convert.ToInt32(previousAppAddress));
                // Without a previous application there is nothing to copy, so a new group is
                // created under a name from GetUniqueGroupName.
                if (previousApplication == null)
                {
                    // create group
                    var groupName = GetUniqueGroupName(Group.SelectedGroupAddress);
                    await networkService.CreateGroupAsync(
                        NetworkAddress,
                        currentAppAddress!.Value,
                        Group.SelectedGroupAddress,
                        groupName).ConfigureAwait(true);
                }
                else
                {
                    // copy group and paste
                    var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(
                        CurrentProjectName!,
                        NetworkAddress,
                        previousApplication.Address,
                        missingGroups.ToList()));

                    await PasteHandler.PasteGroupsForPEApplicationChange(NetworkAddress, newApplication.Address, ..0xFE, pastedata).ConfigureAwait(true);                                       
                }
                //repopulate missing group update current selected application
                var groupsInCurrentSelectedApplication = await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, newApplication.Address, missingGroups).ConfigureAwait(true);
                missingGroups = missingGroups.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).ToArray();

                if (!missingGroups.Contains(Group.SelectedGroupAddress))
                {
                    //if the group has been created in the selected application, re-select the group again, and validate again
                    Group.RaisePropertyChanged(nameof(Group.SelectedGroupAddress));
                }

                // This is the final check against the freshly fetched groups. If the group still is
                // not there after creating or pasting, the selection falls back to 255.
                if (missingGroups.Contains(Group.SelectedGroupAddress))
                    Group.SelectedGroupAddress = 255;
            }

            // Builds the formatted name from the current application and the selected group. If
            // that name is already taken, "(1)" is appended once, and the new name is not checked
            // again.
            string GetUniqueGroupName(int groupAddress)
            {
                var name = CBusConstants.GetFormattedGroupName(currentAppAddress!.Value, Group.SelectedGroupAddress);
                if (networkService.GroupNameExists(NetworkAddress, currentAppAddress.Value, name))
                {
                    name += "(1)";
                }
                return name;
            }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Returns true only when the dialog reports Yes; No or any other dialog result gives
        /// false.
        /// </summary>
        private async Task<bool> IsUserWillingToCreateGroup(string newApplicationName)
        {
            var dialogResult =
                await dialogService.ShowCustomDialogAsync(
                        Common.Confirmation,
                        PropertyEditorLang.AddMissingGroupsCaption,
                        string.Format(PropertyEditorLang.AddMissingGroupsDescription, newApplicationName),
                        new[] { DialogButton.Yes, DialogButton.No },
                        DialogButton.Yes,
                        DialogType.Confirmation)
                    .ConfigureAwait(true);

            return dialogResult.Reason == DialogReason.Yes;
        }

        protected override void PopulateBucketWithDefault()
        {
            // Default layout: no group (255), no function, and application index 1 (stored
            // zero-based as 0). Every slot from 3 to 13 holds 255.
            InitialWidgetPropertyStructBucket = new int[]
            {
                255, //group
                32,  //none
                0, // application index 
                255, // reserved
                255, // reserved
                255, // reserved
                255, // reserved
                255, // reserved
                255, // reserved
                255, // reserved
                255, // reserved
                255, // reserved
                255, // reserved
                255, // reserved
            };
        }

        /// <summary>
        /// Expects at least three slots. It reads the group first but applies it only after the
        /// application index, while IsInitialising is set.
        /// </summary>
        public override void InitialiseFromBucket(int[] bucket)
        {
            base.InitialiseFromBucket(bucket);

            var selectedGroupAddress = 255;
            // Group bucket index 0
            if (bucket[0] >= 0 && bucket[0] <= 255)
            {
                selectedGroupAddress = bucket[0];
            }
            else
            {
                Log.Warn($"{nameof(this.InitialiseFromBucket)} failed init bucket {nameof(Group.SelectedGroupAddress)} parse {bucket[0]}");
            }

            // Function bucket index 1
            if (NccKeyInputWidgetCustomFunctionTypeHelper.TryParseFromInt(bucket[1], out var keyFunction))  
                KeyFunction =  ValidKeyFunctions.Contains(keyFunction) ? keyFunction : NccKeyInputWidgetCustomFunctionType.None;
            else
            {
                KeyFunction = NccKeyInputWidgetCustomFunctionType.NotAssigned;
                Log.Warn($"{nameof(this.InitialiseFromBucket)} failed init bucket {nameof(KeyFunction)} parse {bucket[1]}");
            }

            this.RaisePropertyChanged(nameof(KeyFunction));

            // bucket index 2 contains all application data
            Group.IsInitialising = true;

            // parse application index 
            var applicationIndex = (bucket[2] & 0x03) + 1;// bit masked at 0x03 to not allow values greater than 3
            if (applicationIndex >= 1 && applicationIndex <= 4)
            {
                Group.ApplicationIndex = applicationIndex;
            }
            else
            {
                Group.ApplicationIndex = 1;
                Log.Warn($"{nameof(this.InitialiseFromBucket)} failed init bucket {nameof(Group.ApplicationIndex)} parse {bucket[2]}");
            }

            // The group is set after the application index, so the selector holds the address
            // under the correct application.
            Group.SelectedGroupAddress = selectedGroupAddress;
            Group.IsInitialising = false;
        }

        /// <summary>
        /// Resets to the defaults first, then lets the base copy shared state, then carries over
        /// the old widget's group and a compatible key function.
        /// </summary>
        public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
        {
            InitialiseFromBucket(InitialWidgetPropertyStructBucket);

            base.InitializeFromWidget(oldWidget);

            if (oldWidget is IGroupWidgetProperty promisedOldWidget)
            {
                // Copying the group under IsInitialising keeps the change handler from prompting
                // the user during conversion.
                Group.IsInitialising = true;
                Group.ApplicationIndex = promisedOldWidget.Group.ApplicationIndex;
                Group.SelectedGroupAddress = promisedOldWidget.Group.SelectedGroupAddress;
                Group.IsInitialising = false;
            }

            // A key function that isn't one of the shutter functions becomes None, not
            // NotAssigned.
            KeyFunction = ValidKeyFunctions.Contains(oldWidget.KeyFunction) ? oldWidget.KeyFunction : NccKeyInputWidgetCustomFunctionType.None;
            this.RaisePropertyChanged(nameof(KeyFunction));

            // RestoreLevel is reset and also hidden from the grid by GetPropertyVisibility.
            RestoreLevel = 0;

            // Serialises the newly set state into a bucket.
            SerialiseToBucket();
        }

        public override int[] SerialiseToBucket()
        {
            var result = base.SerialiseToBucket();

            // Overwrites the first three slots of the base result and leaves the others as the
            // base wrote them.
            result[0] = Group.SelectedGroupAddress;
            result[1] = (int)KeyFunction;
            // Inverse of the parse in InitialiseFromBucket: ApplicationIndex 3 gives (3 - 1) &
            // 0x03 = 2.
            result[2] = (Group.ApplicationIndex - 1) & 0x03;// bit masked at 0x03 to not allow values greater than 3

            return result;
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
          
            switch (propertyname)
            {
                // RestoreLevel is hidden for shutter relays; every other property's visibility is
                // left to the base.
                case nameof(RestoreLevel):
                    return false;
            }

            return base.GetPropertyVisibility(propertyname);
        }

        /// <summary>
        /// Standard values are not customised here; both lookups pass straight to the base widget.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
            => base.GetPropertyHasStandardValues(propertyname);

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
            => base.GetStandardValuesForProperty(propertyname);
    }
}
