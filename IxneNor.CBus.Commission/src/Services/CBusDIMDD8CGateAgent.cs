/*
 * Lists the attribute names for an eight-channel dimmer by building on the four-channel agent. The
 * DIMDD4 constructor first sets the count to 4, and this constructor then raises it to 8.
 * GetValidAttributes relies on the DIMDD4 override to supply channels 0 to 3 and adds only 4 to 7
 * here.
 */
using System.Collections.Generic;

namespace IxneNor.CBus.Commission.Services {
    public class CBusDIMDD8CGateAgent : CBusDIMDD4CGateAgent {
        public CBusDIMDD8CGateAgent() {
            supportedChannels = 8;
        }

        protected override List<string> GetValidAttributes() {
            var validAttributes = base.GetValidAttributes();

            // Starts at 4 because the base call has already added channels 0 to 3. Starting at 0
            // would add those channels a second time.
            for (int channelIndex = 4; channelIndex < 8; channelIndex++) {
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
                // After this loop, the two methods together have added 8 × 19 = 152 channel names
                // on top of the parent's list.
                validAttributes.Add($"LampCycleCountChannel{channelIndex}");
            }

            return validAttributes;
        }
    }
}
