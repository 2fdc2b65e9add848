using NLog;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali.ExtParams;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IxneNor.CBus.PropertyEditor.IPropertyEditorService
    {
        /// <summary>
        /// Values are always strings. Nested structures are stored as JSON text produced by
        /// DaliJsonConvert. projectname, networkaddress and deviceaddress are used only to build
        /// the DALI session name.
        /// </summary>
        private async Task<IDictionary<int, IDictionary<string, string>>> ReadDaliGatewayNetworkAttributesAsync(string projectname, int networkaddress, int deviceaddress, string unittype)
        {
            // The trace entry and the matching exit trace bracket the whole read, including every
            // awaited C-Gate request.
            Log.Trace("Entered ReadDaliGatewayNetworkAttributesAsync");
            // Starts empty, so a unit type that is not SYS_DAL2 skips the branch and returns a
            // dictionary with no entries rather than null.
            var devicesProperties = new Dictionary<int, IDictionary<string, string>>();

            // handle DALI2
            if (unittype == "SYS_DAL2")
            {
                // Holds the gateway-wide attributes as opposed to the per-line ones.
                var defaultAttributes = new Dictionary<string, string>();
                // The map is registered under -1 before it is filled. The dictionary holds a
                // reference to this same object, so the writes below show up in the returned
                // result.
                devicesProperties[-1] = defaultAttributes;

                // Step 1: generate Dali session name
                var sessionName = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

                // Step 2: send cdg command
                var response = DaliJsonConvert.DeserializeObject<DaliExtParamProxyResponse>(await CGate.SendDaliGetCommandAsync(sessionName, "cdg/extParams/proxy",
                    CommandPriority.priority4));

                // Step 3 - parse and populate properties
                defaultAttributes["deviceID"] = response?.DeviceID?.Id.ToString() ?? 0.ToString();
                // configVersion is kept whole as JSON text instead of being split into separate
                // keys. networkPathErrorReportAndMeasurements below is handled the same way.
                defaultAttributes["configVersion"] = DaliJsonConvert.SerializeObject(response?.ConfigVersion);
                // Each flag follows one pattern. If response or the nested object is null, the
                // null-conditional chain yields null and ?? supplies "False". Otherwise bool's
                // ToString gives "True" or "False". For example, a response with no
                // FrontPanelUiControl stores "False" for all six front panel keys.
                defaultAttributes["frontPanelUiControl/factoryResetDisabled"] = response?.FrontPanelUiControl?.FactoryResetDisabled.ToString() ?? false.ToString();
                defaultAttributes["frontPanelUiControl/cbusPriorityDisabledA"] = response?.FrontPanelUiControl?.CbusPriorityDisabledA.ToString() ?? false.ToString();
                defaultAttributes["frontPanelUiControl/cbusPriorityDisabledB"] = response?.FrontPanelUiControl?.CbusPriorityDisabledB.ToString() ?? false.ToString();
                defaultAttributes["frontPanelUiControl/commissioningDisabledA"] = response?.FrontPanelUiControl?.CommissioningDisabledA.ToString() ?? false.ToString();
                defaultAttributes["frontPanelUiControl/commissioningDisabledB"] = response?.FrontPanelUiControl?.CommissioningDisabledB.ToString() ?? false.ToString();
                defaultAttributes["frontPanelUiControl/localToggleDisabledA"] = response?.FrontPanelUiControl?.LocalToggleDisabledA.ToString() ?? false.ToString();
                defaultAttributes["frontPanelUiControl/localToggleDisabledB"] = response?.FrontPanelUiControl?.LocalToggleDisabledB.ToString() ?? false.ToString();
                // Each bit of the broken device definition mask gets its own key under the
                // "brokenDeviceDefinitionMask/" prefix. When the mask object is absent, every one
                // of these keys falls back to "False".
                defaultAttributes["brokenDeviceDefinitionMask/controlGearFailure"] = response?.BrokenDeviceDefinitionMask?.ControlGearFailure.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/lampFailure"] = response?.BrokenDeviceDefinitionMask?.LampFailure.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/circuitFailure"] = response?.BrokenDeviceDefinitionMask?.CircuitFailure.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/batteryDurationFailure"] = response?.BrokenDeviceDefinitionMask?.BatteryDurationFailure.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/batteryFailure"] = response?.BrokenDeviceDefinitionMask?.BatteryFailure.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/emergencyLampFailure"] = response?.BrokenDeviceDefinitionMask?.EmergencyLampFailure.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/functionTestMaxDelayExceeded"] = response?.BrokenDeviceDefinitionMask?.FunctionTestMaxDelayExceeded.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/durationTestMaxDelayExceeded"] = response?.BrokenDeviceDefinitionMask?.DurationTestMaxDelayExceeded.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/functionTestFailed"] = response?.BrokenDeviceDefinitionMask?.FunctionTestFailed.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/durationTestFailed"] = response?.BrokenDeviceDefinitionMask?.DurationTestFailed.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/openCircuit"] = response?.BrokenDeviceDefinitionMask?.OpenCircuit.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/shortCircuit"] = response?.BrokenDeviceDefinitionMask?.ShortCircuit.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/loadDecrease"] = response?.BrokenDeviceDefinitionMask?.LoadDecrease.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/loadIncrease"] = response?.BrokenDeviceDefinitionMask?.LoadIncrease.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/currentProtectorActive"] = response?.BrokenDeviceDefinitionMask?.CurrentProtectorActive.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/thermalShutdown"] = response?.BrokenDeviceDefinitionMask?.ThermalShutdown.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/thermalOverloadWithLightLevelReduction"] = response?.BrokenDeviceDefinitionMask?.ThermalOverloadWithLightLevelReduction.ToString() ?? false.ToString();
                defaultAttributes["brokenDeviceDefinitionMask/referenceMeasurementFailed"] = response?.BrokenDeviceDefinitionMask?.ReferenceMeasurementFailed.ToString() ?? false.ToString();
                // Application and group style fields fall back to "255" when the value is missing.
                // Mode and interval fields below fall back to "0" instead.
                defaultAttributes["lightingApplications/app1"] = response?.LightingApplications?.App1.ToString() ?? 255.ToString();
                defaultAttributes["lightingApplications/app2"] = response?.LightingApplications?.App2.ToString() ?? 255.ToString();
                defaultAttributes["lightingApplications/app3"] = response?.LightingApplications?.App3.ToString() ?? 255.ToString();
                defaultAttributes["lightingApplications/app4"] = response?.LightingApplications?.App4.ToString() ?? 255.ToString();
                defaultAttributes["errorReportingEnableGroup"] = response?.ErrorReportingEnableGroup?.Group.ToString() ?? 255.ToString();
                // The error reporting mode and the regular report interval default to "0" rather
                // than "255" when absent.
                defaultAttributes["errorReportingMode"] = response?.ErrorReportingMode?.Mode.ToString() ?? 0.ToString();
                defaultAttributes["errorReportingRegularReportInterval"] = response?.ErrorReportingRegularReportInterval?.Interval.ToString() ?? 0.ToString();
                defaultAttributes["errorReportingTriggerGroup"] = response?.ErrorReportingTriggerGroup?.Group.ToString() ?? 255.ToString();
                defaultAttributes["measurementRequestTriggerGroup"] = response?.MeasurementRequestTriggerGroup?.Group.ToString() ?? 255.ToString();
                defaultAttributes["measurementClearTriggerGroup"] = response?.MeasurementClearTriggerGroup?.Group.ToString() ?? 255.ToString();
                // The acknowledge-all and resend action selectors use the same "255" fallback as
                // the group fields.
                defaultAttributes["errorReportingAcknowledgeAllActionSelector"] = response?.ErrorReportingAcknowledgeAllActionSelector?.Selector.ToString() ?? 255.ToString();
                defaultAttributes["errorReportingResendActionSelector"] = response?.ErrorReportingResendActionSelector?.Selector.ToString() ?? 255.ToString();
                // Stored as one JSON string, like configVersion.
                defaultAttributes["networkPathErrorReportAndMeasurements"] = IxneNor.CBus.Core.DaliJsonConvert.SerializeObject(response?.NetworkPathErrorReportAndMeasurements);
                // Store option flags use the same "False" fallback when
                // EnableGrouplevelStoreOptions is missing.
                defaultAttributes["enableGroupLevelStoreOptions/wboEnableA"] = response?.EnableGrouplevelStoreOptions?.WboEnableA.ToString() ?? false.ToString();
                defaultAttributes["enableGroupLevelStoreOptions/wboEnableB"] = response?.EnableGrouplevelStoreOptions?.WboEnableB.ToString() ?? false.ToString();
                defaultAttributes["enableGroupLevelStoreOptions/errorReportingEnable"] = response?.EnableGrouplevelStoreOptions?.ErrorReportingEnable.ToString() ?? false.ToString();
                // Covers sixteen logic groups. Array index i is zero-based, but the keys use i +
                // 1, so i = 0 writes the group 1 keys and i = 15 writes the group 16 keys. If
                // LogicGroups is null, the whole expression becomes null and the defaults apply:
                // "0" for the application index, "255" for the group address and "False" for the
                // restore flag.
                for (int i = 0; i < 16; i++)
                {
                    defaultAttributes[DaliConstants.KeyDaliLogicGroupXApplicationIndex(i + 1)] = response?.LogicGroups?[i].ApplicationIndex.ToString() ?? 0.ToString();
                    defaultAttributes[DaliConstants.KeyDaliLogicGroupXGroupAddress(i + 1)] = response?.LogicGroups?[i].GroupAddress.ToString() ?? 255.ToString();
                    defaultAttributes[DaliConstants.KeyDaliLogicGroupXRestoreToPreviousLevel(i + 1)] = response?.LogicGroups?[i].RestoreToPreviousLevel.ToString() ?? false.ToString();
                    // The restore level comes from the separate LogicGroupRestoreLevel array, read
                    // at the same index i as LogicGroups. It falls back to "0" when that array is
                    // null.
                    defaultAttributes[DaliConstants.KeyDaliLogicGroupXRestoreLevel(i + 1)] = response?.LogicGroupRestoreLevel?[i].Level.ToString() ?? 0.ToString();
                }

                // Reads the two lines. The dictionary key i is zero-based while the C-Gate path is
                // one-based. For example, i = 0 requests "cdg/extParams/proxy/line[1]" and stores
                // the result under key 0.
                for (int i = 0; i < 2; i++)
                {
                    var attributes = new Dictionary<string, string>();
                    // Like the gateway map, this map is registered before it is filled, so the
                    // later writes appear in the result.
                    devicesProperties[i] = attributes;
                    var propertyPath = $"cdg/extParams/proxy/line[{i + 1}]";
                    // Sent on the same session and awaited before the scene trigger map request.
                    // Each line therefore costs two requests, which makes five in all with the
                    // gateway read.
                    var extParamsVariableValue = await CGate.SendDaliGetCommandAsync(sessionName, propertyPath, CommandPriority.priority4);
                    var lineResponse = DaliJsonConvert.DeserializeObject<DaliExtParamProxyLineResponse>(extParamsVariableValue);
                    attributes["lightingApplications/app1"] = response?.LightingApplications?.App1.ToString() ?? 255.ToString();
                    attributes["lightingApplications/app2"] = response?.LightingApplications?.App2.ToString() ?? 255.ToString();
                    attributes["lightingApplications/app3"] = response?.LightingApplications?.App3.ToString() ?? 255.ToString();
                    attributes["lightingApplications/app4"] = response?.LightingApplications?.App4.ToString() ?? 255.ToString();
                    // Per-line values come from lineResponse. A missing threshold or interval
                    // gives "0", and a missing group or restore level gives "255".
                    attributes["missingDeviceThreshold"] = lineResponse?.MissingDeviceThreshold?.Threshold.ToString() ?? 0.ToString();
                    attributes["statusUpdatingInterval"] = lineResponse?.StatusUpdatingInterval?.Interval.ToString() ?? 0.ToString();
                    attributes["wboEnableGroup"] = lineResponse?.WboEnableGroup?.Group.ToString() ?? 255.ToString();
                    attributes["wboEnableGroupRestoreLevel"] = lineResponse?.WboEnableGroupRestoreLevel?.Level.ToString() ?? 255.ToString();
                    for (int j = 64; j < 97; j++)
                    {
                        attributes[DaliConstants.KeyDaliObjectPropertiesX(j + 1)] = DaliJsonConvert.SerializeObject(lineResponse?.ObjectProperties![j]);
                    }

                    // The scene trigger map is read with its own request under the line path and
                    // deserialized as an array of per-entry responses.
                    var sceneTriggerMapPropertyPath = $"cdg/extParams/proxy/line[{i + 1}]/sceneTriggerMap";
                    var sceneTriggerMapString = await CGate.SendDaliGetCommandAsync(sessionName, sceneTriggerMapPropertyPath, CommandPriority.priority4);
                    var sceneTriggerMapArray = DaliJsonConvert.DeserializeObject<DaliLineSceneTriggerMapResponse[]>(sceneTriggerMapString);
                    // Writes seventeen entries. Array indices 0 to 16 map to keys 1 to 17, and
                    // each entry is stored as JSON text.
                    for (int j = 0; j < 17; j++)
                    {
                        attributes[IxneNor.CBus.Core.Classes.DaliConstants.KeyDaliSceneTriggerMapsX(j + 1)] = IxneNor.CBus.Core.DaliJsonConvert.SerializeObject(sceneTriggerMapArray![j]);
                    }
                }
            }

            // Reached from both branches, with either the filled maps or the empty dictionary.
            Log.Trace("Exited ReadDaliGatewayNetworkAttributesAsync");
            return devicesProperties;
        }
    }
}
