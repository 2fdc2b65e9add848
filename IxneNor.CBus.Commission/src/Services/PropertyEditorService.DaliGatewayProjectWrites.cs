/*
 * Pushes edited project settings of a DALI gateway device to the gateway through C-Gate set
 * commands while a property-editor save runs. The one method takes the device, the save arguments
 * and a map of modified attribute keys grouped by owner. Key -1 holds gateway-wide keys, and each
 * line's KeyLineIndex holds that line's keys. For each group that is present and non-empty, it
 * builds payloads and awaits one set command per changed setting in a fixed order: gateway
 * settings first, then line A, then line B. Most payloads are built from the device model's
 * current property values rather than from the dictionary values, so the dictionary mainly signals
 * which settings changed.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

#endregion

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        #region Dali Methods

        /// <summary>
        /// Only a SysDal2Device is written; any other device type passes through with just the
        /// entry and exit trace entries. The code reads modifieddali but never changes it. Each
        /// send is awaited before the next one starts, so the gateway receives writes in code
        /// order. If a send throws, the exception leaves this method and every later write in the
        /// call is skipped.
        /// </summary>
        private async Task WriteDaliGatewayProjectAttributesAsync(IPropertyEditorObject device,
             PropertyEditorSaveArgs args, IDictionary<int, IDictionary<string, string>> modifieddali)
        {
            Log.Trace("Entered WriteDaliGatewayProjectAttributesAsync");

            // Write modified Dali Gateway attributes
            if (device is SysDal2Device daliDevice)
            {
                // if dali object properties modified - device name will be updated
                string daliSessionName = CGate.GenerateDaliSessionName(daliDevice.CurrentProjectName, daliDevice.NetworkAddress, daliDevice.UnitAddress, true);

                // Write Device-related attributes to the DALI gateway
                if (modifieddali.ContainsKey(-1))
                {
                    // Key -1 is the gateway-wide group; line groups are looked up later by each
                    // line's KeyLineIndex, so the two kinds of key must not collide.
                    IDictionary<string, string> dictionary = modifieddali[-1];
                    // A group that is present but null or empty is skipped without error, the same
                    // as a missing group.
                    if (dictionary != null && dictionary.Any())
                    {
                        // Write Gateway Name
                        if (dictionary.ContainsKey("dbParams/gatewayName"))
                        {
                            // Unlike most settings here, the name comes from the dictionary value
                            // itself and is JSON-serialized before sending. The unit address is
                            // then added to ReloadDaliUnitAddresses so the caller can refresh the
                            // renamed device.
                            string gatewayName = dictionary["dbParams/gatewayName"];
                            await CGate.SendDaliSetCommandAsync(daliSessionName,
                                $"/catalog/{"dbParams/PARAM_COMMON_NAME/value"}",
                                DaliJsonConvert.SerializeObject(gatewayName), CommandPriority.Priority0);
                            // add updated name of DALI gateway to CGateReloadNames for updating device in CGateWatcher
                            args.ReloadDaliUnitAddresses.Add(daliDevice.UnitAddress);
                        }


                        // Matching is by prefix, so any number of deviceID keys lead to exactly
                        // one write. The payload takes DeviceId from the model, so the model must
                        // already hold the edited value when this runs.
                        if (dictionary.Any(x => x.Key.StartsWith("deviceID")))
                        {
                            var deviceId = new DaliDeviceIdResponse
                            {
                                Id = daliDevice.DeviceId
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/deviceID"}",
                                DaliJsonConvert.SerializeObject(deviceId),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x =>
                                x.Key.StartsWith("errorReportingEnableGroup")))
                        {
                            // The group sent is the currently selected address of
                            // ModeControlGroup, wrapped in the shared group payload type that the
                            // other trigger-group writes also use.
                            var group = new DaliGroupResponse
                            {
                                Group = daliDevice.ModeControlGroup.SelectedGroupAddress
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/errorReportingEnableGroup"}",
                                DaliJsonConvert.SerializeObject(group),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x =>
                                x.Key.StartsWith("errorReportingMode")))
                        {
                            // The mode comes from the model's ErrorReportingMode, not from the
                            // dictionary string.
                            var mode = new DaliErrorReportingModeResponse()
                            {
                                Mode = daliDevice.ErrorReportingMode
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/errorReportingMode"}",
                                DaliJsonConvert.SerializeObject(mode),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x => x.Key.StartsWith("errorReportingTriggerGroup")))
                        {
                            // This uses the same DaliGroupResponse shape as the mode-control
                            // group, but takes its address from ErrorReportTriggerGroup.
                            var group = new DaliGroupResponse
                            {
                                Group = daliDevice.ErrorReportTriggerGroup.SelectedGroupAddress
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/errorReportingTriggerGroup"}",
                                DaliJsonConvert.SerializeObject(group),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x => x.Key.StartsWith("errorReportingRegularReportInterval")))
                        {
                            // The interval comes from RegularReportInterval on the model and is
                            // serialized inside its own response wrapper.
                            var interval = new DaliErrorReportingRegularReportIntervalResponse()
                            {
                                Interval = daliDevice.RegularReportInterval
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/errorReportingRegularReportInterval"}",
                                DaliJsonConvert.SerializeObject(interval),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x => x.Key.StartsWith("frontPanelUiControl")))
                        {
                            // The model stores "enable" flags per line while the payload expects
                            // "disabled" flags, so each line flag is negated. For example,
                            // LineA.EnableCommissioning = true becomes CommissioningDisabledA =
                            // false. DisableFactoryReset already has the payload's sense, so it is
                            // copied without negation.
                            var control = new DaliFrontPanelUiControlResponse()
                            {
                                FactoryResetDisabled = daliDevice.DisableFactoryReset,
                                CbusPriorityDisabledA = !daliDevice.LineA.EnableCBusPriority,
                                CbusPriorityDisabledB = !daliDevice.LineB.EnableCBusPriority,
                                CommissioningDisabledA = !daliDevice.LineA.EnableCommissioning,
                                CommissioningDisabledB = !daliDevice.LineB.EnableCommissioning,
                                LocalToggleDisabledA = !daliDevice.LineA.EnableLocalToggle,
                                LocalToggleDisabledB = !daliDevice.LineB.EnableLocalToggle
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/frontPanelUiControl"}",
                                DaliJsonConvert.SerializeObject(control),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x => x.Key.StartsWith("brokenDeviceDefinitionMask")))
                        {
                            // Each failure-mask bit is copied one-for-one from the model. The only
                            // name mismatch is ThermalOverload, which feeds
                            // ThermalOverloadWithLightLevelReduction.
                            var control = new DaliBrokenDeviceDefinitionMaskResponse()
                            {
                                ControlGearFailure = daliDevice.ControlGearFailure,
                                LampFailure = daliDevice.LampFailure,
                                CircuitFailure = daliDevice.CircuitFailure,
                                BatteryDurationFailure = daliDevice.BatteryDurationFailure,
                                BatteryFailure = daliDevice.BatteryFailure,
                                EmergencyLampFailure = daliDevice.EmergencyLampFailure,
                                FunctionTestMaxDelayExceeded = daliDevice.FunctionTestMaxDelayExceeded,
                                DurationTestMaxDelayExceeded = daliDevice.DurationTestMaxDelayExceeded,
                                FunctionTestFailed = daliDevice.FunctionTestFailed,
                                DurationTestFailed = daliDevice.DurationTestFailed,
                                OpenCircuit = daliDevice.OpenCircuit,
                                ShortCircuit = daliDevice.ShortCircuit,
                                LoadDecrease = daliDevice.LoadDecrease,
                                LoadIncrease = daliDevice.LoadIncrease,
                                CurrentProtectorActive = daliDevice.CurrentProtectorActive,
                                ThermalShutdown = daliDevice.ThermalShutdown,
                                ThermalOverloadWithLightLevelReduction = daliDevice.ThermalOverload,
                                ReferenceMeasurementFailed = daliDevice.ReferenceMeasurementFailed
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/brokenDeviceDefinitionMask"}",
                                DaliJsonConvert.SerializeObject(control),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x => x.Key.StartsWith("lightingApplications")))
                        {
                            // Expects Applications to hold at least four entries: indexes 0 to 3
                            // fill App1 to App4 in that order.
                            var control = new LightingApplicationsResponse()
                            {
                                App1 = daliDevice.Applications[0].SelectedApplicationAddress,
                                App2 = daliDevice.Applications[1].SelectedApplicationAddress,
                                App3 = daliDevice.Applications[2].SelectedApplicationAddress,
                                App4 = daliDevice.Applications[3].SelectedApplicationAddress
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/lightingApplications"}",
                                DaliJsonConvert.SerializeObject(control),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x => x.Key.StartsWith("enableGroupLevelStoreOptions")))
                        {
                            // WBO recovery is taken per line, while error-reporting restore is
                            // gateway-wide. Both colour-mode fields are always sent as false.
                            var control = new DaliEnableGrouplevelStoreOptionsResponse()
                            {
                                WboEnableA = daliDevice.LineA.WboRecovery,
                                WboEnableB = daliDevice.LineB.WboRecovery,
                                ErrorReportingEnable = daliDevice.ErrorReportingRestoreMode,
                                ColourModeA = false, // Does not support
                                ColourModeB = false // Does not support
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/enableGroupLevelStoreOptions"}",
                                DaliJsonConvert.SerializeObject(control),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x => x.Key.StartsWith("networkPathErrorReportAndMeasurements")))
                        {
                            // The value is read from the dictionary under this exact key and
                            // passed through unchanged, without JSON serialization, unlike the
                            // model-built payloads around it.
                            var control = dictionary["networkPathErrorReportAndMeasurements"];
                            await CGate.SendDaliSetCommandAsync(
                            daliSessionName,
                                $"catalog/{"extParams/proxy/networkPathErrorReportAndMeasurements"}",
                                control,
                                CommandPriority.Priority0);
                        }

                        // The "logicGroups" prefix does not match "logicGroupRestoreLevel" keys,
                        // because the characters after "logicGroup" differ ('s' versus 'R').
                        // Restore levels are therefore handled only by the second loop below.
                        IEnumerable<KeyValuePair<string, string>> logicGroups =
                           dictionary.Where(x => x.Key.StartsWith("logicGroups"));
                        foreach (var keyValuePair in logicGroups)
                        {
                            // The dictionary key is made into a full proxy path by prefixing
                            // DaliCatProxy. That full path is both parsed for the item number and
                            // sent as the command target.
                            String key = $"{DaliConstants.DaliCatProxy}/{keyValuePair.Key}";
                            // Keys with no parsable item number are skipped silently. The number
                            // is treated as 1-based: a parsed num of 3 selects
                            // LogicGroupMembership[2].
                            if (DataHelper.TryParseDynamicItemNum(key, out var num))
                            {
                                // The setting is chosen by the path's suffix, and each matching
                                // key sends one value, so a group with several changed fields
                                // produces several commands.
                                if (key.EndsWith("applicationIndex"))
                                {
                                    // Only applicationIndex sends the raw dictionary value; the
                                    // other two suffixes read the membership entry from the model.
                                    string value = dictionary[keyValuePair.Key];
                                    await CGate.SendDaliSetCommandAsync(
                                        daliSessionName,
                                        key,
                                        value,
                                        CommandPriority.Priority0);
                                }
                                else if (key.EndsWith("groupAddress"))
                                {
                                    // The group address is sent as a plain ToString() number, not
                                    // wrapped in a JSON object like the gateway-level group
                                    // writes.
                                    await CGate.SendDaliSetCommandAsync(
                                        daliSessionName,
                                        key,
                                        daliDevice.LogicGroupMembership[num - 1].LogicObservableGroup
                                            .SelectedGroupAddress.ToString(),
                                        CommandPriority.Priority0);
                                }
                                else if (key.EndsWith("restoreToPreviousLevel"))
                                {
                                    // bool.ToString() yields "True" or "False", and ToLower turns
                                    // this into "true" or "false", the JSON boolean literal text.
                                    await CGate.SendDaliSetCommandAsync(
                                        daliSessionName,
                                        key,
                                        daliDevice.LogicGroupMembership[num - 1].RestoreToPreviousLevel
                                            .ToString()
                                            .ToLower(),
                                        CommandPriority.Priority0);
                                }
                                else
                                {
                                    // An unrecognised suffix is only logged. The loop continues,
                                    // so the other logic-group keys are still written.
                                    Log.Error($"WriteDaliGatewayProjectAttributesAsync: unknown key: {key}");
                                }
                            }
                        }

                        IEnumerable<KeyValuePair<string, string>> logicGroupRestoreLevels =
                            dictionary.Where(x => x.Key.StartsWith("logicGroupRestoreLevel"));
                        foreach (var keyValuePair in logicGroupRestoreLevels)
                        {
                            // The path is built the same way as for logic groups, so the item
                            // number parsed from it indexes the same 1-based LogicGroupMembership
                            // list.
                            String key = $"{DaliConstants.DaliCatProxy}/{keyValuePair.Key}";
                            if (DataHelper.TryParseDynamicItemNum(key, out var num))
                            {
                                // RestoreLevel is sent via ToString() from the model entry; the
                                // dictionary value for this key is not used.
                                await CGate.SendDaliSetCommandAsync(
                                    daliSessionName,
                                    key,
                                    daliDevice.LogicGroupMembership[num - 1].RestoreLevel.ToString(),
                                     CommandPriority.Priority0);
                            }
                        }

                        if (dictionary.Any(x =>
                            x.Key.StartsWith("measurementRequestTriggerGroup")))
                        {
                            // The measurement request group comes from SendTriggerGroup's selected
                            // address.
                            var group = new DaliGroupResponse
                            {
                                Group = daliDevice.SendTriggerGroup.SelectedGroupAddress
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/measurementRequestTriggerGroup"}",
                                DaliJsonConvert.SerializeObject(group),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x =>
                            x.Key.StartsWith("measurementClearTriggerGroup")))
                        {
                            // The clear-trigger group comes from ClearTriggerGroup, with the same
                            // payload shape as the request trigger above.
                            var group = new DaliGroupResponse
                            {
                                Group = daliDevice.ClearTriggerGroup.SelectedGroupAddress
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/measurementClearTriggerGroup"}",
                                DaliJsonConvert.SerializeObject(group),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x =>
                            x.Key.StartsWith("errorReportingAcknowledgeAllActionSelector")))
                        {
                            // Action selectors carry the selected level address, not a group
                            // address, in their payload.
                            var selector = new DaliActionSelectorResponse
                            {
                                Selector = daliDevice.AcknowledgeAllActionSelector.SelectedLevelAddress
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/errorReportingAcknowledgeAllActionSelector"}",
                                DaliJsonConvert.SerializeObject(selector),
                                CommandPriority.Priority0);
                        }

                        if (dictionary.Any(x =>
                            x.Key.StartsWith("errorReportingResendActionSelector")))
                        {
                            // This is built like the acknowledge-all selector, but from
                            // ResendActionSelector.
                            var selector = new DaliActionSelectorResponse
                            {
                                Selector = daliDevice.ResendActionSelector.SelectedLevelAddress
                            };
                            await CGate.SendDaliSetCommandAsync(
                                daliSessionName,
                                $"catalog/{"extParams/proxy/errorReportingResendActionSelector"}",
                                DaliJsonConvert.SerializeObject(selector),
                                CommandPriority.Priority0);
                        }
                    }
                }

                // Write Line-related attributes to the DALI gateway
                ISysDal2DeviceLineTab[] lines = new ISysDal2DeviceLineTab[] { daliDevice.LineA, daliDevice.LineB };
                // Lines are written in array order: LineA first, then LineB. The gateway-wide
                // writes above always finish before any line write starts.
                foreach (ISysDal2DeviceLineTab line in lines)
                {
                    // Each line uses two different indices: KeyLineIndex finds its group in
                    // modifieddali, while DaliGetSetLineIndex forms the line[...] segment of the
                    // gateway path.
                    if (modifieddali.ContainsKey(line.KeyLineIndex))
                    {
                        IDictionary<string, string> dictionary = modifieddali[line.KeyLineIndex];
                        if (dictionary != null && dictionary.Any())
                        {
                            // Line settings are matched by exact key with ContainsKey, unlike the
                            // prefix matching used for gateway-wide settings.
                            if (dictionary.ContainsKey("dbParams/lineName"))
                            {
                                // The line name comes from the dictionary and is serialized like
                                // the gateway name. The reload list receives the gateway's own
                                // UnitAddress, not a line-specific value.
                                string lineName = dictionary["dbParams/lineName"];
                                await CGate.SendDaliSetCommandAsync(daliSessionName,
                                    $"/catalog/line[{line.DaliGetSetLineIndex}]/{"dbParams/PARAM_COMMON_NAME/value"}",
                                    DaliJsonConvert.SerializeObject(lineName), CommandPriority.Priority0);
                                // add updated name of DALI gateway to CGateReloadNames for updating device in CGateWatcher
                                args.ReloadDaliUnitAddresses.Add(daliDevice.UnitAddress);
                            }

                            if (dictionary.ContainsKey("statusUpdatingInterval"))
                            {
                                // The interval is read from the line model, so an edited value
                                // must already be stored on the line tab.
                                var interval = new DaliStatusUpdatingIntervalResponse()
                                {
                                    Interval = line.StatusUpdateInterval
                                };
                                await CGate.SendDaliSetCommandAsync(
                                    daliSessionName,
                                    $"{DaliConstants.DaliCatProxy}/line[{line.DaliGetSetLineIndex}]/{"statusUpdatingInterval"}",
                                    DaliJsonConvert.SerializeObject(interval),
                                    CommandPriority.Priority0);
                            }

                            if (dictionary.ContainsKey("missingDeviceThreshold"))
                            {
                                // The threshold is taken from the line model's
                                // MissingDeviceThreshold and wrapped in its response type.
                                var threshold = new DaliMissingDeviceThresholdResponse()
                                {
                                    Threshold = line.MissingDeviceThreshold
                                };
                                await CGate.SendDaliSetCommandAsync(
                                    daliSessionName,
                                    $"{DaliConstants.DaliCatProxy}/line[{line.DaliGetSetLineIndex}]/{"missingDeviceThreshold"}",
                                    DaliJsonConvert.SerializeObject(threshold),
                                    CommandPriority.Priority0);
                            }

                            if (dictionary.ContainsKey("wboEnableGroup"))
                            {
                                // The WBO enable group sends the line's selected group address
                                // inside a line-specific group payload.
                                var response = new DaliExtParamProxyLineGroupResponse()
                                {
                                    Group = line.WboEnableGroup.SelectedGroupAddress
                                };
                                await CGate.SendDaliSetCommandAsync(
                                    daliSessionName,
                                    $"{DaliConstants.DaliCatProxy}/line[{line.DaliGetSetLineIndex}]/{"wboEnableGroup"}",
                                    DaliJsonConvert.SerializeObject(response),
                                    CommandPriority.Priority0);
                            }

                            if (dictionary.ContainsKey("wboEnableGroupRestoreLevel"))
                            {
                                // The restore level for the WBO enable group comes from
                                // WboRecoveryLevel on the line model.
                                var response = new DaliExtParamProxyLineLevelResponse()
                                {
                                    Level = line.WboRecoveryLevel
                                };
                                await CGate.SendDaliSetCommandAsync(
                                     daliSessionName,
                                    $"{DaliConstants.DaliCatProxy}/line[{line.DaliGetSetLineIndex}]/{"wboEnableGroupRestoreLevel"}",
                                    DaliJsonConvert.SerializeObject(response),
                                    CommandPriority.Priority0);
                            }




                            // Each objectProperties key yields one command whose value is the
                            // dictionary string, passed unchanged.
                            IEnumerable<KeyValuePair<string, string>> objPropertyxmlValues =
                                dictionary.Where(x => x.Key.StartsWith("objectProperties"));
                            foreach (var keyValuePair in objPropertyxmlValues)
                            {
                                // The item number here is parsed from the raw dictionary key, not
                                // from a prefixed path as in the logic-group loops. Keys with no
                                // number are skipped silently.
                                if (DataHelper.TryParseDynamicItemNum(keyValuePair.Key, out var num))
                                {
                                    // The path is rebuilt from the parsed number, so the original
                                    // key text after the number does not reach the gateway.
                                    String key =
                                        $"{DaliConstants.DaliCatProxy}/line[{line.DaliGetSetLineIndex}]/objectProperties[{num}]";
                                    var value = keyValuePair.Value;
                                    await CGate.SendDaliSetCommandAsync(
                                        daliSessionName,
                                        key,
                                        value,
                                        CommandPriority.Priority0);
                                }
                            }

                            // Scene trigger maps follow the same pattern as object properties: one
                            // command per key, sent with the dictionary value unchanged.
                            IEnumerable<KeyValuePair<string, string>> sceneTriggerMaps =
                               dictionary.Where(x => x.Key.StartsWith("sceneTriggerMaps"));
                            foreach (var keyValuePair in sceneTriggerMaps)
                            {
                                if (DataHelper.TryParseDynamicItemNum(keyValuePair.Key, out var num))
                                {
                                    // The dictionary prefix is plural, while the gateway path
                                    // segment is the singular sceneTriggerMap, indexed by the
                                    // parsed number.
                                    String key = $"{DaliConstants.DaliCatProxy}/line[{line.DaliGetSetLineIndex}]/sceneTriggerMap[{num}]";
                                    var value = keyValuePair.Value;
                                    await CGate.SendDaliSetCommandAsync(
                                        daliSessionName,
                                        key,
                                        value,
                                        CommandPriority.Priority0);
                                }
                            }
                        }
                    }
                }
            }

            // This is logged only if every awaited send completed without throwing. An entry trace
            // with no matching exit trace therefore points to a failed write.
            Log.Trace("Exited WriteDaliGatewayProjectAttributesAsync");
        }

        #endregion
    }
}
