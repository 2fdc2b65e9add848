/*
 * Builds a property-editor object for one DALI channel of a project by reading catalog data over a
 * DALI session through CGate. After checking the arguments, it awaits a series of queries one
 * after another: the device's project DB attributes, the channel's catalog entry, the device-level
 * parameters, project-wide name lists, and the line's proxy extension parameters (lighting
 * applications, lamp running time, remote on/off masks, used devices, virtual groups and object
 * properties). Every result is flattened into string key/value pairs in a single channel
 * dictionary, with fixed defaults where data is absent. Finally a DaliDevice is created, given its
 * address fields and initialised from these dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// A Comms-aware class for performing property library management operations, such as retrieving and setting
    /// object attributes. Intended for use by Commission.
    /// </summary>
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        /// <summary>
        /// Throws ArgumentNullException for a null args, or ArgumentException for a missing
        /// address, index or project name, before any CGate query is sent.
        /// </summary>
        public async Task<IPropertyEditorObject> GetDaliChannelProjectObjectAsync(PropertyEditorDisplayArgs args)
        {
            Log.Trace($"Entered GetDaliChannelProjectObjectAsync");

            // Sanity check

            if (args == null) { throw new ArgumentNullException(nameof(args)); }

            // These null checks make the casts of the nullable address and index values further
            // down safe, because each is known to have a value by then.
            if (args.NetworkAddress == null) { throw new ArgumentException("NetworkAddress is null"); }
            if (args.Address == null) { throw new ArgumentException("Address is null"); }
            if (string.IsNullOrWhiteSpace(args.ProjectName)) { throw new ArgumentException("ProjectName is null"); }

            if (args.LineNumber == null) { throw new ArgumentException("LineNumber is null"); }
            if (args.DeviceIndex == null) { throw new ArgumentException("DeviceIndex is null"); }
            if (args.ChannelIndex == null) { throw new ArgumentException("ChannelIndex is null"); }

            // Perform operations

            // Session name is used for property editor mapping
            var daliUnitSessionName = $"{args.NetworkAddress}/p/{args.Address}";
            // Every CGate query below goes through this DALI session name, and it is also stored
            // on the device as DaliSessionId.
            var daliSessionName = CGate.GenerateDaliSessionName(args.ProjectName, args.NetworkAddress.Value, args.Address.Value);

            // A fresh GUID is generated on every call, so two loads of the same channel produce
            // objects with different OIDs.
            var attributes = new Dictionary<string, string>
            {
                ["OID"] = Guid.NewGuid().ToString()
            };

            // Only the firmware-version entries of these device DB attributes are used; nothing
            // else from this dictionary reaches the result.
            var daliDeviceDbAttr = await GetProjectDeviceDBAttributes(args.ProjectName, args.NetworkAddress.Value, args.Address.Value);

            string[] firmwareVersionKeysToCopy = IxneNor.CBus.PropertyEditor.Model.Devices.DeviceConstants.FirmwareVersionStringVariants;

            // Only variants present in the device attributes are copied; a missing variant leaves
            // no key rather than an empty value.
            foreach (string keyStr in firmwareVersionKeysToCopy)
            {
                if (daliDeviceDbAttr.ContainsKey(keyStr))
                    attributes[keyStr] = daliDeviceDbAttr[keyStr];
            }

            var projectAttributes = new Dictionary<string, string>
            {
                ["Project"] = args.ProjectName ?? string.Empty
            };

            // lineData holds a reference to channelData, so every later write to channelData also
            // appears under this zero-based line key when the device is initialised.
            var lineData = new Dictionary<int, IDictionary<string, string>>();
            var channelData = new Dictionary<string, string>();
            lineData[(int)args.LineNumber] = channelData;

            // The line index in the catalog path is the zero-based LineNumber plus one, while the
            // device and channel indexes are passed unchanged; for example LineNumber 0,
            // DeviceIndex 3, ChannelIndex 1 gives line[1]/device[3]/channels[1].
            var daliChannelCatalogPath = $"/catalog/line[{args.LineNumber + 1}]/device[{args.DeviceIndex}]/channels[{args.ChannelIndex}]";

            var daliCatalogResp = await CGate.SendDaliMultiGetCommandAsync(daliSessionName, daliChannelCatalogPath);

            // Only the first response element is used; when the response has none, the payload is
            // null, and the null-conditional chains below let a null catalogChannelResp fall
            // through to the defaults.
            var payload = daliCatalogResp.FirstOrDefault();
            DaliCatalogChannelResponse catalogChannelResp = DaliJsonConvert.DeserializeObject<DaliCatalogChannelResponse>(payload);

            channelData["dbParams/PARAM_COMMON_NAME/value"] = catalogChannelResp?.DbParams?.PARAM_COMMON_NAME?.Value;
            channelData["dbParams/PARAM_COMMON_DESCRIPTION/value"] = catalogChannelResp?.DbParams?.PARAM_COMMON_DESCRIPTION?.Value;
            channelData["dbParams/PARAM_COMMON_LOCATION/value"] = catalogChannelResp?.DbParams?.PARAM_COMMON_LOCATION?.Value;

            // When no scene data is present, a JSON array of sixteen nulls is stored, so the value
            // always has the same array shape.
            channelData["daliSceneLevelArray"] = catalogChannelResp?.DaliEcg?.Scene != null ?
                DaliJsonConvert.SerializeObject(catalogChannelResp?.DaliEcg?.Scene) :
                "[null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null]";
            // When the read-only block is absent, daliVersionSupported is set to -1 rather than 0,
            // so an absent block can be told apart from a block with real values.
            if (catalogChannelResp?.DaliEcg?.CommonReadOnlyParams102 == null)
            {
                channelData["commonReadOnlyParams102/daliVersionSupported"] = (-1).ToString();
                channelData["commonReadOnlyParams102/physicalMinimumLevel"] = 0.ToString();
                channelData["commonReadOnlyParams102/statusBitmask8"] = 0.ToString();
            }
            else
            {
                channelData["commonReadOnlyParams102/daliVersionSupported"] = catalogChannelResp?.DaliEcg?.CommonReadOnlyParams102?.DaliVersionSupported.ToString() ?? 0.ToString();
                channelData["commonReadOnlyParams102/physicalMinimumLevel"] = catalogChannelResp?.DaliEcg?.CommonReadOnlyParams102?.PhysicalMinimumLevel.ToString() ?? 0.ToString();
                channelData["commonReadOnlyParams102/statusBitmask8"] = catalogChannelResp?.DaliEcg?.CommonReadOnlyParams102?.StatusBitmask8.ToString() ?? 0.ToString();
            }

            channelData["commonParams102/failureLevel"] = catalogChannelResp?.DaliEcg?.CommonParams102?.failureLevel.ToString() ?? 0.ToString();
            channelData["commonParams102/maximumLevel"] = catalogChannelResp?.DaliEcg?.CommonParams102?.maximumLevel.ToString() ?? 0.ToString();
            channelData["commonParams102/minimumLevel"] = catalogChannelResp?.DaliEcg?.CommonParams102?.minimumLevel.ToString() ?? 0.ToString();
            channelData["commonParams102/recoveryLevel"] = catalogChannelResp?.DaliEcg?.CommonParams102?.recoveryLevel.ToString() ?? 0.ToString();
            channelData["commonParams102/sceneMembershipBitmask16"] = catalogChannelResp?.DaliEcg?.CommonParams102?.sceneMembershipBitmask16.ToString() ?? 0.ToString();
            channelData["commonParams102/groupMembershipBitmask16"] = catalogChannelResp?.DaliEcg?.CommonParams102?.groupMembershipBitmask16.ToString() ?? 0.ToString();

            // Without LED parameters, the dimming curve defaults to the name of the LOGARITHMIC
            // enum value, and the LED status byte defaults to 0xFF, stored as "255".
            channelData["ledParams207/dimmingCurveType"] = catalogChannelResp?.DaliEcg?.LedParams207?.DimmCurve ?? DaliConstants.DaliDimmingCurveType.LOGARITHMIC.ToString();
            channelData["ledParams207/ledStatusByte"] = catalogChannelResp?.DaliEcg?.LedParams207?.StatusByte.ToString() ?? 0xFF.ToString();

            // The empty-string fallback applies only when the serializer itself returns null;
            // otherwise whatever it produces for a missing value is stored.
            channelData["deviceTypes"] = DaliJsonConvert.SerializeObject(catalogChannelResp?.DaliEcg?.DeviceTypes) ?? string.Empty;
            channelData["emergencySubType"] = catalogChannelResp?.DaliEcg?.EmergencySubType?.ToString() ?? string.Empty;
            channelData["unmatchedDeviceTypes"] = DaliJsonConvert.SerializeObject(catalogChannelResp?.DaliEcg?.UnmatchedDeviceTypes) ?? string.Empty;
            channelData["catalogChannelTypes"] = DaliJsonConvert.SerializeObject(catalogChannelResp?.Schema?.Types) ?? string.Empty;

            channelData["emergencyStatus202/RatedDuration"] = catalogChannelResp?.DaliEcg?.EmergencyParams202?.RatedDuration.ToString() ?? 0.ToString();
            channelData["emergencyParams202/EmergencyFeatures"] = catalogChannelResp?.DaliEcg?.EmergencyParams202?.FeaturesByte.ToString() ?? 0.ToString();
            channelData["emergencyParams202/Timeout"] = catalogChannelResp?.DaliEcg?.EmergencyParams202?.Timeout.ToString() ?? 0.ToString();
            channelData["emergencyParams202/EmergencyLevel"] = catalogChannelResp?.DaliEcg?.EmergencyParams202?.EmergencyLevel.ToString() ?? 0.ToString();
            channelData["emergencyParams202/Maintained"] = catalogChannelResp?.DaliEcg?.EmergencyParams202?.Maintained.ToString() ?? false.ToString();
            channelData["emergencyParams202/EmergencyMin"] = catalogChannelResp?.DaliEcg?.EmergencyParams202?.EmergencyMin.ToString() ?? 0.ToString();
            channelData["emergencyParams202/EmergencyProlongTime"] = catalogChannelResp?.DaliEcg?.EmergencyParams202?.ProlongTime.ToString() ?? 0.ToString();
            channelData["emergencyParams202/EmergencySwitched"] = catalogChannelResp?.DaliEcg?.EmergencyParams202?.Switched.ToString() ?? false.ToString();
            channelData["emergencyParams202/EmergencyEmergencyMax"] = catalogChannelResp?.DaliEcg?.EmergencyParams202?.EmergencyMax.ToString() ?? 0.ToString();

            channelData["emergencyStatus202/BatteryChargePercent"] = catalogChannelResp?.DaliEcg?.EmergencyStatus202?.BatteryCharge.ToString() ?? 0.ToString();
            channelData["emergencyStatus202/DurationTestResult"] = catalogChannelResp?.DaliEcg?.EmergencyStatus202?.DurationTestResult.ToString() ?? 0.ToString();
            channelData["emergencyStatus202/LampEmergencyTime"] = catalogChannelResp?.DaliEcg?.EmergencyStatus202?.LampEmergencyTime.ToString() ?? 0.ToString();
            channelData["emergencyStatus202/LampTotalTime"] = catalogChannelResp?.DaliEcg?.EmergencyStatus202?.LampTotalTime.ToString() ?? 0.ToString();
            channelData["emergencyStatus202/EmergencyMode"] = catalogChannelResp?.DaliEcg?.EmergencyStatus202?.EmergencyMode.ToString() ?? 0.ToString();
            channelData["emergencyStatus202/EmergencyStatus"] = catalogChannelResp?.DaliEcg?.EmergencyStatus202?.EmergencyStatus.ToString() ?? 0.ToString();
            channelData["emergencyStatus202/EmergencyFailureStatus"] = catalogChannelResp?.DaliEcg?.EmergencyStatus202?.FailureStatus.ToString() ?? 0.ToString();

            // Casting to ulong? keeps the null-conditional result nullable, so an absent GTIN or
            // serial becomes an empty string, while a present one is written as decimal digits.
            channelData["gtinSerial/gtin"] = ((ulong?)catalogChannelResp?.DaliEcg?.GtinSerial?.Gtin)?.ToString() ?? string.Empty;
            channelData["gtinSerial/serial"] = ((ulong?)catalogChannelResp?.DaliEcg?.GtinSerial?.Serial)?.ToString() ?? string.Empty;

            // The display name prefers the DB name, then the schema name, then empty; the
            // description follows the same order.
            var daliEcgDisplayName = catalogChannelResp?.DbParams?.PARAM_COMMON_NAME?.Value ?? catalogChannelResp?.Schema?.Name ?? string.Empty;
            var daliEcgDisplayDescription = catalogChannelResp?.DbParams?.PARAM_COMMON_DESCRIPTION?.Value ?? catalogChannelResp?.Schema?.Desc ?? string.Empty;

            channelData["dbParams/PARAM_NAC_LIGHT_SOURCE_LIFE/value"] = catalogChannelResp?.DbParams?.PARAM_NAC_LIGHT_SOURCE_LIFE?.Value ?? 0.ToString();
            // daliOid keeps -1 when the channel has no OID; the object-properties step further
            // down relies on this to skip the per-channel entry.
            var daliOid = catalogChannelResp?.DaliOid ?? -1;
            channelData["daliOid"] = catalogChannelResp?.DaliOid.ToString() ?? (-1).ToString();
            channelData["shortAddress"] = catalogChannelResp?.ShortAddress.ToString() ?? (-1).ToString();
            channelData["dbParams/reconciled"] = catalogChannelResp?.Reconciled.ToString() ?? false.ToString();

            // Perform extra operations

            // Cache parameters at device level
            var daliDeviceCatalogPath =
                $"/catalog/line[{args.LineNumber + 1}]/device[{args.DeviceIndex}]/dbParams";
            // Device-level DB parameters sit at the device path without the channel segment, and
            // are stored next to the channel's own values.
            var deviceZeroResponse = await CGate.SendDaliMultiGetCommandAsync(
                daliSessionName, daliDeviceCatalogPath);

            // As with the channel query, an empty response yields a null payload, and the device
            // name, description and location are then stored as null.
            var devicePayload = deviceZeroResponse.FirstOrDefault();
            DaliCatalogInstanceParams catalogDeviceResponse = DaliJsonConvert.DeserializeObject<DaliCatalogInstanceParams>(devicePayload);

            channelData["dbParams/deviceName"] = catalogDeviceResponse?.PARAM_COMMON_NAME?.Value ?? null;
            channelData["dbParams/deviceDescription"] = catalogDeviceResponse?.PARAM_COMMON_DESCRIPTION?.Value ?? null;
            channelData["dbParams/deviceLocation"] = catalogDeviceResponse?.PARAM_COMMON_LOCATION?.Value ?? null;

            // Both of these aliases refer to channelData itself, so the two name lists are written
            // into the same channel dictionary.
            var catalogAllDaliDeviceNamesLists = channelData;
            // The wildcard query covers every line, device and channel in the catalog, keeping
            // only names whose value is non-empty.
            catalogAllDaliDeviceNamesLists["KeyListAllDaliChannelNames"] = await TryMultiGetJsonStringSetSerialised(daliSessionName, "/catalog/line[*]/device[*]/channels[*]/dbParams/PARAM_COMMON_NAME[string-length(@value) > 0]/value");

            var catalogAllDaliChannel0NamesLists = channelData;
            catalogAllDaliChannel0NamesLists["KeyListAllDaliDeviceNames"] = await TryMultiGetJsonStringSetSerialised(daliSessionName, "/catalog/line[*]/device[*]/dbParams/PARAM_COMMON_NAME[string-length(@value) > 0]/value");

            var extParams = new int[4];

            // The proxy extension parameters are read with a single get rather than a multi-get,
            // and the response is deserialized directly without selecting an element.
            var extParamProxyPath = "catalog/extParams/proxy";
            var extParamsResponse = await CGate.SendDaliGetCommandAsync(daliSessionName, extParamProxyPath);

            var extParamJson = extParamsResponse;
            var task = DaliJsonConvert.DeserializeObject<DaliExtParamProxyResponse>(extParamJson);

            channelData["configVersion"] = DaliJsonConvert.SerializeObject(task?.ConfigVersion);
            // A missing lighting application is stored as 0xFF ("255") for each of the four slots.
            channelData["lightingApplications/app1"] = task?.LightingApplications?.App1.ToString() ?? 0xFF.ToString();
            channelData["lightingApplications/app2"] = task?.LightingApplications?.App2.ToString() ?? 0xFF.ToString();
            channelData["lightingApplications/app3"] = task?.LightingApplications?.App3.ToString() ?? 0xFF.ToString();
            channelData["lightingApplications/app4"] = task?.LightingApplications?.App4.ToString() ?? 0xFF.ToString();

            // extParams stays all zeros unless the lighting applications were returned.
            if (task?.LightingApplications != null)
            {
                extParams[0] = task.LightingApplications.App1;
                extParams[1] = task.LightingApplications.App2;
                extParams[2] = task.LightingApplications.App3;
                extParams[3] = task.LightingApplications.App4;
            }

            // Per-line proxy paths use the same one-based line index as the catalog path.
            var daliLampRunningTimePath = $"catalog/extParams/proxy" + $"/line[{args.LineNumber + 1}]" + $"/lampRunningTime";

            var daliLampRunningTimeResponse = await CGate.SendDaliGetCommandAsync(daliSessionName, daliLampRunningTimePath);

            // The lamp running time, remote masks and used devices are stored as the raw response
            // strings, without being parsed.
            channelData["lampRunningTime"] = daliLampRunningTimeResponse;

            // Retrieve Central Battery Pack Monitoring: Remote ON/OFF relevant data:
            // Illuminated group memberships: Remote On (0x02) and Remote Off (0x03)
            var remoteOnMaskPath = $"catalog/extParams/proxy" + $"/line[{args.LineNumber + 1}]" + $"/remoteOnMask/members";

            // commandProcessor is the same CGate instance used above, only under another name.
            var commandProcessor = CGate;
            var remoteOnMaskResponse = await commandProcessor.SendDaliGetCommandAsync(daliSessionName, remoteOnMaskPath);

            channelData["remoteOn"] = remoteOnMaskResponse;

            var remoteOffMaskPath = $"catalog/extParams/proxy" + $"/line[{args.LineNumber + 1}]" + $"/remoteOffMask/members";
            var remoteOffMaskResponse = await commandProcessor.SendDaliGetCommandAsync(daliSessionName, remoteOffMaskPath);

            channelData["remoteOff"] = remoteOffMaskResponse;

            var usedDevicesPath = $"catalog/extParams/proxy" + $"/line[{args.LineNumber + 1}]" + $"/usedDevices/members";

            var usedDevicesResponse = await commandProcessor.SendDaliGetCommandAsync(daliSessionName, usedDevicesPath);

            channelData["usedDevices"] = usedDevicesResponse;

            // Virtual Group membership
            var virtualGroupPath = $"catalog/extParams/proxy" + $"/line[{args.LineNumber + 1}]" + $"/virtualGroups";

            var virtualGroupResponse = await commandProcessor.SendDaliGetCommandAsync(daliSessionName, virtualGroupPath);
            var daliExtLineParamResponse = DaliJsonConvert.DeserializeObject<DaliExtParamProxyLineMemberResponse[]>(virtualGroupResponse);
            // Sixteen virtual groups are stored under one-based keys: i = 0 writes
            // KeyDaliVirtualGroupX(1), i = 15 writes KeyDaliVirtualGroupX(16). When the whole
            // response is null, each key gets the serialization of null.
            for (var i = 0; i < 16; i++)
            {
                channelData[DaliConstants.KeyDaliVirtualGroupX(i + 1)] = DaliJsonConvert.SerializeObject(daliExtLineParamResponse?[i].Members);
            }

            // ObjectProperties, Individual Devices (IEC DAPC), EM Feature IDs:
            // Applies Button promotion {78 201}
            // Current Max Levels {78 205}
            // Mains Supply Indicator {78 213}
            // Mains Supply Brown Out {78 215}
            // Mains Supply Loss {78 214}
            // Mixed Loading {78 212}
            // Lamp Life {78 141}
            var objectPropertiesPath = $"catalog/extParams/proxy" + $"/line[{args.LineNumber + 1}]" + $"/objectProperties";

            // The response is deserialized as an array indexed by object-property position, and
            // both the range loop and the per-channel step below index into it directly.
            var objectPropertiesResponse = await commandProcessor.SendDaliGetCommandAsync(daliSessionName, objectPropertiesPath);
            var daliExtParamObjPropResponse = DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse[]>(objectPropertiesResponse);
            // Positions 64 to 96 are stored under one-based keys 65 to 97. For example, i = 64
            // writes KeyDaliObjectPropertiesX(65). A null response stores no key, so the device
            // loads its defaults for them.
            for (int i = 64; i < 97 && daliExtParamObjPropResponse != null; i++)
            {
                // Only device levels for now
                channelData[DaliConstants.KeyDaliObjectPropertiesX(i + 1)] = DaliJsonConvert.SerializeObject(daliExtParamObjPropResponse[i]);
            }

            // The channel's own entry is at index daliOid and stored under key daliOid + 1; for
            // example daliOid 5 writes KeyDaliObjectPropertiesX(6) from element 5. An OID from 64
            // to 96 rewrites a key the loop already set, with the same element.
            if (daliOid > -1 && daliExtParamObjPropResponse != null)
            {
                // Add channel's object properties:
                int decimalOid = daliOid;
                channelData[DaliConstants.KeyDaliObjectPropertiesX(decimalOid + 1)] = DaliJsonConvert.SerializeObject(daliExtParamObjPropResponse[decimalOid]);
            }

            // Return Property Editor object:

            var daliDevice = new DaliDevice
            {
                DisplayName = daliEcgDisplayName ?? string.Empty,
                Description = daliEcgDisplayDescription ?? string.Empty,
            };

            // Marks the object as a project device rather than a network one, and records the
            // project it was loaded from.
            if (daliDevice is BaseDevice bd)
            {
                bd.IsNetworkDevice = false;
                bd.CurrentProjectName = args.ProjectName;
            }

            if (daliDevice is DaliDevice dali)
            {
                // DeviceAddress and UnitAddress both take args.Address; LineNumber stays
                // zero-based here, matching the lineData key rather than the catalog path.
                dali.NetworkAddress = (int)args.NetworkAddress;
                dali.LineNumber = (int)args.LineNumber;
                dali.DeviceAddress = (int)args.Address;
                dali.UnitAddress = (int)args.Address;
                dali.DeviceIndex = (int)args.DeviceIndex;
                dali.ChannelIndex = (int)args.ChannelIndex;
                dali.DaliSessionId = daliSessionName;
            }

            // Only the base DB attribute set is supplied, holding the OID and any copied
            // firmware-version keys.
            var dictionaryAttrSetCollection = new Dictionary<AttribueDetail, IDictionary<string, string>>
            {
                [AttribueDetail.BaseDbAttribute] = attributes
            };

            // Initialisation receives the base attributes, the project name, null for the third
            // argument, and lineData, whose single zero-based line entry is the channelData
            // dictionary filled above.
            daliDevice.InitialiseFromAttributes(
                dictionaryAttrSetCollection!, 
                projectAttributes!,
                null,
                lineData);

            // The returned object has only been read from the catalog; none of these calls writes
            // anything back through the session.
            return daliDevice;
        }
    }
}
