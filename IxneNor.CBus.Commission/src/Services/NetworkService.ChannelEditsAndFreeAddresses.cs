/*
 * Edits the project's device, channel and sub-channel tree through CGate, and answers questions
 * about free addresses and taken names from the in-memory caches. The editing methods follow one
 * pattern. They check their arguments and the CGate connection, then look up the cached objects.
 * Next they send database set or delete commands to paths of the form
 * //Project/Project/Network[Address=n]/Application[Address=a]/Device[Address=d]/… and finally save
 * the project. Most of them then reload the application's device channels so the caches match the
 * project again. The query methods read only the caches and never call CheckCGateConnection. Each
 * method logs its exit in a finally block, so the exit trace is written even when an exception
 * escapes.
 */
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.Services
{
    public partial class NetworkService : BaseDataService, INetworkService
    {
        /// <summary>
        /// Makes sure the device exists under the given network and application, then creates every
        /// channel in the sequence beneath it. A missing device is created together with its custom
        /// properties. An existing device has its TagName overwritten with device.Name and its
        /// custom properties sent again.
        /// </summary>
        public async Task CreateMultipleChannelsAsync(
            int networkaddress, int applicationaddress, DeviceChannel device, IEnumerable<Channel> channels
        )
        {
            Log.Trace("Entered CreateMultipleChannelsAsync");
            // Network and application addresses are accepted in 0..254, so 255 throws here. Device
            // addresses allow 0..255.
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within 0 and 254");
            }
            if (applicationaddress < 0 || applicationaddress > 254)
            {
                throw new ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be within 0 and 254");
            }
            _ = device ?? throw new ArgumentNullException(nameof(device));
            _ = channels ?? throw new ArgumentNullException(nameof(channels));
            // The range checks run before any connection check, so bad arguments throw even when
            // CGate is not connected.
            if (device.Address < 0 || device.Address > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(device.Address), device.Address, $"{nameof(device.Address)} should be within 0 and 255");
            }
            // The upper bound for channel addresses is 256 inclusive. A channel at 257 or at -1
            // throws, while 256 passes.
            if (channels.Select((channel) => channel.Address).Any((channeladdress) => channeladdress < 0 || channeladdress > 256))
            {
                throw new ArgumentOutOfRangeException(nameof(channels), channels, $"{nameof(channels)} should be within 0 and 256");
            }
            try
            {
                CheckCGateConnection();
                bool saverequired = false;
                // Only the cache is consulted here. A device that exists in CGate but has not yet
                // been loaded into the cache takes the creation branch.
                var _device = LookupDevice(networkaddress, applicationaddress, device.Address);
                bool deviceExists = _device != null;
                string devicepath = string.Empty;
                if (!deviceExists)
                {
                    // Creating the device marks the project for saving, so a save and reload
                    // follow even when no channels are given.
                    saverequired = true;
                    var customs = device.CustomProperties.ObservableCustomPropertiesCache.Items;
                    devicepath = await _CreateDeviceAsync(networkaddress, applicationaddress, device.Address, device.Name, customs);
                }
                else
                {
                    // This path is built by hand for an existing device. It is passed to
                    // _CreateChannelAsync as the parent of each new channel.
                    devicepath = $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={device.Address}]";
                    // The name is sent on every call, even when it matches the current TagName.
                    await CGate.SendDBSetCommandAsync($"{devicepath}/TagName", device.Name);
                    var customs = device.CustomProperties.ObservableCustomPropertiesCache.Items;
                    await _TryCreateMultipleCustomProperties(customs, devicepath);
                }
                // Channels are created one after another in sequence order. If one creation
                // throws, the channels before it have been sent but the project is not saved.
                foreach (var channel in channels)
                {
                    var customs = channel.CustomProperties.ObservableCustomPropertiesCache.Items;
                    string channelpath = await _CreateChannelAsync(networkaddress, applicationaddress, device.Address, channel.Address, channel.Name, devicepath, customs);
                    saverequired = true;
                }

                // The save comes before the reload, so the reloaded caches show the newly created
                // device and channels.
                if (saverequired)
                {
                    await CGate.SendProjectSaveAsync(ProjectName);
                    await LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                }
            }
            finally
            {
                Log.Trace("Exited CreateMultipleChannelsAsync");
            }
        }

        /// <summary>
        /// Deletes the listed channels of a device. The whole device is deleted instead when no
        /// other channel would be left. No range checks are done, only the null check on the
        /// address list.
        /// </summary>
        public async Task DeleteChannelsAsync(
            int networkaddress, int applicationaddress, int deviceaddress, IEnumerable<int> channeladdresses
        )
        {
            Log.Trace("Entered DeleteChannelsAsync");
            _ = channeladdresses ?? throw new ArgumentNullException(nameof(channeladdresses));
            try
            {
                CheckCGateConnection();
                // When the device is not in the cache, no delete command is sent. The save and
                // reload below still run.
                var device = LookupDevice(networkaddress, applicationaddress, deviceaddress);
                if (device != null)
                {
                    // Except is a set difference over the cached channel addresses, so it yields
                    // the channels that would survive. Example: the cache holds 1, 2 and 3.
                    // Deleting {1, 2} leaves {3}, so channels 1 and 2 are deleted one by one.
                    // Deleting {1, 2, 3} leaves nothing, so the else branch deletes the device.
                    var excesschannels = device.ObservableChannelsCache.Items.Select((x) => x.Address).Except(channeladdresses);
                    if (excesschannels != null && excesschannels.Any())
                    {
                        // Every listed address gets a delete command, including addresses that are
                        // not in the cache.
                        foreach (int channeladdress in channeladdresses)
                        {
                            string channelpath = $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceaddress}]/Channel[Address={channeladdress}]";
                            await CGate.SendDBDeleteCommandAsync(channelpath);
                        }
                    }
                    else
                    {
                        // Deleting the device path removes the device and everything beneath it in
                        // one command, instead of leaving an empty device behind.
                        string devicepath = $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceaddress}]";
                        await CGate.SendDBDeleteCommandAsync(devicepath);
                    }
                }

                // The reload rebuilds the caches, so the deleted channels or device disappear from
                // later lookups.
                await CGate.SendProjectSaveAsync(ProjectName);
                await LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
            }
            finally
            {
                Log.Trace("Exited DeleteChannelsAsync");
            }
        }

        /// <summary>
        /// Sets one custom property on a cached device. A write is made only when the property is
        /// missing or its value differs. When the device is not cached, the method logs the fact
        /// and returns without contacting CGate further.
        /// </summary>
        public async Task EditDeviceCustomPropertyAsync(
            int networkaddress, int applicationaddress, int deviceaddress, string customproperty, string customvalue
        )
        {
            Log.Trace("Entered EditDeviceCustomPropertyAsync");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within 0 and 254");
            }
            // Only applications listed in APPLICATIONS_DEVICE_CHANNEL_STRUCTURES are accepted. The
            // error message lists them joined with " or ".
            if (!CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress))
            {
                throw new ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, "applicationaddress should be either " + string.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES));
            }
            if (deviceaddress < 0 || deviceaddress > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(deviceaddress), deviceaddress, $"{nameof(deviceaddress)} should be within 0 and 255");
            }
            // An empty property name is rejected with the same ArgumentNullException as a null
            // one.
            if (string.IsNullOrEmpty(customproperty))
            {
                throw new ArgumentNullException(nameof(customproperty));
            }
            try
            {
                CheckCGateConnection();
                var lookupdevice = LookupDevice(networkaddress, applicationaddress, deviceaddress);
                bool deviceExists = lookupdevice != null;
                if (!deviceExists)
                {
                    Log.Info($"Could not find device at {networkaddress}/{applicationaddress}/{deviceaddress}");
                    return;
                }
                // SingleOrDefault throws InvalidOperationException if the cache holds more than
                // one property with this name. Names are compared exactly, so case matters.
                var savingproperty = lookupdevice.CustomProperties.ObservableCustomPropertiesCache.Items.SingleOrDefault((x) => x.Name == customproperty);
                bool custompropertydoesnotexist = savingproperty == null;
                // The comparison is an ordinal string comparison. A null customvalue against a
                // stored null counts as unchanged, so nothing is written.
                bool custompropertyexistswithdiffvalue = savingproperty != null && savingproperty.Value != customvalue;
                bool changienordertocreatecustomproperty = custompropertydoesnotexist || custompropertyexistswithdiffvalue;
                if (changienordertocreatecustomproperty)
                {
                    // The custom-properties container is made sure of under the device's path. The
                    // path it returns is where the name and value are written next.
                    string custompropertiespath = await _TryCreateCustomPropertiesAsync($"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceaddress}]");

                    CustomProperty customprop = new CustomProperty(customproperty, customvalue);
                    custompropertiespath = await _TrySetCustomPropertyNameValueAsync(customprop, custompropertiespath);

                    // The save comes before the cache update, so the local cache changes only when
                    // the save did not throw. No full reload is done: only this one property is
                    // added or replaced in the cached device.
                    await CGate.SendProjectSaveAsync(ProjectName);
                    lookupdevice.CustomProperties.AddOrUpdateCustomproperty(customprop);
                }
            }
            finally
            {
                Log.Trace("Exited EditDeviceCustomPropertyAsync");
            }
        }

        /// <summary>
        /// Sets one custom property on a cached sub-channel. It uses the same missing-or-different
        /// rule as the device version. The sub-channel is found by its DeviceAddress, its
        /// ParentAddress (the channel) and its own Address.
        /// </summary>
        public async Task EditSubChannelCustomPropertyAsync(
            int networkaddress, int applicationaddress,
            SubChannel subchannel, string customproperty, string customvalue
        )
        {
            Log.Trace("Entered EditSubChannelCustomPropertyAsync");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within 0 and 254");
            }
            if (!CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress))
            {
                throw new ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, "applicationaddress should be either " + string.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES));
            }
            _ = subchannel ?? throw new ArgumentNullException(nameof(subchannel));
            if (string.IsNullOrEmpty(customproperty))
            {
                throw new ArgumentNullException(nameof(customproperty));
            }



            try
            {
                CheckCGateConnection();
                // A sub-channel missing from the cache ends the call quietly after an info log,
                // with no exception.
                var lookupsub = LookupSubChannel(networkaddress, applicationaddress, subchannel.DeviceAddress, subchannel.ParentAddress, subchannel.Address);
                bool subExists = lookupsub != null;

                if (!subExists)
                {
                    Log.Info($"Could not find sub-channel at {networkaddress}/{applicationaddress}/{subchannel.DeviceAddress}/{subchannel.ParentAddress}/{subchannel.Address}");
                    return;
                }

                // As in the device version, duplicate names in the cache make SingleOrDefault
                // throw. An equal value skips every CGate command and the save.
                var savingproperty = lookupsub.CustomProperties.ObservableCustomPropertiesCache.Items.SingleOrDefault((x) => x.Name == customproperty);
                bool custompropertydoesnotexist = savingproperty == null;
                bool custompropertyexistswithdiffvalue = savingproperty != null && savingproperty.Value != customvalue;
                bool changienordertocreatecustomproperty = custompropertydoesnotexist || custompropertyexistswithdiffvalue;
                if (changienordertocreatecustomproperty)
                {
                    // The path nests Device, Channel and SubChannel, built from the sub-channel's
                    // own DeviceAddress and ParentAddress.
                    string custompropertiespath = await _TryCreateCustomPropertiesAsync($"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={subchannel.DeviceAddress}]/Channel[Address={subchannel.ParentAddress}]/SubChannel[Address={subchannel.Address}]");

                    CustomProperty customprop = new CustomProperty(customproperty, customvalue);
                    custompropertiespath = await _TrySetCustomPropertyNameValueAsync(customprop, custompropertiespath);

                    // Only this property is updated in the cached sub-channel, after a successful
                    // save. The caches are not reloaded.
                    await CGate.SendProjectSaveAsync(ProjectName);
                    lookupsub.CustomProperties.AddOrUpdateCustomproperty(customprop);
                }
            }
            finally
            {
                Log.Trace("Exited EditSubChannelCustomPropertyAsync");
            }
        }

        /// <summary>
        /// Creates the device and the channel when they are missing from the cache, then creates
        /// each given sub-channel under the channel. Only applications in
        /// APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES are accepted.
        /// </summary>
        public async Task CreateMultipleSubChannelsAsync(
            int networkaddress, int applicationaddress, DeviceChannel device, Channel channel, IEnumerable<SubChannel> subchannels
        )
        {
            Log.Trace("Entered CreateMultipleSubChannelsAsync");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within 0 and 254");
            }
            if (!CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES.Contains(applicationaddress))
            {
                throw new ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, "applicationaddress should be either " + string.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES));
            }
            _ = device ?? throw new ArgumentNullException(nameof(device));
            _ = channel ?? throw new ArgumentNullException(nameof(channel));
            _ = subchannels ?? throw new ArgumentNullException(nameof(subchannels));
            try
            {
                CheckCGateConnection();
                bool saverequired = false;
                string devicepath = string.Empty;
                string channelpath = string.Empty;
                // The device and the channel are looked up separately, using the addresses of the
                // passed objects.
                var _device = LookupDevice(networkaddress, applicationaddress, device.Address);
                var _channel = LookupChannel(networkaddress, applicationaddress, device.Address, channel.Address);
                if (_device == null)
                {
                    saverequired = true;
                    // Unlike CreateMultipleChannelsAsync, the device and channel are created here
                    // from address and name only. Custom properties are sent only for the
                    // sub-channels.
                    devicepath = await _CreateDeviceAsync(networkaddress, applicationaddress, device.Address, device.Name);
                }
                if (_channel == null)
                {
                    saverequired = true;
                    channelpath = await _CreateChannelAsync(networkaddress, applicationaddress, device.Address, channel.Address, channel.Name, devicepath);
                }

                // Every sub-channel in the sequence is sent for creation, whether or not one
                // already exists at that address in the cache.
                foreach (var sub in subchannels)
                {
                    var customs = sub.CustomProperties.ObservableCustomPropertiesCache.Items;
                    string subchannelpath = await _CreateSubChannelAsync(
                        networkaddress, applicationaddress, device.Address, channel.Address, sub.Address, sub.Name, channelpath, customs
                    );
                    saverequired = true;
                }
                // The project is saved and reloaded only if something was created. An empty
                // sub-channel list with an existing device and channel sends nothing.
                if (saverequired)
                {
                    await CGate.SendProjectSaveAsync(ProjectName);
                    await LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                }
            }
            finally
            {
                Log.Trace("Exited CreateMultipleSubChannelsAsync");
            }
        }

        /// <summary>
        /// Renames a sub-channel, its parent channel and its device in one call. Each object's OID
        /// is read first, and the new TagName is then written through an OID-addressed path.
        /// </summary>
        public async Task EditSubChannelAsync(
            int networkaddress, int applicationaddress, SubChannel subchanneltoedit, string devicename, string channelname, string subchannelname
        )
        {
            Log.Trace("Entered EditSubChannelAsync");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within 0 and 254");
            }
            if (!CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES.Contains(applicationaddress))
            {
                throw new ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, "applicationaddress should be either " + string.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES));
            }
            _ = subchanneltoedit ?? throw new ArgumentNullException(nameof(subchanneltoedit));
            _ = devicename ?? throw new ArgumentNullException(nameof(devicename));
            _ = channelname ?? throw new ArgumentNullException(nameof(channelname));
            _ = subchannelname ?? throw new ArgumentNullException(nameof(subchannelname));
            try
            {
                CheckCGateConnection();
                var _device = LookupDevice(networkaddress, applicationaddress, subchanneltoedit.DeviceAddress);
                // The device and channel must both be in the cache. Otherwise
                // ObjectValueNotFoundException is thrown before any CGate command is sent, so
                // nothing is renamed.
                if (_device == null)
                {
                    throw new ObjectValueNotFoundException("Device does not exist");
                }
                var _channel = LookupChannel(networkaddress, applicationaddress, subchanneltoedit.DeviceAddress, subchanneltoedit.ParentAddress);
                if (_channel == null)
                {
                    throw new ObjectValueNotFoundException("Channel does not exist");
                }
                string devicepath = $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={subchanneltoedit.DeviceAddress}]";
                // The DB get returns properties keyed by path. The regex's propertyname group
                // picks out the key whose property is OID.
                var response = await CGate.SendDBGetCommandAsync(devicepath);

                var devicePathKey = response.Keys.FirstOrDefault((key) =>
                    RegexApplicationDevicePath.Match(key).Groups["propertyname"].Value == "OID"
                );
                var deviceOid = response[devicePathKey];
                // A missing or empty OID stops the edit here, before any TagName is written.
                if (string.IsNullOrEmpty(deviceOid))
                {
                    throw new ObjectValueNotFoundException(nameof(deviceOid));
                }
                // The channel path is built from the device path, and the sub-channel path below
                // from the channel path. The three gets therefore walk down the same branch.
                string channelpath = $"{devicepath}/Channel[Address={subchanneltoedit.ParentAddress}]";
                var channelresponse = await CGate.SendDBGetCommandAsync(channelpath);
                var channelPathKey = channelresponse.Keys.FirstOrDefault((key) =>
                    RegexApplicationChannelPath.Match(key).Groups["propertyname"].Value == "OID"
                );
                var channelOid = channelresponse[channelPathKey];
                if (string.IsNullOrEmpty(channelOid))
                {
                    throw new ObjectValueNotFoundException(nameof(channelOid));
                }

                string subchannelpath = $"{channelpath}/SubChannel[Address={subchanneltoedit.Address}]";
                var subchannelresponse = await CGate.SendDBGetCommandAsync(subchannelpath);
                var subchannelPathKey = subchannelresponse.Keys.FirstOrDefault((key) =>
                    RegexApplicationSubChannelPath.Match(key).Groups["propertyname"].Value == "OID"
                );
                var subchannelOid = subchannelresponse[subchannelPathKey];
                if (string.IsNullOrEmpty(subchannelOid))
                {
                    throw new ObjectValueNotFoundException(nameof(subchannelOid));
                }

                // All three TagNames are written in this order: sub-channel, channel, device. They
                // are written even when a name has not changed. A failure partway leaves the
                // earlier ones set but unsaved.
                var itemstoupdate = new[] {
                    (Oid: subchannelOid, Name: subchannelname), (Oid: channelOid, Name: channelname), (Oid: deviceOid, Name: devicename)
                };
                foreach (var item in itemstoupdate)
                {
                    // The //Project/!oid form addresses an object directly by its OID instead of
                    // by its network, application and address path.
                    var path = "//" + ProjectName + "/!" + item.Oid;
                    await CGate.SendDBSetCommandAsync($"{path}/TagName", item.Name);
                }
                await CGate.SendProjectSaveAsync(ProjectName);
                // The caches are reloaded only when the sub-channel is still found in the cache
                // after the save.
                var lookup = LookupSubChannel(networkaddress, applicationaddress, subchanneltoedit.DeviceAddress, subchanneltoedit.ParentAddress, subchanneltoedit.Address);
                if (lookup != null)
                {
                    await LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                }
            }
            finally
            {
                Log.Trace("Exited EditSubChannelAsync");
            }
        }

        /// <summary>
        /// Deletes sub-channels and climbs up the tree when a parent would be left empty. If other
        /// sub-channels remain, only the listed ones are deleted. If none remain but the device has
        /// other channels, the whole channel is deleted. Otherwise the whole device is deleted.
        /// Passing issaverequired as false skips the save and the reload.
        /// </summary>
        public async Task DeleteSubChannelsAsync(
            int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, IEnumerable<int> subchanneladdresses,
            bool issaverequired = true
        )
        {
            Log.Trace("Entered DeleteSubChannelsAsync");
            _ = subchanneladdresses ?? throw new ArgumentNullException(nameof(subchanneladdresses));
            try
            {
                CheckCGateConnection();
                string devicepath = $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceaddress}]";
                string channelpath = $"{devicepath}/Channel[Address={channeladdress}]";
                var channel = LookupChannel(networkaddress, applicationaddress, deviceaddress, channeladdress);
                if (channel != null)
                {
                    // This is the same set difference as in DeleteChannelsAsync. Example: channel
                    // 5 holds sub-channels 0 and 1. Deleting {0} deletes only sub-channel 0.
                    // Deleting {0, 1} leaves none, so the channel level below decides what to
                    // delete.
                    var excesssubchannels = channel.ObservableSubChannelsCache.Items.Select((x) => x.Address).Except(subchanneladdresses);
                    if (excesssubchannels != null && excesssubchannels.Any())
                    {
                        foreach (int subchanneladdress in subchanneladdresses)
                        {
                            string subchannelpath = $"{channelpath}/SubChannel[Address={subchanneladdress}]";
                            await CGate.SendDBDeleteCommandAsync(subchannelpath);
                        }
                    }
                    else
                    {
                        var device = LookupDevice(networkaddress, applicationaddress, deviceaddress);
                        // When the device is not cached, no command is sent for an emptied
                        // channel.
                        if (device != null)
                        {
                            // The channel being emptied is removed from the device's channel list.
                            // Example: the device has channels 5 and 6, so emptying 5 deletes
                            // channel 5. If it has only channel 5, the device path is deleted.
                            var excesschannels = device.ObservableChannelsCache.Items.Select((x) => x.Address).Except(new[] { channeladdress });
                            if (excesschannels != null && excesschannels.Any())
                            {
                                await CGate.SendDBDeleteCommandAsync(channelpath);
                            }
                            else
                            {
                                await CGate.SendDBDeleteCommandAsync(devicepath);
                            }
                        }
                    }
                }
                // _DeleteDeviceWithoutChannelAsync is called in every case, even when the channel
                // was not cached. It runs after the deletes above and before the optional save.
                await _DeleteDeviceWithoutChannelAsync(networkaddress, applicationaddress, deviceaddress);
                if (issaverequired)
                {
                    await CGate.SendProjectSaveAsync(ProjectName);
                    await LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                }
            }
            finally
            {
                Log.Trace("Exited DeleteSubChannelsAsync");
            }
        }

        /// <summary>
        /// Lists every group address from 0 to the application's maximum, inclusive, that has no
        /// entry in the group cache. The list is empty when the application is not cached.
        /// </summary>
        public IEnumerable<int> GetAvailableGroupAddresses(int networkaddress, int applicationaddress)
        {
            Log.Trace("Entered GetAvailableGroupAddresses");
            try
            {
                var availablegroupaddresses = new List<int>();
                var application = LookupApplication(networkaddress, applicationaddress);
                if (application != null)
                {
                    // The upper bound comes from CBusConstants for this application. The loop
                    // makes one cache lookup per candidate address, for example 256 lookups when
                    // the maximum is 255.
                    int _maxGroupAddress = CBusConstants.GetMaxGroupAddressPerApplication(applicationaddress);
                    for (int groupaddress = 0; groupaddress <= _maxGroupAddress; groupaddress++)
                    {
                        var res = application.ObservableGroupsCache.Lookup(groupaddress);
                        if (res.HasValue == false)
                        {
                            availablegroupaddresses.Add(groupaddress);
                        }
                    }
                }
                return availablegroupaddresses;
            }
            finally
            {
                Log.Trace("Exited GetAvailableGroupAddresses");
            }
        }

        /// <summary>
        /// Reports whether any cached group in the application has exactly this name, with
        /// case-sensitive matching. It returns false when the application is not cached.
        /// </summary>
        public bool GroupNameExists(int networkaddress, int applicationaddress, string groupname)
        {
            Log.Trace("Entered GroupNameExists");
            try
            {
                var application = LookupApplication(networkaddress, applicationaddress);
                if (application != null)
                {
                    return application.ObservableGroupsCache.Items.Where((g) => g.Name == groupname).Count() > 0;
                }
                return false;
            }
            finally
            {
                Log.Trace("Exited GroupNameExists");
            }
        }

        /// <summary>
        /// Lists the free level addresses of a cached group. The candidates are the 256 addresses
        /// 0..255, and the list is empty when the group is not cached.
        /// </summary>
        public IEnumerable<int> GetAvailableLevelAddresses(int networkaddress, int applicationaddress, int groupaddress)
        {
            Log.Trace("Entered GetAvailableLevelAddresses");
            try
            {
                var availableleveladdresses = new List<int>();
                var group = LookupGroup(networkaddress, applicationaddress, groupaddress);
                if (group != null)
                {
                    for (int leveladdress = 0; leveladdress <= 255; leveladdress++)
                    {
                        var res = group.ObservableLevelsCache.Lookup(leveladdress);
                        if (res.HasValue == false)
                        {
                            availableleveladdresses.Add(leveladdress);
                        }
                    }
                }
                return availableleveladdresses;
            }
            finally
            {
                Log.Trace("Exited GetAvailableLevelAddresses");
            }
        }

        public bool LevelNameExists(int networkaddress, int applicationaddress, int groupaddress, string levelname)
        {
            Log.Trace("Entered LevelNameExists");
            try
            {
                var group = LookupGroup(networkaddress, applicationaddress, groupaddress);
                if (group != null)
                {
                    return group.ObservableLevelsCache.Items.Where((g) => g.Name == levelname).Count() > 0;
                }
                return false;
            }
            finally
            {
                Log.Trace("Exited LevelNameExists");
            }
        }

        /// <summary>
        /// Lists the free channel addresses of a cached device. The candidate range depends on the
        /// application address.
        /// </summary>
        public IEnumerable<int> GetAvailableChannelAddresses(int networkaddress, int applicationaddress, int deviceaddress)
        {
            Log.Trace("Entered GetAvailableChannelAddresses");

            // Application 238 allows only addresses 0 and 1, and 228 allows 0..254. Application
            // 206, and every other application, allows 0..255. Example: for 238, a device already
            // holding channel 0 yields [1].
            int _maxChannelAddress = applicationaddress switch
            {
                238 => 1,
                206 => 255,
                228 => 254,
                _ => 255
            };
            try
            {
                var availablechanneladdresses = new List<int>();
                var device = LookupDevice(networkaddress, applicationaddress, deviceaddress);
                if (device != null)
                {
                    for (int channeladdress = 0; channeladdress <= _maxChannelAddress; channeladdress++)
                    {
                        var res = device.ObservableChannelsCache.Lookup(channeladdress);
                        if (res.HasValue == false)
                        {
                            availablechanneladdresses.Add(channeladdress);
                        }
                    }
                }
                return availablechanneladdresses;
            }
            finally
            {
                Log.Trace("Exited GetAvailableChannelAddresses");
            }
        }

        /// <summary>
        /// Lists the free sub-channel addresses of a cached channel. The 64 candidates are 0..63,
        /// and the list is empty when the channel is not cached.
        /// </summary>
        public IEnumerable<int> GetAvailableSubChannelAddresses(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress)
        {
            Log.Trace("Entered GetAvailableSubChannelAddresses");
            var _maxSubChannelAddress = 63;
            try
            {
                var availablesubchanneladdresses = new List<int>();
                var channel = LookupChannel(networkaddress, applicationaddress, deviceaddress, channeladdress);
                if (channel != null)
                {
                    for (int subchanneladdress = 0; subchanneladdress <= _maxSubChannelAddress; subchanneladdress++)
                    {
                        var res = channel.ObservableSubChannelsCache.Lookup(subchanneladdress);
                        if (res.HasValue == false)
                        {
                            availablesubchanneladdresses.Add(subchanneladdress);
                        }
                    }
                }
                return availablesubchanneladdresses;
            }
            finally
            {
                Log.Trace("Exited GetAvailableSubChannelAddresses");
            }
        }

        /// <summary>
        /// Reports whether any cached device in the application has exactly this name. It returns
        /// false when the application is not cached.
        /// </summary>
        public bool DeviceNameExists(int networkaddress, int applicationaddress, string devicename)
        {
            Log.Trace("Entered DeviceNameExists");
            try
            {
                var application = LookupApplication(networkaddress, applicationaddress);
                if (application != null)
                {
                    return application.ObservableDeviceChannelsCache.Items.Any((g) => g.Name == devicename);
                }
                return false;
            }
            finally
            {
                Log.Trace("Exited DeviceNameExists");
            }
        }

        /// <summary>
        /// Reports whether any cached channel of the device has exactly this name. It returns false
        /// when the device is not cached.
        /// </summary>
        public bool ChannelNameExists(int networkaddress, int applicationaddress, int deviceaddress, string channelname)
        {
            Log.Trace("Entered ChannelNameExists");
            try
            {
                var device = LookupDevice(networkaddress, applicationaddress, deviceaddress);
                if (device != null)
                {
                    return device.ObservableChannelsCache.Items.Any((g) => g.Name == channelname);
                }
                return false;
            }
            finally
            {
                Log.Trace("Exited ChannelNameExists");
            }
        }

        /// <summary>
        /// Reports whether any cached sub-channel of the channel has exactly this name. It returns
        /// false when the channel is not cached.
        /// </summary>
        public bool SubChannelNameExists(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, string subchannelname)
        {
            Log.Trace("Entered SubChannelNameExists");
            try
            {
                var channel = LookupChannel(networkaddress, applicationaddress, deviceaddress, channeladdress);
                if (channel != null)
                {
                    return channel.ObservableSubChannelsCache.Items.Any((g) => g.Name == subchannelname);
                }
                return false;
            }
            finally
            {
                Log.Trace("Exited SubChannelNameExists");
            }
        }
    }
}
