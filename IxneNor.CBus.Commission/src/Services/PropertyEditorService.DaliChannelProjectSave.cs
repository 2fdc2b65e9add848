/*
 * Pushes one DALI channel's pending edits to the C-Gate DALI catalog and can then copy the device
 * into a secondary project. It reads the change set for the channel's line from the
 * modified-values dictionary. Plain keys are written one by one under the channel path. Grouped
 * parameter blocks and line-level arrays are rebuilt from the DaliDevice model and sent whole.
 * Keys with a numeric item are routed to line-level proxy paths. All sends are awaited one at a
 * time, so an exception from any send stops the rest, including the secondary copy.
 */
using NLog;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.EcgParams;
using IxneNor.CBus.Models.Dali.ExtParams;
using System.Text.Json.Nodes;
using Newtonsoft.Json;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        /// <summary>
        /// Writes every modified value for the channel's line. modifieddali is indexed by
        /// dalidevice.LineNumber, so a line with no entry makes the dictionary indexer throw before
        /// anything is sent. Catalog paths use LineNumber + 1 as the line index: LineNumber 0 is
        /// addressed as line[1].
        /// </summary>
        public async Task SaveDaliChannelProjectObjectAsync(DaliDevice dalidevice, PropertyEditorSaveArgs args, IDictionary<int, IDictionary<string, string>> modifieddali)
        {
            Log.Trace("Entered SaveDaliChannelProjectObjectAsync");

            string[] serialisableDbParams = new string[] { "dbParams/PARAM_COMMON_NAME/value", "dbParams/PARAM_COMMON_DESCRIPTION/value", "dbParams/PARAM_COMMON_LOCATION/value", "dbParams/PARAM_NAC_LIGHT_SOURCE_LIFE/value" };

            // Generic pass: keys that start with none of these prefixes are appended to the
            // channel path and sent with their value serialised by DaliJsonConvert. The excluded
            // prefixes are each handled by a dedicated block below. Leaving a prefix off this list
            // would also send that key here, as a raw sub-path.
            foreach (var item in modifieddali[dalidevice.LineNumber].Where(x => (!x.Key.StartsWith("lampRunningTime")) && (!x.Key.StartsWith("remoteOn")) && (!x.Key.StartsWith("remoteOff")) && (!x.Key.StartsWith("usedDevices")) && (!x.Key.StartsWith("commonParams102")) && (!x.Key.StartsWith("commonReadOnlyParams102")) && (!x.Key.StartsWith("ledParams207")) && (!x.Key.StartsWith("emergencyParams202")) && (!x.Key.StartsWith("emergencyStatus202")) && (!x.Key.StartsWith("daliSceneLevelArray")) && (!x.Key.StartsWith("dbParams/deviceName")) && (!x.Key.StartsWith("dbParams/deviceDescription")) && (!x.Key.StartsWith("dbParams/deviceLocation")) && (!x.Key.StartsWith("virtualGroups")) && (!x.Key.StartsWith("objectProperties"))))
            {
                // Path is catalog/line/device/channels plus the key, so a key such as "daliEcg/x"
                // becomes a sub-path of the channel.
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, $"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/channels[{dalidevice.ChannelIndex}]/{item.Key}", DaliJsonConvert.SerializeObject(item.Value));
            }

            // Any number of matching keys triggers exactly one send. The key's value is ignored
            // and the full array held on the model is written instead.
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("lampRunningTime")))
            {
                // Line-level proxy path with no device or channel index, so the array covers the
                // whole line, not just this channel.
                var path = string.Format($"catalog/extParams/proxy/line[{dalidevice.LineNumber + 1}]/lampRunningTime");
                var lamprunnningtimearray = dalidevice.LampTimeArray;
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(lamprunnningtimearray));
            }
            //set RemoteOnMask
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("remoteOn")))
            {
                // Remote-on mask members for the line, taken whole from the model's RemoteOnArray.
                var path = string.Format($"catalog/extParams/proxy/line[{dalidevice.LineNumber + 1}]/remoteOnMask/members");
                var remoteonarray = dalidevice.RemoteOnArray;
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(remoteonarray));
            }
            //set RemoteOffMask
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("remoteOff")))
            {
                // Remote-off mask members for the line, taken from RemoteOffArray in the same way
                // as the remote-on mask.
                var path = string.Format($"catalog/extParams/proxy/line[{dalidevice.LineNumber + 1}]/remoteOffMask/members");
                var remoteoffarray = dalidevice.RemoteOffArray;
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(remoteoffarray));
            }
            //set UsedDevices
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("usedDevices")))
            {
                // Used-device membership for the line, taken from DeviceUsedArray.
                var path = string.Format($"catalog/extParams/proxy/line[{dalidevice.LineNumber + 1}]/usedDevices/members");
                var useddevicesarray = dalidevice.DeviceUsedArray;
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(useddevicesarray));
            }
            //Set DaliEcgCommonParams102 State
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("commonParams102")))
            {
                // The whole commonParams102 block is rebuilt from the model and sent as one
                // object. A change to one field therefore rewrites all six with the model's
                // current values.
                var path = string.Format($"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/channels[{dalidevice.ChannelIndex}]/daliEcg/commonParams102");
                var value = new DaliCommonParams102Response
                {
                    MinimumLevel = dalidevice.MinimumLevel,
                    MaximumLevel = dalidevice.MaximumLevel,
                    RecoveryLevel = dalidevice.RecoveryLevel,
                    FailureLevel = dalidevice.FailureLevel,
                    SceneMembershipBitmask16 = dalidevice.SceneMembershipBitmask16,
                    GroupMembershipBitmask16 = dalidevice.GroupMembershipBitmask16
                };
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(value));
            }

            //set DaliEcgCommonReadOnlyParams102 State
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("commonReadOnlyParams102")))
            {
                // Read-only common block: version, physical minimum and status are written back
                // from the model's values in one object.
                var path = string.Format($"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/channels[{dalidevice.ChannelIndex}]/daliEcg/commonReadOnlyParams102");
                var value = new DaliCommonReadOnlyParams102
                {
                    DaliVersionSupported = dalidevice.DaliVersionSupported,
                    PhysicalMinimumLevel = dalidevice.PhysicalMinimumLevel,
                    StatusBitmask8 = dalidevice.DaliStatusBitmask8
                };
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(value));
            }
            //set DaliLedParams207 State
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("ledParams207")))
            {
                // LED block with two fields, status byte and dimming curve, both read from the
                // model.
                var path = string.Format($"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/channels[{dalidevice.ChannelIndex}]/daliEcg/ledParams207");
                var value = new DALILedParams207Response
                {
                    StatusByte = dalidevice.LedStatusBitMask,
                    DimmCurve = dalidevice.DimmingCurveType
                };
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(value));
            }
            //set DaliEmergencyParams202 State
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("emergencyParams202")))
            {
                // Emergency parameter block built from the model, except Maintained and Switched,
                // which are set to true for every save.
                var path = string.Format($"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/channels[{dalidevice.ChannelIndex}]/daliEcg/emergencyParams202");
                var value = new DALIEmergencyParams202Response
                {
                    RatedDuration = dalidevice.RatedDuration,
                    FeaturesByte = dalidevice.EmergencyFeaturesBitMask,
                    Timeout = dalidevice.TestTimeout,
                    ProlongTime = dalidevice.ProlongTime,
                    Maintained = true,
                    Switched = true,
                    EmergencyLevel = dalidevice.EmergencyLevel,
                    EmergencyMin = dalidevice.EmergencyMinimumLevel,
                    EmergencyMax = dalidevice.EmergencyMaximumLevel
                };
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(value));
            }
            //set DaliEmergencyStatus202 State
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("emergencyStatus202")))
            {
                // Emergency status block assembled from seven model fields and sent as one object.
                var path = string.Format($"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/channels[{dalidevice.ChannelIndex}]/daliEcg/emergencyStatus202");
                var value = new DALIEmergencyStatus202Response
                {
                    EmergencyStatus = dalidevice.EmergencyStatusBitMask,
                    LampEmergencyTime = dalidevice.LampEmergencyTime,
                    DurationTestResult = dalidevice.DurationTestResultMinutes,
                    EmergencyMode = dalidevice.EmergencyModeBitMask,
                    LampTotalTime = dalidevice.LampTotalTime,
                    BatteryCharge = dalidevice.BatteryChargePercent,
                    FailureStatus = dalidevice.EmergencyFailureStatusBitMask
                };
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(value));
            }
            //set DaliSceneLevelArray
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("daliSceneLevelArray")))
            {
                // Targets the channel's daliEcg/scene node. The literal "scene" sits inside the
                // interpolation, so the path ends in /scene.
                var path = string.Format($"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/channels[{dalidevice.ChannelIndex}]/daliEcg/{"scene"}");
                // The match above uses StartsWith, but this read needs the exact key
                // "daliSceneLevelArray". The value is passed on as stored, without DaliJsonConvert
                // serialisation.
                var value = modifieddali[dalidevice.LineNumber]["daliSceneLevelArray"];
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, value);
            }
            //set DeviceName
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("dbParams/deviceName")))
            {
                // Name is written at device level (no channels segment) to the PARAM_COMMON_NAME
                // database parameter, using the model's DeviceName.
                var path = string.Format($"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/dbParams/PARAM_COMMON_NAME/value");
                var value = dalidevice.DeviceName;
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(value));
            }
            //set DeviceDescription
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("dbParams/deviceDescription")))
            {
                // Description goes to PARAM_COMMON_DESCRIPTION at device level, from the model.
                var path = string.Format($"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/dbParams/PARAM_COMMON_DESCRIPTION/value");
                var value = dalidevice.DeviceDescription;
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(value));
            }
            //set DeviceLocation
            if (modifieddali[dalidevice.LineNumber].Any(x => x.Key.StartsWith("dbParams/deviceLocation")))
            {
                // Location goes to PARAM_COMMON_LOCATION at device level, from the model.
                var path = string.Format($"/catalog/line[{dalidevice.LineNumber + 1}]/device[{dalidevice.DeviceIndex}]/dbParams/PARAM_COMMON_LOCATION/value");
                var value = dalidevice.DeviceLocation;
                await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, DaliJsonConvert.SerializeObject(value));
            }
            //set VirtualGroups
            var virtualgroups = modifieddali[dalidevice.LineNumber].Where(x => x.Key.StartsWith("virtualGroups"));
            // Each virtualGroups key is sent on its own, so several changed groups give several
            // writes.
            foreach (var item in virtualgroups)
            {
                // The group number is parsed from the key. Keys where
                // DataHelper.TryParseDynamicItemNum fails are skipped without error.
                if (DataHelper.TryParseDynamicItemNum(item.Key, out int groupnumber))
                {
                    // The parsed number is placed as given in virtualGroups[n]; unlike the line
                    // index, it is not shifted by one.
                    var path = string.Format($"catalog/extParams/proxy/line[{dalidevice.LineNumber + 1}]/virtualGroups[{groupnumber}]/members");
                    // The stored value is passed through unserialised as the group's member list.
                    await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, item.Value);
                }
            }
            //set ObjectProperties
            var objectproperty = modifieddali[dalidevice.LineNumber].Where(x => x.Key.StartsWith("objectProperties"));
            // Object properties follow the same per-key pattern as virtual groups.
            foreach (var item in objectproperty)
            {
                // Keys whose item number cannot be parsed are dropped silently.
                if (DataHelper.TryParseDynamicItemNum(item.Key, out int propertynumber))
                {
                    // Line-level objectProperties[n] path, addressed with the number parsed from
                    // the key.
                    var path = string.Format($"catalog/extParams/proxy/line[{dalidevice.LineNumber + 1}]/objectProperties[{propertynumber}]");
                    var value = item.Value;
                    await this.CGate.SendDaliSetCommandAsync(dalidevice.DaliSessionId, path, value);
                }
            }
            //Save in Secondary Project
            if (SecondarySaveIsSelected)
            {
                // Runs only after every catalog write has completed. A missing Network or
                // DeviceAddress in args is passed as -1.
                await SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice(args.ProjectName, args.Network ?? -1, args.DeviceAddress ?? - 1, dalidevice);
            }
            // Reached only if all awaited sends and the optional secondary save finish without
            // throwing.
            Log.Trace("Exited SaveDaliChannelProjectObjectAsync");
        }
    }
}
