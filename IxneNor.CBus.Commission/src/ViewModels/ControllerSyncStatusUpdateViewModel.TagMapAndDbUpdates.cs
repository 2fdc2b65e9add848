/*
 * Brings a controller's tag maps and object list into line with the open C-Bus project and its
 * C-Gate database. PrepareOperationData downloads the controller's tag maps and objects over HTTP,
 * reads the stored NAC_TAGMAP and NAC_OBJECTS_LIST entries, and leaves all four in fields for the
 * compare step. UpdateTagMap renames project entries and CreateNewTagMap adds missing ones. Both
 * choose the level to act on from how many '/'-separated parts the tag address has: network,
 * application, group or device, channel, subchannel. DeleteObjectFromDb needs dbobjectlists, which
 * InitializeDbObjectList loads, and AddOrUpdateObjectInDb and UpdateTagMap skip anything listed in
 * duplicatetags. Wherever a network number is parsed, 0 is replaced by localnetworkaddress.
 */
using Flurl;
using Flurl.Http;
using ReactiveUI;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IxneNor.CBus.Commission.Classes;
using System.Text.Json;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Creates only the deepest level named by the address, and only when it is missing. For
        /// example, "0/56/12" maps network 0 to the local network, finds group 12 absent, and
        /// creates it with the tag's levels. Parent levels are not created on the way down.
        /// </summary>
        private async Task CreateNewTagMap(CacCBusTagmapExt tag)
        {
            if (tag == null)
                return;

            var tagaddress = tag.Address.Split('/');
            // A one-part address names only a network, and networks are never created here; they
            // can only be looked up.
            if (tagaddress.Length <= 1)
                return;

            if (!(int.TryParse(tagaddress[0], out int netaddress)
                && int.TryParse(tagaddress[1], out int appaddress)))
                return;

            if (netaddress == 0)
                netaddress = localnetworkaddress;

            // Nothing is created under a network that networkservice does not already know.
            if (networkservice.LookupNetwork(netaddress) == null)
                return;

            if (tagaddress.Length == 2 && networkservice.LookupApplication(netaddress, appaddress) == null)
            {
                await networkservice.CreateApplicationAsync(netaddress, appaddress, tag.CBusTagmap.Application, string.Empty);
                return;
            }

            // Two-part addresses whose application already exists also stop here, because they
            // have no third part.
            if (!(tagaddress.Length > 2 && int.TryParse(tagaddress[2], out int groupaddress)))
                return;

            if (tagaddress.Length == 3 && networkservice.LookupGroup(netaddress, appaddress, groupaddress) == null)
            {
                await networkservice.CreateGroupAsync(netaddress, appaddress, groupaddress, tag.CBusTagmap.Group);

                // Each level's Value and Text pair from the tag map is created under the new
                // group, one awaited call at a time.
                foreach (var level in tag.CBusTagmap.Levels)
                {
                    await networkservice.CreateLevelAsync(netaddress, appaddress, groupaddress, level.Value, level.Text);
                }

                return;
            }

            if (!(tagaddress.Length > 3 && int.TryParse(tagaddress[3], out int channeladdress)))
                return;

            // A four-part address becomes a device channel that takes the Group and Subgroup names
            // and has no custom properties.
            if (tagaddress.Length == 4 && networkservice.LookupChannel(netaddress, appaddress, groupaddress, channeladdress) == null)
            {
                await networkservice.CreateDeviceChannelAsync(netaddress, appaddress, groupaddress, tag.CBusTagmap.Group, channeladdress,
                    tag.CBusTagmap.Subgroup, new List<CustomProperty>());
                return;
            }

            // Only addresses with exactly five parts reach the subchannel step; longer addresses
            // do nothing.
            if (!(tagaddress.Length == 5 && int.TryParse(tagaddress[4], out int subchanneladdress)))
                return;

            if (networkservice.LookupSubChannel(netaddress, appaddress, groupaddress, channeladdress, subchanneladdress) == null)
            {
                // The device and channel objects here only carry addresses and names into
                // CreateMultipleSubChannelsAsync, which receives a list holding just one
                // subchannel.
                var device = new DeviceChannel()
                {
                    Address = groupaddress,
                    Name = tag.CBusTagmap.Group
                };

                var channel = new Channel(device.Address)
                {
                    Address = channeladdress,
                    Name = tag.CBusTagmap.Subgroup
                };

                List<SubChannel> subchannels = new List<SubChannel>();
                // The new subchannel is given fixed LightSourceLife and TestGroupAddress values,
                // stored as strings.
                var customs = new List<CustomProperty>
                {
                    new CustomProperty("LightSourceLife", 1825.ToString()),
                    new CustomProperty("TestGroupAddress", 255.ToString())
                };

                CustomProperties customProperties = new CustomProperties();
                customProperties.UpdateCustomproperties(customs, new CustomPropertyCoreEqualityComparer());
                subchannels.Add(new SubChannel(groupaddress, channeladdress)
                {
                    Address = subchanneladdress,
                    Name = tag.CBusTagmap.Node,
                    CustomProperties = customProperties
                });

                await networkservice.CreateMultipleSubChannelsAsync(netaddress, appaddress, device, channel, subchannels);
            }
        }

        /// <summary>
        /// Handles tags one after another and stops at the next tag once cancellation is requested.
        /// Null tags and tags found in duplicatetags by Contains are skipped.
        /// </summary>
        private async Task UpdateTagMap(IEnumerable<CacCBusTagmapExt> tagmaps)
        {
            foreach (var tag in tagmaps)
            {
                if (ControllerCancellationToken.IsCancellationRequested)
                    break;

                if (tag == null)
                    continue;

                if (duplicatetags.Contains(tag))
                    continue;

                await UpdateTagMap(tag);
            }
        }

        /// <summary>
        /// Dispatches on the number of address parts, from 1 to 5; any other count does nothing.
        /// The tag is not null-checked here, so callers must filter nulls out.
        /// </summary>
        private async Task UpdateTagMap(CacCBusTagmapExt tag)
        {
            var tagaddress = tag.Address.Split('/');
            if (tagaddress.Length == 1)
            {
                await UpdateProjectNetwork(tag);
                return;
            }

            if (tagaddress.Length == 2)
            {
                await UpdateProjectApplication(tag);
                return;
            }

            if (tagaddress.Length == 3)
            {
                await UpdateProjectGroup(tag);
                return;
            }

            if (tagaddress.Length == 4)
            {
                await UpdateProjectDeviceChannel(tag);
                return;
            }

            if (tagaddress.Length == 5)
            {
                await UpdateProjectDeviceSubChannel(tag);
                return;
            }
        }

        /// <summary>
        /// Deletes each non-null object in order, awaiting every delete before starting the next.
        /// </summary>
        private async Task DeleteObjectFromDb(IEnumerable<CacObjTag> objs)
        {
            foreach (var obj in objs)
            {
                if (obj == null)
                    continue;

                await DeleteObjectFromDb(obj);
            }
        }

        /// <summary>
        /// Looks up the object-list entry that matches the address and deletes it by OID. Addresses
        /// with fewer than three parseable parts find nothing and send nothing.
        /// </summary>
        private async Task DeleteObjectFromDb(CacObjTag obj)
        {
            if (obj == null)
                return;

            var addresses = obj.Address.Split('/');
            ObjectListItemModel dbobj = null;
            if (addresses.Length > 2 &&
                int.TryParse(addresses[0], out int objnetworkaddress) &&
                int.TryParse(addresses[1], out int objappaddress) &&
                int.TryParse(addresses[2], out int objgroupaddress))
            {
                // Network 0 means the local network, matching how the tag-map methods treat it.
                if (objnetworkaddress == 0)
                    objnetworkaddress = localnetworkaddress;

                if (addresses.Length > 3 && int.TryParse(addresses[3], out int channelid))
                {
                    // If a fifth part is present but not a number, the lookup falls back to
                    // matching at channel level.
                    if (addresses.Length > 4 && int.TryParse(addresses[4], out int subchannelid))
                    {
                        // Delete SubChannel                         
                        dbobj = dbobjectlists.Values.FirstOrDefault(x => x.NetworkAddress == objnetworkaddress &&
                                                                x.ApplicationAddress == objappaddress &&
                                                                x.DeviceId == objgroupaddress &&
                                                                x.ChannelId == channelid &&
                                                                x.SubChannelId == subchannelid);
                    }
                    else
                        // Delete Channel                            
                        dbobj = dbobjectlists.Values.FirstOrDefault(x => x.NetworkAddress == objnetworkaddress &&
                                                                x.ApplicationAddress == objappaddress &&
                                                                x.DeviceId == objgroupaddress &&
                                                                x.ChannelId == channelid);
                }
                else
                    // Delete Device
                    dbobj = dbobjectlists.Values.FirstOrDefault(x => x.NetworkAddress == objnetworkaddress &&
                                                                x.ApplicationAddress == objappaddress &&
                                                                x.GroupAddress == objgroupaddress);
            }

            // dbobjectlists must have been filled by InitializeDbObjectList first. When several
            // entries match, the first one found is used, and entries without an OID are never
            // deleted.
            if (dbobj != null && !string.IsNullOrEmpty(dbobj.OID))
            {
                // The delete target takes the form "//<project name>/!<OID>".
                await cgateService.SendDBDeleteCommandAsync("//" + projectservice.CurrentProject.Name + "/!" + dbobj.OID);
            } 
        }

        /// <summary>
        /// Raises a change notification for StatusMessage every second for as long as
        /// statuswindowupdateenabled stays true. The recursive call is not awaited, so a caller
        /// awaiting this method waits only for the first tick while the chain keeps running.
        /// Clearing the flag ends the chain after the current delay.
        /// </summary>
        private async Task StartRefreshStatusMessage()
        {
            this.RaisePropertyChanged("StatusMessage");
            await Task.Delay(1000);
            if (statuswindowupdateenabled)
            {
                StartRefreshStatusMessage();
            }
        }

        /// <summary>
        /// Setting HttpClient to null after disposing it means a second call hits the null check
        /// and returns. Later requests through this view model need a new client.
        /// </summary>
        private void CloseHttpConnection(CBusControllerAuthenticationViewModel authenticationViewModel)
        {
            if (authenticationViewModel?.HttpClient == null)
                return;

            authenticationViewModel.HttpClient.Dispose();
            authenticationViewModel.HttpClient = null;
        }

        /// <summary>
        /// Objects are exported in order. An object is skipped when any duplicate tag has the same
        /// Address string. This matches by address, unlike the Contains check in UpdateTagMap.
        /// </summary>
        private async Task AddOrUpdateObjectInDb(int networkaddress, int groupnumber, IEnumerable<CacObjTag> objs, bool includeapplicationproperties = true)
        {
            foreach (var obj in objs)
            {
                if (obj == null)
                    continue;

                if (duplicatetags.Any(x => x.Address.Equals(obj.Address)))
                    continue;

                await ExportToNacObjectListAsync(networkaddress, groupnumber, obj, includeapplicationproperties);
            }
        }

        /// <summary>
        /// Loads the list only when it is null or empty, so a list that is already filled is never
        /// refreshed here. The object-list OID is fetched once and kept in nacobjectlistoid for
        /// later calls.
        /// </summary>
        private async Task InitializeDbObjectList(int networkaddress, int groupnumber)
        {
            if (dbobjectlists == null || !dbobjectlists.Any())
            {
                if (string.IsNullOrEmpty(nacobjectlistoid))
                {
                    nacobjectlistoid = await ObjectListHelper.Instance.GetNacObjectListOIDAsync(networkaddress, groupnumber, true);
                }
                dbobjectlists = await ObjectListHelper.Instance.GetObjectListsAsync(nacobjectlistoid);
            }
        }

        /// <summary>
        /// Needs exactly four parts. The network is parsed and checked before the other parts. The
        /// device is renamed to Group first, and then the channel is renamed to Subgroup.
        /// </summary>
        private async Task UpdateProjectDeviceChannel(CacCBusTagmapExt tag)
        {
            var tagaddress = tag.Address.Split('/');

            if (!(tagaddress.Length == 4 && int.TryParse(tagaddress[0], out int netaddress)))
                return;

            if (netaddress == 0)
                netaddress = localnetworkaddress;

            var net = networkservice.LookupNetwork(netaddress);
            if (net == null)
                return;

            // If any of the application, device or channel parts is not a number, nothing is
            // renamed.
            if (!(int.TryParse(tagaddress[1], out int appaddress) &&
                  int.TryParse(tagaddress[2], out int deviceaddress) &&
                  int.TryParse(tagaddress[3], out int channeladdress)))
                return;

            await networkservice.EditDeviceNameAsync(netaddress, appaddress, deviceaddress, tag.CBusTagmap.Group);
            await networkservice.EditDeviceChannelNameAsync(netaddress, appaddress, deviceaddress, channeladdress, tag.CBusTagmap.Subgroup);
        }

        /// <summary>
        /// Needs exactly five parts. Renames the device and the channel as the four-part case does,
        /// then edits the subchannel. The SubChannel passed in carries only its device, channel and
        /// subchannel addresses, and the names are passed alongside it.
        /// </summary>
        private async Task UpdateProjectDeviceSubChannel(CacCBusTagmapExt tag)
        {
            var tagaddress = tag.Address.Split('/');

            if (!(tagaddress.Length == 5 && int.TryParse(tagaddress[0], out int netaddress)))
                return;

            if (netaddress == 0)
                netaddress = localnetworkaddress;

            var net = networkservice.LookupNetwork(netaddress);
            if (net == null)
                return;

            if (!(int.TryParse(tagaddress[1], out int appaddress) &&
                  int.TryParse(tagaddress[2], out int deviceaddress) &&
                  int.TryParse(tagaddress[3], out int channeladdress) &&
                  int.TryParse(tagaddress[4], out int subchanneladdress)))
                return;

            await networkservice.EditDeviceNameAsync(netaddress, appaddress, deviceaddress, tag.CBusTagmap.Group);
            await networkservice.EditDeviceChannelNameAsync(netaddress, appaddress, deviceaddress, channeladdress, tag.CBusTagmap.Subgroup);
            await networkservice.EditSubChannelAsync(netaddress, appaddress, new SubChannel(deviceaddress, channeladdress) { Address = subchanneladdress },
                tag.CBusTagmap.Group, tag.CBusTagmap.Subgroup, tag.CBusTagmap.Node);
        }

        /// <summary>
        /// Needs exactly three parts and renames the group to the tag map's Group value once the
        /// network is known.
        /// </summary>
        private async Task UpdateProjectGroup(CacCBusTagmapExt tag)
        {
            var tagaddress = tag.Address.Split('/');

            if (!(tagaddress.Length == 3 && int.TryParse(tagaddress[0], out int netaddress)))
                return;

            if (netaddress == 0)
                netaddress = localnetworkaddress;

            if (networkservice.LookupNetwork(netaddress) == null)
                return;

            if (!(int.TryParse(tagaddress[1], out int appaddress) &&
                  int.TryParse(tagaddress[2], out int groupaddress)))
                return;

            await networkservice.EditGroupAsync(netaddress, appaddress, groupaddress, tag.CBusTagmap.Group);
        }

        /// <summary>
        /// Needs exactly two parts and renames the application, passing an empty string as the
        /// second text.
        /// </summary>
        private async Task UpdateProjectApplication(CacCBusTagmapExt tag)
        {
            var tagaddress = tag.Address.Split('/');

            if (!(tagaddress.Length == 2 && int.TryParse(tagaddress[0], out int netaddress)))
                return;

            if (netaddress == 0)
                netaddress = localnetworkaddress;

            if (networkservice.LookupNetwork(netaddress) == null)
                return;

            if (!(int.TryParse(tagaddress[1], out int appaddress)))
                return;

            await networkservice.EditApplicationAsync(netaddress, appaddress, tag.CBusTagmap.Application, "");
        }

        /// <summary>
        /// Split always yields at least one element, so FirstOrDefault reads the network part.
        /// UpdateTagMap sends only one-part addresses here.
        /// </summary>
        private async Task UpdateProjectNetwork(CacCBusTagmap tag)
        {

            if (!(int.TryParse(tag.Address.Split('/').FirstOrDefault(), out int netaddress)))
                return;

            if (netaddress == 0)
                netaddress = localnetworkaddress;

            if (networkservice.LookupNetwork(netaddress) == null)
                return;

            // For example, with address "0" and a local network of 254, the value at
            // //<project>/Project/Network[Address=254]/TagName is set to the tag's Network name.
            // The network number is then recorded in networkupdated.
            await cgateService.SendDBSetCommandAsync($"//{projectservice.CurrentProject.Name}/Project/Network[Address={netaddress}]/TagName", tag.CBusTagmap.Network);
            networkupdated.Add(netaddress);
        }

        /// <summary>
        /// Gathers the data in four steps: controller tag maps, controller objects, database tag
        /// map, database object list. The status messages change only while a pull is in progress,
        /// and the cancellation token is passed to both HTTP requests.
        /// </summary>
        private async Task PrepareOperationData(CBusControllerAuthenticationViewModel authenticationViewModel,
            int networkaddress,
            Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings)
        {
            // Case-insensitive matching lets JSON property names bind to the model properties
            // whatever their casing.
            JsonSerializerOptions serializeropt = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            if (PullOperationInProgress)
                statusmessage = Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_RetrieveTagmap;

            // Tag maps are downloaded only when none are cached and cancellation has not been
            // requested. After that, later calls reuse controllercbustagmaps.
            if (!ControllerCancellationToken.IsCancellationRequested && (controllercbustagmaps == null || !controllercbustagmaps.Any()))
            {
                // Each request uses basic authentication from the authentication view model and
                // the TIMEOUT_SECONDS limit. GetStringAsync throws when the response status is not
                // a success.
                var tagmapjsondata = await authenticationViewModel.HttpClient
                           .Request(CBusUtilities.GetCbusTagMapsPathSegment())
                           .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                           .WithHeader("Content-Type", "application/json")
                           .WithHeader("Accept", "application/json")
                           .WithTimeout(TIMEOUT_SECONDS)
                           .GetStringAsync(completionOption: HttpCompletionOption.ResponseContentRead, cancellationToken: ControllerCancellationToken.Token);

                controllercbustagmaps = JsonSerializer.Deserialize<CacCBusTagmapExt[]>
                                            (tagmapjsondata, serializeropt);
            }

            if (PullOperationInProgress)
                statusmessage = Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_RetrieveObjects;

            // Unlike the tag maps, the controller's objects are downloaded again on every call,
            // even after cancellation.
            var objectsjsondata = await authenticationViewModel.HttpClient
                           .Request(CBusUtilities.GetObjsPathSegment())
                           .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                           .WithHeader("Content-Type", "application/json")
                           .WithHeader("Accept", "application/json")
                           .WithTimeout(TIMEOUT_SECONDS)
                           .GetStringAsync(completionOption: HttpCompletionOption.ResponseContentRead, cancellationToken: ControllerCancellationToken.Token);

            controllercbusobjs = JsonSerializer.Deserialize<CacObjTag[]>
                                        (objectsjsondata, serializeropt);

            if (PullOperationInProgress)
                statusmessage = Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_ComparingData;

            // Both database reads use the key "<network>/p/<sysdeviceaddress>".
            var dbtagmapjson = await cgateService.SendDBGetJsonCommandAsync("NAC_TAGMAP", $"{networkaddress}/p/{sysdeviceaddress}", false);
            var dbtagmaparray = JsonSerializer.Deserialize<CacCBusTagmapExt[]>(dbtagmapjson, serializeropt);
            // The database tag maps are keyed by Address. ToDictionary throws if two entries share
            // an address, and dbtagmaps becomes null when the JSON deserializes to null.
            dbtagmaps = dbtagmaparray?.ToDictionary(x => x.Address, x => x);

            var dbobjectlistjson = await cgateService.SendDBGetJsonCommandAsync("NAC_OBJECTS_LIST", $"{networkaddress}/p/{sysdeviceaddress}", true);
            dbcbusobjs = JsonSerializer.Deserialize<CacObjTag[]>(dbobjectlistjson, serializeropt);
        }
    }
}
