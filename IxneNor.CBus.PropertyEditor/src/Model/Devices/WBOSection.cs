/*
 * Models a device's warn-before-off settings as a nested property-grid object: an enable group
 * picked from a live group list, a restore-to-previous flag and a recovery level in percent. The
 * constructor wires the group list to the network at NetworkAddress and subscribes
 * OnEnableGroupChanged, so choosing group 255 forces restore-to-previous on and resets the level.
 * InitialiseFromAttributes and SerialiseAllAttributes move the three WBO PP keys to and from these
 * properties. They pass group and level through the hexadecimal and level/percentage helpers in
 * DataHelper. Visibility and standard values are decided in the property-editor overrides, and
 * modification is reported on the parent device.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using FluentValidation;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.CGate;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using DisplayAttribute = System.ComponentModel.DataAnnotations.DisplayAttribute;

using NLog;
using IxneNor.CBus.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Security.Cryptography;

using IxneNor.CBus.Language; // to access PropertyEditor.Language

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// warn before off section comprising both group address and restore to previous default value
    /// </summary>
    public class WBOSection : BasePropertyEditorObject
    {
        /// <summary>
        /// Services taken in the constructor; the network, scheduler and dialog services are handed
        /// to the enable group, and the network service also resolves NetworkAddress.
        /// </summary>
        private readonly INetworkService networkService;
        private readonly ISchedulerService schedulerService;
        private readonly IDialogService dialogService;
        private readonly IDeviceService deviceService;

        /// <summary>
        /// The PP attribute keys this section owns: InitialiseFromAttributes passes the base only
        /// these keys, and SerialiseAllAttributes writes exactly these three.
        /// </summary>
        private readonly List<string> WBOPpAttributeName;

        /// <summary>
        /// Receives the IsModified notification from SetIsModified, so edits made here show up on
        /// the owning device.
        /// </summary>
        private BasePropertyEditorObject parentDevice;

        /// <summary>
        /// The 101 percent choices offered for WBO_RecovaryLevel, built once in the constructor.
        /// </summary>
        private ObservableCollectionExtended<KeyValueSelectionPair> recoverylevelsCollection;

        private bool wbo_restoretoPrevious;

        private ObservableCollectionExtended<KeyValueSelectionPair> wbomodes;

        private ObservableCollectionExtended<KeyValueSelectionPair> wbpowerRecoveryCollection;

        /// <summary>
        /// Backing field for WBO_EnableGroup, created in the constructor; the property itself has
        /// no setter.
        /// </summary>
        public CbusObservableGroup wbo_enablegroup;

        /// <summary>
        /// The enable group is chosen from the enable control application (203) of the device's
        /// network.
        /// </summary>
        public WBOSection(BasePropertyEditorObject parentPEObject, int networkAddress, INetworkService nsvc, ISchedulerService schsvc, IDialogService dgsvc, IDeviceService dvsvc)
        {
            this.parentDevice = parentPEObject;
            this.networkService = nsvc;
            this.schedulerService = schsvc;
            this.dialogService = dgsvc;
            this.deviceService = dvsvc;
            // NetworkAddress is set before the observables below are built, so WhenAnyValue starts
            // from this address.
            this.NetworkAddress = networkAddress;

            this.WBOPpAttributeName = new List<string> { "WBOEnableGroup", "WBOEnable", "WBOEnableGroupRestoreLevel" };
            // All lists are created before InitializeStandardValues runs, because it clears and
            // refills wbomodes and wbpowerRecoveryCollection and would fail on null.
            this.recoverylevelsCollection = this.GetRecoverylevelsCollections();
            this.wbomodes = new ObservableCollectionExtended<KeyValueSelectionPair>();
            this.wbpowerRecoveryCollection = new ObservableCollectionExtended<KeyValueSelectionPair>();
            this.InitializeStandardValues();

            // Each NetworkAddress change is looked up through the network service, and lookups
            // that return null are filtered out and never reach the group.
            var networkObservable = this.WhenAnyValue(x => x.NetworkAddress)
                                        .Select(this.networkService.LookupNetwork)
                                        .WhereNotNull();
            // The application number comes from a constant single-value observable, so only the
            // network changes over time.
            var applicationObservable = networkObservable.TryLatestApplicationObservable(Observable.Return(203), this.networkService);
            this.wbo_enablegroup = new CbusObservableGroup(networkObservable, applicationObservable, null,
                new CbusObservableGroup.GroupConfig { Sort = CbusObservableGroup.GroupConfig.SortNameAsc },
                new BaseGroupVM.GroupServices(this.schedulerService, this.networkService, this.dialogService));
            this.wbo_enablegroup.BindIsModifiedTo(this);
            // Subscribed last, after wbo_enablegroup is assigned, because OnEnableGroupChanged
            // reads WBO_EnableGroup; WhenAnyValue also delivers the current address at once, so
            // the reset check already runs here.
            this.wbo_enablegroup.WhenAnyValue(x => x.SelectedGroupAddress).Subscribe(this.OnEnableGroupChanged);
        }

        /// <summary>
        /// Recovery level in percent; SerialiseAllAttributes turns it back into a level with
        /// PercentageToLevel.
        /// </summary>
        private int recovaryLevel;

        /// <summary>
        /// Gets WBO_EnableGroup
        /// </summary>
        [Browsable(true)]
        [Display(Name = "WarnBeforeOffSectionEnableGroup",
            Description = "WarnBeforeOffSectionEnableGroup",
        GroupName = "CategoryWarnBeforeOff", ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableGroup WBO_EnableGroup { get => wbo_enablegroup; }

        /// <summary>
        /// Gets or Sets WBO_RestoreToPrevious
        /// </summary>
        [Browsable(true)]
        [Display(Name = "RestoreToPrevious",
            Description = "RestoreToPrevious",
        GroupName = "CategoryWarnBeforeOff", ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        public bool WBO_RestoreToPrevious
        {
            get => wbo_restoretoPrevious;
            set
            {
                this.SetPropertyIfChanged(ref wbo_restoretoPrevious, value);
                // GetPropertyVisibility makes the visibility of WBO_RecovaryLevel depend on this
                // flag, so its change is raised as well, letting the grid re-evaluate it.
                this.RaisePropertyChanged("WBO_RecovaryLevel");
            }
        }

        /// <summary>
        /// Gets or Sets WBO_RecovaryLevel
        /// </summary>
        [Browsable(true)]
        [Display(Name = "WBORecoveryLevel",
            Description = "WBORecoveryLevel",
            GroupName = "CategoryWarnBeforeOff", ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int WBO_RecovaryLevel
        {
            get => recovaryLevel;
            set 
            {
               
                this.SetPropertyIfChanged(ref recovaryLevel, value);
            } 
        }

        
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // The base sees only the OID entry from the database attributes and the PP keys listed
            // in WBOPpAttributeName; the full dictionaries are still read below.
            var oidAttributesEntry = this.GetOidEntryFromDbAttribute(attributes);
            // A null ppattributes is replaced by an empty dictionary, so the filter always
            // produces a dictionary.
            var PPAttributesEntry = new Dictionary<string, string>((ppattributes ?? new Dictionary<string, string>()).Where(d => WBOPpAttributeName.Contains(d.Key)));

            base.InitialiseFromAttributes(oidAttributesEntry, PPAttributesEntry, customattributes, daliattributes, isInitializing, isCancel);

            // Held only during the reads below and cleared in the finally block regardless of the
            // values passed in.
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;
            try
            {
                if (attributes != null)
                {
                }
                if (ppattributes != null)
                {
                    // The group is applied before the other two keys, so WBOEnable and
                    // WBOEnableGroupRestoreLevel, when present, are set after anything
                    // OnEnableGroupChanged does in response to the new group.
                    if (ppattributes.ContainsKey("WBOEnableGroup"))
                    {
                        // The stored group is read with radix 16, matching the
                        // ConvertToHexaDecimal call in SerialiseAllAttributes.
                        WBO_EnableGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes["WBOEnableGroup"], 16);
                    }
                    if (ppattributes.ContainsKey("WBOEnable"))
                    {
                        WBO_RestoreToPrevious = PPValue.ConvertPPValueToBool(ppattributes["WBOEnable"]);
                    }

                    if (ppattributes.ContainsKey("WBOEnableGroupRestoreLevel"))
                    {
                        // The stored value is a level, converted to the percentage used by the 0
                        // to 100 choice list.
                        WBO_RecovaryLevel = DataHelper.LevelToPercentage(DataHelper.ConvertToInteger(ppattributes["WBOEnableGroupRestoreLevel"], 16));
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
        /// Writes all device attributes and its corresponding values.
        /// </summary>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base output is kept, and the three WBO keys are then overwritten
            // unconditionally, even when the group is 255.
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            if (attributes == null)
                attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();
            if (ppattributes == null)
                ppattributes = new Dictionary<string, string>();

            ppattributes["WBOEnableGroup"] = DataHelper.ConvertToHexaDecimal(WBO_EnableGroup.SelectedGroupAddress);
            ppattributes["WBOEnable"] = PPValue.ConvertToPPValue(WBO_RestoreToPrevious, false, true);
            // The percentage is turned back into a level before hex formatting, the reverse of the
            // read path.
            ppattributes["WBOEnableGroupRestoreLevel"] = DataHelper.ConvertToHexaDecimal(DataHelper.PercentageToLevel(WBO_RecovaryLevel));
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                // Supplies the 0 to 100 percent list to the custom combo box editor declared on
                // this property.
                case "WBO_RecovaryLevel":
                    return this.recoverylevelsCollection;
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                // Example: group 255 hides both properties; group 10 with restore-to-previous
                // false shows the level, and switching restore-to-previous to true hides it again.
                case "WBO_RecovaryLevel":
                    return !this.WBO_RestoreToPrevious && this.WBO_EnableGroup.SelectedGroupAddress != 255;
                case "WBO_RestoreToPrevious":
                    return this.WBO_EnableGroup.SelectedGroupAddress != 255;
            }

            return base.GetPropertyVisibility(propertyname);
        }

        /// <summary>
        /// WBOSection comprises two group objects,therefore we are returning respected values.
        /// </summary>
        public int GetApplication(string propertyname)
        {
            switch (propertyname)
            {
                case "WBO_EnableGroup":
                    break;
            }
            return 255;
        }

        /// <summary>
        /// Instead of marking itself, the section raises IsModified on the parent device, so the
        /// parent's bindings refresh when anything here changes.
        /// </summary>
        protected override void SetIsModified()
        {
            this.parentDevice.RaisePropertyChanged(nameof(this.IsModified));
        }

        /// <summary>
        /// Builds 101 entries from 0 to 100; for example i = 25 gives SelectedValue 25, shown as
        /// "25 %".
        /// </summary>
        private ObservableCollectionExtended<KeyValueSelectionPair> GetRecoverylevelsCollections()
        {
            var collection = new ObservableCollectionExtended<KeyValueSelectionPair>();
            for (int i = 0; i <= 100; i++)
            {
                collection.Add(new KeyValueSelectionPair { SelectedValue = i, DisplayValue = $"{i} %" });
            }
            return collection;
        }

        /// <summary>
        /// Update the WBO_EnableGroup group to 255 when the value is non-zero.
        /// </summary>
        /// <param name="value">The value that decides whether the group is reset</param>
        private void UpdateEnableGroup(int value)
        {
            // For example, a value of 2 moves the group to 255, which through the group
            // subscription also triggers ResetRecoveryLevel; 0 leaves the group as it is.
            if (value != 0)
            {
                this.WBO_EnableGroup.SelectedGroupAddress = 255 ;
            }
        }

        /// <summary>
        ///If the selected WBO_EnableGroup is 255 then default reset occurs.
        /// </summary>
        private void ResetRecoveryLevel()
        {
            // Only group 255 causes a reset: restore-to-previous is forced on and the level is set
            // from level value 255, and GetPropertyVisibility then hides both properties.
            if (this.WBO_EnableGroup.SelectedGroupAddress == 255)
            {
                this.WBO_RecovaryLevel = DataHelper.LevelToPercentage(255);
                this.WBO_RestoreToPrevious = true;
            }
        }

        private void InitializeStandardValues()
        {
            // Rebuilding both lists reads the Language.PropertyEditor texts again for their
            // display values.
            this.UpdateWBOModes();
            this.UpdateWBOpowerRecoveryCollectio();
        }

        private void UpdateWBOModes()
        {
            this.wbomodes.Clear();
            this.wbomodes.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = Language.PropertyEditor.WBOModeEnabled });
            this.wbomodes.Add(new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = Language.PropertyEditor.WBOModeControlledbyGroup });
            this.wbomodes.Add(new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = Language.PropertyEditor.WBOModeDisabled });
        }

        private void UpdateWBOpowerRecoveryCollectio()
        {
            // Entries are added in the order 0, 2, 1, so list position and SelectedValue differ;
            // find items by SelectedValue, not by index.
            this.wbpowerRecoveryCollection.Clear();
            this.wbpowerRecoveryCollection.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = Language.PropertyEditor.RestoreToPrevious });
            this.wbpowerRecoveryCollection.Add(new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = Language.PropertyEditor.WBORestoreToDisabled });
            this.wbpowerRecoveryCollection.Add(new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = Language.PropertyEditor.WBORestoreToEnabled });
        }

        /// <summary>
        /// The argument is ignored, and any call rebuilds both lists.
        /// </summary>
        private void OnStandardValuesRefresh(int value) => this.InitializeStandardValues();

        private void OnEnableGroupChanged(int groupAddress)
        {
            // Both change notifications are raised even when no reset happened, because the
            // visibility of both properties depends on the group address.
            this.ResetRecoveryLevel();
            this.RaisePropertyChanged("WBO_RestoreToPrevious");
            this.RaisePropertyChanged("WBO_RecovaryLevel");
        }
        
    }
}
