/*
 * Works out which applications, groups and levels the editor's rows refer to but the current
 * network's cached model lacks, asks the user to confirm, and creates them through the network
 * service. NetworkAddress and UnitAddress are kept up to date by the observables passed to the
 * constructor, and every lookup resolves the network from NetworkAddress at call time. Each Get
 * method takes a snapshot of the cache, subtracts existing addresses from required ones with
 * Except, and returns its result keyed by application, then group, with empty entries pruned. That
 * result has the shape the matching Try method accepts. The Try methods share one semaphore, so
 * only one creation runs at a time, and confirmation dialogs are gated by a second semaphore.
 */
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Dali;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Classes;

/// <summary>
/// Holds no cache of its own; every result comes from the network service's live model at the
/// moment of the call.
/// </summary>
public class DaliMissingHelper
{
    /// <summary>
    /// Admits one confirmation dialog at a time. It is only tried with a zero timeout, so a second
    /// request is turned away instead of queued.
    /// </summary>
    private readonly SemaphoreSlim dialogSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Shared by TryCreateApplications, TryCreateGroups and TryCreateLevels, so at most one of the
    /// three runs at once. A caller that overlaps gets false rather than waiting.
    /// </summary>
    private readonly SemaphoreSlim createSemaphore = new SemaphoreSlim(1, 1);

    private readonly INetworkService networkService;
    private readonly IDialogService dialogService;
    private readonly ISchedulerService schedulerService;
    private NLog.Logger _logger;


    /// <summary>
    /// Services are resolved from the Splat locator. Each subscription copies the latest emitted
    /// value into its property, so both addresses read 0 until their observable first emits.
    /// </summary>
    public DaliMissingHelper(IObservable<int> networkAddressObservable, IObservable<int> unitAddressObservable)
    {
        networkService = Splat.Locator.Current.GetService<INetworkService>();
        dialogService = Splat.Locator.Current.GetService<IDialogService>();
        schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();

        networkAddressObservable.Subscribe(x => NetworkAddress = x);
        unitAddressObservable.Subscribe(x => UnitAddress = x);
    }

    /// <summary>
    /// The logger is created on first use and then reused.
    /// </summary>
    private NLog.Logger Log => _logger ??= NLog.LogManager.GetCurrentClassLogger();

    public int NetworkAddress { get; set; }

    public int UnitAddress { get; set; }

    /// <summary>
    /// Returns the hardcoded application addresses that the network does not yet contain. It
    /// returns an empty sequence when no network matches NetworkAddress.
    /// </summary>
    public IEnumerable<int> GetMissingHardcodedApps()
    {
        Log.Trace("Entered GetMissingHardcodedApps");
        var retval = Enumerable.Empty<int>();

        var network = networkService.LookupNetwork(NetworkAddress);
        if (network is null)
        {
            Log.Info("GetMissingApps Early exit no network");
            return retval;
        }
        // ToList snapshots the cache items now. The Select and the Except below are deferred, so
        // the result is computed when the caller enumerates it.
        var currentapps = network.ObservableApplicationsCache.Items.ToList().Select(x => x.Address);

        var hardcoded = IxneNor.CBus.Core.Classes.DaliConstants.HardcodedApplicationAddresses;
        // Except also drops duplicates, so each missing address appears once.
        var missing = hardcoded.Except(currentapps);

        return missing;
    }

    /// <summary>
    /// Collects the application address chosen on each row and returns those the network lacks. For
    /// example, rows selecting 56, 56, 255 and 48 on a network that has 56 yield just 48.
    /// </summary>
    public IEnumerable<int> GetMissingApps(IEnumerable<CbusObservableApplication> applications)
    {
        Log.Trace("Entered GetMissingApps");
        var retval = Enumerable.Empty<int>();

        // An empty row set returns before any network lookup.
        if (!applications.Any())
        {
            Log.Info("GetMissingApps Early exit no applications");
            return retval;
        }

        Network network = networkService.LookupNetwork(NetworkAddress);
        if (network is null)
        {
            Log.Info("GetMissingApps Early exit no network");
            return retval;
        }

        var currentapps = network.ObservableApplicationsCache.Items.ToList().Select(x => x.Address);

        // Rows whose selected address is 255 are dropped here, so 255 is never reported as
        // missing.
        var reqapps = applications.Select(x => x.SelectedApplicationAddress).Where(x => x != 255);

        var missing = reqapps.Except(currentapps);

        return missing;
    }

