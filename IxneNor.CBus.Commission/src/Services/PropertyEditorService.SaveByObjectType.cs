using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Services.Interfaces.Queue;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using IxneNor.CBus.CGate.CommandApi;

using _enum = IxneNor.CBus.PropertyEditor.Model;
using _msf = System.Collections.Generic.ISet<string>;
using _msd = System.Collections.Generic.IDictionary<System.Collections.Generic.ISet<string>, string>;


namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        /// <summary>
        /// Dispatches on ObjectType. A null object returns false before args are checked, so a null
        /// args value throws only for a non-null object. None, OldMasterApplication and CBusTrigger
        /// return false, and any other unknown type throws.
        /// </summary>
        private async Task<bool> SaveSingleObjectAsync(IPropertyEditorObject obj, PropertyEditorSaveArgs args)
        {
            var isSaveSuccess = false;
            if (obj == null)
            {
                return isSaveSuccess;
            }

            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            switch (obj.ObjectType)
            {
                case PropertyEditorObjectType.Project:
                    isSaveSuccess = await SaveProjectObjectAsync(obj as Project, args);
                    break;

                case PropertyEditorObjectType.CBusNetwork:
                    isSaveSuccess = await SaveCBusNetworkObjectAsync(obj as Network, args);
                    break;
                case PropertyEditorObjectType.Application:
                    isSaveSuccess = await SaveApplicationObjectAsync(obj as Application, args);
                    break;

                case PropertyEditorObjectType.Group:
                    isSaveSuccess = await SaveGroupObjectAsync(obj as Group, args);
                    break;

                case PropertyEditorObjectType.Level:
                    isSaveSuccess = await SaveLevelObjectAsync(obj as Level, args);
                    break;

                case PropertyEditorObjectType.CBusDevice:
                    isSaveSuccess = await SaveCBusDeviceObjectAsync(obj, args);
                    break;

                case PropertyEditorObjectType.CBusDeviceGroup:
                    isSaveSuccess = await SaveCBusDeviceGroupObjectAsync(obj, args);
                    break;

                case PropertyEditorObjectType.DaliChannel:
                    isSaveSuccess = await SaveDaliChannelObjectAsync(obj, args);
                    break;

                case PropertyEditorObjectType.None:
                case PropertyEditorObjectType.OldMasterApplication:
                case PropertyEditorObjectType.CBusTrigger:
                    break;

                default:
                    throw new PropertyEditorException($"Unknown object type ({obj.ObjectType})");
            }

            return isSaveSuccess;
        }

        private async Task<bool> SaveProjectObjectAsync(Project project, PropertyEditorSaveArgs args)
        {
            return true;
        }

        private async Task<bool> SaveCBusNetworkObjectAsync(Network network, PropertyEditorSaveArgs args)
        {
            return true;
        }

        private async Task<bool> SaveApplicationObjectAsync(Application application, PropertyEditorSaveArgs args)
        {
            return true;
        }

        private async Task<bool> SaveGroupObjectAsync(Group group, PropertyEditorSaveArgs args)
        {
            return true;
        }

        private async Task<bool> SaveLevelObjectAsync(Level level, PropertyEditorSaveArgs args)
        {
            return true;
        }

        // Another version of SaveCBusDeviceObjectAsync; the one built is in PropertyEditorService.CBusDeviceSave.cs.
