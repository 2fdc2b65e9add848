/*
 * Builds a property-editor object for one DALI control gear channel from live network data rather
 * than from the project database. The method validates the display arguments, then reads the
 * unit's version and sends a series of DALI get commands over one session. These read the gear's
 * own record, the proxy's extended parameters, and per-line masks, running times, virtual groups
 * and object properties. Each answer is flattened into one string dictionary, and a DaliDevice is
 * initialised from it. The commands run one after another, and each result is written into the
 * same dictionary that was registered for the line at the start.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData.Kernel;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using Interlocked = System.Threading.Interlocked;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        /// <summary>
        /// Returns a new DaliDevice marked as a network device, with its ECG attributes filed under
        /// the zero-based line number. Validation failures throw before any network call. A null or
        /// unparsable ECG answer does not throw: every field then takes the fallback shown on its
        /// own line.
        /// </summary>
        public async Task<IPropertyEditorObject> GetDaliChannelNetworkObjectAsync(PropertyEditorDisplayArgs args)
        {
            Log.Trace($"Entered GetDaliChannelNetworkObjectAsync");

            // A null args throws ArgumentNullException, and each missing required field throws
            // ArgumentException, so every later .Value read is known to have a value.
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            if (args.NetworkAddress == null)
            {
                throw new ArgumentException("NetworkAddress is null");
            }

            if (args.Address == null)
            {
                throw new ArgumentException("Address is null");
            }

            if (args.LineNumber == null)
            {
                throw new ArgumentException("LineNumber is null");
            }

            // ProjectName is checked with IsNullOrWhiteSpace, so a blank or whitespace-only name
            // is rejected as well, not just null.
            if (string.IsNullOrWhiteSpace(args.ProjectName))
            {
                throw new ArgumentException("ProjectName is null");
            }

            if (args.DeviceIndex == null)
            {
                throw new ArgumentException("DeviceIndex is null");
            }

            // DALI gear paths are one-based, so DeviceIndex 0 selects ecg[1] and DeviceIndex 5
            // selects ecg[6].
            var ecg = args.DeviceIndex.Value + 1;
            // For network 254 and address 5 this gives "254/p/5", the unit path whose "version" id
            // value is read below.
            var path = $"{args.NetworkAddress}/p/{args.Address}";

            // A new GUID is generated on every call, so two loads of the same channel never share
            // an OID.
            var attributes = new Dictionary<string, string>
                             {
                                 { "OID", Guid.NewGuid().ToString() },
                                 { "Version", await CGate.GetIdValueAsync(path, "version").ConfigureAwait(false) }
                             };

            var extraAttributes = new Dictionary<string, string>
                                  {
                                      { "Project", args.ProjectName ?? string.Empty }
                                  };

            // The ECG dictionary is registered here while still empty. Later writes to
            // ecgAttributes therefore show through extrainfos, keyed by the zero-based line.
            var extrainfos = new Dictionary<int, IDictionary<string, string>>();
            var ecgAttributes = new Dictionary<string, string>();
            extrainfos[args.LineNumber.Value] = ecgAttributes;
            // This single session name is used for every following get command and is stored on
            // the device as DaliSessionId.
            var session = CGate.GenerateDaliSessionName(
                args.ProjectName,
                args.NetworkAddress.Value,
                args.Address.Value);
            // The line index is also one-based on the wire, so LineNumber 0 with DeviceIndex 2
            // gives "/cdg/line[1]/ecg[3]".
            var suffix = $"/cdg/line[{args.LineNumber+1}]/ecg[{ecg}]";

            var ecgGetResponse = await CGate.SendDaliGetCommandAsync(
                session,
                suffix).ConfigureAwait(false);

            // The result may be null, so every read from it below goes through ?. and falls back
            // to a default string.
            var ecgResponse = DaliJsonConvert.DeserializeObject<DaliEcgResponse>(ecgGetResponse);

            // -1 marks "no object id", which later stops the object-property lookup for this gear.
            var objectId = ecgResponse?.ObjectId ?? -1;

            ecgAttributes["daliOid"] = ecgResponse?.ObjectId?.ToString() ?? (-1).ToString();
            ecgAttributes["shortAddress"] = ecgResponse?.ShortAddress.ToString() ?? (-1).ToString();

            var alreadyReconciled = false;

            // The reconciled check runs only when the gear reports a short address. A
            // CommandException is logged and leaves the flag false, while any other exception
            // still escapes the method.
            if (ecgResponse?.ShortAddress is int shortAddress)
            {
                try
                {
                    alreadyReconciled = await deviceservice.CheckAlreadyReconciledDaliDeviceForShortAddress(session, args.LineNumber.Value+1, shortAddress).ConfigureAwait(false);
                }
                catch (CommandException ex)
                {
                    Log.Error(ex, "GetDaliChannelNetworkObjectAsync failed to acquire reconciled status");
                }
            }

            // The boolean is stored via ToString, so the value is "True" or "False".
            ecgAttributes["dbParams/reconciled"] = alreadyReconciled.ToString();

            // With no scene data, the fallback is a JSON array of 16 nulls, one per scene slot.
            ecgAttributes["daliSceneLevelArray"] =
                ecgResponse?.Scene != null 
                    ? DaliJsonConvert.SerializeObject(ecgResponse?.Scene) 
                    : "[null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null]";

            // Each missing read-only or common parameter falls back to the string "0", not to an
            // empty string.
            ecgAttributes["commonReadOnlyParams102/daliVersionSupported"] = 
                ecgResponse?.CommonReadOnlyParams102?.DaliVersionSupported.ToString() ?? 0.ToString();
            ecgAttributes["commonReadOnlyParams102/physicalMinimumLevel"] = 
                ecgResponse?.CommonReadOnlyParams102?.PhysicalMinimumLevel.ToString() ?? 0.ToString();
            ecgAttributes["commonReadOnlyParams102/statusBitmask8"] = 
                ecgResponse?.CommonReadOnlyParams102?.StatusBitmask8.ToString() ?? 0.ToString();

            ecgAttributes["commonParams102/failureLevel"] = 
                ecgResponse?.CommonParams102?.failureLevel.ToString() ?? 0.ToString();
            ecgAttributes["commonParams102/maximumLevel"] = 
                ecgResponse?.CommonParams102?.maximumLevel.ToString() ?? 0.ToString();
            ecgAttributes["commonParams102/minimumLevel"] = 
                ecgResponse?.CommonParams102?.minimumLevel.ToString() ?? 0.ToString();
            ecgAttributes["commonParams102/recoveryLevel"] = 
                ecgResponse?.CommonParams102?.recoveryLevel.ToString() ?? 0.ToString();
            ecgAttributes["commonParams102/sceneMembershipBitmask16"] = 
                ecgResponse?.CommonParams102?.sceneMembershipBitmask16.ToString() ?? 0.ToString();
            ecgAttributes["commonParams102/groupMembershipBitmask16"] = 
                ecgResponse?.CommonParams102?.groupMembershipBitmask16.ToString() ?? 0.ToString();

            // A missing LED block defaults the curve to the LOGARITHMIC enum name.
            ecgAttributes["ledParams207/dimmingCurveType"] = 
                ecgResponse?.LedParams207?.DimmCurve ?? DaliConstants.DaliDimmingCurveType.LOGARITHMIC.ToString();
            ecgAttributes["ledParams207/ledStatusByte"] = ecgResponse?.LedParams207?.StatusByte.ToString() ?? 0.ToString();

            // The empty-string fallback applies only when the serializer itself returns null.
            ecgAttributes["deviceTypes"] = 
                DaliJsonConvert.SerializeObject(ecgResponse?.DeviceTypes) ?? string.Empty;

            ecgAttributes["emergencySubType"] = ecgResponse?.EmergencySubType?.ToString() ?? string.Empty;

            ecgAttributes["unmatchedDeviceTypes"] = 
                DaliJsonConvert.SerializeObject(ecgResponse?.UnmatchedDeviceTypes) ?? string.Empty;

            ecgAttributes["emergencyStatus202/RatedDuration"] = ecgResponse?.EmergencyParams202?.RatedDuration.ToString() ?? 0.ToString();
            ecgAttributes["emergencyParams202/EmergencyFeatures"] = ecgResponse?.EmergencyParams202?.FeaturesByte.ToString() ?? 0.ToString();
            ecgAttributes["emergencyParams202/Timeout"] = ecgResponse?.EmergencyParams202?.Timeout.ToString() ?? 0.ToString();
            ecgAttributes["emergencyParams202/EmergencyLevel"] = ecgResponse?.EmergencyParams202?.EmergencyLevel.ToString() ?? 0.ToString();
            // The boolean fields fall back to false.ToString(), which is "False".
            ecgAttributes["emergencyParams202/Maintained"] = ecgResponse?.EmergencyParams202?.Maintained.ToString() ?? false.ToString();
            ecgAttributes["emergencyParams202/EmergencyMin"] = ecgResponse?.EmergencyParams202?.EmergencyMin.ToString() ?? 0.ToString();
            ecgAttributes["emergencyParams202/EmergencyProlongTime"] = ecgResponse?.EmergencyParams202?.ProlongTime.ToString() ?? 0.ToString();
            ecgAttributes["emergencyParams202/EmergencySwitched"] = ecgResponse?.EmergencyParams202?.Switched.ToString() ?? false.ToString();
            ecgAttributes["emergencyParams202/EmergencyEmergencyMax"] = ecgResponse?.EmergencyParams202?.EmergencyMax.ToString() ?? 0.ToString();

            ecgAttributes["emergencyStatus202/BatteryChargePercent"] = ecgResponse?.EmergencyStatus202?.BatteryCharge.ToString() ?? 0.ToString();
            ecgAttributes["emergencyStatus202/DurationTestResult"] = ecgResponse?.EmergencyStatus202?.DurationTestResult.ToString() ?? 0.ToString();
            ecgAttributes["emergencyStatus202/LampEmergencyTime"] = ecgResponse?.EmergencyStatus202?.LampEmergencyTime.ToString() ?? 0.ToString();
            ecgAttributes["emergencyStatus202/LampTotalTime"] = ecgResponse?.EmergencyStatus202?.LampTotalTime.ToString() ?? 0.ToString();
            ecgAttributes["emergencyStatus202/EmergencyMode"] = ecgResponse?.EmergencyStatus202?.EmergencyMode.ToString() ?? 0.ToString();
            ecgAttributes["emergencyStatus202/EmergencyStatus"] = ecgResponse?.EmergencyStatus202?.EmergencyStatus.ToString() ?? 0.ToString();
            ecgAttributes["emergencyStatus202/EmergencyFailureStatus"] = ecgResponse?.EmergencyStatus202?.FailureStatus.ToString() ?? 0.ToString();

            // GTIN and serial are cast to ulong? before ToString. A missing value gives an empty
            // string rather than "0".
            ecgAttributes["gtinSerial/gtin"] = ((ulong?)ecgResponse?.GtinSerial?.Gtin)?.ToString() ?? string.Empty;
            ecgAttributes["gtinSerial/serial"] = ((ulong?)ecgResponse?.GtinSerial?.Serial)?.ToString() ?? string.Empty;

            // Clearing these locals means the ECG JSON and its parsed object are no longer
            // referenced while the remaining awaits run.
            suffix = null;
            ecgGetResponse = null;
            ecgResponse = null;

            var lightingApplications = new int[4];
            // The remaining reads go to the network proxy path in DaliConstants.DaliNetProxy
            // instead of the gear path.
            var extParamProxyResponseJson = await CGate.SendDaliGetCommandAsync(
                                                session,
                                                DaliConstants.DaliNetProxy).ConfigureAwait(false);

            var extParamProxyResponse =
                DaliJsonConvert.DeserializeObject<DaliExtParamProxyResponse>(extParamProxyResponseJson);

            // Unlike the other fields, configVersion has no fallback and stores whatever the
            // serializer returns for a missing value.
            ecgAttributes["configVersion"] =
                DaliJsonConvert.SerializeObject(extParamProxyResponse?.ConfigVersion);
            // A missing lighting-application block stores byte.MaxValue, which is "255", for each
            // of the four slots.
            ecgAttributes["lightingApplications/app1"] =
                extParamProxyResponse?.LightingApplications?.App1.ToString() ?? byte.MaxValue.ToString();
            ecgAttributes["lightingApplications/app2"] =
                extParamProxyResponse?.LightingApplications?.App2.ToString() ?? byte.MaxValue.ToString();
            ecgAttributes["lightingApplications/app3"] =
                extParamProxyResponse?.LightingApplications?.App3.ToString() ?? byte.MaxValue.ToString();
            ecgAttributes["lightingApplications/app4"] =
                extParamProxyResponse?.LightingApplications?.App4.ToString() ?? byte.MaxValue.ToString();

            if (extParamProxyResponse != null && extParamProxyResponse.LightingApplications != null)
            {
                lightingApplications[0] = extParamProxyResponse.LightingApplications.App1;
                lightingApplications[1] = extParamProxyResponse.LightingApplications.App2;
                lightingApplications[2] = extParamProxyResponse.LightingApplications.App3;
                lightingApplications[3] = extParamProxyResponse.LightingApplications.App4;
            }

            extParamProxyResponseJson = null;
            extParamProxyResponse = null;

            // The lamp running time, the remote on and off masks and the used devices are stored
            // as the raw JSON text returned. None of them is parsed.
            var lineRunningTimeSuffix = $"{DaliConstants.DaliNetProxy}/line[{args.LineNumber+1}]/lampRunningTime";

            var lampRunningTimeJson = await CGate.SendDaliGetCommandAsync(
                                          session,
                                          lineRunningTimeSuffix).ConfigureAwait(false);

            ecgAttributes["lampRunningTime"] = lampRunningTimeJson;

            lineRunningTimeSuffix = null;
            lampRunningTimeJson = null;

            var remoteOnMaskSuffix = $"{DaliConstants.DaliNetProxy}/line[{args.LineNumber+1}]/remoteOnMask/members";
            var remoteOnMaskJson = await CGate.SendDaliGetCommandAsync(
                                       session,
                                       remoteOnMaskSuffix).ConfigureAwait(false);

            ecgAttributes["remoteOn"] = remoteOnMaskJson;

            remoteOnMaskSuffix = null;
            remoteOnMaskJson = null;

            var remoteOffMaskSuffix = $"{DaliConstants.DaliNetProxy}/line[{args.LineNumber+1}]/remoteOffMask/members";
            var remoteOffMaskJson = await CGate.SendDaliGetCommandAsync(
                                        session,
                                        remoteOffMaskSuffix).ConfigureAwait(false);

            ecgAttributes["remoteOff"] = remoteOffMaskJson;

            remoteOffMaskSuffix = null;
            remoteOffMaskJson = null;

            var usedDevicesSuffix = $"{DaliConstants.DaliNetProxy}/line[{args.LineNumber+1}]/usedDevices/members";
            var usedDevicesJson = await CGate.SendDaliGetCommandAsync(
                                      session,
                                      usedDevicesSuffix).ConfigureAwait(false);

            ecgAttributes["usedDevices"] = usedDevicesJson;

            usedDevicesSuffix = null;
            usedDevicesJson = null;

            var virtualGroupsSuffix = $"{DaliConstants.DaliNetProxy}/line[{args.LineNumber+1}]/virtualGroups";
            var virtualGroupsJson = await CGate.SendDaliGetCommandAsync(
                                        session,
                                        virtualGroupsSuffix).ConfigureAwait(false);

            // The virtual-group answer is parsed as an array with one entry per group.
            var daliExtParamProxyLineMemberResponse = DaliJsonConvert
                                                     .DeserializeObject<DaliExtParamProxyLineMemberResponse[]>(
                                                     virtualGroupsJson);

            // Virtual groups are stored under keys 1 to 16, so index 0 goes to
            // KeyDaliVirtualGroupX(1). A non-null array shorter than 16 throws. A null array makes
            // each value the serialization of null, because the ?[index] chain short-circuits
            // before Members is read.
            for (var index = 0; index < 16; index++)
            {
                ecgAttributes[DaliConstants.KeyDaliVirtualGroupX(index+1)] =
                    DaliJsonConvert.SerializeObject(daliExtParamProxyLineMemberResponse?[index].Members);
            }

            virtualGroupsSuffix = null;
            virtualGroupsJson = null;
            daliExtParamProxyLineMemberResponse = null;

            var objectPropertyResponseSuffix = $"{DaliConstants.DaliNetProxy}/line[{args.LineNumber+1}]/objectProperties";
            var daliObjectPropertyResponseJson = await CGate.SendDaliGetCommandAsync(
                                                     session,
                                                     objectPropertyResponseSuffix).ConfigureAwait(false);

            var daliObjectPropertyResponse =
                DaliJsonConvert
                   .DeserializeObject<DaliLineObjectPropertyResponse[]>(daliObjectPropertyResponseJson);

            // Copies object-property entries 64 to 96 (33 entries) to keys 65 to 97. The response
            // must be an array of at least 97 entries, or a shorter array throws
            // IndexOutOfRangeException. A null response stores no key, so the device loads its
            // defaults for them.
            for (var index = 64;
                 index < 97 && daliObjectPropertyResponse != null;
                 index++)
            {
                // For example, index 64 is written under KeyDaliObjectPropertiesX(65), and index
                // 96 under key 97.
                ecgAttributes[DaliConstants.KeyDaliObjectPropertiesX(index+1)] =
                    DaliJsonConvert.SerializeObject(daliObjectPropertyResponse[index]);
            }

            // The gear's own object-property entry is also copied, shifted by one in the same way:
            // objectId 3 goes to key 4. An objectId from 64 to 96 rewrites a key the loop already
            // set. An objectId at or past the array length throws.
            if (objectId > -1 && daliObjectPropertyResponse != null)
            {
                var index = objectId;
                ecgAttributes[DaliConstants.KeyDaliObjectPropertiesX(index+1)] =
                    DaliJsonConvert.SerializeObject(daliObjectPropertyResponse[index]);
            }

            objectPropertyResponseSuffix = null;
            daliObjectPropertyResponseJson = null;
            daliObjectPropertyResponse = null;

            // The name and description start empty here. Everything else comes from the attribute
            // dictionaries below.
            IPropertyEditorObject propertyEditorObject = new DaliDevice
            {
                DisplayName = string.Empty,
                Description = string.Empty
            };

            if (propertyEditorObject is BaseDevice baseDevice)
            {
                baseDevice.IsNetworkDevice = true;
                baseDevice.CurrentProjectName = args.ProjectName;
            }

            // Address is written to both DeviceAddress and UnitAddress. DeviceIndex and
            // ChannelIndex are left null even though args.DeviceIndex was required.
            if (propertyEditorObject is DaliDevice daliDevice)
            {
                daliDevice.NetworkAddress = args.NetworkAddress.Value;
                daliDevice.DeviceAddress = args.Address.Value;
                daliDevice.UnitAddress = args.Address.Value;
                daliDevice.LineNumber = args.LineNumber.Value;
                daliDevice.DeviceIndex = null;
                daliDevice.ChannelIndex = null;
                // other attributes not known at this point.
                daliDevice.DaliSessionId = session;
            }

            // Only the base attributes, the OID and the version, go in this dictionary. The ECG
            // data reaches the device through extrainfos, and the project name through
            // extraAttributes.
            var attributeDictionary = new Dictionary<AttribueDetail, IDictionary<string, string>>();

            attributeDictionary.Add(AttribueDetail.BaseDbAttribute, attributes);

            // Initialisation has to come after every ecgAttributes write, because the device reads
            // the dictionaries that were filled above.
            propertyEditorObject.InitialiseFromAttributes(
                attributeDictionary,
                extraAttributes,
                null,
                extrainfos,
                true,
                false);

            return propertyEditorObject;
        }
    }

}
