/*
 * Models one relay output channel of a unit for the property editor. It loads the channel's name,
 * group address, application index and interlock settings from device attribute dictionaries and
 * writes them back. Attribute keys are built from the channel number in the constructor, so an
 * instance reads and writes only its own channel's entries. The channel name is checked for
 * uniqueness on the network whenever it is set outside loading or cancelling. A nested advanced
 * section shares the channel's logic object, and both InitialiseFromAttributes and
 * SerialiseAllAttributes hand off to it after handling the channel's own values.
 */
using IxneNor.CBus.Services;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

/// <summary>
/// Based nccChannel for Designer model
/// </summary>
/// 
[TypeConverter(typeof(ExpandableObjectConverter))]
public class NCCRELDNChannel : BaseNCCChannel
{
	#region FIELDS

	#region CONST

	/// <summary>
	/// Key names for this channel's pp attributes, set by InitializeRelayAttributes with the
	/// channel number embedded, so channel 3 uses "Ch3GroupAddress".
	/// </summary>
	private string attributeApplicationIndex;
	private string attributeGroup;
	private string attributeInterlockMask;
	private string attributeInterlockPriority;
	private string dbattributeChannelName;
	/// <summary>
	/// Filter for the pp keys passed to the base class; the interlock keys are not in it, so only
	/// this class's own parsing reads them.
	/// </summary>
	private List<string> channelSectionPpAttributesName;
	/// <summary>
	/// Db keys kept when picking the channel entry for the base class: "OID" and this channel's
	/// TagName path.
	/// </summary>
	private List<string> channelDbAttributeName;

	#endregion CONST

	private DimmerChannelLogic relayChannelLogic;
	private string channelName;
	private string channelLocation;
	private CbusObservableApplicationGroup groups;
	/// <summary>
	/// Holds the uniqueness rule for ChannelName, set up in the constructor.
	/// </summary>
	private readonly NccDeviceChannelValidator validator;

	#endregion FIELDS

	#region CTOR

	/// <summary>
	/// Relay channel <paramref name="channelNumber"/> of a relay unit. The channel name must be
	/// unique among the unit's channels on the network.
	/// </summary>
	public NCCRELDNChannel(IPropertyEditorObject parentPEObject, int channelNumber, int networkAddress, IObservable<DynamicData.IChangeSet<CbusObservableApplication>> applications, INetworkService nsvc, ISchedulerService schsvc)
		: base(parentPEObject, channelNumber, networkAddress, applications, nsvc, schsvc)
	{
		groups = Group;
		channelSectionPpAttributesName = new List<string>();
		channelDbAttributeName = new List<string>();
		// Must run after the two lists above are created, since it appends to them, and after the
		// base constructor so ChannelNumber is already set.
		InitializeRelayAttributes();

		// The current name always passes, so setting an unchanged name is not reported as a
		// duplicate. Other names are looked up against this network, the group's application and
		// the parent device address, with 0 used when there is no parent device.
		validator = new NccDeviceChannelValidator
		{
			IsUniqueChannelNameFunc = name => name == ChannelName
				|| !networkService.ChannelNameExists(NetworkAddress, Group.ApplicationAddress, parentDevice?.DeviceAddress ?? 0, name)
		};

		// The logic observes ChannelName through WhenAnyValue, so renames reach it without extra
		// calls; the same instance is handed to the advanced section below.
		relayChannelLogic = new DimmerChannelLogic(parentPEObject, channelNumber, this.WhenAnyValue(x => x.ChannelName), schedulerService);
		advanced = new NCCRelayChannelAdvanced(parentPEObject, relayChannelLogic, channelNumber, applications,
			new BaseRelayChannelAdvancedSection.BaseRelayServices(schedulerService, networkService, dialogService));
	}
	#endregion CTOR

	#region PROPERTIES

	[Browsable(false)]
	public DimmerChannelLogic RelayChannelLogic => relayChannelLogic;