#if OTHER_VERSION
        /// <summary>
        /// Saves one C-Bus device. The unsaved parameter-page warning comes first, and answering No
        /// writes nothing and returns false. With no local modifications the device is skipped and
        /// the result is true.
        /// </summary>
        private async Task<bool> SaveCBusDeviceObjectAsync(IPropertyEditorObject device, PropertyEditorSaveArgs args)
        {
            if (device.HasUnsavedPPChanges)
            {
                Log.Trace($"SaveCBusDeviceObjectAsync() --> Device={device.OID} HasUnsavedPPChanges. Show warning to stop saving");
                if (ShowPPModificationWarning(device) == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
            }

            var isAllSaveSuccess = false;
            var sw = new Stopwatch();

            var ppindb = new Dictionary<string, string>();

            if (device.LocallyModifiedProps.Any())
            {
                sw.Restart();

                // Save DB Attribute if required.
                var modifieddb = device.LocallyModifiedProps.Where(prop => prop.Key is AttribueDetail.DbAttributes)
                    .ToDictionary(prop => (AttribueDetail)prop.Key, prop => prop.Value);

                string projectName;
                if (args.FromNetwork.ToBool())
                {
                    var parent = device.Parent;
                    // Walks up to the nearest Project ancestor; if there is none, the save throws
                    // before anything is written.
                    while (parent != null && parent.ObjectType != PropertyEditorObjectType.Project)
                    {
                        parent = parent.Parent;
                    }

                    if (parent == null)
                    {
                        throw new ArgumentNullException("Project null when saving device that is from network");
                    }

                    projectName = parent.Name;
                }
                else
                {
                    projectName = args.ProjectName;
                }

                if (modifieddb.TryGetValue(AttribueDetail.DbAttributes, out var modifieddbAttrs))
                {
                    // The value of each modified attribute is passed on so that UnitName and
                    // PartName can be added with that value where the project device has them.
                    foreach (var attr in modifieddbAttrs.ToList())
                    {
                        modifieddbAttrs = await this.UpdateDbAttributeForPartNameifRequired(modifieddbAttrs, projectName, args.Network.Value,((CBusDevice)device).UnitAddress, attr.Value);
                    }
                }


                // Save PP Attribute if required.
                var modifiedpp = device.LocallyModifiedProps.Where(prop => prop.Key is AttribueDetail.ParameterPages)
                    .ToDictionary(prop => prop.Key, prop => prop.Value);

                // Flattens all modified pages into one name-to-value map. The same parameter name
                // on two pages makes ToDictionary throw ArgumentException.
                var allpp = modifiedpp
                    .SelectMany(prop => prop.Value)
                    .ToDictionary(prop => prop.Key, prop => prop.Value);

                // Save Custom Attribute if required.
                var modifiedcustomAttr = device.LocallyModifiedProps.Where(prop => prop.Key is AttribueDetail.CustomProperties)
                    .ToDictionary(prop => prop.Key, prop => prop.Value);

                var allcustom = modifiedcustomAttr
                    .SelectMany(prop => prop.Value)
                    .ToDictionary(prop => prop.Key, prop => prop.Value);

                // NOTE # 1: database parameter will cause FATAL error if db string is larger than 255 char limit.
                // so adding validation to db string length and return error code if exceed the limit
                // The check runs before anything is sent, for deployed and undeployed devices alike.
                string errorMessage = string.Empty;
                if (ContainsDbStringAttributeMoreThanMaxChar(modifieddb, ref errorMessage))
                {
                    throw new PropertyEditorException(errorMessage);
                }

                // If this throws, ApplyLocalChanges below is not reached, so the edits stay marked
                // as locally modified.
                var networkSaveResult = await this.SaveNetworkDevice(device, args, modifieddb, allpp, allcustom);

                if (networkSaveResult.Key)
                {
                    // ppindb holds parameter-page values only after the gateway writes have
                    // returned success.
                    ppindb = allpp;
                    device.ApplyLocalChanges();

                    // A device missing from the deployed devices table is matched by network and
                    // unit address. Parameter-page values are pushed to the project path only when
                    // that device has a HexArray. With no parameter edits and no device image, all
                    // database attributes are requested at high priority. With parameter edits but
                    // no image, nothing is sent here.
                    if (!device.IsInDeployedDevicesTable)
                    {
                        int deviceAddress = ((CBusDevice)device).UnitAddress;

                        var deviceInfo = _Context.Devices
                            .FirstOrDefault(x => x.Network.Address == (int)args.Network &&
                                                  x.UnitAddress == deviceAddress);

                        // Deploy device if it is not in the deployed devices table
                        if (ppindb.Any())
                        {
                            if (deviceInfo != null && deviceInfo.HexArray != null)
                            {
                                await this.CGate.SendPPSetCommandAsync($"//{args.ProjectName}/!{device.OID}", ppindb);
                            }
                        }
                        else if (deviceInfo == null || deviceInfo.HexArray == null)
                        {
                            await this.CGate.SendDBGetCommandAsync($"!{device.OID}/*", CommandPriority.High);
                        }
                    }
                    else
                    {
                        // An already deployed device instead gets a secondary save of the whole
                        // project.
                        await this.DbSecondarysave(device, args);
                    }

                    isAllSaveSuccess = true;
                }

                sw.Stop();
                Log.Trace($"SaveCBusDeviceObjectAsync(), Saving took {sw.ElapsedMilliseconds} ms");
            }
            else
            {
                Log.Trace($"SaveCBusDeviceObjectAsync() --> ignoring Device={device.OID}, no saved properties");
                isAllSaveSuccess = true;
            }

            return isAllSaveSuccess;
        }
#endif

        private async Task<bool> SaveCBusDeviceGroupObjectAsync(IPropertyEditorObject deviceGroup, PropertyEditorSaveArgs args)
        {
            return true;
        }

        // Another version of SaveNetworkDevice (it writes "!OID/…" database attributes, and a unit read
        // from the network has no OID in the project); the one built is in PropertyEditorService.NetworkDeviceSave.cs.
#if OTHER_VERSION
        /// <summary>
        /// Writes happen in a fixed order: database attributes first, then one parameter-page
        /// session, then custom attributes. The Key of the result is always true, and the caller
        /// reads only the Key.
        /// </summary>
        private async Task<KeyValuePair<bool, bool>> SaveNetworkDevice(IPropertyEditorObject device,
                                                          PropertyEditorSaveArgs args,
                                                          IDictionary<AttribueDetail, IDictionary<string, string>> alldb,
                                                          IDictionary<string, string> allpp,
                                                          IDictionary<string, string> allcustom)
        {
            CBusDevice cbusdevice = device as CBusDevice;
            // A missing network falls back to 0 for the parameter-page session, but the
            // custom-attribute steps read Network.Value and throw InvalidOperationException when
            // it is null.
            int networkaddress = args.Network ?? 0;
            int address = cbusdevice.UnitAddress;

            if (alldb != null && alldb.Any())
            {
                foreach (var dbitem in alldb)
                {
                    foreach (var item in dbitem.Value)
                    {
                        await this.CGate.SendDBSetCommandAsync($"!{device.OID}/{item.Key}", item.Value);
                    }
                }
            }

            if (allpp != null && allpp.Any())
            {
                string sourceAddress = $"/db/!{device.OID}";

                // The session is disposed when this block ends, after the save below has been
                // sent.
                await using var session = await this.CGate.StartDatabasePPSession(args.ProjectName, networkaddress, address);

                // The session is loaded from the device's database entry before any set and saved
                // back to that same entry, so the sets apply on top of the stored page values.
                await this.CGate.SendPPLoadCommand(session.SessionName, sourceAddress);

                foreach (var property in allpp)
                {
                    await this.CGate.SendPPSetCommandAsync(session.SessionName, property.Key,
                        property.Value, priority: CommandPriority.High);
                }

                await this.CGate.SendPPSaveCommandAsync(session.SessionName, sourceAddress, string.Empty, priority: CommandPriority.High);
            }


            if (allcustom != null && allcustom.Any())
            {
                // If the database already holds custom attributes, only the edited ones are
                // written. Otherwise the device defaults are overlaid with the edits and written
                // as a full set, e.g. defaults {A:"", B:"1"} with edit {B:"5"} writes A:"" and
                // B:"5".
                var customAttributesInDb = await this.GetProjectDeviceCustomAttributes(args.ProjectName, args.Network.Value, cbusdevice.UnitAddress);

                if (customAttributesInDb != null && customAttributesInDb.Any())
                {
                    await this.TryUpdateCustomAttributes(allcustom, $"//{args.ProjectName}" + "/!" + device.OID);
                }
                else
                {
                    var customAttrWithDefaultValue = cbusdevice.GetCustomAttributesForDeviceWithDefaultValues();
                    if (customAttrWithDefaultValue.Any())
                    {
                        foreach (var customAttr in allcustom)
                        {
                            customAttrWithDefaultValue[customAttr.Key] = customAttr.Value;
                        }

                        await this.TryUpdateCustomAttributes(customAttrWithDefaultValue, $"//{args.ProjectName}" + "/!" + device.OID);
                    }
                }
            }
            else
            {
                // With no custom edits, defaults are still written once when the database has
                // none, and existing stored values are never replaced.
                var customAttrWithDefaultValue = cbusdevice.GetCustomAttributesForDeviceWithDefaultValues();
                if (customAttrWithDefaultValue.Any())
                {
                    // Validate if any custom attributes database exists and do not override default
                    var customAttributesInDb = await this.GetProjectDeviceCustomAttributes(args.ProjectName, args.Network.Value, cbusdevice.UnitAddress);

                    if (customAttributesInDb == null || !customAttributesInDb.Any())
                    {
                        await this.TryUpdateCustomAttributes(customAttrWithDefaultValue, $"//{args.ProjectName}" + "/!" + device.OID);
                    }
                }
            }

            return new KeyValuePair<bool, bool>(true, false);
        }
#endif


        /// <summary>
        /// Adds UnitName and PartName with the given value only where the project device has that
        /// property and the caller has not already set it, so existing keys are never overwritten.
        /// It mutates and returns the same dictionary, e.g. {UnitName:"Hall"} with both properties
        /// present becomes {UnitName:"Hall", PartName:"Hall"}. Each call makes two gateway
        /// requests.
        /// </summary>
        private async Task<IDictionary<string, string>> UpdateDbAttributeForPartNameifRequired(IDictionary<string, string> modifieddb, string projectName, int networkAddress, int unitAddress, string attributeValue)
        {
            var isUnitNamePropAvailableInProjectDevice = await this.IsPropertyAvailableInProjectDevice(projectName, networkAddress, unitAddress, "UnitName");
            var isPartNamePropAvailableInProjectDevice = await this.IsPropertyAvailableInProjectDevice(projectName, networkAddress, unitAddress, "PartName");

            if (isUnitNamePropAvailableInProjectDevice && !modifieddb.ContainsKey("UnitName"))
            {
                modifieddb.Add("UnitName", attributeValue);
            }

            if (isPartNamePropAvailableInProjectDevice && !modifieddb.ContainsKey("PartName"))
            {
                modifieddb.Add("PartName", attributeValue);
            }
            return modifieddb;
        }

        /// <summary>
        /// A property counts as present when the gateway returns any non-null response. For project
        /// "P", network 254 and unit 12 the path is
        /// "//P/Project/Network[Address=254]/Unit[Address=12]/UnitName".
        /// </summary>
        private async Task<bool> IsPropertyAvailableInProjectDevice(string projectName, int networkAddress, int unitAddress, string attributeName)
        {
            var dbunitpath = $"//{projectName}/Project/Network[Address={networkAddress}]/Unit[Address={unitAddress}]";
            var response = await this.CGate.SendDBGetCommandAsync($"{dbunitpath}/{attributeName}");

            return response != null;
        }

        private async Task<bool> SaveDbDevice(IPropertyEditorObject device,
                                              PropertyEditorSaveArgs args,
                                              IDictionary<AttribueDetail, IDictionary<string, string>> modifieddb,
                                              IDictionary<string, string> modifiedpp,
                                              IDictionary<string, string> modifiedcustomAttr)
        {
            CBusDevice cbusdevice = device as CBusDevice;
            int networkaddress = args.Network ?? 0;
            int address = cbusdevice.UnitAddress;

            if(modifieddb != null && modifieddb.Any())
            {
                foreach (var dbitem in modifieddb)
                {

                    foreach (var item in dbitem.Value)
                    {
                        await this.CGate.SendDBSetCommandAsync($"!{device.OID}/{item.Key}", item.Value);
                    }
                }
            }

            if (modifiedpp != null && modifiedpp.Any())
            {
                string sourceAddress = $"/db/!{device.OID}";

                await using var session = await this.CGate.StartDatabasePPSession(args.ProjectName, networkaddress, address);

                await this.CGate.SendPPLoadCommand(session.SessionName, sourceAddress, false, CommandPriority.High);

                foreach (var property in modifiedpp)
                {
                    await this.CGate.SendPPSetCommandAsync(session.SessionName, property.Key,
                        property.Value, priority: CommandPriority.High);
                }

                await this.CGate.SendPPSaveCommandAsync(session.SessionName, sourceAddress, string.Empty, priority: CommandPriority.High);
            }


            if (modifiedcustomAttr != null && modifiedcustomAttr.Any())//Save All Custom Attributes
            {
                var customAttributesInDb = await this.GetProjectDeviceCustomAttributes(args.ProjectName, args.Network.Value, cbusdevice.UnitAddress);

                if (customAttributesInDb != null && customAttributesInDb.Any())
                {
                    await this.TryUpdateCustomAttributes(modifiedcustomAttr, $"//{args.ProjectName}" + "/!" + device.OID);
                }
                else
                {
                    var customAttrWithDefaultValue = cbusdevice.GetCustomAttributesForDeviceWithDefaultValues();
                    if (customAttrWithDefaultValue.Any())
                    {
                        foreach (var customAttr in modifiedcustomAttr)
                        {
                            customAttrWithDefaultValue[customAttr.Key] = customAttr.Value;
                        }

                        await this.TryUpdateCustomAttributes(customAttrWithDefaultValue, $"//{args.ProjectName}" + "/!" + device.OID);
                    }
                }
            }
            else
            {
                var customAttrWithDefaultValue = cbusdevice.GetCustomAttributesForDeviceWithDefaultValues();
                if (customAttrWithDefaultValue.Any())
                {
                    // Validate if any custom attributes database exists and do not override default
                    var customAttributesInDb = await this.GetProjectDeviceCustomAttributes(args.ProjectName, args.Network.Value, cbusdevice.UnitAddress);

                    if (customAttributesInDb == null || !customAttributesInDb.Any())
                    {
                        await this.TryUpdateCustomAttributes(customAttrWithDefaultValue, $"//{args.ProjectName}" + "/!" + device.OID);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The custom property container is created or resolved once before any value is set. Null
        /// values are stored as empty strings.
        /// </summary>
        private async Task TryUpdateCustomAttributes(IDictionary<string, string> customAttrs, string objectPath)
        {
            var customPropertyPath = await this._TryCreateCustomPropertiesAsync(objectPath);
            foreach (var attr in customAttrs)
            {
                var attrVal = attr.Value == null ? string.Empty : attr.Value;
                await this._TrySetCustomPropertyNameValueAsync(new CustomProperty(attr.Key, attrVal), customPropertyPath);
            }
        }

        // Another version of DbSecondarysave (needs ICGateService.SaveProjectAsync/ServerAddress and a
        // ProjectFile that no part holds); the one built is in PropertyEditorService.DbSecondarySave.cs.
#if OTHER_VERSION
        private async Task DbSecondarysave(IPropertyEditorObject device, PropertyEditorSaveArgs args)
        {
            var databasepath = $"//{args.ProjectName}/$db";
            try
            {
                Log.Info($"Secondary save for: {this.ProjectFile}");

                await this.CGate.SaveProjectAsync(args.ProjectName, databasepath);
                var parameterpath = databasepath + "/*";
                // Get the response from the CGate to validate that the save as command is successful.
                var response = await this.CGate.SendDBGetCommandAsync(parameterpath);
                if (response == null)
                {
                    throw new InvalidOperationException($"Project saving fails for the path '{parameterpath}'");
                }
            }
            catch (Exception ex)
            {
               Log.Error($"Project Save As failed. Network: ProjectFile={this.ProjectFile}, ServerAddress={this.CGate.ServerAddress}, Exception={ex.Message}", ex);
            }

            return;
        }
#endif

        /// <summary>
        /// Strips the unit address and leading slashes from each key, e.g. "22/UnitName" with unit
        /// "22" becomes "UnitName". Two keys that reduce to the same name make Add throw
        /// ArgumentException.
        /// </summary>
        private IDictionary<string, string> ProcessDbResponse(IDictionary<string, string> dbResponse, string unitAddress)
        {
            var processedResponse = new Dictionary<string, string>();
            if (dbResponse != null)
            {
                foreach (var property in dbResponse)
                {
                    string propertyName = property.Key.Replace(unitAddress, string.Empty).TrimStart('/').Trim();
                    processedResponse.Add(propertyName, property.Value);
                }
            }

            return processedResponse;
        }

        private async Task<IPropertyEditorObject> GetDaliChannelObjectAsync(PropertyEditorDisplayArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // A null or false FromNetwork loads the channel from the project.
            if (args.FromNetwork == true)
            {
                // if device comes from network
                return await this.GetDaliChannelNetworkObjectAsync(args);
            }

            return await this.GetDaliChannelProjectObjectAsync(args);
        }

        // Another version of GetDaliChannelNetworkObjectAsync; the one built is in PropertyEditorService.DaliChannelNetworkLoad.cs.
#if OTHER_VERSION
        private async Task<IPropertyEditorObject> GetDaliChannelNetworkObjectAsync(PropertyEditorDisplayArgs args)
        {
            var dalidevice = new DaliDevice() { OID = args.DeviceFullPath };

            await ((IPropertyEditorObject)dalidevice).InitializeAsync();

            return dalidevice;
        }
#endif

        // Another version of GetDaliChannelProjectObjectAsync; the one built is in PropertyEditorService.DaliChannelProjectLoad.cs.
#if OTHER_VERSION
        private async Task<IPropertyEditorObject> GetDaliChannelProjectObjectAsync(PropertyEditorDisplayArgs args)
        {
            var dalidevice = new DaliDevice() { OID = args.DeviceFullPath };

            await ((IPropertyEditorObject)dalidevice).InitializeAsync();

            return dalidevice;
        }
#endif

        private async Task<string> TryMultiGetJsonStringSetSerialised(string sessionid, string path)
        {
            Log.Trace("entered TryMultiGetJsonStringSetSerialised");
            var nameSet = await this.CGate.TryMultiGetJsonStringSet(sessionid, path);

            return DaliJsonConvert.SerializeObject(nameSet);
        }

        // Another version of SaveDaliChannelObjectAsync; the one built is in PropertyEditorService.DaliChannelSave.cs.
#if OTHER_VERSION
        /// <summary>
        /// Only integer keys in LocallyModifiedProps are DALI channel edits; keys of other types
        /// are ignored. Local changes are applied after either path returns, and false is returned
        /// only when the object is null or not a DALI channel.
        /// </summary>
        private async Task<bool> SaveDaliChannelObjectAsync(IPropertyEditorObject device, PropertyEditorSaveArgs args)
        {
            var isAllSaveSuccess = false;
            if (device?.ObjectType == PropertyEditorObjectType.DaliChannel)
            {
                var dalidevice = device as DaliDevice;
                var modifieddali = device.LocallyModifiedProps.Where(prop => prop.Key is int)
                                                                 .ToDictionary(prop => (int)prop.Key, prop => prop.Value);

                {
                    if (args.FromNetwork.ToBool())
                    {
                        await this.SaveDaliChannelNetworkObjectAsync(dalidevice, args, modifieddali);
                    }
                    else
                    {
                        await this.SaveDaliChannelProjectObjectAsync(dalidevice, args, modifieddali);
                    }
                }

                device.ApplyLocalChanges();
                isAllSaveSuccess = true;
            }

            return isAllSaveSuccess;
        }
#endif

        // Another version of SaveDaliChannelNetworkObjectAsync; the one built is in PropertyEditorService.DaliChannelNetworkSave.cs.
#if OTHER_VERSION
        /// <summary>
        /// Expects Parent to be the DALI network, Parent.Parent the device and Parent.Parent.Parent
        /// the Project. With no named project, nothing is written or queued, although the caller
        /// still applies the local changes.
        /// </summary>
        private async Task SaveDaliChannelNetworkObjectAsync(DaliDevice dalidevice,
            PropertyEditorSaveArgs args,
            IDictionary<int, IDictionary<string, string>> modifieddali)
        {
            if (modifieddali.Any())
            {
                var projectobject = dalidevice.Parent.Parent.Parent as Project;

                if (!(projectobject == null || string.IsNullOrEmpty(projectobject.Name)))
                {
                    var projectname = projectobject.Name;
                    // int.Parse throws FormatException when an attribute or OID segment is not
                    // numeric.
                    var networkaddress = int.Parse(dalidevice.Parent.AttributeSingleValue("Address"));
                    var deviceaddress = int.Parse(dalidevice.Parent.Parent.AttributeSingleValue("UnitAddress"));
                    // The short address is the last segment of the OID, e.g. "x/5" gives 5.
                    var shortAddress = int.Parse(dalidevice.OID.Split('/').ToList().LastOrDefault());
                    var daliNetwork = dalidevice.Parent as _enum.DaliNetwork;
                    // The line number is the DALI network OID with "dali" removed, e.g. "dali1"
                    // gives 1.
                    var linenumber = int.Parse(daliNetwork.OID.Replace("dali", ""));

                    // This model object carries only the short address. It is used to build the
                    // database attribute paths and to drive the tree refresh below.
                    var daliDevice = new IxneNor.CBus.PropertyEditor.Model.Devices.DaliDevice()
                    {
                        ShortAddress = shortAddress
                    };

                    _msf attrset;
                    string attrvalue;

                    // apply the attributes
                    foreach (var pair in modifieddali)
                    {
                        switch (pair.Key)
                        {
                            // Name and type both use the NameAndType key set, while layout uses
                            // its own key set.
                            case DaliDevice.DANameKey:
                                {
                                    attrset = DaliDevice.NameLayoutDbKey_NameAndType;
                                    if (pair.Value.TryGetValue(DaliDevice.DANameKey, out attrvalue))
                                    {
                                        await this.TrySetAttribute(projectname, networkaddress, deviceaddress,
                                            CBusDevice.GetDbAttributePath(daliDevice.BaseDaliType, attrset), attrvalue);
                                    }
                                }

                                break;

                            case DaliDevice.DATypeKey:
                                {
                                    attrset = DaliDevice.NameLayoutDbKey_NameAndType;
                                    if (pair.Value.TryGetValue(DaliDevice.DATypeKey, out attrvalue))
                                    {
                                        await this.TrySetAttribute(projectname, networkaddress, deviceaddress,
                                            CBusDevice.GetDbAttributePath(daliDevice.BaseDaliType, attrset), attrvalue);
                                    }
                                }

                                break;

                            case DaliDevice.DALayoutKey:
                                {
                                    attrset = DaliDevice.NameLayoutDbKey_Layout;
                                    if (pair.Value.TryGetValue(DaliDevice.DALayoutKey, out attrvalue))
                                    {
                                        await this.TrySetAttribute(projectname, networkaddress, deviceaddress,
                                            CBusDevice.GetDbAttributePath(daliDevice.BaseDaliType, attrset), attrvalue);
                                    }
                                }

                                break;

                            default:
                                // An unknown key throws part way through the loop, after earlier
                                // attributes have been written and before any job is queued.
                                throw new PropertyEditorUnknownPropertyException(pair.Key);
                        }
                    }
                    
                    // Attributes are written first, then the deploy and non-volatile save jobs are
                    // queued, and the tree is refreshed last.
                    await this.SaveDaliChannelNetworkObjectAsync_DeployNetworkDaliDevice(projectname,
                        networkaddress, deviceaddress, linenumber, shortAddress);
                    await this.SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync(
                        projectname, networkaddress, deviceaddress, daliDevice);
                }
            }
        }
#endif

        private async Task SaveDaliChannelNetworkObjectAsync_DeployNetworkDaliDevice(
            string projectname,
            int networkaddress,
            int deviceaddress,
            int linenumber,
            int shortAddress)
        {
            Log.Trace("Entered (SaveDaliChannelNetworkObjectAsync_DeployNetworkDaliDevice)");
            try
            {
                if (networkaddress < 0)
                {
                    throw new ArgumentException($"{nameof(networkaddress)} is invalid {networkaddress}");
                }

                if (deviceaddress < 0)
                {
                    throw new ArgumentException($"{nameof(deviceaddress)} is invalid {deviceaddress}");
                }

                // A live DALI network that cannot be found throws. The finally block only logs, so
                // exceptions reach the caller.
                var daliNetwork = this.liveNetworkService.LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);

                if (daliNetwork is null)
                {
                    throw new ArgumentException($"{nameof(linenumber)} is invalid {networkaddress}/p/{deviceaddress} {linenumber}");
                }

                // Without a name, the line is labelled from its line number via ToLineChar.
                var linename = daliNetwork.Name ?? $"Line {DaliConstants.ToLineChar(linenumber)}";

                // Create the Deploy DALI Device job
                INetworkJob deployDevicesJob = this.deploymentQueueService.CreateDeployDaliDevicesJob(
                    projectname, networkaddress, deviceaddress, linenumber,
                    new[] { shortAddress },
                    linename,
                    null,
                    null);

                // Add the Deploy DALI module job to the queue
                await this.deploymentQueueService.AddJobAsync(deployDevicesJob);
                
                Log.Trace("SaveDaliChannelNetworkObjectAsync_DeployNetworkDaliDevice Create CreateSaveToNvmDaliJob");
                // Queued after the deploy job for the same line.
                var daliSaveToNvmJob = this.deploymentQueueService.CreateSaveToNvmDaliJob(
                    projectname, networkaddress, deviceaddress, linenumber, linename
                    );

                await this.deploymentQueueService.AddJobAsync(daliSaveToNvmJob);
            }
            finally
            {
                Log.Trace("Exited (SaveDaliChannelNetworkObjectAsync_DeployNetworkDaliDevice)");
            }
        }

        // Another version of SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync (needs property-editor contexts,
        // PrimaryPropertyEditorContext and SecondaryPropertyEditorContext, that no part holds); the one built is the local function
        // of SaveDaliChannelNetworkObjectAsync(IPropertyEditorObject, ...) in PropertyEditorService.DaliExtractAndCancel.cs.
#if OTHER_VERSION
        private async Task SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync(
            string projectname,
            int networkaddress,
            int deviceaddress,
            IxneNor.CBus.PropertyEditor.Model.Devices.DaliDevice daliDevice)
        {
            if (networkaddress < 0)
            {
                throw new ArgumentException($"{nameof(networkaddress)} is invalid {networkaddress}");
            }

            if (deviceaddress < 0)
            {
                throw new ArgumentException($"{nameof(deviceaddress)} is invalid {deviceaddress}");
            }

            if (daliDevice is null)
            {
                throw new ArgumentNullException(nameof(daliDevice));
            }

            // If _Context is not a PrimaryPropertyEditorContext, project, network and device are
            // all null when the secondary context is built.
            var propeditorcontext = _Context as PrimaryPropertyEditorContext;
            var project = propeditorcontext?.Project;
            var network = project?.AllNetworks.FirstOrDefault(n => n.Address == networkaddress);
            var device = network?.AllDevices.FirstOrDefault(d => d.Address == deviceaddress);

            var context = new SecondaryPropertyEditorContext(project: project, loadType: PropertyEditorContextLoadType.FromNetwork,
                                                           network: network, device: device);

            // refresh the tree.
            await context.DisplaySubTreesOnlyAsync(this.liveNetworkService, this.deploymentQueueService, networkaddress, deviceaddress, daliDevice);
            // Re-initialises the refreshed objects so that their locally modified properties are
            // marked again.
            await context.InitializeAllObjectsMarkingLocallyModifiedPropertiesAsync();
        }
#endif

        // Another version of SaveDaliChannelProjectObjectAsync (needs DaliDevice keys and a ProjectObjectService that exist in no part); the one built is in PropertyEditorService.DaliChannelProjectSave.cs.
#if OTHER_VERSION
        /// <summary>
        /// Later pairs overwrite values set by earlier ones, and the channel is stored once after
        /// the loop. With no edits nothing is stored.
        /// </summary>
        private async Task SaveDaliChannelProjectObjectAsync(DaliDevice dalidevice,
                                                             PropertyEditorSaveArgs args,
                                                             IDictionary<int, IDictionary<string, string>> modifieddali)
        {
            if (modifieddali.Any())
            {
                foreach (var pair in modifieddali)
                {
                    if (pair.Value.TryGetValue(DaliDevice.DANameKey, out var name))
                    {
                        dalidevice.CustomName = name;
                    }

                    if (pair.Value.TryGetValue(DaliDevice.DALayoutKey, out var layout))
                    {
                        dalidevice.DisplayKeypadLayout = layout;
                    }

                    if (pair.Value.TryGetValue(DaliDevice.DATypeKey, out var type))
                    {
                        dalidevice.DeviceType = type;
                    }
                }

                await this.ProjectObjectService.PutDaliChannelAsync(dalidevice);
            }
        }
#endif
    }
}
