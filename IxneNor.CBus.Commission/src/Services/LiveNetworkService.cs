/*
 * Keeps two observable caches of what live scans find: plain networks keyed by network address,
 * and DALI gateway lines keyed by (network, gateway unit, line number). Each scan creates or
 * resets its cache entry, gives it a new unbounded channel of actions, and starts a runner on the
 * thread pool that awaits those actions one at a time. Progress callbacks from the CGate command
 * only enqueue work, so response lines are parsed in arrival order on that runner. Unravel
 * progress is the exception: it is scheduled on the dispatcher instead. A completion check closes
 * the channel once the command has finished without error and every device reports its scan
 * complete. Closing the current project empties both caches.
 */
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using Splat;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.Services;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Services.Interfaces.Queue;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using System.Text.Json;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Scan state lives on the cached LiveNetwork and LiveDaliNetwork objects themselves (status
    /// fields, channel, command id). Methods here find those objects through the two lookups, so an
    /// entry must exist in a cache before its progress lines can be applied.
    /// </summary>
    public class LiveNetworkService : BaseDataService, ILiveNetworkService
    {
        private readonly ISchedulerService schedulerservice;
        private readonly IProjectService projectservice;
        private readonly INetworkService networkservice;
        private readonly IDeploymentQueueService deploymentqueueservice;
        /// <summary>
        /// AddOrUpdate with an address already present replaces the entry under that key.
        /// Subscribers to LiveNetworks therefore see at most one network per address.
        /// </summary>
        private readonly SourceCache<LiveNetwork, int> livenetworks = new SourceCache<LiveNetwork, int>(n => n.Address);
        /// <summary>
        /// The tuple key lets each line of a gateway be cached, cleared and scanned on its own. For
        /// example, gateway 12 on network 254 can hold both (254, 12, 0) and (254, 12, 1).
        /// </summary>
        private readonly SourceCache<LiveDaliNetwork, (int, int, int)> livedalinetworks = new SourceCache<LiveDaliNetwork, (int, int, int)>(n => (n.NetworkAddress, n.Address, n.LineNumber));

        /// <summary>
        /// Static, so it is shared by every instance of the service. It maps a DALI line key to the
        /// UTC time its last accepted throttled refresh started. In the shown code entries are
        /// written but never removed.
        /// </summary>
        private static readonly IDictionary<(int, int, int), DateTime> ThrottleDaliRefresh = new Dictionary<(int, int, int), DateTime>();
        /// <summary>
        /// A throttled refresh that arrives within this window of the last accepted one is dropped,
        /// not delayed.
        /// </summary>
        private static readonly TimeSpan ThrottleDelayMs = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Each service left null is resolved from the Splat locator. CGate is assigned only when
        /// an instance is passed in.
        /// </summary>
        public LiveNetworkService(
            ISchedulerService schedulersvc = null,
            Commission.Interfaces.ICGateService cgatesvc = null,
            IProjectService projectsvc = null,
            INetworkService networksvc = null,
            IDeploymentQueueService deploymentqueuesvc = null
            )
        {
            Log.Trace("Entered constructor LiveNetworkService");

            if (cgatesvc != null)
                CGate = cgatesvc;

            projectservice = projectsvc ?? Locator.Current.GetService<IProjectService>();
            networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            deploymentqueueservice = deploymentqueuesvc ?? Locator.Current.GetService<IDeploymentQueueService>();

            // Callers get read-only views. Every add and remove goes through the private
            // SourceCaches, so subscribers see each change as a change set.
            LiveNetworks = livenetworks.AsObservableCache();
            LiveDaliNetworks = livedalinetworks.AsObservableCache();

            // Dropping both caches on project close keeps the previous project's networks and DALI
            // lines from showing against the next one.
            projectservice.CurrentProjectClosed.Subscribe(_ => HandleProjectClosed());

            Log.Trace("Exited constructor LiveNetworkService");
        }

        public IObservableCache<LiveNetwork, int> LiveNetworks { get; }
        public IObservableCache<LiveDaliNetwork, (int, int, int)> LiveDaliNetworks { get; }

        /// <summary>
        /// Runs one network sync scan and returns when it has finished. It resets the entry, starts
        /// the action runner, sends the sync command, waits for queued progress actions to drain,
        /// and then settles the final scan status. Device details arrive while the command runs,
        /// through OnNetSyncProgress actions queued on the network's channel.
        /// </summary>
        public async Task StartNetworkScan(int networkaddress)
        {
            Log.Trace("Entered (StartNetworkScan)");

            // An existing entry is reused, so views bound to it keep their reference. Only its
            // devices and status are reset below.
            var livenetwork = LookupLiveNetwork(networkaddress);

            if (livenetwork == null)
            {
                livenetwork = new LiveNetwork() { Address = networkaddress };
                livenetworks.AddOrUpdate(livenetwork);
            }

            livenetwork.ErrorMessage = string.Empty;
            livenetwork.ErrorCode = 0;
            livenetwork.ScanStatus = NetworkScanStatus.InProgress;
            livenetwork.NetSyncStatus = NetSyncCommandStatus.Started;
            // Devices from an earlier scan are removed before the command starts, so every device
            // seen afterwards comes from this scan's progress lines.
            livenetwork.ClearDevices();
            livenetwork.DeviceCount = 0;

            // A new channel is made for each scan, because a finished scan's channel has been
            // completed and no longer accepts writes.
            livenetwork.ScanActionChannel = System.Threading.Channels.Channel.CreateUnbounded<Func<Task>>();
            // The runner is scheduled, not awaited. It keeps running until this channel is
            // completed by StopNetworkScan or CheckScanComplete.
            livenetwork.ScanTaskDisposable = Scheduler.Schedule(schedulerservice.ThreadPool, async () => await ScanRunnerAsync(livenetwork));

            // The callback only enqueues. TryWrite on an unbounded channel fails only after the
            // channel is completed, so lines arriving after a stop or after completion are dropped
            // silently.
            var callback = new CommandProgressEventHandler((source, args) =>
            {
                livenetwork.ScanActionChannel.Writer.TryWrite(() =>
                {
                    OnNetSyncProgress(networkaddress, args);
                    return Task.CompletedTask;
                });
            });

            // The id is reserved and stored before sending, so StopNetworkScan can cancel and stop
            // this exact command while it is still running.
            var commandid = CGate.Connection.NextCommandId;
            livenetwork.NetSyncCommandId = commandid;
            var userstopped = false;

            try
            {
                // Awaits until the command ends. Progress lines come in through the callback while
                // it runs.
                await CGate.SendNetSyncCommandAsync(projectservice.CurrentProject.Name, networkaddress, true, 2, callback, CommandPriority.Immediate, commandid);
            }
            catch (CommandException scex)
            {
                // Server code 207 is handled as a user stop, as on the other commands in this
                // class. The error details are still recorded on the network.
                if (scex.ServerCode == 207)
                    userstopped = true;
                livenetwork.ErrorMessage = scex.ServerMessage;
                livenetwork.ErrorCode = scex.ServerCode;
                // Setting Error keeps CheckScanComplete from ever marking this scan Completed.
                livenetwork.ScanStatus = NetworkScanStatus.Error;
            }
            catch (CommandCancelledException)
            {
                // Raised when StopNetworkScan cancels the command locally, so no error is
                // recorded.
                userstopped = true;
            }

            // Completion waits for the progress lines still queued; a stopped scan's channel is
            // already completed.
            var queued = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // The channel is first-in first-out and the runner awaits one action at a time. Once
            // this last action sets the result, every progress action queued before it has run.
            // RunContinuationsAsynchronously keeps the rest of this method from running inline
            // inside the runner's loop. If the write fails, the channel was already completed, and
            // waiting would never end.
            if (livenetwork.ScanActionChannel.Writer.TryWrite(() => { queued.SetResult(); return Task.CompletedTask; }))
                await queued.Task;

            // Must be set before CheckScanComplete below, because that check requires the sync
            // command to be Completed.
            livenetwork.NetSyncStatus = NetSyncCommandStatus.Completed;

            // A stopped scan goes back to None rather than Completed. Otherwise the scan completes
            // now only if every device has also finished its attribute scan; later device scans
            // call the check again.
            if (userstopped)
                livenetwork.ScanStatus = NetworkScanStatus.None;
            else
                CheckScanComplete(livenetwork);

            // Duplicates are flagged by the "errors at" and multiple-serial branches of
            // OnNetSyncProgress.
            if (livenetwork.LiveDevices.Items.Any(d => d.IsDuplicateAddress))
                livenetwork.ShowDuplicateDeviceConfirmation = true;

            Log.Trace("Exited (StartNetworkScan)");
        }

        /// <summary>
        /// Throws InvalidOperationException if no scan entry exists for the address.
        /// </summary>
        public async Task StopNetworkScan(int networkaddress)
        {
            Log.Trace("Entered (StopNetworkScan)");

            var livenetwork = LookupLiveNetwork(networkaddress);

            if (livenetwork == null)
                throw new InvalidOperationException("LiveNetwork not found");

            // The statuses change first, so OnNetSyncProgress actions still queued return early;
            // they only act while ScanStatus is InProgress.
            livenetwork.NetSyncStatus = NetSyncCommandStatus.Completed;
            livenetwork.ScanStatus = NetworkScanStatus.None;

            try
            {
                // After Complete the runner still drains queued actions, then gets
                // ChannelClosedException and exits. Complete throws ChannelClosedException when
                // CheckScanComplete has already closed the channel, which is why that exception is
                // swallowed.
                livenetwork.ScanActionChannel.Writer.Complete();
            }
            catch (ChannelClosedException)
            {
            }

            // Local cancellation makes the pending send in StartNetworkScan end with
            // CommandCancelledException. The stop command is then sent at Critical priority, using
            // the same id.
            CGate.Connection.CancelCommand(livenetwork.NetSyncCommandId);
            await CGate.SendStopCommandAsync(livenetwork.NetSyncCommandId, CommandPriority.Critical);

            Log.Trace("Exited (StopNetworkScan)");
        }

        /// <summary>
        /// Makes sure a cache entry exists and clears the previous unravel results. NetworkUnravel
        /// then appends to an empty result list.
        /// </summary>
        public async Task StartNetworkUnravel(int networkaddress)
        {
            var livenetwork = LookupLiveNetwork(networkaddress);

            if (livenetwork == null)
            {
                livenetwork = new LiveNetwork() { Address = networkaddress };
                livenetworks.AddOrUpdate(livenetwork);
            }

            livenetwork.ClearUnravelResult();

            await NetworkUnravel(livenetwork);
        }

        /// <summary>
        /// Sends the unravel command and builds UnravelResult entries from its progress lines on
        /// the dispatcher. When it ends, it adds or rescans a device at each new address and
        /// removes devices from addresses that were vacated.
        /// </summary>
        public async Task NetworkUnravel(LiveNetwork livenetwork, int unravelIfNotCompleteCount = 0)
        {
            Log.Trace("Entered (NetworkUnravel)");

            var networkaddress = livenetwork.Address;

            livenetwork.UnravelStatus = NetworkUnravelStatus.InProgress;

            var callback = new CommandProgressEventHandler((source, args) =>
            {
                // Unlike the sync scan, unravel progress is not queued on a channel. Each line is
                // scheduled on the dispatcher scheduler.
                Scheduler.Schedule(schedulerservice.Dispatcher, () => OnNetUnravelProgress(networkaddress, args));
            });

            var commandid = CGate.Connection.NextCommandId;
            livenetwork.NetUnravelCommandId = commandid;

            // Starts at 1 until a "Unit count:" progress line replaces it with the reported count.
            livenetwork.UnravelUnitCount = 1;
            var stopped = false;

            try
            {
                await CGate.SendUnravelCommandAsync(projectservice.CurrentProject.Name, networkaddress, callback, CommandPriority.Immediate, commandid);
            }
            catch (CommandException uex)
            {
                // Any other CommandException is only traced. Processing continues with stopped
                // still false, so whatever results have arrived are still applied. Exceptions of
                // other types are not caught here and propagate to the caller.
                if (uex.ServerCode == 207) //cancelled by the user
                    stopped = true;
                Trace.WriteLine($"{uex}");
            }

            // Completion runs after the progress lines already scheduled on the dispatcher.
            await Observable.Start(() => { }, schedulerservice.Dispatcher);

            // By now all scheduled progress lines have run, so UnravelResult is final and the bar
            // can be forced to 100.
            livenetwork.UnravelStatus = NetworkUnravelStatus.Completed;
            livenetwork.UnravelProgress = 100;
            livenetwork.UpdateDuplicateStatuses();

            if (stopped)
                livenetwork.UnravelStatus = NetworkUnravelStatus.None;
            else
            {
                livenetwork.ShowUnravelResult = true;
                // Each result's NewAddress becomes a device, replacing any cached one at that
                // address. ScanDeviceData is awaited for each result in turn, but it returns after
                // its two property reads and leaves the rest to the thread pool.
                foreach (var unit in livenetwork.UnravelResult.Items)
                {
                    if (int.TryParse(unit.NewAddress, out var address))
                    {
                        var device = new LiveDevice { Address = address, UnitType = unit.UnitType, Serial = unit.Serial, FirmwareVersion = unit.Firmware, CatalogNumber = unit.Catalog };
                        livenetwork.AddOrReplaceDevice(device);
                        await ScanDeviceData(livenetwork, device);
                    }
                    else
                        Log.Warn("Unable to parse address " + unit.NewAddress);
                }

                // Old addresses that no result moved into are now empty. For results (1→5) and
                // (5→6), old addresses are {1, 5} and new are {5, 6}, so only device 1 is removed.
                // Addresses are compared as strings.
                var unused = livenetwork.UnravelResult.Items.Select(result => result.OldAddress).Except(livenetwork.UnravelResult.Items.Select(result => result.NewAddress));
                foreach (var unusedaddress in unused)
                {
                    try
                    {
                        // int.Parse throws FormatException for a non-numeric address. It is caught
                        // so the remaining addresses are still removed.
                        livenetwork.RemoveDevice(int.Parse(unusedaddress));
                    }
                    catch (FormatException)
                    {
                        Log.Warn("Unable to parse unusedaddress " + unusedaddress);
                    }
                }
            }

            Log.Trace("Exited (NetworkUnravel)");
        }

        /// <summary>
        /// Removes the network and every child bridged network from the cache, clearing each one's
        /// devices first. Addresses with no entry are skipped without error.
        /// </summary>
        public void ClearNetwork(int networkaddress)
        {
            Log.Trace("Entered (ClearNetwork)");

            // Children are cleared first, using the list networkservice reports for this address.
            ClearChildBridgeNetworks(networkaddress);

            var livenetwork = LookupLiveNetwork(networkaddress);

            if (livenetwork != null)
                livenetwork.ClearDevices();

            livenetworks.RemoveKey(networkaddress);

            Log.Trace("Exited (ClearNetwork)");
        }

        private void ClearChildBridgeNetworks(int networkaddress)
        {
            // ToList takes a snapshot, so the loop works over a fixed list while cache entries are
            // removed.
            var childrenbridgednetworks = networkservice.GetChildBridgedNetwork(networkaddress).ToList();
            for (var i = 0; i < childrenbridgednetworks.Count; i++)
            {
                var livenetwork = LookupLiveNetwork(childrenbridgednetworks[i]);

                if (livenetwork != null)
                    livenetwork.ClearDevices();

                livenetworks.RemoveKey(childrenbridgednetworks[i]);
            }
        }

        /// <summary>
        /// Readdresses one unit through CGate, ends DALI sessions and clears cached lines for both
        /// addresses, then saves the project. Only after that does it move the cached device to the
        /// new address and rebuild DALI lines from CGate's gateway list.
        /// </summary>
        public async Task ReaddressNetworkDevice(int networkaddress, int oldaddress, int newaddress, bool isdali)
        {
            Log.Trace("Entered ReaddressNetworkDevice");

            var success = false;

            var network = LookupLiveNetwork(networkaddress);
            var olddevice = network.GetOrCreateDevice(oldaddress);

            try
            {
                CheckCGateConnection();
                // Sets the unit's Address property on its path under the old address. For network
                // 254, unit 12 and new address 40, the path is "//<project>/254/p/12 Address" and
                // the value is "40".
                await CGate.SendSetCommandAsync($"//{projectservice.CurrentProject.Name}/{networkaddress}/p/{oldaddress} Address", $"{newaddress}");

                isdali = true;
                if (isdali)
                {
                    //clear dali lines and sessions for both addresses
                    await TryClearDaliLinesAndSession(networkaddress, oldaddress);
                    await TryClearDaliLinesAndSession(networkaddress, newaddress);
                }

                // The project is saved only when the set and the clears have not thrown. A
                // CommandException anywhere in this block skips the save, leaves success false,
                // and leaves the cached device at its old address.
                await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);
                success = true;
            }
            catch (CommandException ex) { Log.Error(ex); }

            if (success)
            {
                // The old entry is removed before syncing, so the unit shows only at its new
                // address.
                network.RemoveDevice(oldaddress);
                await SyncDevice(networkaddress, newaddress);

                // Re-adds the DALI lines that TryClearDaliLinesAndSession removed, now keyed by
                // the unit's current address.
                if (isdali)
                    await AddOrUpdateDaliLinesFromGatewayList();
            }

            Log.Trace("Exited ReaddressNetworkDevice");
        }

        /// <summary>
        /// Runs a quick sync of one unit, then reads its type, firmware version, serial and catalog
        /// number into the cached device, and finally starts its attribute scan. Returns without
        /// doing anything when the network has no cache entry.
        /// </summary>
        public async Task SyncDevice(int networkaddress, int unitaddress)
        {
            Log.Trace("Entered ReaddressNetworkDevice");

            var network = LookupLiveNetwork(networkaddress);

            if (network is null)
            {
                Log.Error($"Cannot get live network for address {networkaddress}");
                return;
            }

            var device = network.GetOrCreateDevice(unitaddress);

            try
            {
                CheckCGateConnection();
                // A failed sync is only logged. The reads below still run against whatever CGate
                // holds for the unit.
                await CGate.SendQSyncCommandAsync(projectservice.CurrentProject.Name, networkaddress, unitaddress, CommandPriority.Critical);
            }
            catch (CommandException sex) { Log.Error(sex); }

            //read the newly synced device:
            try
            {
                var netpath = $"{networkaddress}/p/{unitaddress}";
                var net = await CGate.SendGetCommandAsync(netpath, "Type", CommandPriority.Critical);
                device.UnitType = net?.FirstOrDefault().Value;
                var version = await CGate.GetIdValueAsync(netpath, "version");
                device.FirmwareVersion = version;
                net = await CGate.SendGetCommandAsync(netpath, "Serial", CommandPriority.Critical);
                // The serial is converted to display form, the same as in the scan progress
                // parser.
                device.Serial = SerialNumberUtilities.CGateToDisplay(net?.FirstOrDefault().Value);
                net = await CGate.SendGetCommandAsync(netpath, "CatalogNumber", CommandPriority.Critical);
                device.CatalogNumber = net?.FirstOrDefault().Value;

                // Starts the same attribute scan a sync scan runs for each device. Its second half
                // runs on the thread pool after this method returns.
                await ScanDeviceData(network, device);
            }
            catch (CommandException cex) { Log.Error(cex); }

            Log.Trace("Exited ReaddressNetworkDevice");
        }

        /// <summary>
        /// Applies one net sync progress line to the cached network. It runs on the scan runner,
        /// one line at a time. Only the first prefix that matches the text after "120-Net Sync:" is
        /// handled, and each handled branch returns.
        /// </summary>
        private void OnNetSyncProgress(int networkaddress, CGateCommandProgressEventArgs args)
        {
            Log.Trace("Entered (OnNetSyncProgress)");

            // Argument and lookup checks come first, because queued actions can run after the
            // network was cleared or the scan stopped.
            if (args == null) throw new ArgumentNullException(nameof(args));

            var livenetwork = LookupLiveNetwork(networkaddress);

            if (livenetwork == null)
                return;

            // Lines queued before a stop, or after an error, are ignored.
            if (livenetwork.ScanStatus != NetworkScanStatus.InProgress)
                return;

            var index = args.Response.IndexOf("120-Net Sync:");
            if (index < 0)
                return;

            // Everything after the marker is kept and trimmed. For "120-Net Sync: MMI unit count:
            // 3" the data is "MMI unit count: 3", which the next branch turns into DeviceCount 3.
            var data = args.Response.Substring(index + "120-Net Sync:".Length, args.Response.Length - (index + "120-Net Sync:".Length)).Trim();

            var rest = ExtractRest(data, "MMI unit count: ");
            if (rest != null)
            {
                // A count that is not a number is ignored, and the previous DeviceCount stays.
                try { livenetwork.DeviceCount = Convert.ToInt32(rest); }
                catch (FormatException) { }
                return;
            }

            rest = ExtractRest(data, "MMI units at:");
            if (rest != null)
            {
                // For "MMI units at:1, 5," the list becomes ["1", "5"], because empty entries are
                // dropped. Each address is created if missing and moved to stage Address1.
                var addresses = rest.Split(",").Select(x => x.Trim()).Where(s => !string.IsNullOrEmpty(s));
                foreach (var address in addresses)
                {
                    try
                    {
                        var device = livenetwork.GetOrCreateDevice(Convert.ToInt32(address));
                        device.ScanStage = DeviceScanStage.Address1;
                    }
                    catch (FormatException) { }
                }

                // Marks the sync as running again; StartNetworkScan has already set Started.
                livenetwork.NetSyncStatus = NetSyncCommandStatus.Started;
                return;
            }

            rest = ExtractRest(data, "MMI errors at:");
            if (rest != null)
            {
                // Each listed address is marked as a duplicate and finished. This means
                // CheckScanComplete does not wait on it and later serial or sync lines leave it
                // unchanged.
                var addresses = rest.Split(",").Select(x => x.Trim()).Where(s => !string.IsNullOrEmpty(s));
                foreach (var address in addresses)
                {
                    try
                    {
                        var device = livenetwork.GetOrCreateDevice(Convert.ToInt32(address));
                        if (device != null)
                        {
                            device.PartName = "DUPLICATE";
                            device.IsDuplicateAddress = true;
                            device.IsScanComplete = true;
                            device.ScanStage = DeviceScanStage.Done;
                        }
                    }
                    catch (FormatException) { }
                }

                return;
            }

            rest = ExtractRest(data, "Serials found at address");
            if (rest != null)
            {
                // For "12: A1, B2" the colon is at index 2, so the address is 12 and the serials
                // are "A1" and "B2". A non-numeric address makes Convert.ToInt32 throw out of this
                // method, and the runner logs it.
                index = rest.IndexOf(":");
                if (index > 0)
                {
                    var address = Convert.ToInt32(rest.Substring(0, index));
                    var serials = rest.Substring(index + 1, rest.Length - (index + 1)).Split(",").Select(x => x.Trim()).Where(s => !string.IsNullOrEmpty(s));

                    var device = livenetwork.GetOrCreateDevice(address);
                    // A device already flagged as a duplicate keeps that state.
                    if (device != null && !device.IsDuplicateAddress)
                    {
                        // One serial is stored. More than one serial at the address marks a
                        // duplicate. An empty list changes nothing.
                        if (serials.Count() == 1)
                        {
                            device.Serial = SerialNumberUtilities.CGateToDisplay(serials.FirstOrDefault());
                            device.ScanStage = DeviceScanStage.SerialReceived;
                        }
                        else if (serials.Count() > 1)
                        {
                            device.PartName = "DUPLICATE";
                            device.IsDuplicateAddress = true;
                            device.IsScanComplete = true;
                        }
                    }
                }

                return;
            }

            rest = ExtractRest(data, "Unit count: ");
            if (rest != null)
            {
                try { livenetwork.DeviceCount = Convert.ToInt32(rest); }
                catch (FormatException) { }
                return;
            }

            //Units at:145,146
            rest = ExtractRest(data, "Units at:");
            if (rest != null)
            {
                // Same list parsing as the "MMI units at:" branch, but devices move to stage
                // Address2.
                var addresses = rest.Split(",").Select(x => x.Trim()).Where(s => !string.IsNullOrEmpty(s));
                foreach (var address in addresses)
                {
                    try
                    {
                        var device = livenetwork.GetOrCreateDevice(Convert.ToInt32(address));
                        device.ScanStage = DeviceScanStage.Address2;
                    }
                    catch (FormatException) { }
                }

                return;
            }

            rest = ExtractRest(data, "Unit errors at:");
            if (rest != null)
            {
                var addresses = rest.Split(",").Select(x => x.Trim()).Where(s => !string.IsNullOrEmpty(s));
                foreach (var address in addresses)
                {
                    try
                    {
                        var device = livenetwork.GetOrCreateDevice(Convert.ToInt32(address));
                        if (device != null)
                        {
                            // This branch uses the localized Networks resource for the part name,
                            // not the literal text of the "MMI errors at:" branch.
                            device.PartName = Networks.Device_DuplicateAddress;
                            device.IsDuplicateAddress = true;
                            device.IsScanComplete = true;
                            device.ScanStage = DeviceScanStage.Done;
                        }
                    }
                    catch (FormatException) { }
                }

                return;
            }

            // The branch is chosen by the "address=" prefix, but each value is read from the whole
            // line with GetValue. In "address=12 type=X version=2 serial=S catalog=C" each value
            // ends at the next space.
            rest = ExtractRest(data, "address=");
            if (rest != null)
            {
                try
                {
                    // A non-numeric address throws FormatException, which is caught below, so
                    // nothing is updated.
                    var address = Convert.ToInt32(GetValue("address=", data, " "));
                    var type = GetValue("type=", data.Trim(), " ");
                    var version = GetValue("version=", data, " ");
                    var serial = SerialNumberUtilities.CGateToDisplay(GetValue("serial=", data, " "));
                    var catalog = GetValue("catalog=", data, " ");

                    var device = livenetwork.GetOrCreateDevice(address);
                    if (device != null)
                    {
                        device.UnitType = type;
                        device.Serial = serial;
                        device.CatalogNumber = catalog;
                        device.FirmwareVersion = version;
                        device.ScanStage = DeviceScanStage.SyncDone;
                    }
                }
                catch (FormatException) { }

                return;
            }

            // A unit has finished syncing. It matches when the line starts with "synchronizing
            // unit" and contains "at address N". Attribute reading for that unit is queued next.
            rest = ExtractRest(data, "synchronizing unit");
            if (rest != null)
            {
                var word = "at address";
                var wordindex = rest.IndexOf(word);

                if (wordindex >= 0)
                {
                    // For the rest "... at address 12" the tail is "12". Any conversion failure
                    // leaves address null and the line is skipped.
                    var resttail = rest.Substring(wordindex + word.Length, rest.Length - (wordindex + word.Length)).Trim();
                    int? address = null;

                    try
                    {
                        address = Convert.ToInt32(resttail);
                    }
                    catch (Exception ex)
                    {
                        Log.Trace("Exception converting address in OnNetSyncProgress", ex);
                    }

                    if (address != null)
                    {
                        var device = livenetwork.GetOrCreateDevice((int)address);
                        if (device != null && !device.IsDuplicateAddress)
                        {
                            device.ScanStage = DeviceScanStage.ScanAttributesStarted;
                            // The attribute scan goes onto the same channel, so it runs only after
                            // progress lines already queued. The completion check follows so the
                            // scan can finish once the last device is done.
                            livenetwork.ScanActionChannel.Writer.TryWrite(async () =>
                            {
                                await ScanDeviceData(livenetwork, device);
                                CheckScanComplete(livenetwork);
                            });
                        }
                    }
                }
            }

            Log.Trace("Exited (OnNetSyncProgress)");
        }

        /// <summary>
        /// Applies one unravel progress line on the dispatcher. It advances UnravelProgress in
        /// stages: 1 on unit count, 5 on units listed, 10 when gateways start, up to 50 while
        /// readdressing, then toward 100 as unit details arrive. NetworkUnravel sets the final 100.
        /// </summary>
        private void OnNetUnravelProgress(int networkaddress, CGateCommandProgressEventArgs args)
        {
            var livenetwork = LookupLiveNetwork(networkaddress);

            if (livenetwork == null)
                return;

            // Lines that arrive after NetworkUnravel has set Completed or None are ignored.
            if (livenetwork.UnravelStatus != NetworkUnravelStatus.InProgress)
                return;

            var index = args.Response.IndexOf("120-Unravel:");
            if (index < 0)
                return;

            var data = args.Response.Substring(index + "120-Unravel:".Length, args.Response.Length - (index + "120-Unravel:".Length)).Trim();

            string? rest;

            rest = ExtractRest(data, "Errors at:");
            if (rest != null)
            {
                //nothing to do
                return;
            }

            //Unit count: 3
            rest = ExtractRest(data, "Unit count: ");
            if (rest != null)
            {
                livenetwork.UnravelProgress = 1;
                livenetwork.UnravelUnitIndex = 0;
                // A count that is not a number leaves UnravelUnitCount at its previous value.
                if (int.TryParse(rest, out var count))
                    livenetwork.UnravelUnitCount = count;

                return;
            }

            //Units at:253,1
            rest = ExtractRest(data, "Units at:");
            if (rest != null)
            {
                livenetwork.UnravelProgress = 5;
                return;
            }

            rest = ExtractRest(data, "Unravelling gateway units...");
            if (rest != null)
            {
                livenetwork.UnravelProgress = 10;
                return;
            }

            //Top unit was sent to 255
            rest = ExtractRest(data, "Top unit was sent to");
            if (rest != null)
            {
                // Takes the leading digits of the rest. "Top unit was sent to 255" gives "255". If
                // there are no digits, nothing is stored and the later prefixes are checked.
                var unit = string.Concat(rest.Trim().TakeWhile(c => char.IsNumber(c)));
                if (int.TryParse(unit, out var unitaddress))
                {
                    livenetwork.SetTopUnit(unitaddress);
                    return;
                }
                else
                    Log.Trace("Unable to parse top unit address " + unit);
            }

            //Restored top unit to address 1
            rest = ExtractRest(data, "Restored top unit to address ");
            if (rest != null)
            {
                // Reads the text after the first "address " in the line. "Restored top unit to
                // address 1" gives "1".
                var unit = GetValue("address ", data.Trim(), " ");
                if (int.TryParse(unit, out var unitaddress))
                {
                    livenetwork.SetRestoredUnit(unitaddress);
                    return;
                }
            }

            //Unit at address 1  left in place.
            rest = ExtractRest(data, "Unit at address ");
            if (rest != null)
            {
                // "Unit at address 1  left in place." gives rest "1  left in place.", whose
                // leading digits are "1". A result with the same old and new address is recorded
                // as NOT_MOVED.
                if (rest.EndsWith("left in place."))
                {
                    var unit = string.Concat(rest.Trim().TakeWhile(c => char.IsNumber(c)));
                    if (int.TryParse(unit, out var unitaddress))
                    {
                        //the unit keeps its address
                        livenetwork.AddUnravelResult(new UnravelResult(unit, unit)
                        {
                            Outcome = UnravelOutcome.NOT_MOVED
                        });
                        return;
                    }
                }
            }

            rest = ExtractRest(data, "Complete");
            if (rest != null)
            {
                livenetwork.UnravelProgress = 50; //unit address readdressing is 50%
                return;
            }

            //Readdressed unit 1
            rest = ExtractRest(data, "Readdressed unit ");
            if (rest != null)
            {
                // The count grows with every move, so it ends above the initial count by the
                // number of moves.
                livenetwork.UnravelUnitCount++;
                livenetwork.UnravelUnitIndex++;

                double max = 255.0;
                // The index is divided by a fixed 255, not by the unit count. After 51 moves the
                // value is 0.2 and progress is 10 + 40 × 0.2 = 18.
                var value = (livenetwork.UnravelUnitIndex / max);

                var range = 40; //length of addressing range in progress bar
                livenetwork.UnravelProgress = 10 + range * value;

                // Both addresses are read from the same line. "from address 3 to address 9" gives
                // "3" and "9".
                var originalAddress = GetValue("from address ", data.Trim(), " ");
                var newAddress = GetValue("to address ", data.Trim(), " ");

                // A unit moved more than once keeps a single result. An existing (3→9) followed by
                // a move from 9 to 12 becomes (3→12), so OldAddress stays the first address.
                var result = livenetwork.UnravelResult.Items.FirstOrDefault(i => i.NewAddress == originalAddress);

                if (result == null)
                {
                    result = new UnravelResult(originalAddress, newAddress);
                    livenetwork.AddUnravelResult(result);
                }
                else
                {
                    result.NewAddress = newAddress;
                }

                result.Outcome = UnravelOutcome.MOVED;

                return;
            }

            // The prefix has two spaces. Details are attached to the result whose NewAddress
            // matches "address=", and lines that match no result only advance progress.
            rest = ExtractRest(data, "Unit object  ");
            if (rest != null)
            {
                var address = GetValue("address=", data, " ");
                var type = GetValue("type=", data, " ");
                var version = GetValue("version=", data, " ");
                var serial = SerialNumberUtilities.CGateToDisplay(GetValue("serial=", data, " "));
                var catalog = GetValue("catalog=", data, " ");

                var result = livenetwork.UnravelResult.Items.FirstOrDefault(i => i.NewAddress == address);

                if (result != null)
                {
                    result.UnitType = type;
                    result.Firmware = version;
                    result.Serial = serial;
                    result.Catalog = catalog;
                }

                livenetwork.UnravelUnitIndex++;
                // Each unit's details add an equal share of the remaining 50. With 4 results each
                // line adds 12.5, taking progress from 50 to 100.
                livenetwork.UnravelProgress += (50 / Convert.ToDouble(livenetwork.UnravelResult.Count));

                return;
            }
        }

        /// <summary>
        /// Consumes a network's scan channel one action at a time, awaiting each action before
        /// reading the next, so progress parsing and queued device scans never overlap on this
        /// runner. A throwing action is logged and the loop goes on. The runner exits once the
        /// channel is completed and drained.
        /// </summary>
        private async Task ScanRunnerAsync(LiveNetwork livenetwork)
        {
            Log.Trace("Entered (ScanRunnerAsync)");

            if (livenetwork == null)
                throw new ArgumentNullException(nameof(livenetwork));

            while (true)
            {
                Func<Task> action;

                try
                {
                    // ReadAsync still returns items queued before Complete. Only after the channel
                    // is empty does it throw ChannelClosedException.
                    action = await livenetwork.ScanActionChannel.Reader.ReadAsync();
                }
                catch (ChannelClosedException)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                try
                {
                    await action();
                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                }
            }


            Log.Trace("Exited (ScanRunnerAsync)");
        }

        /// <summary>
        /// Marks a sync scan Completed and closes its channel when three things hold: the sync
        /// command has finished, no error was recorded, and every cached device reports
        /// IsScanComplete. It is called after each device scan and at the end of StartNetworkScan,
        /// so whichever finishes last completes the scan.
        /// </summary>
        private void CheckScanComplete(LiveNetwork network)
        {
            Log.Trace("Entered (CheckScanComplete");

            if (network == null) throw new ArgumentNullException(nameof(network));

            // All() is true for an empty device list, so a network that reported no units
            // completes as soon as the command has finished.
            var complete = (network.NetSyncStatus == NetSyncCommandStatus.Completed) &&
                       (network.ScanStatus != NetworkScanStatus.Error) &&
                       network.LiveDevices.Items.All(device => device.IsScanComplete);

            if (complete)
            {
                Log.Trace($"Scan complete for network {network.Address}");

                try
                {
                    // Closing the channel lets the runner exit after the actions still queued. A
                    // second caller gets ChannelClosedException, which is swallowed.
                    network.ScanActionChannel.Writer.Complete();
                }
                catch (ChannelClosedException)
                {

                }

                network.ScanStatus = NetworkScanStatus.Completed;
            }

            Log.Trace("Exited (CheckScanComplete)");
        }

        /// <summary>
        /// Returns the trimmed text after the prefix when the response starts with it, and null
        /// otherwise. ExtractRest("Unit count: 3", "Unit count: ") gives "3". A line that is
        /// exactly the prefix gives "", which still counts as a match.
        /// </summary>
        private string? ExtractRest(string response, string startswith)
        {
            if (response.StartsWith(startswith))
            {
                return (response).Substring(startswith.Length, (response).Length - (startswith.Length)).Trim();
            }
            else
                return null;
        }

        /// <summary>
        /// Converts DynamicData's Optional lookup into null for an address with no entry.
        /// </summary>
        public LiveNetwork LookupLiveNetwork(int networkaddress)
        {
            var network = livenetworks.Lookup(networkaddress);
            if (network.HasValue)
            {
                return network.Value;
            }
            else
                return null;
        }

        /// <summary>
        /// Reads NetVoltage and PartName for one device, awaiting each in turn. It then schedules
        /// the group agent's extra attributes and application addresses on the thread pool without
        /// awaiting them, so callers resume before the device is finished. Both paths end by
        /// marking the device Done and rechecking network completion.
        /// </summary>
        private async Task ScanDeviceData(LiveNetwork network, LiveDevice device)
        {
            Log.Trace("Entered (ScanDeviceData)");

            if (network == null) throw new ArgumentNullException(nameof(network));
            if (device == null) throw new ArgumentNullException(nameof(device));

            device.ScanStage = DeviceScanStage.PartNameReceived;

            var networkaddress = network.Address;
            var deviceaddress = device.Address;
            try
            {
                var response = await CGate.SendGetCommandAsync($"//{projectservice.CurrentProject.Name}/{networkaddress}/p/{deviceaddress}", "NetVoltage", CommandPriority.Immediate);
                // Takes the value of the first returned entry as the device voltage.
                var devicevoltage = response.FirstOrDefault().Value;
                device.NetVoltage = devicevoltage;
                device.ScanStage = DeviceScanStage.NetVoltageReceived;

                response = await CGate.SendGetCommandAsync($"//{projectservice.CurrentProject.Name}/{networkaddress}/p/{deviceaddress}", "PartName", CommandPriority.Immediate);
                var partname = response.FirstOrDefault().Value;

                device.PartName = partname;
                device.ScanStage = DeviceScanStage.PartNameReceived;

                // The rest runs detached. The finally block marks the device complete and rechecks
                // completion even when the agent lookup or its queries throw.
                Scheduler.Schedule(schedulerservice.ThreadPool,
                    async () =>
                    {
                        try
                        {
                            // The agent is chosen by the UnitType the device already holds, which
                            // sync or unravel progress filled in.
                            var groupagent = DeviceRegistry.GetGroupAgents(device.UnitType);
                            var attributesWithValues = await groupagent?.GetExtraAttributesWithValue(projectservice.CurrentProject.Name, networkaddress, deviceaddress);
                            if (attributesWithValues != null)
                            {
                                if (attributesWithValues.Any())
                                {
                                    if (attributesWithValues.ContainsKey("CBusPowerSupplyControl"))
                                    {
                                        // The flag is set only when this attribute is present. A
                                        // value that does not parse as a bool sets it to false.
                                        var isSuccess = bool.TryParse(attributesWithValues["CBusPowerSupplyControl"], out var inbuiltpowersupplyenabled);
                                        device.InbuiltPowerSupplyEnabled = isSuccess ? inbuiltpowersupplyenabled : false;
                                    }
                                }
                            }

                            var applicationsenumerable = await groupagent?.TryCreateApplicationsAndGroupsAsync(projectservice.CurrentProject.Name, networkaddress, deviceaddress);
                            if (applicationsenumerable != null)
                            {
                                // Up to the first four application addresses are copied in order;
                                // any beyond four are ignored.
                                var applications = applicationsenumerable.ToArray();
                                if (applications.Length > 0)
                                {
                                    device.ApplicationAddress1 = applications[0];
                                }

                                if (applications.Length > 1)
                                {
                                    device.ApplicationAddress2 = applications[1];
                                }

                                if (applications.Length > 2)
                                {
                                    device.ApplicationAddress3 = applications[2];
                                }

                                if (applications.Length > 3)
                                {
                                    device.ApplicationAddress4 = applications[3];
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warn($"Exception scanning device {deviceaddress} on network {networkaddress}", e);
                        }
                        finally
                        {
                            device.ScanStage = DeviceScanStage.Done;
                            device.IsScanComplete = true;
                            CheckScanComplete(network);
                        }

                        Trace.WriteLine($"Scan Device Data - Device {device.Address} Complete");
                    });
            }
            catch (Exception e)
            {
                Log.Warn($"Exception scanning device {deviceaddress} on network {networkaddress}", e);
                device.ScanStage = DeviceScanStage.Done;
                device.IsScanComplete = true;
                CheckScanComplete(network);
            }

            Log.Trace("Exited (ScanDeviceData)");
        }

        /// <summary>
        /// Creates applications for the given addresses, skipping 255 and any address the network
        /// already has. A failure is logged and shown through the dialog service when one is
        /// registered.
        /// </summary>
        public async Task TryCreateApplications(int networkaddress, IEnumerable<int> applicationAddresses)
        {
            this.Log.Trace("Entered TryCreateApplications");
            // Select is deferred, so each name is generated while CreateMultipleApplicationsAsync
            // enumerates the sequence, not here.
            var applications = applicationAddresses.Where(
                appaddress => appaddress != 255
                && networkservice.LookupApplication(networkaddress, appaddress) == null)
                .Select(
                    x => new Application()
                    {
                        Address = x,
                        Name = GetUniqueApplicationName(x),
                        Description = string.Empty
                    });

            try
            {
                await this.networkservice.CreateMultipleApplicationsAsync(networkaddress, applications);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                var dialogService = Locator.Current.GetService<IDialogService>();
                await dialogService?.ShowErrorDialogAsync(Networks.Error_FailedApplicationCreation, ex.Message);
            }
            finally
            {
                this.Log.Trace("Exited TryCreateApplications");
            }

            // Uses the formatted default name for the address. If the network already has that
            // name, "(1)" is appended, so "X" becomes "X(1)".
            string GetUniqueApplicationName(int appAddress)
            {
                var applicationname = CBusConstants.GetFormattedApplicationName(appAddress);
                if (networkservice.ApplicationNameExists(networkaddress, applicationname))
                {
                    applicationname += $"(1)";
                }

                return applicationname;
            }
        }

        /// <summary>
        /// Runs from the CurrentProjectClosed subscription made in the constructor.
        /// </summary>
        private void HandleProjectClosed()
        {
            Log.Trace("Entered (HandleProjectClosed)");

            livenetworks.Clear();
            livedalinetworks.Clear();

            Log.Trace("Exited (HandleProjectClosed)");
        }

        #region Lines

        /// <summary>
        /// Returns the text after the first occurrence of prefix, up to the next separator or the
        /// end of data. GetValue("type=", "address=12 type=ABC version=2") gives "ABC". The result
        /// is empty when prefix or data is blank or the prefix is absent.
        /// </summary>
        private string GetValue(string prefix, string data, string separator = " ")
        {
            var unit = string.Empty;
            if (string.IsNullOrWhiteSpace(prefix) || string.IsNullOrWhiteSpace(data))
            {
                return unit;
            }

            var index = data.IndexOf(prefix, StringComparison.InvariantCulture);
            if (index >= 0)
            {
                string temp = data.Substring(index + prefix.Length);
                int spaceIndex = temp.IndexOf(separator, StringComparison.InvariantCulture);
                // A missing separator means the value runs to the end. "catalog=C" at the end of a
                // line gives "C".
                spaceIndex = spaceIndex == -1 ? temp.Length : spaceIndex;
                unit = temp.Substring(0, spaceIndex);
            }

            return unit;
        }

        /// <summary>
        /// Each Start…Scan wrapper only picks the extract type passed to
        /// StartDaliNetworkScanExtractType, which does the shared work.
        /// </summary>
        public async Task StartDaliNetworkReadOnlyScan(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace("Entered (StartDaliNetworkReadOnlyScan)");
            await this.StartDaliNetworkScanExtractType(networkaddress, deviceaddress, linenumber, DaliConstants.DaliExtractType.READ_ONLY);
            Log.Trace("Exited (StartDaliNetworkReadOnlyScan)");
        }

        /// <summary>
        /// Extracts both lines of the gateway in one FULL job started from this line. The other
        /// line is then only read from the session, without a second extraction, and given this
        /// line's final statuses.
        /// </summary>
        public async Task StartDaliNetworkFullScan(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace("Entered (StartDaliNetworkFullScan)");

            // Clear errors from controller unit if they exist
            var otherlinenumber = DaliConstants.ToOtherDaliLine(linenumber);
            // When the other line is already cached it is shown as in progress while this line's
            // job runs.
            var otherlivedalinetwork = LookupLiveDaliNetwork(networkaddress, deviceaddress, otherlinenumber);
            if (otherlivedalinetwork != null)
            {
                otherlivedalinetwork.ErrorMessage = string.Empty;
                otherlivedalinetwork.ErrorCode = 0;
                otherlivedalinetwork.ScanStatus = NetworkScanStatus.InProgress;
                otherlivedalinetwork.DaliQuickScanStatus = DaliQuickScanCommandStatus.Started;
            }

            // DaliLine.BOTH makes one job extract both lines. The next call sets up the other
            // line's runner and loads its devices from the session with loadDbSession true, but
            // with no extract type.
            await this.StartDaliNetworkScanExtractType(networkaddress, deviceaddress, linenumber, DaliConstants.DaliExtractType.FULL, DaliConstants.DaliLine.BOTH);
            await this.StartDaliNetworkAlreadyExtractedScan(networkaddress, deviceaddress, otherlinenumber);

            // Looked up again, because the already-extracted scan creates the other line's entry
            // when it did not exist before.
            otherlivedalinetwork = LookupLiveDaliNetwork(networkaddress, deviceaddress, otherlinenumber);
            var livedalinetwork = LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);

            if (livedalinetwork != null && otherlivedalinetwork != null)
            {
                // The other line ran no job of its own, so its status fields are copied from this
                // line. Without this it would stay at Started and never complete.
                otherlivedalinetwork.FullScanSuccess = livedalinetwork.FullScanSuccess;
                otherlivedalinetwork.ScanStatus = livedalinetwork.ScanStatus;
                otherlivedalinetwork.DaliQuickScanStatus = livedalinetwork.DaliQuickScanStatus;
                otherlivedalinetwork.ErrorMessage = livedalinetwork.ErrorMessage;
                otherlivedalinetwork.ErrorCode = livedalinetwork.ErrorCode;
            }

            Log.Trace("Exited (StartDaliNetworkFullScan)");
        }

        public async Task StartDaliNetworkRescanFaultScan(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace("Entered (StartDaliNetworkRescanFaultScan)");
            await this.StartDaliNetworkScanExtractType(networkaddress, deviceaddress, linenumber, DaliConstants.DaliExtractType.RESCAN_FAULT);
            Log.Trace("Exited (StartDaliNetworkRescanFaultScan)");
        }

        public async Task StartDaliNetworkCondQuickScan(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace("Entered (StartDaliNetworkCondQuickScan)");
            await this.StartDaliNetworkScanExtractType(networkaddress, deviceaddress, linenumber, DaliConstants.DaliExtractType.COND_QUICK);
            Log.Trace("Exited (StartDaliNetworkCondQuickScan)");
        }

        public async Task StartDaliNetworkCondExtendedScan(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace("Entered (StartDaliNetworkCondExtendedScan)");
            await this.StartDaliNetworkScanExtractType(networkaddress, deviceaddress, linenumber, DaliConstants.DaliExtractType.COND_EXTENDED);
            Log.Trace("Exited (StartDaliNetworkCondExtendedScan)");
        }

        public async Task StartDaliNetworkRetrieveReconcileScan(int networkaddress, int deviceaddress, int linenumber, int ecgShortAddress)
        {
            Log.Trace("Entered (StartDaliNetworkRetrieveReconcileScan)");
            await this.StartDaliNetworkScanExtractType(networkaddress, deviceaddress, linenumber, DaliConstants.DaliExtractType.RETRIEVE_RECONCILE, ecgShortAddress: ecgShortAddress);
            Log.Trace("Exited (StartDaliNetworkRetrieveReconcileScan)");
        }

        public async Task StartDaliNetworkRefreshStatusInfoScan(int networkaddress, int deviceaddress, int linenumber, int ecgShortAddress)
        {
            Log.Trace("Entered (StartDaliNetworkRefreshStatusInfoScan)");
            await this.StartDaliNetworkScanExtractType(networkaddress, deviceaddress, linenumber, DaliConstants.DaliExtractType.REFRESH_STATUS_INFO, ecgShortAddress: ecgShortAddress);
            Log.Trace("Exited (StartDaliNetworkRefreshStatusInfoScan)");
        }

        public async Task StartDaliNetworkAlreadyExtractedScan(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace("Entered (StartDaliNetworkAlreadyExtractedScan)");
            // A null extract type skips the extraction job and status reset. Only the session is
            // prepared, loading from the database, and the devices are read from it.
            await this.StartDaliNetworkScanExtractType(networkaddress, deviceaddress, linenumber, null, null, true);
            Log.Trace("Exited (StartDaliNetworkAlreadyExtractedScan)");
        }

        /// <summary>
        /// Makes sure a DALI session exists for the gateway. It lists sessions, creates the session
        /// when missing and allowed, and optionally loads it from the database. Each step runs even
        /// after an earlier one fails. Every CommandException is logged. The result is true if any
        /// step saw server code 207 or a CommandCancelledException.
        /// </summary>
        public async Task<bool> TryCreateLoadDaliSession(int networkaddress, int deviceaddress, bool createMissingSession = true, bool loadDbSession = true)
        {
            Log.Trace("Entered (TryCreateLoadDaliSession)");
            try
            {
                var userstopped = false;
                var projectname = this.projectservice.CurrentProject.Name;
                var sessionid = this.CGate.GenerateDaliSessionName(projectname, networkaddress, deviceaddress, false);
                var sessionExists = false;
                try
                {
                    var sessions = await this.CGate.SendDaliSessionListCommandAsync(CommandPriority.Immediate);
                    // The session name is compared for exact equality against the listed session
                    // names.
                    sessionExists = sessions.FirstOrDefault(x => x == sessionid) != null;
                }
                catch (CommandException ex)
                {
                    this.Log.Warn(ex);
                    if (ex.ServerCode == 207)
                    {
                        userstopped = true;
                    }
                }
                catch (CommandCancelledException)
                {
                    userstopped = true;
                }

                // When the list call failed, sessionExists is still false, so a create is
                // attempted anyway.
                if (!sessionExists && createMissingSession)
                {
                    try
                    {
                        await this.CGate.SendDaliCreateSessionCommandAsync(sessionid, CommandPriority.Immediate);
                    }
                    catch (CommandException ex)
                    {
                        this.Log.Warn(ex);
                        if (ex.ServerCode == 207)
                        {
                            userstopped = true;
                        }
                    }
                    catch (CommandCancelledException)
                    {
                        userstopped = true;
                    }
                }

                //Attempt to load from dB session as a fail safe
                if (loadDbSession)
                {
                    this.Log.Trace("Attempt load db dali session (TryCreateLoadDaliSession)");
                    try
                    {
                        var devicepath = $"//{projectname}/{networkaddress}/p/{deviceaddress}";
                        await this.CGate.SendDaliSessionLoadCommandAsync(sessionid, devicepath, CommandPriority.Critical);
                    }
                    catch (CommandException ex)
                    {
                        this.Log.Warn(ex);
                        if (ex.ServerCode == 207)
                        {
                            userstopped = true;
                        }
                    }
                    catch (CommandCancelledException)
                    {
                        userstopped = true;
                    }
                }

                return userstopped;
            }
            finally
            {
                this.Log.Trace("Exited (TryCreateLoadDaliSession)");
            }

        }

        /// <summary>
        /// Shared body of every DALI line scan. It creates or reuses the line's entry, starts its
        /// action runner, prepares the session, runs an extraction job when an extract type is
        /// given, reads all devices from the session, then settles the status. Progress lines are
        /// queued on the line's channel and handled by OnDaliExtractProgress.
        /// </summary>
        private async Task StartDaliNetworkScanExtractType(int networkaddress, int deviceaddress, int linenumber, DaliConstants.DaliExtractType? extracttype = null, DaliConstants.DaliLine? extractline = null, bool loadDbSession = false, int? ecgShortAddress = null)
        {
            Log.Trace("Entered (StartDaliNetworkScanExtractType)");

            Log.Trace($"Args: ({networkaddress}/{deviceaddress}/{linenumber} [{extracttype}:{extractline}] loadDb:{loadDbSession})");

            var livedalinetwork = LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);
            if (livedalinetwork == null)
            {
                // A new entry gets a default gateway name and line name. The session id comes from
                // the same generator TryCreateLoadDaliSession uses, so both refer to one session.
                livedalinetwork = new LiveDaliNetwork
                {
                    GatewayName = $"Gateway {networkaddress}/{deviceaddress}",
                    Name = string.Format(Explorer.Explorer_DaliLine, deviceaddress, DaliConstants.ToLineChar(linenumber)),
                    NetworkAddress = networkaddress,
                    Address = deviceaddress,
                    LineNumber = linenumber,
                    DaliSessionId = this.CGate.GenerateDaliSessionName(this.projectservice.CurrentProject.Name, networkaddress, deviceaddress, false),
                };

                this.livedalinetworks.AddOrUpdate(livedalinetwork);
            }

            // Status is reset only when a job will run. An already-extracted read leaves the
            // earlier status in place.
            if (extracttype != null)
            {
                livedalinetwork.ErrorMessage = string.Empty;
                livedalinetwork.ErrorCode = 0;
                livedalinetwork.ScanStatus = NetworkScanStatus.InProgress;
                livedalinetwork.DaliQuickScanStatus = DaliQuickScanCommandStatus.Started;
            }

            // Devices are always cleared before reading. TryAddOrReplaceAllDaliLiveNetworkDevices
            // only adds or replaces, so without this, devices gone from the line would stay
            // listed.
            livedalinetwork.ClearDevices();
            livedalinetwork.DeviceCount = 0;

            // A new channel and runner for each scan, as in StartNetworkScan.
            livedalinetwork.ScanActionChannel = System.Threading.Channels.Channel.CreateUnbounded<Func<Task>>();

            livedalinetwork.ScanTaskDisposable = Scheduler.Schedule(this.schedulerservice.ThreadPool, async () => await this.ScanRunnerDaliAsync(livedalinetwork));

            var callback = new CommandProgressEventHandler((source, args) =>
            {
                livedalinetwork.ScanActionChannel.Writer.TryWrite(() =>
                {
                    this.OnDaliExtractProgress(networkaddress, deviceaddress, linenumber, args);
                    return Task.CompletedTask;
                });
            });

            var commandid = this.CGate.Connection.NextCommandId;
            livedalinetwork.ExtractCommandId = commandid;

            // A stop seen while preparing the session is carried forward, so the line ends with
            // status None.
            var userstopped = await this.TryCreateLoadDaliSession(networkaddress, deviceaddress, true, loadDbSession);

            if (extracttype != null)
            {
                if (extracttype == DaliConstants.DaliExtractType.FULL)
                {
                    // Set false before the job so a failed or stopped FULL run never reports
                    // success.
                    livedalinetwork.FullScanSuccess = false;
                }

                try
                {
                    // An explicit line overrides the one derived from the line number. The full
                    // scan passes BOTH here.
                    var linetoextract = extractline ?? DaliConstants.ToDaliLineEnum(linenumber);
                    string extractLineFriendlyName;
                    if (linetoextract == DaliConstants.DaliLine.BOTH)
                    {
                        extractLineFriendlyName = (livedalinetwork.GatewayName ?? "Full Gateway") + " [BOTH Lines]";
                    }
                    else
                    {
                        extractLineFriendlyName = livedalinetwork.Name ?? linetoextract.ToString();
                    }

                    var extractJob = this.deploymentqueueservice.CreateExtractDaliLineJob(projectservice.CurrentProject.Name, networkaddress, deviceaddress, linenumber, callback, extracttype.Value, linetoextract, ecgShortAddress, null, commandid, extractLineFriendlyName);

                    // The job is added on the dispatcher scheduler, and this waits for that
                    // scheduled call. The job's own completion is awaited on the next line.
                    await Observable.Start(async () => await this.deploymentqueueservice.AddJobAsync(extractJob), this.schedulerservice.Dispatcher).Take(1);

                    // Progress for the job comes through the callback while this await is pending.
                    await extractJob.Completion;

                }
                catch (CommandException sex)
                {
                    if (sex.ServerCode == 207)
                    {
                        userstopped = true;
                    }

                    livedalinetwork.ErrorMessage = sex.ServerMessage;
                    livedalinetwork.ErrorCode = sex.ServerCode;
                    livedalinetwork.ScanStatus = NetworkScanStatus.Error;
                }
                catch (CommandCancelledException)
                {
                    userstopped = true;
                }

                if (!userstopped && extracttype == DaliConstants.DaliExtractType.FULL)
                {
                    // Success means the job ended without a recorded error. A stopped run leaves
                    // it false.
                    livedalinetwork.FullScanSuccess = livedalinetwork.ScanStatus != NetworkScanStatus.Error;
                }
            }

            // Runs after success, error and stop alike, and is not throttled, so the line always
            // ends with one full read of the session.
            await this.TryAddOrReplaceAllDaliLiveNetworkDevices(livedalinetwork);

            if (extracttype != null)
            {
                // Must come before CheckDaliScanComplete, which requires Completed.
                livedalinetwork.DaliQuickScanStatus = DaliQuickScanCommandStatus.Completed;
            }
            

            if (userstopped)
                livedalinetwork.ScanStatus = NetworkScanStatus.None;
            else
                this.CheckDaliScanComplete(livedalinetwork);

            Log.Trace("Exited (StartDaliNetworkScanExtractType)");

        }

        /// <summary>
        /// Skips a device refresh for a line if the last accepted one started within
        /// ThrottleDelayMs. With the last run at t, a call at t+300 ms is dropped and a call at
        /// t+600 ms runs. The time is stored before the refresh runs, so the window is counted from
        /// when a refresh starts.
        /// </summary>
        public async Task ThrottledTryAddOrReplaceAllDaliLiveNetworkDevices(LiveDaliNetwork liveDaliNetwork)
        {
            Log.Trace("Entered (ThrottledTryAddOrReplaceAllDaliLiveNetworkDevices)");
            bool canExecute = true;
            var key = (liveDaliNetwork.NetworkAddress, liveDaliNetwork.Address, liveDaliNetwork.LineNumber);
            var now = DateTime.UtcNow;
            if (ThrottleDaliRefresh.TryGetValue(key, out DateTime lastRunTime))
            {
                var timeDiff = now - lastRunTime;
                canExecute = timeDiff > ThrottleDelayMs;
            }

            if (canExecute)
            {
                ThrottleDaliRefresh[key] = now;
                await this.TryAddOrReplaceAllDaliLiveNetworkDevices(liveDaliNetwork);
            }
            else
            {
                Log.Info("Rejected Execute (ThrottledTryAddOrReplaceAllDaliLiveNetworkDevices)");
            }

            Log.Trace("Exited (ThrottledTryAddOrReplaceAllDaliLiveNetworkDevices)");
        }

        /// <summary>
        /// Reads the line's devices, reconciled short addresses, used object ids, object properties
        /// and lighting applications from the session. It then adds or replaces one LiveDaliDevice
        /// per device, already marked complete. Devices no longer on the line are not removed here.
        /// </summary>
        public async Task TryAddOrReplaceAllDaliLiveNetworkDevices(LiveDaliNetwork liveDaliNetwork)
        {
            Log.Trace("Entered (TryAddOrReplaceAllDaliLiveNetworkDevices)");

            var linenumber = liveDaliNetwork.LineNumber;
            var sessionid = liveDaliNetwork.DaliSessionId;

            // Both helpers return empty collections on failure, so a failed read adds no devices.
            var dalidevices = await this.TryGetDaliNetworkDevices(sessionid, linenumber);
            var reconciledSet = await this.TryGetDaliReconciledShortAddresses(sessionid, linenumber);
            int objectId;
            if (dalidevices != null)
            {
                var deviceUsedArray = await this.TryGetDaliNetworkDeviceUsedArray(sessionid, linenumber);
                var objectPropertie = await this.TryGetDaliNetworkDeviceObjectProperties(sessionid, linenumber);
                var lightingApplications = await this.TryGetDaliNetworkDeviceLightingApplications(sessionid, linenumber);

                foreach (var dalidevicedata in dalidevices)
                {
                    try
                    {
                        LiveDaliDevice dalidevice;
                        if (dalidevicedata.ObjectId != null)
                        {
                            // A device with an object id is matched to its used flag, its
                            // properties entry (the list is indexed by object id) and its
                            // reconciled state, by short address.
                            objectId = dalidevicedata.ObjectId.GetValueOrDefault();
                            var deviceused = deviceUsedArray.Contains(objectId);
                            var node = objectPropertie[objectId];
                            bool isreconciled = reconciledSet.Contains(dalidevicedata.ShortAddress);
                            dalidevice = new LiveDaliDevice(dalidevicedata, isreconciled, deviceused, node, lightingApplications);
                        }
                        else
                        {
                            Log.Info($"{nameof(TryAddOrReplaceAllDaliLiveNetworkDevices)} found Unassigned live device @ {dalidevicedata.ShortAddress}");
                            // A device without an object id is added as unassigned: not
                            // reconciled, with no used flag and no properties.
                            dalidevice = new LiveDaliDevice(dalidevicedata, false, null, null, lightingApplications);
                        }

                        dalidevice.IsScanComplete = true;
                        dalidevice.ScanStage = DeviceScanStage.Done;
                        liveDaliNetwork.AddOrReplaceDevice(dalidevice);
                    }
                    catch (Exception ex)
                    {
                        // A failure building one device is logged, and only that device is
                        // skipped.
                        Log.Error(ex);
                    }
                }
            }

            Log.Trace("Exited (TryAddOrReplaceAllDaliLiveNetworkDevices)");
        }

        /// <summary>
        ///  Execute an SendDaliMultiGetCommandAsync to get list of reconciled short addresses.
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="linenumber"></param>
        /// <returns></returns>
        private async Task<ISet<int>> TryGetDaliReconciledShortAddresses(string sessionid, int linenumber)
        {
            IList<string> daliShortAddressList = null;

            try
            {
                string address = $"/catalog/line[{linenumber + 1}]/device[*]/channels[@reconciled = 1 and @shortAddress > -1]/shortAddress";

                daliShortAddressList = await this.CGate.SendDaliMultiGetCommandAsync(sessionid, address, CommandPriority.Immediate);
            }
            catch (CommandException ex)
            {
                Log.Error(ex, "TryGetDaliReconciledShortAddresses failed to acquire reconciled list");
            }

            var reconciledShortAddresses = new HashSet<int>();

            if (daliShortAddressList != null)
            {
                foreach (var stringShortAddress in daliShortAddressList)
                {
                    // Values that are not integers are skipped rather than failing the whole set.
                    if (int.TryParse(stringShortAddress, out int intShortAddress))
                    {
                        reconciledShortAddresses.Add(intShortAddress);
                    }
                }
            }

            return reconciledShortAddresses;
        }

        /// <summary>
        ///  Execute an SendDaliMultiGetCommandAsync to get list of all dali network devices.
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="linenumber"></param>
        /// <returns></returns>
        private async Task<IList<DaliEcgResponse>> TryGetDaliNetworkDevices(string sessionid, int linenumber)
        {
            var dalidevices = new List<DaliEcgResponse>();

            try
            {
                // Only ECGs with isKnown=1 are returned, on the same linenumber + 1 line index.
                string address = $"/cdg/line[{linenumber + 1}]/ecg[isKnown=1]";

                var jsonList = await this.CGate.SendDaliMultiGetCommandAsync(sessionid, address, CommandPriority.Immediate);
                foreach (var json in jsonList)
                {
                    try
                    {
                        // A reply that fails to deserialize is logged and skipped, and the other
                        // devices are still kept.
                        dalidevices.Add(DaliJsonConvert.DeserializeObject<DaliEcgResponse>(json));
                    }
                    catch (JsonException ex)
                    {
                        Log.Error(ex, "TryGetDaliNetworkDevices failed to deserialize the response " + json);
                    }
                }
            }
            catch (CommandException ex)
            {
                Log.Error(ex, "TryGetDaliNetworkDevices failed to acquire dali network devices");
            }

            return dalidevices;
        }

        /// <summary>
        ///  Execute an SendDaliGetCommandAsync to get list of all dali network device used array.
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="linenumber"></param>
        /// <returns></returns>
        private async Task<ISet<int>> TryGetDaliNetworkDeviceUsedArray(string sessionid, int linenumber)
        {
            var deviceUsedArray = new HashSet<int>();

            try
            {
                string address = $"cdg/extParams/proxy/line[{linenumber + 1}]/usedDevices/members";
                var json = await this.CGate.SendDaliGetCommandAsync(sessionid, address, CommandPriority.Immediate);
                // On any failure the empty set from above is returned, so every device reads as
                // not used.
                deviceUsedArray = DaliJsonConvert.DeserializeObject<HashSet<int>>(json);
            }
            catch (CommandException ex)
            {
                Log.Error(ex, "TryGetDaliNetworkDeviceUsedArray failed to acquire dali network device used array");
            }
            catch (JsonException ex)
            {
                Log.Error(ex, "TryGetDaliNetworkDeviceUsedArray failed to deserialize the response");
            }

            return deviceUsedArray;
        }

        /// <summary>
        ///  Execute an SendDaliGetCommandAsync to get list of all dali network device object properties.
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="linenumber"></param>
        /// <returns></returns>
        private async Task<IList<DaliLineObjectPropertyResponse>> TryGetDaliNetworkDeviceObjectProperties(string sessionid, int linenumber)
        {
            var deviceObjectProperties = new List<DaliLineObjectPropertyResponse>();
            try
            {
                string address = $"cdg/extParams/proxy/line[{linenumber + 1}]/objectProperties";
                var jsonList = await this.CGate.SendDaliMultiGetCommandAsync(sessionid, address, CommandPriority.Immediate);
                foreach (var json in jsonList)
                {
                    // A JsonException here ends the loop. Entries already deserialized are kept
                    // and returned.
                    deviceObjectProperties.Add(DaliJsonConvert.DeserializeObject<DaliLineObjectPropertyResponse>(json));
                }
            }
            catch (CommandException ex)
            {
                Log.Error(ex, "TryGetDaliNetworkDeviceObjectProperties failed to acquire dali network device object properties");
            }
            catch (JsonException ex)
            {
                Log.Error(ex, "TryGetDaliNetworkDeviceObjectProperties failed to deserialize the response");
            }

            return deviceObjectProperties;
        }

        /// <summary>
        /// Reads the lighting applications of the gateway.
        /// Resp: 
        /// {
        ///   "App1": 255,
        ///   "App2": 255,
        ///   "App3": 255,
        ///   "App4": 255
        /// }
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="linenumber"></param>
        /// <returns></returns>
        private async Task<IList<int>> TryGetDaliNetworkDeviceLightingApplications(string sessionid, int linenumber)
        {
            // Default is 255 for all
            var lightingApplications = new List<int> { 255, 255, 255, 255 };
            // On any failure, or a null result, the four defaults of 255 are returned.
            try
            {
                string address = "cdg/extParams/proxy/lightingApplications";

                var json = await this.CGate.SendDaliGetCommandAsync(sessionid, address, CommandPriority.Immediate);
                var data = DaliJsonConvert.DeserializeObject<LightingApplicationsResponse>(json);
                if (data != null)
                {
                    lightingApplications[0] = data.App1;
                    lightingApplications[1] = data.App2;
                    lightingApplications[2] = data.App3;
                    lightingApplications[3] = data.App4;
                }
            }
            catch (CommandException ex)
            {
                Log.Error(ex, "TryGetDaliNetworkDeviceLightingApplications failed to acquire dali network lighting applications");
            }
            catch (JsonException ex)
            {
                Log.Error(ex, "TryGetDaliNetworkDeviceLightingApplications failed to deserialize the response");
            }

            return lightingApplications;
        }

        /// <summary>
        /// Stops a DALI line scan in the same order as StopNetworkScan. The status fields are set
        /// first so queued actions are ignored, then the channel is completed and the extract
        /// command is cancelled locally and stopped by id. Throws InvalidOperationException when
        /// the line has no entry.
        /// </summary>
        public async Task StopDaliNetworkScan(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace("Entered (StopDaliNetworkScan)");

            var livedalinetwork = LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);

            if (livedalinetwork == null)
                throw new InvalidOperationException("LiveNetwork not found");

            livedalinetwork.DaliQuickScanStatus = DaliQuickScanCommandStatus.Completed;
            livedalinetwork.ScanStatus = NetworkScanStatus.None;

            try
            {
                livedalinetwork.ScanActionChannel.Writer.Complete();
            }
            catch (ChannelClosedException)
            {
            }

            CGate.Connection.CancelCommand(livedalinetwork.ExtractCommandId);
            await CGate.SendStopCommandAsync(livedalinetwork.ExtractCommandId, CommandPriority.Critical);

            Log.Trace("Exited (StopDaliNetworkScan)");
        }

        /// <summary>
        /// Handles one extraction progress line on the DALI runner. A "120-progress:" line sets the
        /// scan stage from the text after ", plan: ". "200 OK" means Completed. Text after "125-"
        /// is only logged. Every other line is ignored. Each new stage short of Completed queues a
        /// throttled device refresh.
        /// </summary>
        private void OnDaliExtractProgress(int networkaddress, int deviceaddress, int linenumber, CGateCommandProgressEventArgs args)
        {
            Log.Trace("Entered (OnDaliExtractProgress)");

            if (args == null) throw new ArgumentNullException(nameof(args));

            var livenetwork = LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);
            // Lines after a stop, an error or the removal of the line are ignored.
            if (livenetwork == null ||
                livenetwork.ScanStatus != NetworkScanStatus.InProgress)
            {
                return;
            }

            var daliCommandStatus = livenetwork.DaliQuickScanStatus;
            if (args.Response.Contains("120-progress:"))
            {
                var index = args.Response.IndexOf(", plan: ");
                if (index < 0)
                {
                    this.Log.Warn("OnDaliExtractProgress unexpected line information " + args.Response);
                    return;
                }

                var sessionStage = args.Response.Substring(index + ", plan: ".Length, args.Response.Length - (index + ", plan: ".Length)).Trim();
                // The plan name is parsed case-insensitively, so ", plan: completed" gives
                // Completed. An unknown name is logged and the line is ignored.
                if (Enum.TryParse(typeof(DaliQuickScanCommandStatus), sessionStage, true, out var type) &&
                    type is DaliQuickScanCommandStatus stage)
                {
                    daliCommandStatus = stage;
                }
                else
                {
                    this.Log.Warn("OnDaliExtractProgress unexpected line plan type " + args.Response);
                    return;
                }
            }
            else if (args.Response.Contains("200 OK"))
            {
                daliCommandStatus = DaliQuickScanCommandStatus.Completed;
            }
            else
            {
                // Can be replaced with a disconnect event from CGate
                var index = args.Response.IndexOf("125-");
                if (index < 0)
                {
                    return;
                }

                var debugInfo = args.Response.Substring(index + "125-".Length, args.Response.Length - (index + "125-".Length)).Trim();
                this.Log.Info("OnDaliExtractProgress debug info " + debugInfo);
                return;
            }

            // The stage is stored before the check below, so CheckDaliScanComplete at the end of
            // the scan sees Completed.
            livenetwork.DaliQuickScanStatus = daliCommandStatus;

            // No refresh is queued on completion, because StartDaliNetworkScanExtractType reads
            // all devices once its job finishes.
            if (daliCommandStatus == DaliQuickScanCommandStatus.Completed)
            {
                this.Log.Info("OnDaliExtractProgress DaliQuickScanCommandStatus.Completed");
                return;
            }

            // The refresh runs after this action on the same runner. Throttling drops refreshes
            // that follow within 500 ms of the last one.
            livenetwork.ScanActionChannel.Writer.TryWrite(async () =>
            {
                await this.ThrottledTryAddOrReplaceAllDaliLiveNetworkDevices(livenetwork);
            });
            
            Log.Trace("Exited (OnDaliExtractProgress)");
        }

        /// <summary>
        /// Same single-consumer loop as ScanRunnerAsync, but for a DALI line's channel.
        /// </summary>
        private async Task ScanRunnerDaliAsync(LiveDaliNetwork livedalinetwork)
        {
            Log.Trace("Entered (ScanRunnerAsync)");

            if (livedalinetwork == null)
                throw new ArgumentNullException(nameof(livedalinetwork));

            while (true)
            {
                Func<Task> action;

                try
                {
                    action = await livedalinetwork.ScanActionChannel.Reader.ReadAsync();
                }
                catch (ChannelClosedException)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                try
                {
                    await action();
                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                }
            }


            Log.Trace("Exited (ScanRunnerAsync)");
        }

        /// <summary>
        /// Same rules as CheckScanComplete, with the DALI quick scan status standing in for the
        /// sync command status.
        /// </summary>
        private void CheckDaliScanComplete(LiveDaliNetwork network)
        {
            Log.Trace("Entered (CheckDaliScanComplete");

            if (network == null) throw new ArgumentNullException(nameof(network));

            // Devices read from the session are already marked complete, so in practice this
            // depends on the status and on whether an error was recorded.
            var complete = network.DaliQuickScanStatus == DaliQuickScanCommandStatus.Completed &&
                           network.ScanStatus != NetworkScanStatus.Error &&
                           network.LiveDaliDevices.Items.All(device => device.IsScanComplete);

            if (complete)
            {
                Log.Trace($"Scan complete for dali network {network.Address}");

                try
                {
                    network.ScanActionChannel.Writer.Complete();
                }
                catch (ChannelClosedException)
                {

                }

                network.ScanStatus = NetworkScanStatus.Completed;
            }

            Log.Trace("Exited (CheckDaliScanComplete)");
        }

        /// <summary>
        /// The gateway's live DALI network, whichever line it was made for (the lowest line
        /// first); null when the gateway has none.
        /// </summary>
        public LiveDaliNetwork LookupLiveDaliNetwork(int networkaddress, int deviceaddress)
        {
            return livedalinetworks.Items
                .Where(x => x.NetworkAddress == networkaddress && x.Address == deviceaddress)
                .OrderBy(x => x.LineNumber)
                .FirstOrDefault();
        }

        /// <summary>
        /// Key lookup for one line; returns null when the line has no entry.
        /// </summary>
        public LiveDaliNetwork LookupLiveDaliNetwork(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace("Entered LookupLiveDaliNetwork");

            var daliNetwork = livedalinetworks.Lookup((networkaddress, deviceaddress, linenumber));
            try
            {
                if (daliNetwork.HasValue)
                {
                    return daliNetwork.Value;
                }

                return null;
            }
            finally
            {
                Log.Trace("Exited LookupLiveDaliNetwork");
            }
        }

        /// <summary>
        /// Clears the line's devices, then removes its entry. A missing line is a no-op apart from
        /// logging.
        /// </summary>
        public void ClearDaliNetwork(int networkaddress, int deviceaddress, int linenumber)
        {
            Log.Trace("Entered (ClearDaliNetwork)");

            var dalinetwork = LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);

            if (dalinetwork != null)
                dalinetwork.ClearDevices();

            livedalinetworks.RemoveKey((networkaddress, deviceaddress, linenumber));

            Log.Trace("Exited (ClearDaliNetwork)");
        }

        public void ClearAllDaliLines(int networkaddress, int? unitaddress = null)
        {
            Log.Trace("Entered (ClearAllDaliLines)");

            // With unitaddress null, every gateway line on the network is selected. ToList
            // snapshots the matches, because ClearDaliNetwork removes entries from the cache being
            // read.
            var livedalinetworksTemp = livedalinetworks.Items.Where(x => x.NetworkAddress == networkaddress && (unitaddress == null || x.Address == unitaddress)).ToList();
            foreach (var livedalinetwork in livedalinetworksTemp)
            {
                ClearDaliNetwork(livedalinetwork.NetworkAddress, livedalinetwork.Address, livedalinetwork.LineNumber);
            }

            Log.Trace("Exited (ClearAllDaliLines)");
        }

        public async Task TryClearDaliLinesAndSession(int networkaddress, int deviceaddress)
        {
            Log.Trace("Entered (TryClearDaliLinesAndSession)");
            try
            {
                for (int linenum = 0; linenum < 2; linenum++)
                {
                    this.ClearDaliNetwork(networkaddress, deviceaddress, linenum);
                }

                try
                {
                    this.CheckCGateConnection();
                    //End the session on CGate side
                    var sessionid = CGate.GenerateDaliSessionName((projectservice.CurrentProject.Name), networkaddress, deviceaddress, true);
                    await CGate.SendDaliSessionEndCommandAsync(sessionid, CommandPriority.Critical);
                }
                catch (ConnectionException cex)
                {
                    Log.Error(cex, "connection missing");
                }
                catch (CommandException ex)
                {
                    Log.Trace(ex, "existing session not found");
                }
            }
            finally
            {
                Log.Trace("Exited (TryClearDaliLinesAndSession)");
            }
        }

        /// <summary>
        /// Asks CGate for the project's DALI gateways and makes sure every line each one reports
        /// has a cache entry. Exceptions from the connection check or the list command are not
        /// caught here.
        /// </summary>
        public async Task AddOrUpdateDaliLinesFromGatewayList()
        {
            Log.Trace("Entered (AddOrUpdateDaliLinesFromGatewayList)");

            try
            {
                this.CheckCGateConnection();
                var daligateways = await CGate.SendDaliGatewayListCommandAsync("//" + projectservice.CurrentProject.Name, CommandPriority.Critical);

                // A null or empty list adds nothing.
                if (daligateways?.Count > 0)
                {
                    Log.Trace($"Found ({nameof(AddOrUpdateDaliLinesFromGatewayList)}) Count: {daligateways?.Count}");
                    foreach (var daligateway in daligateways)
                    {
                        CreateDaliLines(daligateway.Name, daligateway.NetworkNumber, daligateway.UnitAddress, daligateway.Lines);
                    }
                }
            }

            finally
            {
                Log.Trace("Exited (AddOrUpdateDaliLinesFromGatewayList)");
            }
        }

        /// <summary>
        /// Adds an entry for each line index from 0 up to the number of line names. Lines already
        /// cached are left unchanged, including their names. A null name falls back to the
        /// formatted default for that line.
        /// </summary>
        public void CreateDaliLines(string name, int networkaddress, int deviceaddress, string[] linenames)
        {
            Log.Trace("Entered CreateDaliLines");
            for (var linenum = 0; linenum < linenames.Length; linenum++)
            {
                var livedalinetwork = LookupLiveDaliNetwork(networkaddress, deviceaddress, linenum);
                if (livedalinetwork == null)
                {
                    livedalinetwork = new LiveDaliNetwork();

                    livedalinetwork.NetworkAddress = networkaddress;
                    livedalinetwork.Address = deviceaddress;
                    livedalinetwork.LineNumber = linenum;
                    livedalinetwork.GatewayName = name ?? $"Gateway {networkaddress}/{deviceaddress}";
                    livedalinetwork.Name = (linenames != null && linenames.Length > linenum && linenames[linenum] != null) ? linenames[linenum] : string.Format(Explorer.Explorer_DaliLine, deviceaddress, DaliConstants.ToLineChar(linenum));
                    // Uses the same session name generator as StartDaliNetworkScanExtractType, so
                    // a later scan of this line reuses its session.
                    livedalinetwork.DaliSessionId = CGate.GenerateDaliSessionName(this.projectservice.CurrentProject.Name, networkaddress, deviceaddress, false);

                    livedalinetworks.AddOrUpdate(livedalinetwork);
                }
            }
            Log.Trace("Exited CreateDaliLines");
        }

        #endregion

    }
}
