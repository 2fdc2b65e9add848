/*
 * Presents one dimmer channel's advanced logic settings in a property grid: a logic function and
 * four logic groups, each a CbusObservableApplicationGroup. The constructor builds the four groups
 * on the unit's network, then links them with reactive subscriptions. Group membership is mirrored
 * both ways with the channel's GA13 to GA16 associations, and application index and group address
 * both ways with the unit's LogicGroup1 to LogicGroup4. Every link skips the value emitted on
 * subscribe, and the outgoing links write only when the target differs, which stops changes from
 * echoing back and forth. InitialiseFromAttributes loads saved values from pp attributes while the
 * initialising flags are raised, and lowers them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using Resources = IxneNor.CBus.Language.PropertyEditor;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;


/// <summary>
/// ExpandableObjectConverter lets the grid expand this object into its child properties; ToString
/// returns an empty string, so the collapsed row shows no text.
/// </summary>
[TypeConverter(typeof(ExpandableObjectConverter))]
public class NCCDimmerAdvancedChannelLogic : BasePropertyEditorObject
{
    /// <summary>
    /// Zero-based positions of the four groups, used to choose which channel association or unit
    /// logic group a subscription writes to.
    /// </summary>
    protected enum LogicGroupNumber
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
    }

    /// <summary>
    /// Bundles the three services so a caller can inject them together, or pass null to have them
    /// resolved in the constructor.
    /// </summary>
    public record BaseDimmerServices(
        ISchedulerService SchedulerService,
        INetworkService NetworkService,
        IDialogService DialogService);

    /// <summary>
    /// Attribute key names, built once per channel by InitializeAdvancedLogicSectionAttribute and
    /// used as dictionary keys in InitialiseFromAttributes.
    /// </summary>
    private string attributeLogicGroupAssignments;
    private string attributeLogicFunction;

    private string attribute1Group;
    private string attribute2Group;
    private string attribute3Group;
    private string attribute4Group;

    private string attribute1ApplicationIndex;
    private string attribute2ApplicationIndex;
    private string attribute3ApplicationIndex;
    private string attribute4ApplicationIndex;

    private DimmerChannelLogic dimmerChannelLogic;
    private ILogicGroupDeviceSupport logicGroupDevice;

    private int logicfunction;
    private CbusObservableApplicationGroup logicgroup1;
    private CbusObservableApplicationGroup logicgroup2;
    private CbusObservableApplicationGroup logicgroup3;
    private CbusObservableApplicationGroup logicgroup4;

    protected readonly ISchedulerService schedulerService;
    protected readonly INetworkService networkService;
    protected readonly IDialogService dialogService;

    /// <summary>
    /// The ten logic-section key names, used to filter the pp attributes before they go to the base
    /// class.
    /// </summary>
    private List<string> logicSectionPpAttributesName;

    /// <summary>
    /// Shows the unit's four logic groups for one channel: membership follows the channel's
    /// GA13 to GA16 associations, and application index and group address follow the unit's own
    /// logic groups, in both directions. Services passed as null are resolved from the Splat
    /// locator.
    /// </summary>
    public NCCDimmerAdvancedChannelLogic(
        ILogicGroupDeviceSupport logicGroupDeviceSupport,
        DimmerChannelLogic chLogic,
        IObservable<DynamicData.IChangeSet<CbusObservableApplication>> applications,
        BaseDimmerServices svc)
    {
        (schedulerService, networkService, dialogService) = svc ?? new BaseDimmerServices(
            Splat.Locator.Current.GetService(typeof(ISchedulerService)) as ISchedulerService,
            Splat.Locator.Current.GetService(typeof(INetworkService)) as INetworkService,
            Splat.Locator.Current.GetService(typeof(IDialogService)) as IDialogService);
        logicGroupDevice = logicGroupDeviceSupport;
        dimmerChannelLogic = chLogic;
        logicSectionPpAttributesName = new List<string>();
        // Must run after dimmerChannelLogic is assigned, because the key names read its
        // ChannelNumber.
        InitializeAdvancedLogicSectionAttribute();

        // The logic groups live on the unit's network.
        var unit = logicGroupDeviceSupport as BasePropertyEditorObject ?? this;
        // Looks the network up again each time the unit's NetworkAddress changes, and drops
        // lookups that return null; when the unit support is not a BasePropertyEditorObject, or is
        // null, this object's own NetworkAddress is used.
        var networkObservable = unit.WhenAnyValue(x => x.NetworkAddress)
                                    .Select(networkService.LookupNetwork)
                                    .WhereNotNull();
        // One config instance is shared by all four groups, each of which shows its membership
        // control.
        var config = new CbusObservableApplicationGroup.ApplicationGroupConfig { IsMemberVisible = true };
        logicgroup1 = new CbusObservableApplicationGroup(networkObservable, applications, schedulerService, networkService, dialogService, config);
        logicgroup2 = new CbusObservableApplicationGroup(networkObservable, applications, schedulerService, networkService, dialogService, config);
        logicgroup3 = new CbusObservableApplicationGroup(networkObservable, applications, schedulerService, networkService, dialogService, config);
        logicgroup4 = new CbusObservableApplicationGroup(networkObservable, applications, schedulerService, networkService, dialogService, config);

        // The two arrays are paired by position, so groups[i] always works with numbers[i], for
        // example logicgroup3 with LogicGroupNumber.Three.
        var groups = new[] { logicgroup1, logicgroup2, logicgroup3, logicgroup4 };
        var numbers = new[] { LogicGroupNumber.One, LogicGroupNumber.Two, LogicGroupNumber.Three, LogicGroupNumber.Four };
        for (var i = 0; i < groups.Length; i++)
        {
            // Outgoing links: membership goes to the channel's associations, and index and address
            // go to the unit's groups.
            SubscribeToIsMemberChange(groups[i], numbers[i]);
            SubscribeToApplicationIndexChange(groups[i], numbers[i]);
            SubscribeToGroupAddressChange(groups[i], numbers[i]);
        }

        // Incoming links: a later change to an association sets IsMember on the matching group;
        // GA13 feeds group 1 through GA16 feeding group 4.
        SubscribeToAssociationChange(chLogic.WhenAnyValue(x => x.LogicGA13Association), logicgroup1);
        SubscribeToAssociationChange(chLogic.WhenAnyValue(x => x.LogicGA14Association), logicgroup2);
        SubscribeToAssociationChange(chLogic.WhenAnyValue(x => x.LogicGA15Association), logicgroup3);
        SubscribeToAssociationChange(chLogic.WhenAnyValue(x => x.LogicGA16Association), logicgroup4);

        // Without a unit there is no incoming link for index or address, and the groups keep only
        // what InitialiseFromAttributes or the user sets.
        if (logicGroupDeviceSupport != null)
        {
            var unitGroups = new[] { logicGroupDeviceSupport.LogicGroup1, logicGroupDeviceSupport.LogicGroup2, logicGroupDeviceSupport.LogicGroup3, logicGroupDeviceSupport.LogicGroup4 };
            for (var i = 0; i < groups.Length; i++)
            {
                // A missing unit group gets no incoming link, while the other positions are still
                // wired.
                if (unitGroups[i] == null)
                {
                    continue;
                }

                // Together with the outgoing links at 102 and 103 this gives a two-way binding;
                // the inequality checks in the outgoing handlers keep a value that arrives from
                // the unit from being written back to it.
                SubscribeToApplicationIndexChange(unitGroups[i].Group.WhenAnyValue(x => x.ApplicationIndex), groups[i]);
                SubscribeToGroupAddressChange(unitGroups[i].Group.WhenAnyValue(x => x.SelectedGroupAddress), groups[i]);
            }
        }

        // Unlike the other links this has no Skip(1), so it also fires once at construction with
        // the field's starting value of 0; if the channel's LogicFunction differs, it is set to 0.
        this.WhenAnyValue(x => x.LogicFunction).Subscribe(OnLogicFunctionChanged);
    }

    #region Properties

    /// <summary>
    /// Edited with a radio list whose choices come from GetStandardValuesForProperty, which hands
    /// back the channel's LogicFunctionsCollection.
    /// </summary>
    [Browsable(true)]
    [Display(Name = "Type", Description = "LogicGroup_TypeDescription", ResourceType = typeof(Resources),
        Order = 1)]
    [Editor(typeof(NCCLogicTypeRadioListEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public int LogicFunction
    {
        get => logicfunction;
        set => this.SetPropertyIfChanged(ref logicfunction, value);
    }

    /// <summary>
    /// Read straight from the channel logic, so this object and the channel share one list of
    /// functions.
    /// </summary>
    [Browsable(false)]
    public ObservableCollectionExtended<object> LogicFunctionsCollection => dimmerChannelLogic.LogicFunctionsCollection;

    [Browsable(false)]
    public bool IsLogicFunctionEnabled => dimmerChannelLogic.IsLogicFunctionEnabled;

    [Browsable(true)]
    [Display(Name = "LogicGroup1", Description = "LogicGroup1", ResourceType = typeof(Resources),
        Order = 2)]
    [Editor(
        typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public CbusObservableApplicationGroup LogicGroup1
    {
        get => logicgroup1;
        set => this.SetPropertyIfChanged(ref logicgroup1, value);
    }

    [Browsable(true)]
    [Display(Name = "LogicGroup2", Description = "LogicGroup2", ResourceType = typeof(Resources),
        Order = 3)]
    [Editor(
        typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public CbusObservableApplicationGroup LogicGroup2
    {
        get => logicgroup2;
        set => this.SetPropertyIfChanged(ref logicgroup2, value);
    }

    [Browsable(true)]
    [Display(Name = "LogicGroup3", Description = "LogicGroup3", ResourceType = typeof(Resources),
        Order = 4)]
    [Editor(
        typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public CbusObservableApplicationGroup LogicGroup3
    {
        get => logicgroup3;
        set => this.SetPropertyIfChanged(ref logicgroup3, value);
    }

    [Browsable(true)]
    [Display(Name = "LogicGroup4", Description = "LogicGroup4", ResourceType = typeof(Resources),
        Order = 5)]
    [Editor(
        typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public CbusObservableApplicationGroup LogicGroup4
    {
        get => logicgroup4;
        set => this.SetPropertyIfChanged(ref logicgroup4, value);
    }

    #endregion

    #region Methods

    public override string ToString()
    {
        return string.Empty;
    }

    /// <summary>
    /// LogicFunction is always enabled, whatever the base class would answer; every other property
    /// follows the base.
    /// </summary>
    public override bool GetPropertyEnabled(string propertyname)
    {
        switch (propertyname)
        {
            case "LogicFunction":
                return true;
        }

        return base.GetPropertyEnabled(propertyname);
    }

    /// <summary>
    /// LogicFunction is never read-only here; other properties defer to the base.
    /// </summary>
    public override bool GetPropertyReadOnly(string propertyname)
    {
        switch (propertyname)
        {
            case "LogicFunction":
                return false;
        }

        return base.GetPropertyReadOnly(propertyname);
    }

    /// <summary>
    /// Reports standard values for LogicFunction so the grid offers a fixed set of choices instead
    /// of free entry.
    /// </summary>
    public override bool GetPropertyHasStandardValues(string propertyname)
    {
        switch (propertyname)
        {
            case "LogicFunction":
                return true;
        }

        return base.GetPropertyHasStandardValues(propertyname);
    }

    public override bool GetPropertyVisibility(string propertyname)
    {
        return base.GetPropertyVisibility(propertyname);
    }

    public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
    {
        switch (propertyname)
        {
            case "LogicFunction":
                return LogicFunctionsCollection;
        }

        return base.GetStandardValuesForProperty(propertyname);
    }

    /// <summary>
    /// Parses the saved logic-section values into the properties; every assignment runs with the
    /// initialising flags raised.
    /// </summary>
    public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
        IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes,
        IDictionary<int, IDictionary<string, string>> daliattributes,
        bool isInitializing = true, bool isCancel = false)
    {
        #region "Dimmer Logic Section PP Attributes Initialization"

        // The base class receives the converted database attributes and only the logic-section pp
        // attributes, selected by the ten keys in logicSectionPpAttributesName.
        var oidAttributes = GetOidEntryFromDbAttribute(attributes);
        var appplicationAttributes =
            new Dictionary<string, string>(ppattributes.Where(d => logicSectionPpAttributesName.Contains(d.Key)));

        #endregion

        base.InitialiseFromAttributes(oidAttributes, appplicationAttributes, customattributes, daliattributes,
            isInitializing, isCancel);

        #region "Prepare properties"

        #region "Set Logic Application Group Device Initializing and canceling"

        // The flags are raised on this object and on all four groups before any property is
        // assigned, so each assignment below sees them.
        LogicGroup4.IsInitialising =
            LogicGroup3.IsInitialising =
                LogicGroup2.IsInitialising = LogicGroup1.IsInitialising = IsInitialising = isInitializing;
        IsCancel = isCancel;

        #endregion

        try
        {
            #region "Check if Known PP Attributes"

            if (ppattributes is not null)
            {
                // Only the first non-space character of the value is kept and converted with base
                // 2, so that single digit alone decides the function; a value of "1 0" gives 1.
                if (ppattributes.ContainsKey(attributeLogicFunction))
                {
                    var logicFunction =
                        DataHelper.ConvertToInteger(
                            string.Concat(DataHelper.GetStringWithoutSpace(ppattributes[attributeLogicFunction])
                                .Where((x, index) => index == 0)), 2);

                    LogicFunction = logicFunction;
                }

                // Takes the first two non-space characters, reverses them and reads them in base
                // 2, then adds one. Example: "01" becomes "10", which is 2, so ApplicationIndex is
                // 3. These Variable keys are read without a ContainsKey check, so the dictionary
                // is expected to hold them.
                var applicationIndexLogicGroup1 = DataHelper.GetStringWithoutSpace(ppattributes[attribute1ApplicationIndex])
                    .TakeWhile((x, y) => y < 2).Reverse();
                LogicGroup1.ApplicationIndex = DataHelper.ConvertToInteger(string.Concat(applicationIndexLogicGroup1), 2) + 1;

                var applicationIndexLogicGroup2 = DataHelper.GetStringWithoutSpace(ppattributes[attribute2ApplicationIndex])
                    .TakeWhile((x, y) => y < 2).Reverse();
                LogicGroup2.ApplicationIndex = DataHelper.ConvertToInteger(string.Concat(applicationIndexLogicGroup2), 2) + 1;

                var applicationIndexLogicGroup3 = DataHelper.GetStringWithoutSpace(ppattributes[attribute3ApplicationIndex])
                    .TakeWhile((x, y) => y < 2).Reverse();
                LogicGroup3.ApplicationIndex = DataHelper.ConvertToInteger(string.Concat(applicationIndexLogicGroup3), 2) + 1;

                var applicationIndexLogicGroup4 = DataHelper.GetStringWithoutSpace(ppattributes[attribute4ApplicationIndex])
                    .TakeWhile((x, y) => y < 2).Reverse();
                LogicGroup4.ApplicationIndex = DataHelper.ConvertToInteger(string.Concat(applicationIndexLogicGroup4), 2) + 1;

                // Group addresses are stored as hexadecimal text, so "1F" selects address 31; a
                // missing key leaves the current address unchanged.
                if (ppattributes.ContainsKey(attribute1Group))
                    LogicGroup1.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes[attribute1Group], 16);

                if (ppattributes.ContainsKey(attribute2Group))
                    LogicGroup2.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes[attribute2Group], 16);

                if (ppattributes.ContainsKey(attribute3Group))
                    LogicGroup3.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes[attribute3Group], 16);

                if (ppattributes.ContainsKey(attribute4Group))
                    LogicGroup4.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes[attribute4Group], 16);

                if (ppattributes.ContainsKey(attributeLogicGroupAssignments))
                {
                    // Character i sets membership of group i+1, with '1' meaning member and any
                    // other character meaning not. "1010" makes groups 1 and 3 members; characters
                    // past the fourth are ignored, and a shorter string leaves the remaining
                    // groups unchanged.
                    var logicGroup = DataHelper.GetStringWithoutSpace(ppattributes[attributeLogicGroupAssignments]);
                    for (int i = 0; i < logicGroup.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                LogicGroup1.IsMember = logicGroup[i] == '1';
                                break;
                            case 1:
                                LogicGroup2.IsMember = logicGroup[i] == '1';
                                break;
                            case 2:
                                LogicGroup3.IsMember = logicGroup[i] == '1';
                                break;
                            case 3:
                                LogicGroup4.IsMember = logicGroup[i] == '1';
                                break;
                        }
                    }
                }
            }

            #endregion
        }
        finally
        {
            #region "Reset Logic Application Group Device Initialisation and canceling"

            // Lowered in finally, so the flags are cleared even when parsing throws.
            LogicGroup4.IsInitialising =
                LogicGroup3.IsInitialising =
                    LogicGroup2.IsInitialising = LogicGroup1.IsInitialising = IsInitialising = false;
            IsCancel = false;

            #endregion
        }

        #endregion
    }

    private void InitializeAdvancedLogicSectionAttribute()
    {
        // The key uses the channel number minus one, so channel 1 reads "Ch0LogicAssignments" and
        // "Ch0LogicType".
        attributeLogicGroupAssignments = $"Ch{dimmerChannelLogic.ChannelNumber - 1}LogicAssignments";
        attributeLogicFunction = $"Ch{this.dimmerChannelLogic.ChannelNumber - 1}LogicType";

        // The group-address and Variable keys carry no channel number, so every channel reads the
        // same unit-level entries.
        attribute1Group = $"LogicGA{1}";
        attribute2Group = $"LogicGA{2}";
        attribute3Group = $"LogicGA{3}";
        attribute4Group = $"LogicGA{4}";

        attribute1ApplicationIndex = $"LogicGA{1}Variable";
        attribute2ApplicationIndex = $"LogicGA{2}Variable";
        attribute3ApplicationIndex = $"LogicGA{3}Variable";
        attribute4ApplicationIndex = $"LogicGA{4}Variable";

        // These names feed the filter in InitialiseFromAttributes; a key missing from this list
        // would not reach the base class.
        logicSectionPpAttributesName.AddRange(new[]
        {
            attributeLogicGroupAssignments, attributeLogicFunction,
            attribute1Group, attribute2Group, attribute3Group, attribute4Group,
            attribute1ApplicationIndex, attribute2ApplicationIndex, attribute3ApplicationIndex,
            attribute4ApplicationIndex
        });
    }


    /// <summary>
    /// Raises a change notification for LogicFunction only while initialising or cancelling, so
    /// bound editors re-read the value; at any other time it does nothing.
    /// </summary>
    internal void UpdateLogicFunction(bool isInitializing, bool isCancel)
    {
        if (isInitializing || isCancel)
        {
            this.RaisePropertyChanged(nameof(LogicFunction));
        }
    }

    /// <summary>
    /// Skip(1) drops the value WhenAnyValue emits on subscribe, so only later membership changes
    /// reach the channel. The inequality check stops a value that just came in through
    /// SubscribeToAssociationChange from being written straight back.
    /// </summary>
    protected System.IDisposable SubscribeToIsMemberChange(CbusObservableApplicationGroup logicGroup,
        LogicGroupNumber logicGroupNumber)
    {
        return logicGroup.WhenAnyValue(x => x.IsMember)
            .Skip(1)
            .Subscribe(x =>
            {
                switch (logicGroupNumber)
                {
                    case LogicGroupNumber.One:
                        if (dimmerChannelLogic.LogicGA13Association != x)
                        {
                            dimmerChannelLogic.LogicGA13Association = x;
                        }

                        break;
                    case LogicGroupNumber.Two:
                        if (dimmerChannelLogic.LogicGA14Association != x)
                        {
                            dimmerChannelLogic.LogicGA14Association = x;
                        }

                        break;
                    case LogicGroupNumber.Three:
                        if (dimmerChannelLogic.LogicGA15Association != x)
                        {
                            dimmerChannelLogic.LogicGA15Association = x;
                        }

                        break;
                    case LogicGroupNumber.Four:
                        if (dimmerChannelLogic.LogicGA16Association != x)
                        {
                            dimmerChannelLogic.LogicGA16Association = x;
                        }

                        break;
                }
            });
    }

    /// <summary>
    /// Sends later index changes to the matching unit group; this handler reads
    /// logicGroupDevice.LogicGroupN.Group directly, so a change that reaches it expects the unit
    /// and that group to exist.
    /// </summary>
    protected System.IDisposable SubscribeToApplicationIndexChange(CbusObservableApplicationGroup logicGroup,
        LogicGroupNumber logicGroupNumber)
    {
        return logicGroup.WhenAnyValue(x => x.ApplicationIndex).Skip(1).Subscribe(x =>
        {
            switch (logicGroupNumber)
            {
                case LogicGroupNumber.One:
                    if (logicGroupDevice.LogicGroup1.Group.ApplicationIndex != x)
                    {
                        logicGroupDevice.LogicGroup1.Group.ApplicationIndex = x;
                    }

                    break;
                case LogicGroupNumber.Two:
                    if (logicGroupDevice.LogicGroup2.Group.ApplicationIndex != x)
                    {
                        logicGroupDevice.LogicGroup2.Group.ApplicationIndex = x;
                    }

                    break;
                case LogicGroupNumber.Three:
                    if (logicGroupDevice.LogicGroup3.Group.ApplicationIndex != x)
                    {
                        logicGroupDevice.LogicGroup3.Group.ApplicationIndex = x;
                    }

                    break;
                case LogicGroupNumber.Four:
                    if (logicGroupDevice.LogicGroup4.Group.ApplicationIndex != x)
                    {
                        logicGroupDevice.LogicGroup4.Group.ApplicationIndex = x;
                    }

                    break;
            }
        });
    }

    /// <summary>
    /// Same pattern as the index handler, for the selected group address.
    /// </summary>
    protected System.IDisposable SubscribeToGroupAddressChange(CbusObservableApplicationGroup logicGroup,
        LogicGroupNumber logicGroupNumber)
    {
        return logicGroup.WhenAnyValue(x => x.SelectedGroupAddress).Skip(1).Subscribe(x =>
        {
            switch (logicGroupNumber)
            {
                case LogicGroupNumber.One:
                    if (logicGroupDevice.LogicGroup1.Group.SelectedGroupAddress != x)
                    {
                        logicGroupDevice.LogicGroup1.Group.SelectedGroupAddress = x;
                    }

                    break;
                case LogicGroupNumber.Two:
                    if (logicGroupDevice.LogicGroup2.Group.SelectedGroupAddress != x)
                    {
                        logicGroupDevice.LogicGroup2.Group.SelectedGroupAddress = x;
                    }

                    break;
                case LogicGroupNumber.Three:
                    if (logicGroupDevice.LogicGroup3.Group.SelectedGroupAddress != x)
                    {
                        logicGroupDevice.LogicGroup3.Group.SelectedGroupAddress = x;
                    }

                    break;
                case LogicGroupNumber.Four:
                    if (logicGroupDevice.LogicGroup4.Group.SelectedGroupAddress != x)
                    {
                        logicGroupDevice.LogicGroup4.Group.SelectedGroupAddress = x;
                    }

                    break;
            }
        });
    }

    /// <summary>
    /// BindTo assigns every later association value to the group's IsMember; the first, current
    /// value is skipped.
    /// </summary>
    protected System.IDisposable SubscribeToAssociationChange(IObservable<bool> trackingObject,
        CbusObservableApplicationGroup logicGroup)
    {
        return trackingObject
            .Skip(1)
            .BindTo(logicGroup, x => x.IsMember);
    }

    /// <summary>
    /// Binds later unit index values to the local group; the value at subscription time is skipped,
    /// so the local group keeps whatever it held at construction.
    /// </summary>
    protected System.IDisposable SubscribeToApplicationIndexChange(IObservable<int> trackingObject,
        CbusObservableApplicationGroup logicGroup)
    {
        return trackingObject
            .Skip(1)
            .BindTo(logicGroup, x => x.ApplicationIndex);
    }

    /// <summary>
    /// Same as the index binding, for the group address.
    /// </summary>
    protected System.IDisposable SubscribeToGroupAddressChange(IObservable<int> trackingObject,
        CbusObservableApplicationGroup logicGroup)
    {
        return trackingObject
            .Skip(1).BindTo(logicGroup, x => x.SelectedGroupAddress);
    }

    /// <summary>
    /// Compares the field rather than the parameter x, and writes to the channel only when its
    /// value differs, so the channel sees no redundant change.
    /// </summary>
    void OnLogicFunctionChanged(int x)
    {
        if (dimmerChannelLogic.LogicFunction != logicfunction)
        {
            dimmerChannelLogic.LogicFunction = logicfunction;
        }
    }

    #endregion
}
