/*
 * Queries the C-Gate project database for one network's applications, tallies the groups, levels,
 * devices, channels, sub-channels and lighting layers under each of them, and merges the results
 * into the network's Applications collection. It also loads one device's channels and their custom
 * properties, then replaces the device's channel list. Both methods use the shared CGate
 * connection, ProjectName, the path regex fields and the scheduler service, and both call
 * CheckCGateConnection before they send a database command. Changes to the observable model
 * collections are made inside Observable.Start on the dispatcher scheduler, and the method awaits
 * that work before it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;

using System.Text.RegularExpressions;
using System.Threading.Tasks;


using IxneNor.CBus.Models;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;

using NLog;

using ReactiveUI;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// The network service used for obtaining network information
    /// </summary>
    public partial class NetworkService : BaseDataService, INetworkService
    {
        /// <summary>
        /// Loads the applications for network.
        /// </summary>
        /// <param name="network">The network.</param>
        /// <returns>
        /// A Task: Allowing you to await this method
        /// </returns>
        /// <exception cref="ArgumentNullException">network</exception>
        public async Task LoadApplicationsForNetworkAsync(Network network)
        {
            // The exit trace is in the finally block, so it is written even when the null check or
            // a C-Gate command throws.
            this.Log.Trace($"Entered {nameof(LoadApplicationsForNetworkAsync)}");

            try
            {
                // The null check is inside the try, so a null network still produces both the
                // entry trace and the exit trace.
                if (network is null) throw new ArgumentNullException(nameof(network));

                //This can be a long task and provide a number of results
                this.CheckCGateConnection();
                // A single array query returns every property of every application on the network.
                // Each response key is a database path that is parsed with RegexApplicationPath,
                // and the value is that property's text.
                var resultapplications = await this.CGate.SendDBGetArrayCommandAsync($"//{this.ProjectName}/Project/Network[Address={network.Address}]/Application");

                // These flags control which follow-up queries are sent. Each flag is set from the
                // first matching array property whose count passes its threshold. Groups must
                // report more than one item, while devices and APP_GP need at least one.
                bool shouldcheckgroupcount = false, shouldchecklightingstructures = false, shouldcheckdevices = false;

                // The key is the application index taken from the response path, not the
                // application address. The address is filled in later from the Address property.
                var applications = new Dictionary<string, Application>();

                foreach (var response in resultapplications)
                {
                    // Keys that do not match the pattern are skipped, and only the first match is
                    // used.
                    var matches = RegexApplicationPath.Matches(response.Key);
                    var match = matches.FirstOrDefault();
                    if (match is not null)
                    {
                        var networkindex = match.Groups["networkindex"].Value;
                        var applicationindex = match.Groups["applicationindex"].Value;
                        var propertyname = match.Groups["propertyname"].Value;
                        // Any property of an unseen index creates the entry. An application whose
                        // Address never arrives, or does not parse, keeps its default address.
                        var application = applications.GetValueOrDefault(applicationindex);
                        if (application is null)
                        {
                            application = new();
                            applications.Add(applicationindex, application);
                        }

                        // A non-numeric Address fails TryParse and falls through the other
                        // branches, none of which match it, so the address is left unchanged.
                        if (propertyname == "Address" && int.TryParse(response.Value, out int result))
                        {
                            application.Address = result;
                        }
                        else if (propertyname == "TagName") application.Name = response.Value;
                        else if (propertyname == "Description")
                        {
                            // A missing description, or the literal text "null", is stored as an
                            // empty string.
                            application.Description = response.Value switch
                            {
                                null or "null" => string.Empty,
                                _ => response.Value
                            };
                        }
                        else if (propertyname.StartsWith("Group[") && !shouldcheckgroupcount)
                        {
                            // After the flag is set, the !shouldcheckgroupcount guard stops any
                            // further Group entries from being parsed.
                            shouldcheckgroupcount = DataHelper.GetCountFromPropertyName(propertyname, this.Log) > 1;
                        }
                        else if (propertyname.StartsWith("Device[") && !shouldcheckdevices)
                        {
                            shouldcheckdevices = DataHelper.GetCountFromPropertyName(propertyname, this.Log) > 0;
                        }
                        else if (propertyname.StartsWith("APP_GP[") && !shouldchecklightingstructures)
                        {
                            shouldchecklightingstructures = DataHelper.GetCountFromPropertyName(propertyname, this.Log) > 0;
                        }
                    }
                }

                if (shouldcheckgroupcount)
                {
                    // This uses SendDBGetCommandAsync rather than the array variant. It fetches
                    // group properties for every application on the network.
                    var resultgroups = await this.CGate.SendDBGetCommandAsync($"//{this.ProjectName}/Project/Network[Address={network.Address}]/Application/Group");
                    // The first answer has been fully consumed by this point, so the variable is
                    // reused for each follow-up result.
                    resultapplications = resultgroups;

                    if (resultapplications is not null)
                    {
                        // This set is shared across all applications. The key includes the
                        // application index, so identical level paths under different applications
                        // are still counted separately.
                        var levels = new HashSet<string>();
                        foreach (var response in resultapplications)
                        {
                            var matches = RegexApplicationGroupPath.Matches(response.Key);
                            var match = matches.FirstOrDefault();
                            if (match is not null)
                            {
                                var applicationindex = match.Groups["applicationindex"].Value;
                                var propertyname = match.Groups["propertyname"].Value;
                                // Groups that belong to an application index not seen in the first
                                // query are ignored.
                                var application = applications.GetValueOrDefault(applicationindex);

                                if (application is not null)
                                {
                                    if (propertyname.StartsWith("Level["))
                                    {
                                        // The answer holds one line per property of each level:
                                        // each level is counted once, by its group and level index.
                                        if (levels.Add($"{applicationindex}/{match.Groups["groupindex"].Value}/{propertyname[..(propertyname.IndexOf(']') + 1)]}")) application.LevelCount += 1;
                                    }
                                    else if (propertyname == "Address")
                                    {
                                        // A group whose Address value is 255 is skipped and not
                                        // added to GroupCount.
                                        if (response.Value.Trim().Equals("255")) continue;
                                        application.GroupCount += 1;
                                    }
                                }
                            }
                        }
                    }
                }

                if (shouldcheckdevices)
                {
                    // Device counts are gathered only for applications whose address is in
                    // APPLICATIONS_DEVICE_CHANNEL_STRUCTURES. Entries for other applications are
                    // ignored.
                    var resultdevices = await this.CGate.SendDBGetArrayCommandAsync($"//{this.ProjectName}/Project/Network[Address={network.Address}]/Application/Device");
                    resultapplications = resultdevices;

                    if (resultapplications is not null)
                    {
                        foreach (var response in resultapplications)
                        {
                            var matches = RegexApplicationDevicePath.Matches(response.Key);
                            var match = matches.FirstOrDefault();
                            if (match is not null)
                            {
                                var applicationindex = match.Groups["applicationindex"].Value;
                                var propertyname = match.Groups["propertyname"].Value;
                                var application = applications.GetValueOrDefault(applicationindex);

                                if (application is not null && CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(application.Address))
                                {
                                    if (propertyname.StartsWith("Channel["))
                                    {
                                        // The counts are added across all devices of the
                                        // application, so ChannelCount is a total for the
                                        // application and not a per-device value.
                                        application.ChannelCount += DataHelper.GetCountFromPropertyName(propertyname, this.Log);
                                    }
                                    else if (propertyname == "Address")
                                    {
                                        // As with groups, a device whose Address is 255 is not
                                        // counted.
                                        if (response.Value.Trim().Equals("255")) continue;
                                        application.DeviceCount += 1;
                                    }
                                }
                            }
                        }
                    }
                }

                // The sub-channel query uses the same device flag, so it runs only when the device
                // query ran.
                if (shouldcheckdevices)
                {
                    var resultdevicechannels = await this.CGate.SendDBGetArrayCommandAsync($"//{this.ProjectName}/Project/Network[Address={network.Address}]/Application/Device/Channel");
                    resultapplications = resultdevicechannels;

                    if (resultapplications is not null)
                    {
                        foreach (var response in resultapplications)
                        {
                            var matches = RegexApplicationChannelPath.Matches(response.Key);
                            var match = matches.FirstOrDefault();
                            if (match is not null)
                            {
                                var applicationindex = match.Groups["applicationindex"].Value;
                                var propertyname = match.Groups["propertyname"].Value;
                                var application = applications.GetValueOrDefault(applicationindex);

                                if (application is not null && CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(application.Address))
                                {
                                    if (propertyname.StartsWith("SubChannel["))
                                    {
                                        // Sub-channel counts from every channel of every
                                        // qualifying device are added into one total for the
                                        // application.
                                        application.SubChannelCount += DataHelper.GetCountFromPropertyName(propertyname, this.Log);
                                    }
                                }
                            }
                        }
                    }
                }

                if (shouldchecklightingstructures)
                {
                    // Lighting top layers are read only for applications in
                    // APPLICATIONS_GP_SUBGP_LV_STRUCTURES. Each APP_GP entry with a usable address
                    // adds one to TopLayerCount.
                    var resultlightinggroups = await this.CGate.SendDBGetCommandAsync($"//{this.ProjectName}/Project/Network[Address={network.Address}]/Application/APP_GP");
                    resultapplications = resultlightinggroups;

                    if (resultapplications is not null)
                    {
                        foreach (var response in resultapplications)
                        {
                            var matches = RegexApplication_GPPath.Matches(response.Key);
                            var match = matches.FirstOrDefault();
                            if (match is not null)
                            {
                                var applicationindex = match.Groups["applicationindex"].Value;
                                var propertyname = match.Groups["propertyname"].Value;
                                var application = applications.GetValueOrDefault(applicationindex);

                                if (application is not null && CBusConstants.APPLICATIONS_GP_SUBGP_LV_STRUCTURES.Contains(application.Address))
                                {
                                    if (propertyname == "Address")
                                    {
                                        // An APP_GP entry whose Address is 255 is not counted as a
                                        // top layer.
                                        if (response.Value.Trim().Equals("255")) continue;
                                        application.TopLayerCount += 1;
                                    }
                                }
                            }
                        }
                    }

                    if (shouldchecklightingstructures)
                    {
                        // Bottom layers are gathered from the subgroups under every APP_GP. The
                        // APP_GP_SUBGP_LV counts from all of them are added into BottomLayerCount.
                        var resultlightingsubgroups = await this.CGate.SendDBGetArrayCommandAsync($"//{this.ProjectName}/Project/Network[Address={network.Address}]/Application/APP_GP/APP_GP_SUBGP");
                        resultapplications = resultlightingsubgroups;

                        if (resultapplications is not null)
                        {
                            foreach (var response in resultapplications)
                            {
                                var matches = RegexApplication_GP_SUBGPPath.Matches(response.Key);
                                var match = matches.FirstOrDefault();
                                if (match is not null)
                                {
                                    var applicationindex = match.Groups["applicationindex"].Value;
                                    var propertyname = match.Groups["propertyname"].Value;
                                    var application = applications.GetValueOrDefault(applicationindex);

                                    if (application is not null && CBusConstants.APPLICATIONS_GP_SUBGP_LV_STRUCTURES.Contains(application.Address))
                                    {
                                        if (propertyname.StartsWith("APP_GP_SUBGP_LV["))
                                        {
                                            application.BottomLayerCount += DataHelper.GetCountFromPropertyName(propertyname, this.Log);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The merge matches parsed applications to existing ones by Address, not by index.
                // Existing instances are updated in place, so objects that already hold them keep
                // the same reference. New instances get their Network back-reference before they
                // are added.
                await Observable.Start(() => 
                {
                    foreach (var a in applications)
                    {
                        if (!network.Applications.Any(app => app.Address.Equals(a.Value.Address)))
                        {
                            a.Value.Network = network;
                            network.Applications.Add(a.Value);
                        }
                        else
                        {
                            // Every parsed field is copied, so counts that came out as zero in
                            // this pass also overwrite earlier values.
                            var application = network.Applications.First(app => app.Address.Equals(a.Value.Address));
                            application.Address = a.Value.Address;
                            application.Name = a.Value.Name;
                            application.Description = a.Value.Description;
                            application.GroupCount = a.Value.GroupCount;
                            application.DeviceCount = a.Value.DeviceCount;
                            application.ChannelCount = a.Value.ChannelCount;
                            application.LevelCount = a.Value.LevelCount;
                            application.SubChannelCount = a.Value.SubChannelCount;
                            application.TopLayerCount = a.Value.TopLayerCount;
                            application.BottomLayerCount = a.Value.BottomLayerCount;
                        }
                    }

                    // Applications the answer no longer holds are gone from the database.
                    foreach (var gone in network.Applications.Where(app => !applications.Values.Any(a => a.Address == app.Address)).ToList()) network.Applications.Remove(gone);
                }, this.schedulerservice.Dispatcher);
            }
            finally
            {
                // This runs whether the load finished or threw.
                this.Log.Trace($"Exited {nameof(LoadApplicationsForNetworkAsync)}");
            }
        }

        /// <summary>
        /// Loads the channels for devices asynchronous.
        /// </summary>
        /// <param name="networkaddress">The networkaddress.</param>
        /// <param name="applicationaddress">The applicationaddress.</param>
        /// <param name="deviceAddress">The device address.</param>
        /// <returns>
        /// A Task: Allowing you to await this method
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">networkaddress - {networkaddress}</exception>
        /// <exception cref="ArgumentOutOfRangeException">applicationaddress - {applicationaddress}
        /// or
        /// applicationaddress should be either {string.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES)}</exception>
        public async Task LoadChannelsForDevicesAsync(int networkaddress, int applicationaddress, int deviceAddress)
        {
            // The argument checks below are outside the try, so an out-of-range argument throws
            // after the entry trace but without an exit trace.
            this.Log.Trace($"Entered {nameof(LoadChannelsForDevicesAsync)}");

            // Network addresses from 0 to 254 inclusive are accepted.
            if (networkaddress is < 0 or > 254)
            {
                throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            // Only applications listed in APPLICATIONS_DEVICE_CHANNEL_STRUCTURES have device
            // channels to load.
            if (!CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress))
            {
                throw new ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be either {string.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES)}");
            }

            try
            {
                var lookupdevice = this.LookupDevice(networkaddress, applicationaddress, deviceAddress);
                // When LookupDevice returns null, no query is sent and the method returns quietly.
                if(lookupdevice is not null)
                {

                    this.CheckCGateConnection();
                    // The project can be closed while a load is pending. In that case the method
                    // returns early, and the finally block still writes the exit trace.
                    if(this.projectservice.CurrentProject is null)
                    {
                        this.Log.Trace($"It is not necessary to load sub-items for the {nameof(DeviceChannel)} as user decided to close the project");
                        return;
                    }

                    // The query is limited to the one device by its network, application and
                    // device addresses.
                    var resultdevicechannels = await this.CGate.SendDBGetArrayCommandAsync($"//{this.ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceAddress}]/Channel");
                    var channels = new Dictionary<string, Channel>();
                    // MapResponseToChannels fills the dictionary keyed by channel address text,
                    // which is later used in each channel's custom-property path.
                    NetworkService.MapResponseToChannels(resultdevicechannels, channels, lookupdevice);

                    if (channels.Any())
                    {
                        // The mapping is shared across iterations, so each answer is merged into
                        // it and then looked up by the current channel's address.
                        Dictionary<string, Dictionary<string, CustomProperty>> mapping = new();
                        foreach(var (channeladdress, channel) in channels)
                        {
                            // A channel without a CustomProperties collection is given an empty
                            // one, and no property query is sent for it.
                            if(channel.CustomProperties is null)
                            {
                                channel.CustomProperties = new();
                                continue;
                            }

                            // One database round trip is made per channel, so a device with eight
                            // channels costs eight queries here.
                            var resultchannelproperties = await this.CGate.SendDBGetArrayCommandAsync($"//{this.ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceAddress}]/Channel[{channeladdress}]/CustomProperties/CustomProperty");
                            NetworkService.MapResponseToCustomChannels(resultchannelproperties, mapping);
                            // Properties are applied only if the answer contained entries for this
                            // channel's address. Otherwise the existing collection is left
                            // unchanged.
                            if (mapping.TryGetValue(channeladdress, out var properties))
                            {
                                channel.CustomProperties.UpdateCustomproperties(properties.Values);
                            }
                        }
                    }

                    // The device's list is cleared and rebuilt on the dispatcher. If no channels
                    // were parsed, the device ends up with an empty channel list.
                    await Observable.Start(() =>
                    {
                        lookupdevice.Channels.Clear();
                        foreach (var (k, channel) in channels)
                        {
                            // Each channel's Device back-reference is set before the channel is
                            // added to the collection.
                            channel.Device = lookupdevice;
                            lookupdevice.Channels.Add(channel);
                        }

                    }, this.schedulerservice.Dispatcher);
                }
            }
            finally
            {
                // This is reached after a normal load, after the early return for a closed
                // project, or after an exception.
                this.Log.Trace($"Exited {nameof(LoadChannelsForDevicesAsync)}");
            }
        }
    }
}
