/*
 * Edits settings for device channels and groups in a project held by the CGate connection, and
 * moves group lists through the Windows clipboard. Most public methods follow the same order:
 * validate the addresses, call CheckCGateConnection, send CGate database commands, save the
 * project with SendProjectSaveAsync, and then reload the cached application's channels or groups
 * so that bound views show the change. Copying builds a JSON data object of group addresses.
 * Pasting either copies groups from a source project or turns CSV clipboard rows into groups that
 * are renamed or created. Custom properties such as TimeoutPeriod, UnitCode and DTT are always
 * written in two steps: the custom-properties container is created under the object's path, then
 * the name/value pair is set under the path it returns.
 */
using System;
using System.Linq;

namespace IxneNor.CBus.Commission.Services
{
    public partial class NetworkService : BaseDataService, IxneNor.CBus.Services.INetworkService
    {
        /// <summary>
        /// Stores the timeout text unparsed as the channel's TimeoutPeriod custom property, so an
        /// empty string is accepted and only null is rejected. It writes only when LookupChannel
        /// finds the channel in the cache. An unknown channel returns without error and without any
        /// database command.
        /// </summary>
        public async System.Threading.Tasks.Task EditDeviceChannelTimeoutAsync(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, string timeout)
        {
            this.Log.Trace("Entered EditDeviceChannelTimeoutAsync");
            // Argument checks run before the try block. A rejected argument therefore logs the
            // Entered trace but never the Exited trace.
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            // Unlike the group methods, which accept any application from 0 to 254, channel edits
            // accept only applications listed in APPLICATIONS_DEVICE_CHANNEL_STRUCTURES. The
            // message lists them joined with " or ".
            if (!IxneNor.CBus.Core.CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress))
            {
                throw new System.ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be either {string.Join(" or ", IxneNor.CBus.Core.CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES)}");
            }

            if (deviceaddress < 0 || deviceaddress > 255)
            {
                throw new System.ArgumentOutOfRangeException(nameof(deviceaddress), deviceaddress, $"{nameof(deviceaddress)} should be within {0} and {255}");
            }

            // Devices are accepted from 0 to 255 and channels from 0 to 256, both inclusive.
            if (channeladdress < 0 || channeladdress > 256)
            {
                throw new System.ArgumentOutOfRangeException(nameof(channeladdress), channeladdress, $"{nameof(channeladdress)} should be within {0} and {256}");
            }

            if (timeout is null)
            {
                throw new System.ArgumentNullException(nameof(timeout));
            }

