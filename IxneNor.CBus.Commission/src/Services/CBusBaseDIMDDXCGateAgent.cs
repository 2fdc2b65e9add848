/*
 * Adds dimmer-specific behaviour to the shared custom-property agent. It widens the
 * saveable-attribute whitelist with dimmer settings and with per-channel entries for channels 1 to
 * 4. It delegates pre-deployment checks to a `DIMDDXPreDeploymentAgent` sized by
 * `supportedChannels`. When a device is set up it records lamp-load details as custom properties.
 * On a fresh addition it also creates output-channel entries and saves the project.
 * `supportedChannels` is shared by the pre-deployment checks and `GetChannelsCount`.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Services;

/// <summary>
/// Base agent that implements the functionality required for handling CBUS dimming devices.
/// </summary>
public class CBusBaseDIMDDXCGateAgent : CustomPropertiesSupportAgent
{
    /// <summary>
    /// Channel count passed to `DIMDDXPreDeploymentAgent` and returned from `GetChannelsCount`. It
    /// is not assigned here, so it stays 0 unless set elsewhere.
    /// </summary>
    protected int supportedChannels;

    #region Overrides

    protected override List<string> GetValidAttributes()
    {
        var validAttributes = base.GetValidAttributes();
        validAttributes.AddRange(new string[]
        {
            "DeviceID",
            "MeasurementRequestTriggerGroup",
            "MeasurementClearTriggerGroup",
            "MeasurementRegularBroadcastInterval",
            "MeasurementRegularBroadcastOptLampHrs",
            "MeasurementRegularBroadcastOptChTemp",
            "MeasurementRegularBroadcastOptPowerSupplyCurrent",
            "MeasurementRegularBroadcastOptCBusVolt",
            "MeasurementRegularBroadcastOptUnitTemp",
            "NetworkPathForErrorReportsAndMeasurements",
            "ErrorReportingEnableGroup",
            "ErrorReportingEnableLevel",
            "ErrorReportingEnable",
            "ErrorReportingRegularReportInterval",
            "ErrorReportingTriggerGroup",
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
            "ClockGenEnable",
            "HardwareBurdenMarker",
            "LocalToggleDisable",
            "DimmerModeChangeDisable",
            "PowerSupplyToggleDisable",
            "CBusPriorityDisable",
            "ClockGeneratorToggleDisable",
            "FactoryResetDisable",
           "UserDimCurveAX",
            "UserDimCurveAY",
            "UserDimCurveBX",
            "UserDimCurveBY",
            "UserDimCurveCX",
            "UserDimCurveCY",
            "UserDimCurveDX",
            "UserDimCurveDY",
        });

        // The loop always adds entries for indices 1 to 4, whatever `supportedChannels` holds: 11
        // names per index, 44 in total. For index 2 this gives names such as `LogicGA2` and
        // `DimChProfile2StartupConduction`.
        for (var indx = 1; indx <= 4; indx++)
        {
            validAttributes.Add($"LogicGA{indx}");
            validAttributes.Add($"LogicGA{indx}Variable");
            validAttributes.Add($"LogicGroup{indx}RestoreLevel");
            validAttributes.Add($"DimChProfile{indx}MinimumConduction");
            validAttributes.Add($"DimChProfile{indx}MaximumConduction");
            validAttributes.Add($"DimChProfile{indx}FadeWhenOnStepSize");
            validAttributes.Add($"DimChProfile{indx}FadeToOffStepSize");
            validAttributes.Add($"DimChProfile{indx}StartupDurationCycles");
            validAttributes.Add($"DimChProfile{indx}StartupConduction");
            validAttributes.Add($"DimChProfile{indx}StartupFadeStepSize");
            validAttributes.Add($"DimChProfile{indx}StartupFadeToTargetStepSize");
        }

        return validAttributes;
    }

    public override async Task ExecutePreDeploymentWorkflow(string projectName, string deviceName, int networkAddress, int unitAddress)
    {
        var dimmerPreDeploymentAgent = new DIMDDXPreDeploymentAgent(supportedChannels);
        _hasPredDeploymentCheckPassed = await dimmerPreDeploymentAgent.ArePreDeploymentActionsComplete(projectName, deviceName, networkAddress, unitAddress);
    }

    /// <summary>
    /// A null object, or one that is not an `IPropertyEditorObject`, fails the check immediately
    /// without consulting the pre-deployment agent.
    /// </summary>
    public override async Task ExecutePreDeploymentWorkflow(string projectName, object peObject, bool isMatched)
    {
        if (peObject == null)
        {
            _hasPredDeploymentCheckPassed = false;
            return;
        }

        if (peObject is not PropertyEditor.IPropertyEditorObject)
        {
            _hasPredDeploymentCheckPassed = false;
            return;
        }

        var dimmerPreDeploymentAgent = new DIMDDXPreDeploymentAgent(supportedChannels);
        _hasPredDeploymentCheckPassed = await dimmerPreDeploymentAgent.ArePreDeploymentActionsComplete(projectName, (PropertyEditor.IPropertyEditorObject)peObject, isMatched);
    }

    /// <summary>
    /// Load-type custom properties are written on every call. Output-channel entries and the
    /// project save happen only when `isDeviceAddition` is true, and the save follows the channel
    /// entries so they are persisted with it.
    /// </summary>
    public override async Task CreateExtraPropertiesIfRequired(string projectName, string unittype, string deviceoid, int networkAddress, int unitAddress, bool isDeviceAddition)
    {
        await AddLoadTypeInfoAsCustomProperties(projectName, deviceoid);

        if (isDeviceAddition)
        {
            await AddOutputChannelsEntryInDb(projectName, unittype, deviceoid);
            await CGate.SendProjectSaveAsync(projectName);
        }
    }

    /// <summary>
    /// Builds 7 properties for each of lamp profiles 1 to 4, giving 28 in total. Quantity defaults
    /// to "0", mains frequency to "50", and the rest are empty. They go through the non-checking
    /// `_CreateMultipleCustomProperties`, which adds a new `CustomProperties` node and new entries
    /// each time it is called.
    /// </summary>
    private async Task AddLoadTypeInfoAsCustomProperties(string projectName, string dimmerDeviceOid)
    {
        var customPropertyList = new List<CustomProperty>();

        for (var indx = 1; indx <= 4; indx++)
        {
            customPropertyList.Add(new CustomProperty(StringHelper.GetLoadBrandPropertyNameForLampProfile(indx), ""));
            customPropertyList.Add(new CustomProperty(StringHelper.GetLoadModelPropertyNameForLampProfile(indx), ""));
            customPropertyList.Add(new CustomProperty(StringHelper.GetLoadQuantityPropertyNameForLampProfile(indx), "0"));
            customPropertyList.Add(new CustomProperty(StringHelper.GetCustomNotesPropertyNameForLampProfile(indx), ""));
            customPropertyList.Add(new CustomProperty(StringHelper.GetLoadTypePropertyNameForLampProfile(indx), ""));
            customPropertyList.Add(new CustomProperty(StringHelper.GetDimmingModePropertyNameForLampProfile(indx), ""));
            customPropertyList.Add(new CustomProperty(StringHelper.GetMainsFrequencyPropertyNameForLampProfile(indx), "50"));
        }

        // Unit path is built from the project name and object id, e.g. project `HOME` and id `123`
        // give `//HOME/!123`.
        var unitPath = $"//{projectName}/!{dimmerDeviceOid}";
        await _CreateMultipleCustomProperties(customPropertyList, unitPath);
    }

    protected override int GetChannelsCount()
    {
        return supportedChannels;
    }

    #endregion
}
