/*
 * Reads the configuration of a DALI gateway unit over C-Gate and flattens it into string
 * dictionaries for property editing. One session name is built and reused for every GET request,
 * and the requests are awaited one after another. Results are keyed by an integer: -1 holds
 * gateway-wide values, and 0 and 1 hold the values for the gateway's two lines. Each value is
 * stored as a string, either the ToString of a scalar with a fallback when part of a response is
 * null, or the JSON serialization of a nested object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;

namespace IxneNor.CBus.Commission.Services {
  public partial class PropertyEditorService : BaseDataService, IPropertyEditorService {

    #region DaliGateway

    /// <summary>
    /// Unit types other than SYS_DAL2 return an empty dictionary before any request is sent.
    /// Otherwise the project name, network address and device address identify the unit for the
    /// session name.
    /// </summary>
    public async Task<Dictionary<int, IDictionary<string, string>>> ReadDaliGatewayProjectAttributesAsync(string projectname, int networkaddress, int deviceaddress, string unittype) {

      Log.Trace("Entered ReadDaliGatewayProjectAttributesAsync");

      var cDict = new Dictionary<int, IDictionary<string, string>>();

      // The string comparison is ordinal and case-sensitive, so a differently cased unit type also
      // gets the empty result.
      if (unittype != "SYS_DAL2") return cDict;

      var gDict = new Dictionary<string, string>();
      // The gateway map is stored under -1, which keeps its keys apart from the line maps that are
      // added later under 0 and 1.
      cDict[-1] = gDict;

      // The session name is computed once here, and every later request in the method passes this
      // same value.
      var session = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, true);
      // The response is parsed as a JSON string value before it is stored.
      var gatewayName = DaliJsonConvert.DeserializeObject<string>(await CGate.SendDaliGetCommandAsync(session, "/catalog/dbParams/PARAM_COMMON_NAME/value"));
      gDict["dbParams/gatewayName"] = gatewayName;

      // A single request fetches the whole proxy parameter block, and every gateway key below is
      // read from this one object. A null response therefore still produces every key, each filled
      // with its fallback.
      var proxyResponse =
        DaliJsonConvert.DeserializeObject<DaliExtParamProxyResponse>(await CGate.SendDaliGetCommandAsync(session, "catalog/extParams/proxy"));

      // Fallbacks follow a pattern: a missing boolean becomes "False", a missing count or index
      // becomes 0, and most group and selector values become 0xFF, which ToString writes as "255".
      gDict["deviceID"] = (proxyResponse?.DeviceID?.Id ?? 0).ToString();
      // Composite values such as the config version are stored as JSON text rather than split into
      // separate keys.
      gDict["configVersion"] = DaliJsonConvert.SerializeObject(proxyResponse?.ConfigVersion);

      gDict["frontPanelUiControl/factoryResetDisabled"] = (proxyResponse?.FrontPanelUiControl?.FactoryResetDisabled ?? false).ToString();
      gDict["frontPanelUiControl/cbusPriorityDisabledA"] =
        (proxyResponse?.FrontPanelUiControl?.CbusPriorityDisabledA ?? false).ToString();
      gDict["frontPanelUiControl/cbusPriorityDisabledB"] =
        (proxyResponse?.FrontPanelUiControl?.CbusPriorityDisabledB ?? false).ToString();
      gDict["frontPanelUiControl/commissioningDisabledA"] =
        (proxyResponse?.FrontPanelUiControl?.CommissioningDisabledA ?? false).ToString();
      gDict["frontPanelUiControl/commissioningDisabledB"] =
        (proxyResponse?.FrontPanelUiControl?.CommissioningDisabledB ?? false).ToString();
      gDict["frontPanelUiControl/localToggleDisabledA"] =
        (proxyResponse?.FrontPanelUiControl?.LocalToggleDisabledA ?? false).ToString();
      gDict["frontPanelUiControl/localToggleDisabledB"] =
        (proxyResponse?.FrontPanelUiControl?.LocalToggleDisabledB ?? false).ToString();

      // Each failure flag in the mask gets its own key under the brokenDeviceDefinitionMask/
      // prefix, and each defaults to False.
      gDict["brokenDeviceDefinitionMask/controlGearFailure"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.ControlGearFailure ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/lampFailure"] = (proxyResponse?.BrokenDeviceDefinitionMask?.LampFailure ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/circuitFailure"] = (proxyResponse?.BrokenDeviceDefinitionMask?.CircuitFailure ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/batteryDurationFailure"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.BatteryDurationFailure ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/batteryFailure"] = (proxyResponse?.BrokenDeviceDefinitionMask?.BatteryFailure ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/emergencyLampFailure"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.EmergencyLampFailure ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/functionTestMaxDelayExceeded"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.FunctionTestMaxDelayExceeded ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/durationTestMaxDelayExceeded"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.DurationTestMaxDelayExceeded ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/functionTestFailed"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.FunctionTestFailed ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/durationTestFailed"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.DurationTestFailed ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/openCircuit"] = (proxyResponse?.BrokenDeviceDefinitionMask?.OpenCircuit ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/shortCircuit"] = (proxyResponse?.BrokenDeviceDefinitionMask?.ShortCircuit ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/loadDecrease"] = (proxyResponse?.BrokenDeviceDefinitionMask?.LoadDecrease ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/loadIncrease"] = (proxyResponse?.BrokenDeviceDefinitionMask?.LoadIncrease ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/currentProtectorActive"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.CurrentProtectorActive ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/thermalShutdown"] = (proxyResponse?.BrokenDeviceDefinitionMask?.ThermalShutdown ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/thermalOverloadWithLightLevelReduction"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.ThermalOverloadWithLightLevelReduction ?? false).ToString();
      gDict["brokenDeviceDefinitionMask/referenceMeasurementFailed"] =
        (proxyResponse?.BrokenDeviceDefinitionMask?.ReferenceMeasurementFailed ?? false).ToString();

      // The four lighting application slots default to 0xFF each, stored as "255".
      gDict["lightingApplications/app1"] = (proxyResponse?.LightingApplications?.App1 ?? 0xFF).ToString();
      gDict["lightingApplications/app2"] = (proxyResponse?.LightingApplications?.App2 ?? 0xFF).ToString();
      gDict["lightingApplications/app3"] = (proxyResponse?.LightingApplications?.App3 ?? 0xFF).ToString();
      gDict["lightingApplications/app4"] = (proxyResponse?.LightingApplications?.App4 ?? 0xFF).ToString();

      gDict["errorReportingEnableGroup"] = (proxyResponse?.ErrorReportingEnableGroup?.Group ?? 0xFF).ToString();
      gDict["errorReportingMode"] = (proxyResponse?.ErrorReportingMode?.Mode ?? 0).ToString();
      gDict["errorReportingRegularReportInterval"] = (proxyResponse?.ErrorReportingRegularReportInterval?.Interval ?? 0).ToString();
      gDict["errorReportingTriggerGroup"] = (proxyResponse?.ErrorReportingTriggerGroup?.Group ?? 0xFF).ToString();
      gDict["measurementRequestTriggerGroup"] = (proxyResponse?.MeasurementRequestTriggerGroup?.Group ?? 0xFF).ToString();
      gDict["measurementClearTriggerGroup"] = (proxyResponse?.MeasurementClearTriggerGroup?.Group ?? 0xFF).ToString();

      gDict["errorReportingAcknowledgeAllActionSelector"] =
        (proxyResponse?.ErrorReportingAcknowledgeAllActionSelector?.Selector ?? 0xFF).ToString();
      gDict["errorReportingResendActionSelector"] =
        (proxyResponse?.ErrorReportingResendActionSelector?.Selector ?? 0xFF).ToString();

      // The network path settings are kept whole as JSON, like the config version.
      gDict["networkPathErrorReportAndMeasurements"] =
        DaliJsonConvert.SerializeObject(proxyResponse?.NetworkPathErrorReportAndMeasurements);

      gDict["enableGroupLevelStoreOptions/wboEnableA"] =
        (proxyResponse?.EnableGrouplevelStoreOptions?.WboEnableA ?? false).ToString();
      gDict["enableGroupLevelStoreOptions/wboEnableB"] = (proxyResponse?.EnableGrouplevelStoreOptions?.WboEnableB ?? false).ToString();
      gDict["enableGroupLevelStoreOptions/errorReportingEnable"] =
        (proxyResponse?.EnableGrouplevelStoreOptions?.ErrorReportingEnable ?? false).ToString();

      // Sixteen logic groups are read. The key helpers take the 1-based group number, so i = 0
      // writes the keys for group 1 and i = 15 writes those for group 16. When LogicGroups is
      // present, it is indexed from 0 to 15.
      for (var i = 0; i < 16; i++) {
        gDict[DaliConstants.KeyDaliLogicGroupXApplicationIndex(i + 1)] =
          (proxyResponse?.LogicGroups?[i].ApplicationIndex ?? 0).ToString();
        gDict[DaliConstants.KeyDaliLogicGroupXGroupAddress(i + 1)] =
          (proxyResponse?.LogicGroups?[i].GroupAddress ?? 0xFF).ToString();

        gDict[DaliConstants.KeyDaliLogicGroupXRestoreToPreviousLevel(i + 1)] =
          (proxyResponse?.LogicGroups?[i].RestoreToPreviousLevel ?? false).ToString();
        // The restore level comes from a separate LogicGroupRestoreLevel list, matched to the
        // group by the same index i.
        gDict[DaliConstants.KeyDaliLogicGroupXRestoreLevel(i + 1)] =
          (proxyResponse?.LogicGroupRestoreLevel?[i].Level ?? 0).ToString();

      }

      // Two lines are read. Map index i holds line i + 1 because the gateway paths number lines
      // from 1, so i = 0 requests line[1].
      for (var i = 0; i < 2; ++i) {
        var pDict = new Dictionary<string, string>();
        cDict[i] = pDict;
        pDict["dbParams/lineName"] = DaliJsonConvert.DeserializeObject<string>(
          await CGate.SendDaliGetCommandAsync(session, $"/catalog/line[{i + 1}]/dbParams/PARAM_COMMON_NAME/value"));

        // Line-specific parameters come from a second request per line, separate from the
        // gateway-wide proxy block read earlier.
        var propertiesLineResponse =
          DaliJsonConvert.DeserializeObject<DaliExtParamProxyLineResponse>(
            await CGate.SendDaliGetCommandAsync(session, $"catalog/extParams/proxy/line[{i + 1}]"));

        // These four keys are filled from the gateway-wide proxyResponse, so each line map repeats
        // the gateway's lighting application values.
        pDict["lightingApplications/app1"] = (proxyResponse?.LightingApplications?.App1 ?? 0xFF).ToString();
        pDict["lightingApplications/app2"] = (proxyResponse?.LightingApplications?.App2 ?? 0xFF).ToString();
        pDict["lightingApplications/app3"] = (proxyResponse?.LightingApplications?.App3 ?? 0xFF).ToString();
        pDict["lightingApplications/app4"] = (proxyResponse?.LightingApplications?.App4 ?? 0xFF).ToString();

        // Threshold and interval default to 0 when missing, while the WBO group and its restore
        // level default to 0xFF.
        pDict["missingDeviceThreshold"] =
          (propertiesLineResponse?.MissingDeviceThreshold?.Threshold ?? 0).ToString();
        pDict["statusUpdatingInterval"] =
          (propertiesLineResponse?.StatusUpdatingInterval?.Interval ?? 0).ToString();
        pDict["wboEnableGroup"] = (propertiesLineResponse?.WboEnableGroup?.Group ?? 0xFF).ToString();
        pDict["wboEnableGroupRestoreLevel"] =
          (propertiesLineResponse?.WboEnableGroupRestoreLevel?.Level ?? 0xFF).ToString();

        // The loop runs j from 0x40 to 0x60 inclusive, which is 33 entries. Keys use j + 1, so the
        // first key is object properties 65 and the last is 97. Each key holds the JSON of the
        // entry at index j.
        for (var j = 0x40; j < 0x61; ++j) {
          pDict[DaliConstants.KeyDaliObjectPropertiesX(j + 1)] =
            DaliJsonConvert.SerializeObject(propertiesLineResponse?.ObjectProperties[j]);
        }

        // The scene trigger map is fetched per line as a JSON array.
        var sceneMapGetter = $"catalog/extParams/proxy/line[{i + 1}]/sceneTriggerMap";
        var sceneResult = await CGate.SendDaliGetCommandAsync(session, sceneMapGetter);
        var sceneList = DaliJsonConvert.DeserializeObject<DaliLineSceneTriggerMapResponse[]>(sceneResult);
        // Seventeen entries, at indexes 0 to 16, are stored as JSON under keys numbered 1 to 17.
        // For example, j = 0 is written to scene trigger map 1.
        for (var j = 0; j < 17; j++) {
          pDict[DaliConstants.KeyDaliSceneTriggerMapsX(j + 1)] =
            DaliJsonConvert.SerializeObject(sceneList[j]);
        }
      }

      // The exit trace is written only when every request completes. An exception from any awaited
      // call propagates out of the method without this trace being written.
      Log.Trace("Exited ReadDaliGatewayProjectAttributesAsync");

      return cDict;

    }

    #endregion
  }
}
