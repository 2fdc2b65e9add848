/*
 * Builds property-editor objects for C-Bus unit groups, live network units and project database
 * units by sending C-Gate database, get and parameter-session commands. Each query returns
 * path/value pairs, and a regex picks out the property name from each path to fill string
 * dictionaries. The network and project loaders create a device through DeviceFactory, set its
 * network address, device address and project name, and pass the dictionaries to
 * InitialiseFromAttributes. The group loader does the same with a CBusDeviceGroup, but first
 * returns any group object already held in dataobjects. The rest compares a project device against
 * network attributes and handles saving, including a Yes/No prompt when there are unsaved changes.
 */
using DynamicData;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        /// <summary> 
        /// When setting the groupe number and the device name in the Propertyeditor.
        /// The loading of the data from the db is much faster then they one from the network.
        /// </summary>        
        private async Task<IPropertyEditorObject> GetCBusDeviceGroupObjectAsync(PropertyEditorDisplayArgs args)
        {
            // Only args itself is checked here. The later .Value reads on NetworkAddress and
            // Address throw InvalidOperationException if either is empty.
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Returns the group object already held in the editor for this group number, so the
            // database queries are skipped and any pending edits in that object are kept. Because
            // args.Address is nullable, the lifted comparison is false when it has no value.
            var deviceGroupWithSameGroupNumberAlreadyLoadedInPE = dataobjects.Items.FirstOrDefault(x =>            
                    ((x is CBusDeviceGroup g) && (g.GroupNumber == args.Address))
            );

            if (deviceGroupWithSameGroupNumberAlreadyLoadedInPE != null)
            {
                return deviceGroupWithSameGroupNumberAlreadyLoadedInPE;
            }

            // DB
            var db = new Dictionary<string, string>();

            // Each returned path that matches RegexUnitGroupPath adds one entry, keyed by its
            // "propertyname" group. Paths that do not match are ignored. Dictionary.Add throws if
            // the same property name comes back twice.
            var response = await CGate.SendDBGetArrayCommandAsync($"//{args.ProjectName}/Project/Network[address={args.NetworkAddress.Value}]/UnitsGroup[GroupNumber={args.Address.Value}]");
            foreach (var (path, val) in response)
            {
                var matches = RegexUnitGroupPath.Matches(path);
                var match = matches.FirstOrDefault();
                if (match != null)
                {
                    var propertyname = match.Groups["propertyname"].Value;
                    db.Add(propertyname, val);
                }
            }

            var customAttr = new Dictionary<string, string>();

            // Custom properties arrive as separate Name and Value entries that share a 1-based
            // "customindex".
            var customResponse = await CGate.SendDBGetArrayCommandAsync($"//{args.ProjectName}/Project/Network[Address={args.NetworkAddress.Value}]/UnitsGroup[GroupNumber={args.Address.Value}]/CustomProperties/CustomProperty");
            foreach (var (path, val) in customResponse)
            {
                var matches = RegexUnitGroupCustomPropertyPath.Matches(path);
                var match = matches.FirstOrDefault();
                if (match != null)
                {
                    var propertyname = match.Groups["propertyname"].Value;
                    var customindex = match.Groups["customindex"].Value;

                    // A Name entry adds a key with an empty value. A Value entry finds its key by
                    // insertion position through ElementAt(index - 1). Example: a Name entry with
                    // index 1 and value "Room", then a Value entry with index 1 and value "Hall",
                    // gives {"Room": "Hall"}. This relies on each Name arriving before its Value
                    // and on indexes following insertion order. A repeated name throws.
                    if (propertyname == "Name")
                        customAttr.Add(val, string.Empty);
                    else if (propertyname == "Value")
                        customAttr[customAttr.ElementAt(Convert.ToInt32(customindex) - 1).Key] = val;
                }
            }

            // getting the catalogue number 
            var catalougeNumber = await GetCatalougeNumberFromDevicesInGroup(args.ProjectName, args.NetworkAddress.Value, args.Address.Value);

            // The catalogue number is used only to pick the image. db["DeviceName"] throws
            // KeyNotFoundException if the unit group query returned no DeviceName.
            IPropertyEditorObject cbusDeviceGroup = new CBusDeviceGroup
            {
                ImageSource = DeviceFactory.GetImageSource(catalougeNumber),
                DisplayName = db["DeviceName"],
            };

            // db must contain "GroupNumber". The group number is set only when that entry is
            // non-empty, and Convert.ToInt32 throws FormatException on a non-numeric value.
            if (!string.IsNullOrEmpty(db["GroupNumber"]))
            {
                ((CBusDeviceGroup)cbusDeviceGroup).GroupNumber = Convert.ToInt32(db["GroupNumber"]);
            }

            // Groups get no parameter attributes here, so the parameter dictionary passed on is
            // empty and only the base database attributes are supplied.
            var pp = new Dictionary<string, string>();
            var dbAttr = new Dictionary<AttribueDetail, IDictionary<string, string>>
            {
                { AttribueDetail.BaseDbAttribute, db }
            };

            // The last argument is an empty DALI data dictionary, since groups carry none.
            cbusDeviceGroup.InitialiseFromAttributes(dbAttr,
                pp,
                customAttr,
                new Dictionary<int, IDictionary<string, string>>());

            return cbusDeviceGroup;
        }

        /// <summary>
        /// Queries the units whose GroupNumber equals the group and returns the first CatalogNumber
        /// value found, stopping at that match. If no unit path yields CatalogNumber, it returns an
        /// empty string, and that empty string is what reaches GetImageSource.
        /// </summary>
        private async Task<string> GetCatalougeNumberFromDevicesInGroup(string projectName, int networkAddress, int groupNumber)
        {
            string catalougeNumber = string.Empty;
            var response = await CGate.SendDBGetArrayCommandAsync($"//{projectName}/Project/Network[address={networkAddress}]/Unit[GroupNumber={groupNumber}]");
            foreach (var (path, val) in response)
            {
                var matches = RegexUnitPath.Matches(path);
                var match = matches.FirstOrDefault();
                if (match != null)
                {
                    var propertyname = match.Groups["propertyname"].Value;
                    if (propertyname == "CatalogNumber")
                    {
                        catalougeNumber = val;
                        break;
                    }
                }
            }
            return catalougeNumber;
        }
        /// <summary>
        /// Loads a unit as it is on the live network. Its base attributes come from the C-Gate get
        /// response, not the project database.
        /// </summary>
        private async Task<IPropertyEditorObject> GetCBusNetworkDeviceAsync(PropertyEditorDisplayArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            if (!args.NetworkAddress.HasValue)
            {
                throw new ArgumentException($"{nameof(args.NetworkAddress)} is null");
            }

            if (!args.Address.HasValue)
            {
                throw new ArgumentException($"{nameof(args.Address)} is null");
            }

            if (string.IsNullOrWhiteSpace(args.ProjectName))
            {
                throw new ArgumentException($"{nameof(args.ProjectName)} is null");
            }

            // Both nullable values interpolate as their numbers. For example, network 254 and
            // address 12 give "254/p/12".
            var unitaddress = $"{args.NetworkAddress}/p/{args.Address}";

            // Stops with PropertyEditorException when the single-unit check returns false, before
            // any other command is sent to the unit.
            if (!await CGate.CheckSingleUnitAtAddressAsync(args.NetworkAddress.Value, args.Address.Value))
            {
                throw new PropertyEditorException($"Single device not found at address {args.Address}");
            }

            // Runs before the get and database reads below, so those reads come after it.
            await CGate.SendPSyncCommandAsync(unitaddress);

            // Network
            var net = await CGate.SendGetCommandAsync(unitaddress, "*");

            // DB
            var dbResponse = await CGate.SendDBGetCommandAsync(unitaddress);
            var db = ProcessDbResponse(dbResponse, unitaddress);

            // A new GUID is created on every call, so a network device has no OID that stays the
            // same across loads.
            net["OID"] = Guid.NewGuid().ToString();

            // Blanked first so these two fields stay empty unless the project record matches
            // below.
            net["TagName"] = string.Empty;
            net["Description"] = string.Empty;

            // Stored as "Version" so the firmware comparison below and the Version lookup in
            // IfProjectDeviceHaveAFullMatchInNetwork can read it.
            var version = await CGate.GetIdValueAsync(unitaddress, "version");
            net["Version"] = version;

            // use TagName and Description from the project device only if UnitType and FirmwareVersion match
            if (db.ContainsKey("UnitType")
                    && net.ContainsKey("Type")
                    && db["UnitType"].Equals(net["Type"], StringComparison.OrdinalIgnoreCase)
                    && db.ContainsKey("FirmwareVersion")
                    && net.ContainsKey("Version")
                    && db["FirmwareVersion"].Equals(net["Version"], StringComparison.OrdinalIgnoreCase)
                )
            {
                // Reached only when the project UnitType equals the network Type and the project
                // FirmwareVersion equals the network Version, both compared ignoring case.
                // db["TagName"] must then exist, while a missing Description falls back to empty.
                net["TagName"] = db["TagName"];
                net["Description"] = db.ContainsKey("Description") ? db["Description"] : string.Empty;
            }

            var unittype = await CGate.GetIdValueAsync(unitaddress, "type");
            // net must contain "CatalogNumber" or this indexer throws KeyNotFoundException.
            var catalogNumber = net["CatalogNumber"];

            var pp = await deploymentQueueService.ReadPPAttributesAsync(args.ProjectName, args.NetworkAddress.Value, args.Address.Value, null);

            // For SYS_DAL2 units, extra gateway parameters are loaded before the DALI attributes
            // are read on the next step, so that read follows the load.
            if (unittype == "SYS_DAL2")
            {
                await deploymentQueueService.LoadDaliGatewayNetworkExtParamsAsync(args.ProjectName, args.NetworkAddress.Value, args.Address.Value);
            }

            var daliData = await ReadDaliGatewayNetworkAttributesAsync(args.ProjectName, args.NetworkAddress.Value, args.Address.Value, unittype);

            // The concrete device type is chosen from the unit type and catalogue number. The same
            // properties are then set as in the project loader.
            var device = DeviceFactory.GetDeviceByUnitType(unittype, catalogNumber);
            device.NetworkAddress = args.NetworkAddress.Value;
            device.CurrentProjectName = args.ProjectName;
            device.DeviceAddress = args.Address.Value;

            // Set to true here and to false in GetCBusProjectDeviceAsync. This is the only place
            // the two loaders differ in how they mark the device.
            if (device is BaseDevice basedevice)
            {
                basedevice.IsNetworkDevice = true;
            }

            if (device is CBusDevice cbusDevice)
            {
                cbusDevice.UnitAddress = args.Address.Value;
                cbusDevice.IsMatchedProjectDevice = args.IsMatchedProjectDevice;
            }

            // Network units get no custom properties, so the custom attribute dictionary is left
            // empty.
            var customAttr = new Dictionary<string, string>();
            var dbAttr = new Dictionary<AttribueDetail, IDictionary<string, string>>
            {
                { AttribueDetail.BaseDbAttribute, net }
            };

            // The network attributes in net are passed as the base database attributes. The
            // project record contributes only TagName and Description, copied above.
            device.InitialiseFromAttributes(dbAttr, pp, customAttr, daliData, true, false);

            return device;
        }

        /// <summary>
        /// Loads a unit as stored in the project database. Its parameters are read through a
        /// database parameter session keyed by the unit's OID.
        /// </summary>
        private async Task<IPropertyEditorObject> GetCBusProjectDeviceAsync(PropertyEditorDisplayArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            if (!args.NetworkAddress.HasValue)
            {
                throw new ArgumentException($"{nameof(args.NetworkAddress)} is null");
            }

            if (!args.Address.HasValue)
            {
                throw new ArgumentException($"{nameof(args.Address)} is null");
            }

            if (string.IsNullOrWhiteSpace(args.ProjectName))
            {
                throw new ArgumentException($"{nameof(args.ProjectName)} is null");
            }

            var db = await GetProjectDeviceDBAttributes(args.ProjectName, args.NetworkAddress.Value, args.Address.Value);
            var otptChAttr = await GetProjectDeviceOutputChannelDbAttributes(args.ProjectName, args.NetworkAddress.Value, args.Address.Value);

            // Missing keys become empty strings instead of throwing. An empty OID makes the load
            // path below "/db/!".
            string oid = db.ContainsKey("OID") ? db["OID"] : string.Empty;
            string unittype = db.ContainsKey("UnitType") ? db["UnitType"] : string.Empty;
            string catalogNumber = db.ContainsKey("CatalogNumber") ? db["CatalogNumber"] : string.Empty;

            var customAttr = await GetProjectDeviceCustomAttributes(args.ProjectName, args.NetworkAddress.Value, args.Address.Value);
            var daliData = await ReadDaliGatewayProjectAttributesAsync(args.ProjectName, args.NetworkAddress.Value, args.Address.Value, unittype);
            // The session is opened before the try, so it is disposed only when it was created. If
            // opening fails there is nothing to dispose.
            var session = await CGate.StartDatabasePPSession(args.ProjectName, args.NetworkAddress.Value, args.Address.Value);

            IDictionary<string, string> pp;
            try
            {
                // Loads the stored parameters for this OID into the session, then reads all of
                // them with "*". The finally block disposes the session even if either call
                // throws.
                await CGate.SendPPLoadCommand(session.SessionName, "/db/!" + oid);
                pp = await CGate.SendPPGetCommandAsync(session.SessionName, "*");
            }
            finally
            {
                if (session != null) await session.DisposeAsync();
            }

            var device = DeviceFactory.GetDeviceByUnitType(unittype, catalogNumber);
            device.NetworkAddress = args.NetworkAddress.Value;
            device.CurrentProjectName = args.ProjectName;
            device.DeviceAddress = args.Address.Value;

            if (device is BaseDevice basedevice)
            {
                basedevice.IsNetworkDevice = false;
            }

            if (device is CBusDevice cbusDevice)
            {
                cbusDevice.UnitAddress = args.Address.Value;
                cbusDevice.IsMatchedProjectDevice = args.IsMatchedProjectDevice;
            }

            // Unlike the network loader, project devices also get output-channel tag names, passed
            // under their own key.
            var dbAttr = new Dictionary<AttribueDetail, IDictionary<string, string>>
            {
                { AttribueDetail.BaseDbAttribute, db },
                { AttribueDetail.DbOutputChannel, otptChAttr }
            };

            device.InitialiseFromAttributes(dbAttr, pp, customAttr, daliData, true, false);

            return device;
        }

        /// <summary>
        /// Collects every property of the unit whose path matches RegexUnitPath. A property name
        /// returned twice makes Add throw.
        /// </summary>
        private async Task<Dictionary<string, string>> GetProjectDeviceDBAttributes(string projectName, int networkAddress, int unitAddress)
        {
            var db = new Dictionary<string, string>();

            var response = await CGate.SendDBGetArrayCommandAsync($"//{projectName}/Project/Network[address={networkAddress}]/Unit[Address={unitAddress}]");
            foreach (var (path, val) in response)
            {
                var matches = RegexUnitPath.Matches(path);
                var match = matches.FirstOrDefault();
                if (match != null)
                {
                    var propertyname = match.Groups["propertyname"].Value;
                    db.Add(propertyname, val);
                }
            }

            return db;
        }

        /// <summary>
        /// Builds one record per output channel from separate TagName and Address entries, grouped
        /// by the "channelindex" regex group.
        /// </summary>
        private async Task<Dictionary<string, string>> GetProjectDeviceOutputChannelDbAttributes(
            string projectName,
            int networkAddress,
            int unitAddress
        )
        {
            var listChannel = new List<DbOutputChannel>();
            var response = await CGate.SendDBGetCommandAsync($"//{projectName}/Project/Network[address={networkAddress}]/Unit[Address={unitAddress}]/OutputChannel");
            // A null response yields an empty dictionary, so devices without output channels still
            // initialise.
            if (response == null)
            {
                return new Dictionary<string, string>();
            }

            foreach (var (path, val) in response)
            {
                {
                    var matches = RegexUnitOutputChannelPath.Matches(path);
                    var match = matches.FirstOrDefault();
                    if (match != null)
                    {
                        // The first entry seen for a channel index adds an empty record for that
                        // channel.
                        if (!(listChannel.Any(x => x.index.Equals(match.Groups["channelindex"].Value))))
                        {
                            listChannel.Add(new DbOutputChannel { index = match.Groups["channelindex"].Value });
                        }

                        var propertyname = match.Groups["propertyname"].Value;
                        var channelInfoToUpdate = listChannel.First(x => x.index.Equals(match.Groups["channelindex"].Value));
                        if (propertyname == "TagName")
                        {
                            // Each update replaces the record with a copy that changes one field
                            // and carries the other over. This lets TagName and Address arrive in
                            // either order without losing the value set earlier.
                            listChannel.Replace(channelInfoToUpdate,
                                new DbOutputChannel
                                {
                                    index = channelInfoToUpdate.index,
                                    TagName = val,
                                    Address = channelInfoToUpdate.Address
                                });
                        }

                        if (propertyname == "Address")
                        {
                            listChannel.Replace(channelInfoToUpdate,
                                new DbOutputChannel
                                {
                                    index = channelInfoToUpdate.index,
                                    TagName = channelInfoToUpdate.TagName,
                                    Address = val
                                });
                        }
                    }
                }
            }

            // Keys use the channel Address, not its index. For example, index 2 with Address 5 and
            // TagName "Lobby" gives "OutputChannel[Address=5]/TagName" → "Lobby". Two channels
            // with the same Address, including two with no Address, make ToDictionary throw.
            return listChannel.ToDictionary(x => $"OutputChannel[Address={x.Address}]/TagName",
                                            x => x.TagName);
        }

        /// <summary>
        /// Uses the same 1-based Name/Value pairing as the group custom properties: Name adds a key
        /// and Value fills the key at position index - 1.
        /// </summary>
        private async Task<Dictionary<string, string>> GetProjectDeviceCustomAttributes(string projectName, int networkAddress, int unitAddress)
        {
            var customAttr = new Dictionary<string, string>();
            var customResponse = await CGate.SendDBGetArrayCommandAsync($"//{projectName}/Project/Network[Address={networkAddress}]/Unit[Address={unitAddress}]/CustomProperties/CustomProperty");
            foreach (var (path, val) in customResponse)
            {
                var matches = RegexUnitCustomPropertyPath.Matches(path);
                var match = matches.FirstOrDefault();
                if (match != null)
                {
                    var propertyname = match.Groups["propertyname"].Value;
                    var customindex = match.Groups["customindex"].Value;

                    if (propertyname == "Name")
                        customAttr.Add(val, string.Empty);
                    else if (propertyname == "Value")
                        customAttr[customAttr.ElementAt(Convert.ToInt32(customindex) - 1).Key] = val;
                }
            }

            return customAttr;
        }

        /// <summary>
        /// Check if the device details match with what in the network.     
        /// </summary>         
        /// <returns> whether the device fully matches the network device </returns>
        private bool IfProjectDeviceHaveAFullMatchInNetwork(CBusDevice device, IDictionary<string, string> networkDeviceAttributes)
        {
            // Checks serial number, unit address, major firmware version and unit type in that
            // order, and returns false at the first mismatch. A missing key is compared as an
            // empty string. The network serial is first converted to display form so it can be
            // compared with the device's SerialNumber.
            var serialNumber = networkDeviceAttributes.ContainsKey("SerialNumber")
                ? SerialNumberUtilities.CGateToDisplay(networkDeviceAttributes["SerialNumber"])
                : string.Empty;
            if (device.SerialNumber != serialNumber)
            {
                return false;
            }

            var unitAddress = networkDeviceAttributes.ContainsKey("Address")
                        ? networkDeviceAttributes["Address"]
                        : string.Empty;
            // The integer address is compared as text, so 12 matches "12" but not "012".
            if (device.UnitAddress.ToString() != unitAddress)
            {
                return false;
            }

            var version = networkDeviceAttributes.ContainsKey("Version")
                        ? networkDeviceAttributes["Version"]
                        : string.Empty;
            // A non-zero result from MajorVersionComparison is treated as a mismatch. The
            // "Version" key is tried first, and "FirmwareVersion" is tried only if that fails, so
            // attributes from either source can match.
            if (DataHelper.MajorVersionComparison(device.FirmwareVersion, version) != 0)
            {
                version = networkDeviceAttributes.ContainsKey("FirmwareVersion")
                        ? networkDeviceAttributes["FirmwareVersion"]
                        : string.Empty;
                if (DataHelper.MajorVersionComparison(device.FirmwareVersion, version) != 0)
                    return false;
            }

            var unittype = networkDeviceAttributes.ContainsKey("UnitType")
                        ? networkDeviceAttributes["UnitType"]
                        : string.Empty;
            // As with the version, "UnitType" is tried first and "Type" is the fallback.
            if (device.UnitType != unittype)
            {
                unittype = networkDeviceAttributes.ContainsKey("Type")
                        ? networkDeviceAttributes["Type"]
                        : string.Empty;
                if (device.UnitType != unittype)
                    return false;
            }
            return true;
        }

        private async Task<IPropertyEditorObject> GetGroupObjectAsync(string oid)
        {
            return null;
        }
        private async Task<IPropertyEditorObject> GetProjectObjectAsync(string oid)
        {
            return null;
        }

        private async Task<IPropertyEditorObject> GetCBusNetworkObjectAsync(string oid)
        {
            return null;
        }

        private async Task CheckIfModifiedAndSaveChanges(PropertyEditorSaveArgs args)
        {
            // Does nothing when nothing is modified, so no dialog appears.
            if (!IsModified)
            {
                return;
            }

            var buttons = new[] { DialogButton.No, DialogButton.Yes };
            // ConfigureAwait(true) resumes on the captured context, so the save or cancel that
            // follows runs there. No and Yes are offered, with Yes as the default.
            DialogResult result = await dialogService.ShowCustomDialogAsync(global::IxneNor.CBus.Language.Common.Confirmation,
                                                                   global::IxneNor.CBus.Language.PropertyEditor.SaveChangesCaption,
                                                                   global::IxneNor.CBus.Language.PropertyEditor.SaveChangesConfirmationMessage,
                                                                   buttons,
                                                                   DialogButton.Yes,
                                                                   DialogType.Confirmation)
                                                   .ConfigureAwait(true);

            switch (result.Reason)
            {
                case DialogReason.Yes:
                    await SaveChangesAsync(args);
                    break;

                // A Cancel result is handled like No, so any result other than Yes discards the
                // pending changes.
                case DialogReason.No:
                case DialogReason.Cancel:
                    await CancelChangesAsync();
                    break;

                // Any other dialog reason throws.
                default:
                    throw new Exception($"Unrecognized response {result}");
            }
        }

        private async Task SaveChangesToPropertyEditorObjectAsync(IPropertyEditorObject obj, PropertyEditorSaveArgs args)
        {
            // A null object is a no-op. This check comes before the args check, so a null object
            // with null args returns without throwing.
            if (obj == null)
            {
                return;
            }

            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // The edited name is written only when it is non-empty and flagged as changed. The
            // flag is cleared only for the three handled types, so other object types leave it
            // set.
            if (DeviceName != null && !string.IsNullOrEmpty(DeviceName) && DeviceNameChanged)
            {
                switch (obj)
                {
                    case CBusDevice cbusdevice:
                        cbusdevice.DeviceName = DeviceName;
                        DeviceNameChanged = false;
                        break;
                    case CBusDeviceGroup cbusdevicegroup:
                        cbusdevicegroup.DeviceName = DeviceName;
                        DeviceNameChanged = false;
                        break;
                    case DaliDevice daliDevice:
                        // DALI devices keep the name in CommonName, which is assigned only when it
                        // differs.
                        if (!daliDevice.CommonName.Equals(DeviceName))
                        {
                            daliDevice.CommonName = DeviceName;
                        }

                        DeviceNameChanged = false;
                        break;
                    default:
                        break;
                }
            }


            // The initial-attribute baseline and IsModified are reset only after a successful
            // save. A failed save leaves the object marked modified, with its old baseline.
            bool isSaveSuccess = await SaveSingleObjectAsync(obj, args);
            if (isSaveSuccess)
            {
                obj.UpdateInitialAttributes();
                obj.IsModified = false;
            }
        }
    }
}
