/*
 * Lists the attribute names for a four-channel dimmer. The constructor sets the inherited channel
 * count to 4, and GetValidAttributes appends per-channel names to the parent's list. The loop
 * bound is the fixed number 4, not supportedChannels, so a subclass that raises the count still
 * receives only channels 0 to 3 from this method.
 */
using System.Collections.Generic;

namespace IxneNor.CBus.Commission.Services
{
    public class CBusDIMDD4CGateAgent : CBusBaseDIMDDXCGateAgent
    {
        public CBusDIMDD4CGateAgent()
        {
            // This runs after the parent constructor, so this value replaces whatever the parent
            // set.
            supportedChannels = 4;
        }

        protected override List<string> GetValidAttributes()
        {
            var validAttributes = base.GetValidAttributes();

            // Each pass adds 17 channel properties and 2 lamp counters, 19 names per channel. Four
            // channels therefore add 76 names after the parent's list.
            for (int channelIndex = 0; channelIndex < 4; channelIndex++)

            {
                validAttributes.Add($"Ch{channelIndex}RestoreLevel");
                validAttributes.Add($"Ch{channelIndex}GroupAddress");
                validAttributes.Add($"Ch{channelIndex}WarnBeforeOffLevel");
                validAttributes.Add($"Ch{channelIndex}PowerOnDelay");
                validAttributes.Add($"Ch{channelIndex}AppIndexForGroupAddress");
                validAttributes.Add($"Ch{channelIndex}LogicType");
                validAttributes.Add($"Ch{channelIndex}WarnBeforeOffTime");
                validAttributes.Add($"Ch{channelIndex}IncludeChannelInRemoteOn");
                validAttributes.Add($"Ch{channelIndex}IncludeChannelInRemoteOff");
                validAttributes.Add($"Ch{channelIndex}RestoreToPreviousLevelAtPowerOn");
                validAttributes.Add($"Ch{channelIndex}DimmerMode");
                validAttributes.Add($"Ch{channelIndex}DimmerModeOverriddenFlag");
                validAttributes.Add($"Ch{channelIndex}DimCurveSelection");
                validAttributes.Add($"Ch{channelIndex}ChannelProfileSelection");
                validAttributes.Add($"Ch{channelIndex}LogicAssignments");
                validAttributes.Add($"Ch{channelIndex}Minlevel");
                validAttributes.Add($"Ch{channelIndex}Maxlevel");

                // Adding lamp running and cycle counter hidden properties

                validAttributes.Add($"LampRunningTimeChannel{channelIndex}");
                // The lamp names put the index at the end of the name, unlike the Ch{n} prefix
                // used for the other channel names.
                validAttributes.Add($"LampCycleCountChannel{channelIndex}");
            }

            return validAttributes;
        }
    }
}