	[Browsable(true)]
	[Display(Name = nameof(Language.PropertyEditor.ChannelName), Description = nameof(Language.PropertyEditor.ChannelNameDescription), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
	public string ChannelName
	{
		get => channelName;
		set
		{
			// Validation is skipped while loading or cancelling, so stored names are accepted as
			// they are. Otherwise an invalid name throws ArgumentException with the validator's
			// message, and the field keeps its old value.
			if(!IsInitialising && !IsCancel)
            {
				if(!validator.ValidateChannelName(value, out var error))
                {
					throw new ArgumentException(error);
                }
            }
			this.SetPropertyIfChanged(ref channelName, value);
		}
	}

	[Browsable(true)]
	[Display(Name = nameof(Language.PropertyEditor.DimmerChannelAdvanced), Description = nameof(Language.PropertyEditor.DimmerChannelAdvanced), ResourceType = typeof(Language.PropertyEditor), Order = 5)]
	public NCCRelayChannelAdvanced Advanced => advanced;

	private NCCRelayChannelAdvanced advanced;
	private int interlockmask;
	private int channelinterlockpriority;

	/// <summary>
	/// Hidden from the grid; it is set only from the stored attributes and written back as a
	/// two-byte hexadecimal value.
	/// </summary>
	[Browsable(false)]
	public int InterlockMask
	{
		get => interlockmask;
		set => this.SetPropertyIfChanged(ref interlockmask, value);
	}

	[Browsable(false)]
	public int ChannelInterlockPriority
	{
		get => channelinterlockpriority;
		set => this.SetPropertyIfChanged(ref channelinterlockpriority, value);
	}

	#endregion PROPERTIES

	#region METHODS

	public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
	{
		// The base receives only the OID and TagName entries, and only the pp attributes named in
		// this channel's section list.
		var channelAttribute = GetEntryForGivenDbAttribute(attributes, channelDbAttributeName);

		var channelsectionppattributes = new Dictionary<string, string>(ppattributes.Where(d => (channelSectionPpAttributesName.Contains(d.Key))));

		base.InitialiseFromAttributes(channelAttribute, channelsectionppattributes, customattributes, daliattributes, isInitializing, isCancel);

		// The flags are set after the base call so the ChannelName and Group assignments below
		// skip validation. The finally block clears them even if parsing throws, so later edits
		// are validated again.
		IsInitialising = Group.IsInitialising = isInitializing;
		IsCancel = isCancel;

		try
		{
			if (attributes?.ContainsKey(AttribueDetail.DbOutputChannel) is true && attributes[AttribueDetail.DbOutputChannel] is not null)
            {
				ChannelName = attributes[AttribueDetail.DbOutputChannel][dbattributeChannelName];
            }

			if (ppattributes is not null)
			{
				if(ppattributes.ContainsKey(attributeApplicationIndex))
                {
					// The stored bits are written lowest first, so the string is reversed and its
					// spaces are removed before it is parsed as binary. The +1 turns the
					// zero-based stored value into ApplicationIndex, matching the -1 in
					// SerialiseAllAttributes: "1 0" becomes "01", which is 1, giving index 2.
					Group.ApplicationIndex = (ppattributes[attributeApplicationIndex].Reverse().GetStringWithoutSpace().ConvertToInteger(2) + 1);
				}

				if (ppattributes.ContainsKey(attributeGroup))
				{
					Group.SelectedGroupAddress = (ppattributes[attributeGroup].ConvertToInteger(16));
				}

				if (ppattributes.ContainsKey(attributeInterlockMask))
				{
					InterlockMask = (ppattributes[attributeInterlockMask].ConvertToInteger(16));
				}

				if (ppattributes.ContainsKey(attributeInterlockPriority))
				{
					// Uses the same reversed bit order as the application index, but without an
					// offset.
					ChannelInterlockPriority = (ppattributes[attributeInterlockPriority].Reverse().GetStringWithoutSpace().ConvertToInteger(2));
				}
			}

			Advanced.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
		}
		finally
		{
			IsInitialising = Group.IsInitialising = false;
			IsCancel = false;
		}
	}

	public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customAttr, out IDictionary<int, IDictionary<string, string>> daliattributes)
    {
        base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customAttr, out daliattributes);

        // Creates the DbOutputChannel dictionary when the base did not, so the name can be written
        // into it.
        if(!dbattributes.ContainsKey(AttribueDetail.DbOutputChannel))
        {
			dbattributes.Add(AttribueDetail.DbOutputChannel, new Dictionary<string, string>());
        }

		dbattributes[AttribueDetail.DbOutputChannel][dbattributeChannelName] = ChannelName;
		// This is the inverse of the parse in InitialiseFromAttributes: index 2 becomes 1, "01"
		// after padding to two digits, and then "1 0" once reversed and spaced.
		ppattributes[attributeApplicationIndex] = (Group.ApplicationIndex - 1).ConvertToBinary().PadLeft(2, '0').Reverse().GetSpaceSeperatedString();
		ppattributes[attributeGroup] = Group.SelectedGroupAddress.ConvertToHexaDecimal();
		ppattributes[attributeInterlockMask] = InterlockMask.ConvertToTwoByteHexaDecimalValue();
		// Priority is padded to four bits and written lowest bit first.
		ppattributes[attributeInterlockPriority] = ChannelInterlockPriority.ConvertToBinary().PadLeft(4, '0').Reverse().GetSpaceSeperatedString();

		Advanced.SerialiseAllAttributes(out var advanceddbatt, out var advencedppatt, out var advancedcustomatt, out var advanceddaliatt);

		// Values from the advanced section only overwrite keys already present in this channel's
		// output; keys that only the advanced section produces are not added.
		foreach (var entry in advanceddbatt)
		{
			if (dbattributes.ContainsKey(entry.Key))
			{
				foreach (var kvPair in entry.Value)
				{
					if (dbattributes[entry.Key].ContainsKey(kvPair.Key))
						dbattributes[entry.Key][kvPair.Key] = kvPair.Value;
				}
			}
		}

		foreach (var entry in advencedppatt)
		{
			if (ppattributes.ContainsKey(entry.Key))
				ppattributes[entry.Key] = entry.Value;
		}
	}

