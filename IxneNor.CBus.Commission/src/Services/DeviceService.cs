using ReactiveUI;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces;
using Splat;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.Services
{

    public partial class DeviceService : BaseDataService, IDeviceService
    {


        private readonly IProjectService projectservice;
        private readonly INetworkService networkservice;
        private readonly ICatalogService catalogservice;
        private readonly ILiveNetworkService livenetworkservice;
        private readonly ISettingsService settingsservice;
        private int nextavailableunitgroupaddress;
        private IDictionary<string, string> deviceNameList;
        public IDictionary<string, string> DeviceNameList { get => deviceNameList; set => this.RaiseAndSetIfChanged(ref deviceNameList, value); }
        public int Nextavailableunitgroupaddress { get => nextavailableunitgroupaddress; set => this.RaiseAndSetIfChanged(ref nextavailableunitgroupaddress, value); }

        /// <summary>
        /// Emits true when an add begins and false when it ends.
        /// </summary>
        public IObservable<bool> AddingDevices
        {
            get { return addingdevices; }
        }
        /// <summary>
        /// A plain Subject keeps no last value, so a subscriber attaching mid-add does not learn
        /// that an add is in progress.
        /// </summary>
        Subject<bool> addingdevices = new Subject<bool>();
        public int previousunitaddress = -1;
        private bool isDeviceAdditionCompleted = true;
        private bool isDeviceRemovalCompleted = true;
        private const string partName = "PartName";
        public DeviceService(IxneNor.CBus.Commission.Interfaces.ICGateService cgateservice = null, IProjectService projectsvc = null, INetworkService networksvc = null,
            ILiveNetworkService livenetworksvc = null)
        {
            Log.Trace("Entered constructor");
            if (cgateservice != null)
            {
                this.CGate = cgateservice;
            }
            // Services passed in take precedence. Missing ones are resolved from the Splat
            // locator. The catalog and settings services always come from the locator.
            this.projectservice = projectsvc ?? Splat.Locator.Current.GetService<IProjectService>();
            this.networkservice = networksvc ?? Splat.Locator.Current.GetService<INetworkService>();

            // 47716 Avoid accumulating leftover state of previous project.
            this.projectservice.CurrentProjectClosed.Subscribe(x => this.HandleProjectClosed(x));
            this.networkservice.NetworkChanged.Subscribe(x => this.HandleNetworkChanged(x));

            this.livenetworkservice = livenetworksvc ?? Splat.Locator.Current.GetService<ILiveNetworkService>();
            this.catalogservice = Splat.Locator.Current.GetService<ICatalogService>();
            this.settingsservice = Splat.Locator.Current.GetService<ISettingsService>();
            Log.Trace("Exited constructor");
        }


        // when the project closes or the selected network changes, we reset previousunitaddress since our state is now invalid
        private void HandleProjectClosed(Project project)
        {
            this.previousunitaddress = -1;
        }

        private void HandleNetworkChanged(Network network)
        {
            this.previousunitaddress = -1;
        }

        private void Projectservice_ProjectSwitched(object sender, EventArgs e)
        {
            previousunitaddress = -1;
        }



        public event EventHandler<DevicesChangedEventArgs> ProjectDevicesChanged;
        public event EventHandler<DaliDevicesChangedEventArgs> ProjectDaliDevicesChanged;

        // Another version of RegexUnitGroupPath (full "//project/..." paths); the one built, for the "Project/Network[n]/..." keys that SendDBGetArrayCommandAsync returns, is in DeviceService.DaliAddRemoveAndRenames.cs.
#if OTHER_VERSION
        /// <summary>
        /// Captures the network index, unit index and property name from a database array path. A
        /// trailing "/property" segment is required for a match.
        /// </summary>
        private static readonly Regex RegexUnitGroupPath = new Regex(@"^//(?<projectname>.*)/Project/Network\[address=(?<networkaddress>.*)\]/(?:Unit|UnitsGroup)\[(?<networkindex>.*)\]/(?:Unit|UnitsGroup)\[(?<unitindex>.*)\](?:/(?<propertyname>.*))$"); // Data between ( and ) characters to be captured
#endif

        public async Task AddDevice(int networkAddress, CatalogDevice device, string serialno = "00000000.0000", int unitaddress = -1)
        {
            if (device != null)
            {
                await AddDevice(networkAddress, device.UnitType, device.FirmwareVersion, device.CatalogNumber, serialno, unitaddress, false, "NEWUNIT", "NEWUNIT","");
            }
        }

        public async Task AddDevice(int networkAddress, LiveDevice device, int unitaddress = -1, bool isextractjob = false)
        {
            if (device != null)
            {
                await AddDevice(networkAddress, device.UnitType, device.FirmwareVersion, device.CatalogNumber, device.Serial, unitaddress, isextractjob, device.PartName, device.PartName, device.Description);
            }
        }

        public async Task AddDevice(int networkAddress, string unittype, string firmwareVersion, string catalognumber, string serialno = "00000000.0000", int unitaddress = -1, bool isextractjob = false, string unitname = "NEWUNIT", string tagname = "NEWUNIT", string description = "")
        {
            Log.Trace("Entered AddDevice");
            addingdevices.OnNext(true);
            try
            {
                CheckCGateConnection();
                int nextavailableunitaddress = await NextAvailableUnitAddress(networkAddress);
                // A caller-supplied address of 0 or more overrides the free one. The lookup above
                // still runs, so the default -1 means "use the next free address".
                nextavailableunitaddress = unitaddress > -1 ? unitaddress : nextavailableunitaddress;
                // Repeating the previously used address skips the whole add: no unit is created, saved
                // or signalled. The -1 reset on project close, network change, a delete or a failed add
                // lets the first add afterwards always proceed.
                if (previousunitaddress != nextavailableunitaddress)
                {
                    previousunitaddress = nextavailableunitaddress;
                    // Unit addresses are one byte, limited here to 0–254. The check comes after the
                    // address is recorded in previousunitaddress.
                    if (nextavailableunitaddress < 0 || nextavailableunitaddress > 254) { throw new ArgumentOutOfRangeException("Unit address is the byte value and it should be in the range from 0-254"); }
                    var deviceName = await GetUniqueDeviceName(catalognumber, networkAddress);

                    // The add command returns the new object's id. All following property sets address
                    // the unit through the "!{oid}" form.
                    var oid = await CGate.SendDBAddCommandAsync($"//{projectservice.CurrentProject.Name}/Project/Network[Address={networkAddress}]", "Unit");
                    await CGate.SendDBSetCommandAsync($"!{oid}/UnitType", unittype);
                    await CGate.SendDBSetCommandAsync($"!{oid}/FirmwareVersion", firmwareVersion);

                    await CGate.SendDBSetCommandAsync($"!{oid}/UnitName", unitname);
                    await CGate.SendDBSetCommandAsync($"!{oid}/Address", nextavailableunitaddress.ToString());

                    await CGate.SendDBSetCommandAsync($"!{oid}/TagName", tagname);
                    await CGate.SendDBSetCommandAsync($"!{oid}/DeviceName", deviceName);

                    await CGate.SendDBSetCommandAsync($"!{oid}/SerialNumber", serialno);
                    await CGate.SendDBSetCommandAsync($"!{oid}/Description", description);
                    await CGate.SendDBSetCommandAsync($"!{oid}/CatalogNumber", catalognumber);
                    await CGate.SendDBSetCommandAsync($"!{oid}/GroupNumber", "");

                    // The project is saved before the DALI gateway session is set up and before the
                    // extra properties are created.
                    await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);

                    // Only SYS_DAL2 units get the DALI gateway name and config version.
                    if ("SYS_DAL2".Equals(unittype))
                    {
                        await AddDevice_TrySetCdgDevice(networkAddress, nextavailableunitaddress, deviceName, firmwareVersion);
                    }

                    var agent = IxneNor.CBus.PropertyEditor.Model.Devices.DeviceRegistry.GetGroupAgents(unittype);
                    var customPropertiesSupportOutput = agent as ICustomPropertiesSupportAgent;
                    if (customPropertiesSupportOutput != null)
                    {
                        await customPropertiesSupportOutput?.CreateExtraPropertiesIfRequired(projectservice.CurrentProject.Name, unittype, oid, networkAddress, nextavailableunitaddress, true);
                    }

                    //Trigger Events  

                    ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs { NetworkAddress = networkAddress, Operation = OperationTypes.Added });
                }
            }
            catch
            {
                previousunitaddress = -1;
                throw;
            }
            finally
            {
                addingdevices.OnNext(false);
            }
            Log.Trace("Exited AddDevice");
        }

        /// <summary>
        /// Only C-Gate command failures are caught, logged as warnings and swallowed, so the unit
        /// stays in the database even if gateway setup fails. Other exceptions reach the caller.
        /// Batch callers pass updateGateways false and refresh the gateway lines once at the end.
        /// </summary>
        private async Task AddDevice_TrySetCdgDevice(int networkAddress, int unitAddress, string deviceName, string firmwareVersion, bool updateGateways = true)
        {
            this.Log.Trace("Entered AddDevice_TrySetCdgDevice");
            try
            {
                await this.livenetworkservice.TryCreateLoadDaliSession(networkAddress, unitAddress, true, true);

                string projectName = this.projectservice.CurrentProject.Name;
                string sessionId = this.CGate.GenerateDaliSessionName(projectName, networkAddress, unitAddress, true);

                var gatewaynamejson = DaliJsonConvert.SerializeObject(deviceName);
                await this.CGate.SendDaliSetCommandAsync(
                    sessionId,
                    "/catalog/dbParams/PARAM_COMMON_NAME/value", // {"PARAM_COMMON_NAME":{"value":"New Unit"}}
                    gatewaynamejson,
                    IxneNor.CBus.CGate.CommandApi.CommandPriority.Medium);

                // The gateway's config version is derived from the unit's firmware version string.
                var config = ConfigVersion.FromString(firmwareVersion);
                var configJson = DaliJsonConvert.SerializeObject(config);
                await this.CGate.SendDaliSetCommandAsync(
                    sessionId,
                    "catalog/extParams/proxy/configVersion", // {"configVersion":{"major":5, "minor":0, "patch":4, "build":0}}
                    configJson,
                    IxneNor.CBus.CGate.CommandApi.CommandPriority.Medium);

                await this.CGate.TrySendSaveDaliSession(projectName, networkAddress, unitAddress);

                // now we need to update the project lines, otherwise QMs will not be created for this new unit
                if (updateGateways)
                {
                    await this.livenetworkservice.AddOrUpdateDaliLinesFromGatewayList();
                }
            }
            catch (IxneNor.CBus.CGate.CommandApi.CommandException ex)
            {
                this.Log.Warn(ex);
            }
            finally
            {
                this.Log.Trace("Exited AddDevice_TrySetCdgDevice");
            }
        }
        public async Task AddNACDevices(int networkAddress, List<CatalogDevice> nacdevcies)
        {
            try
            {
                Log.Trace("Entered AddNACDevices");
                var unitgroupsdevicename = string.Empty;
                addingdevices.OnNext(true);

                foreach (var nacdevice in nacdevcies)
                {
                    var nextavailableunitaddress = await NextAvailableUnitAddress(networkAddress);
                    if (previousunitaddress != nextavailableunitaddress)
                    {
                        previousunitaddress = nextavailableunitaddress;
                        if (nextavailableunitaddress < 0 || nextavailableunitaddress > 254) { throw new ArgumentOutOfRangeException("Unit address is the byte value and it should be in the range from 0-254"); }
                        var existinguniquedeviceName = new List<string>();

                        // Units whose type starts with "PC" first create a units group and take
                        // its name and a new group number. Later units in the same list reuse the
                        // last group's name and number, so a PC unit must come before the units
                        // that belong to it.
                        if (nacdevice.UnitType.StartsWith("PC"))
                        {
                            Nextavailableunitgroupaddress = await NextAvailableUnitGroupAddress(networkAddress);

                            unitgroupsdevicename = await AddUnitGroups(networkAddress, "NEWUNIT", nacdevice.Description, nacdevice.CatalogNumber, Nextavailableunitgroupaddress);
                            // An empty group name means no group was created. The batch stops
                            // here; units already added are still saved and signalled.
                            if (string.IsNullOrEmpty(unitgroupsdevicename))
                                break;
                            existinguniquedeviceName.Add(unitgroupsdevicename);
                        }

                        var nacdevicenameappend = string.Empty;

                        // Split always returns at least one element, so this always takes the text
                        // before the first underscore. A type with no underscore is used whole.
                        if (nacdevice.UnitType.Split("_").Length > 0)
                            nacdevicenameappend = nacdevice.UnitType.Split("_")[0];

                        // The name is the group name plus the unit type prefix. For example, group
                        // name G and type "PC_ABC" give "G_PC".
                        var deviceName = $"{unitgroupsdevicename}_{nacdevicenameappend}";


                        var oid = await CGate.SendDBAddCommandAsync($"//{projectservice.CurrentProject.Name}/Project/Network[Address={networkAddress}]", "Unit");
                        await CGate.SendDBSetCommandAsync($"!{oid}/UnitType", nacdevice.UnitType);
                        var naAddress = Convert.ToInt32(nextavailableunitaddress);
                        await CGate.SendDBSetCommandAsync($"!{oid}/FirmwareVersion", nacdevice.FirmwareVersion);
                        await CGate.SendDBSetCommandAsync($"!{oid}/UnitName", "NEWUNIT");

                        await CGate.SendDBSetCommandAsync($"!{oid}/Address", naAddress.ToString());
                        await CGate.SendDBSetCommandAsync($"!{oid}/TagName", "NEWUNIT");

                        await CGate.SendDBSetCommandAsync($"!{oid}/DeviceName", deviceName);
                        await CGate.SendDBSetCommandAsync($"!{oid}/SerialNumber", "00000000.0000");
                        await CGate.SendDBSetCommandAsync($"!{oid}/Description", string.Empty);
                        await CGate.SendDBSetCommandAsync($"!{oid}/CatalogNumber", nacdevice.CatalogNumber);
                        // The group number written here links the unit to its units group.
                        // DeleteNacGroupWithDevices finds member units by this value.
                        await CGate.SendDBSetCommandAsync($"!{oid}/GroupNumber", Nextavailableunitgroupaddress.ToString());

                        existinguniquedeviceName.Add(deviceName);
                    }
                    else
                    {
                        break;
                    }
                }

                await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);
                //Trigger Events 
                ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs { NetworkAddress = networkAddress, Operation = OperationTypes.Added });
                addingdevices.OnNext(false);
                Log.Trace("Exited AddNACDevices");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error AddNACDevices");
                previousunitaddress = -1;
                addingdevices.OnNext(false);
                throw;
            }
        }

        /// <summary>
        /// Returns the group's unique name, or an empty string if none could be generated. In that
        /// case nothing is created and nothing is saved. A created group gets the NAC default
        /// custom properties and is saved at once.
        /// </summary>
        private async Task<string> AddUnitGroups(int networkAddress, string tagname, string description, string catalognumber, int nextavailableunitgroupaddress)
        {
            var deviceName = await GetUniqueDeviceName(catalognumber, networkAddress);
            if (!string.IsNullOrEmpty(deviceName))
            {
                var customPropertyList = CBusConstants.NACUnitGroupCustomProperties.Select(property => new CustomProperty()
                {
                    Name = property.Key,
                    Value = property.Value
                }).ToList();

                var unitgroupsoid = await CGate.SendDBAddCommandAsync($"//{projectservice.CurrentProject.Name}/Project/Network[Address={networkAddress}]", "UnitsGroup");

                // Custom properties are addressed by project name plus the object id, not by
                // network path.
                var unitGroupPath = "//" + projectservice.CurrentProject.Name + "/!" + unitgroupsoid;

                await CGate.SendDBSetCommandAsync($"!{unitgroupsoid}/TagName", tagname);
                await CGate.SendDBSetCommandAsync($"!{unitgroupsoid}/Description", description);
                await CGate.SendDBSetCommandAsync($"!{unitgroupsoid}/DeviceName", deviceName);
                await CGate.SendDBSetCommandAsync($"!{unitgroupsoid}/GroupNumber", nextavailableunitgroupaddress.ToString());
                await _CreateMultipleCustomProperties(customPropertyList, unitGroupPath);
                await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);
            }
            return deviceName;
        }
        /// <summary>
        /// Addresses and names come from the caller as given. There is no next-free lookup, no
        /// previousunitaddress guard and no range check here. Any exception is logged and
        /// rethrown.
        /// </summary>
        public async Task AddMultipleDevice(int networkAddress, List<AddMultipleCatalogDeviceModel> addmultipledevice)
        {
            try
            {
                Log.Trace("Entered AddMultipleDevice");
                addingdevices.OnNext(true);
                // Stays false from here until the final project save completes.
                isDeviceAdditionCompleted = false;
                CheckCGateConnection();
                bool atLeastOneNewSysDal2 = false;
                foreach (var device in addmultipledevice)
                {
                    var oid = await CGate.SendDBAddCommandAsync($"//{projectservice.CurrentProject.Name}/Project/Network[Address={networkAddress}]", "Unit");
                    await CGate.SendDBSetCommandAsync($"!{oid}/UnitType", device.UnitType);
                    await CGate.SendDBSetCommandAsync($"!{oid}/FirmwareVersion", device.SelectedFirmwareVersion);

                    await CGate.SendDBSetCommandAsync($"!{oid}/UnitName", "NEWUNIT");
                    await CGate.SendDBSetCommandAsync($"!{oid}/Address", device.Address);

                    await CGate.SendDBSetCommandAsync($"!{oid}/TagName", "NEWUNIT");
                    await CGate.SendDBSetCommandAsync($"!{oid}/DeviceName", device.Name);

                    await CGate.SendDBSetCommandAsync($"!{oid}/SerialNumber", "00000000.0000");
                    await CGate.SendDBSetCommandAsync($"!{oid}/Description", "");
                    await CGate.SendDBSetCommandAsync($"!{oid}/CatalogNumber", device.CatalogNumber);
                    await CGate.SendDBSetCommandAsync($"!{oid}/GroupNumber", "");

                    // The address is parsed only after it has been written to the database. A
                    // non-numeric value throws here, after the unit exists, and lands in the catch
                    // below.
                    var deviceAddress = int.Parse(device.Address);
                    if (device.UnitType == "SYS_DAL2")
                    {
                        await AddDevice_TrySetCdgDevice(networkAddress, deviceAddress, device.Name, device.SelectedFirmwareVersion, false);
                        atLeastOneNewSysDal2 = true;
                    }


                    var agent = IxneNor.CBus.PropertyEditor.Model.Devices.DeviceRegistry.GetGroupAgents(device.UnitType);
                    var customPropertiesSupportOutput = agent as ICustomPropertiesSupportAgent;
                    if (customPropertiesSupportOutput != null)
                    {
                        await customPropertiesSupportOutput?.CreateExtraPropertiesIfRequired(projectservice.CurrentProject.Name, device.UnitType, oid, networkAddress, deviceAddress, true);
                    }
                }

                await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);
                isDeviceAdditionCompleted = true;

                // Gateway lines are rebuilt once for the whole batch rather than once per DALI
                // gateway.
                if (atLeastOneNewSysDal2)
                {
                    await this.livenetworkservice.AddOrUpdateDaliLinesFromGatewayList();
                }

                //Trigger Events 
                ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs { NetworkAddress = networkAddress, Operation = OperationTypes.Added });
                addingdevices.OnNext(false);
                Log.Trace("Exited AddMultipleDevice");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error AddMultipleDevice");
                isDeviceAdditionCompleted = true;
                addingdevices.OnNext(false);
                throw;
            }
        }

        /// <summary>
        /// Creates blank load details for lamp profiles 1 to 4. Quantity defaults to "0" and mains
        /// frequency to "50".
        /// </summary>
        private async Task AddLoadTypeInfoAsCustomProperties(string dimmerDeviceOid)
        {
            var customPropertyList = new List<CustomProperty>();

            for (int indx = 1; indx <= 4; indx++)
            {
                customPropertyList.Add(new CustomProperty(Core.Classes.StringHelper.GetLoadBrandPropertyNameForLampProfile(indx), ""));
                customPropertyList.Add(new CustomProperty(Core.Classes.StringHelper.GetLoadModelPropertyNameForLampProfile(indx), ""));
                customPropertyList.Add(new CustomProperty(Core.Classes.StringHelper.GetLoadQuantityPropertyNameForLampProfile(indx), "0"));
                customPropertyList.Add(new CustomProperty(Core.Classes.StringHelper.GetCustomNotesPropertyNameForLampProfile(indx), ""));
                customPropertyList.Add(new CustomProperty(Core.Classes.StringHelper.GetLoadTypePropertyNameForLampProfile(indx), ""));
                customPropertyList.Add(new CustomProperty(Core.Classes.StringHelper.GetDimmingModePropertyNameForLampProfile(indx), ""));
                customPropertyList.Add(new CustomProperty(Core.Classes.StringHelper.GetMainsFrequencyPropertyNameForLampProfile(indx), "50"));
            }

            var unitPath = "//" + projectservice.CurrentProject.Name + "/!" + dimmerDeviceOid;
            await _CreateMultipleCustomProperties(customPropertyList, unitPath);
        }

        /// <summary>
        /// A null list does nothing: no save and no event. The list is copied first so it is walked
        /// once over a fixed set.
        /// </summary>
        public async Task DeleteDevices(int networkaddress, IEnumerable<(int UnitAddress, bool IsGroup)> unitaddresses)
        {
            if (unitaddresses == null)
                return;

            CheckCGateConnection();
            foreach (var (unitaddress, isdali) in unitaddresses.ToList())
            {
                // The "{network}/p/{unit}" form addresses a unit by network and unit address
                // rather than by object id.
                await this.CGate.SendDBDeleteCommandAsync($"{networkaddress}/p/{unitaddress}");

                if (isdali)
                {
                    // DALI gateways also have their project lines and session cleared.
                    await this.livenetworkservice.TryClearDaliLinesAndSession(networkaddress, unitaddress);
                }
            }
            previousunitaddress = -1;

            await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);

            //Trigger Events 
            ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs { NetworkAddress = networkaddress, Operation = OperationTypes.Edited });
        }

        public async Task<bool> ConvertUnit(int networkaddress, int? unitaddress, string unittype, string cataloguenumber)
        {
            Log.Trace("Entered ConvertUnit");
            try
            {
                // A missing address returns false without contacting C-Gate.
                if (unitaddress == null)
                    return false;

                CheckCGateConnection();
                await this.CGate.SendConvertUnitCommandAsync($"{networkaddress}/p/{unitaddress}", unittype, cataloguenumber);

                var oid = await GetDeviceOidAsync(networkaddress, unitaddress.Value);
                var agent = PropertyEditor.Model.Devices.DeviceRegistry.GetGroupAgents(unittype);
                var customPropertiesSupport = agent as ICustomPropertiesSupportAgent;
                if (customPropertiesSupport != null)
                {
                    // Passes false in the last argument, where adding a unit passes true.
                    await customPropertiesSupport?.CreateExtraPropertiesIfRequired(projectservice.CurrentProject.Name, unittype, oid, networkaddress, unitaddress.Value, false);
                }

                await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);

                //Trigger Events 
                ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs { NetworkAddress = networkaddress, Operation = OperationTypes.Edited });

                return true;
            }
            catch (IxneNor.CBus.CGate.CommandApi.CommandException ex)
            {
                Log.Trace("C Gate Error ConvertUnit" + ex.Message);
                return false;
            }
            finally
            {
                Log.Trace("Exited ConvertUnit");
            }
        }



        public async Task DeleteNacGroupWithDevices(int networkaddress, string deviceGroupId)
        {
            CheckCGateConnection();
            var projectname = projectservice.CurrentProject.Name;
            // A non-numeric group id throws here, before anything is deleted.
            var groupnumbr = int.Parse(deviceGroupId);

            // Each response entry pairs a database path with its value. The property name in the
            // path decides what is deleted.
            var ipresponse = await this.CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/UnitsGroup[GroupNumber={groupnumbr}]");

            foreach (var (path, val) in ipresponse)
            {
                var matches = RegexUnitGroupPath.Matches(path);
                var match = matches.FirstOrDefault();
                if (match != null)
                {
                    var networkindex = match.Groups["networkindex"].Value;
                    var unitindex = match.Groups["unitindex"].Value;
                    var propertyname = match.Groups["propertyname"].Value;
                    // The OID row belongs to the units group itself, so the group object is
                    // deleted by id.
                    if (propertyname == "OID")
                    {
                        await CGate.SendDBDeleteCommandAsync($"!{val}");
                    }
                    else if (propertyname == "GroupNumber")
                    {
                        var nacresponse = await CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit[GroupNumber={groupnumbr}]");
                        foreach (var entry in nacresponse)
                        {
                            if (entry.Key.Contains("OID"))
                            {
                                await CGate.SendDBDeleteCommandAsync($"!{entry.Value}");
                            }
                        }
                    }
                }
            }
            previousunitaddress = -1;
            await this.CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);
            //Trigger Events 
            ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs { NetworkAddress = networkaddress, Operation = OperationTypes.Edited });
        }

        public async Task DeleteBridgeDevices(List<int> ConnectedBridgeNetworkaddresses, int unitaddress)
        {
            if (ConnectedBridgeNetworkaddresses == null)
                return;

            CheckCGateConnection();
            foreach (var connectednetworkaddress in ConnectedBridgeNetworkaddresses)
            {
                var availableunitAddress = await GetListofAvailableUnitAddress(connectednetworkaddress);

                // A network where the address is still free has no unit there, so it is skipped.
                if (availableunitAddress.Contains(unitaddress))
                {
                    continue;
                }

                if (networkservice.IsBridgeNetwork(unitaddress))
                {
                    // Each deletion is saved and signalled separately, one event per affected
                    // network.
                    await CGate.SendDBDeleteCommandAsync($"{connectednetworkaddress}/p/{unitaddress}");
                    previousunitaddress = -1;
                    await this.CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);
                    //Trigger Events 
                    ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs { NetworkAddress = connectednetworkaddress, Operation = OperationTypes.Edited });
                }

            }
        }

        public async Task ReaddressProjectDevice(int networkaddress, int oldaddress, int newaddress, bool isdali)
        {
            Log.Trace("Entered ReaddressProjectDevice");
            try
            {
                CheckCGateConnection();
                await CGate.SendDBSetCommandAsync($"//{projectservice.CurrentProject.Name}/Project/Network[Address={networkaddress}]/Unit[Address={oldaddress}]/Address", $"{newaddress}");

                // The sessions for both the old and new address are cleared, so no DALI state
                // stays bound to either address.
                if (isdali)
                {
                    await this.livenetworkservice.TryClearDaliLinesAndSession(networkaddress, oldaddress);
                    await this.livenetworkservice.TryClearDaliLinesAndSession(networkaddress, newaddress);
                }

                await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);

                //Trigger Events 
                ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs { NetworkAddress = networkaddress, Operation = OperationTypes.Edited });

                // Lines are rebuilt only after the save and the rename event, once the unit holds
                // its new address.
                if (isdali)
                {
                    await this.livenetworkservice.AddOrUpdateDaliLinesFromGatewayList();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }

            Log.Trace("Exited ReaddressProjectDevice");

        }

        public void InvokeProjectDevicesChangedEvent(int networkaddress, OperationTypes operation)
        {
            ProjectDevicesChanged?.Invoke(this, new DevicesChangedEventArgs { NetworkAddress = networkaddress, Operation = operation });
        }

        public async Task<int> GetTotalDevicesCount(int networkaddress)
        {
            CheckCGateConnection();
            var projectname = projectservice.CurrentProject.Name;

            // The query returns one Address entry per unit, so the entry count is the unit count.
            var response = await this.CGate.SendDBGetArrayCommandAsync($"//{projectname}/Project/Network[address={networkaddress}]/Unit/Address");

            // Counts every unit on the network, of any type.
            return response.Count();
        }

        public async Task<int> GetTotalDaliChannelsCount(int networkaddress, int deviceaddress, int linenumber)
        {
            CheckCGateConnection();
            var projectname = projectservice.CurrentProject.Name;
            var sessionid = this.CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, true);

            // linenumber is zero-based while the query position is one-based. For example,
            // linenumber 0 becomes line[1].
            var path = $"count(/catalog/line[{linenumber + 1}]/device[*]/channels[*]/shortAddress)";

            var response = await this.CGate.SendDaliGetCommandAsync(sessionid, path, IxneNor.CBus.CGate.CommandApi.CommandPriority.Medium);

            // The count arrives as text and may be fractional, so it is parsed as a double and
            // truncated. A non-numeric reply throws.
            if (double.TryParse(response, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result))
            {
                return (int)result;
            }

            throw new Exception("Invalid Response");
        }
    }
}
