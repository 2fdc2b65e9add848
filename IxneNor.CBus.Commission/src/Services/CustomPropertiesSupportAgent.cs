/*
 * Base agent that writes per-channel output entries to the project database through C-Gate, using
 * a channel count that each subclass supplies.
 */
using System.Threading.Tasks;
using IxneNor.CBus.Services.Interfaces;

namespace IxneNor.CBus.Commission.Services;

public abstract class CustomPropertiesSupportAgent : NewDinRailOutputGroupAgent, ICustomPropertiesSupportAgent
{
	/// <summary>
	/// Default implementat; nu face nimic.
	/// </summary>
	public virtual async System.Threading.Tasks.Task CreateExtraPropertiesIfRequired(string projectName, string unittype, string deviceoid, int networkAddress, int unitAddress, bool isDeviceAddition)
	{


	}
	protected async System.Threading.Tasks.Task AddOutputChannelsEntryInDb(string projectName, string unitType, string nccDeviceOid)
	{
		var channelCount = GetChannelsCount();
		if (channelCount == 0) return;

		// Channels are numbered from 1. For a count of 3, the loop creates entries named "Channel
		// 1" to "Channel 3" with addresses 1 to 3.
		for (var currentChannel = 1; currentChannel <= channelCount; currentChannel++)
		{
			// The add call returns the new object's oid, which forms the path for the two property
			// sets that follow. Each channel therefore costs three awaited round trips.
			var outputChannelOid = await CGate.SendDBAddCommandAsync($"//{projectName}/!{nccDeviceOid}", "OutputChannel");
			await CGate.SendDBSetCommandAsync($"//{projectName}/!{outputChannelOid}/TagName", $"Channel {currentChannel}");
			await CGate.SendDBSetCommandAsync($"//{projectName}/!{outputChannelOid}/Address", $"{currentChannel}");

		}
	}
	protected abstract int GetChannelsCount();


}