    /// <returns>true to continue (created /not created/ user declined)</returns>
    public async Task<bool> TryCreateApplications(IEnumerable<int> applicationAddresses)
    {
        // Returns true after creating the applications. It returns false when another creation
        // holds the semaphore or when creation throws.
        Log.Trace("Entered TryCreateApplications");
        // The Select is deferred, so GetApplicationName runs when the service enumerates the
        // sequence, not on this line.
        var applications = applicationAddresses.Select(x => new Application { Address = x, Name = GetApplicationName(x), Description = string.Empty });

        //reject request is there are already calls in progress (use requestbutton for better ux?)
        bool allowedToCreate = await createSemaphore.WaitAsync(0);

        // WaitAsync(0) returns at once, with false if any Try method is already running.
        if (allowedToCreate)
        {
            try
            {
                Log.Info("TryCreateApplications " + string.Join(',', applicationAddresses));
                await networkService.CreateMultipleApplicationsAsync(this.NetworkAddress, applications);

                //load groups where applicable
                foreach (var applicationAddress in applicationAddresses)
                {
                    // Groups are loaded only for applications where CbusObservableHelper allows
                    // it, after all applications have been created.
                    if (CbusObservableHelper.CanLoadGroups(NetworkAddress, applicationAddress))
                    {
                        // ConfigureAwait(true) resumes on the captured context, so later steps
                        // stay on the caller's thread.
                        await networkService.LoadGroupsForApplicationAsync(NetworkAddress, applicationAddress).ConfigureAwait(true);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                // The semaphore is still held while this error dialog is awaited, because it is
                // only released in the finally block.
                await dialogService.ShowErrorDialogAsync(Networks.Error_FailedApplicationCreation, ex.Message);
                return false;
            }
            finally
            {
                // Reached only on the acquired path, so every successful WaitAsync gets exactly
                // one Release.
                createSemaphore.Release();
                Log.Trace("Exited TryCreateApplications");
            }
        }
        else
        {
            // Nothing is created on this path.
            Log.Warn("TryCreateApplications createSemaphore not acquired");
            return false;
        }
    }

    /// <summary>
    /// Should debounce calls
    /// </summary>
    /// <returns>null if a confirmation is already in progress</returns>
    public async Task<bool?> RequestUserConfirmationToCreateMissingNetworkElements()
    {
        // A zero timeout means an open dialog makes this call return null instead of stacking a
        // second dialog.
        bool hasSemaphore = await dialogSemaphore.WaitAsync(0);
        if (hasSemaphore)
        {
            try
            {
                // Observable.Start runs the async lambda on the dispatcher scheduler, so the
                // dialog is shown on the UI thread. Its single value is the lambda's Task<bool>.
                var asyncSubject = Observable.Start(async () =>
                {
                    var userChoice = await dialogService.ShowConfirmationDialogAsync(Common.Confirmation, Language.PropertyEditor.AddMissingNetworkElements, DialogButton.Yes);

                    // Any reason other than Yes, including closing the dialog, counts as a decline
                    // and returns false.
                    return userChoice.Reason == DialogReason.Yes;
                }, schedulerService.Dispatcher);

                // The first await takes the Task out of the observable. The second await waits for
                // the user's answer inside that Task.
                var useAnswer = await await asyncSubject;

                return useAnswer;
            }
            finally
            {
                // Released only after the dialog has closed, so later requests are rejected for
                // the whole time it is open.
                dialogSemaphore.Release();
            }
        }
        else
        {
            // Null lets callers tell "already asking" apart from the user's false.
            return null;
        }
    }

    /// <summary>
    /// Merges the group addresses used by three kinds of rows and returns, for each application,
    /// the group addresses the network lacks. Applications with nothing missing are absent from the
    /// result.
    /// </summary>
    public Dictionary<int, IEnumerable<int>> GetMissingGroups(IEnumerable<CbusObservableApplicationGroup> appGroups, IEnumerable<CbusObservableGroup> groups, IEnumerable<DaliObservableApplicationGroupMember> daliAppGroups)
    {
        Log.Trace("Entered GetMissingGroups");
        var retval = new Dictionary<int, IEnumerable<int>>();
        Dictionary<int, List<int>> usedGroups;
        Dictionary<int, IEnumerable<int>> existingGroups;

        // Returns early only when all three sources are empty; one non-empty source is enough to
        // continue.
        if (!appGroups.Any() && !groups.Any() && !daliAppGroups.Any())
        {//No groups anywhere to check
            Log.Info("GetMissingGroups Early exit no groups");
            return retval;
        }

        Network network = networkService.LookupNetwork(NetworkAddress);

        if (network is null)
        {//probably shouldn't happen
            Log.Info("GetMissingGroups Early exit no network");
            return retval;
        }

        existingGroups = new();

        // Builds a map from each existing application address to its group addresses, taken from
        // snapshots of both caches.
        var existing = network.ObservableApplicationsCache.Items.ToList()
            .Select(x => (x.Address, x.ObservableGroupsCache.Items.ToList().Select(a => a.Address)));
        foreach (var (add, groups1) in existing)
        {
            existingGroups[add] = groups1;
        }

        usedGroups = new();
        // Each hardcoded application is seeded with an empty used list and an empty existing list.
        // This means both maps hold a key for it, and the pruning step drops it again if nothing
        // is missing.
        foreach (var item in DaliConstants.HardcodedApplicationAddresses)
        {
            if (!usedGroups.ContainsKey(item))
            {
                usedGroups[item] = new();
            }
            if (!existingGroups.ContainsKey(item))
            {
                existingGroups[item] = Enumerable.Empty<int>();
            }
        }

        // The three loops add every row's pair to usedGroups. Order does not matter because
        // duplicates are removed afterwards.
        foreach (var appGroup in appGroups)
        {//add apps we know
            AddToGroups(appGroup.ApplicationAddress, appGroup.SelectedGroupAddress);
        }
        foreach (var Group1 in groups)
        {//add apps we know
            AddToGroups(Group1.ApplicationAddress, Group1.SelectedGroupAddress);
        }
        foreach (var dali in daliAppGroups)
        {//add apps we know
            AddToGroups(dali.ApplicationAddress, dali.SelectedGroupAddress);
        }

        foreach (var item in usedGroups)
        {//remove existing to leave missing groups
            var (app, gr) = item;
            // The existingGroups lookup cannot miss here, because every key added to usedGroups
            // was added to existingGroups at the same time. For example, rows using groups 1, 1
            // and 5 in app 56, where the network has group 1, give app 56 the list [5].
            retval[app] = gr.Distinct().Except(existingGroups[app]).ToList();
        }

        //clear out apps that do not have any missing groups
        RemoveKeysWithNoLeafValues(retval);

        // Only applications left with at least one missing group remain at this point.
        return retval;

        // Application addresses of 0 or below are ignored. A valid application still gets entries
        // when its group is outside 0 to 254, but that group is not recorded, which leaves an
        // empty list that is pruned later.
        void AddToGroups(int appAddress, int groupAddress)
        {
            if (appAddress > 0)
            {
                if (!usedGroups.ContainsKey(appAddress))
                {
                    usedGroups[appAddress] = new();
                }
                if (!existingGroups.ContainsKey(appAddress))
                {
                    existingGroups[appAddress] = Enumerable.Empty<int>();
                }

                if (groupAddress >= 0 && groupAddress < 255)
                {
                    usedGroups[appAddress].Add(groupAddress);
                }
            }
        }
    }

    /// <summary>
    /// Should debounce calls
    /// </summary>
    /// <returns>true to continue (created /not created/ user declined)</returns>
    public async Task<bool> TryCreateGroups(Dictionary<int, IEnumerable<int>> appAndGroups)
    {
        // The argument is normally the output of GetMissingGroups. One service call is made per
        // application that has groups.
        Log.Trace("Entered TryCreateGroups");

        //reject request is there are already calls in progress (use requestbutton for better ux?)
        bool allowedToCreate = await createSemaphore.WaitAsync(0);

        if (allowedToCreate)
        {
            try
            {
                foreach (var (applicationAddress, groupAddresses) in appAndGroups)
                {
                    // Deferred: Any enumerates this sequence once and the service enumerates it
                    // again, so GetGroupName runs on each pass.
                    IEnumerable<Group> groups = groupAddresses.Select(x => new Group { Address = x, Name = GetGroupName(x) });

                    if (groups.Any())
                    {
                        // Applications with an empty group list are skipped without calling the
                        // service.
                        Log.Info($"{nameof(TryCreateGroups)} app:{applicationAddress} :" + string.Join(',', groupAddresses));

                        await networkService.CreateMultipleGroupsAsync(this.NetworkAddress, applicationAddress, groups);
                    }

                    string GetGroupName(int groupAddress)
                    {
                        // Uses the formatted name for the group. If that name already exists in
                        // the application, "(1)" is appended once.
                        var retval = Core.CBusConstants.GetFormattedGroupName(applicationAddress, groupAddress);
                        if (networkService.GroupNameExists(NetworkAddress, applicationAddress, retval))
                        {
                            retval += "(1)"; //guarunteed to be unique
                        }
                        return retval;
                    }
                }
                // Reaching here means every application's groups were created without an
                // exception.
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                // Any exception aborts the remaining applications. Groups created before the
                // failure stay created.
                await dialogService.ShowErrorDialogAsync(Networks.Error_FailedGroupCreation, ex.Message);
                return false;
            }
            finally
            {
                createSemaphore.Release();
                Log.Trace("Exited TryCreateGroups");
            }
        }
        else
        {
            Log.Warn("TryCreateGroups createSemaphore not acquired");
            return false;
        }
    }

    /// <summary>
    /// Returns, for each application and group, the level addresses the level rows require but the
    /// network lacks. The result is shaped app, then group, then levels.
    /// </summary>
    public Dictionary<int, Dictionary<int, IEnumerable<int>>> GetMissingLevels(IEnumerable<BaseLevelVM> levels)
    {
        Log.Trace("Entered GetMissingLevels");
        //nullable so can declare within function and reference in local function
        Dictionary<int, Dictionary<int, List<int>>> usedGroupLevels = null;
        Dictionary<int, Dictionary<int, IEnumerable<int>>> existingGroupLevels = null;

        var retval = new Dictionary<int, Dictionary<int, IEnumerable<int>>>();

        if (!levels.Any())
        {//No levels anywhere to check
            Log.Info("GetMissingLevels Early exit no levels");
            return retval;
        }

        Network network = networkService.LookupNetwork(NetworkAddress);

        if (network is null)
        {//probably shouldn't happen
            Log.Info("GetMissingLevels Early exit no network");
            return retval;
        }

        // Uses the default of 255, so existing levels are gathered for all applications.
        existingGroupLevels = GetExistingGroupsLevels(network);

        usedGroupLevels = new();

        foreach (var level in levels)
        {
            // Each row contributes its application, group and selected level. Out-of-range values
            // are filtered inside AddToGroupLevels.
            AddToGroupLevels(level.ApplicationAddress, level.GroupAddress, level.SelectedLevelAddress);
        }

        foreach (var item in usedGroupLevels)
        {
            var (app, gr) = item;
            retval[app] = new();
            foreach (var groupLevels in gr)
            {
                var (grp, lev) = groupLevels;
                // Both lookups are safe because AddToGroupLevels creates the used and existing
                // entries together. For example, app 56, group 3, used levels 2, 2 and 9 with
                // level 2 existing gives [9].
                retval[app][grp] = lev.Distinct().Except(existingGroupLevels[app][grp]).ToList();
            }
        }

        //clear out apps that do not have any missing groups
        RemoveKeysWithNoLeafValues(retval);

        return retval;

        // Accepts applications above 0, groups 0 to 254 and levels 0 to 255. The group entry is
        // created before the level is checked, so a rejected level leaves an empty list that is
        // pruned afterwards.
        void AddToGroupLevels(int appAddress, int groupAddress, int levelAddress)
        {
            if (appAddress > 0)
            {
                if (!usedGroupLevels.ContainsKey(appAddress))
                {
                    usedGroupLevels[appAddress] = new();
                }
                if (!existingGroupLevels.ContainsKey(appAddress))
                {
                    existingGroupLevels[appAddress] = new();
                }

                if (groupAddress >= 0 && groupAddress <= 254)
                {
                    if (!usedGroupLevels[appAddress].ContainsKey(groupAddress))
                    {
                        usedGroupLevels[appAddress][groupAddress] = new();
                    }

                    if (!existingGroupLevels[appAddress].ContainsKey(groupAddress))
                    {
                        existingGroupLevels[appAddress][groupAddress] = Enumerable.Empty<int>();
                    }

                    if (levelAddress >= 0 && levelAddress <= 255)
                    {
                        usedGroupLevels[appAddress][groupAddress].Add(levelAddress);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The optional delegate receives application, group and level and may return a name. A null
    /// delegate, or a null result, falls back to the formatted level name.
    /// </summary>
    public async Task<bool> TryCreateLevels(Dictionary<int, Dictionary<int, IEnumerable<int>>> appGroupAndLevels, Func<int, int, int, string> levelnameovveridden = null)
    {
        Log.Trace("Entered TryCreateLevels");

        //reject request is there are already calls in progress (use requestbutton for better ux?)
        bool allowedToCreate = await createSemaphore.WaitAsync(0);

        if (allowedToCreate)
        {
            try
            {
                // Makes one service call per application and group pair that has levels, in
                // dictionary enumeration order.
                foreach (var (applicationAddress, groupAndLevels) in appGroupAndLevels)
                {
                    foreach (var (groupAddress, levelAddresses) in groupAndLevels)
                    {
                        IEnumerable<Level> levels = levelAddresses.Select(x => new Level
                        {
                            Address = x,
                            Name = GetLevelName(x)
                        });

                        if (levels.Any())
                        {
                            Log.Info($"{nameof(TryCreateLevels)} app:{applicationAddress} group:{groupAddress} :" + string.Join(',', levelAddresses));

                            await networkService.CreateMultipleLevelsAsync(this.NetworkAddress, applicationAddress, groupAddress, levels);
                        }

                        string GetLevelName(int levelAddress)
                        {
                            // An overridden name is still checked for duplicates below, and gets
                            // "(1)" appended if it already exists in that group.
                            var overriden = levelnameovveridden?.Invoke(applicationAddress, groupAddress, levelAddress);

                            string retval = overriden ?? Core.CBusConstants.GetFormattedLevelName(applicationAddress, levelAddress);
                            if (networkService.LevelNameExists(NetworkAddress, applicationAddress, groupAddress, retval))
                            {
                                retval += "(1)"; //guarunteed to be unique
                            }
                            return retval;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                // An exception stops the remaining pairs. Levels already created are kept.
                await dialogService.ShowErrorDialogAsync(Networks.Error_FailedLevelCreation, ex.Message);
                return false;
            }
            finally
            {
                createSemaphore.Release();
                Log.Trace("Exited TryCreateLevels");
            }
        }
        else
        {
            Log.Warn("TryCreateLevels createSemaphore not acquired");
            return false;
        }
    }

    /// <summary>
    /// For every group row, requires each auto-created enable level address and returns those the
    /// network lacks, in the same app, group, levels shape as GetMissingLevels.
    /// </summary>
    public Dictionary<int, Dictionary<int, IEnumerable<int>>> GetAutoCreateEnableLevels(IEnumerable<BaseGroupVM> groups)
    {
        Log.Trace("Entered GetAutoCreateEnableLevels");
        //nullable so can declare within function and reference in local function
        Dictionary<int, Dictionary<int, List<int>>> usedGroupLevels = null;
        Dictionary<int, Dictionary<int, IEnumerable<int>>> existingGroupLevels = null;

        var retval = new Dictionary<int, Dictionary<int, IEnumerable<int>>>();

        if (!groups.Any())
        {//No levels anywhere to check
            Log.Info("GetAutoCreateEnableLevels Early exit no levels");
            return retval;
        }

        Network network = networkService.LookupNetwork(NetworkAddress);

        if (network is null)
        {//probably shouldn't happen
            Log.Info("GetAutoCreateEnableLevels Early exit no network");
            return retval;
        }

        // Existing levels are collected only for application 203. Any other application gets an
        // empty existing entry from AddToGroupLevelEnable, so all of its enable levels are
        // reported as missing.
        existingGroupLevels = GetExistingGroupsLevels(network, 203);

        usedGroupLevels = new();
        foreach (var group in groups)
        {
            // Each group row is paired with every address in AutoCreatedEnableLevelAddresses.
            foreach (var enableLevel in DeviceConstants.AutoCreatedEnableLevelAddresses)
            {
                AddToGroupLevelEnable(group.ApplicationAddress, group.SelectedGroupAddress, enableLevel);
            }
        }

        foreach (var item in usedGroupLevels)
        {
            var (app, gr) = item;
            retval[app] = new();
            foreach (var groupLevels in gr)
            {
                var (grp, lev) = groupLevels;
                // The existing entry is guaranteed because AddToGroupLevelEnable seeds it whenever
                // it seeds the used entry.
                retval[app][grp] = lev.Distinct().Except(existingGroupLevels[app][grp]).ToList();
            }
        }

        //clear out apps that do not have any missing groups
        RemoveKeysWithNoLeafValues(retval);

        return retval;

        // Applies the same range checks as AddToGroupLevels: application above 0, group 0 to 254,
        // level 0 to 255.
        void AddToGroupLevelEnable(int appAddress, int groupAddress, int levelAddress)
        {
            if (appAddress > 0)
            {
                if (!usedGroupLevels.ContainsKey(appAddress))
                {
                    usedGroupLevels[appAddress] = new();
                }
                if (!existingGroupLevels.ContainsKey(appAddress))
                {
                    existingGroupLevels[appAddress] = new();
                }

                if (groupAddress >= 0 && groupAddress <= 254)
                {
                    if (!usedGroupLevels[appAddress].ContainsKey(groupAddress))
                    {
                        usedGroupLevels[appAddress][groupAddress] = new();
                    }

                    if (!existingGroupLevels[appAddress].ContainsKey(groupAddress))
                    {
                        existingGroupLevels[appAddress][groupAddress] = Enumerable.Empty<int>();
                    }

                    if (levelAddress >= 0 && levelAddress <= 255)
                    {
                        usedGroupLevels[appAddress][groupAddress].Add(levelAddress);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Get groups and levels in same shape as normal
    /// </summary>
    /// <param name="network"></param>
    /// <returns>Dictionary[app][group][levels]</returns>
    private static Dictionary<int, Dictionary<int, IEnumerable<int>>> GetExistingGroupsLevels(Network network, int applicationaddress = 255)
    {
        // An applicationaddress of 255 returns every application; any other value keeps only the
        // matching application, or none if it is absent.
        Dictionary<int, Dictionary<int, IEnumerable<int>>> existingGroupLevels = new();

        // Application, group and level caches are each snapshotted with ToList, while the Selects
        // over those snapshots stay deferred.
        var info = network.ObservableApplicationsCache.Items.ToList()
            .Select(x => (x.Address, x.ObservableGroupsCache.Items.ToList().Select(b => (b.Address, b.ObservableLevelsCache.Items.ToList().Select(a => a.Address)))));

        foreach (var (app, groups) in info)
        {
            Dictionary<int, IEnumerable<int>> groups1 = new();
            foreach (var (group, levels) in groups)
            {
                groups1[group] = levels;
            }

            if (applicationaddress == 255)
            {//all apps
                existingGroupLevels[app] = groups1;
            }
            else if (applicationaddress == app)
            {//app we want
                existingGroupLevels[app] = groups1;
            }
        }

        return existingGroupLevels;
    }

    /// <summary>
    /// Recursively removes keys whose value is null, an empty sequence, or a dictionary that is
    /// empty after its own pruning. For example, {56:{3:[],4:[7]}, 48:{1:[]}} becomes {56:{4:[7]}}.
    /// </summary>
    private void RemoveKeysWithNoLeafValues(IDictionary dict)
    {
        // Keys are collected first and removed after the loop, because removing entries while
        // enumerating Keys would throw.
        var emptyNodes = new List<object>();

        foreach (var key in dict.Keys)
        {
            var node = dict[key];

            //leaf node check
            if (node == null)
            {
                emptyNodes.Add(key);
                continue;
            }

            //missing grouplevels[appaddress][groupaddress]
            if (node is IDictionary subDict)
            {
                //nested dict or leaf
                RemoveKeysWithNoLeafValues(subDict);

                // Checked after the recursive call, so a dictionary holding only empty lists is
                // itself removed.
                if (subDict.Count == 0)
                {
                    emptyNodes.Add(key);
                }

                continue;
            }
            else if (node is IEnumerable list)
            {//missing groups[appaddress]
                // MoveNext tests for emptiness without counting the whole sequence. A deferred
                // sequence is enumerated up to its first element here.
                if (!list.GetEnumerator().MoveNext())
                {
                    emptyNodes.Add(key);
                }

                continue;
            }

            //Hopefully it doesn't get here
            Log.Warn($"{nameof(RemoveKeysWithNoLeafValues)} unknown node: {node?.GetType()}");
            // Values of any other type are left in place.
            continue;
        }

        foreach (var node in emptyNodes)
        {
            dict.Remove(node);
        }
    }

    /// <summary>
    /// Returns the formatted application name, with "(1)" appended once if that name already exists
    /// on the current network.
    /// </summary>
    private string GetApplicationName(int appAddress)
    {
        var retval = Core.CBusConstants.GetFormattedApplicationName(appAddress);
        if (networkService.ApplicationNameExists(NetworkAddress, retval))
        {
            retval += "(1)"; //guarunteed to be unique
        }
        return retval;
    }
}
