/*
 * Parses CGate database responses about custom properties into the caller's nested dictionaries,
 * and creates, reads and deletes network database elements. Each MapResponseTo method matches
 * response keys against a path pattern, uses the captured indexes to find or create a
 * CustomProperty, and copies its Name or Value, storing the text "null" as null. The create
 * helpers add an element, build a "//project/!oid" path from the returned oid, set Address and
 * TagName, attach custom properties and return that path so children can be added beneath it.
 * Other methods load network addresses, delete devices without channels, clear the cache on
 * project close, parse calculated values and read DALI lighting applications with a bounded wait.
 */
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using ReactiveUI;
using DynamicData;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models.Dali.ExtParams;
using System.Text.Json;
using System.Threading.Channels;

namespace IxneNor.CBus.Commission.Services
{
    public partial class NetworkService : BaseDataService, INetworkService
    {
        /// <summary>
        /// Fills customsmap as group index → custom index → CustomProperty from a response of
        /// path/value pairs. Keys that don't match the group custom-property pattern are skipped.
        /// Entries already in the map are updated in place, so a second call with more pairs merges
        /// into the same objects. For example, two keys for group "3" and custom "1", one whose
        /// propertyname capture is Name and one whose capture is Value, produce a single
        /// CustomProperty holding both.
        /// </summary>
        private static void MapResponseToCustomGroups(IDictionary<string, string> response, Dictionary<string, Dictionary<string, CustomProperty>> customsmap)
        {
            foreach (var pair in response)
            {
                MatchCollection matches = RegexApplicationCustomGroupPath.Matches(pair.Key);
                // Only the first match in each key is used; any later matches in the same key are
                // ignored.
                Match firstmatch = matches.FirstOrDefault();
                if (firstmatch != null)
                {
                    string applicationindex = firstmatch.Groups["applicationindex"].Value;
                    string groupindex = firstmatch.Groups["groupindex"].Value;
                    string customindex = firstmatch.Groups["customindex"].Value;
                    string property = firstmatch.Groups["propertyname"].Value;

                    // The null-conditional lookup returns null whether the group or the custom
                    // index is missing, so both cases go to the creation branch below.
                    CustomProperty custom = customsmap.GetValueOrDefault(groupindex)?.GetValueOrDefault(customindex);
                    if (custom is null)
                    {
                        custom = new CustomProperty();
                        // The inner dictionary is created only once per group, so customs already
                        // added for that group are kept.
                        if (!customsmap.ContainsKey(groupindex))
                        {
                            customsmap[groupindex] = new Dictionary<string, CustomProperty>();
                        }

                        // The new object is registered before its property is set, so a key whose
                        // property is neither Name nor Value still leaves an empty CustomProperty
                        // in the map.
                        customsmap[groupindex][customindex] = custom;
                    }

                    switch (property)
                    {
                        case "Name":
                            // The literal text "null" becomes a null Name; any other text,
                            // including an empty string, is stored as given.
                            custom.Name = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        case "Value":
                            custom.Value = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as the group mapper but matches device custom-property paths and
        /// keys the outer dictionary by device index. When several pairs target the same device,
        /// custom index and property, the last pair read wins.
        /// </summary>
        private static void MapResponseToCustomDevices(IDictionary<string, string> response, Dictionary<string, Dictionary<string, CustomProperty>> customsmap)
        {
            foreach (var pair in response)
            {
                MatchCollection matches = RegexApplicationCustomDevicePath.Matches(pair.Key);
                Match firstmatch = matches.FirstOrDefault();
                if (firstmatch != null)
                {
                    string applicationindex = firstmatch.Groups["applicationindex"].Value;
                    string deviceindex = firstmatch.Groups["deviceindex"].Value;
                    string customindex = firstmatch.Groups["customindex"].Value;
                    string property = firstmatch.Groups["propertyname"].Value;

                    CustomProperty custom = customsmap.GetValueOrDefault(deviceindex)?.GetValueOrDefault(customindex);
                    if (custom is null)
                    {
                        custom = new CustomProperty();
                        if (!customsmap.ContainsKey(deviceindex))
                        {
                            customsmap[deviceindex] = new Dictionary<string, CustomProperty>();
                        }

                        customsmap[deviceindex][customindex] = custom;
                    }

                    switch (property)
                    {
                        case "Name":
                            custom.Name = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        case "Value":
                            custom.Value = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a three-level map, device index → channel index → custom index → CustomProperty,
        /// from keys matching the channel custom-property pattern. Each missing level is created on
        /// demand, so channels of several devices and customs of several channels can share one map
        /// without overwriting each other.
        /// </summary>
        private static void MapResponseToCustomDeviceChannels(IDictionary<string, string> response, Dictionary<string, Dictionary<string, Dictionary<string, CustomProperty>>> customsmap)
        {
            foreach (var pair in response)
            {
                MatchCollection matches = RegexApplicationCustomChannelPath.Matches(pair.Key);
                Match firstmatch = matches.FirstOrDefault();
                if (firstmatch != null)
                {
                    string applicationindex = firstmatch.Groups["applicationindex"].Value;
                    string deviceindex = firstmatch.Groups["deviceindex"].Value;
                    string channelindex = firstmatch.Groups["channelindex"].Value;
                    string customindex = firstmatch.Groups["customindex"].Value;
                    string property = firstmatch.Groups["propertyname"].Value;

                    // A missing level anywhere along the chain yields null, and only the absent
                    // levels are then created.
                    CustomProperty custom = customsmap.GetValueOrDefault(deviceindex)?.GetValueOrDefault(channelindex)?.GetValueOrDefault(customindex);
                    if (custom is null)
                    {
                        custom = new CustomProperty();
                        if (!customsmap.ContainsKey(deviceindex))
                        {
                            customsmap[deviceindex] = new Dictionary<string, Dictionary<string, CustomProperty>>();
                        }

                        // This is checked separately from the device level because the device
                        // entry may already exist from an earlier channel of the same device.
                        if (!customsmap[deviceindex].ContainsKey(channelindex))
                        {
                            customsmap[deviceindex][channelindex] = new Dictionary<string, CustomProperty>();
                        }

                        customsmap[deviceindex][channelindex][customindex] = custom;
                    }

                    switch (property)
                    {
                        case "Name":
                            custom.Name = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        case "Value":
                            custom.Value = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same channel pattern as the three-level mapper but keys only by channel index
        /// and then custom index. Pairs for channel "2" and custom "1" on devices "4" and "5"
        /// therefore update the same CustomProperty, and the later pair's Name or Value wins.
        /// </summary>
        private static void MapResponseToCustomChannels(IDictionary<string, string> response, Dictionary<string, Dictionary<string, CustomProperty>> customsmap)
        {
            foreach (var pair in response)
            {
                MatchCollection matches = RegexApplicationCustomChannelPath.Matches(pair.Key);
                Match firstmatch = matches.FirstOrDefault();
                if (firstmatch != null)
                {
                    string applicationindex = firstmatch.Groups["applicationindex"].Value;
                    string deviceindex = firstmatch.Groups["deviceindex"].Value;
                    string channelindex = firstmatch.Groups["channelindex"].Value;
                    string customindex = firstmatch.Groups["customindex"].Value;
                    string property = firstmatch.Groups["propertyname"].Value;

                    CustomProperty custom = customsmap?.GetValueOrDefault(channelindex)?.GetValueOrDefault(customindex);
                    if (custom is null)
                    {
                        custom = new CustomProperty();

                        if (!customsmap.ContainsKey(channelindex))
                        {
                            customsmap[channelindex] = new Dictionary<string, CustomProperty>();
                        }

                        customsmap[channelindex][customindex] = custom;
                    }

                    switch (property)
                    {
                        case "Name":
                            custom.Name = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        case "Value":
                            custom.Value = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Produces a flat map from custom index to CustomProperty for keys matching the
        /// sub-channel pattern. It is keyed only by custom index, so every matching pair with the
        /// same custom index updates one object, whatever its device or channel index.
        /// </summary>
        private static void MapResponseToSubChannelCustomProperties(IDictionary<string, string> response, Dictionary<string, CustomProperty> customsmap)
        {
            foreach (var pair in response)
            {
                MatchCollection matches = RegexApplicationCustomSubChannelPath.Matches(pair.Key);
                Match firstmatch = matches.FirstOrDefault();
                if (firstmatch != null)
                {
                    string applicationindex = firstmatch.Groups["applicationindex"].Value;
                    string deviceindex = firstmatch.Groups["deviceindex"].Value;
                    string channelindex = firstmatch.Groups["channelindex"].Value;
                    string customindex = firstmatch.Groups["customindex"].Value;
                    string property = firstmatch.Groups["propertyname"].Value;

                    CustomProperty custom = customsmap?.GetValueOrDefault(customindex);
                    if (custom is null)
                    {
                        custom = new CustomProperty();
                        customsmap[customindex] = custom;
                    }

                    switch (property)
                    {
                        case "Name":
                            custom.Name = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        case "Value":
                            custom.Value = pair.Value switch { "null" => null, _ => pair.Value };
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads every Network/Address entry of the named project with one array get and returns a
        /// map from network index to address. Keys that don't match the network path pattern are
        /// skipped, and a duplicate network index keeps the last value read.
        /// </summary>
        private async Task<IDictionary<string, int>> _LoadNetworkAddresses(string projectname)
        {
            // An empty name is rejected the same way as null, because it would yield the path
            // "///Project/Network/Address" with no project segment.
            if (string.IsNullOrEmpty(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            Dictionary<string, int> networkaddresses = new Dictionary<string, int>();
            IDictionary<string, string> response = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network/Address");
            foreach (var pair in response)
            {
                MatchCollection matches = RegexNetworkPath.Matches(pair.Key);
                Match match = matches.FirstOrDefault();
                if (match != null)
                {
                    string networkindex = match.Groups["networkindex"].Value;
                    // Convert.ToInt32 throws FormatException for non-numeric text. That exception
                    // propagates to the caller, and the addresses collected so far are discarded.
                    networkaddresses[networkindex] = Convert.ToInt32(pair.Value);
                }
            }

            return networkaddresses;
        }

        /// <summary>
        /// Adds an Application under networkpath, sets its TagName, Address and Description, then
        /// adds placeholder children. All three strings must be non-null; an empty description is
        /// accepted, and it is what CreateDefaultApplicationsAsync passes.
        /// </summary>
        private async Task _CreateApplicationAsync(string networkpath, int applicationaddress, string name, string description)
        {
            Log.Trace("Entered _CreateApplicationAsync");

            try
            {
                if (networkpath is null) throw new ArgumentNullException(nameof(networkpath));
                if (name is null) throw new ArgumentNullException(nameof(name));
                if (description is null) throw new ArgumentNullException(nameof(description));

                // Lets get the name of our project!
                var project = projectservice.CurrentProject.Name;

                // We start with an application, so let's create the application
                string applicationoid = await CGate.SendDBAddCommandAsync(networkpath, "Application");
                // The add command returns only an object id, so the new element is reached through
                // the "//project/!oid" form for the set commands that follow. For example, project
                // "Home" and oid "123" give "//Home/!123".
                string applicationpath = "//" + project + "/!" + applicationoid;
                await CGate.SendDBSetCommandAsync(applicationpath + "/TagName", name);
                await CGate.SendDBSetCommandAsync(applicationpath + "/Address", applicationaddress.ToString());
                await CGate.SendDBSetCommandAsync(applicationpath + "/Description", description);

                (string Type, string TagName, string Address)[] items = { ("Group", "<Unused>", 255.ToString()) };
                if (CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress))
                    items = new[] { ("Group", "<Unused>", 255.ToString()), ("Device", "<Unused>", 255.ToString()) };

                foreach (var item in items)
                {
                    // Each placeholder is added and configured before the next one starts, so a
                    // failure part way through leaves the earlier elements in the database.
                    string groupoid = await CGate.SendDBAddCommandAsync(applicationpath ?? "", item.Type);
                    string grouppath = "//" + project + "/!" + groupoid;
                    await CGate.SendDBSetCommandAsync(grouppath + "/TagName", item.TagName);
                    await CGate.SendDBSetCommandAsync(grouppath + "/Address", item.Address);
                }
            }
            finally
            {
                // The exit is logged in finally so it appears even when an argument check or a
                // command throws.
                Log.Trace("Exited _CreateApplicationAsync");
            }
        }

        /// <summary>
        /// Creates the default applications under the network with the given oid, one per array
        /// entry, where each entry is a tag name and an application address.
        /// </summary>
        private async Task CreateDefaultApplicationsAsync(string networkoid)
        {
            Log.Trace("Entered CreateDefaultApplicationsAsync");

            if (networkoid is null) throw new ArgumentNullException(nameof(networkoid));

            var applications = new[]
            {
               ("<Unused>", 255),
               ("Lighting", 56),
               ("Trigger", 202),
               ("Enable", 203)
            };

            var project = projectservice.CurrentProject.Name;
            // The network is reached by its oid here, unlike the address-based parents used by the
            // group and device helpers.
            string path = "//" + project + "/!" + networkoid;
            // Each application is awaited before the next starts, so an exception stops the loop
            // and leaves the earlier applications in place.
            foreach (var app in applications)
            {
                await _CreateApplicationAsync(path, app.Item2, app.Item1, "");
            }

            // This exit log is not in a finally block, so it is skipped when any creation throws.
            Log.Trace("Exited CreateDefaultApplicationsAsync");
        }

        /// <summary>
        /// Adds a Group under the application selected by network and application address, for
        /// example dbaddress "254/56" for network 254 and application 56. It then sets Address and
        /// TagName, attaches the customs, and returns the oid-based path of the new group.
        /// </summary>
        private async Task<string> _CreateGroupAsync(int networkaddress, int applicationaddress, int groupaddress, string name, IEnumerable<CustomProperty> customs = null)
        {
            Log.Trace("Entered");

            // This check runs before the try, so a null name logs Entered without a matching
            // Exited.
            if (name is null) throw new ArgumentNullException(nameof(name));

            try
            {
                // A null customs list becomes an empty one, so _CreateMultipleCustomProperties
                // always receives a sequence.
                customs ??= new List<CustomProperty>();
                string groupoid = await CGate.SendDBAddCommandAsync(dbaddress: $"{networkaddress}/{applicationaddress}", elementname: "Group");
                string grouppath = "//" + ProjectName + "/!" + groupoid;
                await CGate.SendDBSetCommandAsync(grouppath + "/Address", groupaddress.ToString());
                await CGate.SendDBSetCommandAsync(grouppath + "/TagName", name);

                await _CreateMultipleCustomProperties(customs, grouppath);

                return grouppath;
            }
            finally
            {
                Log.Trace("Exited");
            }
        }

        /// <summary>
        /// Adds a Level under the group selected by network, application and group address, using
        /// the safe add command, which is given the level address and tag name in one call.
        /// </summary>
        private async Task _CreateLevelAsync(int networkaddress, int applicationaddress, int groupaddress, int leveladdress, string name)
        {
            Log.Trace("Entered _CreateLevelAsync");

            try
            {
                string leveloid = await CGate.SendDBAddSafeCommandAsync(dbaddress: $"{networkaddress}/{applicationaddress}/{groupaddress}", elementname: "Level", elementaddress: leveladdress.ToString(), tagname: name);

                // When the safe add returns null, no path is built and Value stays unset.
                // Otherwise Value is set to the level address, so level 7 gets the Value "7".
                if (leveloid != null)
                {
                    string levelpath = "//" + ProjectName + "/!" + leveloid;
                    await CGate.SendDBSetCommandAsync(levelpath + "/Value", leveladdress.ToString());
                }
            }
            finally
            {
                Log.Trace("Exited _CreateLevelAsync");
            }
        }

        /// <summary>
        /// Adds a Device under the application with the given network and application address, sets
        /// its Address and TagName, attaches the customs, and returns its oid-based path, which
        /// _CreateChannelAsync can take as devicePath.
        /// </summary>
        private async Task<string> _CreateDeviceAsync(int networkaddress, int applicationaddress, int deviceaddress, string name, IEnumerable<CustomProperty> customs = null)
        {
            Log.Trace("Entered _CreateDeviceAsync");

            if (name is null) throw new ArgumentNullException(nameof(name));
            try
            {
                customs ??= new List<CustomProperty>();
                string deviceoid = await CGate.SendDBAddCommandAsync(dbaddress: $"{networkaddress}/{applicationaddress}", elementname: "Device");
                string devicepath = "//" + ProjectName + "/!" + deviceoid;
                await CGate.SendDBSetCommandAsync(devicepath + "/Address", deviceaddress.ToString());
                await CGate.SendDBSetCommandAsync(devicepath + "/TagName", name);

                await _CreateMultipleCustomProperties(customs, devicepath);

                return devicepath;
            }
            finally
            {
                Log.Trace("Exited _CreateDeviceAsync");
            }
        }

        /// <summary>
        /// Adds a Channel under a device and returns the channel's oid-based path. When devicePath
        /// is null or empty, the parent is found by address selectors; for example, project "Home",
        /// network 254, application 56 and device 4 give
        /// "//Home/Project/Network[Address=254]/Application[Address=56]/Device[Address=4]". Passing
        /// the path returned by _CreateDeviceAsync uses that path instead.
        /// </summary>
        private async Task<string> _CreateChannelAsync(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress,
            string name, string devicePath = null, IEnumerable<CustomProperty> customs = null)
        {
            Log.Trace("Entered _CreateChannelAsync");

            if (name is null) throw new ArgumentNullException(nameof(name));
            try
            {
                // construct the device path if it is not specified in the parameter
                if (string.IsNullOrEmpty(devicePath))
                    devicePath = $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]" +
                             $"/Device[Address={deviceaddress}]";

                customs ??= new List<CustomProperty>();
                string channeloid = await CGate.SendDBAddCommandAsync(dbaddress: devicePath, elementname: "Channel");
                string channelpath = "//" + ProjectName + "/!" + channeloid;
                await CGate.SendDBSetCommandAsync(channelpath + "/Address", channeladdress.ToString());
                await CGate.SendDBSetCommandAsync(channelpath + "/TagName", name);
                await _CreateMultipleCustomProperties(customs, channelpath);

                return channelpath;
            }
            finally
            {
                Log.Trace("Exited _CreateChannelAsync");
            }
        }

        /// <summary>
        /// Adds a SubChannel under a channel in the same way. channelPath defaults to an
        /// address-selector path ending in Channel[Address=channeladdress], and the method returns
        /// the oid-based path of the new sub-channel.
        /// </summary>
        private async Task<string> _CreateSubChannelAsync(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, int subchanneladdress,
            string name, string channelPath = null, IEnumerable<CustomProperty> customs = null)
        {
            Log.Trace("Entered _CreateChannelAsync");

            if (name is null) throw new ArgumentNullException(nameof(name));
            try
            {
                // construct the channel path if it is not specified in the parameter
                if (string.IsNullOrEmpty(channelPath))
                    channelPath = $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]" +
                             $"/Device[Address={deviceaddress}]/Channel[Address={channeladdress}]";
                customs ??= new List<CustomProperty>();
                string subchanneloid = await CGate.SendDBAddCommandAsync(dbaddress: channelPath, elementname: "SubChannel");
                string subchannelpath = "//" + ProjectName + "/!" + subchanneloid;
                await CGate.SendDBSetCommandAsync(subchannelpath + "/Address", subchanneladdress.ToString());
                await CGate.SendDBSetCommandAsync(subchannelpath + "/TagName", name);
                await _CreateMultipleCustomProperties(customs, subchannelpath);

                return subchannelpath;
            }
            finally
            {
                Log.Trace("Exited _CreateChannelAsync");
            }
        }

        /// <summary>
        /// Deletes a device only when it exists and has no Channel children; in every other case it
        /// changes nothing.
        /// </summary>
        private async Task _DeleteDeviceWithoutChannelAsync(int networkaddress, int applicationaddress, int deviceaddress)
        {
            Log.Trace("Entered _DeleteDeviceWithoutChannelAsync");

            try
            {
                // If not connected we throw!
                CheckCGateConnection();

                // Set up our device path
                string devicepath = $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]" +
                                    $"/Device[Address={deviceaddress}]";

                // Does the device exist
                var deviceresponse = await CGate.SendDBGetArrayCommandAsync(devicepath);
                // An empty array response is taken to mean that the device path matched nothing,
                // so nothing is deleted.
                if (deviceresponse.Any())
                {
                    // get the channels beneath the device
                    var response = await CGate.SendDBGetArrayCommandAsync($"{devicepath}/Channel");
                    // Deletion happens only when the channel list is empty, so a device that still
                    // has channels is left in place.
                    if (!response.Any()) //check if we have channels
                    {
                        await CGate.SendDBDeleteCommandAsync(devicepath);
                    }
                }
            }
            finally
            {
                Log.Trace("Exited _DeleteDeviceWithoutChannelAsync");
            }
        }

        /// <summary>
        /// Clears networkscache when the project closes, so nothing from the closed project remains
        /// in it.
        /// </summary>
        private void HandleProjectClosed()
        {
            Log.Trace("Entered HandleProjectClosed");

            networkscache.Clear();

            Log.Trace("Exited HandleProjectClosed");
        }

        /// <summary>
        /// Processes a database get command response and converts it into an `int` value - should be used for calculated expression.
        /// </summary>
        /// <param name="commandResponse">A valid database get command response.</param>
        /// <returns></returns>
        private int ProcessCommandResponseAndGetNetworkCalculatedValue(string commandResponse)
        {
            // The value starts at zero, so every early return below yields 0.
            decimal response = new decimal();
            if (string.IsNullOrEmpty(commandResponse)) 
                return Convert.ToInt32(response);

            // No '=' - just return response
            if (!commandResponse.Contains('=')) 
                return Convert.ToInt32(response);

            // Empty pieces are dropped, so "=5" splits into one element and returns 0, while
            // "Value=5" gives ["Value","5"]. Only the second piece is parsed, so "a=b=3" parses
            // "b" and returns 0.
            string[] respArr = commandResponse.Split('=', StringSplitOptions.RemoveEmptyEntries);
            if (respArr.Length <= 1) return Convert.ToInt32(response);

            // Convert to int
            string curNetworkValue = respArr[1];
            // When parsing fails, TryParse sets response to 0, so unparsable text also returns 0.
            // Leading and trailing spaces are accepted, so " 7" parses as 7.
            bool success = decimal.TryParse(curNetworkValue, out response);

            // Convert.ToInt32 rounds half to even, so 12.5 gives 12 and 13.5 gives 14. It throws
            // OverflowException for values outside the int range.
            return Convert.ToInt32(response);
        }

        /// <summary>
        /// Reads a device's four DALI lighting application addresses through a DALI session and
        /// returns them in App1 to App4 order. The list starts as four 255 entries and is returned
        /// unchanged on timeout, on a null response, or on any exception, so callers always get
        /// four values.
        /// </summary>
        public IList<int> TryGetDaliProjectDeviceLightingApplications(int networkaddress, int deviceaddress)
        {
            List<int> daliDeviceApplications = new () { 255, 255, 255, 255 };
            try
            {
                // Check CGate Connection
                CheckCGateConnection();

                // Get project name
                string projectname = projectservice.CurrentProject.Name;

                string sessionid = CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, true);

                // Generate the get path and command
                string path = "catalog/extParams/proxy/lightingApplications";

                
                // Observable.Start runs the async lambda on the scheduler's thread pool and emits
                // the Task the lambda returns, not the string. A CommandException from the DALI
                // get is logged and turned into "null", so it ends in the default values instead
                // of an error.
                var task = Observable.Start(async () =>
                {
                    try
                    {
                        return await CGate.SendDaliGetCommandAsync(sessionid, path, priority: CommandPriority.LevelSource);
                    }
                    catch (CommandException ce)
                    {
                        Log.Warn(ce);

                        // Returning "null" converts into null string when deserializer is called
                        return "null";
                    }
                }, schedulerservice.ThreadPool);


                // The first Wait blocks until the observable emits the Task, which happens once
                // the lambda reaches its first await. The second Wait allows at most 500 ms for
                // the command itself. On timeout the request is not cancelled and keeps running
                // while the defaults are returned.
                var taskop = task.Wait();
                if (taskop.Wait(500))
                {
                    // If we got a response, we should deal with it after this!
                    string response = taskop.Result;

                    // Deserialize to get the model we want
                    var appsResponse = DaliJsonConvert.DeserializeObject<LightingApplicationsResponse>(response);
                    // A "null" response deserializes to null, which leaves all four defaults in
                    // place.
                    if (appsResponse != null)
                    {
                        daliDeviceApplications[0] = appsResponse.App1;
                        daliDeviceApplications[1] = appsResponse.App2;
                        daliDeviceApplications[2] = appsResponse.App3;
                        daliDeviceApplications[3] = appsResponse.App4;
                    }
                }
                else
                {
                    Log.Error("TryGetDaliProjectDeviceLightingApplications failed task timeout response");
                }
            }
            catch (CommandException wtfex)
            {
                // A CommandException can reach this handler only from code outside the lambda. The
                // lambda catches its own, and Task.Wait wraps task faults in AggregateException.
                Log.Error(wtfex, "TryGetDaliProjectDeviceLightingApplications failed to acquire dali project lighting applications");
            }
            catch (JsonException jex)
            {
                Log.Error(jex, "TryGetDaliProjectDeviceLightingApplications failed to deserialize the response");
            }
            catch (Exception ex)
            {
                // Task faults other than CommandException arrive here wrapped in
                // AggregateException by Task.Wait, and the defaults are still returned.
                Log.Error(ex, "TryGetDaliProjectDeviceLightingApplications failed task await response");
            }

            return daliDeviceApplications;
        }
    }
}
