/*
 * Implements the application, group, device and channel edits of the network service, along with
 * copying and pasting applications through the clipboard. Every write goes through the same
 * sequence: check the C-Gate connection, send database commands addressed by path or by OID, save
 * the project, then update or reload the cached Network, Application or device data so the cache
 * matches what was written. Clipboard copies store only network and application addresses, as JSON
 * under several formats. The paste routine takes the chosen addresses and rename mappings and
 * turns them into C-Gate copy commands against the current project.
 */
using DynamicData;
using DynamicData.Kernel;

using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

using Application = IxneNor.CBus.Models.Application;
using Group = IxneNor.CBus.Models.Group;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Network Service
    /// </summary>
    public partial class NetworkService : BaseDataService, INetworkService
    {
        /// <summary>
        /// Creates each application that is not already present on the network, then saves once and
        /// updates the cache. For example, if applications 56 and 57 are passed and 56 already
        /// exists, only 57 is created, but the project is still saved because one creation
        /// happened.
        /// </summary>
        public async Task CreateMultipleApplicationsAsync(int networkaddress, IEnumerable<Application> applications)
        {
            //CreateMultipleApplicationsAsync

            base.Log.Trace("Entered CreateMultipleApplicationsAsync");
            if (networkaddress < 0 || networkaddress > 254) { throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}"); }
            if (applications == null) { throw new ArgumentNullException(nameof(applications)); }
            try
            {
                // Tracks whether at least one application was created, so the project save runs
                // only when something changed.
                Boolean saverequired = false;

                this.CheckCGateConnection();

                Optional<Network> lookupnetwork = networkscache.Lookup(networkaddress);
                Network network = null;
                // If the network is not in the cache, the C-Gate creates still run, but the cache
                // update after the save is skipped.
                if (lookupnetwork.HasValue && lookupnetwork.Value != null)
                {
                    network = lookupnetwork.Value;
                    // Loads the network's applications before the duplicate check below.
                    await this.LoadApplicationsForNetworkAsync(network);
                }

                foreach (Application app in applications)
                {
                    // Applications whose address is already known are skipped without error, so
                    // calling this again with the same list creates nothing new.
                    if (LookupApplication(networkaddress, app.Address) != null)
                    {
                        continue;
                    }

                    // The network address goes to the creation helper as a string, whereas the
                    // other helpers in this file take it as an int.
                    await this._CreateApplicationAsync(networkaddress.ToString(), app.Address, app.Name, app.Description);
                    saverequired = true;
                }

                if (saverequired)
                {
                    // A single save covers all the applications created in the loop.
                    await this.CGate.SendProjectSaveAsync(this.ProjectName);

                    if (network != null)
                    {
                        // This walks the whole input list again, including entries skipped above,
                        // and preloads the cache for each application on the network.
                        foreach (Application app in applications)
                        {
                            network.AddApplication(app);
                            //LoadApplicationsForNetworkAsync performance issue decided to load applications on demand only. When the project first loads and when a new application is added.
                            await this.PreLoadCacheForApplicationAsync(network.Address, app.Address);
                        }
                    }
                }
            }
            finally
            {
                base.Log.Trace("Exited CreateMultipleApplicationsAsync");
            }
        }

        /// <summary>
        /// Renames an application and replaces its description. It resolves the application's OID
        /// from a database get, then sets TagName and Description through that OID path and saves.
        /// </summary>
        public async Task EditApplicationAsync(int networkaddress, int applicationaddress, string updatedName, string updatedDescription)
        {
            //EditApplicationAsync

            base.Log.Trace("Entered EditApplicationAsync");
            if (updatedName == null) { throw new ArgumentNullException(nameof(updatedName)); }
            if (updatedDescription == null) { throw new ArgumentNullException(nameof(updatedDescription)); }

            this.CheckCGateConnection();
            // The get returns a dictionary of property paths to values for the application node,
            // and RegexApplicationPath then picks out the OID entry.
            IDictionary<String, String> response = await this.CGate.SendDBGetCommandAsync($@"//{this.ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]");

            // The named group "propertyname" in RegexApplicationPath isolates the last path
            // segment, and FirstOrDefault returns null when no key names an OID.
            String applicationPathKey = response.Keys.FirstOrDefault(key => RegexApplicationPath.Match(key).Groups["propertyname"].Value == "OID");

            String applicationOid = response[applicationPathKey];
            // An empty OID means the application could not be resolved, so nothing is written.
            if (string.IsNullOrEmpty(applicationOid))
            {
                throw new ObjectValueNotFoundException(nameof(applicationOid));
            }

            // A leading "!" addresses the node by OID rather than by its Network and Application
            // path.
            String applicationpath = $@"!" + applicationOid;

            // Both properties are set before the single save, so a failure between them leaves the
            // save unsent.
            await this.CGate.SendDBSetCommandAsync($"{applicationpath}/TagName", updatedName);
            await this.CGate.SendDBSetCommandAsync($"{applicationpath}/Description", updatedDescription);
            await this.CGate.SendProjectSaveAsync(this.ProjectName);

            Optional<Network> lookup = this.networkscache.Lookup(networkaddress);
            Network network = null;

            if (lookup.HasValue && (network = lookup.Value) != null)
            {
                // Passes a fresh Application holding the new name and description to AddGroup's
                // sibling AddApplication on the cached network, so the tree shows the edit without
                // a full reload.
                network.AddApplication(new Application
                {
                    Address = applicationaddress,
                    Name = updatedName,
                    Description = updatedDescription,
                });

                //LoadApplicationsForNetworkAsync performance issue decided to load applications on demand only. When the project first loads and when a new application is added.
                await this.PreLoadCacheForApplicationAsync(network.Address, applicationaddress);
            }

            base.Log.Trace("Exited EditApplicationAsync");
        }

        /// <summary>
        /// Puts a reference to the selected applications on the clipboard. Only their addresses,
        /// the current project name and the network address are stored, not their contents. The
        /// paste side resolves the actual data by copying from that project through C-Gate.
        /// </summary>
        public void CopyApplicationsToClipboard(int networkaddress, IEnumerable<int> applicationaddresses)
        {
            //CopyApplicationsToClipboard

            base.Log.Trace("Entered CopyApplicationsToClipboard");
            // Only the network address is range-checked here; the application addresses are passed
            // through unchecked.
            if (networkaddress < 0 || networkaddress > 254) { throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}"); }

            // Select is deferred; ToArray below materialises it once when the object graph is
            // built.
            IEnumerable<DOApplication> dotransferapplication = applicationaddresses.Select(x => new DOApplication
            {
                Address = x,
            });

            // NodeType Application tells the paste side which kind of node the payload describes.
            CBusDataObject applicationstructure = new CBusDataObject
            {
                Project = new DOProject
                {
                    Name = this.projectservice.CurrentProject.Name,
                    Networks = new[]
                    {
                        new DONetwork
                        {
                            Address = networkaddress,
                            Applications = dotransferapplication.ToArray(),
                        },
                    },
                },
                NodeType = CBusNodeType.Application,
            };

            // Indented JSON is what gets placed on the clipboard under the string, OEM text and
            // "CBusApplication" formats.
            String data = JsonSerializer.Serialize(applicationstructure, new JsonSerializerOptions
            {
                WriteIndented = true,
            });

            // The WPF Clipboard and DataObject APIs need the calling thread to be an STA thread.
            DataObject toclipboard = new DataObject();

            // Custom declared format, to be able to identify CBus application between instances of CBusCommission.
            // Could be paste into a text document
            toclipboard.SetData(typeof(string), data);

            // For targets that supports serialization, it will serialize the content as is, across instances of CBusCommission. This will be the preffered way
            toclipboard.SetData(DataFormats.Serializable, applicationstructure);

            // Proxy to the preferred way of data transfer. This proxy would be able to recive the copy AND paste operation into a text document
            toclipboard.SetData(DataFormats.OemText, data);

            // Declared as this is the data exchange reference point between instance of CBusCommission
            toclipboard.SetData("CBusApplication", data);

            // Register the copies information to clipboard
            Clipboard.SetDataObject(toclipboard);

            // After SetDataObject, the clipboard holds the same payload as a serialized object and
            // as JSON under three text formats.
            base.Log.Trace("Exited CopyApplicationsToClipboard");
        }

        /// <summary>
        /// Reads a pasted structure from the clipboard and returns null whenever it finds no usable
        /// data. Formats are checked in a fixed order: application, group, level, and finally plain
        /// text, and the first format present decides the result.
        /// </summary>
        public CBusDataObject GetCopyDataFromClipboard()
        {
            // Every exception, whether from clipboard access or from JSON or XML parsing, is
            // caught below and turned into a null result.
            try
            {
                // Copy paste operation between instances of CBus Commission
                if (Clipboard.ContainsData("CBusApplication"))
                {
                    // GetRegisteredClipboardData reads this format as a JSON string.
                    return GetRegisteredClipboardData("CBusApplication");
                }

                // Copy paste operation between instances of CBus Commission
                if (Clipboard.ContainsData("CBusGroup"))
                {
                    // Group data is read the same way as application data; the returned object's
                    // NodeType distinguishes the two.
                    return GetRegisteredClipboardData("CBusGroup");
                }

                // Copy paste operation between instances of CBus Commission
                if (Clipboard.ContainsData("CBusLevel"))
                {
                    // Level data follows the same JSON path as the two formats above.
                    return GetRegisteredClipboardData("CBusLevel");
                }

                // Paste operation when source date was copied from outside CBus Commission
                if (Clipboard.ContainsText())
                {
                    // This branch is reached only when none of the three registered formats is
                    // present.
                    String clipboardItems = Clipboard.GetText();

                    // Paste operation of empty string would cause parser to fail
                    if (String.IsNullOrEmpty(clipboardItems))
                    {
                        return null;
                    }

                    // Text is parsed as XML with CBusDataObject as the root type. Any text that is
                    // not such XML throws, and the catch below turns that into null.
                    System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(CBusDataObject));

                    // DTD processing is prohibited and the resolver is null, so the reader refuses
                    // a DTD and does not fetch external resources while parsing.
                    using (System.IO.StringReader textReader = new System.IO.StringReader(clipboardItems))
                    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(textReader, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        // Error when paste a discontinued copy operation that is not xml elsewhere into here
                        CBusDataObject stp = (CBusDataObject)xmlSerializer.Deserialize(xmlReader);
                        // The null result is already returned as null, so this check only makes
                        // that outcome explicit.
                        if (stp == null)
                        {
                            return null;
                        }

                        return stp;
                    }
                }

                // Other data format, could be image copy operation etc.
                return null;
            }
            catch
            {
                // Return null in case of any exception, clipboard content did not contain expected data
                return null;
            }
        }

        /// <summary>
        /// Returns the registered format's data deserialized as a CBusDataObject. It returns null
        /// when that data is missing or not a string, and lets JSON errors propagate to the
        /// caller's catch.
        /// </summary>
        private CBusDataObject GetRegisteredClipboardData(String copyregistertext)
        {
            // The as-cast gives null for non-string data, which the following check handles
            // without an exception.
            String data = Clipboard.GetData(copyregistertext) as String;

            if (String.IsNullOrEmpty(data))
            {
                return null;
            }

            // A JSON body of "null" deserializes to null, which the next check catches.
            CBusDataObject applicationstructure = JsonSerializer.Deserialize<CBusDataObject>(data);

            if (applicationstructure == null)
            {
                return null;
            }

            return applicationstructure;
        }

        /// <summary>
        /// Copies applications from a source project and network into this project's network,
        /// optionally moving and renaming them. It clears the destination addresses first, copies
        /// the remapped sources, then copies the remaining sources unchanged, saves and reloads the
        /// network. For example, with sources {56, 57} and a single mapping 56 to 60 named "Lights"
        /// where 60 is in use: 60 is deleted, 56 is copied to 60 with tag "Lights", and 57 is
        /// copied as is.
        /// </summary>
        public async Task PasteApplicationsAsync(int networkaddress
            , String sourceprojectname
            , Int32 sourcenetworkaddress
            , IEnumerable<int> sourceapplicationaddress
            , IEnumerable<RemappedPasteData> destinationrearranged)
        {
            //PasteApplicationsAsync

            base.Log.Trace("Entered PasteApplicationsAsync");
            // All addresses, both network and application, are checked against 0 to 254 before any
            // C-Gate command is sent. This means a bad value fails fast without a partial paste.
            if (networkaddress < 0 || networkaddress > 254) { throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}"); }
            if (String.IsNullOrWhiteSpace(sourceprojectname)) { throw new ArgumentNullException(nameof(sourceprojectname)); }
            if (sourcenetworkaddress < 0 || sourcenetworkaddress > 254) { throw new ArgumentOutOfRangeException(nameof(sourcenetworkaddress), sourcenetworkaddress, $"{nameof(sourcenetworkaddress)} should be within {0} and {254}"); }
            if (sourceapplicationaddress == null)
            {
                throw new ArgumentNullException(nameof(sourceapplicationaddress));
            }

            foreach (Int32 sourceaddress in sourceapplicationaddress)
            {
                if (sourceaddress < 0 || sourceaddress > 254) { throw new ArgumentOutOfRangeException(nameof(sourceaddress), sourceaddress, $"{nameof(sourceaddress)} should be within {0} and {254}"); }
            }

            if (destinationrearranged == null)
            {
                throw new ArgumentNullException(nameof(destinationrearranged));
            }

            foreach (RemappedPasteData destinationdata in destinationrearranged)
            {
                if (destinationdata.SourceAddress < 0 || destinationdata.SourceAddress > 254) { throw new ArgumentOutOfRangeException(nameof(destinationdata.SourceAddress), destinationdata.SourceAddress, $"{nameof(destinationdata.SourceAddress)} should be within {0} and {254}"); }
                if (destinationdata.DestinationAddress < 0 || destinationdata.DestinationAddress > 254) { throw new ArgumentOutOfRangeException(nameof(destinationdata.DestinationAddress), destinationdata.DestinationAddress, $"{nameof(destinationdata.DestinationAddress)} should be within {0} and {254}"); }
                // Every remapped entry must carry a non-blank tag name, because it becomes the
                // destination TagName of the copy.
                if (String.IsNullOrWhiteSpace(destinationdata.DestinationTagName)) { throw new ArgumentNullException(nameof(destinationdata.DestinationTagName)); }
            }

            this.CheckCGateConnection();

            // Determine the availablee addresses
            IEnumerable<int> availableaddresses = this.GetAvailableApplicationAddresses(networkaddress);

            // Determine which of the requested addreses already exists
            IEnumerable<int> occupiedAddress = destinationrearranged.Where(i => !availableaddresses.Contains(i.DestinationAddress)).Select(x => x.DestinationAddress);
            if (occupiedAddress.Any())
            {
                foreach (int address in occupiedAddress)
                {
                    // Remove the occupying application
                    await this.DeleteApplicationAsync(networkaddress, address);
                }
            }

            // Copy dest and sources, for applications requested for paste action with source application reference
            IEnumerable<RemappedPasteData> reformattedaddress = destinationrearranged.Where(x => sourceapplicationaddress.Contains(x.SourceAddress));
            foreach (RemappedPasteData item in reformattedaddress)
            {
                // The four-argument copy carries the new address and tag name. The source path
                // uses the project, network and application address segments.
                await this.CGate.SendDBCopySafeCommandAsync($@"//{sourceprojectname}/{sourcenetworkaddress}/{item.SourceAddress}", $@"//{this.ProjectName}/{networkaddress}", item.DestinationAddress.ToString(), item.DestinationTagName);
            }

            // Copy sources, for applications requested for paste action without destination reference
            foreach (int copysource in sourceapplicationaddress.Where(x => !reformattedaddress.Select(a => a.SourceAddress).Contains(x)))
            {
                await this.CGate.SendDBCopySafeCommandAsync($@"//{sourceprojectname}/{sourcenetworkaddress}/{copysource}", $@"//{this.ProjectName}/{networkaddress}");
            }

            // One save follows all copy commands, and then the cache is reloaded for the
            // destination network because the pasted applications are not added individually.
            await this.CGate.SendProjectSaveAsync(this.ProjectName);

            Optional<Network> lookup = this.networkscache.Lookup(networkaddress);

            if (lookup.HasValue && lookup.Value != null)
            {
                await this.LoadApplicationsForNetworkAsync(lookup.Value);
            }

            base.Log.Trace("Exited PasteApplicationsAsync");
        }

        /// <summary>
        /// Deletes one application by a network/application path and saves the project under the
        /// current project's name. It then reloads that network's applications into the cache if
        /// the network is cached. The addresses are not range-checked here.
        /// </summary>
        public async Task DeleteApplicationAsync(int networkaddress, int applicationaddress)
        {
            //DeleteApplicationAsync

            base.Log.Trace("Entered DeleteApplicationAsync");
            this.CheckCGateConnection();

            // The delete path is relative, made of the network and application addresses only,
            // unlike the absolute project paths used elsewhere in this file.
            await this.CGate.SendDBDeleteCommandAsync($"{networkaddress}/{applicationaddress}");
            
            await this.CGate.SendProjectSaveAsync(this.projectservice.CurrentProject.Name);

            Optional<Network> lookup = this.networkscache.Lookup(networkaddress);
            Network network;

            if (lookup.HasValue && (network = lookup.Value) != null)
            {
                await this.LoadApplicationsForNetworkAsync(network);
            }

            base.Log.Trace("Exited DeleteApplicationAsync");
        }

        /// <summary>
        /// Lists application addresses that can still be used on a network. It first checks 48 to
        /// 127 inclusive (80 addresses), then the addresses with default names minus the
        /// non-addable ones, keeping any absent from the network's application cache. An uncached
        /// network yields an empty list.
        /// </summary>
        public IEnumerable<int> GetAvailableApplicationAddresses(int networkaddress)
        {
            base.Log.Trace("Entered GetAvailableApplicationAddresses");

            try
            {
                Optional<Network> lookup = this.networkscache.Lookup(networkaddress);

                List<int> availableapplications = new List<int>();

                Network network;

                if (lookup.HasValue && (network = lookup.Value) != null)
                {
                    // Add ranged address reservations
                    for (Int32 i = 48; i <= 127; i++)
                    {
                        // An address counts as taken whenever the observable cache holds an entry
                        // for it.
                        if (!network.ObservableApplicationsCache.Lookup(i).HasValue)
                        {
                            availableapplications.Add(i);
                        }
                    }

                    // Add known addresses that are available for consumption
                    foreach (int availableApplicationAddress in CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME.Keys.Except(CBusConstants.APPLICATIONS_NONADDABLES))
                    {
                        if (!network.ObservableApplicationsCache.Lookup(availableApplicationAddress).HasValue)
                        {
                            availableapplications.Add(availableApplicationAddress);
                        }
                    }
                }

                // The list is returned as built, not sorted: the range addresses come first,
                // followed by the known addresses in dictionary key order.
                return availableapplications;
            }
            finally
            {
                base.Log.Trace("Exited GetAvailableApplicationAddresses");
            }
        }

        /// <summary>
        /// Check if an application name already exists for a particular network address.
        /// </summary>
        /// <param name="networkaddress">Network address</param>
        /// <param name="applicationname">Application name to check</param>
        /// <returns>True if an application name already exists</returns>
        public Boolean ApplicationNameExists(int networkaddress, String applicationname)
        {
            base.Log.Trace("Entered ApplicationNameExists");
            try
            {
                Optional<Network> lookup = this.networkscache.Lookup(networkaddress);
                Network network;

                if (lookup.HasValue && (network = lookup.Value) != null)
                {
                    // The name comparison uses the == operator, which is exact, ordinal and
                    // case-sensitive, so "Lights" and "lights" are not treated as duplicates.
                    return network.ObservableApplicationsCache.Items.Where(a => a.Name == applicationname).Count() > 0;
                }

                // An uncached network reports no duplicate.
                return false;
            }
            finally
            {
                base.Log.Trace("Exited ApplicationNameExists");
            }
        }

        /// <summary>
        /// Check across the bridged networks if an application name already exists, but ignore the self application address.
        /// </summary>
        /// <param name="networkaddress">Network address</param>
        /// <param name="applicationaddress">Application address to ignore</param>
        /// <param name="applicationname">Application name to check</param>
        /// <returns>True if an application name already exists</returns>
        public Boolean ApplicationNameExists(int networkaddress, int applicationaddress, String applicationname)
        {
            base.Log.Trace("Entered ApplicationNameExists");

            // Stays false when no bridged network is cached or none holds the name.
            Boolean duplicatefound = false;
            try
            {
                // GetBridgedNetworks supplies the network ids to search; each one is looked up in
                // the same networks cache.
                foreach (Int32 networkid in this.GetBridgedNetworks(networkaddress))
                {
                    Optional<Network> lookup = this.networkscache.Lookup(networkid);
                    Network network;

                    if (lookup.HasValue && (network = lookup.Value) != null)
                    {
                        // Applications at the given address are excluded, so an application
                        // keeping its own name does not count as a duplicate of itself.
                        duplicatefound = network.ObservableApplicationsCache.Items.Where(a => a.Name == applicationname && a.Address != applicationaddress).Count() > 0;
                        if (duplicatefound)
                        {
                            // Stops at the first network that has a duplicate; otherwise each
                            // later network would overwrite the flag.
                            break;
                        }
                    }
                }

                return duplicatefound;
            }
            finally
            {
                base.Log.Trace("Exited ApplicationNameExists");
            }
        }

        /// <summary>
        /// Creates a group with no custom properties, saves the project, then adds the group to the
        /// cached application if it is cached. The addresses are passed to the creation helper
        /// unchecked.
        /// </summary>
        public async Task CreateGroupAsync(int networkaddress, int applicationaddress, int groupaddress, string name)
        {
            //CreateGroupAsync

            base.Log.Trace("Entered CreateGroupAsync");
            if (name == null) { throw new ArgumentNullException(nameof(name)); }
            try
            {
                this.CheckCGateConnection();
                await this._CreateGroupAsync(networkaddress, applicationaddress, groupaddress, name, null);
                await this.CGate.SendProjectSaveAsync(this.ProjectName);

                Application application;
                // If the application is not cached the group exists only in the C-Gate project
                // until the cache is next loaded.
                if ((application = this.LookupApplication(networkaddress, applicationaddress)) != null)
                {
                    application.AddGroup(new Group
                    {
                        Address = groupaddress,
                        Name = name,
                    });
                }
            }
            finally
            {
                base.Log.Trace("Exited CreateGroupAsync");
            }
        }

        /// <summary>
        /// Creates a group under the fixed application address 0xEE (238), with a DTT custom
        /// property. It writes the group through C-Gate, saves the project, then mirrors the group
        /// and its property into the cached application.
        /// </summary>
        public async Task CreateTestGroupAsync(int networkaddress, int groupaddress, string name, int dtt)
        {
            //CreateTestGroupAsync

            base.Log.Trace("Entered CreateTestGroupAsync");

            // Range rules: DTT must be 90 to 1440, the network address 0 to 254, and the group
            // address 0 to 64, all inclusive.
            if (dtt < 90 || dtt > 1440) { throw new ArgumentOutOfRangeException(nameof(dtt), dtt, $"{nameof(dtt)} should be within {90} and {1440}"); }
            if (networkaddress < 0 || networkaddress > 254) { throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}"); }
            if (groupaddress < 0 || groupaddress > 64) { throw new ArgumentOutOfRangeException(nameof(groupaddress), groupaddress, $"{nameof(groupaddress)} should be within {0} and {64}"); }

            Int32 applicationaddress = 0xEE;

            if (name == null) { throw new ArgumentNullException(nameof(name)); }
            try
            {
                this.CheckCGateConnection();

                // The same property list is sent to C-Gate and copied onto the cached group below,
                // so both carry the same DTT value.
                List<CustomProperty> customs = new List<CustomProperty>
                {
                    new CustomProperty("DTT", dtt.ToString()),
                };

                // The returned group path is not used afterwards.
                String grouppath = await this._CreateGroupAsync(networkaddress, applicationaddress, groupaddress, name, customs);
                await this.CGate.SendProjectSaveAsync(this.ProjectName);

                Application application;
                if ((application = this.LookupApplication(networkaddress, applicationaddress)) != null)
                {
                    Group group = new Group
                    {
                        Address = groupaddress,
                        Name = name,
                    };

                    // UpdateCustomproperties merges the list using
                    // CustomPropertyCoreEqualityComparer to match entries before the group is
                    // added to the application.
                    group.CustomProperties.UpdateCustomproperties(customs, new CustomPropertyCoreEqualityComparer());
                    application.AddGroup(group);
                }
            }
            finally
            {
                base.Log.Trace("Exited CreateTestGroupAsync");
            }
        }

        /// <summary>
        /// Creates a channel on a device, creating the device first if it does not exist or
        /// renaming it if it does. It then saves the project and reloads the application's device
        /// channels into the cache.
        /// </summary>
        public async Task CreateDeviceChannelAsync(int networkaddress, int applicationaddress, int deviceaddress, String devicename, int channeladdress, String channelname, IEnumerable<CustomProperty> customproperties = null)
        {
            //CreateDeviceChannelAsync

            base.Log.Trace("Entered CreateDeviceChannelAsync");

            if (networkaddress < 0 || networkaddress > 254) { throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}"); }
            // Only applications listed in APPLICATIONS_DEVICE_CHANNEL_STRUCTURES may hold devices
            // and channels, and the error message lists them joined by " or ".
            if (!CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress)) { throw new ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be either {String.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES)}"); }
            if (deviceaddress < 0 || deviceaddress > 255) { throw new ArgumentOutOfRangeException(nameof(deviceaddress), deviceaddress, $"{nameof(deviceaddress)} should be within {0} and {255}"); }
            // Device addresses run 0 to 255 and channel addresses 0 to 256, both inclusive.
            if (channeladdress < 0 || channeladdress > 256) { throw new ArgumentOutOfRangeException(nameof(channeladdress), channeladdress, $"{nameof(channeladdress)} should be within {0} and {256}"); }
            if (devicename == null) { throw new ArgumentNullException(nameof(devicename)); }
            if (channelname == null) { throw new ArgumentNullException(nameof(channelname)); }

            // For application 228, custom properties are required; for others they may be null.
            if (applicationaddress == 228)
            {
                if (customproperties == null) { throw new ArgumentNullException(nameof(customproperties)); }
            }

            try
            {
                this.CheckCGateConnection();

                // Check whether device exists
                DeviceChannel lookupdevice = this.LookupDevice(networkaddress, applicationaddress, deviceaddress);
                Boolean deviceExists = lookupdevice != null;
                // Stays empty when the device already exists, so the channel helper receives an
                // empty device path in that case.
                String devicepath = String.Empty;

                if (!deviceExists)
                {
                    // Create device
                    devicepath = await this._CreateDeviceAsync(networkaddress, applicationaddress, deviceaddress, devicename, null);
                }
                else
                {
                    // Update device name
                    String path = $@"//{this.ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceaddress}]/TagName";
                    // The device is renamed through its address path rather than its OID.
                    await this.CGate.SendDBSetCommandAsync(path, devicename);
                }

                // Create channel
                String channelpath = await this._CreateChannelAsync(networkaddress, applicationaddress, deviceaddress, channeladdress, channelname, devicepath, customproperties);

                // Save project
                await this.CGate.SendProjectSaveAsync(this.ProjectName);

                Application application;
                // The cached device channels are reloaded only when the application itself is
                // cached.
                if ((application = this.LookupApplication(networkaddress, applicationaddress)) != null)
                {
                    await this.LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                }
            }
            finally
            {
                base.Log.Trace("Exited CreateDeviceChannelAsync");
            }
        }

        /// <summary>
        /// Renames an existing device by setting its TagName through its address path, then saves
        /// and reloads the application's device channels. If the device is not found in the cache,
        /// nothing is sent and the call returns without error.
        /// </summary>
        public async Task EditDeviceNameAsync(int networkaddress, int applicationaddress, int deviceaddress, String devicename)
        {
            //EditDeviceNameAsync

            base.Log.Trace("Entered EditDeviceNameAsync");

            if (networkaddress < 0 || networkaddress > 254) { throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}"); }
            if (!CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress)) { throw new ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be either {String.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES)}"); }
            if (deviceaddress < 0 || deviceaddress > 255) { throw new ArgumentOutOfRangeException(nameof(deviceaddress), deviceaddress, $"{nameof(deviceaddress)} should be within {0} and {255}"); }
            if (devicename == null) { throw new ArgumentNullException(nameof(devicename)); }

            try
            {
                this.CheckCGateConnection();

                // Check whether device exists
                DeviceChannel lookupdevice = this.LookupDevice(networkaddress, applicationaddress, deviceaddress);
                Boolean deviceExists = lookupdevice != null;

                if (deviceExists)
                {
                    // Update device name
                    String path = $@"//{this.ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceaddress}]/TagName";
                    // The save and reload happen only inside this branch, so a missing device
                    // causes no C-Gate traffic after the connection check.
                    await this.CGate.SendDBSetCommandAsync(path, devicename);

                    // Save project
                    await this.CGate.SendProjectSaveAsync(this.ProjectName);

                    Application application;
                    if ((application = this.LookupApplication(networkaddress, applicationaddress)) != null)
                    {
                        await this.LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                    }
                }
            }
            finally
            {
                base.Log.Trace("Exited EditDeviceNameAsync");
            }
        }

        /// <summary>
        /// Renames an existing channel: it resolves the channel's OID from a database get, sets
        /// TagName through that OID path, saves and reloads. A channel missing from the cache, or
        /// an empty OID, leaves everything unchanged without error.
        /// </summary>
        public async Task EditDeviceChannelNameAsync(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, String channelname)
        {
            //EditDeviceChannelNameAsync

            base.Log.Trace("Entered EditDeviceChannelNameAsync");

            if (networkaddress < 0 || networkaddress > 254) { throw new ArgumentOutOfRangeException(nameof(networkaddress), networkaddress, $"{nameof(networkaddress)} should be within {0} and {254}"); }
            if (!CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(applicationaddress)) { throw new ArgumentOutOfRangeException(nameof(applicationaddress), applicationaddress, $"{nameof(applicationaddress)} should be either {String.Join(" or ", CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES)}"); }
            if (deviceaddress < 0 || deviceaddress > 255) { throw new ArgumentOutOfRangeException(nameof(deviceaddress), deviceaddress, $"{nameof(deviceaddress)} should be within {0} and {255}"); }
            if (channeladdress < 0 || channeladdress > 256) { throw new ArgumentOutOfRangeException(nameof(channeladdress), channeladdress, $"{nameof(channeladdress)} should be within {0} and {256}"); }
            if (channelname == null) { throw new ArgumentNullException(nameof(channelname)); }

            try
            {
                this.CheckCGateConnection();

                // Check whether device exists
                Channel lookupdevice = this.LookupChannel(networkaddress, applicationaddress, deviceaddress, channeladdress);
                Boolean deviceExists = lookupdevice != null;

                if (deviceExists)
                {
                    // get the oid for this channel
                    IDictionary<String, String> response = await this.CGate.SendDBGetCommandAsync($@"//{this.ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Device[Address={deviceaddress}]/Channel[Address={channeladdress}]");
                    // RegexApplicationChannelPath isolates the property name of each returned key,
                    // so only the channel's own OID entry is matched.
                    String devicePathKey = response.Keys.FirstOrDefault(key => RegexApplicationChannelPath.Match(key).Groups["propertyname"].Value == "OID");
                    String channeloid = response[devicePathKey];

                    if (!string.IsNullOrEmpty(channeloid))
                    {
                        // Unlike the application edit, this OID path is prefixed with the project
                        // root before the "!" segment.
                        String channelpath = $"//{this.ProjectName}/!" + channeloid;

                        // Update channelname
                        await this.CGate.SendDBSetCommandAsync($"{channelpath}/TagName", channelname);

                        // Save project
                        await this.CGate.SendProjectSaveAsync(this.ProjectName);

                        Application application;
                        if ((application = this.LookupApplication(networkaddress, applicationaddress)) != null)
                        {
                            // Reloading refreshes the cached device channels, so the new channel
                            // name appears without an explicit cache edit.
                            await this.LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                        }
                    }
                }
            }
            finally
            {
                base.Log.Trace("Exited EditDeviceChannelNameAsync");
            }
        }
    }
}
