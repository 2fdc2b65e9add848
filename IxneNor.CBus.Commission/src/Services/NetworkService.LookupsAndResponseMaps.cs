/*
 * Sends error-report and network-calculation requests to CGate, looks up network model objects in
 * the nested DynamicData caches, and turns flat key/value responses into Application, Group,
 * Level, DeviceChannel, Channel and SubChannel objects. Each lookup walks down the cache tree one
 * address at a time and returns null as soon as any level is missing. The MapResponseTo* helpers
 * share one pattern: match each response key against a path regex, read the index and property
 * name from named groups, then get or create the target object in a caller-supplied dictionary and
 * set one property on it. The channel and subchannel mappers read devices and channels built by
 * earlier passes, so device mapping must run before channel mapping, and channel mapping before
 * subchannel mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.CGate.CommandApi.Commands;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using DynamicData;


namespace IxneNor.CBus.Commission.Services
{
    public partial class NetworkService : BaseDataService, INetworkService
    {
        /// <summary>
        /// Null when no project is open; every object path sent to CGate by this class starts with
        /// this name.
        /// </summary>
        private string ProjectName => projectservice.CurrentProject?.Name;

        /// <summary>
        /// Send Error Report Message Command to CGate
        /// </summary>
        public async Task SendErrorReportMessage(ErrorLogData errorlog, CBus.Core.ErrorMessageType type)
        {
            // Only the entry trace is outside the try; the exit trace is written in the finally
            // block so it appears even when the send throws.
            Log.Trace($"Entered {nameof(SendErrorReportMessage)}");

            // Booleans become "y" or "n", and the other fields are written in order, separated by
            // spaces. For example, project Home, network 254, application 56, MostRecent true,
            // IsAcknowledged false and MostSevere true give "//Home/254/56 <type> <category> y n y
            // <severity> <device> <channel> <byte2>". With no open project the name segment is
            // empty, giving "///254/56 ...".
            var parameters =
                $"//{ProjectName}/{errorlog.Networkaddress}/{errorlog.ApplicationAddress} {type} {errorlog.DeviceCategory} {(errorlog.MostRecent ? "y" : "n")} {(errorlog.IsAcknowledged ? "y" : "n")} {(errorlog.MostSevere ? "y" : "n")} {errorlog.Severity} {errorlog.DeviceID} {errorlog.ChannelID} {errorlog.DataByte2}";

            try
            {
                // Any exception from the send reaches the caller, because there is no catch here.
                await CGate.SendErrorReportMessageAsync(parameters);
            }
            finally
            {
                Log.Trace($"Exited {nameof(SendErrorReportMessage)}");
            }
        }

        /// <summary>
        /// Request Network Calculations from CGate
        /// </summary>
        /// <param name="networkAddress">BaseLabel Network Address</param>
        /// <returns>Async Task</returns>
        public async Task<NetworkClaculations> GetNetworkCalculations(int networkAddress)
        {
            Log.Trace($"Entered {nameof(GetNetworkCalculations)}()");

            // The result object is created before the command is sent, but it is only filled and
            // returned once the command has succeeded.
            var networkCalculations = new NetworkClaculations();
            // The command is built for this single network address and sent with user-action
            // priority.
            var command = new CalculatorTestCommand(networkAddress) { Priority = CommandPriority.UserAction };
            await CGate.SendCommandAsync(command);

            // On any non-success result the error is logged and rethrown as a CommandException, so
            // callers get either a filled result or an exception, never a partial one. The exit
            // trace below is skipped in that case.
            if (command.Result != CommandResult.Success)
            {
                Log.Error($"Calculation failed for network at address: {networkAddress} with ECode: {command.ErrorCode} and message: {command.ErrorMessage} \r\n ");
                throw new CommandException(command.ErrorMessage, command.ErrorCode, command.ErrorMessage);
            }

            // Each value is taken from the first response line that contains its key as a
            // substring. If no line contains the key, the result is null, and that null is passed
            // on to the helper below.
            var currentSupplyResponse = command.Response.FirstOrDefault(x => x.Contains("current_supply"));
            var currentConsumptionResponse = command.Response.FirstOrDefault(x => x.Contains("current_consumption"));
            var impedanceResponse = command.Response.FirstOrDefault(x => x.Contains("impedance"));
            var devicesCalculatedResponse = command.Response.FirstOrDefault(x => x.Contains("units_calculated"));
            var devicesNotCalculatedResponse = command.Response.FirstOrDefault(x => x.Contains("units_not_calculated"));

            // All five fields go through the same helper, one call per response line found above.
            networkCalculations.CurrentSupply = ProcessCommandResponseAndGetNetworkCalculatedValue(currentSupplyResponse);
            networkCalculations.CurrentConsumption = ProcessCommandResponseAndGetNetworkCalculatedValue(currentConsumptionResponse);
            networkCalculations.Impedance = ProcessCommandResponseAndGetNetworkCalculatedValue(impedanceResponse);
            networkCalculations.DevicesCalculated = ProcessCommandResponseAndGetNetworkCalculatedValue(devicesCalculatedResponse);
            networkCalculations.DevicesNotCalculated = ProcessCommandResponseAndGetNetworkCalculatedValue(devicesNotCalculatedResponse);

            Log.Trace($"Exited {nameof(GetNetworkCalculations)}()");

            return networkCalculations;
        }

        /// <summary>
        /// Performs a lookup on the ObservableCache for the network with the given networkaddress
        /// </summary>
        /// <param name="networkaddress">Address of the network to lookup</param>
        /// <returns>If the lookup successful; Network</returns>
        public Network LookupNetwork(int networkaddress)
        {
            // The DynamicData Lookup returns an optional value rather than throwing, so a missing
            // key becomes null here.
            var maybe = ObservableNetworksCache.Lookup(networkaddress);
            return maybe.HasValue ? maybe.Value : null;
        }

        /// <summary>
        /// Performs a lookup on the ObservableCache for the network and application with the given address
        /// </summary>
        /// <param name="networkaddress">Address of the network</param>
        /// <param name="applicationaddress">Address of the application</param>
        /// <returns>If the lookup successful; Application</returns>
        public Application LookupApplication(int networkaddress, int applicationaddress)
        {
            // The application cache sits inside the network, so a missing network and a missing
            // application both give null. The caller cannot tell which level failed.
            var n = ObservableNetworksCache.Lookup(networkaddress);
            if (n.HasValue)
            {
                var a = n.Value.ObservableApplicationsCache.Lookup(applicationaddress);
                if (a.HasValue)
                {
                    return a.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Performs a lookup on the ObservableCache for the network, application and group with the given group address
        /// </summary>
        /// <param name="networkaddress">Address of the network</param>
        /// <param name="applicationaddress">Address of the application</param>
        /// <param name="groupaddress">Address of the group</param>
        /// <returns>If the lookup successful; Group</returns>
        public Group LookupGroup(int networkaddress, int applicationaddress, int groupaddress)
        {
            // Three levels deep: network, then application, then group. Any miss on the way
            // returns null.
            var n = ObservableNetworksCache.Lookup(networkaddress);
            if (n.HasValue)
            {
                var a = n.Value.ObservableApplicationsCache.Lookup(applicationaddress);
                if (a.HasValue)
                {
                    var g = a.Value.ObservableGroupsCache.Lookup(groupaddress);
                    if (g.HasValue)
                    {
                        return g.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Performs a lookup on the ObservableCache for the network, application, group and level with the given level address
        /// </summary>
        /// <param name="networkaddress">Address of the network</param>
        /// <param name="applicationaddress">Address of the application</param>
        /// <param name="groupaddress">Address of the group</param>
        /// <param name="leveladdress">Address of the level</param>
        /// <returns>If the lookup successful; Level</returns>
        public Level LookupLevel(int networkaddress, int applicationaddress, int groupaddress, int leveladdress)
        {
            // Levels sit under groups, so this repeats the group walk and then looks up one more
            // cache keyed by level address.
            var n = ObservableNetworksCache.Lookup(networkaddress);
            if (n.HasValue)
            {
                var a = n.Value.ObservableApplicationsCache.Lookup(applicationaddress);
                if (a.HasValue)
                {
                    var g = a.Value.ObservableGroupsCache.Lookup(groupaddress);
                    if (g.HasValue)
                    {
                        var l = g.Value.ObservableLevelsCache.Lookup(leveladdress);
                        if (l.HasValue)
                        {
                            return l.Value;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Performs a lookup on the ObservableCache for the network, application and device with the given device address
        /// </summary>
        /// <param name="networkaddress">Address of the network</param>
        /// <param name="applicationaddress">Address of the application</param>
        /// <param name="deviceaddress">Address of the device</param>
        /// <returns>If the lookup successful; DeviceChannel</returns>
        public DeviceChannel LookupDevice(int networkaddress, int applicationaddress, int deviceaddress)
        {
            // Devices sit beside groups under the application, in its device-channel cache, and
            // are looked up by device address.
            var n = ObservableNetworksCache.Lookup(networkaddress);
            if (n.HasValue)
            {
                var a = n.Value.ObservableApplicationsCache.Lookup(applicationaddress);
                if (a.HasValue)
                {
                    var d = a.Value.ObservableDeviceChannelsCache.Lookup(deviceaddress);
                    if (d.HasValue)
                    {
                        return d.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Performs a lookup on the ObservableCache for the network, application, device and channel with the given channel address
        /// </summary>
        /// <param name="networkaddress">Address of the network</param>
        /// <param name="applicationaddress">Address of the application</param>
        /// <param name="deviceaddress">Address of the device</param>
        /// <param name="channeladdress">Address of the channel</param>
        /// <returns>If the lookup successful; Channel</returns>
        public Channel LookupChannel(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress)
        {
            // Continues the device walk into that device's channel cache. The channel address is
            // only looked up within the chosen device.
            var n = ObservableNetworksCache.Lookup(networkaddress);
            if (n.HasValue)
            {
                var a = n.Value.ObservableApplicationsCache.Lookup(applicationaddress);
                if (a.HasValue)
                {
                    var d = a.Value.ObservableDeviceChannelsCache.Lookup(deviceaddress);
                    if (d.HasValue)
                    {
                        var c = d.Value.ObservableChannelsCache.Lookup(channeladdress);
                        if (c.HasValue)
                        {
                            return c.Value;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Performs a lookup on the ObservableCache for the network, application, device, channel and subchannel with the given subchannel address
        /// </summary>
        /// <param name="networkaddress">Address of the network</param>
        /// <param name="applicationaddress">Address of the application</param>
        /// <param name="deviceaddress">Address of the device</param>
        /// <param name="channeladdress">Address of the channel</param>
        /// <param name="subchanneladdress">Address of the subchannel</param>
        /// <returns>If the lookup successful; SubChannel</returns>
        public SubChannel LookupSubChannel(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, int subchanneladdress)
        {
            // The deepest walk, five caches in turn. Every level must exist for a SubChannel to be
            // returned; otherwise the result is null.
            var n = ObservableNetworksCache.Lookup(networkaddress);
            if (n.HasValue)
            {
                var a = n.Value.ObservableApplicationsCache.Lookup(applicationaddress);
                if (a.HasValue)
                {
                    var d = a.Value.ObservableDeviceChannelsCache.Lookup(deviceaddress);
                    if (d.HasValue)
                    {
                        var c = d.Value.ObservableChannelsCache.Lookup(channeladdress);
                        if (c.HasValue)
                        {
                            var s = c.Value.ObservableSubChannelsCache.Lookup(subchanneladdress);
                            if (s.HasValue)
                            {
                                return s.Value;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fills or updates the applications dictionary in place, keyed by the application index
        /// text taken from each matching key. Keys that do not match the application path pattern
        /// are skipped, and only the Address and TagName properties are set.
        /// </summary>
        private static void MapResponseToApplications(IDictionary<string, string> response, Dictionary<string, Application> applications)
        {
            foreach (var line in response)
            {
                // Only the first regex match in the key is used; later matches in the same key are
                // ignored.
                var matches = RegexApplicationPath.Matches(line.Key);
                var match = matches.FirstOrDefault();
                if (match == null) continue;

                var applicationIndex = match.Groups["applicationindex"].Value;
                var propertyName = match.Groups["propertyname"].Value;
                
                // The object is created the first time any property for an index is seen, so an
                // index that only has other properties still gets an Application with default
                // Address and Name.
                var application = applications.GetValueOrDefault(applicationIndex);
                if (application == null)
                {
                    application = new Application();
                    applications[applicationIndex] = application;
                }

                if (propertyName == "Address")
                {
                    // Convert.ToInt32 returns 0 for a null value and throws FormatException for
                    // text that is not a number, which stops the whole mapping loop.
                    application.Address = Convert.ToInt32(line.Value);
                }
                else if (propertyName == "TagName")
                {
                    application.Name = line.Value;
                }
            }
        }

        /// <summary>
        /// Builds groups keyed only by the group index text. Address, TagName and CustomProperties
        /// are set; all other property names are ignored.
        /// </summary>
        private static void MapResponseToGroups(IDictionary<string, string> response, Dictionary<string, Group> groups)
        {
            foreach (var line in response)
            {
                var matches = RegexApplicationGroupPath.Matches(line.Key);
                var match = matches.FirstOrDefault();
                if (match == null) continue;

                var applicationIndex = match.Groups["applicationindex"].Value;
                var groupIndex = match.Groups["groupindex"].Value;
                var propertyName = match.Groups["propertyname"].Value;

                // As with the other mappers, a group entry is created on the first line seen for
                // its index, whatever property that line carries.
                var group = groups.GetValueOrDefault(groupIndex);
                if (group == null)
                {
                    group = new Group();
                    groups[groupIndex] = group;
                }

                if (propertyName == "Address")
                {
                    // int.Parse throws on a null value as well as on text that is not a number.
                    group.Address = int.Parse(line.Value);
                }
                else if (propertyName == "TagName")
                {
                    group.Name = line.Value;
                }
                else if (propertyName == "CustomProperties")
                {
                    // A value of the literal text "null", or a null reference, clears
                    // CustomProperties. Any other value gives a new empty CustomProperties object,
                    // and the value text is not read into it here.
                    group.CustomProperties = line.Value switch
                    {
                        "null" => null,
                        null => null,
                        _ => new CustomProperties()
                    };
                }
            }
        }

        /// <summary>
        /// Same pattern as the group mapper, using the level path regex. Levels are keyed by the
        /// level index alone, and only Address and TagName are set.
        /// </summary>
        private static void MapResponseToLevels(IDictionary<string, string> response, Dictionary<string, Level> levels)
        {
            foreach (var line in response)
            {
                var matches = RegexApplicationGroupLevelPath.Matches(line.Key);
                var match = matches.FirstOrDefault();
                if (match == null) continue;

                var applicationIndex = match.Groups["applicationindex"].Value;
                var groupIndex = match.Groups["groupindex"].Value;
                var levelIndex = match.Groups["levelindex"].Value;
                var propertyName = match.Groups["propertyname"].Value;

                // A key that matches but carries an unknown property name still creates an empty
                // Level for that index.
                var level = levels.GetValueOrDefault(levelIndex);
                if (level == null)
                {
                    level = new Level();
                    levels[levelIndex] = level;
                }

                if (propertyName == "Address")
                {
                    level.Address = Convert.ToInt32(line.Value);
                }
                else if (propertyName == "TagName")
                {
                    level.Name = line.Value;
                }
            }
        }

        /// <summary>
        /// Maps device lines keyed by device index. Alongside Address, TagName and
        /// CustomProperties, any property name beginning with "Channel[" sets ChannelCount. The
        /// logger is passed through to the helper that reads that count.
        /// </summary>
        private static void MapResponseToDeviceChannels(IDictionary<string, string> response, Dictionary<string, DeviceChannel> devicechannels, Logger log)
        {
            foreach (var line in response)
            {
                var matches = RegexApplicationDevicePath.Matches(line.Key);
                var match = matches.FirstOrDefault();
                if (match == null) continue;

                var applicationIndex = match.Groups["applicationindex"].Value;
                var deviceIndex = match.Groups["deviceindex"].Value;
                var propertyName = match.Groups["propertyname"].Value;

                var device = devicechannels.GetValueOrDefault(deviceIndex);
                if (device == null)
                {
                    device = new DeviceChannel();
                    devicechannels[deviceIndex] = device;
                }

                if (propertyName == "Address")
                {
                    device.Address = Convert.ToInt32(line.Value);
                }
                else if (propertyName == "TagName")
                {
                    device.Name = line.Value;
                }
                else if (propertyName.StartsWith("Channel["))
                {
                    // Each "Channel[...]" line recomputes ChannelCount from the property name, so
                    // the last such line in the response's enumeration order decides the final
                    // value.
                    device.ChannelCount = DataHelper.GetCountFromPropertyName(propertyName, log);
                }
                else if (propertyName == "CustomProperties")
                {
                    // Same rule as for groups: "null" or a null reference clears the properties,
                    // and any other value gives a fresh empty object.
                    device.CustomProperties = line.Value switch
                    {
                        "null" => null,
                        null => null,
                        _ => new CustomProperties()
                    };
                }
            }
        }

        /// <summary>
        /// Single-device form: every matching channel line is treated as belonging to the given
        /// device, whatever device index appears in the path. Channels are keyed only by channel
        /// index.
        /// </summary>
        private static void MapResponseToChannels(IDictionary<string, string> response, Dictionary<string, Channel> channels, DeviceChannel device)
        {
            foreach (var line in response)
            {
                var matches = RegexApplicationChannelPath.Matches(line.Key);
                var match = matches.FirstOrDefault();
                if (match == null) continue;

                var applicationIndex = match.Groups["applicationindex"].Value;
                var deviceIndex = match.Groups["deviceindex"].Value;
                var channelIndex = match.Groups["channelindex"].Value;
                var propertyName = match.Groups["propertyname"].Value;

                // Channels here are keyed by the channel index from the path.
                var channel = channels.GetValueOrDefault(channelIndex);
                if (channel == null)
                {
                    // The device's Address is copied into the new Channel when it is created, so
                    // the device's Address must already be set before this method runs.
                    channel = new Channel(device.Address);
                    channels[channelIndex] = channel;
                }

                if (propertyName == "Address")
                {
                    channel.Address = Convert.ToInt32(line.Value);
                }
                else if (propertyName == "TagName")
                {
                    channel.Name = line.Value;
                }
                else if (propertyName == "CustomProperties")
                {
                    // Only three property names change the channel; any others leave it as
                    // created.
                    channel.CustomProperties = line.Value switch
                    {
                        "null" => null,
                        null => null,
                        _ => new CustomProperties()
                    };
                }
            }
        }

        /// <summary>
        /// Multi-device form: channels are grouped first by device index and then by channel index.
        /// For example, device "3" and channel "1" are stored at channels["3"]["1"].
        /// </summary>
        private static void MapResponseToChannels(IDictionary<string, string> response, Dictionary<string, Dictionary<string, Channel>> channels, Dictionary<string, DeviceChannel> devicechannels)
        {
            foreach (var line in response)
            {
                var matches = RegexApplicationChannelPath.Matches(line.Key);
                var match = matches.FirstOrDefault();
                if (match == null) continue;

                var applicationIndex = match.Groups["applicationindex"].Value;
                var deviceIndex = match.Groups["deviceindex"].Value;
                var channelIndex = match.Groups["channelindex"].Value;
                var propertyName = match.Groups["propertyname"].Value;

                // Null-conditional access lets a missing device bucket or a missing channel both
                // fall through to creation below.
                var channel = channels.GetValueOrDefault(deviceIndex)?.GetValueOrDefault(channelIndex);
                if (channel == null)
                {
                    // This indexer throws KeyNotFoundException if the device index was never added
                    // by MapResponseToDeviceChannels, so that pass must run first over the same
                    // response.
                    var device = devicechannels[deviceIndex];
                    channel = new Channel(device.Address);
                    // The inner dictionary for a device is created once, when its first channel
                    // appears, and is reused for that device's later channels.
                    if (!channels.ContainsKey(deviceIndex))
                    {
                        channels[deviceIndex] = new Dictionary<string, Channel>();
                    }
                    channels[deviceIndex][channelIndex] = channel;
                }

                if (propertyName == "Address")
                {
                    channel.Address = Convert.ToInt32(line.Value);
                }
                else if (propertyName == "TagName")
                {
                    channel.Name = line.Value;
                }
                else if (propertyName == "CustomProperties")
                {
                    channel.CustomProperties = line.Value switch
                    {
                        "null" => null,
                        null => null,
                        _ => new CustomProperties()
                    };
                }
            }
        }

        /// <summary>
        /// Subchannels are nested three deep, by device, channel and subchannel index. Each new
        /// SubChannel takes the Address values of its parent device and channel, so both the device
        /// and the channel passes must already have filled their dictionaries.
        /// </summary>
        private static void MapResponseToSubChannels(IDictionary<string, string> response, Dictionary<string, Dictionary<string, Dictionary<string, SubChannel>>> subchannels, Dictionary<string, Dictionary<string, Channel>> channels, Dictionary<string, DeviceChannel> devicechannels)
        {
            foreach (var line in response)
            {
                var matches = RegexApplicationSubChannelPath.Matches(line.Key);
                var match = matches.FirstOrDefault();
                if (match == null) continue;

                var applicationIndex = match.Groups["applicationindex"].Value;
                var deviceIndex = match.Groups["deviceindex"].Value;
                var channelIndex = match.Groups["channelindex"].Value;
                var subchannelIndex = match.Groups["subchannelindex"].Value;
                var propertyName = match.Groups["propertyname"].Value;

                // The chained lookups return null if any of the three levels is missing, which
                // sends the line to the creation branch.
                var subchannel = subchannels.GetValueOrDefault(deviceIndex)?.GetValueOrDefault(channelIndex)?.GetValueOrDefault(subchannelIndex);
                if (subchannel == null)
                {
                    // Both indexers throw KeyNotFoundException if the parent device or channel was
                    // not mapped earlier. The addresses copied here are the values current at this
                    // moment, so later changes to the parent are not reflected.
                    subchannel = new SubChannel(devicechannels[deviceIndex].Address, channels[deviceIndex][channelIndex].Address);
                    // The two inner levels are created only when absent. For example, the first
                    // subchannel line for device "2" and channel "0" creates subchannels["2"] and
                    // subchannels["2"]["0"] before storing the new subchannel.
                    if (!subchannels.ContainsKey(deviceIndex))
                    {
                        subchannels[deviceIndex] = new Dictionary<string, Dictionary<string, SubChannel>>();
                    }
                    if (!subchannels[deviceIndex].ContainsKey(channelIndex))
                    {
                        subchannels[deviceIndex][channelIndex] = new Dictionary<string, SubChannel>();
                    }
                    subchannels[deviceIndex][channelIndex][subchannelIndex] = subchannel;
                }

                if (propertyName == "Address")
                {
                    subchannel.Address = Convert.ToInt32(line.Value);
                }
                else if (propertyName == "TagName")
                {
                    subchannel.Name = line.Value;
                }
                else if (propertyName == "CustomProperties")
                {
                    // As with the other mappers, a literal "null" or a null reference clears
                    // CustomProperties, and any other value creates a new empty instance.
                    subchannel.CustomProperties = line.Value switch
                    {
                        "null" => null,
                        null => null,
                        _ => new CustomProperties()
                    };
                }
            }
        }
    }
}
