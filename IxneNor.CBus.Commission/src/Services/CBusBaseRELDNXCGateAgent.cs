/*
 * Builds the list of attribute names accepted for a relay-style unit, and adds the output-channel
 * entries when a device is newly added to a project. GetValidAttributes starts from the parent's
 * list and appends fixed device-wide names, then per-channel and per-logic names whose count comes
 * from supportedChannels. Subclasses must set supportedChannels before the list is built.
 * GetChannelsCount reports that same count.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace IxneNor.CBus.Commission.Services {
    public class CBusBaseRELDNXCGateAgent : CustomPropertiesSupportAgent {
        /// <summary>
        /// Number of output channels on the unit. Nothing in this class assigns it, so it stays 0
        /// unless a subclass sets it. At 0, neither loop in GetValidAttributes adds any names.
        /// </summary>
        protected int supportedChannels;

        protected override List<string> GetValidAttributes() {
            // The parent's list is extended in place and returned, so the parent's names come
            // first, followed by the device-wide names and then the channel names.
            var validAttributes = base.GetValidAttributes();

            validAttributes.AddRange(new string[] {
                "DeviceID", "ErrorReportingEnableGroup",
                "ErrorReportingEnableLevel",
                "ErrorReportingEnable",
                "ErrorReportingRegularReportInterval",
                "ErrorReportingTriggerGroup",
                "NetworkPathForErrorReportsAndMeasurements",
                "MeasurementRequestTriggerGroup",
                "MeasurementClearTriggerGroup",
                "MeasurementRegularBroadcastInterval",
                "MeasurementRegularBroadcastOptLampHrs",
                "MeasurementRegularBroadcastOptPowerSupplyCurrent",
                "MeasurementRegularBroadcastOptCBusVolt",
                "MeasurementRegularBroadcastOptUnitTemp",
                "ClockGenEnable",
                "HardwareBurdenMarker",
                "LocalToggleDisable",
                "PowerSupplyToggleDisable",
                "CBusPriorityDisable",
                "ClockGeneratorToggleDisable",
                "CBusVoltWarningSetThreshold",
                "CBusVoltWarningClearThreshold",
                "CBusVoltCriticalSetThreshold",
                "CBusVoltCriticalClearThreshold",
                "PowerSupplyWarningSetThreshold",
                "PowerSupplyWarningClearThreshold",
                "UnitOverTempSetThreshold",
                "UnitOverTempClearThreshold",
                "WBOEnableGroup",
                "WBOEnable",
                "WBOEnableGroupRestoreLevel",
                "ErrorReportingResendActionSelector",
                "ErrorReportingAcknowledgeAllActionSelector",
                "RelayInterlockSwitchingDelay"
            });

            // Channel names are zero-based. With supportedChannels = 4, this adds Ch0RestoreLevel
            // through Ch3InterlockPriority, one block of names per channel.
            for (int channelIndex = 0; channelIndex < supportedChannels; channelIndex++) {
                validAttributes.Add($"Ch{channelIndex}RestoreLevel");
                validAttributes.Add($"Ch{channelIndex}GroupAddress");
                validAttributes.Add($"Ch{channelIndex}RestrikeDelay");
                validAttributes.Add($"Ch{channelIndex}TurnOnThreshold");
                validAttributes.Add($"Ch{channelIndex}WarnBeforeOffLevel");
                validAttributes.Add($"Ch{channelIndex}PowerOnDelay");
                validAttributes.Add($"Ch{channelIndex}AppIndexForGroupAddress");
                validAttributes.Add($"Ch{channelIndex}LogicType");
                validAttributes.Add($"Ch{channelIndex}WarnBeforeOffTime");
                validAttributes.Add($"Ch{channelIndex}IncludeChannelInRemoteOn");
                validAttributes.Add($"Ch{channelIndex}IncludeChannelInRemoteOff");
                validAttributes.Add($"Ch{channelIndex}RestoreToPreviousLevelAtPowerOn");
                validAttributes.Add($"Ch{channelIndex}ChannelProfileSelection");
                validAttributes.Add($"Ch{channelIndex}LogicAssignments");
                validAttributes.Add($"Ch{channelIndex}Minlevel");
                validAttributes.Add($"Ch{channelIndex}Maxlevel");
                validAttributes.Add($"Ch{channelIndex}WarnBeforeOffTime");
                validAttributes.Add($"Ch{channelIndex}WarnBeforeOffLevel");
                validAttributes.Add($"Ch{channelIndex}RestoreLevel");
                validAttributes.Add($"Ch{channelIndex}RestoreToPreviousLevelAtPowerOn");
                validAttributes.Add($"Ch{channelIndex}InterlockMask");
                validAttributes.Add($"Ch{channelIndex}InterlockPriority");
            }

            // Logic names are one-based and use the same count as the channels. With
            // supportedChannels = 4, this adds LogicGA1 to LogicGA4, LogicGA1Variable to
            // LogicGA4Variable, and LogicGroup1RestoreLevel to LogicGroup4RestoreLevel.
            for (int logic = 1; logic <= supportedChannels; logic++) {
                validAttributes.Add($"LogicGA{logic}");
                validAttributes.Add($"LogicGA{logic}Variable");
                validAttributes.Add($"LogicGroup{logic}RestoreLevel");
            }

            return validAttributes;
        }


        /// <summary>
        /// Does work only when isDeviceAddition is true; for any other call it completes without
        /// doing anything.
        /// </summary>
        public override async Task CreateExtraPropertiesIfRequired(string projectName, string unittype, string deviceoid, int networkaddress, int unitaddress, bool isDeviceAddition) {
            if (isDeviceAddition) {
                await AddOutputChannelsEntryInDb(projectName, unittype, deviceoid);
                // The save is awaited only after the channel entries have been added, so the saved
                // project includes them.
                await CGate.SendProjectSaveAsync(projectName);
            }
        }

        /// <summary>
        /// Returns the same field that sizes the channel loops, so the reported count and the
        /// generated channel names stay in step.
        /// </summary>
        protected override int GetChannelsCount() {
            return supportedChannels;
        }
    }
}
