/*
 * Loads the device, channel and subchannel tree and the group list for one application on one
 * network from the project database through CGate, and hands each result to the matching
 * application object. Both loaders follow the same path: check arguments, check the connection,
 * return early if no project is open, then run DBGetArray queries. Each response is mapped into
 * dictionaries keyed by device, channel, subchannel or group number as strings. Custom properties
 * are queried per item only when the mapped item already has a CustomProperties object. Otherwise
 * an empty one is attached and that query is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Services
{
    public partial class NetworkService : BaseDataService, INetworkService
    {
        /// <summary>
        /// Queries go from coarse to fine: devices first, then all channels only if some device
        /// Address is not 255, then all subchannels only if any channels were mapped. After that,
        /// one custom-property query runs per subchannel, per channel and per device.
        /// </summary>
        public async Task LoadDeviceChannelsForApplicationAsync(int networkaddress, int applicationaddress)
        {
            Log.Trace("Entered LoadDeviceChannelsForApplicationAsync");

            // These checks sit outside the try, so an invalid argument throws
            // ArgumentOutOfRangeException without the exit trace being logged. For example, 255 or
            // -1 is rejected.
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new ArgumentOutOfRangeException("networkaddress", networkaddress,
                    $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            // The application address must be one of the values in
            // APPLICATIONS_DEVICE_CHANNEL_STRUCTURES, and the error message lists them joined with
            // " or ".
            if (!CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress))
            {
                throw new ArgumentOutOfRangeException("applicationaddress", applicationaddress,
                    $"applicationaddress should be either " + string.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES));
            }

            try
            {
                CheckCGateConnection();

                // If the project was closed while this load was pending, return without touching
                // any application; the finally block still logs the exit.
                if (projectservice.CurrentProject == null)
                {
                    Log.Trace(
                        $"It is not necessary to load sub-items for the Device as user decided to close the project");
                    return;
                }

                //device
                var deviceResponse = await CGate
                    .SendDBGetArrayCommandAsync(
                        $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device");

                // Keyed by device number; the same keys are used later to look up that device's
                // channels, subchannels and custom properties.
                var devicechannels = new Dictionary<string, DeviceChannel>();
                MapResponseToDeviceChannels(deviceResponse, devicechannels, Log);

                // With no devices, or only devices whose Address is 255, every further query is
                // skipped. The dictionary, possibly empty, is still passed to
                // SetLoadedDeviceChannels below.
                if (devicechannels.Any(x => x.Value.Address != 255))
                {
                    //channels
                    var channelResponse = await CGate
                        .SendDBGetArrayCommandAsync(
                            $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device/Channel");

                    // Two levels: device number, then channel number.
                    var channels = new Dictionary<string, Dictionary<string, Channel>>();
                    MapResponseToChannels(channelResponse, channels, devicechannels);

                    if (channels.Any())
                    {
                        //subchannels
                        var subchannelResponse = await CGate
                            .SendDBGetArrayCommandAsync(
                                $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device/Channel/SubChannel");

                        var subchannels =
                            new Dictionary<string, Dictionary<string, Dictionary<string, SubChannel>>>();
                        // Three levels: device, channel, subchannel number. The mapper also
                        // receives the channel and device maps built above.
                        MapResponseToSubChannels(subchannelResponse, subchannels, channels, devicechannels);

                        // One dictionary is shared by every channel in every device, and each
                        // channel's response is passed into it. Results are read back by device
                        // and channel number, so each channel picks its own entries.
                        var customChannelProperties =
                            new Dictionary<string, Dictionary<string, Dictionary<string, CustomProperty>>>();

                        foreach (var (devicenumber, devicechannel) in devicechannels)
                        {
                            if (channels.TryGetValue(devicenumber, out var channelslist))
                            {
                                foreach (var (channelnumber, channel) in channelslist)
                                {
                                    // A channel with no subchannel entry skips straight to its own
                                    // custom properties.
                                    if (subchannels.TryGetValue(devicenumber, out var subchannelList))
                                    {
                                        if (subchannelList.TryGetValue(channelnumber, out var channelsubchannels))
                                        {
                                            foreach (var (subChannelNumber, subChannel) in channelsubchannels)
                                            {
                                                // A subchannel without CustomProperties gets an
                                                // empty set, and continue skips only this
                                                // subchannel's property query.
                                                if (subChannel.CustomProperties == null)
                                                {
                                                    subChannel.CustomProperties = new CustomProperties();
                                                    continue;
                                                }

                                                // This is one round trip per subchannel that has
                                                // properties, so the query count grows with the size
                                                // of the tree.
                                                var subChPropertyResponse = await CGate
                                                    .SendDBGetArrayCommandAsync(
                                                        $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[{devicenumber}]/Channel[{channelnumber}]/SubChannel[{subChannelNumber}]/CustomProperties/CustomProperty");
                                                
                                                // Unlike the channel map, this dictionary is fresh
                                                // per subchannel, so only this response feeds this
                                                // subchannel.
                                                var customSubChannels = new Dictionary<string, CustomProperty>();
                                                MapResponseToSubChannelCustomProperties(subChPropertyResponse,
                                                    customSubChannels);
                                                subChannel.CustomProperties.UpdateCustomproperties(customSubChannels.Values);
                                            }

                                            // Subchannels are applied to the channel after all
                                            // their properties are filled in, using
                                            // SubChannelCoreEqualityComparer to match existing
                                            // items.
                                            channel.UpdateSubChannels(channelsubchannels.Values, new SubChannelCoreEqualityComparer());
                                        }
                                    }

                                    // The continue here skips only the channel property query.
                                    // Subchannels were already applied above, so they are kept.
                                    if (channel.CustomProperties == null)
                                    {
                                        channel.CustomProperties = new CustomProperties();
                                        continue;
                                    }

                                    //CustomChannelProperties
                                    var customChannelPropertyResponse = await CGate
                                        .SendDBGetArrayCommandAsync(
                                            $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[{devicenumber}]/Channel[{channelnumber}]/CustomProperties/CustomProperty");
                                    MapResponseToCustomDeviceChannels(customChannelPropertyResponse, customChannelProperties);

                                    // Properties are applied only when the response produced an
                                    // entry for this exact device and channel.
                                    if (customChannelProperties.TryGetValue(devicenumber, out var deviceChannelProperties))
                                    {
                                        if (deviceChannelProperties.TryGetValue(channelnumber, out var channelProperties))
                                        {
                                            channel.CustomProperties.UpdateCustomproperties(
                                                channelProperties.Values);
                                        }
                                    }
                                }

                                // Only devices that had channels reach this update; other devices
                                // keep their existing channel list.
                                devicechannel.UpdateChannels(channelslist.Values, new ChannelCoreEqualityComparer());
                            }

                            // This runs for every device, with or without channels. The continue
                            // skips only this device's property query.
                            if (devicechannel.CustomProperties == null)
                            {
                                devicechannel.CustomProperties = new CustomProperties();
                                continue;
                            }

                            //CustomDeviceProperties
                            var customDeviceProperties =
                                new Dictionary<string, Dictionary<string, CustomProperty>>();

                            var customDevicePropertyResponse = await CGate
                                .SendDBGetArrayCommandAsync(
                                    $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[{devicenumber}]/CustomProperties/CustomProperty");
                            // An empty response skips mapping and leaves the device's
                            // CustomProperties unchanged.
                            if (customDevicePropertyResponse.Any())
                            {
                                MapResponseToCustomDevices(customDevicePropertyResponse, customDeviceProperties);
                                if (customDeviceProperties.TryGetValue(devicenumber, out var deviceProperties))
                                {
                                    devicechannel.CustomProperties.UpdateCustomproperties(deviceProperties.Values);
                                }
                            }
                        }
                    }
                }

                // If no application object matches the addresses, the loaded data is dropped
                // without error.
                var app = LookupApplication(networkaddress, applicationaddress);

                if (app != null)
                {
                    // The update runs on the dispatcher scheduler and is awaited, so the task
                    // finishes only after SetLoadedDeviceChannels has run.
                    await Observable.Start(() => { app.SetLoadedDeviceChannels(devicechannels.Values); },
                        schedulerservice.Dispatcher);
                }
            }
            finally
            {
                // This runs on every exit from the try, including the early return and any
                // exception from CGate or the mappers.
                Log.Trace("Exited LoadDeviceChannelsForApplicationAsync");
            }
        }
        
        /// <summary>
        /// Same pattern as the device loader, but only the network range is checked. Any
        /// application address is passed straight into the query path.
        /// </summary>
        public async Task LoadGroupsForApplicationAsync(int networkaddress, int applicationaddress)
        {
            Log.Trace("Entered LoadGroupsForApplicationAsync");

            // This also sits outside the try: an out-of-range network address throws before any
            // trace of exit.
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new ArgumentOutOfRangeException("networkaddress", networkaddress,
                    $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            try
            {
                CheckCGateConnection();

                if (projectservice.CurrentProject == null)
                {
                    Log.Trace(
                        $"It is not necessary to load groups for the application as user decided to close the project");
                    return;
                }

                // A single query returns every group of the application; property queries follow
                // per group.
                var groupResponse = await CGate
                    .SendDBGetArrayCommandAsync(
                        $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group");
                
                var groups = new Dictionary<string, Group>();
                MapResponseToGroups(groupResponse, groups);

                // With no groups the loop is skipped, but SetLoadedGroups is still called with an
                // empty collection.
                if (groups.Any())
                {
                    // Shared by all groups; each group's response is passed into it and read back
                    // by group address.
                    var customGroupProperties =
                        new Dictionary<string, Dictionary<string, CustomProperty>>();

                    foreach (var (groupaddr, theGroup) in groups)
                    {
                        // A group without CustomProperties gets an empty set and no property
                        // query.
                        if (theGroup.CustomProperties == null)
                        {
                            theGroup.CustomProperties = new CustomProperties();
                            continue;
                        }

                        // One round trip per group that already has a CustomProperties object.
                        var customGroupPropertyResponse = await CGate
                            .SendDBGetArrayCommandAsync(
                                $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group[{groupaddr}]/CustomProperties/CustomProperty");
                        MapResponseToCustomGroups(customGroupPropertyResponse, customGroupProperties);

                        // Properties are applied only when the mapped response contains this
                        // group's address.
                        if (customGroupProperties.TryGetValue(groupaddr, out var properties))
                        {
                            theGroup.CustomProperties.UpdateCustomproperties(properties.Values);
                        }
                    }
                }

                var app = LookupApplication(networkaddress, applicationaddress);

                if (app != null)
                {
                    // Groups are applied on the dispatcher scheduler, and the method waits for
                    // that to finish.
                    await Observable.Start(() => { app.SetLoadedGroups(groups.Values); }, schedulerservice.Dispatcher);
                }
            }
            finally
            {
                // Logged on normal completion, on the early return and on exceptions inside the
                // try.
                Log.Trace("Exited LoadGroupsForApplicationAsync");
            }
        }
    }
}
