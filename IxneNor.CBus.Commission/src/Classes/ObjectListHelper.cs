/*
 * Reads and writes the NAC object list that sits under a system device's unit in the current
 * C-Gate project database. GetNacObjectListOIDAsync finds the system device for a network and
 * group, reads that unit's NACObjectList and returns its OID. It can also create, tag and save a
 * new list when none is present. That OID is the input to GetObjectListsAsync, which parses the
 * list's NACObject entries into models keyed by object index, and to AddOrUpdateObjectList, which
 * writes one model back property by property. All three build paths from the current project's
 * name, so a project must be loaded before any call.
 */
namespace IxneNor.CBus.Commission.Classes;

using Interfaces;
using Models;
using PropertyEditor.Model.Devices;
using Services;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ViewModels;
using Splat;

public sealed class ObjectListHelper : BaseService
{
    /// <summary>
    /// Matches keys of the object-list array reply. For example,
    /// "Project/Network[0]/Unit[3]/NACObjectList/OID" yields the propertyname "OID", which is the
    /// only property GetNacObjectListOIDAsync acts on.
    /// </summary>
    private static readonly Regex RegexObjectListPath = new (@"^Project/Network[[](?<networkindex>\d+)[]]/Unit[[](?<unitindex>\d+)[]]/NACObjectList/(?<propertyname>.*)$", RegexOptions.Compiled);
    /// <summary>
    /// Not anchored at the start, so it finds the first "!oid/Name[id]/property" segment in a key.
    /// For "!x/NACObject[2]/GroupAddress", objectid is "2" and propertyname is "GroupAddress". The
    /// property group runs to the end of the key, so deeper paths keep their slashes.
    /// </summary>
    private static readonly Regex RegexObjectPath = new (@"!(?<nacoid>[^/]+)/(\w+)\[(?<objectid>[^\]]+)\]/(?<propertyname>.+)$", RegexOptions.Compiled);
    private static object singletonlock = new ();

    #region Singleton Instance
    /// <summary>
    /// Lazy creation is thread-safe by default, so the private constructor runs exactly once, on
    /// the first read of Instance.
    /// </summary>
    private static readonly Lazy<ObjectListHelper> instance = new (() => new ObjectListHelper());
    
    public static ObjectListHelper Instance => instance.Value;
    #endregion

    private IProjectService projectservice;
    private INetworkService networkservice;
    private IDeviceService deviceservice;
    private ICGateService cgateservice;

    /// <summary>
    /// Resolves its services from the Splat locator only once. They must be registered before
    /// Instance is first read, because later registrations are not picked up by this object.
    /// </summary>
    private ObjectListHelper()
    {
        this.projectservice = Splat.Locator.Current.GetService<IProjectService>();
        this.networkservice = Splat.Locator.Current.GetService<INetworkService>();
        this.deviceservice = Splat.Locator.Current.GetService<IDeviceService>();
        this.cgateservice = Splat.Locator.Current.GetService<ICGateService>();
    }

