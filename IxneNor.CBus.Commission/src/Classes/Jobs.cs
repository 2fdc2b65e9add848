/*
 * Defines queued jobs that run work against one network through the C-Gate command service and
 * expose their progress as observable properties. BaseNetworkJob holds the shared state: status,
 * timestamps, message, a completion task and a set of disposables, and each subclass supplies
 * RunAsync. BasePPSessionJob checks that the network is open, takes a named lock with retries,
 * opens a session, runs RunSessionAsync, then ends the session and releases the lock in finally
 * blocks. BaseDaliSessionJob makes the same network check, then asks the service for a DALI
 * session name and calls RunSessionAsync without any lock. DeployDaliLineJob and
 * ExtractDaliLineJob fill in RunSessionAsync with ordered command sequences, and both turn
 * progress responses into Message updates.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Services.Interfaces.Queue;
using static IxneNor.CBus.Core.Classes.DaliConstants;
using Splat;

#endregion

namespace IxneNor.CBus.Commission.Classes {
    #region Base Classes

    /// <summary>
    /// Every settable property raises change notification through RaiseAndSetIfChanged, so bound
    /// views are notified only when the value actually differs.
    /// </summary>
    public abstract class BaseNetworkJob: ReactiveUI.ReactiveObject, INetworkJob {
        #region Private Fields

        protected bool disposed = false;
        /// <summary>
        /// Subclasses add their subscriptions and property helpers here so that a single Dispose
        /// releases all of them.
        /// </summary>
        protected CompositeDisposable disposables = new CompositeDisposable();
        protected NetworkJobState state = NetworkJobState.Pending;
        protected string message = String.Empty;

        private DateTime? added = null;
        private DateTime? started = null;
        private DateTime? ended = null;

        #endregion Private Fields

        /// <summary>
        /// Completion exposes this source's task, and Reset swaps in a new source, so Completion
        /// read after a Reset returns a fresh task that has not completed.
        /// </summary>
        public TaskCompletionSource CompletionSource { get; protected set; } = new TaskCompletionSource();

        #region Public Properties

        public Task Completion => CompletionSource.Task;

        public abstract string Activity { get; protected set; }
        public abstract string TargetNetwork { get; }
        /// <summary>
        /// Used only by IsInNetwork here; each session base class returns the network address it
        /// was constructed with.
        /// </summary>
        protected abstract int TargetNetworkAddress { get; }

        public NetworkJobState State {
            get => state;
            set => this.RaiseAndSetIfChanged(ref state, value);
        }

        public DateTime? Added {
            get => added;
            set => this.RaiseAndSetIfChanged(ref added, value);
        }

        public DateTime? Started {
            get => started;
            set => this.RaiseAndSetIfChanged(ref started, value);
        }

        public DateTime? Ended {
            get => ended;
            set => this.RaiseAndSetIfChanged(ref ended, value);
        }

        public string Message {
            get => message;
            set => this.RaiseAndSetIfChanged(ref message, value);
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Clears the message and replaces the completion source; State, Added, Started and Ended
        /// keep their values.
        /// </summary>
        public void Reset() {
            CompletionSource = new TaskCompletionSource();
            Message = string.Empty;
        }

        public bool IsInNetwork(int networkaddress) => networkaddress == TargetNetworkAddress;

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing, and the disposables are released only
        /// when disposing is true.
        /// </summary>
        public void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        #endregion Public Methods

        public abstract Task RunAsync();

        #region logging

        private NLog.Logger logger;

        /// <summary>
        /// The logger is created on first use; because GetType() returns the runtime type, logging
        /// from a base constructor already uses the concrete job class's name.
        /// </summary>
        public NLog.Logger Log => logger ?? (logger = GetClassLogger());

        public virtual NLog.Logger GetClassLogger() => NLog.LogManager.GetLogger(GetType().Name);

        #endregion logging

    }

    /// <summary>
    /// Jobs that need exclusive access run inside a lock and a session that RunAsync opens and
    /// always closes around RunSessionAsync.
    /// </summary>
    public abstract class BasePPSessionJob: BaseNetworkJob {
        #region Private Fields

        protected ICGateService cgateservice;
        protected INetworkService networkservice;
        protected readonly string projectname;
        protected readonly int networkaddress;
        protected readonly int unitaddress;

        protected ReactiveUI.ObservableAsPropertyHelper<string> targetnetworkhelper;
        /// <summary>
        /// With 4 attempts and a 2000 ms delay between them, a lock that keeps failing costs three
        /// delays, about 6 seconds plus command time, before the job gives up.
        /// </summary>
        private const int LOCK_ATTEMPTS = 4;
        private const int LOCK_RETRY_DELAY = 2000;

        #endregion Private Fields

        #region Public Constructors

        public BasePPSessionJob(ICGateService cgatesvc, INetworkService networksvc, string prjname, int networkaddr, int unitaddr) {
            Log.Trace("Entered constructor");
            cgateservice = cgatesvc ?? throw new ArgumentNullException(nameof(cgatesvc));
            networkservice = networksvc ?? throw new ArgumentNullException(nameof(networksvc));
            projectname = prjname ?? throw new ArgumentNullException(nameof(prjname));
            networkaddress = networkaddr;
            unitaddress = unitaddr;
            // Watches the cache entry for this network: a null entry yields an empty string,
            // otherwise the entry's TagName is followed and shown as "C-Bus Network {tag}"; Switch
            // drops the old entry's subscription when the cache entry is replaced.
            targetnetworkhelper = ReactiveUI.OAPHCreationHelperMixin.ToProperty(
                networkservice.
                    ObservableNetworksCache.WatchValue(networkaddress)
                    .Select(n => n == null
                        ? Observable.Return(string.Empty)
                        : ReactiveUI.WhenAnyMixin.WhenAnyValue(n, x => x.TagName)
                            .Select(x => $"C-Bus Network {x}")
                    ).Switch(),
                this, x => x.TargetNetwork)
                    .DisposeWith(disposables);
            Log.Trace("exited constructor");
        }


        /// <summary>
        /// Called with the session name built in RunAsync, while both the lock and the session are
        /// held.
        /// </summary>
        protected abstract Task RunSessionAsync(string sessionname);

        #endregion Public Constructors

        #region Public Properties

        public override string TargetNetwork => targetnetworkhelper.Value;

        protected override int TargetNetworkAddress => networkaddress;

        #endregion Public Properties

        /// <summary>
        /// Sealed so that no subclass can bypass the network check, locking or cleanup order.
        /// </summary>
        public sealed override async Task RunAsync() {
            Log.Trace("Entered (RunAsync)");
            var nw = networkservice.LookupNetwork(networkaddress);
            // Fails before any command is sent if the network is unknown or its interface is not
            // OPEN.
            if (nw is null || nw.InterfaceState != Core.NetworkInterfaceState.OPEN) throw new NetworkJobException(Language.DeploymentQueue.Job_Error_NetworkOffline);

            // For example, project "Home" on network 254 gives "SLCCv2_NetQueue_Home_N254"; every
            // job for that project and network uses this same lock name, whatever its unit.
            var lockname = $"SLCCv2_NetQueue_{projectname}_N{networkaddress}";
            bool lockaquired = false;
            for (int attempt = 1; !lockaquired && attempt <= LOCK_ATTEMPTS; attempt++) {
                try {
                    await cgateservice.SendPPLockCommandAsync(lockname, networkaddress, false, CommandPriority.Application);
                    lockaquired = true;
                } catch {
                    if (attempt < LOCK_ATTEMPTS) {
                        await Task.Delay(LOCK_RETRY_DELAY);
                    }
                }
            }

            if (!lockaquired) throw new NetworkJobException(Language.DeploymentQueue.Job_Error_LockFailed);
            try {
                // Appends the unit to the lock name, e.g. "SLCCv2_NetQueue_Home_N254_U12".
                var sessionname = $"{lockname}_U{unitaddress}";
                await cgateservice.SendPPStartCommandAsync(sessionname, lockname, CommandPriority.Application);
                // The inner finally ends the session even when RunSessionAsync throws, and the
                // outer finally unlocks even when start or end fails; if the start command throws,
                // no end is sent but the unlock still is.
                try {
                    await RunSessionAsync(sessionname);
                } finally {
                    await cgateservice.SendPPEndCommandAsync(sessionname, CommandPriority.Application);
                }

            } finally {
                await cgateservice.SendPPUnlockAsync(lockname, CommandPriority.Application);
            }
            Log.Trace("Exited (RunAsync)");
        }

    }

    /// <summary>
    /// Unlike the locked variant, no lock is taken here and the session id comes from the service
    /// instead of being built locally.
    /// </summary>
    public abstract class BaseDaliSessionJob: BaseNetworkJob {
        #region Protected Fields

        protected ICGateService cgateservice;
        protected INetworkService networkservice;

        protected ISchedulerService schedulerservice;
        protected readonly string projectname;
        protected readonly int networkaddress;
        protected readonly int deviceaddress;
        protected readonly int linenumber;

        protected ReactiveUI.ObservableAsPropertyHelper<string> targetnetworkhelper;

        #region Public Constructors

        public BaseDaliSessionJob(ICGateService cgatesvc, INetworkService networksvc, string prjname, int networkaddr, int deviceaddr, int linenbr) {
            Log.Trace("Entered constructor");
            cgateservice = cgatesvc ?? throw new ArgumentNullException(nameof(cgatesvc));
            networkservice = networksvc ?? throw new ArgumentNullException(nameof(networksvc));
            // Resolved from the Splat locator rather than passed in; its Dispatcher is used by the
            // TargetNetwork helper just below.
            schedulerservice = Locator.Current.GetService<ISchedulerService>();
            projectname = prjname ?? throw new ArgumentNullException(nameof(prjname));
            networkaddress = networkaddr;
            deviceaddress = deviceaddr;
            linenumber = linenbr;
            // Unlike the locked variant, TargetNetwork is the bare TagName with no prefix, and its
            // updates are delivered on the scheduler's Dispatcher.
            targetnetworkhelper = ReactiveUI.OAPHCreationHelperMixin.ToProperty(
                networkservice
                    .ObservableNetworksCache.WatchValue(networkaddress)
                    .Select(n => n == null
                        ? Observable.Return(string.Empty)
                        : ReactiveUI.WhenAnyMixin.WhenAnyValue(n, x => x.TagName)
                    ).Switch(),
                this, x => x.TargetNetwork, scheduler: schedulerservice.Dispatcher)
                    .DisposeWith(disposables);
            Log.Trace("exited constructor");
        }
        #endregion

        protected abstract Task RunSessionAsync(string sessionid);
        public override string TargetNetwork => targetnetworkhelper.Value;
        #endregion // Protected Fields

        #region Properties

        protected override int TargetNetworkAddress => networkaddress;

        #endregion // Properties

        public sealed override async Task RunAsync() {
            Log.Trace("Entered (RunAsync)");
            var nw = networkservice.LookupNetwork(networkaddress);
            if (nw is null || nw.InterfaceState != Core.NetworkInterfaceState.OPEN) throw new NetworkJobException(Language.DeploymentQueue.Job_Error_NetworkOffline);
            // The generated name depends on project, network and device address; the last argument
            // is passed as true.
            var sessionid = cgateservice.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, true);
            await RunSessionAsync(sessionid);
            Log.Trace("Exited (RunAsync)");
        }

    }

    #endregion Base Classes

    #region Deployment Job Classes

    /// <summary>
    /// Deploys one DALI line: brings the device's config version up to date, optionally copies
    /// gateway and ECG parameters, then sends the deploy command with progress reporting.
    /// </summary>
    public class DeployDaliLineJob: BaseDaliSessionJob {
        // Sample message: I/2674-progress: Discovering DALI devices...

        private static readonly Regex progressUpdatePattern = new Regex(@"^.*-progress: (?<message>.*)$", RegexOptions.Compiled);

        /// <summary>
        /// Returns the text after "-progress: ", e.g. "I/2674-progress: Discovering DALI
        /// devices..." gives "Discovering DALI devices..."; returns null when there is no match, so
        /// the caller leaves Message unchanged.
        /// </summary>
        private static string GetProgressMessage(string input) =>
            progressUpdatePattern.Match(input) is Match match && match.Groups.TryGetValue("message", out var group) ? group.Value : null;

        private string activity;
        private readonly string titleprefix;
        private readonly string linename;
        private readonly string titleextra;
        private readonly DaliDeployType deploytype;
        private readonly DaliLine deployline;
        private readonly ulong? commandid;
        private readonly int channelCount;
        private readonly string saFilterList;
        private readonly bool? copyProjectToNetwork;
        /// <summary>
        /// Each tuple drives one copy-ECG-params command in RunSessionAsync, sent only when the
        /// line index is positive.
        /// </summary>
        private readonly IEnumerable<(int deviceIndex, int channelIndex, int shortAdress)>? copyEcgParams;
        private readonly CommandProgressEventHandler callback;

        #region Public Constructors

        /// <summary>
        /// Arguments are validated again here after the base constructor; propertyeditorsvc is only
        /// used for the saved-changes subscription.
        /// </summary>
        public DeployDaliLineJob(ICGateService cgatesvc, INetworkService networksvc,
            IPropertyEditorService propertyeditorsvc, string prjname, int networkaddr, int deviceaddr, int linenbr,
            DaliDeployType deploytype, DaliLine deployline, string linename,
            ulong? commandid = null, int? channelcount = null, IEnumerable<int> shortAddresses = null,
            bool? copyProjectToNetwork = null, IEnumerable<(int deviceIndex, int channelIndex, int shortAdress)>? copyEcgParams = null
        ): base(cgatesvc, networksvc, prjname, networkaddr, deviceaddr, linenbr) {
            Log.Trace("Entered constructor");
            if (cgatesvc == null) throw new ArgumentNullException(nameof(cgatesvc));
            if (networksvc == null) throw new ArgumentNullException(nameof(networksvc));
            if (propertyeditorsvc == null) throw new ArgumentNullException(nameof(propertyeditorsvc));
            if (prjname == null) throw new ArgumentNullException(nameof(prjname));
            this.deploytype = deploytype;
            this.deployline = deployline;
            this.commandid = commandid;
            this.copyProjectToNetwork = copyProjectToNetwork;
            this.copyEcgParams = copyEcgParams;
            this.linename = linename ?? throw new ArgumentNullException(nameof(linename));
            // Passing both short addresses and a channel count is rejected; the branches below
            // then pick one of three modes for the title and the deploy filter.
            if (shortAddresses != null && channelcount != null) throw new InvalidOperationException("both args cant be non-null");
            // Enumerating once means the empty check, the title and the filter all come from the
            // same items; e.g. [3,5,9] gives title extra and filter "3,5,9".
            var shortAddressList = shortAddresses?.ToList();
            if (shortAddressList != null) {
                if (shortAddressList.Count < 1) throw new ArgumentOutOfRangeException(nameof(shortAddresses));
                titleprefix = string.Empty;
                titleextra = String.Join(',', shortAddressList);
                saFilterList = titleextra;
                channelCount = 0;
            } else if (channelcount is int channelCountValue) {
                if (channelCountValue < 1) throw new ArgumentOutOfRangeException(nameof(channelcount));
                saFilterList = null;
                channelCount = channelCountValue;
                titleprefix = string.Empty;
                titleextra = $"{channelCountValue} channels";
            } else {
                // With neither option the title uses the " CDG" prefix and the device address, and
                // no filter is applied.
                titleprefix = " CDG";
                titleextra = deviceaddr.ToString();
                saFilterList = null;
                channelCount = 0;
            }

            // Lines from the deploy command that match the progress pattern become the job's
            // Message; all other responses are ignored.
            callback = (object source, CGateCommandProgressEventArgs args) => {
                if (GetProgressMessage(args.Response) is string message) {
                    Message = message;
                }
            };
            // Activity starts from the line name and can be replaced later by the device tag in
            // the subscription below.
            Activity = FormatActivity(linename);

            // Subscribe to device changes
            propertyeditorsvc?.ChangesSaved.Subscribe(change => {
                // When a saved CBusDevice matches this job's network and unit, Activity is rebuilt
                // from its TagName; the subscription lives until the job is disposed.
                if (change is CBusDevice unit && unit.NetworkAddress == networkaddr && unit.UnitAddress == deviceaddr) {
                    Activity = FormatActivity(unit.TagName);
                } else if (change is DaliDevice channel && channel.NetworkAddress == networkaddr && channel.UnitAddress == deviceaddr) {
                }
            }).DisposeWith(disposables);
        }
        #endregion

        #region Properties
        public override string Activity {
            get => activity;
            protected set => this.RaiseAndSetIfChanged(ref activity, value);
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Order: sync the config version on the device, optionally copy gateway parameters,
        /// optionally copy ECG parameters, and deploy last.
        /// </summary>
        protected override async Task RunSessionAsync(string sessionid) {
            Log.Trace("Entered (RunSessionAsync)");
            if (sessionid == null) throw new ArgumentNullException(nameof(sessionid));
            // For example, project "Home", network 254, device 12 gives "//Home/254/p/12".
            var address = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
            Message = "Syncing cdg config version";
            var networkVersionValue = await cgateservice.GetIdValueAsync(address, "version");
            // The version read from the network is parsed and serialized once, and that JSON is
            // reused for both config-version set commands.
            var actualConfigVersion = ConfigVersion.FromString(networkVersionValue);
            var actualConfigJson = DaliJsonConvert.SerializeObject(actualConfigVersion);
            // A null response is turned into the text "null" before deserializing; the set is only
            // sent when the parsed actual version is non-null and differs.
            var networkConfigVersionJson = await cgateservice.SendDaliGetCommandAsync(sessionid, "cdg/extParams/proxy/configVersion", CommandPriority.Interactive) ?? "null";
            var networkConfigVersion = DaliJsonConvert.DeserializeObject<ConfigVersion>(networkConfigVersionJson);
            if (actualConfigVersion is not null && actualConfigVersion != networkConfigVersion) {
                Log.Info($"updating networkConfigVersion ({networkConfigVersion}) to ({actualConfigVersion})");
                await cgateservice.SendDaliSetCommandAsync(sessionid, "cdg/extParams/proxy/configVersion", actualConfigJson, CommandPriority.Interactive);
            }
            int _lineIndex = this.linenumber + 1;
            // A null flag skips all parameter copying; when true, the catalog version is synced
            // first and the session saved if it changed, and when false the session is saved after
            // copying.
            if (this.copyProjectToNetwork is bool _copyProjectToNetwork) {
                if (_copyProjectToNetwork) {
                    var projectConfigVersionJson = await cgateservice.SendDaliGetCommandAsync(sessionid, "catalog/extParams/proxy/configVersion", CommandPriority.Interactive) ?? "null";
                    var projectConfigVersion = DaliJsonConvert.DeserializeObject<ConfigVersion>(projectConfigVersionJson);
                    if (actualConfigVersion is not null && actualConfigVersion != projectConfigVersion) {
                        Log.Info($"updating projectConfigVersion ({projectConfigVersion}) to ({actualConfigVersion})");
                        await cgateservice.SendDaliSetCommandAsync(sessionid, "catalog/extParams/proxy/configVersion", actualConfigJson, CommandPriority.Interactive);
                        await cgateservice.TrySendSaveDaliSession(this.projectname, this.networkaddress, this.deviceaddress);
                    }
                }
                Message = $"Copy Gateway Params: {_copyProjectToNetwork}";
                await cgateservice.SendDaliFuncCopyGatewayParamsCommandAsync(sessionid, _copyProjectToNetwork, CommandPriority.Interactive);
                if (_lineIndex > 0) {
                    Message = $"Copy Gateway Line Params: {_copyProjectToNetwork}";
                    await cgateservice.SendDaliFuncCopyGatewayLineParamsCommandAsync(sessionid, _lineIndex, _copyProjectToNetwork, CommandPriority.Interactive);
                } else {
                    Message = $"Copy Gateway Line Params: {_copyProjectToNetwork}";
                    // Index 0 copies line parameters for both lines, 1 and 2, in turn.
                    for (int lineIndex = 1; lineIndex <= 2; lineIndex++) {
                        await cgateservice.SendDaliFuncCopyGatewayLineParamsCommandAsync(sessionid, lineIndex, _copyProjectToNetwork, CommandPriority.Interactive);
                    }
                }
                if (!_copyProjectToNetwork) {
                    await cgateservice.TrySendSaveDaliSession(this.projectname, this.networkaddress, this.deviceaddress);
                }
            }
            // ECG copies are only sent for a positive line index; otherwise an error is logged and
            // the deploy still goes ahead.
            if (this.copyEcgParams is IEnumerable<(int deviceIndex, int channelIndex, int shortAddress)> _copyEcgParams) {
                if (_lineIndex > 0) {
                    foreach (var (deviceIndex, channelIndex, shortAddress) in _copyEcgParams) {
                        Message = $"Copy Dali Params: {shortAddress} {true}";
                        await cgateservice.SendDaliFuncCopyEcgParamsCommandAsync(sessionid, _lineIndex, deviceIndex, channelIndex, shortAddress, true, CommandPriority.Interactive);
                    }
                } else {
                    Log.Error($"failed copyEcgParams due to lineIndex being gateway {_lineIndex}");
                }
            }
            // The deploy runs at Application priority after the Interactive setup steps; the
            // callback feeds progress into Message, and the filter stays null unless short
            // addresses were given.
            await cgateservice.SendDaliDeployCommandAsync(sessionid, address,
                this.deployline, this.deploytype, this.saFilterList,
                 CommandPriority.Application, this.callback, this.commandid);
        }

        /// <summary>
        /// Fills the localized template with the title prefix, the given name and the title extra,
        /// in that order.
        /// </summary>
        private string FormatActivity(string name) =>
            string.Format(Language.DeploymentQueue.Job_Activity_DeployDaliLine, titleprefix, name, titleextra);

        #endregion // Methods

    }

    /// <summary>
    /// Extracts DALI data from a device, optionally copies gateway parameters afterwards, and for
    /// smart sidecar extract types creates the matching applications and groups.
    /// </summary>
    public class ExtractDaliLineJob: BaseDaliSessionJob {
        // Sample message: I/2674-progress: Discovering DALI devices...

        private static readonly Regex progressUpdatePattern = new Regex(@"^.*-progress: (?<message>.*)$", RegexOptions.Compiled);

        private static string GetProgressMessage(string input) =>
            progressUpdatePattern.Match(input) is Match match && match.Groups.TryGetValue("message", out var group) ? group.Value : null;

        private string activity;
        private readonly CommandProgressEventHandler callback;
        private readonly DaliExtractType extracttype;
        private readonly DaliLine extractline;
        private readonly int? extractSa;
        private readonly ulong commandid;
        private readonly string linename;
        private readonly bool? copyProjectToNetwork;

        #region Public Constructors

        public ExtractDaliLineJob(ICGateService cgatesvc, INetworkService networksvc,
            string prjname, int networkaddr, int deviceaddr, int linenbr,
            CommandProgressEventHandler callback, DaliExtractType extracttype, DaliLine extractline, int? extractSa,
            bool? copyProjectToNetwork, ulong commandid, string linename
        ): base(cgatesvc, networksvc, prjname, networkaddr, deviceaddr, linenbr) {
            Log.Trace("Entered constructor");
            if (cgatesvc == null) throw new ArgumentNullException(nameof(cgatesvc));
            if (networksvc == null) throw new ArgumentNullException(nameof(networksvc));
            if (prjname == null) throw new ArgumentNullException(nameof(prjname));
            // The discard only checks that a caller callback was supplied; the callback itself is
            // combined into this.callback below.
            _ = callback ?? throw new ArgumentNullException(nameof(callback));
            this.extracttype = extracttype;
            this.extractline = extractline;
            this.commandid = commandid;
            this.extractSa = extractSa;
            this.copyProjectToNetwork = copyProjectToNetwork;
            this.linename = linename ?? throw new ArgumentNullException(nameof(linename));

            // The internal handler updates Message first; += then adds the caller's callback, so
            // both run on each progress event in that order.
            this.callback = (object source, CGateCommandProgressEventArgs args) => {
                if (GetProgressMessage(args.Response) is string message) {
                    Message = message;
                }
            };
            this.callback += callback; // Forward events to the user-specified callback
            Activity = FormatActivity();
        }
        #endregion

        #region Properties
        public override string Activity {
            get => activity;
            protected set => this.RaiseAndSetIfChanged(ref activity, value);
        }

        #endregion // Properties

        #region Methods

        protected override async Task RunSessionAsync(string sessionid) {
            Log.Trace("Entered (RunSessionAsync)");
            if (sessionid == null) throw new ArgumentNullException(nameof(sessionid));

            // The optional short address is sent as a string parameter, or as null when none is
            // given.
            string optionalParams = extractSa?.ToString();
            await cgateservice.SendDaliExtractCommandAsync(sessionid, this.networkaddress, this.deviceaddress,
                this.callback, this.extractline, this.extracttype, CommandPriority.Application,
                this.commandid, optionalParams);
            // Uses the same line-index rule as the deploy job, but here copying runs after
            // extraction and there is no config-version sync or session save.
            int _lineIndex = this.linenumber + 1;
            if (this.copyProjectToNetwork is bool _copyProjectToNetwork) {
                Message = $"Copy Gateway Params: {_copyProjectToNetwork}";
                await cgateservice.SendDaliFuncCopyGatewayParamsCommandAsync(sessionid, _copyProjectToNetwork, CommandPriority.Interactive);
                if (_lineIndex > 0) {
                    Message = $"Copy Gateway Line Params: {_copyProjectToNetwork}";
                    await cgateservice.SendDaliFuncCopyGatewayLineParamsCommandAsync(sessionid, _lineIndex, _copyProjectToNetwork, CommandPriority.Interactive);
                } else {
                    Message = $"Copy Gateway Line Params: {_copyProjectToNetwork}";
                    for (int lineIndex = 1; lineIndex <= 2; lineIndex++) {
                        await cgateservice.SendDaliFuncCopyGatewayLineParamsCommandAsync(sessionid, lineIndex, _copyProjectToNetwork, CommandPriority.Interactive);
                    }
                }
            }
            // Only the two smart sidecar extract types go on to create applications and groups
            // from the extracted data, with Message updated before and after.
            if (this.extracttype == DaliExtractType.SmartSidecarObjectsOnly
                || this.extracttype == DaliExtractType.SmartSidecarObjectsOnly_Linear) {
                Message = Language.Networks.Dali_CreatingExtractedApplications;
                var groupagent = DeviceRegistry.GetGroupAgents("SYS_DAL2");
                var applicationsenumerable = await groupagent?.TryCreateApplicationsAndGroupsAsync(this.projectname,
                    this.networkaddress, this.deviceaddress);
                Message = Language.Networks.Dali_CreatedExtractedApplications;
            }
        }

        /// <summary>
        /// Uses the all-lines template when linename is null and otherwise puts the line name into
        /// the per-line template.
        /// </summary>
        private string FormatActivity() =>
            linename == null
                ? Language.DeploymentQueue.Job_Activity_ExtractDaliAll
                : string.Format(Language.DeploymentQueue.Job_Activity_ExtractDaliLine, linename);

        #endregion // Methods

    }

    #endregion Deployment Job Classes

}
