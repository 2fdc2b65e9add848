/*
 * Declares live network access. Scanned C-Bus networks are cached by network address and DALI
 * lines by a triple of ints. Methods start, stop and clear scans, look up networks, readdress
 * devices, and manage DALI sessions and lines.
 */
using System.Threading.Tasks;
using DynamicData;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Services
{
    public interface ILiveNetworkService
    {
        IObservableCache<LiveNetwork, int> LiveNetworks { get; }

        Task StartNetworkScan(int networkaddress);

        Task StopNetworkScan(int networkaddress);

        Task StartNetworkUnravel(int networkaddress);

        void ClearNetwork(int networkaddress);

        LiveNetwork LookupLiveNetwork(int networkaddress);

        Task ReaddressNetworkDevice(int networkaddress, int oldaddress, int newaddress, bool isdali);


        // Dali support methods
        IObservableCache<LiveDaliNetwork, (int,int,int)> LiveDaliNetworks { get; }

        /// <summary>
        /// Each DALI scan start takes a network address, device address and line number, matching
        /// the three-int key of LiveDaliNetworks.
        /// </summary>
        Task StartDaliNetworkCondQuickScan(int networkaddress, int deviceaddress, int linenumber);

        Task StartDaliNetworkReadOnlyScan(int networkaddress, int deviceaddress, int linenumber);

        Task StartDaliNetworkFullScan(int networkaddress, int deviceaddress, int linenumber);

        Task StartDaliNetworkCondExtendedScan(int networkaddress, int deviceaddress, int linenumber);

        Task StartDaliNetworkRescanFaultScan(int networkaddress, int deviceaddress, int linenumber);

        /// <summary>
        /// These two scans also target one ECG by its short address.
        /// </summary>
        Task StartDaliNetworkRefreshStatusInfoScan(int networkaddress, int deviceaddress, int linenumber, int ecgShortAddress);

        Task StartDaliNetworkRetrieveReconcileScan(int networkaddress, int deviceaddress, int linenumber, int ecgShortAddress);

        Task StartDaliNetworkAlreadyExtractedScan(int networkaddress, int deviceaddress, int linenumber);

        /// <summary>
        /// Yields a bool as the task result; createMissingSession and loadDbSession both default to
        /// true.
        /// </summary>
        Task<bool> TryCreateLoadDaliSession(int networkaddress, int deviceaddress, bool createMissingSession = true, bool loadDbSession = true);

        Task StopDaliNetworkScan(int networkaddress, int deviceaddress, int linenumber);

        void ClearDaliNetwork(int networkaddress, int deviceaddress, int linenumber);

        /// <summary>
        /// The gateway's live DALI network on any line (the lowest line number first).
        /// </summary>
        LiveDaliNetwork LookupLiveDaliNetwork(int networkaddress, int deviceaddress);

        /// <summary>
        /// This overload names an exact line, unlike the one above, which returns a network on any
        /// line.
        /// </summary>
        LiveDaliNetwork LookupLiveDaliNetwork(int networkaddress, int deviceaddress, int linenumber);

        Task TryClearDaliLinesAndSession(int networkaddress, int deviceaddress);

        /// <summary>
        /// The nullable unitaddress defaults to null, so callers can omit the unit.
        /// </summary>
        void ClearAllDaliLines(int networkaddress, int? unitaddress = null);

        /// <summary>
        /// The throttled and direct variants share one signature that takes a LiveDaliNetwork.
        /// </summary>
        Task ThrottledTryAddOrReplaceAllDaliLiveNetworkDevices(LiveDaliNetwork liveDaliNetwork);

        Task TryAddOrReplaceAllDaliLiveNetworkDevices(LiveDaliNetwork liveDaliNetwork);

        Task AddOrUpdateDaliLinesFromGatewayList();

        /// <summary>
        /// Synchronous; takes the line names as an array alongside the name and addresses.
        /// </summary>
        void CreateDaliLines(string name, int networkaddress, int deviceaddress, string[] linenames);

        Task SyncDevice(int networkaddress, int unitaddress);
    }
}