            try
            {
                // The connection check comes before the cache lookup and any database command.
                this.CheckCGateConnection();
                var lookupchannel = this.LookupChannel(networkaddress, applicationaddress, deviceaddress, channeladdress);
                var channelExists = lookupchannel is object;
                if (channelExists)
                {
                    // Creating the container first gives the setter a path to write under. The
                    // parent path uses the Network[Address=n]/.../Channel[Address=c] form, built
                    // from the current ProjectName.
                    var custompropertiespath = await this._TryCreateCustomPropertiesAsync(parentpath: $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceaddress}]/Channel[Address={channeladdress}]");
                    var timeoutcustomprop = new IxneNor.CBus.Models.CustomProperty("TimeoutPeriod", timeout);
                    custompropertiespath = await this._TrySetCustomPropertyNameValueAsync(timeoutcustomprop, custompropertiespath: custompropertiespath);
                    // The save comes before the reload so that the reloaded channel data is read
                    // from the saved project.
                    await this.CGate.SendProjectSaveAsync(ProjectName);
                    // The reload happens only if the application is cached. Otherwise the saved
                    // value becomes visible only when the application is loaded later.
                    if (this.LookupApplication(networkaddress, applicationaddress) is not null)
                    {
                        await this.LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                    }
                }
            }
            finally
            {
                this.Log.Trace("Exited EditDeviceChannelTimeoutAsync");
            }
        }

        /// <summary>
        /// Follows the same steps as the timeout edit, but writes the UnitCode custom property. The
        /// unit code string is stored as given.
        /// </summary>
        public async System.Threading.Tasks.Task EditDeviceChannelUnitTypeAsync(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, string unitcode)
        {
            this.Log.Trace("Entered EditDeviceChannelUnitTypeAsync");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            if (!IxneNor.CBus.Core.CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress))
            {
                throw new System.ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be either {string.Join(" or ", IxneNor.CBus.Core.CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES)}");
            }

            if (deviceaddress < 0 || deviceaddress > 255)
            {
                throw new System.ArgumentOutOfRangeException(nameof(deviceaddress), deviceaddress, $"{nameof(deviceaddress)} should be within {0} and {255}");
            }

            if (channeladdress < 0 || channeladdress > 256)
            {
                throw new System.ArgumentOutOfRangeException(nameof(channeladdress), channeladdress, $"{nameof(channeladdress)} should be within {0} and {256}");
            }

            if (unitcode is null)
            {
                throw new System.ArgumentNullException(nameof(unitcode));
            }

            try
            {
                // The connection check comes before the cache lookup and the property write.
                this.CheckCGateConnection();
                var lookupchannel = this.LookupChannel(networkaddress, applicationaddress, deviceaddress, channeladdress);
                var channelExists = lookupchannel is object;
                if (channelExists)
                {
                    var custompropertiespath = await this._TryCreateCustomPropertiesAsync(parentpath: $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceaddress}]/Channel[Address={channeladdress}]");
                    var unitcodecustomprop = new IxneNor.CBus.Models.CustomProperty("UnitCode", unitcode);
                    custompropertiespath = await this._TrySetCustomPropertyNameValueAsync(unitcodecustomprop, custompropertiespath: custompropertiespath);
                    await this.CGate.SendProjectSaveAsync(ProjectName);
                    // Refreshes the cached channels only when the application is present in the
                    // cache.
                    if (this.LookupApplication(networkaddress, applicationaddress) is not null)
                    {
                        await this.LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                    }
                }
            }
            finally
            {
                this.Log.Trace("Exited EditDeviceChannelUnitTypeAsync");
            }
        }

        /// <summary>
        /// Builds a single-network, single-application CBusDataObject whose groups carry only their
        /// addresses, with no names, and puts it on the WPF clipboard. WPF clipboard calls need an
        /// STA thread, such as the UI thread.
        /// </summary>
        public void CopyGroupsToClipboard(int networkaddress, int applicationaddress, System.Collections.Generic.IEnumerable<int> groupaddresses)
        {
            this.Log.Trace("Entered CopyGroupsToClipboard");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            if (applicationaddress < 0 || applicationaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be within {0} and {254}");
            }

            if (groupaddresses is null)
            {
                throw new System.ArgumentNullException(nameof(groupaddresses));
            }

            // Every address is checked before anything is built. One out-of-range address
            // therefore throws and leaves the clipboard unchanged.
            var maxgroupaddress = IxneNor.CBus.Core.CBusConstants.GetMaxGroupAddressPerApplication(applicationAddress: applicationaddress);
            foreach (var groupaddress in groupaddresses)
            {
                if (groupaddress < 0 || groupaddress > maxgroupaddress)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(groupaddress), groupaddress, $"{nameof(groupaddress)} should be within {0} and {maxgroupaddress}");
                }
            }

            // The Select is deferred and only runs when ToArray is called inside the initializer.
            // An empty address list yields an application with an empty Groups array.
            var corrections = groupaddresses.Select(static x => new IxneNor.CBus.Services.DOGroup() { Address = x });
            var serializationdata = new IxneNor.CBus.Services.CBusDataObject()
            {
                Project = new IxneNor.CBus.Services.DOProject()
                {
                    Name = this.projectservice.CurrentProject.Name,
                    Networks = new IxneNor.CBus.Services.DONetwork[]
                    {
                        new IxneNor.CBus.Services.DONetwork()
                        {
                            Address = networkaddress,
                            Applications = new IxneNor.CBus.Services.DOApplication[]
                            {
                                new IxneNor.CBus.Services.DOApplication()
                                {
                                    Address = applicationaddress,
                                    Groups = corrections.ToArray()
                                }
                            }
                        }
                    }
                },
                NodeType = CBus.Models.CBusNodeType.Group
            };

            // The object goes onto the clipboard in several formats. The same indented JSON text
            // is stored under the string type, OemText and the custom "CBusGroup" format, and the
            // object itself is stored under DataFormats.Serializable. This lets a reader pick
            // whichever format it understands.
            var serialized = System.Text.Json.JsonSerializer.Serialize(serializationdata, new System.Text.Json.JsonSerializerOptions() { WriteIndented = true });
            var dataObject = new System.Windows.DataObject();
            dataObject.SetData(typeof(string), serialized);
            dataObject.SetData(System.Windows.DataFormats.Serializable, serializationdata);
            dataObject.SetData(System.Windows.DataFormats.OemText, serialized);
            dataObject.SetData("CBusGroup", serialized);
            // SetDataObject replaces the whole clipboard content. The Exited trace is not in a
            // finally block, so an exception here skips it.
            System.Windows.Clipboard.SetDataObject(dataObject);
            this.Log.Trace("Exited CopyGroupsToClipboard");
        }

        /// <summary>
        /// Reads the applications of one network from the named project, which may differ from the
        /// current ProjectName, for example when a paste comes from another project. A null or
        /// empty filter returns every application. Otherwise only applications whose Address is in
        /// the filter are returned.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IxneNor.CBus.Models.Application>> GetApplicationsAsync(string projectname, int networkaddress, System.Collections.Generic.IEnumerable<int> sourceapplicationaddresses = null)
        {
            this.Log.Trace("Entered GetApplicationsAsync");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            // Turning null into an empty array lets Any() below mean "a filter was given".
            sourceapplicationaddresses ??= System.Array.Empty<int>();

            foreach (var applicationaddress in sourceapplicationaddresses)
            {
                if (applicationaddress < 0 || applicationaddress > 254)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be within {0} and {254}");
                }
            }

            try
            {
                this.CheckCGateConnection();
                // One array query returns every Application record under the network path.
                // MapResponseToApplications then folds the records into the dictionary.
                var response = await this.CGate.SendDBGetArrayCommandAsync(parameteraddress: $"//{projectname}/Project/Network[Address={networkaddress}]/Application");
                var applications = new System.Collections.Generic.Dictionary<string, IxneNor.CBus.Models.Application>();
                MapResponseToApplications(response, applications);
                if (sourceapplicationaddresses.Any())
                {
                    // The Where is lazy and runs each time the result is enumerated. A lazy filter
                    // sequence passed by the caller is re-enumerated for each application.
                    return applications.Values.Where(x => sourceapplicationaddresses.Contains(x.Address));
                }
                else
                {
                    return applications.Values;
                }
            }
            finally
            {
                this.Log.Trace("Exited GetApplicationsAsync");
            }
        }

        /// <summary>
        /// Works like GetApplicationsAsync, one level down. It returns the groups of one
        /// application, optionally filtered by address. Filter addresses must lie within the
        /// application's maximum group address from GetMaxGroupAddressPerApplication.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IxneNor.CBus.Models.Group>> GetGroupsAsync(string projectname, int networkaddress, int applicationaddress, System.Collections.Generic.IEnumerable<int> sourcegroupsaddresses = null)
        {
            this.Log.Trace("Entered GetGroupsAsync");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            if (applicationaddress < 0 || applicationaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be within {0} and {254}");
            }

            sourcegroupsaddresses ??= System.Array.Empty<int>();
            var maxgroupaddress = IxneNor.CBus.Core.CBusConstants.GetMaxGroupAddressPerApplication(applicationAddress: applicationaddress);

            foreach (var groupaddress in sourcegroupsaddresses)
            {
                if (groupaddress < 0 || groupaddress > maxgroupaddress)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(groupaddress), groupaddress, $"{nameof(groupaddress)} should be within {0} and {maxgroupaddress}");
                }
            }

            try
            {
                this.CheckCGateConnection();
                var response = await this.CGate.SendDBGetArrayCommandAsync(parameteraddress: $"//{projectname}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group");
                var groups = new System.Collections.Generic.Dictionary<string, IxneNor.CBus.Models.Group>();
                // MapResponseToGroups fills the dictionary from the array response. Only its
                // Values are returned.
                MapResponseToGroups(response, groups);
                if (sourcegroupsaddresses.Any())
                {
                    return groups.Values.Where(x => sourcegroupsaddresses.Contains(x.Address));
                }
                else
                {
                    return groups.Values;
                }
            }
            finally
            {
                this.Log.Trace("Exited GetGroupsAsync");
            }
        }

        /// <summary>
        /// Copies the selected groups of a source project, network and application into the current
        /// project's network and application. Remapped entries give a chosen destination address
        /// and tag name for particular source groups. The method deletes occupied destinations,
        /// copies, saves and reloads the destination groups.
        /// </summary>
        public async System.Threading.Tasks.Task PasteGroupsAsync(int networkaddress, int applicationaddress, string sourceprojectname, int sourcenetworkaddress, int sourceapplicationaddress, System.Collections.Generic.IEnumerable<int> sourcegroupsaddresses, System.Collections.Generic.IEnumerable<IxneNor.CBus.Services.RemappedPasteData> destinationremapped)
        {
            this.Log.Trace("Entered PasteGroupsAsync");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            if (applicationaddress < 0 || applicationaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be within {0} and {254}");
            }

            if (string.IsNullOrWhiteSpace(sourceprojectname))
            {
                throw new System.ArgumentNullException(nameof(sourceprojectname));
            }

            if (sourcenetworkaddress < 0 || sourcenetworkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(sourcenetworkaddress), sourcenetworkaddress, $"{nameof(sourcenetworkaddress)} should be within {0} and {254}");
            }

            if (sourceapplicationaddress < 0 || sourceapplicationaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(sourceapplicationaddress), sourceapplicationaddress, $"{nameof(sourceapplicationaddress)} should be within {0} and {254}");
            }

            if (sourcegroupsaddresses is null)
            {
                throw new System.ArgumentNullException(nameof(sourcegroupsaddresses));
            }

            // Decides whether the applications are compatible. If the destination is in the
            // subchannel set, or else in the channel set, the source application must be identical
            // to it. Otherwise the source must not be in the subchannel set. For example, a
            // destination in neither set with a source in the subchannel set gives false, which
            // throws below.
            var source = IxneNor.CBus.Core.CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES.Contains(applicationaddress) ? applicationaddress == sourceapplicationaddress : IxneNor.CBus.Core.CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress) ? applicationaddress == sourceapplicationaddress : !IxneNor.CBus.Core.CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES.Contains(sourceapplicationaddress);
            var destinationcompatible = source;
            if (!destinationcompatible)
            {
                throw new System.NotSupportedException($"{nameof(sourceapplicationaddress)} - ({sourceapplicationaddress}) should be compatable with {nameof(applicationaddress)} in destination - ({applicationaddress})");
            }

            // Source addresses and remapped addresses are all checked against the destination
            // application's maximum group address.
            var maxgroupaddress = IxneNor.CBus.Core.CBusConstants.GetMaxGroupAddressPerApplication(applicationAddress: applicationaddress);
            foreach (var sourceaddress in sourcegroupsaddresses)
            {
                if (sourceaddress < 0 || sourceaddress > maxgroupaddress)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(sourceaddress), sourceaddress, $"{nameof(sourceaddress)} should be within {0} and {maxgroupaddress}");
                }
            }

            if (destinationremapped is null)
            {
                throw new System.ArgumentNullException(nameof(destinationremapped));
            }

            foreach (var destinationdata in destinationremapped)
            {
                if (destinationdata.SourceAddress < 0 || destinationdata.SourceAddress > maxgroupaddress)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(destinationdata.SourceAddress), destinationdata.SourceAddress, $"{nameof(destinationdata.SourceAddress)} should be within {0} and {maxgroupaddress}");
                }

                if (destinationdata.DestinationAddress < 0 || destinationdata.DestinationAddress > maxgroupaddress)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(destinationdata.DestinationAddress), destinationdata.DestinationAddress, $"{nameof(destinationdata.DestinationAddress)} should be within {0} and {maxgroupaddress}");
                }

                if (string.IsNullOrWhiteSpace(destinationdata.DestinationTagName))
                {
                    throw new System.ArgumentNullException(nameof(destinationdata.DestinationTagName));
                }
            }

            // From here on there is no try/finally, so an exception skips the Exited trace.
            this.CheckCGateConnection();
            var availableaddresses = this.GetAvailableGroupAddresses(networkaddress, applicationaddress);
            // Every remapped destination address that is not free is collected, including entries
            // whose source is not among the selected groups. Those groups are deleted before
            // copying, so the copies overwrite them. The query is deferred and is evaluated both
            // by Any() and by DeleteGroupsAsync.
            var occupiedAddress = destinationremapped.Where(i => !availableaddresses.Contains(i.DestinationAddress)).Select(static x => x.DestinationAddress);
            if (occupiedAddress.Any())
            {
                await this.DeleteGroupsAsync(networkaddress, applicationaddress, occupiedAddress);
            }

            // Only remapped entries whose source is selected are copied with an explicit
            // destination address and tag name. The source and destination use the short
            // //project/network/application/group path form.
            var reformattedaddress = destinationremapped.Where(x => sourcegroupsaddresses.Contains(x.SourceAddress));
            foreach (var item in reformattedaddress)
            {
                await this.CGate.SendDBCopySafeCommandAsync($"//{sourceprojectname}/{sourcenetworkaddress}/{sourceapplicationaddress}/{item.SourceAddress}", $"//{ProjectName}/{networkaddress}/{applicationaddress}", item.DestinationAddress.ToString(), item.DestinationTagName);
            }

            // Selected groups without a remap entry are copied with the two-argument overload. For
            // example, with selected {1,2,3} and remap {2→10,"Hall"}, group 2 is copied as 10
            // "Hall", and groups 1 and 3 go through this loop.
            var remainedaddresses = sourcegroupsaddresses.Where(x => !reformattedaddress.Select(static a => a.SourceAddress).Contains(x));
            foreach (var copysource in remainedaddresses)
            {
                await this.CGate.SendDBCopySafeCommandAsync($"//{sourceprojectname}/{sourcenetworkaddress}/{sourceapplicationaddress}/{copysource}", $"//{ProjectName}/{networkaddress}/{applicationaddress}");
            }

            // The project is saved before the reload so that LoadGroupsForApplicationAsync reads
            // the pasted groups.
            await this.CGate.SendProjectSaveAsync(ProjectName);
            await this.LoadGroupsForApplicationAsync(networkaddress, applicationaddress);
            this.Log.Trace("Exited PasteGroupsAsync");
        }

        /// <summary>
        /// Reads CSV text from the clipboard and parses each line into a Group. It returns null
        /// when there is no CSV data, when the text is empty, or when any exception occurs during
        /// parsing. Address validation is outside the try block, so those exceptions still reach
        /// the caller.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IxneNor.CBus.Models.Group> GetExcelGroupsFromClipboard(int networkaddress, int applicationaddress)
        {
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            if (applicationaddress < 0 || applicationaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be within {0} and {254}");
            }

            try
            {
                if (!System.Windows.Clipboard.ContainsText(System.Windows.TextDataFormat.CommaSeparatedValue))
                {
                    return null;
                }

                var text = System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.CommaSeparatedValue);
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }

                var result = new System.Collections.Generic.List<IxneNor.CBus.Models.Group>();
                // Lines are split on Environment.NewLine. A trailing newline gives an empty last
                // item, and the parser returns null for it, so it is skipped.
                var items = text.Split(System.Environment.NewLine);
                // Takes as many free addresses as there are lines, blank lines included, as a pool
                // for rows that carry only a name. With 3 lines and free addresses 5,6,7,8 the
                // pool is [5,6,7].
                var availableaddresses = this.GetAvailableGroupAddresses(networkaddress, applicationaddress).Take(items.Count()).ToList();
                foreach (var item in items)
                {
                    var group = this.ParseGroupFromCSVString(item, availableaddresses);
                    if (group is null)
                    {
                        continue;
                    }

                    result.Add(group);
                }

                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses one CSV row. A single field is treated as a name: it takes the first pooled
        /// address and removes it so the next name-only row gets the next one. Two fields are read
        /// as address then name and leave the pool untouched. Empty rows and rows with three or
        /// more fields return null. With pool [5,6], "Kitchen" gives Address 5 and leaves [6], and
        /// "12,Hall" gives Address 12. An exhausted pool makes FirstOrDefault yield 0.
        /// </summary>
        private IxneNor.CBus.Models.Group ParseGroupFromCSVString(string item, System.Collections.Generic.List<int> availableaddresses)
        {
            CBus.Models.Group groupitem = null;
            if (string.IsNullOrEmpty(item) || availableaddresses is null)
            {
                return groupitem;
            }

            var split = item.Split(",");
            var address = availableaddresses.FirstOrDefault();

            switch (split.Length)
            {
                case 1:
                    {
                        groupitem = new IxneNor.CBus.Models.Group()
                        {
                            Address = address,
                            Name = item
                        };
                        availableaddresses.Remove(address);
                        break;
                    }

                case 2:
                    {
                        var addressString = split.First();
                        var nameString = split.Last();
                        // A two-field row with an empty address or empty name, such as ",Hall", is
                        // skipped and returns null.
                        if (string.IsNullOrEmpty(nameString) || string.IsNullOrEmpty(addressString))
                        {
                            break;
                        }

                        // Convert.ToInt32 throws FormatException for text like "abc". The caller's
                        // catch-all then discards every parsed row.
                        address = Convert.ToInt32(addressString);
                        groupitem = new IxneNor.CBus.Models.Group()
                        {
                            Address = address,
                            Name = nameString
                        };

                        break;
                    }

                default:
                    {
                        break;
                    }
            }

            return groupitem;
        }

        /// <summary>
        /// Splits the groups by whether their address is already used in the destination. Used
        /// addresses are renamed with EditGroupAsync, and free ones are created together with
        /// CreateMultipleGroupsAsync. The project is then saved and the application's groups
        /// reloaded.
        /// </summary>
        public async System.Threading.Tasks.Task PasteGroupsFromExcelAsync(int networkaddress, int applicationaddress, System.Collections.Generic.IEnumerable<IxneNor.CBus.Models.Group> groups)
        {
            this.Log.Trace("Entered PasteGroupsFromExcelAsync");
            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            if (applicationaddress < 0 || applicationaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be within {0} and {254}");
            }

            if (groups is null)
            {
                throw new System.ArgumentNullException(nameof(groups));
            }

            try
            {
                this.CheckCGateConnection();
                var availableaddresses = this.GetAvailableGroupAddresses(networkaddress, applicationaddress);
                // The lookup key is true when the address is not among the free addresses, meaning
                // a group already exists there. Groups with duplicate addresses all land in the
                // same bucket.
                var occupiedAddress = groups.ToLookup(i => !availableaddresses.Contains(i.Address));
                if (occupiedAddress.Any())
                {
                    if (occupiedAddress.Contains(true))
                    {
                        foreach (var item in occupiedAddress[true])
                        {
                            // Each EditGroupAsync call also saves the project and may reload the
                            // groups, so renames cost one save each before the final save below.
                            await this.EditGroupAsync(networkaddress, applicationaddress, item.Address, item.Name);
                        }
                    }

                    if (occupiedAddress.Contains(false))
                    {
                        await this.CreateMultipleGroupsAsync(networkaddress, applicationaddress, occupiedAddress[false]);
                    }
                }

                // The save and reload run even when groups is empty.
                await this.CGate.SendProjectSaveAsync(ProjectName);
                await this.LoadGroupsForApplicationAsync(networkaddress, applicationaddress);
            }
            finally
            {
                this.Log.Trace("Exited PasteGroupsFromExcelAsync");
            }
        }

        /// <summary>
        /// Renames one group by setting its TagName. It reads the group record, finds the entry
        /// whose property name, as parsed by RegexApplicationGroupPath, is "OID", and writes
        /// through the OID-based path. It then saves, and reloads only if the network and
        /// application are cached.
        /// </summary>
        public async System.Threading.Tasks.Task EditGroupAsync(int networkaddress, int applicationaddress, int groupaddress, string updatedName)
        {
            this.Log.Trace("Entered EditGroupAsync");
            if (string.IsNullOrWhiteSpace(updatedName))
            {
                throw new System.ArgumentNullException(nameof(updatedName));
            }

            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            if (applicationaddress < 0 || applicationaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be within {0} and {254}");
            }

            var maxgroupaddress = IxneNor.CBus.Core.CBusConstants.GetMaxGroupAddressPerApplication(applicationAddress: applicationaddress);
            if (groupaddress < 0 || groupaddress > maxgroupaddress)
            {
                throw new System.ArgumentOutOfRangeException(nameof(groupaddress), groupaddress, $"{nameof(groupaddress)} should be within {0} and {maxgroupaddress}");
            }

            try
            {
                this.CheckCGateConnection();
                var response = await this.CGate.SendDBGetCommandAsync(parameteraddress: $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group[Address={groupaddress}]");
                // The OID value is read with the key found here, so the response must contain an
                // OID entry for the group.
                var groupPathKey = response.Keys.FirstOrDefault(key => RegexApplicationGroupPath.Match(key).Groups["propertyname"].Value == "OID");
                var groupOid = response[groupPathKey];
                if (string.IsNullOrEmpty(groupOid))
                {
                    // An empty OID means the group record gave no usable object id, and the method
                    // throws before writing anything.
                    throw new IxneNor.CBus.Core.ObjectValueNotFoundException(nameof(groupOid));
                }

                // The "//project/!oid" form addresses the group object directly by its OID instead
                // of by its address path.
                var grouppath = "//" + ProjectName + "/!" + groupOid;
                await this.CGate.SendDBSetCommandAsync(parameteraddress: grouppath + "/TagName", value: updatedName);
                await this.CGate.SendProjectSaveAsync(ProjectName);
                // Both caches must hold the network and the application before the reload.
                // Otherwise the rename is saved but the cached groups are not refreshed.
                var lookupnetwork = this.networkscache.Lookup(networkaddress);
                if (lookupnetwork.HasValue && lookupnetwork.Value is IxneNor.CBus.Models.Network network)
                {
                    var lookupapplication = network.ObservableApplicationsCache.Lookup(applicationaddress);
                    if (lookupapplication.HasValue && lookupapplication.Value is not null)
                    {
                        await this.LoadGroupsForApplicationAsync(networkaddress, applicationaddress);
                    }
                }
            }
            finally
            {
                this.Log.Trace("Exited EditGroupAsync");
            }
        }

        /// <summary>
        /// Stores the DTT value as a decimal-string custom property on a group of application 238.
        /// The value must be 90 to 1440 and the group 0 to 64. The DTT check runs first, so a bad
        /// DTT is reported before bad addresses.
        /// </summary>
        public async System.Threading.Tasks.Task SetTestGroupDTTAsync(int networkaddress, int groupaddress, int dtt)
        {
            this.Log.Trace("Entered SetTestGroupDTTAsync");
            if (dtt < 90 || dtt > 1440)
            {
                throw new System.ArgumentOutOfRangeException(nameof(dtt), dtt, $"{nameof(dtt)} should be within {90} and {1440}");
            }

            if (networkaddress < 0 || networkaddress > 254)
            {
                throw new System.ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}");
            }

            if (groupaddress < 0 || groupaddress > 64)
            {
                throw new System.ArgumentOutOfRangeException(nameof(groupaddress), groupaddress, $"{nameof(groupaddress)} should be within {0} and {64}");
            }

            const int applicationaddress = 238;
            try
            {
                this.CheckCGateConnection();
                var response = await this.CGate.SendDBGetCommandAsync(parameteraddress: $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group[Address={groupaddress}]");
                // The property is written only when LookupGroup finds the group in the cache.
                var lookupgroup = this.LookupGroup(networkaddress, applicationaddress, groupaddress);
                var groupExists = lookupgroup is object;
                if (groupExists)
                {
                    var custompropertiespath = await this._TryCreateCustomPropertiesAsync(parentpath: $"//{ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group[Address={groupaddress}]");
                    // dtt.ToString() writes the plain integer. For example, 120 is stored as
                    // "120".
                    var dttcustomprop = new IxneNor.CBus.Models.CustomProperty("DTT", dtt.ToString());
                    custompropertiespath = await this._TrySetCustomPropertyNameValueAsync(dttcustomprop, custompropertiespath: custompropertiespath);
                    await this.CGate.SendProjectSaveAsync(ProjectName);
                }

                // The reload check runs whether or not the group existed, so the cached groups are
                // refreshed even when nothing was written.
                var lookupnetwork = this.networkscache.Lookup(networkaddress);
                if (lookupnetwork.HasValue && lookupnetwork.Value is IxneNor.CBus.Models.Network network)
                {
                    var lookupapplication = network.ObservableApplicationsCache.Lookup(applicationaddress);
                    if (lookupapplication.HasValue && lookupapplication.Value is not null)
                    {
                        await this.LoadGroupsForApplicationAsync(networkaddress, applicationaddress);
                    }
                }
            }
            finally
            {
                this.Log.Trace("Exited SetTestGroupDTTAsync");
            }
        }
    }
}
