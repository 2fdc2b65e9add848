using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Threading.Tasks;


using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.Services;
using static IxneNor.CBus.Core.Classes.DaliConstants;
using static IxneNor.CBus.Core.Classes.DaliConstants.DaliDeployType;

using Splat;

using DynamicData;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>A service class that is used to manage a queue of network job e.g. commission deployment</summary>
    public class DeploymentQueueService : BaseDataService, IDeploymentQueueService
    {
        private readonly ISchedulerService schedulerservice;
        private readonly IProjectService projectservice;
        private readonly INetworkService networkservice;
        private IDeviceService deviceService;

        /// <summary>
        /// One queue is owned by each service instance. Jobs exposes this queue's list, so
        /// observers see exactly what the Add and Remove methods change.
        /// </summary>
        private readonly DeploymentQueue queue = new DeploymentQueue();

        /// <summary>
        /// These three services are looked up on first use, not in the constructor, so they only
        /// need to be registered by the time a job that uses them is created. If the lookup returns
        /// null, the field stays null and the lookup is repeated on the next access.
        /// </summary>
        private IDeviceService DeviceService => deviceService ?? (deviceService = Locator.Current.GetService<IDeviceService>());
        private IPropertyEditorService propertyEditorService;
        private IPropertyEditorService PropertyEditorService => propertyEditorService ?? (propertyEditorService = Locator.Current.GetService<IPropertyEditorService>());
        private ILiveNetworkService liveNetworkService;
        private ILiveNetworkService LiveNetworkService => liveNetworkService ?? (liveNetworkService = Locator.Current.GetService<ILiveNetworkService>());

        public DeploymentQueueService()
        {
            Log.Trace("Entered constructor");
            projectservice = Locator.Current.GetService<IProjectService>();
            schedulerservice = Locator.Current.GetService<ISchedulerService>();
            networkservice = Locator.Current.GetService<INetworkService>();

            // The handler only writes trace entries, so closing a project leaves queued, running
            // and finished jobs in the queue.
            projectservice
                .CurrentProjectClosed
                .Subscribe(prj => HandleProjectClosed());

            // The queue's processing loop is started once, here, on a new thread from the
            // scheduler service. The constructor does not await it and returns while it runs.
            // Every Add and Remove method below only works on this one queue instance.
            schedulerservice.NewThread.Schedule(async () => await queue.RunAsync());
            Log.Trace("Exited constructor");
        }
        #region IDeploymentQueueService Members

        /// <summary>The jobs in the queue</summary>
        public IObservableList<IxneNor.CBus.Services.Interfaces.Queue.INetworkJob> Jobs => queue.Jobs;

        #region Queued methods

        /// <summary>Read ExtendedParameters for an device using a worker queued and run in background</summary>
        /// <param name="projectname">Name of the project e.g. Project 1</param>
        /// <param name="networkaddress">Address of the network to selection</param>
        /// <param name="deviceaddress">Address of the device to selection</param>
        /// <param name="ppattrnames">An enumerable of param names to read (if found</param>
        /// <returns>A task that when the async operation is complete</returns>
        public async Task<Dictionary<string, string>> ReadPPAttributesAsync(string projectname, int networkaddress, int deviceaddress, IEnumerable<string> ppattrnames)
        {
            Log.Trace("Entered");

            // Only null is rejected here, unlike the DALI methods. An empty or whitespace project
            // name is passed to the job.
            if (projectname == null)
                throw new ArgumentNullException(nameof(projectname));

            try
            {
                var job = new ReadPPAttributesJob(CGate, networkservice, projectname, networkaddress, deviceaddress, ppattrnames);
                // The job is added as a priority job and awaited until it has run, so the
                // attributes below are read only after the device read has finished.
                await AddPriorityJobThenWaitAsync(job);

                // This returns whatever dictionary the job holds after it has run.
                return job.PPAttributes;
            }
            finally
            {
                Log.Trace("Exited");
            }
        }

        /// <summary>Read ExtendedParameters for an device using a worker queued and run in background</summary>
        /// <param name="projectname">Name of the project e.g. Project 1</param>
        /// <param name="networkaddress">Address of the network to selection</param>
        /// <param name="deviceaddress">Address of the device to selection</param>
        /// <returns>A task that when the async operation is complete</returns>
        public async Task LoadDaliGatewayNetworkExtParamsAsync(string projectname, int networkaddress, int deviceaddress)
        {
            Log.Trace("Entered (LoadDaliGatewayNetworkExtParamsAsync)");

            // Whitespace-only names are rejected here as well as null.
            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));

            try
            {
                // The live DALI network must already exist for this address pair. Otherwise this
                // throws InvalidOperationException before any job is queued.
                var livedalinetwork = LiveNetworkService.LookupLiveDaliNetwork(networkaddress, deviceaddress);
                if (livedalinetwork == null)
                    throw new InvalidOperationException("dali network should already be created prior to read");
                var linename = livedalinetwork.GatewayName;
                // The gateway name is passed explicitly, so the factory's fallback name is not
                // used. Passing null for copyProjectToNetwork leaves that choice unset.
                var job = CreateExtractDaliGatewayNetworkExtJob(projectname, networkaddress, deviceaddress, null, gatewayName: linename);
                // This job is queued as a standard job, not a priority one. The second await waits
                // for the job itself to finish, not just for it to be enqueued.
                await AddJobAsync(job);
                await job.Completion;
            }
            finally
            {
                Log.Trace("Exited (LoadDaliGatewayNetworkExtParamsAsync)");
            }
        }

        /// <summary>Add a commission queue job</summary>
        /// <param name="job">The job to add</param>
        /// <returns>A task that when the async operation completes</returns>
        public async Task AddJobAsync(IxneNor.CBus.Services.Interfaces.Queue.INetworkJob job)
        {
            Log.Trace("Entered (AddJobAsync)");

            if (job == null)
                throw new ArgumentNullException(nameof(job));


            await queue.AddAsync(job);
            Log.Trace("Exited (AddJobAsync)");
        }

        /// <summary>Add a commission priority job</summary>
        /// <param name="job">The job to add</param>
        /// <returns>A task that when the async operation completes</returns>
        public async Task AddPriorityJobAsync(IxneNor.CBus.Services.Interfaces.Queue.INetworkJob job)
        {
            Log.Trace("Entered");

            if (job == null)
                throw new ArgumentNullException(nameof(job));

            await queue.AddPriorityAsync(job);
            Log.Trace("Exited");
        }

        /// <summary>Add a commission priority job</summary>
        /// <param name="job">The job to add</param>
        /// <returns>A task that when the async operation completes</returns>
        public async Task AddPriorityJobThenWaitAsync(IxneNor.CBus.Services.Interfaces.Queue.INetworkJob job)
        {
            Log.Trace("Entered");

            if (job == null)
                throw new ArgumentNullException(nameof(job));

            // Unlike AddPriorityJobAsync, this completes only after the queue's wait for the job
            // returns, not just after the enqueue.
            await queue.AddPriorityThenWaitAsync(job);
            Log.Trace("Exited");
        }

        /// <summary>Enable or disable standard job running</summary>
        /// <param name="canpause">When true, pause standard jobs</param>

        public void PauseStandardJobs(bool canpause)
        {
            // This runs synchronously and returns as soon as the queue call returns.
            queue.PauseStandardJobs(canpause);
        }

        /// <summary>Remove all jobs in the queue</summary>
        /// <returns>A task that completes once all job are removed in the queue</returns>
        public async Task RemoveAllJobsAsync()
        {
            Log.Trace("Entered (RemoveAllJobsAsync)");
            await queue.RemoveAllAsync();
            Log.Trace("Exited (RemoveAllJobsAsync)");
        }

        /// <summary>Remove all completed jobs in the queue</summary>
        /// <returns>A task that completes once all completed job are removed in the queue</returns>
        public async Task RemoveCompletedJobsAsync()
        {
            Log.Trace("Entered (RemoveCompletedJobsAsync)");
            await queue.RemoveCompletedAsync();
            Log.Trace("Exited (RemoveCompletedJobsAsync)");
        }

        /// <summary>Remove all failed jobs in the queue</summary>
        /// <returns>A task that completes once all failed job are removed in the queue</returns>
        public async Task RemoveFailedJobsAsync()
        {
            Log.Trace("Entered (RemoveFailedJobsAsync)");
            await queue.RemoveFailedAsync();
            Log.Trace("Exited (RemoveFailedJobsAsync)");
        }

        /// <summary>Remove all pending jobs in the queue</summary>
        /// <returns>A task that completes once all pending job are removed in the queue</returns>
        public async Task RemovePendingJobsAsync()
        {
            Log.Trace("Entered (RemovePendingJobsAsync)");
            await queue.RemovePendingAsync();
            Log.Trace("Exited (RemovePendingJobsAsync)");
        }

        /// <summary>Remove jobs by job</summary>
        /// <returns>A task that completes once a job is removed from the queue</returns>
        /// <param name="jobs">Jobs to remove</param>
        public async Task RemoveJobsAsync(IEnumerable<IxneNor.CBus.Services.Interfaces.Queue.INetworkJob> jobs)
        {
            Log.Trace("Entered (RemoveJobsAsync)");

            // Only a null sequence is rejected; an empty sequence is passed to the queue as is.
            if (jobs == null)
                throw new ArgumentNullException(nameof(jobs));

            await queue.RemoveAsync(jobs);
            Log.Trace("Exited (RemoveJobsAsync)");
        }

        /// <summary>Retry all failed jobs in the queue</summary>
        /// <returns>A task that completes once all failed job are changed to pending</returns>
        public async Task RetryFailedJobsAsync()
        {
            Log.Trace("Entered (RetryFailedJobsAsync)");
            await queue.RetryFailedAsync();
            Log.Trace("Exited (RetryFailedJobsAsync)");
        }

        #endregion Queued methods

        #region Job creation

        /// <summary>Create a job to simulate a commissioning job. This queue does not do anything</summary>
        /// <returns>A job to add to the queue</returns>
        /// <param name="delay">A time delay to simulate an operation</param>
        /// <param name="activity">The activity this job performs e.g. Commission</param>
        /// <param name="targetnetwork">The network this job is operating on</param>
        /// <param name="failmessage">Throw an exception in DoWork() with the specifc failure message</param>
        public IxneNor.CBus.Services.Interfaces.Queue.INetworkJob CreateDummyJob(TimeSpan delay, string activity, string targetnetwork, string failmessage = null)
        {
            Log.Trace("Entered (CreateDummyJob)");
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));

            if (targetnetwork == null)
                throw new ArgumentNullException(nameof(targetnetwork));

            try
            {
                // No limits are placed on delay. When failmessage is null, no failure message is
                // set.
                return new DummyNetworkJob(delay, activity, targetnetwork, failmessage);
            }
            finally
            {
                Log.Trace("Exited (CreateDummyJob)");
            }
        }

        /// <summary>Create a job to deploy a unit from the project to the network</summary>
        /// <param name="prjname">Project to use</param>
        /// <param name="networkaddr">The address of the commissioning network to use</param>
        /// <param name="unitaddr">The address of the device unit to use (e.g. controller address)</param>
        /// <param name="unittype">The type of device with the selected address</param>
        /// <param name="version">The current version of CBus.Commission app</param>
        /// <param name="displayname">The display name of the device</param>
        /// <param name="ppattrs">Extended parameter to upload to device</param>
        /// <param name="updatedb">update the database or not</param>
        /// <returns>A job to add to the queue</returns>
        public IxneNor.CBus.Services.Interfaces.Queue.INetworkJob CreateDeployCBusJob(string prjname, int networkaddr, int unitaddr, string unittype, string version, string displayname, IDictionary<string, string> ppattrs, bool updatedb)
        {
            Log.Trace("Entered (CreateDeployCBusJob)");

            // Unit type is not checked and may be null when it reaches the job.
            if (prjname == null)
                throw new ArgumentNullException(nameof(prjname));

            if (version == null)
                throw new ArgumentNullException(nameof(version));

            if (displayname == null)
                throw new ArgumentNullException(nameof(displayname));

            // ppattrs must not be null; an empty dictionary is accepted.
            if (ppattrs == null)
                throw new ArgumentNullException(nameof(ppattrs));

            try
            {
                var job = new DeployCBusJob(CGate, networkservice, PropertyEditorService, prjname, networkaddr, unitaddr, unittype
                    , version, displayname, ppattrs, updatedb
                    );
                return job;
            }
            finally
            {
                Log.Trace("Exited (CreateDeployCBusJob)");
            }
        }

        /// <summary>Create a job to extract a unit from the network into the project</summary>
        /// <param name="prjname">Project to use</param>
        /// <param name="networkaddr">The address of the commissioning network to use</param>
        /// <param name="unitaddr">The address of the device unit to use (e.g. controller address)</param>
        /// <param name="partname">The name of the part/device to extract</param>

        public IxneNor.CBus.Services.Interfaces.Queue.INetworkJob CreateExtractCBusJob(string prjname, int networkaddr, int unitaddr, string partname)
        {
            Log.Trace("Entered (CreateExtractCBusJob)");

            // Both names must contain non-whitespace text. This is stricter than the deploy
            // factories, which only reject null.
            if (string.IsNullOrWhiteSpace(prjname))
                throw new ArgumentNullException(nameof(prjname));

            if (string.IsNullOrWhiteSpace(partname))
                throw new ArgumentNullException(nameof(partname));

            try
            {
                // Only this job is given the project service and the device service.
                return new ExtractCBusJob(CGate, projectservice, networkservice, DeviceService, prjname, networkaddr, unitaddr, partname);
            }
            finally
            {
                Log.Trace("Exited (CreateExtractCBusJob)");
            }
        }

        /// <summary>Create a job to extract dali device from network</summary>
        /// <param name="prjname">Project to use</param>
        /// <param name="networkaddr">The address of the commissioning network to use</param>
        /// <param name="deviceaddr">The address of the device to extract (e.g. device address)</param>
        /// <param name="linenbr">Line number to extract from</param>
        /// <param name="callback">callback to call</param>
        /// <param name="extracttype">extract type to process</param>
        /// <param name="extractline">line to extract from</param>
        /// <param name="extractSa">source address to extract</param>
        /// <param name="copyProjectToNetwork">Can be null - copy the project name to the dali network.</param>
        /// <param name="commandid">command id to use during extraction</param>
        /// <param name="linename">line name if known or GATEWAY if not known</param>
        /// <returns>ExtractDaliLineJob</returns>
        public IxneNor.CBus.Services.Interfaces.Queue.INetworkJob CreateExtractDaliLineJob(string prjname, int networkaddr, int deviceaddr, int linenbr, object callback
            , DaliExtractType extracttype
            , DaliLine extractline
            , int? extractSa
            , bool? copyProjectToNetwork
            , ulong commandid
            , string linename)
        {
            Log.Trace("Entered (CreateExtractDaliLineJob)");

            if (string.IsNullOrWhiteSpace(prjname))
                throw new ArgumentNullException(nameof(prjname));

            // The callback is typed as object and cast here. Anything that is not a
            // CommandProgressEventHandler, including null, is reported as an ArgumentNullException
            // for callback.
            var handler = callback as CommandProgressEventHandler;
            if (handler == null)
                throw new ArgumentNullException(nameof(callback));

            // Only null is rejected; an empty line name is passed on to the job.
            if (linename == null)
                throw new ArgumentNullException(nameof(linename));

            try
            {
                return new ExtractDaliLineJob(CGate, networkservice, prjname, networkaddr, deviceaddr, linenbr, handler, extracttype, extractline, extractSa, copyProjectToNetwork, commandid, linename);
            }
            finally
            {
                Log.Trace("Exited (CreateExtractDaliLineJob)");
            }
        }

        /// <summary>
        /// Creates a network-level DALI gateway extract job for one gateway. Whitespace project
        /// names are rejected. When commandId is null, the next command id from the CGate
        /// connection is used.
        /// </summary>
        public IxneNor.CBus.Services.Interfaces.Queue.INetworkJob CreateExtractDaliGatewayNetworkExtJob(string projectname, int networkaddress, int deviceaddress, bool? copyProjectToNetwork, ulong? commandId = default, string gatewayName = default)
        {
            Log.Trace("Entered (CreateExtractDaliGatewayNetworkExtJob)");

            if (string.IsNullOrWhiteSpace(projectname))
                throw new ArgumentNullException(nameof(projectname));

            try
            {
                // Callers of this factory get no progress reports, so this handler does nothing.
                void hsg(object sender, CGateCommandProgressEventArgs e) { }
                // The same command id goes to the job and is recorded on the live network, when
                // one exists, so both refer to one command.
                var cmdid = commandId ?? CGate.Connection.NextCommandId;
                var livedalinetwork = LiveNetworkService.LookupLiveDaliNetwork(networkaddress, deviceaddress);
                if (livedalinetwork != null) livedalinetwork.ExtractCommandId = cmdid;
                // The explicit name wins, then the live network's gateway name, then a built name.
                // For example, network 254 and device 10 with no live network give "Gateway
                // 254/10".
                var linename = gatewayName ?? livedalinetwork?.GatewayName ?? $"Gateway {networkaddress}/{deviceaddress}";
                // No line number, line or short address is given, and the extract type is
                // NetworkExt, so this job targets the gateway's network-level parameters.
                var job = new ExtractDaliLineJob(CGate, networkservice, projectname, networkaddress, deviceaddress, -1, hsg
                    , DaliExtractType.EXT_ONLY
                    , DaliLine.BOTH
                    , null
                    , copyProjectToNetwork, cmdid, linename);
                return job;
            }
            finally
            {
                Log.Trace("Exited (CreateExtractDaliGatewayNetworkExtJob)");
            }
        }

        /// <summary>Create a job to deploy dali lines from projects</summary>
        /// <param name="prjname">Project to use</param>
        /// <param name="networkaddr">The address of the commissioning network to use</param>
        /// <param name="deviceaddr">The address of the device unit to use (e.g. controller address)</param>
        /// <param name="linenbr">The line to deploy</param>
        /// <param name="channelcount">The total number of daliunits if known</param>
        /// <param name="linename">The name of the line</param>
        /// <param name="copyEcgParams">copy specific ecg parameters</param>
        /// <returns>DelopyDaliLineJob to use</returns>
        public IxneNor.CBus.Services.Interfaces.Queue.INetworkJob CreateDeployDaliLineJob(string prjname, int networkaddr, int deviceaddr, int linenbr, int channelcount, string linename
            , IEnumerable<(int ShortAddress, int LogicalIndex, int ObjectId)>? copyEcgParams)
        {
            Log.Trace("Entered (CreateDeployDaliLineJob)");

            if (prjname == null)
                throw new ArgumentNullException(nameof(prjname));

            if (linename == null)
                throw new ArgumentNullException(nameof(linename));

            try
            {
                // This is a whole-line deploy: channelcount is passed, no short addresses are
                // given, and copyProjectToNetwork is always true. The line enum is derived from
                // linenbr, so the two always agree.
                var job = new DeployDaliLineJob(CGate, networkservice, PropertyEditorService
                    , prjname, networkaddr, deviceaddr, linenbr, DALI_ONLY, ToDaliLineEnum(linenbr), linename
                    , null, channelcount
                    , null, true // copyProjectToNetwork
                    , copyEcgParams
                    );
                return job;
            }
            finally
            {
                Log.Trace("Exited (CreateDeployDaliLineJob)");
            }
        }

        /// <summary>Create a job to deploy dali devices from projects</summary>
        /// <param name="prjname">Project to use</param>
        /// <param name="networkaddr">The address of the commissioning network to use</param>
        /// <param name="deviceaddr">The address of the device unit to use (e.g. controller address)</param>
        /// <param name="linenbr">The line to deploy</param>
        /// <param name="shortAddresses">A collection of dali short addresses to deploy</param>
        /// <param name="linename">The name of the line</param>
        /// <param name="copyProjectToNetwork">copy project name to dali network or not</param>
        /// <param name="copyEcgParams">copy specific ecg parameters</param>
        /// <returns>DelopyDaliLineJob to use</returns>
        public IxneNor.CBus.Services.Interfaces.Queue.INetworkJob CreateDeployDaliDevicesJob(string prjname, int networkaddr, int deviceaddr, int linenbr, IEnumerable<int>? shortAddresses, string linename, bool? copyProjectToNetwork
            , IEnumerable<(int ShortAddress, int LogicalIndex, int ObjectId)>? copyEcgParams)
        {
            Log.Trace("Entered (CreateDeployDaliDevicesJob)");

            if (prjname == null)
                throw new ArgumentNullException(nameof(prjname));

            if (linename == null)
                throw new ArgumentNullException(nameof(linename));

            try
            {
                // This uses the same job type as a line deploy, but with no channel count and with
                // the caller's short addresses, which may be null. copyProjectToNetwork is passed
                // through as given.
                var job = new DeployDaliLineJob(CGate, networkservice, PropertyEditorService
                    , prjname, networkaddr, deviceaddr, linenbr, DALI_ONLY, ToDaliLineEnum(linenbr), linename
                    , null, null
                    , shortAddresses, copyProjectToNetwork
                    , copyEcgParams
                    );
                return job;
            }
            finally
            {
                Log.Trace("Exited (CreateDeployDaliDevicesJob)");
            }
        }

        /// <summary>Create a job to deploy dali gateway from projects</summary>
        /// <param name="prjname">Project to use</param>
        /// <param name="networkaddr">The address of the commissioning network to use</param>
        /// <param name="deviceaddr">The address of the device unit to use (e.g. controller address)</param>
        /// <param name="linenbr">The line to deploy</param>
        /// <param name="linename">The name of the line</param>
        /// <param name="copyProjectToNetwork">copy project name to dali network or not</param>
        /// <returns>DelopyDaliLineJob to use</returns>
        public IxneNor.CBus.Services.Interfaces.Queue.INetworkJob CreateDeployDaliGatewayJob(string prjname, int networkaddr, int deviceaddr, int linenbr, string linename, bool? copyProjectToNetwork)
        {
            Log.Trace("Entered (CreateDeployDaliGatewayJob)");

            if (prjname == null)
                throw new ArgumentNullException(nameof(prjname));

            if (linename == null)
                throw new ArgumentNullException(nameof(linename));

            try
            {
                // A gateway deploy carries no channel count, short addresses or ECG parameters.
                // Only DeployGateway distinguishes it from the line and device deploys.
                var job = new DeployDaliLineJob(CGate, networkservice, PropertyEditorService
                    , prjname, networkaddr, deviceaddr, linenbr, EXT_ONLY, ToDaliLineEnum(linenbr), linename
                    , null, null
                    , null, copyProjectToNetwork
                    , null
                    );
                return job;
            }
            finally
            {
                Log.Trace("Exited (CreateDeployDaliGatewayJob)");
            }
        }

        /// <summary>Create a job to save dali gateway/device/line to NVM</summary>
        /// <param name="prjname">Project to use</param>
        /// <param name="networkaddr">The address of the commissioning network to use</param>
        /// <param name="deviceaddr">The address of the device unit to use (e.g. controller address)</param>
        /// <param name="linenbr">The line to deploy</param>
        /// <param name="linename">The name of the line</param>
        /// <returns>DelopyDaliLineJob to use</returns>
        public IxneNor.CBus.Services.Interfaces.Queue.INetworkJob CreateSaveToNvmDaliJob(string prjname, int networkaddr, int deviceaddr, int linenbr, string linename)
        {
            Log.Trace("Entered (CreateSaveToNvmDaliJob)");

            if (prjname == null)
                throw new ArgumentNullException(nameof(prjname));

            if (linename == null)
                throw new ArgumentNullException(nameof(linename));

            try
            {
                // Unlike the deploy factories, this job takes only the line number and name, with
                // no line enum or deploy type.
                return new SaveToNvmDaliJob(CGate, networkservice, PropertyEditorService, prjname, networkaddr, deviceaddr, linenbr, linename);
            }
            finally
            {
                Log.Trace("Exited (CreateSaveToNvmDaliJob)");
            }
        }

        #endregion Job creation

        /// <summary>
        /// This only writes trace entries; no queue state is touched when a project closes.
        /// </summary>
        private void HandleProjectClosed()
        {
            Log.Trace("Entered (HandleProjectClosed)");

            Log.Trace("Exited (HandleProjectClosed)");
        }
        #endregion IDeploymentQueueService Members
    }
}