    public async Task<string> GetNacObjectListOIDAsync(int networkAddress, int groupNumber, bool createNacObjectListIfEmpty = true)
    {
        this.Log.Info("Enter GetNacObjectListOIDAsync");
        // A result of -1 means no system device was found for this group. The method then makes no
        // database calls and returns an empty string.
        var sysdeviceaddress = await this.deviceservice.GetSysDeviceAddressUnderGroup(networkAddress, groupNumber);
        var projectname = this.projectservice.CurrentProject!.Name;
        var nacobjectlistoid = string.Empty;
        if (sysdeviceaddress != -1)
        {
            try
            {
                // The reply maps property paths to values. A null reply and an empty reply are
                // both treated as a missing list.
                IDictionary<string, string>? response = await this.cgateservice.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkAddress}]/Unit[Address={sysdeviceaddress}]/NACObjectList");

                // Order matters here: the OID returned by the add is needed to build the tag path,
                // and the save runs last, after both the list and its tag exist. If
                // createNacObjectListIfEmpty is false, an empty reply falls through and an empty
                // string is returned.
                if ((response == null || response.Count == 0) && createNacObjectListIfEmpty)
                {
                    // Create new object list
                    nacobjectlistoid = await this.cgateservice.SendDBAddCommandAsync($"//{projectname}/Project/Network[address={networkAddress}]/Unit[Address={sysdeviceaddress}]", "NACObjectList");

                    //Add NacObjectList Tag
                    await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{nacobjectlistoid}/TagName", "NacObjectList");

                    //Save Project
                    await this.cgateservice.SendProjectSaveAsync(projectname);
                }
                else if (response != null)
                {
                    foreach (var kvpair in response!)
                    {
                        string path = kvpair.Key, val = kvpair.Value;
                        MatchCollection matches = RegexObjectListPath.Matches(path);

                        Match? match = matches.FirstOrDefault();
                        if (match != null)
                        {
                            string networkindex = match.Groups["networkindex"].Value,
                                unitindex = match.Groups["unitindex"].Value,
                                propertyname = match.Groups["propertyname"].Value;

                            // Stops at the first OID entry. If no key matches, nacobjectlistoid
                            // stays empty.
                            if (propertyname == "OID")
                            {
                                nacobjectlistoid = val;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown unchanged, so callers still see the C-Gate
                // failure.
                this.Log.Error(ex);
                throw;
            }
            finally
            {
                this.Log.Info("Exit GetNacObjectListOIDAsync");
            }
        }

        return nacobjectlistoid;
    }

    public async Task<Dictionary<string, ObjectListItemModel>> GetObjectListsAsync(string nacObjectListOID)
    {
        this.Log.Info("Enter GetObjectListsAsync");
        var objectlists = new Dictionary<string, ObjectListItemModel>();

        // A null or empty OID, as returned by GetNacObjectListOIDAsync when no list exists, gives
        // an empty dictionary without contacting C-Gate.
        if (string.IsNullOrEmpty(nacObjectListOID))
        {
            return objectlists;
        }

        try
        {
            string? projectname = this.projectservice.CurrentProject!.Name;
            var objectlistresponse = await this.cgateservice.SendDBGetArrayCommandAsync($"//{projectname}/!{nacObjectListOID}/NACObject");

            // Each reply entry carries one property of one object, so an object's model is built
            // up across several entries. Keys that do not match RegexObjectPath are ignored.
            foreach (var kvpair in objectlistresponse!)
            {
                string path = kvpair.Key, val = kvpair.Value;

                MatchCollection matches = RegexObjectPath.Matches(path);

                Match? match = matches.FirstOrDefault();
                if (match != null)
                {
                    string objectindex = match.Groups["objectid"].Value,
                        propertyname = match.Groups["propertyname"].Value;

                    // Creates the model the first time an object index is seen and reuses it for
                    // that index's later properties.
                    var objectitem = objectlists!.GetValueOrDefault(objectindex);
                    if (objectitem == null)
                    {
                        objectitem = new ObjectListItemModel();
                        objectlists[objectindex] = objectitem;
                    }

                    if (propertyname == "NetworkAddress")
                    {
                        // Convert.ToInt32 throws FormatException on a non-numeric value, which
                        // ends the whole read through the catch below. The TryParse checks further
                        // down instead just leave their property unset.
                        objectitem.NetworkAddress = Convert.ToInt32(val);
                    }

                    if (propertyname == "ApplicationAddress")
                    {
                        objectitem.ApplicationAddress = Convert.ToInt32(val);
                    }

                    if (propertyname == "GroupAddress" && int.TryParse(val, out var intval))
                    {
                        objectitem.GroupAddress = intval;
                    }

                    if (propertyname == "DeviceAddress" && int.TryParse(val, out intval))
                    {
                        objectitem.DeviceId = intval;
                    }

                    if (propertyname == "ChannelAddress" && int.TryParse(val, out intval))
                    {
                        objectitem.ChannelId = intval;
                    }

                    // DaliLine fills ChannelId and DaliObjectId fills SubChannelId, which mirrors
                    // how AddOrUpdateObjectList writes emergency-exit objects.
                    if (propertyname == "DaliLine" && int.TryParse(val, out intval))
                    {
                        objectitem.ChannelId = intval;
                    }

                    if (propertyname == "DaliObjectId" && int.TryParse(val, out intval))
                    {
                        objectitem.SubChannelId = intval;
                    }

                    if (propertyname == "OID")
                    {
                        objectitem.OID = val;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            this.Log.Error(ex);
            throw;
        }

        this.Log.Info("Exit GetObjectListsAsync");
        return objectlists;
    }

    public async Task<string?> AddOrUpdateObjectList(string nacobjectlistoid, ObjectListItemModel? objectitem)
    {
        this.Log.Info("Enter AddOrUpdateObjectList");

        // Returns an empty string, not null, when there is no item, or when the item has no OID
        // and there is no list to create it under.
        if (objectitem == null || (string.IsNullOrEmpty(objectitem.OID) && string.IsNullOrEmpty(nacobjectlistoid)))
        {
            return string.Empty;
        }

        string? oid = objectitem.OID;
        var projectname = this.projectservice.CurrentProject!.Name;

        // An empty OID marks a new item. A NACObject is added under the given list, and its
        // returned OID is used for every set below and becomes the return value.
        if (string.IsNullOrEmpty(oid))
        {
            // create new object with given props
            oid = await this.cgateservice.SendDBAddCommandAsync("//" + projectname + "/!" + nacobjectlistoid, "NACObject");
        }

        //Set NetworkAddress
        await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/NetworkAddress", $"{objectitem.NetworkAddress}");

        //Set ApplicationAddress
        await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/ApplicationAddress", $"{objectitem.ApplicationAddress}");

        //Set Group Address
        await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/GroupAddress", $"{objectitem.GroupAddress}");

        //Set DeviceAddress
        await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/DeviceAddress", $"{objectitem.DeviceId}");

        // Emergency-exit items store their channel as DaliLine plus DaliObjectId instead of
        // ChannelAddress. GetObjectListsAsync reads these back into ChannelId and SubChannelId.
        if (objectitem.ApplicationAddress != CBusConstants.APPLICATION_ADDRESS_EMERGENCY_EXIT)
        {
            await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/ChannelAddress", $"{objectitem.ChannelId}");
        }
        else
        {
            await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/DaliLine", $"{objectitem.ChannelId}");
            await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/DaliObjectId", $"{objectitem.SubChannelId}");
        }

        //Set export Tag
        await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/ExportFlag", $"{objectitem.ExportTag}");

        //Set log Tag
        await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/LogFlag", $"{objectitem.LogTag}");

        //Set hip log Tag
        await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/HighPriorityLogFlag", $"{objectitem.HighpriologTag}");

        //Set comment if exists
        if (!string.IsNullOrEmpty(objectitem.CommentTag))
        {
            // Sent only for a non-empty comment, so an empty CommentTag issues no Comment set.
            await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/Comment", objectitem.CommentTag ?? "");
        }

        //Set Tags (keywords) if exists
        if (objectitem.Tags != null && objectitem.Tags.Length > 0)
        {
            // Joins the tags with commas and no spaces, so ["a","b","c"] becomes "a,b,c". A null
            // or empty array sends no Keywords set.
            StringBuilder tagbuilder = new ();
            tagbuilder.Append(objectitem.Tags[0]);
            for (var tagindex = 1; tagindex < objectitem.Tags.Length; tagindex++)
            {
                tagbuilder.Append(',');
                tagbuilder.Append(objectitem.Tags[tagindex]);
            }

            await this.cgateservice.SendDBSetCommandAsync($"//{projectname}/!{oid}/Keywords", tagbuilder.ToString() ?? "");
        }

        this.Log.Info("Exit AddOrUpdateObjectList");
        return oid;
    }
}
