namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Reactive.Linq;
    using Splat;
    using DynamicData;
    using DynamicData.Binding;
    using NLog;
    using ReactiveUI;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.PropertyEditor.Editors;
    using IxneNor.CBus.PropertyEditor.Interfaces;
    using IxneNor.CBus.PropertyEditor.Model.CBus;
    using IxneNor.CBus.Services;

    /// <summary>
    /// This represents a generic logic group. It is not tied to any device, however, its group address can
    /// be assigned to widgets.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class NCCLogicGroup : BasePropertyEditorObject
    {
        private readonly string unitpropertyname;
        private readonly int logicnumber;
        private ILogicGroupDeviceSupport unit;
        private string attributeApplicationIndex;
        private string attributeGroup;
        private string attributeLogicRestoreLevel;
        private CbusObservableApplicationGroup group;
        private List<string> logicSectionPpAttributesName;
        private ObservableCollectionExtended<KeyValueSelectionPair> powerRecoveryCollection;
        private bool recoveryenabled;
        private int powerrecovery;
        protected INetworkService networkService;
        protected IDialogService dialogService;
        protected ISchedulerService schedulerService;
        protected BasePropertyEditorObject parentDevice;

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>
        /// The group.
        /// </value>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.Group),
            Description = nameof(PropertyEditor.Group),
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        [Editor(typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        [MergableProperty(false)]
        public CbusObservableApplicationGroup Group
        {
            get => this.group;
            set => this.SetPropertyIfChanged(ref this.group, value);
        }

        [Browsable(false)]
        public bool RecoveryEnabled => this.recoveryenabled;

        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.PowerRecovery),
            Description = nameof(PropertyEditor.PowerRecovery),
            ResourceType = typeof(PropertyEditor),
            Order = 3)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int PowerRecovery
        {
            get => this.powerrecovery;
            set
            {
                this.SetPropertyIfChanged(ref this.powerrecovery, value);
                // RecoveryEnabled has no change notification of its own. It follows PowerRecovery,
                // where -1 is the "restore to previous" entry at the top of the power recovery
                // list.
                this.recoveryenabled = PowerRecovery == -1;
            }
        }

        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }

        /// <summary>
        /// Logic group <paramref name="logicnumber"/> (1 to 4) of a unit. The group picker offers the
        /// unit's applications; services passed as null are resolved from the Splat locator.
        /// </summary>
        public NCCLogicGroup(
            ILogicGroupDeviceSupport unit,
            int logicnumber,
            string unitpropertyname,
            int networkAddress,
            IObservable<IChangeSet<CbusObservableApplication>> applications,
            INetworkService nsvc,
            ISchedulerService schsvc)
        {
            this.unit = unit;
            this.parentDevice = unit as BasePropertyEditorObject;
            this.logicnumber = logicnumber;
            this.unitpropertyname = unitpropertyname;
            this.networkService = nsvc ?? Splat.Locator.Current.GetService<INetworkService>();
            this.dialogService = Splat.Locator.Current.GetService<IDialogService>();
            this.schedulerService = schsvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
            this.NetworkAddress = networkAddress;

            this.logicSectionPpAttributesName = new List<string>();
            this.InitializeLogicAttributes();
            this.powerRecoveryCollection = this.GetPowerRecoveryCollection();
            this.PasteHandler = new PEPasteHandler(this.networkService, this.dialogService, this.schedulerService);

            var networkObservable = this.WhenAnyValue(x => x.NetworkAddress)
                                        .Select(this.networkService.LookupNetwork)
                                        .WhereNotNull();
            this.group = new CbusObservableApplicationGroup(networkObservable, applications, this.schedulerService, this.networkService, this.dialogService);
            this.group.BindIsModifiedTo(this);

            // Buffer(2, 1) pairs each ApplicationIndex with the one before it, so the handler runs
            // from the first real change on.
            this.group.WhenAnyValue(x => x.ApplicationIndex)
                .Buffer(2, 1)
                .Where(x => x.Count == 2)
                .Subscribe(x => this.OnApplicationIndexChanged(x[0], x[1]));
        }

        /// <summary>
        /// Implementation of ToString.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() => string.Empty;

        /// <summary>
        /// Initialises the current object from json attributes.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <param name="ppattributes">The dictionary of respective pp-attributes.</param>
        /// <param name="customattributes">The dictionary of respective custom attributes.</param>
        /// <param name="isInitializing">if set to <c>true</c> [is initializing].</param>
        /// <param name="isCancel">if set to <c>true</c> [is cancel].</param>
        public override void InitialiseFromAttributes(
            IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            IDictionary<string, string> ppattributes,
            IDictionary<string, string> customattributes,
            IDictionary<int, IDictionary<string, string>> daliattributes,
            bool isInitializing = true,
            bool isCancel = false)
        {
            // Only this logic group's pp-attributes go to the base class. The names come from
            // InitializeLogicAttributes, which must run first, or nothing passes the filter.
            var oids = GetOidEntryFromDbAttribute(attributes);
            var phyAttributes = new Dictionary<string, string>(
                ppattributes.Where(d => this.logicSectionPpAttributesName.Contains(d.Key)));
            base.InitialiseFromAttributes(oids, phyAttributes, customattributes, daliattributes, isInitializing, isCancel);

            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;

            // The finally block clears IsInitialising and IsCancel even if parsing throws, so
            // later edits are not treated as part of initialisation.
            try
            {
                if (ppattributes != null)
                {
                    // Variable format: the first two bits hold the application index (least significant first),
                    // the third bit is the recovery flag.
                    if (ppattributes.ContainsKey(this.attributeApplicationIndex))
                    {
                        // The recovery bit is read only when a restore level is also present. The
                        // restore level is hex and is used only when recovery is off. For example,
                        // "1 0 1 1 1 1 1 1" becomes "10111111"; the character at index 2 is '1',
                        // so PowerRecovery becomes -1.
                        if (ppattributes.ContainsKey(this.attributeLogicRestoreLevel))
                        {
                            // extract recovery bit
                            var recovery = DataHelper.ConvertToInteger(
                                new string(DataHelper.GetStringWithoutSpace(ppattributes[this.attributeApplicationIndex]).Where((x, y) => y == 2).ToArray()),
                                2);

                            this.recoveryenabled = recovery == 1;

                            // retrieve restore level
                            var pr = DataHelper.ConvertToInteger(ppattributes[this.attributeLogicRestoreLevel], 16);

                            // if true, recovery is checked
                            this.PowerRecovery = this.RecoveryEnabled ? -1 : pr;
                        }

                        // extract attribute without recovery bit
                        var attribute = new string(DataHelper.GetStringWithoutSpace(ppattributes[this.attributeApplicationIndex]).TakeWhile((x, y) => y < 2).Reverse().ToArray());
                        // The two index bits are stored least significant first, so they are
                        // reversed before parsing. ApplicationIndex is 1-based. For example, "10"
                        // reversed is "01", which is 1, giving index 2.
                        this.Group.ApplicationIndex = DataHelper.ConvertToInteger(attribute, 2) + 1;
                    }

                    if (ppattributes.ContainsKey(this.attributeGroup))
                    {
                        // The group address is stored as hex.
                        this.Group.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes[this.attributeGroup], 16);
                    }
                }
            }
            finally
            {
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }

        /// <summary>
        /// Serialises all attributes of this instance to respective dictionary values as string.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <param name="ppattributes">The dictionary of respective pp-attributes.</param>
        /// <param name="customattributes">The dictionary of respective custom attributes.</param>
        public override void SerialiseAllAttributes(
            out IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            out IDictionary<string, string> ppattributes,
            out IDictionary<string, string> customattributes,
            out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            if (attributes == null)
            {
                attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();
            }

            if (ppattributes == null)
            {
                ppattributes = new Dictionary<string, string>();
            }

            // ApplicationIndex must be 1 to 4 to fit in two bits. A larger index gives more digits
            // and moves the recovery bit away from index 2, where parsing reads it. For example,
            // index 2 gives "01", reversed to "10". The recovery bit is appended and the string is
            // padded with '1' to 8 characters.
            var binary = DataHelper.ConvertToBinary(this.Group.ApplicationIndex - 1).PadLeft(2, '0');
            var reversed = new string(binary.Reverse().ToArray());
            var recovery = (reversed + DataHelper.ConvertToBinary(this.RecoveryEnabled)).PadRight(8, '1');
            ppattributes[this.attributeApplicationIndex] = DataHelper.GetSpaceSeperatedString(recovery);
            ppattributes[this.attributeGroup] = DataHelper.ConvertToHexaDecimal(this.Group.SelectedGroupAddress);
            // With recovery on, PowerRecovery is -1 and is never written. The restore level that
            // was loaded is written back unchanged, or 0 if none was loaded.
            var initialrestorelevelvalue = this.InitialPpAttributes.ContainsKey(this.attributeLogicRestoreLevel)
                ? this.InitialPpAttributes[this.attributeLogicRestoreLevel]
                : DataHelper.ConvertToHexaDecimal(0);

            ppattributes[this.attributeLogicRestoreLevel] = this.RecoveryEnabled ? initialrestorelevelvalue : DataHelper.ConvertToHexaDecimal(this.PowerRecovery);
        }

        private void InitializeLogicAttributes()
        {
            // The attribute names are keyed by the logic number, so each logic group reads and
            // writes only its own entries.
            this.attributeGroup = $"LogicGA{this.logicnumber}";
            this.attributeApplicationIndex = $"LogicGA{this.logicnumber}Variable";
            this.attributeLogicRestoreLevel = $"LogicGroup{this.logicnumber}RestoreLevel";

            this.logicSectionPpAttributesName.AddRange(new[] { this.attributeApplicationIndex, this.attributeGroup, this.attributeLogicRestoreLevel });
        }

        internal void OnApplicationValueChangedInApplicationsCategory()
        {
            // Raised so the group address editor refreshes after the application changes in the
            // applications category.
            this.RaisePropertyChanged("SelectedGroupAddress");
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            if (propertyname == nameof(this.PowerRecovery))
            {
                return this.powerRecoveryCollection;
            }

            return base.GetStandardValuesForProperty(propertyname);
        }

        /// <summary>
        /// PowerRecovery always reports standard values, so it is shown as a combo box whatever the
        /// base class says.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname) => base.GetPropertyHasStandardValues(propertyname) || propertyname == nameof(this.PowerRecovery);

        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                // PowerRecovery is always enabled here, regardless of the base class.
                case "PowerRecovery": return true;
            }

            return base.GetPropertyEnabled(propertyname);
        }

        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case "PowerRecovery": return false;
            }

            return base.GetPropertyReadOnly(propertyname);
        }

        protected override void SetIsModified()
        {
            // the parent device will handle this in RunValidate
            this.unit.AccessRaisePropertyChanged("IsModified");
        }

        private async void OnApplicationIndexChanged(int previousAppIndex, int currentAppIndex)
        {
            // The previous index may have no entry, which yields null. The current index must have
            // one, or First throws.
            int? previousAppAddress = this.Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(previousAppIndex))?.Address;
            int currentAppAddress = this.Group.SelectedAppIndexItemSource.First(x => x.Index.Equals(currentAppIndex)).Address;

            // We need to handle this in 3 cases:
            // 1) if group is 255: then we don't need to check the group existence
            // 2) if group is defined: then we need to needAddMissingGroups based on group existance:
            //    a) we call the check every time the index is changed to make sure the group is exists in the selected application
            //    b) if it is valid, then group will display as normal
            //    c) if it is not valid then ask to add it after user consent, otherwise set it to 255
            // 3) if group is new created, we will not check it at this stage, because group index is not defined and it will cause network operation failure
            // e. g. if application is changed by the user, all groups need to be checked:
            // ask the user if we need to first add to current application or vice versa

            if (!previousAppAddress.HasValue)
            {
                // With no previous application there is nothing to compare, so the group is not
                // checked.
                return;
            }

            if (this.Group.SelectedGroupAddress == 255)
            {
                // 255 means no group is assigned, so there is nothing to look for in the new
                // application.
                return;
            }

            var newApplication = this.networkService.LookupApplication(this.NetworkAddress, currentAppAddress);
            if (newApplication == null)
            {
                Log.Warn($"C-Bus application {currentAppAddress} not found in cache for index {currentAppIndex}");
                // If the application is missing from the cache, the group is left unchanged and
                // only a warning is logged.
                return;
            }

            bool IsGroupAvailableInCurrentSelectedApplication(Group group) => group.Address.Equals(this.Group.SelectedGroupAddress);

            // Only the cached groups of the new application are checked, not the network.
            var isGroupAvailableInCurrentSelectedApplication = newApplication.ObservableGroupsCache.Items.Any(IsGroupAvailableInCurrentSelectedApplication);

            if (!isGroupAvailableInCurrentSelectedApplication)
            {
                // The continuation stays on the captured context, because the group's properties
                // are set after each await.
                var usersChoice = await IsUserWillingToCreateGroup(newApplication.Name).ConfigureAwait(true);

                if (!usersChoice)
                {
                    // user already knows this action will result in value assignment to maximum group value
                    // eg. clear custom group action for previous group value will not work because it is missing on the previous application
                    this.Group.SelectedGroupAddress = 255;
                    // If the user declines, the group is cleared to 255 instead of being created.
                    return;
                }

                var missingGroups = new[] { this.Group.SelectedGroupAddress };
                var previousApplication = this.networkService.LookupApplication(this.NetworkAddress, Convert.ToInt32(previousAppAddress));

                // "(1)" is appended only once, and the suffixed name is not checked again.
                string FormattedGroupName(int groupAddress)
                {
                    var name = CBusConstants.GetFormattedGroupName(currentAppAddress, groupAddress);
                    if (this.networkService.GroupNameExists(this.NetworkAddress, currentAppAddress, name))
                    {
                        name += "(1)";
                    }

                    return name;
                }

                // If the previous application is not in the cache, a fresh group is created with a
                // formatted name. Otherwise the group is copied from the previous application by a
                // paste limited to addresses 0 to 254.
                if (previousApplication == null)
                {
                    var groupName = FormattedGroupName(this.Group.SelectedGroupAddress);
                    await this.networkService.CreateGroupAsync(this.NetworkAddress, currentAppAddress, this.Group.SelectedGroupAddress, groupName);
                }
                else
                {
                    var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(this.CurrentProjectName, this.NetworkAddress, previousApplication.Address, missingGroups.ToList()));
                    await this.PasteHandler.PasteGroupsForPEApplicationChange(this.NetworkAddress, newApplication.Address, 0..254, pastedata).ConfigureAwait(true);
                }

                // The network is queried again to learn which groups now exist in the new
                // application.
                var groupsInCurrentSelectedApplication = await this.networkService.GetGroupsAsync(this.CurrentProjectName, this.NetworkAddress, newApplication.Address, missingGroups).ConfigureAwait(true);
                missingGroups = missingGroups.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).ToArray();

                // The property change is raised again so the editor shows the group that now
                // exists.
                if (!missingGroups.Contains(this.Group.SelectedGroupAddress))
                {
                    // group exists on current application
                    this.Group.RaisePropertyChanged(nameof(this.Group.SelectedGroupAddress));
                }

                // reset the group if it is still not present on the newly selected application
                bool IsGroupNotAvailableInNewlySelectedApplication(Group group) => group.Address.Equals(this.Group.SelectedGroupAddress);
                // The final check uses the cache, not the query result above. A group still absent
                // from the cache is cleared to 255.
                if (!newApplication.ObservableGroupsCache.Items.Any(IsGroupNotAvailableInNewlySelectedApplication))
                {
                    this.Group.SelectedGroupAddress = 255;
                }
            }
        }

        private async Task<bool> IsUserWillingToCreateGroup(string newApplicationName)
        {
            var dialogResult = await this.dialogService.ShowCustomDialogAsync(
                                    Common.Confirmation,
                                    PropertyEditor.AddMissingGroupsCaption,
                                    string.Format(PropertyEditor.AddMissingGroupsDescription, newApplicationName),
                                    new[] { DialogButton.Yes, DialogButton.No },
                                    default,
                                    DialogType.Warning)
                                .ConfigureAwait(true);
            // Anything other than Yes, including closing the dialog, counts as a refusal.
            return dialogResult.Reason == DialogReason.Yes;
        }

        /// <summary>
        /// The list has 102 entries: -1 for "restore to previous", then 0% to 100% in 1% steps,
        /// each stored as the level from PercentageToLevel.
        /// </summary>
        private ObservableCollectionExtended<KeyValueSelectionPair> GetPowerRecoveryCollection()
        {
            // Restore to previous level
            var powerRecoverycol = new ObservableCollectionExtended<KeyValueSelectionPair>
            {
                new KeyValueSelectionPair { SelectedValue = -1, DisplayValue = PropertyEditor.RestoreToPrevious }
            };

            // Custom power recovery
            for (int i = 0; i <= 100; i++)
            {
                int restoreLevel = DataHelper.PercentageToLevel(i);
                powerRecoverycol.Add(new KeyValueSelectionPair { SelectedValue = restoreLevel, DisplayValue = $"{i}%" });
            }

            return powerRecoverycol;
        }
    }
}
