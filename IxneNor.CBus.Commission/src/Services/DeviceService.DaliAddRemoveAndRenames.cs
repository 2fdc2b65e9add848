/*
 * Adds, renames and removes C-Bus devices and DALI devices through the C-Gate command layer. DALI
 * devices are created, configured and deleted inside a DALI database session named from the
 * project, network and device addresses. Each change set ends by saving the session or the
 * project, and then, in most paths, by raising a devices-changed event. AddDaliDevice hands each
 * new channel to InitDaliDeviceDefaults, which writes that channel's device-type list, common
 * parameters, scene levels, and LED or emergency parameters. The rename methods locate units by
 * reading database arrays and matching each returned path against the unit path patterns below.
 */
using IxneNor.CBus.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.CGate;
using System.Text.Json.Nodes;
using System.Text.Json;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using DynamicData.Binding;
using DynamicData;
using IxneNor.CBus.Models.Dali.ExtParams;
using System.Linq.Expressions;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Class wrapped commands/queries for devices
    /// </summary>
    public partial class DeviceService : BaseDataService, IDeviceService
    {
        /// <summary>
        /// Matches a top-level unit property path and captures the network index, the unit index
        /// and the rest of the path as propertyname; for a nested path such as Unit[0]/PP[1]/OID,
        /// propertyname is "PP[1]/OID", not "OID".
        /// </summary>
        private static readonly Regex RegexUnitPath = new(@"^Project/Network[[](?<networkindex>\d+)[]]/Unit[[](?<unitindex>\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        /// <summary>
        /// Same shape as RegexUnitPath, but for UnitsGroup entries instead of Unit entries.
        /// </summary>
        private static readonly Regex RegexUnitGroupPath = new(@"^Project/Network[[](?<networkindex>\d+)[]]/UnitsGroup[[](?<unitindex>\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        /// <summary>
        /// Matches a property of a custom property nested under a units group, also capturing the
        /// custom property index.
        /// </summary>
        private static readonly Regex RegexUnitGroupCustomPropertyPath = new(@"^Project/Network[[](?<networkindex>\d+)[]]/UnitsGroup[[](?<unitindex>\d+)[]]/CustomProperties/CustomProperty[[](?<customindex>\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        /// <summary>
        /// Matches a property under a unit's PP entry, capturing the PP index alongside the network
        /// and unit indexes.
        /// </summary>
        private static readonly Regex RegexUnitPPPath = new(@"^Project/Network[[](?<networkindex>\d+)[]]/Unit[[](?<unitindex>\d+)[]]/PP[[](?<ppindex>\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        /// <summary>
        /// Matches a catalog channel OID path; the line index must be a single digit, while the
        /// device and channel indexes can have any length.
        /// </summary>
        private static readonly Regex catalogLineDeviceChannelPathOID = new(@"^/catalog/line\[(?:\d)\]/device\[(?<deviceIndex>\d+)\]/channels\[(?<channelIndex>\d+)\]/OID$", RegexOptions.Compiled);
        /// <summary>
        /// Same catalog channel shape as the previous pattern, but ending in daliOid instead of
        /// OID.
        /// </summary>
        private static readonly Regex catalogLineDeviceChannelPath = new(@"^/catalog/line\[(?:\d)\]/device\[(?<deviceIndex>\d+)\]/channels\[(?<channelIndex>\d+)\]/daliOid$", RegexOptions.Compiled);

        /// <summary>
        /// Adds a DALI device to the project.
        /// </summary>
        /// <param name="networkaddress">The address of the network to which the device will be added</param>
        /// <param name="deviceaddress">The address of the device to be added</param>
        /// <param name="linenumber">The line number of the device to be added</param>
        /// <param name="devicetype">The type of the device to be added</param>
        /// <param name="channelMappings">Optional ObjectId-ShortAddress mapping(s) per channel (in the same order as they're defined, take the Catalog model as reference)</param> 
        /// <param name="refreshAfterAdd">Whether to refresh the UI after the device addition is completed; set to false when in bulk-operations to reduce resource load</param>
        /// <returns>A list of created channel OIDs in the order they were created. Channels are created based on the devicetype parameter</returns>
        public async Task<IList<string>> AddDaliDevice(int networkaddress, int deviceaddress, int linenumber, string devicetype
            , List<HashSet<DaliCatalogChannelType>> channelFeatures, List<(int, int)>? channelMappings = null, bool refreshAfterAdd = true)
        {
            Log.Trace("Entered " + nameof(AddDaliDevice));
            try
            {
                CheckCGateConnection();
                var projectname = this.projectservice.CurrentProject.Name;
                // The session name is derived from the project, network and device, so every DALI
                // call below, and the save at the end, addresses the same database session.
                var sessionid = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, isDb: true);
                // One catalog add creates the device and all channels its type defines; this
                // response is parsed below for both the device OID and the channel OIDs.
                var response = await CGate.SendDaliSessionCatalogDeviceAdd(sessionid, linenumber, devicetype);
                // The existing names are read before any new names are chosen, so the unique-name
                // helper can compare candidates against them.
                var deviceNames = await TryGetAllDeviceNames(networkaddress, deviceaddress);
                var channelNames = await TryGetAllChannelNames(networkaddress, deviceaddress);

                string deviceOid = CGate.ParseDaliSessionCatalogDeviceOid(response);
                // Selects the new device's node by its name attribute; each channel's path below
                // is built the same way.
                var deviceOidPath = $"/oids[@name='{deviceOid}']";

                var uniqueDeviceName = DaliUtilities.GetOrCreateUniqueName(devicetype, deviceNames);
                await CGate.SendDaliSetCommandAsync(sessionid, $"{deviceOidPath}/dbParams/PARAM_COMMON_NAME/value", DaliJsonConvert.SerializeObject(uniqueDeviceName));
                // Recording the chosen name keeps later uniqueness checks in this call from
                // picking it again.
                deviceNames.Add(uniqueDeviceName);

                // The count of this list sets the number of loop passes, so channelFeatures, and
                // channelMappings when given, need at least that many entries or the list indexer
                // throws.
                var daliChannelCreatedResponses = CGate.ParseDaliSessionCatalogChannelsOids(response);

                for (int i = 0; i < daliChannelCreatedResponses.Count; i++)
                {
                    var oidsPath = $"/oids[@name='{daliChannelCreatedResponses[i]}']";
                    // Channel names start from the device name plus a 1-based suffix. For example,
                    // device "DT8" gives base names "DT8 ch1", "DT8 ch2" and so on, each checked
                    // against the names already known.
                    var uniqueChannelName = DaliUtilities.GetOrCreateUniqueName($"{uniqueDeviceName} ch{i + 1}", channelNames);
                    await CGate.SendDaliSetCommandAsync(sessionid, $"{oidsPath}/dbParams/PARAM_COMMON_NAME/value", DaliJsonConvert.SerializeObject(uniqueChannelName));
                    channelNames.Add(uniqueChannelName);

                    //  Set data from FE/BE
                    if (channelMappings != null)
                    {
                        // Mappings are matched to channels by position, so entry i must belong to
                        // the i-th created channel.
                        var channelMapping = channelMappings[i];
                        var (ObjectId, ShortAddress) = channelMapping;
                        // Item1 is written as the channel's daliOid and Item2 as its shortAddress,
                        // both as plain decimal text.
                        await CGate.SendDaliSetCommandAsync(sessionid, $"{oidsPath}/daliOid", $"{channelMapping.Item1}");
                        await CGate.SendDaliSetCommandAsync(sessionid, $"{oidsPath}/shortAddress", $"{channelMapping.Item2}");
                    }

                    //  Set defaults based on the type of channels produced
                    await InitDaliDeviceDefaults(sessionid, oidsPath, devicetype, channelFeatures[i]);
                }
                // The session is saved only after every name, mapping and default has been
                // written.
                await CGate.TrySendSaveDaliSession(projectname, networkaddress, deviceaddress);

                // Bulk callers pass false and raise a refresh themselves, so one event can cover
                // many additions.
                if (refreshAfterAdd)
                {
                    ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs
                    {
                        NetworkAddress = networkaddress,
                        DeviceAddress = deviceaddress,
                        LineNumber = linenumber
                    });
                }
                // Returns the bare channel OIDs from the add response, not the /oids selector
                // paths.
                return daliChannelCreatedResponses;
            }
            finally
            {
                // With no catch block, any exception reaches the caller, while this exit trace is
                // still written.
                Log.Trace("Exited " + nameof(AddDaliDevice));
            }
        }

        /// <summary>
        /// Updates the names of the units that belong to the group of an IP layer device.
        /// </summary>
        /// <param name="networkaddress">The network address of the units.</param>
        /// <param name="iplayeroid">The OID of the IP layer device.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task UpdateDeviceNameInGroup(int networkaddress, string iplayeroid)
        {
            try
            {
                CheckCGateConnection();
                var projectname = this.projectservice.CurrentProject.Name;

                // Reads every key/value pair of the IP layer object; the leading "!" addresses it
                // by OID.
                var ipresponse = await CGate.SendDBGetArrayCommandAsync("!" + iplayeroid);
                var devicegroupid = string.Empty;
                var groupdevicename = string.Empty;

                foreach (var item in ipresponse)
                {
                    // Keys are matched by suffix. If several keys match, the last one read wins;
                    // if none match, the empty defaults go into the query below.
                    if (item.Key.EndsWith("GroupNumber"))
                    {
                        devicegroupid = item.Value;
                    }
                    else if (item.Key.EndsWith("DeviceName"))
                    {
                        groupdevicename = item.Value;
                    }
                }

                // Selects every unit on the network whose GroupNumber equals the IP layer's group.
                var nacresponse = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit[GroupNumber={devicegroupid}]");
                var oidcount = 0;
                foreach (var (path, val) in nacresponse)
                {
                    MatchCollection matches = RegexUnitPath.Matches(path);
                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        var propertyname = match.Groups["propertyname"].Value;
                        // Only a unit's own OID matches here, since nested paths produce a longer
                        // propertyname.
                        if (propertyname == "OID")
                        {
                            // The first OID in response order gets the "_PC" suffix and all later
                            // ones get "_SYS"; for example, "Gate1" becomes "Gate1_PC", then
                            // "Gate1_SYS".
                            if (oidcount == 0)
                                await CGate.SendDBSetCommandAsync($"!{val}/DeviceName", groupdevicename + "_PC");
                            else
                                await CGate.SendDBSetCommandAsync($"!{val}/DeviceName", groupdevicename + "_SYS");

                            oidcount++;
                        }
                    }
                }
                // Saves the project so the renames persist; unlike UpdateDeviceName, this method
                // raises no change event.
                await CGate.SendProjectSaveAsync(this.projectservice.CurrentProject.Name);
            }
            catch (CommandException ex)
            {
                Log.Error(ex, "Error UpdateDeviceNameInGroup");
                throw;
            }
        }

        /// <summary>
        /// Renames a single unit by its address to a name from GetUniqueDeviceName, saves the
        /// project and raises an Edited event. Command failures are logged and not rethrown, so the
        /// caller sees a normal completion.
        /// </summary>
        public async Task UpdateDeviceName(int networkaddress, int? unitaddress, string newdevicenmae)
        {
            Log.Trace("Entered UpdateDeviceName");

            try
            {
                CheckCGateConnection();
                var projectname = this.projectservice.CurrentProject.Name;

                var nacresponse = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit[Address={unitaddress}]");
                foreach (var (path, val) in nacresponse)
                {
                    MatchCollection matches = RegexUnitPath.Matches(path);
                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        var propertyname = match.Groups["propertyname"].Value;
                        if (propertyname == "OID")
                        {
                            // A unique name is requested only once the unit's OID has been found,
                            // and the break leaves the loop after the first matching unit.
                            var devicename = await GetUniqueDeviceName(newdevicenmae, networkaddress);
                            await CGate.SendDBSetCommandAsync($"!{val}/DeviceName", devicename);
                            break;
                        }
                    }
                }
                // The save and the event run even when no OID path matched. If a CommandException
                // occurs earlier, both are skipped.
                await CGate.SendProjectSaveAsync(this.projectservice.CurrentProject.Name);
                ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs
                {
                    NetworkAddress = networkaddress,
                    Operation = OperationTypes.Edited
                });
            }
            catch (CommandException ex)
            {
                Log.Error(ex, "Error UpdateDeviceName");
            }
            finally
            {
                Log.Trace("Ended UpdateDeviceName");
            }
        }

        /// <summary>
        /// Initializes the defaults for a DALI device based on the channel feature types.
        /// Sets the device types, readonly params, common params, and scene levels.
        /// If the device type includes a relay channel, sets the LED params.
        /// </summary>
        /// <param name="sessionid">The session ID.</param>
        /// <param name="channelOid">The channel OID.</param>
        /// <param name="unitTitle">The unit title.</param>
        /// <param name="channelsFeatureTypes">The channel feature types.</param>
        public async Task InitDaliDeviceDefaults(string sessionid, string channelOid, string unitTitle, HashSet<DaliCatalogChannelType> channelsFeatureTypes)
        {
            Log.Trace("Entered InitDaliDeviceDefaults");
            try
            {
                // Builds the channel's DALI device-type list from its catalog features. Several
                // types can apply at once, and if no feature matches, an empty list is still sent.
                DALISupportedDeviceTypeResponse _supportedDeviceTypes = new()
                {
                    DeviceTypes = new()
                };

                if (channelsFeatureTypes.Contains(DaliCatalogChannelType.DALI_LINE_DIMMING_CHANNEL))
                {
                    _supportedDeviceTypes.DeviceTypes.Add(DaliDeviceType.LED);
                }

                // Any overlap with the valid emergency channel types is enough to add the
                // EMERGENCY type.
                if (DaliConstants.ValidEmergencyCatalogChannelTypes.Intersect(channelsFeatureTypes).Any())
                {
                    _supportedDeviceTypes.DeviceTypes.Add(DaliDeviceType.EMERGENCY);
                }

                if (channelsFeatureTypes.Contains(DaliCatalogChannelType.DALI_LINE_RELAY_CHANNEL))
                {
                    _supportedDeviceTypes.DeviceTypes.Add(DaliDeviceType.DALI_DEVICE_TYPE_RELAY);
                }

                if (channelsFeatureTypes.Contains(DaliCatalogChannelType.DALI_LINE_ACTUATOR_CHANNEL))
                {
                    _supportedDeviceTypes.DeviceTypes.Add(DaliDeviceType.DALI_DEVICE_TYPE_ACTUATOR);
                }

                string deviceTypeJson = DaliJsonConvert.SerializeObject(_supportedDeviceTypes);
                await CGate.SendDaliSetCommandAsync(sessionid, $"{channelOid}/daliEcg/deviceTypes", deviceTypeJson);

                // These read-only values are written into the channel rather than read from
                // hardware.
                DALICommonReadOnlyParams102Response commonReadonlyParams = new()
                {
                    DaliVersionSupported = -1,
                    PhysicalMinimumLevel = 1,
                    StatusBitmask8 = 0
                };
                string commonReadonlyParamsJson = DaliJsonConvert.SerializeObject(commonReadonlyParams);
                await CGate.SendDaliSetCommandAsync(sessionid, $"{channelOid}/daliEcg/commonReadOnlyParams102", commonReadonlyParamsJson);

                // Zero bitmasks mean the channel starts with no scene or group membership. Levels
                // use the DALI arc power range, where 254 is the highest level.
                DALICommonParamsResponse commonParams = new()
                {
                    sceneMembershipBitmask16 = 0,
                    groupMembershipBitmask16 = 0,
                    recoveryLevel = 254,
                    failureLevel = 254,
                    minimumLevel = 1,
                    maximumLevel = 254
                };
                string commonParamsJson = DaliJsonConvert.SerializeObject(commonParams);
                await CGate.SendDaliSetCommandAsync(sessionid, $"{channelOid}/daliEcg/commonParams102", commonParamsJson);

                //  DALI scene has 16 levels by spec
                DALISceneLevel defaultLevel = new() { Level = 254 };
                // The same instance is repeated 16 times, which serializes as 16 entries, each
                // with level 254.
                DALISceneLevel[] sceneLevels = Enumerable.Repeat(defaultLevel, 16).ToArray();
                string sceneLevelsJson = DaliJsonConvert.SerializeObject(sceneLevels);
                await CGate.SendDaliSetCommandAsync(sessionid, $"{channelOid}/daliEcg/scene", sceneLevelsJson);

                //  Include dimming curve service
                if (_supportedDeviceTypes.DeviceTypes.Contains(DaliDeviceType.DALI_DEVICE_TYPE_RELAY))
                {
                    DALILedParams207Response ledParams = new()
                    {
                        StatusByte = 0,
                        DimmCurve = DaliConstants.DaliDimmingCurveType.LOGARITHMIC.ToString()
                    };
                    string ledParamsJson = DaliJsonConvert.SerializeObject(ledParams);
                    await CGate.SendDaliSetCommandAsync(sessionid, $"{channelOid}/daliEcg/ledParams207", ledParamsJson);
                }

                if (_supportedDeviceTypes.DeviceTypes.Contains(DaliDeviceType.EMERGENCY))
                {
                    // isSwitched is true only when neither the AUTO nor the MANT emergency feature
                    // is present, and isMaintained is true whenever MANT is absent.
                    bool isSwitched = !(channelsFeatureTypes.Contains(DaliCatalogChannelType.DALI_EMERGENCY_AUTO_CHANNEL) 
                                        || channelsFeatureTypes.Contains(DaliCatalogChannelType.DALI_EMERGENCY_MANT_CHANNEL));
                    bool isMaintained = !channelsFeatureTypes.Contains(DaliCatalogChannelType.DALI_EMERGENCY_MANT_CHANNEL);
                    bool shouldSetMin1 = channelsFeatureTypes.Contains(DaliCatalogChannelType.DALI_EMERGENCY_MIN_1_CHANNEL);

                    // Bit value 2 marks maintained and 4 marks switched. For example: no AUTO or
                    // MANT gives 2|4 = 6; AUTO alone gives 2; MANT gives 0.
                    var featuresByte = (isMaintained ? 2 : 0) | (isSwitched ? 4 : 0);

                    DALIEmergencyParams202Response emergencyParams = new()
                    {
                        EmergencyLevel = 254,
                        EmergencyMin = shouldSetMin1 ? 0x01 : 0xFE,
                        EmergencyMax = 254,
                        Timeout = 240,
                        FeaturesByte = featuresByte,
                        ProlongTime = 0,
                        RatedDuration = 0,
                        Maintained = isMaintained,
                        Switched = isSwitched
                    };
                    string emergencyParamsJson = DaliJsonConvert.SerializeObject(emergencyParams);
                    await CGate.SendDaliSetCommandAsync(sessionid, $"{channelOid}/daliEcg/emergencyParams202", emergencyParamsJson);
                    if (isMaintained)
                    {
                        // Written as text only when isMaintained is true.
                        await CGate.SendDaliSetCommandAsync(sessionid, $"{channelOid}/dbParams/PARAM_NAC_LIGHT_SOURCE_LIFE/value", "1825");
                    }
                    if (!shouldSetMin1)
                    {
                        // These per-field writes follow the whole-object writes above, which set
                        // both values to 1, so the final values rely on this order.
                        await CGate.SendDaliSetCommandAsync(sessionid, $"{channelOid}/daliEcg/commonReadOnlyParams102/physicalMinimumLevel", "254");
                        await CGate.SendDaliSetCommandAsync(sessionid, $"{channelOid}/daliEcg/commonParams102/minimumLevel", "254");
                    }
                }
            }
            catch (CommandException ex)
            {
                Log.Error(ex, "Error InitDaliDeviceDefaults");
                throw;
            }
            finally
            {
                Log.Trace("Exited InitDaliDeviceDefaults");
            }
        }

        public async Task RemoveMultipleDaliDevices(int networkaddress, int deviceaddress, int linenumber, IEnumerable<string> oids)
        {
            try
            {
                Log.Trace("Entered RemoveMultipleDaliDevices");
                // The flag stays false unless every removal and the save complete, so a thrown
                // exception leaves it false.
                isDeviceRemovalCompleted = false;
                CheckCGateConnection();
                var projectname = this.projectservice.CurrentProject.Name;

                var sessionid = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, isDb: true);
                // OIDs are removed one at a time within the same session. An empty sequence still
                // leads to a save and an event.
                foreach (var oid in oids)
                {
                    var sessionoid = await CGate.SendDaliSessionCatalogDeviceRemove(sessionid, oid);
                }
                // One save covers all the removals in the loop.
                await this.CGate.TrySendSaveDaliSession(projectname, networkaddress, deviceaddress);
                isDeviceRemovalCompleted = true;
                ProjectDaliDevicesChanged?.Invoke(this, new DaliDevicesChangedEventArgs
                {
                    NetworkAddress = networkaddress,
                    DeviceAddress = deviceaddress,
                    LineNumber = linenumber
                });
                // There is no finally block, so this trace is not written when an exception is
                // rethrown.
                Log.Trace("Exited RemoveMultipleDaliDevices");
            }
            catch (CommandException ex)
            {
                Log.Error(ex, "Error RemoveMultipleDaliDevices");
                throw;
            }
        }
    }
}
