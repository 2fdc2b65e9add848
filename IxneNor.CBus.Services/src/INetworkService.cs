/*
 * Declares the contract for managing networks and the entities beneath them. Most of these are
 * addressed by integers that run from network to application, then either to group and level or to
 * device, channel and subchannel. Loads and edits return Tasks, while address queries,
 * name-existence checks, lookups and clipboard copies are synchronous. Loaded networks are exposed
 * through an observable cache keyed by network address, and a Subject lets any holder both publish
 * and observe network changes. Paste and Get methods take a source project name, so data can be
 * read from one project and written into another, with optional remapping on arrival.
 */
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace IxneNor.CBus.Services
{

    public interface INetworkService
    {
        #region Properties
        /// <summary>
        /// Interface constants are implicitly public and static, so callers read this as
        /// INetworkService.NO_ADDRESS_AVAILABLE without an instance. Being -1, it cannot equal any
        /// non-negative address.
        /// </summary>
        const int NO_ADDRESS_AVAILABLE = -1;
        /// <summary>
        /// A read-only DynamicData cache keyed by network address, the same int that every
        /// networkaddress parameter takes. Consumers observe it through its change sets rather than
        /// polling the Load methods.
        /// </summary>
        IObservableCache<Network, int> ObservableNetworksCache { get; }
        #endregion

        #region Actions
        /// <summary>
        /// The network type and the interface address are passed in separately from the numeric
        /// network address and name, so the address and the physical interface are chosen
        /// independently.
        /// </summary>
        Task CreateNetworkAsync(int networkaddress, string name, CreateNetworkType networktype, string interfaceaddress);
        Task<IEnumerable<Network>> LoadNetworksAsync();
        Task RefreshNetworkNameAsync(int networkaddress);
        Task DeleteNetworkAsync(int networkaddress);
        Task OpenNetworkAsync(int networkaddress);
        Task<NetworkInterfaceState> GetNetworkStatusAsync(int networkaddress);
        Task TryCloseDaliSessionsAsync(string projectname, int networkaddress);
        Task CloseNetworkAsync(int networkaddress);
        Task<IEnumerable<string>> GetPortListAsync();

        #endregion

        #region Query
        /// <summary>
        /// Returns a plain int rather than a nullable or a Task, so the answer is computed
        /// synchronously from state already held by the service.
        /// </summary>
        int NextAvailableNetworkAddress();
        bool NetworkNameExists(string name);
        IEnumerable<int> GetBridgedNetworks(int networkaddress);
        /// <summary>
        /// Returns the reachable addresses as a flat sequence and also hands back the root of a
        /// tree built over Network values keyed by int, so a caller gets both the list and its
        /// structure from one call.
        /// </summary>
        IEnumerable<int> GetReachableNetworks(int networkaddress, out TreeNode<Network, int> rootnode);
        /// <summary>
        /// Same query as the overload above, but returns only the flat address sequence without the
        /// tree.
        /// </summary>
        IEnumerable<int> GetReachableNetworksWithoutDepth(int networkaddress);
        /// <summary>
        /// Returns a concrete List of addresses, so the caller gets a materialised result rather
        /// than a lazily evaluated sequence.
        /// </summary>
        List<int> UpdateNotAccessibleNetworks();
        #endregion

        #region Application Actions
        Task LoadApplicationsAsync();
        Task LoadNacSummariesForNetworkAsync(int networkAddress);
        Task PreLoadCacheForNetworkAsync(int networkAddress);
        Task PreLoadCacheForApplicationAsync(int networkAddress, int applicationAddress);
        Task LoadApplicationsForNetworkAsync(Network network);
        Task CreateApplicationAsync(int networkaddress, int applicationaddress, string name, string description);
        Task CreateMultipleApplicationsAsync(int networkaddress, IEnumerable<Application> applications);
        /// <summary>
        /// Copying is synchronous and returns nothing. The copied data is read back through
        /// GetCopyDataFromClipboard and then passed to PasteApplicationsAsync.
        /// </summary>
        void CopyApplicationsToClipboard(int networkaddress, IEnumerable<int> applicationaddresses);
        CBusDataObject GetCopyDataFromClipboard();
        /// <summary>
        /// Unlike PasteGroupsAsync, the remapping argument here has no default and must always be
        /// supplied, even if it is empty.
        /// </summary>
        Task PasteApplicationsAsync(int networkaddress, string sourceprojectname, int sourcenetworkaddress, IEnumerable<int> sourceapplicationaddress, IEnumerable<RemappedPasteData> destinationremapped);
        Task EditApplicationAsync(int networkaddress, int applicationaddress, string updatedName, string updatedDescription);
        Task DeleteApplicationAsync(int networkaddress, int applicationaddress);
        #endregion

        #region Application Query
        IEnumerable<int> GetAvailableApplicationAddresses(int networkaddress);
        bool ApplicationNameExists(int networkaddress, string applicationname);
        /// <summary>
        /// This overload adds an application address next to the name. Overload resolution picks it
        /// whenever three arguments are given.
        /// </summary>
        bool ApplicationNameExists(int networkaddress, int applicationaddress, string applicationname);
        /// <summary>
        /// The source address filter defaults to null, so callers may omit it.
        /// </summary>
        Task<IEnumerable<Application>> GetApplicationsAsync(string projectname, int networkaddress, IEnumerable<int> sourceapplicationaddresses = null);
        #endregion

        #region Group/Level Actions
        Task LoadGroupsForApplicationAsync(int networkaddress, int applicationaddress);
        Task LoadLevelsForGroupAsync(int networkaddress, int applicationaddress, int groupaddress);
        Task LoadDeviceChannelsForApplicationAsync(int networkaddress, int applicationaddress);
        Task LoadChannelsForDevicesAsync(int networkaddress, int applicationaddress, int deviceAddress);
        Task CreateGroupAsync(int networkaddress, int applicationaddress, int groupaddress, string name);
        Task CreateTestGroupAsync(int networkaddress, int groupaddress, string name, int dtt);
        /// <summary>
        /// Custom properties are optional and default to null, so a device channel can be created
        /// with names and addresses alone.
        /// </summary>
        Task CreateDeviceChannelAsync
        (
            int networkaddress, int applicationaddress,
            int deviceaddress, string devicename,
            int channeladdress, string channelname,
            IEnumerable<CustomProperty> customproperties = null
        );

        #region Edit Device/Channels
        Task EditDeviceNameAsync(int networkaddress, int applicationaddress, int deviceaddress, string devicename);
        Task EditDeviceChannelNameAsync(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, string channelname);
        Task EditDeviceChannelTimeoutAsync(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, string timeout);
        Task EditDeviceChannelUnitTypeAsync(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, string unitcode);
        #endregion

        void CopyGroupsToClipboard(int networkaddress, int applicationaddress, IEnumerable<int> groupaddresses);
        Task<IEnumerable<Group>> GetGroupsAsync(string projectname, int networkaddress, int applicationaddress, IEnumerable<int> sourcegroupsaddresses = null);
        /// <summary>
        /// Takes both a destination path and a full source path (project, network, application).
        /// The remapping list defaults to null, so it can be omitted.
        /// </summary>
        Task PasteGroupsAsync(int networkaddress, int applicationaddress,
            string sourceprojectname, int sourcenetworkaddress, int sourceapplicationaddress, IEnumerable<int> sourcegroupsaddresses,
            IEnumerable<RemappedPasteData> destinationremapped = null);
        /// <summary>
        /// Reads groups from the clipboard for the given destination. The result feeds
        /// PasteGroupsFromExcelAsync, which then writes them.
        /// </summary>
        IEnumerable<Group> GetExcelGroupsFromClipboard(int networkaddress, int applicationaddress);
        Task PasteGroupsFromExcelAsync(int networkaddress, int applicationaddress, IEnumerable<Group> groups);
        Task EditGroupAsync(int networkaddress, int applicationaddress, int groupaddress, string updatedName);
        Task SetTestGroupDTTAsync(int networkaddress, int groupaddress, int dtt);
        Task EditLevelAsync(int networkaddress, int applicationaddress, int groupaddress, int leveladdress, string updatedName);
        Task CreateMultipleGroupsAsync(int networkaddress, int applicationaddress, IEnumerable<Group> groups);
        Task DeleteGroupsAsync(int networkaddress, int applicationaddress, IEnumerable<int> groupaddresses);
        Task CreateLevelAsync(int networkaddress, int applicationaddress, int groupaddress, int leveladdress, string name);
        void CopyLevelsToClipboard(int networkaddress, int applicationaddress, int groupaddress, IEnumerable<int> leveladdresses);
        Task<IEnumerable<Level>> GetLevelsAsync(string projectname, int networkaddress, int applicationaddress, int groupaddress, IEnumerable<int> sourcelevelsaddresses = null);
        Task PasteLevelsAsync(int networkaddress, int applicationaddress, int groupaddress,
            string sourceprojectname, int sourcenetworkaddress, int sourceapplicationaddress, int sourcegroupaddress, IEnumerable<int> sourcelevelsaddresses,
            IEnumerable<RemappedPasteData> destinationremapped);
        IEnumerable<Level> GetExcelLevelsFromClipboard(int networkaddress, int applicationaddress, int groupaddress);
        Task PasteLevelsFromExcelAsync(int networkaddress, int applicationaddress, int groupaddress, IEnumerable<Level> levels);
        Task CreateMultipleLevelsAsync(int networkaddress, int applicationaddress, int groupaddress, IEnumerable<Level> levels);
        Task DeleteLevelsAsync(int networkaddress, int applicationaddress, int groupaddress, IEnumerable<int> leveladdresses);
        Task CreateMultipleChannelsAsync(int networkaddress, int applicationaddress, DeviceChannel device, IEnumerable<Channel> channels);
        Task DeleteChannelsAsync(int networkaddress, int applicationaddress, int deviceaddress, IEnumerable<int> channeladdresses);
        Task EditDeviceCustomPropertyAsync(int networkaddress, int applicationaddress, int deviceaddress, string customproperty, string customvalue);
        Task EditSubChannelCustomPropertyAsync(int networkaddress, int applicationaddress, SubChannel subchannel, string customproperty, string customvalue);
        Task CreateMultipleSubChannelsAsync(int networkaddress, int applicationaddress, DeviceChannel device, Channel channel, IEnumerable<SubChannel> subchannels);
        Task EditSubChannelAsync(int networkaddress, int applicationaddress, SubChannel subchanneltoedit, string devicename, string channelname, string subchannelname);
        /// <summary>
        /// The save flag defaults to true. Passing false lets a caller batch several deletions
        /// before persisting.
        /// </summary>
        Task DeleteSubChannelsAsync(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, IEnumerable<int> subchanneladdresses, bool issaverequired = true);
        #endregion

        #region Group/Level Query

        IEnumerable<int> GetAvailableGroupAddresses(int networkaddress, int applicationaddress);
        bool GroupNameExists(int networkaddress, int applicationaddress, string groupname);
        IEnumerable<int> GetAvailableLevelAddresses(int networkaddress, int applicationaddress, int groupaddress);
        bool LevelNameExists(int networkaddress, int applicationaddress, int groupaddress, string levelname);
        IEnumerable<int> GetAvailableChannelAddresses(int networkaddress, int applicationaddress, int deviceaddress);
        bool DeviceNameExists(int networkaddress, int applicationaddress, string devicename);
        bool ChannelNameExists(int networkaddress, int applicationaddress, int deviceaddress, string channelname);
        bool SubChannelNameExists(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, string subchannelname);
        IEnumerable<int> GetAvailableSubChannelAddresses(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress);
        #endregion

        #region Error Report/ErrorLog
        Task SendErrorReportMessage(ErrorLogData errorlog, ErrorMessageType type);
        #endregion
        /// <summary>
        /// The Lookup methods are synchronous and take the full address path down to the entity.
        /// Level lookups go through group, and subchannel lookups go through device and channel.
        /// </summary>
        Network LookupNetwork(int networkaddress);
        Application LookupApplication(int networkaddress, int applicationaddress);
        Group LookupGroup(int networkaddress, int applicationaddress, int groupaddress);
        Level LookupLevel(int networkaddress, int applicationaddress, int groupaddress, int leveladdress);
        DeviceChannel LookupDevice(int networkaddress, int applicationaddress, int deviceaddress);
        Channel LookupChannel(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress);
        SubChannel LookupSubChannel(int networkaddress, int applicationaddress, int deviceaddress, int channeladdress, int subchanneladdress);
        string GetLinkedBridgedNetwork(int deviceaddress);
        IEnumerable<int> GetChildBridgedNetwork(int networkaddress);
        Dictionary<int, string> GetListofRemoteNetwork(int networkaddress);
        /// <summary>
        /// Returns the path as a string and passes the bridge count back through an out parameter,
        /// also typed as a string rather than a number.
        /// </summary>
        String GetRemoteNetworkPath(int networkaddress, int remotenetwork, out String bridgeCount);
        bool IsBridgeNetwork(int networkaddress);
        /// <summary>
        /// Reports the networks connected to the deleted bridge through the out list, so the caller
        /// can act on them after the call returns.
        /// </summary>
        void DeleteBridgeNetwork(int networkaddress, out List<int> connectednetwork);

        /// <summary>
        /// Returns two booleans packed into a Tuple, read as Item1 and Item2.
        /// </summary>
        Task<Tuple<bool, bool>> VerifyBridgeNetwork(int bridgenetworkaddress);
        /// <summary>
        /// An Rx Subject is both observer and observable. Any holder of this interface can push a
        /// Network with OnNext as well as subscribe to changes.
        /// </summary>
        Subject<Network> NetworkChanged { get; }

        #region DALI Utility Tools

        /// <summary>
        /// Returns an IList of application addresses for one device on one network.
        /// </summary>
        IList<int> TryGetDaliProjectDeviceLightingApplications(int networkaddress, int deviceaddress);

        #endregion

        #region Network Calculations

        /// <summary>
        /// Computes network calculations asynchronously for one network address and returns them as
        /// a NetworkClaculations value.
        /// </summary>
        Task<NetworkClaculations> GetNetworkCalculations(int networkAddress);

        #endregion
    }
}
