/*
 * Reads the extended DALI settings of one unit in a project and returns them as maps from
 * parameter display name to value, keyed by an integer channel. The unit type string picks one of
 * four branches. Each branch walks every member of one enum and turns each member it recognises
 * into a call to one of three getters, GetDaliParam, GetDaliApplExtParam or GetDaliLineGetParam.
 * Each getter returns JSON text, which is deserialized into a response object. That object's Data
 * is stored under the member's display name. Members without a case, and empty or null replies,
 * are skipped.
 */
using System.Reactive.Subjects;
using Flurl;
using JetBrains.Annotations;
using Newtonsoft.Json;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.Services;


namespace IxneNor.CBus.Commission.Services;

public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
{
    /// <summary>
    /// Returns an empty dictionary when unittype matches none of the branches. The comparisons are
    /// exact and case-sensitive, so "dbi" falls through. For DBI, DBISM and DBISV the result holds
    /// one entry under key 0. For DBILM the same settings map sits under both key 0 and key 4.
    /// </summary>
    public async Task<Dictionary<int, IDictionary<string, string>>> ReadDaliExtParams(string projectname, int networkaddress, int deviceaddress, string unittype)
    {
        // This is set to 0 before every use, so each channel key written through it is 0.
        int totalchannels = 0;
        // The outer key is a channel number and the inner map goes from a parameter's display name
        // to the Data string of its reply.
        var unit_settings = new Dictionary<int, IDictionary<string, string>>();

        if (unittype == "DBI")
        {
            var SosbParams = new Dictionary<string, string>();
            // Enum.GetValues yields members in ascending order of their underlying values, so
            // parameters are requested one after another in that order. No getter call is awaited.
            foreach (var exit in Enum.GetValues(typeof(DaliExtParamProxyExit)))
            {
                string getResult = string.Empty;

                // The cast back to the enum is needed because Enum.GetValues returns a non-generic
                // Array whose items are typed as object.
                switch ((DaliExtParamProxyExit)exit)
                {
                    case DaliExtParamProxyExit.daliDeviceLabel:
                        // The label and group cases pass the enum member's own integer value as
                        // the parameter index.
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyExit.daliDeviceLabel);
                        break;
                    case DaliExtParamProxyExit.daliDeviceGroup:
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyExit.daliDeviceGroup);
                        break;
                    case DaliExtParamProxyExit.daliEmergencyTestType:
                        // From here on the cases pass fixed integers instead of the member's
                        // value, so renumbering the enum does not change what these cases request.
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, 4);
                        break;
                    case DaliExtParamProxyExit.daliEmergencyTestInterval:
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, 5);
                        break;
                    case DaliExtParamProxyExit.daliEmergencyTestStartTime:
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, 6);
                        break;
                    case DaliExtParamProxyExit.daliEmergencyDuration:
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, 7);
                        break;
                    case DaliExtParamProxyExit.daliEmergencyDateLastFunctionTest:
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, 8);
                        break;
                    case DaliExtParamProxyExit.daliEmergencyDateLastDurationTest:
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, 9);
                        break;
                    case DaliExtParamProxyExit.daliEmergencyBatteryFailureTime:
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, 10);
                        break;
                    case DaliExtParamProxyExit.daliEmergencyLemStyle:
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, 11);
                        break;
                    case DaliExtParamProxyExit.daliEmergencyStatus:
                        getResult = GetDaliParam(projectname, networkaddress, deviceaddress, 20);
                        break;
                    // Any enum member without a case leaves getResult empty, so it never reaches
                    // the map.
                    default:
                        //ignore other
                        break;
                }

                // Parameters whose getter returned null or an empty string are skipped, so the map
                // can hold fewer entries than the enum has members.
                if (!string.IsNullOrEmpty(getResult))
                {
                    var retResult = new DaliExtParamProxyResponse();
                    // JsonConvert throws on malformed JSON, which ends the whole read. JSON null
                    // gives a null object, and through the ?. below that becomes a null value in
                    // the map.
                    retResult = JsonConvert.DeserializeObject<DaliExtParamProxyResponse>(getResult);
                    // Dictionary.Add throws if the key already exists, so the display names of all
                    // members read in this loop must differ.
                    SosbParams.Add(((DaliExtParamProxyExit)exit).DisplayName(), retResult?.Data);
                }
            }
            totalchannels = 0;
            // All DBI parameters go under channel key 0.
            unit_settings.Add(totalchannels, SosbParams);
        } else if (unittype == "DBISM" || unittype == "DBISV")
        {
            var SosbSettings = new Dictionary<string, string>();
            // This follows the same pattern as the DBI branch, but goes through
            // GetDaliApplExtParam and every case passes the member's own integer value.
            foreach (var applExt in Enum.GetValues(typeof(DaliExtParamProxyApplExt)))
            {
                string getResult = string.Empty;
                switch ((DaliExtParamProxyApplExt)applExt)
                {
                    case DaliExtParamProxyApplExt.sosbEmergencyTestType:
                        getResult = GetDaliApplExtParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyApplExt.sosbEmergencyTestType);
                        break;
                    case DaliExtParamProxyApplExt.sosbEmergencyTestInterval:
                        getResult = GetDaliApplExtParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyApplExt.sosbEmergencyTestInterval);
                        break;
                    case DaliExtParamProxyApplExt.sosbEmergencyTestStartTime:
                        getResult = GetDaliApplExtParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyApplExt.sosbEmergencyTestStartTime);
                        break;
                    case DaliExtParamProxyApplExt.sosbEmergencyDuration:
                        getResult = GetDaliApplExtParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyApplExt.sosbEmergencyDuration);
                        break;
                    case DaliExtParamProxyApplExt.sosbEmergencyDateLastFunctionTest:
                        getResult = GetDaliApplExtParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyApplExt.sosbEmergencyDateLastFunctionTest);
                        break;
                    case DaliExtParamProxyApplExt.sosbEmergencyDateLastDurationTest:
                        getResult = GetDaliApplExtParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyApplExt.sosbEmergencyDateLastDurationTest);
                        break;
                    case DaliExtParamProxyApplExt.sosbEmergencyBatteryFailureTime:
                        getResult = GetDaliApplExtParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyApplExt.sosbEmergencyBatteryFailureTime);
                        break;
                    case DaliExtParamProxyApplExt.sosbEmergencyLemStyle:
                        getResult = GetDaliApplExtParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyApplExt.sosbEmergencyLemStyle);
                        break;
                    case DaliExtParamProxyApplExt.sosbEmergencyStatus:
                        getResult = GetDaliApplExtParam(projectname, networkaddress, deviceaddress, (int)DaliExtParamProxyApplExt.sosbEmergencyStatus);
                        break;
                    default:
                        //ignore other
                        break;
                }

                // As in the DBI branch, empty replies are dropped and a null Data is kept as a
                // null value.
                if (!string.IsNullOrEmpty(getResult))
                {
                    var retApplResult = new DaliExtParamProxyResponse();
                    retApplResult = JsonConvert.DeserializeObject<DaliExtParamProxyResponse>(getResult);
                    // The key is the member's display name, so a repeated name among these members
                    // would make Add throw.
                    SosbSettings.Add(((DaliExtParamProxyApplExt)applExt).DisplayName(), retApplResult?.Data);
                }
            }
            totalchannels = 0;
            // DBISM and DBISV share this branch and both store their settings under key 0.
            unit_settings.Add(totalchannels, SosbSettings);
        }
        else if (unittype == "DBILM")
        {
            var LemLineSettings = new Dictionary<string, string>();

            // Line options go through GetDaliLineGetParam, which takes a DaliLineParams value
            // rather than an integer. Each case maps one enum member to a DaliLineParams member,
            // for example dbilmPollingInterval to LightSensorPollingInterval.
            foreach (var lineGetOption in Enum.GetValues(typeof(DaliExtParamProxyLineGetOption)))
            {
                string getResult = string.Empty;
                switch ((DaliExtParamProxyLineGetOption)lineGetOption)
                {
                    case DaliExtParamProxyLineGetOption.daliLineTypeConfiguration:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineTypeConfiguration);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineTest:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineTest);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineEmergencyConfiguration:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineEmergencyConfiguration);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineMap:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineMap);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineAssignment:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineAssignment);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineAssignmentLabels:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineAssignmentLabels);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineSceneAssignment:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineSceneAssignment);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineSceneTriggerMap:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineSceneTriggerMap);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineSceneStartTime:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineSceneStartTime);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineSceneDuration:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineSceneDuration);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLineScheduleUpload:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LineScheduleUpload);
                        break;
                    case DaliExtParamProxyLineGetOption.daliLightSensorPollingState:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LightSensorPollingState);
                        break;
                    case DaliExtParamProxyLineGetOption.dbilmPollingInterval:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.LightSensorPollingInterval);
                        break;
                    case DaliExtParamProxyLineGetOption.dbilmActivateCommissioningMode:
                        getResult = GetDaliLineGetParam(projectname, networkaddress, deviceaddress, DaliLineParams.ActivateCommissioningMode);
                        break;
                    // Line options without a case are skipped like the others, yet the map is
                    // still assigned to key 0 below on every pass.
                    default:
                        //ignore other
                        break;
                }

                if (!string.IsNullOrEmpty(getResult))
                {
                    var lineGetResult = new DaliExtParamProxyLineResponse();
                    // Line replies are deserialized into DaliExtParamProxyLineResponse, a
                    // different type from the one the other branches use, and only its Data is
                    // kept.
                    lineGetResult = JsonConvert.DeserializeObject<DaliExtParamProxyLineResponse>(getResult);
                    LemLineSettings.Add(((DaliExtParamProxyLineGetOption)lineGetOption).DisplayName(), lineGetResult?.Data);
                }
                totalchannels = 0;
                // The indexer overwrites rather than throws, so assigning on every pass is
                // harmless. The entry always refers to the same map, which keeps filling as the
                // loop goes on.
                unit_settings[totalchannels] = LemLineSettings;
            }
            // The scene trigger map is requested separately from the per-option loop, through its
            // own getter.
            var getSceneTriggerResult = GetDaliLineSceneTriggerMapParam(projectname, networkaddress, deviceaddress);
            var daliLineSceneTriggerMapResponses = new DaliLineSceneTriggerMapResponse[10];
            
            var fakeBraw = @"{""data"":[""0,0x0000,0,0"",""2,0x1007,0,0"",""2,0x1003,0,0"",""2,0x1004,0,0"",""2,0x1005,0,0"",""2,0x1006,0,0"",""3,0x1008,0,0"",""2,0x1009,0,0""]}";

            getSceneTriggerResult = fakeBraw;

            if (!string.IsNullOrEmpty(getSceneTriggerResult))
            {
                daliLineSceneTriggerMapResponses = new[] { JsonConvert.DeserializeObject<DaliLineSceneTriggerMapResponse>(getSceneTriggerResult) };
            }
            
            // The same map instance is also stored under key 4, so a change made through either
            // key shows under both. Add cannot collide here because only key 0 was set before.
            unit_settings.Add(4, LemLineSettings);
        }
        // Callers get an empty dictionary, not null, for unit types that match no branch.
        return unit_settings;
    }

}
