using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using Flurl.Http;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Group = IxneNor.CBus.Models.Group;

namespace IxneNor.CBus.Commission.Services
{
    public partial class NetworkService : BaseDataService, INetworkService
    {
        /// <summary>
        /// Each pattern is anchored at both ends and captures the bracketed indices as decimal
        /// text. The final property group is greedy, so it can hold further slashes. The parent
        /// indices are later compared with int.ToString() text, so an index written with a leading
        /// zero, such as "04", never equals "4".
        /// </summary>
        private static readonly Regex RegexNetworkPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationGroupPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/Group[[](?<groupindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationGroupLevelPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/Group[[](?<groupindex>\\d+)[]]/Level[[](?<levelindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationDevicePath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/Device[[](?<deviceindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationChannelPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/Device[[](?<deviceindex>\\d+)[]]/Channel[[](?<channelindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationSubChannelPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/Device[[](?<deviceindex>\\d+)[]]/Channel[[](?<channelindex>\\d+)[]]/SubChannel[[](?<subchannelindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplication_GPPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/APP_GP[[](?<deviceindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);            //"APP_GP[11]/SubGroup"
        private static readonly Regex RegexApplication_GP_SUBGPPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/APP_GP[[](?<deviceindex>\\d+)[]]/APP_GP_SUBGP[[](?<channelindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationAPP_GP_SUBGP_LVPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/APP_GP[[](?<deviceindex>\\d+)[]]/APP_GP_SUBGP[[](?<channelindex>\\d+)[]]/APP_GP_SUBGP_LV[[](?<subchannelindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationCustomGroupPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/Group[[](?<groupindex>\\d+)[]]/CustomProperties/CustomProperty[[](?<customindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationCustomDevicePath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/Device[[](?<deviceindex>\\d+)[]]/CustomProperties/CustomProperty[[](?<customindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationCustomChannelPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/Device[[](?<deviceindex>\\d+)[]]/Channel[[](?<channelindex>\\d+)[]]/CustomProperties/CustomProperty[[](?<customindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexApplicationCustomSubChannelPath = new("^Project/Network[[](?<networkindex>\\d+)[]]/Application[[](?<applicationindex>\\d+)[]]/Device[[](?<deviceindex>\\d+)[]]/Channel[[](?<channelindex>\\d+)[]]/SubChannel[[](?<subchannelindex>\\d+)[]]/CustomProperties/CustomProperty[[](?<customindex>\\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);
        private static readonly Regex RegexBridgedInterfacePath = new("^(?<nearsidenetwork>\\d+)/p/(?<farsidenetwork>\\d+)$", RegexOptions.Compiled);

        private class NetListNetworkData
        {
            public int NetworkAddress { get; set; }
            public string State { get; set; }
            public string InterfaceState { get; set; }
        }

        /// <summary>
        /// Reads every application of the project in one GET. It builds a map from network index to
        /// application index to Application, then applies each network's set to the cached network
        /// model.
        /// </summary>
        private async Task _LoadApplicationsAsync()
        {
            Log.Trace("Entered LoadApplicationsAsync");
            try
            {
                CheckCGateConnection();

                // The keys are the network indices as text, matching the networkindex capture. The
                // values are the int keys of networkscache.
                var networkaddresses = await _LoadNetworkAddresses(ProjectName);
                var applicationsbynetwork = new Dictionary<string, Dictionary<string, Application>>();

                // HACK
                // Load application settings
                // For performance issues use one XML for all network applications
                // //127.0.0.1/Project/Network/Application

                var applicationdb = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network/Application");
                // Keys are processed in the order the database returns them. When a property
                // appears more than once for the same path, the last one wins.
                foreach (var setting in applicationdb)
                {
                    // The property group can span slashes, so keys for groups, devices, channels
                    // and custom properties under an application also match here. Their property
                    // name then reads like "Group[3]/Address". Such keys create the application
                    // entry but set none of its fields, so every application index with any key at
                    // all gets an Application object.
                    var matches = RegexApplicationPath.Matches(setting.Key);

                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string networkindex = match.Groups["networkindex"].Value;
                        string applicationindex = match.Groups["applicationindex"].Value;
                        string propertyname = match.Groups["propertyname"].Value;

                        var apps = applicationsbynetwork.GetValueOrDefault(networkindex);
                        if (apps == null)
                        {
                            apps = new Dictionary<string, Application>();
                            applicationsbynetwork.Add(networkindex, apps);
                        }

                        var app = apps.GetValueOrDefault(applicationindex);
                        if (app == null)
                        {
                            app = new Application();
                            apps.Add(applicationindex, app);
                        }

                        if (propertyname == "Address")
                        {
                            // Convert.ToInt32 returns 0 for a null value and throws on text that
                            // is not numeric or is out of range. The exception is not caught here
                            // and leaves the method after the trace in finally.
                            app.Address = Convert.ToInt32(setting.Value);
                        }
                        else if (propertyname == "TagName")
                        {
                            app.Name = setting.Value;
                        }
                        else if (propertyname == "Description")
                        {
                            // Only this loader maps both a null value and the literal text "null"
                            // to an empty string. The group, level, device, channel and
                            // sub-channel loaders map only "null", so a null description stays
                            // null there.
                            app.Description = setting.Value switch
                            {
                                null => string.Empty,
                                "null" => string.Empty,
                                _ => setting.Value,
                            };

                        }

                    }
                }

                var equalitycomparer = new ApplicationCoreEqualityComparer();

                foreach (var networkaddress in networkaddresses)
                {
                    var networkaddressstring = networkaddress.Key;
                    var networkaddressint = networkaddress.Value;


                    // Networks that appear in the address list but are missing from the cache, or
                    // are cached as null, are skipped. Any applications read for them are
                    // discarded.
                    var network = networkscache.Lookup(networkaddressint);

                    if (network.HasValue && network.Value != null)
                    {
                        var applications = applicationsbynetwork.GetValueOrDefault(networkaddressstring);

                        // The model change is run on the dispatcher scheduler, so the bound
                        // collections only change on the UI thread. Awaiting it means the next
                        // network is applied only after this one has finished.
                        await Observable.Start(() =>
                        {
                            if (applications != null)
                            {
                                network.Value.UpdateApplications(applications.Values, equalitycomparer);
                            }
                            else
                            {
                                // A cached network with no application keys is given an empty set
                                // rather than being left unchanged. This call passes no equality
                                // comparer.
                                network.Value.UpdateApplications(Array.Empty<Application>());

                            }
                        }, schedulerservice.Dispatcher);
                    }



                }

            }
            finally
            {
                Log.Trace("Exited LoadApplicationsAsync");
            }
        }

        /// <summary>
        /// Loads the groups of one application on one network. Like the other loaders, it fetches
        /// the whole application tree again and filters it down by path indices.
        /// </summary>
        private async Task _LoadGroupsAsync(int networkindex, Application app)
        {
            try
            {
                Log.Trace($"Entered LoadGroupsAsync {networkindex}, {app.Address}");


                // HACK combine into one GET
                // e.g GET GET //127.0.0.1/Project/Network[4]/Application

                var groupdb = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network/Application");

                var groups = new Dictionary<string, Group>();

                foreach (var setting in groupdb)
                {
                    // Level and custom-property keys under a group also match this pattern, with a
                    // property name such as "Level[0]/Address". They create the group entry
                    // without setting any of its fields.
                    var matches = RegexApplicationGroupPath.Matches(setting.Key);

                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string networkindexmatch = match.Groups["networkindex"].Value;
                        if (networkindexmatch == networkindex.ToString())
                        {
                            string applicationindex = match.Groups["applicationindex"].Value;
                            // The bracketed index in the key is compared as text with app.Address.
                            // This relies on each application's path index being equal to its
                            // Address value. If the two differ, none of that application's groups
                            // are found.
                            if (applicationindex == app.Address.ToString())
                            {
                                string groupindex = match.Groups["groupindex"].Value;
                                string propertyname = match.Groups["propertyname"].Value;

                                var group = groups.GetValueOrDefault(groupindex);
                                if (group == null)
                                {
                                    group = new Group();
                                    groups.Add(groupindex, group);
                                }

                                // Address and GroupAddress both write group.Address, and TagName
                                // and GrpTagName both write group.Name. When both keys of a pair
                                // exist, whichever comes later in the returned data wins.
                                if (propertyname == "Address")
                                {
                                    group.Address = Convert.ToInt32(setting.Value);
                                }
                                else if (propertyname == "GroupAddress")
                                {
                                    group.Address = Convert.ToInt32(setting.Value);
                                }
                                else if (propertyname == "TagName")
                                {
                                    group.Name = setting.Value;
                                }
                                else if (propertyname == "GrpTagName")
                                {
                                    group.Name = setting.Value;
                                }
                                else if (propertyname == "Description")
                                {
                                    group.Description = setting.Value switch
                                    {
                                        "null" => string.Empty,
                                        _ => setting.Value,
                                    };
                                }
                            }
                        }
                    }
                }

                // The whole group set is handed over in a single update on the dispatcher, which
                // is then awaited.
                await Observable.Start(() =>
                {
                    app.UpdateGroups(groups.Values, new GroupCoreEqualityComparer());
                }, schedulerservice.Dispatcher);
            }
            finally
            {
                Log.Trace($"Exited LoadGroupsAsync {networkindex}, {app.Address}");
            }
        }

        /// <summary>
        /// Loads the levels of one group. The group is matched by comparing its Address, as text,
        /// with the group index in the path.
        /// </summary>
        private async Task _LoadLevelsAsync(int networkindex, Application app, Group group)
        {
            try
            {
                Log.Trace($"Entered LoadLevelsAsync {networkindex}, {app.Address}, {group.Address}");

                // HACK combine into one GET
                // e.g GET //127.0.0.1/Project/Network[4]/Application[4]/Group

                var leveldb = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network/Application");

                var levels = new Dictionary<string, Level>();

                foreach (var setting in leveldb)
                {
                    var matches = RegexApplicationGroupLevelPath.Matches(setting.Key);

                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string networkindexmatch = match.Groups["networkindex"].Value;
                        if (networkindexmatch == networkindex.ToString())
                        {
                            string applicationindex = match.Groups["applicationindex"].Value;
                            if (applicationindex == app.Address.ToString())
                            {
                                string groupindex = match.Groups["groupindex"].Value;
                                if (groupindex == group.Address.ToString())
                                {
                                    string levelindex = match.Groups["levelindex"].Value;
                                    string propertyname = match.Groups["propertyname"].Value;

                                    var level = levels.GetValueOrDefault(levelindex);
                                    if (level == null)
                                    {
                                        level = new Level();
                                        levels.Add(levelindex, level);
                                    }

                                    // Address and ControlGroup both write level.Address, and
                                    // TagName and LvlTagName both write level.Name. The later key
                                    // in the returned data wins.
                                    if (propertyname == "Address")
                                    {
                                        level.Address = Convert.ToInt32(setting.Value);
                                    }
                                    else if (propertyname == "ControlGroup")
                                    {
                                        level.Address = Convert.ToInt32(setting.Value);
                                    }
                                    else if (propertyname == "TagName")
                                    {
                                        level.Name = setting.Value;
                                    }
                                    else if (propertyname == "LvlTagName")
                                    {
                                        level.Name = setting.Value;
                                    }
                                    else if (propertyname == "Description")
                                    {
                                        level.Description = setting.Value switch
                                        {
                                            "null" => string.Empty,
                                            _ => setting.Value,
                                        };
                                    }
                                }
                            }
                        }
                    }
                }

                await Observable.Start(() =>
                {
                    group.UpdateLevels(levels.Values, new LevelCoreEqualityComparer());
                }, schedulerservice.Dispatcher);

            }
            finally
            {
                Log.Trace($"Exited LoadLevelsAsync {networkindex}, {app.Address}, {group.Address}");
            }
        }

        // Called nowhere; from another version of NetworkService (needs members that no part holds).
#if OTHER_VERSION
        /// <summary>
        /// Loads the devices of one application and hands them to the application model in one
        /// update.
        /// </summary>
        private async Task _LoadDevicesAsync(int networkindex, Application app)
        {
            try
            {
                Log.Trace($"Entered LoadDevicesAsync {networkindex}, {app.Address}");

                // This is set on the application before the device fetch, so it is in place even
                // when the fetch or parsing throws.
                app.IsUsingDefaultCustomProperties = IsProjectUsingDefaultCustomProperties;


                // HACK combine into one GET
                // e.g GET //127.0.0.1/Project/Network[4]/Application[4]/APP_GP/DA

                var devicedb = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network/Application");

                var devicechannels = new Dictionary<string, DeviceChannel>();

                foreach (var setting in devicedb)
                {
                    // Channel, sub-channel and custom-property keys under a device also match
                    // here. So every device index with any key gets an entry, even one with no
                    // Address key of its own.
                    var matches = RegexApplicationDevicePath.Matches(setting.Key);

                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string networkindexmatch = match.Groups["networkindex"].Value;
                        if (networkindexmatch == networkindex.ToString())
                        {
                            string applicationindex = match.Groups["applicationindex"].Value;
                            if (applicationindex == app.Address.ToString())
                            {
                                string deviceindex = match.Groups["deviceindex"].Value;
                                string propertyname = match.Groups["propertyname"].Value;

                                var devicechannel = devicechannels.GetValueOrDefault(deviceindex);

                                if (devicechannel == null)
                                {
                                    devicechannel = new DeviceChannel();
                                    devicechannels.Add(deviceindex, devicechannel);
                                }

                                if (propertyname == "Address")
                                {
                                    devicechannel.Address = Convert.ToInt32(setting.Value);
                                }
                                else if (propertyname == "Name")
                                {
                                    devicechannel.Name = setting.Value;
                                }
                                else if (propertyname == "Description")
                                {
                                    devicechannel.Description = setting.Value switch
                                    {
                                        "null" => string.Empty,
                                        _ => setting.Value,
                                    };
                                }
                            }
                        }
                    }
                }

                // The project file has a placeholder device at address 255

                // While its possible for users to add a valid device at this address

                devicechannels = new Dictionary<string, DeviceChannel>(devicechannels.Where(x => x.Value.Address != 255));

                await Observable.Start(() =>
                {
                    app.UpdateDeviceChannels(devicechannels.Values, new DeviceChannelDepthEqualityComparer());

                }, schedulerservice.Dispatcher);
            }
            finally
            {
                Log.Trace($"Exited LoadDevicesAsync {networkindex}, {app.Address}");
            }
        }
#endif

        // Called nowhere; from another version of NetworkService (needs members that no part holds).
#if OTHER_VERSION
        /// <summary>
        /// Loads the channels of one device, applies them on the dispatcher, and only then loads
        /// each channel's sub-channels and custom properties. Those children therefore attach to
        /// channel objects that have already been handed to the model.
        /// </summary>
        private async Task _LoadChannelsAsync(int networkindex, Application app, DeviceChannel lookupdevice)
        {
            try
            {
                Log.Trace($"Entered LoadChannels {networkindex}, {app.Address}, {lookupdevice.Address}");

                // HACK combine into one GET
                // e.g GET //127.0.0.1/Project/Network[4]/Application[4]/APP_GP[102]

                var devicedb = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network/Application");

                var channels = new Dictionary<string, Channel>();

                foreach (var setting in devicedb)
                {
                    // Sub-channel and custom-property keys under a channel also match here, and
                    // they create the channel entry without setting its fields.
                    var matches = RegexApplicationChannelPath.Matches(setting.Key);

                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string networkindexmatch = match.Groups["networkindex"].Value;
                        if (networkindexmatch == networkindex.ToString())
                        {
                            string applicationindex = match.Groups["applicationindex"].Value;
                            if (applicationindex == app.Address.ToString())
                            {
                                string deviceindex = match.Groups["deviceindex"].Value;
                                if (deviceindex == lookupdevice.Address.ToString())
                                {
                                    string channelindex = match.Groups["channelindex"].Value;
                                    string propertyname = match.Groups["propertyname"].Value;

                                    var channel = channels.GetValueOrDefault(channelindex);

                                    if (channel == null)
                                    {
                                        channel = new Channel();
                                        channels.Add(channelindex, channel);
                                    }

                                    if (propertyname == "Address")
                                    {
                                        channel.Address = Convert.ToInt32(setting.Value);
                                    }
                                    else if (propertyname == "TagName")
                                    {
                                        channel.Name = setting.Value;
                                    }
                                    else if (propertyname == "Description")
                                    {
                                        channel.Description = setting.Value switch
                                        {
                                            "null" => string.Empty,
                                            _ => setting.Value,
                                        };
                                    }
                                    else if (propertyname == "NuOfSubChannels")
                                    {
                                        int numberofsubchannels = Convert.ToInt32(setting.Value);
                                        channel.UnitAddress = numberofsubchannels;
                                    }
                                }
                            }
                        }
                    }
                }

                await Observable.Start(() =>
                {
                    lookupdevice.UpdateChannels(channels.Values, new ChannelCoreEqualityComparer());

                }, schedulerservice.Dispatcher);

                // The children are loaded one channel at a time. Each step does its own full
                // fetch, so a device with 8 channels costs 1 + 8×2 = 17 fetches, plus one more for
                // every sub-channel found.
                foreach (var channel in channels.Values)
                {
                    await LoadSubchannelsAsync(networkindex, app, lookupdevice, channel);

                    await LoadCustomPropertiesForChannelAsync(networkindex, app, lookupdevice, channel);
                }
            }
            finally
            {
                Log.Trace($"Exited LoadChannels {networkindex}, {app.Address}, {lookupdevice.Address}");
            }
        }
#endif

        // Called nowhere; from another version of NetworkService (needs members that no part holds).
#if OTHER_VERSION
        /// <summary>
        /// Loads the sub-channels of one channel and then reads the switch state of each one.
        /// </summary>
        private async Task _LoadSubchannelsAsync(int networkindex, Application app, DeviceChannel lookupdevice, Channel channel)
        {
            try
            {
                Log.Trace($"Entered LoadSubchannels {networkindex}, {app.Address}, {lookupdevice.Address}, {channel.Address}");

                // HACK combine into one GET
                // e.g GET //127.0.0.1/Project/Network[4]/Application[4]/APP_GP[102]/CIB_LOCAL_DA_IO[236]

                var devicedb = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network/Application");

                var subchannels = new Dictionary<string, SubChannel>();

                foreach (var setting in devicedb)
                {
                    var matches = RegexApplicationSubChannelPath.Matches(setting.Key);

                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string networkindexmatch = match.Groups["networkindex"].Value;
                        if (networkindexmatch == networkindex.ToString())
                        {
                            string applicationindex = match.Groups["applicationindex"].Value;
                            if (applicationindex == app.Address.ToString())
                            {
                                string deviceindex = match.Groups["deviceindex"].Value;
                                if (deviceindex == lookupdevice.Address.ToString())
                                {
                                    string channelindex = match.Groups["channelindex"].Value;
                                    // The parent check uses channel.Address. A channel's Address
                                    // comes from its own Address key, so a channel whose Address
                                    // differs from its path index finds no sub-channels.
                                    if (channelindex == channel.Address.ToString())
                                    {
                                        string subchannelindex = match.Groups["subchannelindex"].Value;
                                        string propertyname = match.Groups["propertyname"].Value;

                                        var subchannel = subchannels.GetValueOrDefault(subchannelindex);
                                        if (subchannel == null)
                                        {
                                            subchannel = new SubChannel();
                                            subchannels.Add(subchannelindex, subchannel);
                                        }



                                        if (propertyname == "Address")
                                        {
                                            subchannel.Address = Convert.ToInt32(setting.Value);
                                        }
                                        else if (propertyname == "TagName")
                                        {
                                            subchannel.Name = setting.Value;
                                        }
                                        else if (propertyname == "Description")
                                        {
                                            subchannel.Description = setting.Value switch
                                            {
                                                "null" => string.Empty,
                                                _ => setting.Value,
                                            };
                                        }
                                        else if (propertyname == "CternalChannelAddress")
                                        {
                                            // CternalChannelAddress writes the same Address as the
                                            // Address key, and the later key wins. The dictionary
                                            // stays keyed by the path index whatever Address ends
                                            // up holding.
                                            subchannel.Address = Convert.ToInt32(setting.Value);
                                        }
                                        else if (propertyname == "CternalModuleAddress")
                                        {
                                            subchannel.UnitAddress = Convert.ToInt32(setting.Value);
                                        }
                                        else if (propertyname == "InitialDisplayType")
                                        {
                                            // Codes that are not listed, such as "4", and a null
                                            // value, all become UNKNOWN.
                                            subchannel.SubChannelDisplayType = setting.Value switch
                                            {
                                                "1" => DisplayType.ONOFF,
                                                "2" => DisplayType.PERCENTAGE,
                                                "3" => DisplayType.BLIND,
                                                "5" => DisplayType.VOLTAGE,
                                                "6" => DisplayType.CT,
                                                "7" => DisplayType.RGB,
                                                "8" => DisplayType.DIGITIAL,
                                                "9" => DisplayType.FAN,
                                                "10" => DisplayType.HEAT,
                                                "11" => DisplayType.RELAY,
                                                "12" => DisplayType.SCHEDULE,
                                                "13" => DisplayType.REMOTE,
                                                "14" => DisplayType.ENABLE,
                                                "15" => DisplayType.TRIGGER,
                                                "16" => DisplayType.SLIDER,
                                                "255" => DisplayType.UNUSED,
                                                var dt => DisplayType.UNKNOWN,

                                            };
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                await Observable.Start(() =>
                {
                    channel.UpdateSubchannels(subchannels.Values, new SubChannelCoreEqualityComparer());

                }, schedulerservice.Dispatcher);


                // Each sub-channel's state read is a separate full fetch, done one after another.
                foreach (var sc in subchannels.Values)
                {
                    await LoadPropertiesForSubchannelAsync(networkindex, app, lookupdevice, channel, sc);
                }
            }
            finally
            {
                Log.Trace($"Exited LoadSubchannels {networkindex}, {app.Address}, {lookupdevice.Address}, {channel.Address}");
            }
        }
#endif


        // Called nowhere; from another version of NetworkService (needs members that no part holds).
#if OTHER_VERSION
        /// <summary>
        /// Reads the key/value custom properties of one channel, collapsing entries that share a
        /// key.
        /// </summary>
        private async Task _LoadCustomPropertiesForChannelAsync(int networkindex, Application app, DeviceChannel lookupdevice, Channel lookupchannel)
        {
            try
            {
                Log.Trace($"Entered LoadCustomPropertiesForChannelAsync {networkindex}, {app.Address}, {lookupdevice.Address}, {lookupchannel.Address}");

                // HACK combine into one GET
                // e.g GET //127.0.0.1/Project/Network[4]/Application[4]/APP_GP[102]/CIB_LOCAL_DA_IO[236]

                var devicedb = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network/Application");

                // The dictionary is keyed by the parsed index, so the path texts "1" and "01" end
                // up in the same entry.
                var customproperties = new Dictionary<int, CustomSettings>();

                foreach (var setting in devicedb)
                {
                    var matches = RegexApplicationCustomChannelPath.Matches(setting.Key);

                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string networkindexmatch = match.Groups["networkindex"].Value;
                        if (networkindexmatch == networkindex.ToString())
                        {
                            string applicationindex = match.Groups["applicationindex"].Value;
                            if (applicationindex == app.Address.ToString())
                            {
                                string deviceindex = match.Groups["deviceindex"].Value;
                                if (deviceindex == lookupdevice.Address.ToString())
                                {
                                    string channelindex = match.Groups["channelindex"].Value;
                                    if (channelindex == lookupchannel.Address.ToString())
                                    {
                                        string customindex = match.Groups["customindex"].Value;
                                        string propertyname = match.Groups["propertyname"].Value;

                                        // A customindex that does not fit in an int throws an
                                        // OverflowException here.
                                        var customproperty = customproperties.GetValueOrDefault(Convert.ToInt32(customindex));
                                        if (customproperty == null)
                                        {
                                            customproperty = new CustomSettings();
                                            customproperties.Add(Convert.ToInt32(customindex), customproperty);
                                        }

                                        if (propertyname == "Key")
                                        {
                                            customproperty.PropertyKey = setting.Value;
                                        }
                                        else if (propertyname == "Value")
                                        {
                                            customproperty.PropertyValue = setting.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // With no custom-property keys, the channel's list is cleared.
                if (customproperties.Count == 0)
                {
                    // Wait() blocks this thread until the dispatcher has run the change. That
                    // keeps the changes in the same order as the loop.
                    Observable.Start(() => lookupchannel.CustomProperties.Clear(), schedulerservice.Dispatcher).Wait();
                }
                else
                {
                    // Remove duplicate custom props
                    // That seems to exist in some v4 projects.
                    // Just merge them into one object.
                    
                    var namegroups = customproperties.Values.GroupBy(
                          p => p.PropertyKey,
                          (key, o) => new { PropertyKey = key, SameNamedProperties = o }
                          );

                    // If even one key repeats, every group goes through the merge branch,
                    // including groups with a single entry.
                    var dupesexist = namegroups.Any(e => e.SameNamedProperties.Count() > 1);

                    if (!dupesexist)
                    {


                        // Entries are added in dictionary enumeration order, one dispatcher call
                        // each.
                        foreach (var customsetting in customproperties.Values)
                        {
                            Observable.Start(() => lookupchannel.CustomProperties.Add(customsetting), schedulerservice.Dispatcher).Wait();
                        }

                    }
                    else
                    {
                        foreach (var namegroup in namegroups)
                        {
                            var mergedproperty = new CustomSettings();

                            foreach (var sameproperty in namegroup.SameNamedProperties)
                            {
                                if (sameproperty.PropertyKey != mergedproperty.PropertyKey
                                    && sameproperty.PropertyKey != null
                                    && (mergedproperty.PropertyKey == null || !mergedproperty.PropertyKey.Contains(namegroup.PropertyKey)))
                                {
                                    mergedproperty.PropertyKey = mergedproperty.PropertyKey == null ? sameproperty.PropertyKey : mergedproperty.PropertyKey + " " + sameproperty.PropertyKey;
                                }

                                if (sameproperty.PropertyValue != mergedproperty.PropertyValue
                                    && sameproperty.PropertyValue != null
                                    && (mergedproperty.PropertyValue == null || !mergedproperty.PropertyValue.Contains(sameproperty.PropertyValue)))
                                {
                                    mergedproperty.PropertyValue = mergedproperty.PropertyValue == null ? sameproperty.PropertyValue : mergedproperty.PropertyValue + " " + sameproperty.PropertyValue;
                                }
                            }

                            // The merge branch adds exactly one property per distinct key.
                            Observable.Start(() => lookupchannel.CustomProperties.Add(mergedproperty), schedulerservice.Dispatcher).Wait();
                        }
                    }
                }
            }
            finally
            {
                Log.Trace($"Exited LoadCustomPropertiesForChannelAsync {networkindex}, {app.Address}, {lookupdevice.Address}, {lookupchannel.Address}");
            }
        }
#endif

        // Called nowhere; from another version of NetworkService (needs members that no part holds).
#if OTHER_VERSION
        /// <summary>
        /// Reads only the II1 value of one sub-channel and writes its State directly on the passed
        /// object, without going through the dispatcher.
        /// </summary>
        private async Task _LoadPropertiesForSubchannelAsync(int networkindex, Application app, DeviceChannel lookupdevice, Channel lookupchannel, SubChannel lookupsubchannel)
        {
            try
            {
                Log.Trace($"Entered _LoadPropertiesForSubchannelAsync {networkindex}, {app.Address}, {lookupdevice.Address}, {lookupchannel.Address}, {lookupsubchannel.Address}");

                // HACK combine into one GET
                // e.g GET //127.0.0.1/Project/Network[4]/Application[4]/APP_GP[102]/CIB_LOCAL_DA_IO[236]/CIB_LOCAL_DA_LV[0]

                var devicedb = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network/Application");

                foreach (var setting in devicedb)
                {
                    var matches = RegexApplicationSubChannelPath.Matches(setting.Key);

                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string networkindexmatch = match.Groups["networkindex"].Value;
                        if (networkindexmatch == networkindex.ToString())
                        {
                            string applicationindex = match.Groups["applicationindex"].Value;
                            if (applicationindex == app.Address.ToString())
                            {
                                string deviceindex = match.Groups["deviceindex"].Value;
                                if (deviceindex == lookupdevice.Address.ToString())
                                {
                                    string channelindex = match.Groups["channelindex"].Value;
                                    if (channelindex == lookupchannel.Address.ToString())
                                    {
                                        string subchannelindex = match.Groups["subchannelindex"].Value;
                                        
                                        if (subchannelindex == lookupsubchannel.Address.ToString())
                                        {
                                            string propertyname = match.Groups["propertyname"].Value;

                                            if (propertyname == "II1") // Individual Device Switch State ON/OFF 0x79/0x76
                                            {
                                                // Only "0" and "OF" set Off, and only "1" and "ON"
                                                // set On. Any other value leaves State as it was.
                                                if (setting.Value == "0")
                                                {
                                                    lookupsubchannel.State = ActiveState.Off;
                                                }
                                                else if (setting.Value == "1")
                                                {
                                                    lookupsubchannel.State = ActiveState.On;
                                                }
                                                else if (setting.Value == "ON")
                                                {
                                                    lookupsubchannel.State = ActiveState.On;
                                                }
                                                else if (setting.Value == "OF")
                                                {
                                                    lookupsubchannel.State = ActiveState.Off;
                                                }
                                                // OFF IS NEVER SENT
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


            }
            finally
            {
                Log.Trace($"Exited LoadPropertiesForSubchannelAsync {networkindex}, {app.Address}, {lookupdevice.Address}, {lookupchannel.Address}, {lookupsubchannel.Address}");
            }
        }
#endif

        // Called nowhere; from another version of NetworkService (needs members that no part holds).
#if OTHER_VERSION
        /// <summary>
        /// Reads the clock-data device address and channel unit address, with isDownloadingData set
        /// around the two reads.
        /// </summary>
        public async Task GetClockDataFromDeviceAsync(int networkaddress, int applicationaddress)
        {
            CheckCGateConnection();
            await Task.Run(() => isDownloadingData = true);

            var device = await CGate.SendDBGetCommandAsync($"//{ProjectName}/Project/Network[{networkaddress}]/Application[{applicationaddress}]/APP_GP[{CGate.AddressOfDeviceForResolvingClockdata}]/DeviceAddr");
            var channel = await CGate.SendDBGetCommandAsync($"//{ProjectName}/Project/Network[{CGate.NetworkAddress}]/Application[{CGate.ApplicationAddress}]/APP_GP[{CGate.AddressOfDeviceForResolvingClockdata}].CIB_LOCAL_DA_IO[{CGate.AddressOfChannelForResolvingClockdata}]/UnitAddress");


            await Task.Run(() => isDownloadingData = false);
        }
#endif

        // Called nowhere; from another version of NetworkService (needs members that no part holds).
#if OTHER_VERSION
        /// <summary>
        /// Joins every device of the application on unit addresses 0 to 31. Failures are logged,
        /// not rethrown, so callers always see the task complete.
        /// </summary>
        public async Task DownloadApplicationDataAsync(int networkaddress, Application application)
        {
            Log.Trace("Entered DownloadApplicationDataAsync");
            try
            {
                CheckCGateConnection();
                await Task.Run(() => isDownloadingData = true);

                var map = await CGate.SendCNIMapCommandAsync(networkaddress);

                foreach (var device in application.Devices)
                {
                    //32 is the most common unit count. 256-32=224, can probably safely skip the rest
                    for (int unitaddress = 0; unitaddress < 32; unitaddress++)
                    {
                        // The join is synchronous and runs once per unit address. An application
                        // with 10 devices therefore sends 10 × 32 = 320 joins one after another on
                        // this thread.
                        string joinResult = CGate.SendCNIJoinCommand(networkaddress, device.Address, unitaddress);
                    }
                }


                await Task.Run(() => isDownloadingData = false);

                Log.Trace("Exited DownloadApplicationDataAsync");
            }
            catch (TimeoutException tex)
            {
                Log.Trace("Sending Cbus Application data to network " + networkaddress + " failed, exiting method early. Try Fix:", tex.Message);
                await Task.Run(() => isDownloadingData = false);
                return;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "GENERIC EXCEPTION: " + networkaddress);
                await Task.Run(() => isDownloadingData = false);
                return;
            }
        }
#endif

        // Called nowhere; from another version of NetworkService (needs members that no part holds).
#if OTHER_VERSION
        /// <summary>
        /// Reads only the UnitAddress of one channel and writes it directly onto the passed
        /// channel.
        /// </summary>
        private async Task _LoadPropertiesForChannelAsync(int networkindex, Application app, DeviceChannel lookupdevice, Channel lookupchannel)
        {
            try
            {
                Log.Trace($"Entered LoadPropertiesForChannelAsync");


                // HACK combine into one GET
                // e.g GET //127.0.0.1/Project/Network[4]/Application[4]/APP_GP[102]/CIB_LOCAL_DA_IO[236]

                var devicedb = await CGate.SendDBGetArrayCommandAsync($"//{ProjectName}/Project/Network/Application");

                foreach (var setting in devicedb)
                {
                    var matches = RegexApplicationChannelPath.Matches(setting.Key);

                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        string networkindexmatch = match.Groups["networkindex"].Value;
                        if (networkindexmatch == networkindex.ToString())
                        {
                            string applicationindex = match.Groups["applicationindex"].Value;
                            if (applicationindex == app.Address.ToString())
                            {
                                string deviceindex = match.Groups["deviceindex"].Value;
                                if (deviceindex == lookupdevice.Address.ToString())
                                {
                                    string channelindex = match.Groups["channelindex"].Value;
                                    if (channelindex == lookupchannel.Address.ToString())
                                    {
                                        string customindex = match.Groups["customindex"].Value;
                                        string propertyname = match.Groups["propertyname"].Value;

                                        if (propertyname == "UnitAddress")
                                        {
                                            lookupchannel.UnitAddress = Convert.ToInt32(setting.Value);
                                        }
                                       
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Log.Trace($"Exited LoadPropertiesForChannelAsync");
            }
        }
#endif

        #region Set AppData

        private void SetAppData(int networkaddress, int applicationaddi, int groupaddi, string tagName, string description)
        {
            CheckCGateConnection();
        }
        #endregion

        #region CGate Commands
        // Called nowhere; from another version of NetworkService (needs members that no part holds).
#if OTHER_VERSION
        /// <summary>
        /// The type text is passed through unchanged, after the connection check.
        /// </summary>
        public async Task SendAppGetCommandAsync(int networkaddress, int applicationaddress, string type)
        {
            CheckCGateConnection();

            await CGate.SendAppPtopCommandAsync(networkaddress, applicationaddress, type);
        }
#endif
        #endregion
    }
}
