/*
 * Pushes edited DALI gateway settings from the property editor to the device through CGate, one
 * set command per changed attribute. The caller passes a dictionary keyed by section: key -1 holds
 * gateway-wide service connection attributes, and each line's KeyLineIndex holds that line's
 * attributes. Most keys only act as flags: the value written is rebuilt from the current
 * SysDal2Device model and serialized with DaliJsonConvert. Object properties, scene trigger maps,
 * logic group application indexes and the network path report are the exceptions and pass the
 * dictionary text through unchanged. Every write goes to the same DALI session and is awaited
 * before the next is sent, so commands arrive in code order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GongSolutions.Wpf.DragDrop.Utilities;
using Newtonsoft.Json;
using NLog;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService
    {
        /// <summary>
        /// Async Function, Writes all Device line status update interval, missing device threshold (not available for DALI-Gateway), WBO client group and
        /// restore-to-previous-level value for all logic groups to CGate/Device
        /// </summary>
        /// <param name="device">The device to write the attributes to</param>
        /// <param name="modifieddali">The attributes to write in the format Dictionary(DaliConstants.LineANpa, Dictionary("statusUpdatingInterval", "15"), ...))</param>
        protected async Task WriteDaliGatewayNetworkAttributesAsync(CBusDevice device, IDictionary<int, IDictionary<string, string>> modifieddali)
        {
            // Only the entry trace is unconditional; the exit trace further down sits inside the
            // SysDal2Device branch, so other device types log entry but no exit.
            Log.Trace("Entered WriteDaliGatewayNetworkAttributesAsync");
            // Any device that is not a SysDal2Device falls through without sending anything and
            // without error, and the dictionary is ignored.
            if (device is SysDal2Device dali2Device)
            {
                // One session name is built up front and shared by every set command below, so all
                // gateway and line writes go through the same DALI session.
                var sessionName = CGate.GenerateDaliSessionName(dali2Device.CurrentProjectName, dali2Device.NetworkAddress, dali2Device.UnitAddress, true);

                //<----------------------------------------->
                //Below Setting service Connectio attributes
                //<----------------------------------------->
                if (modifieddali.ContainsKey(-1)) 
                {
                    // Section -1 carries the gateway-wide attributes; a null or empty dictionary
                    // here skips them all, and the per-line section below still runs.
                    var dictionary = modifieddali[-1];
                    if (dictionary != null && dictionary.Any())
                    {
                        // Matching uses StartsWith rather than an exact key, so any key that
                        // begins with this name triggers the write, and several such keys still
                        // send it only once.
                        if (dictionary.Any(x => x.Key.StartsWith("deviceID")))
                        {
                            // The dictionary value is not used here: the ID comes from the device
                            // model, so the model must already hold the edited value before this
                            // method runs.
                            var Id = new DaliDeviceIdResponse
                            {
                                Id = dali2Device.DeviceId
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/deviceID", DaliJsonConvert.SerializeObject(Id), CommandPriority.Low).ConfigureAwait(false);
                        }
                        // Like the other group writes, this sends the selected group address
                        // wrapped in a DaliGroupResponse JSON object rather than as bare text.
                        if (dictionary.Any(x => x.Key.StartsWith("errorReportingEnableGroup")))
                        {
                            var errorReportingEnableGroup = new DaliGroupResponse
                            {
                                Group = dali2Device.ModeControlGroup.SelectedGroupAddress
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/errorReportingEnableGroup", DaliJsonConvert.SerializeObject(errorReportingEnableGroup), CommandPriority.Low).ConfigureAwait(false);
                        }
                        // The mode is taken from the model, not the dictionary, so the value in
                        // the dictionary can be anything.
                        if (dictionary.Any(x => x.Key.StartsWith("errorReportingMode")))
                        {
                            var errorReportingMode = new DaliErrorReportingModeResponse
                            {
                                Mode = dali2Device.ErrorReportingMode
                            };
                              
                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/errorReportingMode", DaliJsonConvert.SerializeObject(errorReportingMode), CommandPriority.Low).ConfigureAwait(false);
                        }
                        // The interval is copied as it stands in the model; no range check is done
                        // here before it goes to the gateway.
                        if (dictionary.Any(x => x.Key.StartsWith("errorReportingRegularReportInterval")))
                        {
                            var errorReportingInterval = new DaliErrorReportingRegularReportIntervalResponse
                            {
                                Interval = dali2Device.RegularReportInterval
                            };
                    
                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/errorReportingRegularReportInterval", DaliJsonConvert.SerializeObject(errorReportingInterval), CommandPriority.Low).ConfigureAwait(false);
                        }
                        // The trigger group uses the same DaliGroupResponse shape as the enable
                        // group above, but reads ErrorReportTriggerGroup and goes to a different
                        // path.
                        if (dictionary.Any(x => x.Key.StartsWith("errorReportingTriggerGroup")))
                        {
                            var errorReportingRegularReportGroup = new DaliGroupResponse
                            {
                                Group = dali2Device.ErrorReportTriggerGroup.SelectedGroupAddress
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/errorReportingTriggerGroup", DaliJsonConvert.SerializeObject(errorReportingRegularReportGroup), CommandPriority.Low).ConfigureAwait(false);
                        }
                        if (dictionary.Any(x => x.Key.StartsWith("frontPanelUiControl")))
                        {
                            // The model stores positive Enable flags per line while the payload
                            // wants Disabled flags, so each one is negated; for example,
                            // EnableCommissioning true on line A gives CommissioningDisabledA
                            // false.
                            var frontPanelUiControl = new DaliFrontPanelUiControlResponse
                            {
                                FactoryResetDisabled = dali2Device.DisableFactoryReset,
                                CbusPriorityDisabledA = !dali2Device.LineA.EnableCBusPriority,
                                CbusPriorityDisabledB = !dali2Device.LineB.EnableCBusPriority,
                                CommissioningDisabledA = !dali2Device.LineA.EnableCommissioning,
                                CommissioningDisabledB = !dali2Device.LineB.EnableCommissioning,
                                LocalToggleDisabledA = !dali2Device.LineA.EnableLocalToggle,
                                LocalToggleDisabledB = !dali2Device.LineB.EnableLocalToggle
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/frontPanelUiControl", DaliJsonConvert.SerializeObject(frontPanelUiControl), CommandPriority.Low).ConfigureAwait(false);
                        }

                        // All failure categories go out together in one mask object, so changing
                        // any single category resends the whole mask.
                        if (dictionary.Any(x => x.Key.StartsWith("brokenDeviceDefinitionMask")))
                        {
                            // Most fields map one to one by name; only ThermalOverload in the
                            // model feeds the longer ThermalOverloadWithLightLevelReduction field.
                            var brokenDeviceDefinitionMask = new DaliBrokenDeviceDefinitionMaskResponse
                            {
                                ControlGearFailure = dali2Device.ControlGearFailure,
                                LampFailure = dali2Device.LampFailure,
                                CircuitFailure = dali2Device.CircuitFailure,
                                BatteryDurationFailure = dali2Device.BatteryDurationFailure,
                                BatteryFailure = dali2Device.BatteryFailure,
                                EmergencyLampFailure = dali2Device.EmergencyLampFailure,
                                FunctionTestMaxDelayExceeded = dali2Device.FunctionTestMaxDelayExceeded,
                                DurationTestMaxDelayExceeded = dali2Device.DurationTestMaxDelayExceeded,
                                FunctionTestFailed = dali2Device.FunctionTestFailed,
                                DurationTestFailed = dali2Device.DurationTestFailed,
                                OpenCircuit = dali2Device.OpenCircuit,
                                ShortCircuit = dali2Device.ShortCircuit,
                                LoadDecrease = dali2Device.LoadDecrease,
                                LoadIncrease = dali2Device.LoadIncrease,
                                CurrentProtectorActive = dali2Device.CurrentProtectorActive,
                                ThermalShutdown = dali2Device.ThermalShutdown,
                                ThermalOverloadWithLightLevelReduction = dali2Device.ThermalOverload,
                                ReferenceMeasurementFailed = dali2Device.ReferenceMeasurementFailed
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/brokenDeviceDefinitionMask", DaliJsonConvert.SerializeObject(brokenDeviceDefinitionMask), CommandPriority.Low).ConfigureAwait(false);
                        }

                        //Lighting Application
                        if (dictionary.Any(x => x.Key.StartsWith("lightingApplications")))
                        {
                            // Fixed indexes 0 to 3 mean the device's Applications list must hold
                            // at least four entries whenever this key is present.
                            var lightingApplication = new LightingApplicationsResponse
                            {
                                App1 = dali2Device.Applications[0].SelectedApplicationAddress,
                                App2 = dali2Device.Applications[1].SelectedApplicationAddress,
                                App3 = dali2Device.Applications[2].SelectedApplicationAddress,
                                App4 = dali2Device.Applications[3].SelectedApplicationAddress
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/lightingApplications", DaliJsonConvert.SerializeObject(lightingApplication), CommandPriority.Low).ConfigureAwait(false);
                        }
                        if (dictionary.Any(x => x.Key.StartsWith("enableGroupLevelStoreOptions")))
                        {
                            // WBO recovery comes from each line and error reporting from the
                            // gateway, while both colour mode flags are always sent as false
                            // whatever the model holds.
                            var lightingApplication = new DaliEnableGrouplevelStoreOptionsResponse
                            {                               
                                WboEnableA = dali2Device.LineA.WboRecovery,
                                WboEnableB = dali2Device.LineB.WboRecovery,
                                ErrorReportingEnable = dali2Device.ErrorReportingRestoreMode,
                                ColourModeA = false,
                                ColourModeB = false,
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/enableGroupLevelStoreOptions", DaliJsonConvert.SerializeObject(lightingApplication), CommandPriority.Low).ConfigureAwait(false);
                        }
                        //Network path error reporting and measurements
                        if (dictionary.Any(x => x.Key.StartsWith("networkPathErrorReportAndMeasurements")))
                        {
                            // This section sends the dictionary text as is, with no JSON rebuilt
                            // from the model, and reads it by the exact key name rather than the
                            // prefix used in the check above.
                            var networkPathErrorReportAndMeasurements = dictionary["networkPathErrorReportAndMeasurements"];
                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/networkPathErrorReportAndMeasurements", networkPathErrorReportAndMeasurements, CommandPriority.Low).ConfigureAwait(false);
                        }
                        //logic groups
                        var logicGroups = dictionary.Where(x => x.Key.StartsWith("logicGroups"));
                        // Each logic group key yields its own write. The prefix "logicGroups" does
                        // not match the "logicGroupRestoreLevel" keys, which the next loop
                        // handles.
                        foreach (var keyValuePair in logicGroups)
                        {
                            // The key is appended to the proxy path unchanged, so its item number
                            // and field name carry straight into the CGate path.
                            var valueXPath = $"{DaliConstants.DaliNetProxy}/{keyValuePair.Key}";

                            //if valueXPath is array item then
                            if (DataHelper.TryParseDynamicItemNum(valueXPath, out int num))
                            {
                                // The field is picked from the end of the path. Keys whose number
                                // cannot be parsed are skipped without logging, and only parsed
                                // keys with an unknown ending reach the error branch.
                                if (valueXPath.EndsWith("applicationIndex"))
                                {
                                    // This looks up the same entry the loop is on, so it is the
                                    // pair's own value, sent as is.
                                    var value = dictionary[keyValuePair.Key];
                                    await CGate.SendDaliSetCommandAsync(sessionName, valueXPath, value, CommandPriority.Low).ConfigureAwait(false);
                                }
                                else if (valueXPath.EndsWith("groupAddress"))
                                {
                                    // The parsed number is treated as 1-based: a parsed 3 reads
                                    // LogicGroupMembership[2]. The group address goes out as plain
                                    // text, not wrapped in a JSON object like the gateway-level
                                    // group writes.
                                    await CGate.SendDaliSetCommandAsync(sessionName, valueXPath, dali2Device.LogicGroupMembership[num - 1].LogicObservableGroup.SelectedGroupAddress.ToString(), CommandPriority.Low).ConfigureAwait(false);

                                }
                                else if (valueXPath.EndsWith("restoreToPreviousLevel"))
                                {
                                    // The value is lower-cased, which turns .NET's True/False text
                                    // for a Boolean into true/false.
                                    await CGate.SendDaliSetCommandAsync(sessionName, valueXPath, dali2Device.LogicGroupMembership[num - 1].RestoreToPreviousLevel.ToString().ToLower(), CommandPriority.Low).ConfigureAwait(false);
                                }
                                else
                                {
                                    // An unknown field is only logged; the loop goes on with the
                                    // remaining keys, and nothing reports the miss to the caller.
                                    Log.Error($"WriteDaliGatewayNetworkAttributesAsync: unknown key: {valueXPath}");
                                }
                            }

                        }

                        //Logic Gruops Restore levels has seperate tag hence added here
                        var logicGroupRestoreLevels = dictionary.Where(x => x.Key.StartsWith("logicGroupRestoreLevel"));
                        // Restore levels use their own key prefix, so they are gathered apart from
                        // the logic group fields above and written after them.
                        foreach(var keyValuePair in logicGroupRestoreLevels)
                        {
                            // As above, the full key becomes the path suffix, and the item number
                            // parsed from that path picks the logic group.
                            var valueXPath = $"{DaliConstants.DaliNetProxy}/{keyValuePair.Key}";

                            //if valueXPath is array item then
                            if (DataHelper.TryParseDynamicItemNum(valueXPath, out int num))
                            {
                                // The same 1-based rule applies: a parsed 1 sends
                                // LogicGroupMembership[0].RestoreLevel, as plain text with no JSON
                                // wrapping.
                                await CGate.SendDaliSetCommandAsync(sessionName, valueXPath, dali2Device.LogicGroupMembership[num - 1].RestoreLevel.ToString(), CommandPriority.Low).ConfigureAwait(false);
                            }
                        }

                        //Measurement request group.
                        if (dictionary.Any(x => x.Key.StartsWith("measurementRequestTriggerGroup")))
                        {
                            // Measurement request and clear groups share the DaliGroupResponse
                            // shape but read different model groups, SendTriggerGroup here and
                            // ClearTriggerGroup below.
                            var measurementRequestGroup = new DaliGroupResponse
                            {
                                Group = dali2Device.SendTriggerGroup.SelectedGroupAddress
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/measurementRequestTriggerGroup", DaliJsonConvert.SerializeObject(measurementRequestGroup), CommandPriority.Low).ConfigureAwait(false);
                        }

                        //Measurement Clear trigger group
                        if (dictionary.Any(x => x.Key.StartsWith("measurementClearTriggerGroup")))
                        {
                            var measurementClearGroup = new DaliGroupResponse
                            {
                                Group = dali2Device.ClearTriggerGroup.SelectedGroupAddress
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/measurementClearTriggerGroup", DaliJsonConvert.SerializeObject(measurementClearGroup), CommandPriority.Low).ConfigureAwait(false);
                        }
                        //Acknowledge Level selector
                        if (dictionary.Any(x => x.Key.StartsWith("errorReportingAcknowledgeAllActionSelector")))
                        {
                            // Action selectors send SelectedLevelAddress, not a group address,
                            // wrapped in a DaliActionSelectorResponse.
                            var errorReportingAcknowledgeAllActionSelector = new DaliActionSelectorResponse
                            {
                                Selector = dali2Device.AcknowledgeAllActionSelector.SelectedLevelAddress
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/errorReportingAcknowledgeAllActionSelector", DaliJsonConvert.SerializeObject(errorReportingAcknowledgeAllActionSelector), CommandPriority.Low).ConfigureAwait(false);
                        }
                        //Resend Action Selector
                        if(dictionary.Any(x => x.Key.StartsWith("errorReportingResendActionSelector")))
                        {
                            // This is the last gateway-wide write. Keys in section -1 that match
                            // none of the prefixes above are ignored without any log.
                            var errorReportingResendActionSelector = new DaliActionSelectorResponse
                            {
                                Selector = dali2Device.ResendActionSelector.SelectedLevelAddress
                            };

                            await CGate.SendDaliSetCommandAsync(sessionName, $"{DaliConstants.DaliNetProxy}/errorReportingResendActionSelector", DaliJsonConvert.SerializeObject(errorReportingResendActionSelector), CommandPriority.Low).ConfigureAwait(false);
                        }
                    }
                }

                //Per DALI tagged group - Line A and Line B
                var daliLines = new ISysDal2DeviceLineTab[]
                {
                    dali2Device.LineA,
                    dali2Device.LineB
                };

                // Line A is always handled before line B, and a line is skipped when the
                // dictionary has no entry under its KeyLineIndex.
                foreach (ISysDal2DeviceLineTab daliLine in daliLines)
                {
                    // Two indexes are in play: KeyLineIndex picks the line's section in the input
                    // dictionary, and DaliGetSetLineIndex is the number put in the CGate path.
                    if (modifieddali.ContainsKey(daliLine.KeyLineIndex))
                    {
                        var dictionary = modifieddali[daliLine.KeyLineIndex];
                        // A null or empty section for one line skips only that line; the other
                        // line is still checked.
                        if (dictionary != null && dictionary.Any())
                        {
                        
                            // Per-line checks use exact ContainsKey on DaliConstants names, unlike
                            // the StartsWith prefix checks used for the gateway-wide section.
                            if (dictionary.ContainsKey(DaliConstants.DaliStatusUpdatingInterval))
                            {
                                // The interval comes from the line model, so the dictionary value
                                // only marks the field as changed.
                                var StatusUpdatingIntervalObj = new DaliStatusUpdatingIntervalResponse
                                {
                                    Interval = daliLine.StatusUpdateInterval
                                };
                                // The path combines the proxy root, the line's get/set index and
                                // the attribute name, so each line writes to its own line entry.
                                await CGate.SendDaliSetCommandAsync(sessionName,
                                    $"{DaliConstants.DaliNetProxy}/line[{daliLine.DaliGetSetLineIndex}]/{DaliConstants.DaliStatusUpdatingInterval}",
                                    DaliJsonConvert.SerializeObject(StatusUpdatingIntervalObj), CommandPriority.Low).ConfigureAwait(false);
                            }

                            // The threshold is sent whenever this key is present; this code does
                            // no device-type check before the write.
                            if (dictionary.ContainsKey(DaliConstants.DaliMissingDeviceThreshold))
                            {

                                var MissingDeviceThresholdObj = new DaliMissingDeviceThresholdResponse
                                {
                                    Threshold = daliLine.MissingDeviceThreshold
                                };
                                await CGate.SendDaliSetCommandAsync(sessionName,
                                    $"{DaliConstants.DaliNetProxy}/line[{daliLine.DaliGetSetLineIndex}]/{DaliConstants.DaliMissingDeviceThreshold}",
                                    DaliJsonConvert.SerializeObject(MissingDeviceThresholdObj), CommandPriority.Low).ConfigureAwait(false);
                            }
                        
                            // The line's WBO enable group is sent as its selected group address
                            // inside a DaliExtParamProxyLineGroupResponse object.
                            if (dictionary.ContainsKey(DaliConstants.DaliWboEnableGroup))
                            {
                                var wboEnableGroupObj = new DaliExtParamProxyLineGroupResponse
                                {
                                    Group = daliLine.WboEnableGroup.SelectedGroupAddress
                                };
                                await CGate.SendDaliSetCommandAsync(sessionName,
                                    $"{DaliConstants.DaliNetProxy}/line[{daliLine.DaliGetSetLineIndex}]/{DaliConstants.DaliWboEnableGroup}",
                                    DaliJsonConvert.SerializeObject(wboEnableGroupObj), CommandPriority.Low).ConfigureAwait(false);
                            }

                            // The restore level comes from the line's WboRecoveryLevel, while the
                            // gateway-wide enableGroupLevelStoreOptions write above carries
                            // WboRecovery on or off.
                            if (dictionary.ContainsKey(DaliConstants.DaliWboEnableGroupRestoreLevel))
                            {
                                var wboEnableGroupRestoreLevelObj = new DaliExtParamProxyLineLevelResponse
                                {
                                    Level = daliLine.WboRecoveryLevel
                                };
                                await CGate.SendDaliSetCommandAsync(sessionName,
                                    $"{DaliConstants.DaliNetProxy}/line[{daliLine.DaliGetSetLineIndex}]/{DaliConstants.DaliWboEnableGroupRestoreLevel}",
                                    DaliJsonConvert.SerializeObject(wboEnableGroupRestoreLevelObj), CommandPriority.Low).ConfigureAwait(false);
                            }

                            // Object property entries are not rebuilt from the model; each key
                            // that begins with this prefix sends its own dictionary value as is.
                            var objectProperties = dictionary.Where(x => x.Key.StartsWith("objectProperties"));
                            foreach (var objectProperty in objectProperties)
                            {
                                // Only the number parsed from the key is kept; the path is rebuilt
                                // from that number, so anything else in the key after the prefix
                                // does not reach CGate.
                                if (DataHelper.TryParseDynamicItemNum(objectProperty.Key, out int index))
                                {
                                        // For example, a parsed index of 4 on a line with get/set
                                        // index 1 writes to the proxy path
                                        // line[1]/objectProperties[4].
                                        var value = $"{DaliConstants.DaliNetProxy}/line[{daliLine.DaliGetSetLineIndex}]/objectProperties[{index}]";
                                        await CGate.SendDaliSetCommandAsync(sessionName,
                                            value,
                                            objectProperty.Value, CommandPriority.Low).ConfigureAwait(false);
                                }
                            }

                            // The input keys use the plural "sceneTriggerMaps" prefix, but the
                            // path built below uses the singular "sceneTriggerMap".
                            var sceneTriggerMaps = dictionary.Where(x => x.Key.StartsWith("sceneTriggerMaps"));
                            foreach (var sceneTriggerMap in sceneTriggerMaps)
                            {
                                if (DataHelper.TryParseDynamicItemNum(sceneTriggerMap.Key, out int index))
                                {
                                    // The parsed index is put into the path and the dictionary
                                    // value is sent unchanged; keys whose number cannot be parsed
                                    // are skipped without a log.
                                    var value = $"{DaliConstants.DaliNetProxy}/line[{daliLine.DaliGetSetLineIndex}]/sceneTriggerMap[{index}]";
                                    await CGate.SendDaliSetCommandAsync(sessionName,
                                        value,
                                        sceneTriggerMap.Value, CommandPriority.Low).ConfigureAwait(false);
                                }
                            }

                        }
                    }
                }

                // This trace is reached only after every awaited write succeeds; an exception from
                // any set command skips it and stops the writes still to come.
                Log.Trace("Exited WriteDaliGatewayNetworkAttributesAsync");
            }
        }
    }
}
