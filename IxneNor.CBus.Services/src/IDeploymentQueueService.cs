/*
 * Declares a queue of network jobs. Factory methods build INetworkJob instances for C-Bus and DALI
 * deploy, extract and save-to-NVM work, and the add methods accept such jobs in either standard or
 * priority form. The current jobs are published as an observable list, with bulk removal by job
 * state, retry of failed jobs and a switch for pausing standard jobs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Services.Interfaces.Queue;

namespace IxneNor.CBus.Services
{
    public interface IDeploymentQueueService
    {
        /// <summary>
        /// Read-only DynamicData observable list, so views subscribe to job additions and removals
        /// instead of keeping their own copy.
        /// </summary>
        IObservableList<INetworkJob> Jobs { get; }

        /// <summary>
        /// Takes many attribute names for one device and yields a string-to-string dictionary as
        /// the task result.
        /// </summary>
        Task<Dictionary<string, string>> ReadPPAttributesAsync(string projectname, int networkaddress, int deviceaddress, IEnumerable<string> ppattrnames);

        Task LoadDaliGatewayNetworkExtParamsAsync(string projectname, int networkaddress, int deviceaddress);

        Task AddJobAsync(INetworkJob job);

        Task AddPriorityJobAsync(INetworkJob job);

        Task AddPriorityJobThenWaitAsync(INetworkJob job);

        /// <summary>
        /// The only synchronous queue control; it takes a flag rather than having separate pause
        /// and resume members.
        /// </summary>
        void PauseStandardJobs(bool canpause);

        Task RemoveAllJobsAsync();

        Task RemoveCompletedJobsAsync();

        Task RemoveFailedJobsAsync();

        Task RemovePendingJobsAsync();

        Task RemoveJobsAsync(IEnumerable<INetworkJob> jobs);

        Task RetryFailedJobsAsync();

        // Utility methods

        INetworkJob CreateDummyJob(System.TimeSpan delay, string activity, string targetnetwork, string failmessage = null);

        // Job factories

        INetworkJob CreateDeployCBusJob(string prjname, int networkaddr, int unitaddr, string unittype, string version, string displayname, IDictionary<string, string> ppattrs, bool updatedb);

        /// <summary>
        /// Each factory returns an INetworkJob that can then be passed to AddJobAsync,
        /// AddPriorityJobAsync or AddPriorityJobThenWaitAsync.
        /// </summary>
        INetworkJob CreateExtractCBusJob(string prjname, int networkaddr, int unitaddr, string partname);

        /// <summary>
        /// The callback is untyped, and extractSa and copyProjectToNetwork are nullable; commandid
        /// is a required ulong here, unlike the optional nullable commandId of the gateway extract
        /// factory.
        /// </summary>
        INetworkJob CreateExtractDaliLineJob(string prjname, int networkaddr, int deviceaddr, int linenbr, object callback, DaliConstants.DaliExtractType extracttype, DaliConstants.DaliLine extractline, int? extractSa, bool? copyProjectToNetwork, ulong commandid, string linename);

        INetworkJob CreateExtractDaliGatewayNetworkExtJob(string projectname, int networkaddress, int deviceaddress, bool? copyProjectToNetwork, ulong? commandId = null, string gatewayName = null);

        /// <summary>
        /// copyEcgParams pairs each short address with a logical index and an object id as named
        /// tuple fields.
        /// </summary>
        INetworkJob CreateDeployDaliLineJob(string prjname, int networkaddr, int deviceaddr, int linenbr, int channelcount, string linename, System.Collections.Generic.IEnumerable<(int ShortAddress, int LogicalIndex, int ObjectId)> copyEcgParams);

        INetworkJob CreateDeployDaliDevicesJob(string prjname, int networkaddr, int deviceaddr, int linenbr, IEnumerable<int> shortAddresses, string linename, bool? copyProjectToNetwork, IEnumerable<(int ShortAddress, int LogicalIndex, int ObjectId)> copyEcgParams);

        INetworkJob CreateDeployDaliGatewayJob(string prjname, int networkaddr, int deviceaddr, int linenbr, string linename, bool? copyProjectToNetwork);

        INetworkJob CreateSaveToNvmDaliJob(string prjname, int networkaddr, int deviceaddr, int linenbr, string linename);
    }
}
