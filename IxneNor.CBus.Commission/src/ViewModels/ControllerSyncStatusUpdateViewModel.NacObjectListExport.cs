/*
 * Exports one tag object into the NAC object list and can also push some of its
 * application-specific settings to the network. The method resolves the list id into the shared
 * nacobjectlistoid field on first use. It parses the object's slash-separated address, reuses a
 * matching entry from dbobjectlists or builds a new one, copies the comment, tags and flags onto
 * it, and saves it through ObjectListHelper. When includeapplicationproperties is set, it then
 * writes timeout, error-type or sub-channel properties through networkservice, chosen by
 * application address, and ignores any failure from those writes.
 */
using DynamicData;
using Newtonsoft.Json;
using NLog;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels;

public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel
{
    /// <summary>
    /// Does nothing when obj is null, when its Address is null or has fewer than three parts, or
    /// when any of the first three parts is not an integer.
    /// </summary>
    public async Task ExportToNacObjectListAsync(int networkaddress, int groupnumber, CacObjTag obj, bool includeapplicationproperties)
    {
        if (obj == null)
        {
            return;
        }
        // Once nacobjectlistoid is set, later calls reuse it even if they pass a different
        // networkaddress or groupnumber.
        if (string.IsNullOrEmpty(nacobjectlistoid))
        {
            nacobjectlistoid = await ObjectListHelper.Instance.GetNacObjectListOIDAsync(networkaddress, groupnumber, true);
        }
        if (obj.Address != null)
        {
            // The parts are network/application/group, optionally followed by channel and
            // sub-channel, e.g. "0/56/12" or "0/238/5/3/1".
            string[] addr = obj.Address.Split('/');
            if (addr.Length > 2)
            {
                int objnetworkaddress = -1;
                int objappaddress = -1;
                int objgroupaddress = -1;
                int channelid = -1;
                int subchannelid = -1;
                if (int.TryParse(addr[0], out objnetworkaddress) && int.TryParse(addr[1], out objappaddress) && int.TryParse(addr[2], out objgroupaddress))
                {
                    // A network part of 0 means the caller's network, e.g. "0/56/12" with
                    // networkaddress 254 is looked up as 254/56/12.
                    if (objnetworkaddress == 0)
                    {
                        objnetworkaddress = networkaddress;
                    }
                    ObjectListItemModel objectListItemModel;
                    // With four parts the third number is matched as DeviceId and the fourth as
                    // ChannelId. Five parts also match SubChannelId. Every other case matches the
                    // third number as GroupAddress.
                    if (addr.Length == 4 && int.TryParse(addr[3], out channelid))
                    {
                        objectListItemModel = dbobjectlists?.Values?.FirstOrDefault((ObjectListItemModel x) => x.NetworkAddress == objnetworkaddress && x.ApplicationAddress == objappaddress && x.DeviceId == objgroupaddress && x.ChannelId == channelid);
                    }
                    else if (addr.Length == 5 && int.TryParse(addr[3], out channelid) && int.TryParse(addr[4], out subchannelid))
                    {
                        objectListItemModel = dbobjectlists?.Values?.FirstOrDefault((ObjectListItemModel x) => x.NetworkAddress == objnetworkaddress && x.ApplicationAddress == objappaddress && x.DeviceId == objgroupaddress && x.ChannelId == channelid && x.SubChannelId == subchannelid);
                    }
                    else
                    {
                        objectListItemModel = dbobjectlists?.Values?.FirstOrDefault((ObjectListItemModel x) => x.NetworkAddress == objnetworkaddress && x.ApplicationAddress == objappaddress && x.GroupAddress == objgroupaddress);
                    }
                    // When no entry matches, a new one is built. Addresses with more than three
                    // parts store device and channel instead of a group address.
                    if (objectListItemModel == null)
                    {
                        objectListItemModel = new ObjectListItemModel();
                        objectListItemModel.NetworkAddress = objnetworkaddress;
                        objectListItemModel.ApplicationAddress = objappaddress;
                        if (addr.Length > 3)
                        {
                            objectListItemModel.DeviceId = objgroupaddress;
                            objectListItemModel.ChannelId = channelid;
                            if (addr.Length > 4)
                            {
                                objectListItemModel.SubChannelId = subchannelid;
                            }
                        }
                        else
                        {
                            objectListItemModel.GroupAddress = objgroupaddress;
                        }
                    }
                    objectListItemModel.CommentTag = obj.GetInternalProperty("Comment") as string;
                    if (objectListItemModel.CommentTag != null)
                    {
                        // Newlines become the two characters backslash and n, so a multi-line
                        // comment is stored on one line.
                        objectListItemModel.CommentTag = objectListItemModel.CommentTag.Replace("\n", "\\n");
                    }
                    objectListItemModel.Tags = obj.GetInternalProperty("Tags") as string[];
                    // Export, Log and Highpriolog must hold bool values. Unboxing a null or a
                    // non-bool value throws, and the item is then never saved.
                    objectListItemModel.ExportTag = (bool)obj.GetInternalProperty("Export");
                    objectListItemModel.LogTag = (bool)obj.GetInternalProperty("Log");
                    objectListItemModel.HighpriologTag = (bool)obj.GetInternalProperty("Highpriolog");
                    // The list entry is saved before any network property is written, so it
                    // persists even if the writes below fail.
                    await ObjectListHelper.Instance.AddOrUpdateObjectList(nacobjectlistoid, objectListItemModel);
                    if (includeapplicationproperties)
                    {
                        // Application 228 with a parsed channel sets that channel's timeout from
                        // Timeoutperiod. Each network write has its own empty catch, so one
                        // failure does not stop the others.
                        if (objappaddress == 228 && channelid > -1)
                        {
                            try
                            {
                                await networkservice.EditDeviceChannelTimeoutAsync(objnetworkaddress, objappaddress, objgroupaddress, channelid, obj.Timeoutperiod.ToString());
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Application 206 sends ErrorDeviceType for the device only when a device
                        // type is present. The channel number gates the call but is not passed.
                        if (objappaddress == 206 && channelid > -1 && !string.IsNullOrEmpty(obj.Errorparams?.CbeDevicetype))
                        {
                            try
                            {
                                await networkservice.EditDeviceCustomPropertyAsync(objnetworkaddress, objappaddress, objgroupaddress, "ErrorDeviceType", obj.Errorparams.CbeDevicetype);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (objappaddress == 238)
                        {
                            // For application 238, a plain three-part address sets the test
                            // group's duration test timeout, truncated to an int.
                            if (addr.Length == 3)
                            {
                                try
                                {
                                    await networkservice.SetTestGroupDTTAsync(objnetworkaddress, objgroupaddress, (int)obj.Durationtesttimeout);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // A five-part sub-channel address gets two properties, light source
                            // life and the test group it belongs to.
                            if (addr.Length == 5 && channelid > -1 && subchannelid > -1)
                            {
                                try
                                {
                                    await networkservice.EditSubChannelCustomPropertyAsync(objnetworkaddress, objappaddress, new SubChannel(objgroupaddress, channelid)
                                    {
                                        Address = subchannelid
                                    }, "LightSourceLife", obj.Lightsourcelife.ToString());
                                }
                                catch (Exception)
                                {
                                }
                                // The test group defaults to 255. It is replaced by the last part
                                // of obj.Groupaddress when that address has exactly three parts
                                // and the last one parses, e.g. "254/238/7" gives "7".
                                string testgroupaddress = 255.ToString();
                                int i = 0;
                                if (!string.IsNullOrEmpty(obj.Groupaddress) && obj.Groupaddress.Split('/').Length == 3 && int.TryParse(obj.Groupaddress.Split('/')[2], out i))
                                {
                                    testgroupaddress = i.ToString();
                                }
                                try
                                {
                                    await networkservice.EditSubChannelCustomPropertyAsync(objnetworkaddress, objappaddress, new SubChannel(objgroupaddress, channelid)
                                    {
                                        Address = subchannelid
                                    }, "TestGroupAddress", testgroupaddress);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