	private void InitializeRelayAttributes()
    {
	    attributeApplicationIndex = $"Ch{ChannelNumber}AppIndexForGroupAddress";
		attributeGroup = $"Ch{ChannelNumber}GroupAddress";
		attributeInterlockMask = $"Ch{ChannelNumber}InterlockMask";
		attributeInterlockPriority = $"Ch{ChannelNumber}InterlockPriority";
	    // The following keys are not parsed in this class; they are only listed so the base class
	    // receives them through the section filter.
	    var attributeTurnOnthreshold = $"Ch{ChannelNumber}TurnOnThreshold";
	    var attributeRestrikeDelay = $"Ch{ChannelNumber}RestrikeDelay";
	    var attributeWarnBeforeOffTime = $"Ch{ChannelNumber}WarnBeforeOffTime";
	    var attributeWarnBeforeOffLevel = $"Ch{ChannelNumber}WarnBeforeOffLevel";
	    var attributeRestoreLevel = $"Ch{ChannelNumber}RestoreLevel";
	    var attributeRestoreToPreviousLevelAtPower = $"Ch{ChannelNumber}RestoreToPreviousLevelAtPowerOn";

	    // The address in the path is one-based, so channel 0 maps to Address=1.
	    dbattributeChannelName = $"OutputChannel[Address={ChannelNumber + 1}]/TagName";

	    channelSectionPpAttributesName.AddRange(new[] { attributeApplicationIndex, attributeGroup, attributeTurnOnthreshold, attributeRestrikeDelay, attributeWarnBeforeOffLevel, attributeWarnBeforeOffTime, attributeRestoreLevel, attributeRestoreToPreviousLevelAtPower });
	    channelDbAttributeName.AddRange(new[] { "OID", dbattributeChannelName });
    }

	/// <summary>
	/// Returning an empty string leaves the expandable row in the property grid without summary
	/// text.
	/// </summary>
	public override string ToString() => string.Empty;

	#endregion
}
