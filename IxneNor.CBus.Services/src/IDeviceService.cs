/*
 * Declares the project device contract for C-Bus units and DALI devices: adding devices by catalog
 * entry, live device or raw fields; deleting, renaming, readdressing and converting them; finding
 * free unit, short and object addresses and unique names; and DALI reconcile, readdress, reset and
 * extract operations. Changes are announced through two events and an observable adding flag.
 * Nearly every member is asynchronous and keyed by network address. DALI members add a device
 * address and line number, or use a session id and line index instead.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using IxneNor.CBus.Models;
using DynamicData.Binding;
using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.Services
{
    public interface IDeviceService
    {
        /// <summary>
        /// Has a setter, so the whole name dictionary can be replaced rather than only edited.
        /// </summary>
        IDictionary<string, string> DeviceNameList { get; set; }
        event EventHandler<DevicesChangedEventArgs> ProjectDevicesChanged;
        event EventHandler<DaliDevicesChangedEventArgs> ProjectDaliDevicesChanged;

        /// <summary>
        /// An observable bool rather than a plain property, so views can react whenever the adding
        /// state changes.
        /// </summary>
        IObservable<bool> AddingDevices { get; }

        /// <summary>
        /// All three AddDevice overloads default unitaddress to -1; this overload and the raw-field
        /// overload also default the serial number to the same fixed string.
        /// </summary>
        Task AddDevice(int networkAddess, CatalogDevice device, string serialno = "00000000.0000", int unitaddress = -1);

        Task AddDevice(int networkAddress, LiveDevice device, int unitaddress = -1, bool isexctractjob = false);

        /// <summary>
        /// Raw-field overload: unitname and tagname both default to NEWUNIT, and description
        /// defaults to empty.
        /// </summary>
        Task AddDevice(int networkAddress, string unittype, string firmwareVersion, string catalognumber, string serialno = "00000000.0000", int unitaddress = -1, bool isexctractjob = false, string unitname = "NEWUNIT", string tagname = "NEWUNIT", string description = "");

        Task AddNACDevices(int networkAddress, List<CatalogDevice> nacdevcies);

        Task AddMultipleDevice(int networkAddess, List<AddMultipleCatalogDeviceModel> device);

        /// <summary>
        /// Each tuple flags whether the address is a group, so units and groups can go in one
        /// batch.
        /// </summary>
        Task DeleteDevices(int networkaddress, IEnumerable<(int UnitAddress, bool IsGroup)> unitaddresses);

        /// <summary>
        /// Takes a nullable unit address and yields a bool as the task result.
        /// </summary>
        Task<bool> ConvertUnit(int networkaddress, int? unitaddress, string unittype, string cataloguenumber);

        Task DeleteNacGroupWithDevices(int networkaddress, string groupaddress);

        Task UpdateDeviceNameInGroup(int networkaddress, string iplayeroid);

        Task UpdateDeviceName(int networkaddress, int? unitaddress, string newdevicenmae);
        
        /// <summary>
        /// The parameter order is reversed here: the address list comes before the network address.
        /// </summary>
        Task DeleteBridgeDevices(List<int> unitaddresses, int networkaddress);

        Task<IEnumerable<DeviceSummary>> GetDevicesAsync(int networkaddress);

        Task<NacDeviceGroupSummary> GetNACIPLayerAsync(int networkaddress, string groupAddress);

        Task<int> NextAvailableUnitAddress(int networkaddress);

        Task<List<int>> GetListofAvailableUnitAddress(int networkaddress);

        Task<List<int>> GetListofAvailableShortAddress(int networkaddress, int deviceaddress, int linenumber);

        Task<string> GetUniqueDeviceName(string CatalogueNumber, int networkaddress);
        
        /// <summary>
        /// The overloads differ only by a list of existing names; the add-multiple variant below
        /// returns numberofdevicenames names in one call.
        /// </summary>
        Task<string> GetUniqueDeviceName(string CatalogueNumber, int networkaddress, List<string> existinguniquedevice);

        Task<List<string>> GetUniqueDeviceNameForAddMultiple(string CatalogueNumber, int networkaddress, int numberofdevicenames);

        Task MigrateDeviceNameForExistingDevice(string catalogueNumber, int networkaddress, int unitaddress);

        Task MigrateDeviceNameDuringExtraction(string catalogueNumber, int networkaddress, int unitaddress, string partname);

        Task<ISet<string>> TryGetAllChannelNames(int networkaddress, int deviceaddress);

        Task<ISet<string>> TryGetAllDeviceNames(int networkaddress, int deviceaddress);

        Task<List<int>> GetListofAvailableObjectId(int networkaddress, int deviceaddress, int linenumber);

        Task<int> GetTotalDevicesCount(int networkaddress);

        Task<int> GetTotalDaliChannelsCount(int networkaddress, int deviceaddress, int linenumber);

        Task<int> GetTotalDaliDevicesCount(int networkaddress, int deviceaddress, int linenumber);

        Task<int> GetTotalDevicesCountAfterAdd(int networkaddress);

        Task<string> GetDevicePartName(int networkaddress, int unitAddress);

        /// <summary>
        /// Project-side reconcile takes device and channel indexes plus a line short address and a
        /// project object id; saveOnSuccess defaults to true.
        /// </summary>
        Task ReconcileDaliDevice(int networkaddress, int deviceaddress, string projectname, int deviceIndex, int channelIndex, int lineNumber, int lineShortAddress, int projectObjectId, bool saveOnSuccess = true);

        Task ReassignProjectDeviceShortAddressToOidAsync(int networkaddress, int deviceaddress, string projectname, int deviceIndex, int channelIndex, int lineNumber, int srcshortAddress, int srcObjectId, int newshortAddress, bool saveOnSuccess = true);

        /// <summary>
        /// Each network-side DALI operation from here on takes refreshOnSuccess, which defaults to
        /// true.
        /// </summary>
        Task SwapTwoDaliNetworkDeviceAsync(int networkaddress, int deviceaddress, int lineNumber, int shortAddress1, int shortAddress2, bool refreshOnSuccess = true);

        Task ReaddressOneDaliNetworkDeviceAsync(int networkaddress, int deviceaddress, int lineNumber, int existingShortAddress, int newShortAddress, bool refreshOnSuccess = true);

        Task ReplaceBadDaliNetworkDeviceAsync(int networkaddress, int deviceaddress, int lineNumber, int existingBadShortAddress, int replacementGoodShortAddress, bool refreshOnSuccess = true);

        /// <summary>
        /// The bulk variants take a sequence of short addresses on one line rather than a single
        /// address.
        /// </summary>
        Task RemoveManyDaliNetworkDevicesAsync(int networkaddress, int deviceaddress, int lineNumber, IEnumerable<int> shortAddresses, bool refreshOnSuccess = true);

        Task FactoryResetManyDaliNetworkDevicesAsync(int networkaddress, int deviceaddress, int lineNumber, IEnumerable<int> shortAddresses, bool refreshOnSuccess = true);

        Task ResetShortAddressManyDaliNetworkDevicesAsync(int networkaddress, int deviceaddress, int lineNumber, IEnumerable<int> shortAddresses, bool refreshOnSuccess = true);

        Task UnReconcileDaliDevice(int networkaddress, int deviceaddress, int linenumber, int deviceIndex, int channelIndex, bool refreshOnComplete = true);

        /// <summary>
        /// These checks are keyed by session id and line index, not by network and device address,
        /// and each yields a bool.
        /// </summary>
        Task<bool> CheckAlreadyReconciledDaliDeviceForShortAddress(string sessionId, int lineIndex, int shortAddress);

        Task<bool> CheckAlreadyReconciledDaliDeviceForOid(string sessionId, int lineIndex, int objectId);

        Task<bool> CheckAlreadyExistsDaliDeviceForOid(string sessionId, int lineIndex, int objectId);

        Task<bool> CheckAlreadyExistsDaliDeviceAtShortAddress(string sessionId, int lineIndex, int shortAddress);

        Task<bool> CheckAlreadyExistsNetworkDaliDeviceAtShortAddress(string sessionId, int lineIndex, int shortAddress);

        Task<bool> CheckDaliNetworkLineFull(string sessionId, int lineIndex);

        Task ExtractSingleDaliNetworkDeviceAsync(string projectname, int networkaddress, int deviceaddress, int linenumber, int networkOid, int networkShortAddress, string networkDeviceType);

        Task ExtractUnconditionallyDaliNetworkDeviceAsync(string projectname, int networkaddress, int deviceaddress, int linenumber, int networkOid, int networkShortAddress, string networkDeviceType);

        Task TransferDaliExtParamsGatewayAndSingleLineAsync(string projectname, int networkaddress, int deviceaddress, int lineNumber);

        Task TransferDaliLineSaToOidMapAsync(string projectname, int networkaddress, int deviceaddress, int lineNumber);

        /// <summary>
        /// A synchronous void member that takes the operation type together with the network
        /// address.
        /// </summary>
        void InvokeProjectDevicesChangedEvent(int networkaddress, OperationTypes operation);

        Task ReaddressProjectDevice(int networkaddress, int oldaddress, int newaddress, bool isdali);

        Task<IDictionary<string, string>> GetProjectDevicePPAttributes(int unitaddress, int networkaddress, string projectname);

        Task<IEnumerable<int>> GetAllDevicesIDAsync(int networkaddress);

        Task<int> GetSysDeviceAddressUnderGroup(int networkaddress, int groupnumber);

        Task UpdatePowerSupplyForDevice(int networkAddress, int unitAddress, bool powerSupplyValue, bool isNetworkDevice);

        /// <summary>
        /// Returns the network device cbus power supply value.
        /// Return null if no cbus power supply value is available, otherwise true/false.
        /// </summary>
        Task<bool?> FetchCbusPowerSupplyFromDevice(int networkAddress, int unitAddress);

        /// <summary>
        /// DALI listing adds a device address and line number to the network address key.
        /// </summary>
        Task<IEnumerable<DaliDeviceSummary>> GetDaliDevicesAsync(int networkaddress, int deviceaddress, int linenumber);

        /// <summary>
        /// channelFeatures holds one set of channel types per entry. channelMappings optionally
        /// pairs logical indexes with short addresses. The task yields a list of strings.
        /// </summary>
        Task<IList<string>> AddDaliDevice(int networkaddress, int deviceaddress, int linenumber, string devicetype, List<HashSet<DaliCatalogChannelType>> channelFeatures, List<(int logicalIndex, int shortAddress)> channelMappings = null, bool refreshAfterAdd = true);

        /// <summary>
        /// Takes a DynamicData.Binding observable collection of models, unlike AddMultipleDevice,
        /// which takes a plain list.
        /// </summary>
        Task AddMultipleDaliDevice(int networkaddress, int deviceaddress, int linenumber, IObservableCollection<AddMultipleDaliCatalogDeviceModel> devices);

        Task<IDictionary<string, string>> GetAllDevices(int networkaddress);

        Task InitDaliDeviceDefaults(string sessionid, string channelOid, string unitTitle, HashSet<DaliCatalogChannelType> channelsFeatureTypes);

        /// <summary>
        /// Removes devices by string object ids, whereas RemoveManyDaliNetworkDevicesAsync takes
        /// integer short addresses.
        /// </summary>
        Task RemoveMultipleDaliDevices(int networkaddress, int deviceaddress, int linenumber, IEnumerable<string> oids);

        Task<string> GetDeviceOidAsync(int networkAddress, int unitAddress);

        Task TryAddDefaultChannelNameForNccDevice(int networkAddress);
    }
}
