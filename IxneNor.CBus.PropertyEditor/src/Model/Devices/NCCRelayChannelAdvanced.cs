/*
 * Forms the advanced section of a relay channel, holding a logic object built around the channel's
 * own DimmerChannelLogic. Loading passes the base class only the OID entry, then hands the full
 * attribute sets to the logic object and refreshes its logic function. Saving returns only what
 * the base section produces.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using DynamicData;

using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

[TypeConverter(typeof(ExpandableObjectConverter))]
public class NCCRelayChannelAdvanced : BaseRelayChannelAdvancedSection
{
	#region FIELDS

	private NCCDimmerAdvancedChannelLogic nccRelayChannelLogic;

	#endregion FIELDS

	#region CTOR
	public NCCRelayChannelAdvanced(IPropertyEditorObject parentPEObject, DimmerChannelLogic chLogic, int chIndex, IObservable<IChangeSet<CbusObservableApplication>> applications, BaseRelayServices svc) : base(parentPEObject, chIndex, svc)
	{
		// The parent is cast with as, so the logic receives null when the parent does not
		// implement ILogicGroupDeviceSupport. The services come from the base section, which the
		// base constructor has already set up.
		nccRelayChannelLogic = new NCCDimmerAdvancedChannelLogic(parentPEObject as ILogicGroupDeviceSupport, chLogic, applications, new NCCDimmerAdvancedChannelLogic.BaseDimmerServices(schedulerService, networkService, dialogService));
	}
	#endregion CTOR

	#region PROPERTIES

	/// <summary>
	/// Shown in the grid after the channel's own properties, with an info text from the language
	/// resources.
	/// </summary>
	[Browsable(true)]
	[Display(Name = nameof(Language.PropertyEditor.DimmerChannelLogic), Description = nameof(Language.PropertyEditor.DimmerChannelLogic), ResourceType = typeof(Language.PropertyEditor), Order = 6)]
	[global::IxneNor.CBus.PropertyEditor.Editors.Info(typeof(Language.PropertyEditor), "LogicAssigment_Info")]
	public NCCDimmerAdvancedChannelLogic NCCRelayChannelLogic => nccRelayChannelLogic;

	#endregion PROPERTIES

	#region METHODS

	/// <summary>
	/// Intialise the channel section properties from the given attributes
	/// </summary>
	/// <param name="attributes"></param>
	/// <param name="ppattributes"></param>
	/// <param name="customattributes"></param>
	/// <param name="isInitializing"></param>
	/// <param name="isCancel"></param>
	public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliatributes, bool isInitializing = true, bool isCancel = false)
    {
        // Only the OID entry of the db attributes goes to the base section.
        var channelAttribute = GetOidEntryFromDbAttribute(attributes);
        base.InitialiseFromAttributes(channelAttribute, ppattributes, customattributes, daliatributes, isInitializing, isCancel);
        // The flags are set after the base call and cleared in the finally block even if logic
        // initialisation throws.
        IsInitialising = isInitializing;
        IsCancel = isCancel;
        try
        {
            if(ppattributes != null)
            {
                // The logic gets the unfiltered dictionaries, and only when pp attributes exist.
                // UpdateLogicFunction then runs with the same flags, after the values are loaded.
                NCCRelayChannelLogic.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliatributes, isInitializing, isCancel);
                NCCRelayChannelLogic.UpdateLogicFunction(isInitializing, isCancel);
            }

				}
        finally
        {
            IsInitialising = false;
            IsCancel = false;
        }
    }

    /// <summary>
    /// Only the base section's attributes are returned; the logic object adds nothing here, so the
    /// channel's merge takes nothing from it.
    /// </summary>
    public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliatributes)
    {
        base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliatributes);
    }

    /// <summary>
    /// Returning an empty string leaves this expandable row in the grid without summary text.
    /// </summary>
    public override string ToString() => string.Empty;

    #endregion
}
