/*
 * Manages projects on a CGate connection and exposes them to the UI. It keeps a reactive cache of
 * projects keyed by name, the currently open project, a flag for XML-to-SQL conversion and a
 * filtered application log. Most public methods check the connection, send one or more CGate
 * commands in a fixed order, and then refresh the cache or current project. Two push sources
 * update the shared state: CGate event-interface messages drive conversion status, and
 * application-log events append lines for the current project unless their network address is
 * paused. Closing the current project asks other components for permission first, then clears the
 * log, closes the project, and publishes the closed project.
 */
using IxneNor.CBus.CGate.CommandApi;
using DynamicData;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Splat;
using static IxneNor.CBus.Core.Interactions;

namespace IxneNor.CBus.Commission.Services
{
    public class ProjectService : BaseDataService, IProjectService, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Each entry pairs a raw application-log line with the local time it was added.
        /// </summary>
        private readonly SourceList<KeyValuePair<string,DateTime>> appLogList = new();
        private Project currentproject;
        private readonly Subject<Project> currentprojectclosed = new();
        private readonly IDialogService dialogService;
        private bool disposedValue;
        private readonly IDisposable eventinterfacesubscription;
        /// <summary>
        /// A List, so duplicates are allowed: pausing the same address twice needs two resumes
        /// before its lines pass the filter again.
        /// </summary>
        private readonly List<string> pausedNetworkAddress = new();
        /// <summary>
        /// Keyed by Project.Name, so lookups, uniqueness checks and removals all go by exact name.
        /// </summary>
        private readonly SourceCache<Project,string> projectscache = new(p => p.Name);
        private IDisposable projectconversiondisposable;
        private bool projectconversionisrunning;

        /// <summary>
        /// Takes a line such as "applog paused //PROJ/254": the leading-slash trim leaves it
        /// unchanged, "//" is found at index 14, the first space-separated token is "//PROJ/254",
        /// and splitting that on '/' gives project "PROJ" and network "254". Both outputs become
        /// empty strings on any parse failure. Failures include a line with no "//" after its
        /// leading slashes are trimmed (IndexOf gives -1, so Substring throws) and a token with
        /// fewer than two segments.
        /// </summary>
        private void GetResponseDetailsInfo(string response, out string responseProjectName, out string responseNetworkAddress)
        {
            Log.Debug($"response = {response}");

            try
            {
                response = response.TrimStart('/');

                var indx = response.IndexOf("//");

                var str = response.Substring(indx);

                var appLog = str.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                var segments = appLog[0].Split('/', StringSplitOptions.RemoveEmptyEntries);

                responseProjectName = segments[0].Trim();
                responseNetworkAddress = segments[1].Trim();
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                responseProjectName = string.Empty;
                responseNetworkAddress = string.Empty;
            }

            Log.Debug($"responseProjectName = {responseProjectName}");
            Log.Debug($"responseNetworkAddress = {responseNetworkAddress}");
        }

        /// <summary>
        /// Uses the ProjectIsClosing interaction so other components can veto the close. A veto
        /// shows a blocking dialog naming the component and returns false. Any exception, including
        /// one from the interaction or the dialog, is treated as permission and returns true.
        /// </summary>
        private async Task<bool> QueryComponentsForCloseStatus()
        {
            try
            {
                var notification = await ProjectIsClosing.Handle(Unit.Default);

                Log.Debug($"{nameof(notification.CanCloseProject)} = {notification.CanCloseProject}");

                if (notification.CanCloseProject is false)
                {
                    await dialogService.ShowInformationDialogAsync(Language.Projects.OperationBlocked, string.Format(Language.Projects.TheOperationCannotBeCompletedAtThisMoment, notification.Component.ToString()));
                }

                return notification.CanCloseProject;
            }
            catch (Exception)
            {
                return true;
            }
        }

        #endregion

        #region Resource Acquisition

        /// <summary>
        /// Both arguments are optional. Without cgsvc, the CGate value the class already holds is
        /// used. Without dsvc, the dialog service comes from the Splat locator. CGate must be set
        /// before the event subscriptions below, since they read it.
        /// </summary>
        public ProjectService(Interfaces.ICGateService? cgsvc = null, IDialogService? dsvc = null)
        {
            Log.Trace("Entered constructor");

            if (cgsvc is not null)
            {
                CGate = cgsvc;
            }

            this.dialogService = dsvc ?? Splat.Locator.Current.GetService<IDialogService>();

            ObservableProjectsCache = projectscache.AsObservableCache();

            // WhenValueChanged with notifyOnInitialValue true also reports each project's state
            // when it enters the cache. The flag therefore follows whichever project reported
            // last, while GetProjectsAsync recomputes it across all projects.
            projectconversiondisposable = projectscache.Connect()
                                                  .WhenValueChanged(project => project.ConversionState, true)
                                                  .Subscribe(state =>
                                                             {
                                                                 ProjectConversionIsRunning = state == ProjectSqlConversionState.ConversionInProgress;
                                                             });

            eventinterfacesubscription = CGate.Events().EventInterfaceMessageReceived.Subscribe(msg => ProcessEventMessage(msg));

            SubscribeToApplicationLogRecieved();

            Log.Trace("Exited constructor");
        }

        #endregion

        public SourceList<KeyValuePair<string, DateTime>> ApplicationLogList
        {
            get
            {
                return appLogList;
            }
        }

        /// <summary>
        /// Raises a change notification only when the new value differs from the stored one.
        /// </summary>
        public Project CurrentProject
        {
            get
            {
                return currentproject;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref currentproject, value);
            }
        }

        /// <summary>
        /// Emits the project after CGate has been told to close it, while CurrentProject still
        /// refers to it.
        /// </summary>
        public IObservable<Project> CurrentProjectClosed
        {
            get
            {
                return currentprojectclosed;
            }
        }

        public IObservableCache<Project, string> ObservableProjectsCache
        {
            get;
        }

        public bool ProjectConversionIsRunning
        {
            get
            {
                return projectconversionisrunning;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref projectconversionisrunning, value);
            }
        }
        /// <summary>
        /// Re-parses every stored line to find its network address, so pause and resume marker
        /// lines for that address are removed as well.
        /// </summary>
        public void ClearApplicationLogForNetwork(string networkAddress)
        {
            foreach (var res in appLogList.Items)
            {
                GetResponseDetailsInfo(res.Key, out _, out string resNetworkAddress);

                if (resNetworkAddress.Equals(networkAddress))
                {
                    appLogList.Remove(res);
                }
            }
        }

        /// <summary>
        /// The handler is detached while the log list and paused addresses are cleared and then
        /// reattached. Log lines raised in between are not captured.
        /// </summary>
        private void ClearApplicationLogListAtProjectClosing()
        {
            UnsubscribeFromApplicationLogRecieved();

            appLogList.Clear();

            pausedNetworkAddress.Clear();

            SubscribeToApplicationLogRecieved();
        }



        /// <summary>
        /// The order is fixed: ask components for permission, clear the log, send the close
        /// command, notify CurrentProjectClosed, then clear CurrentProject. Returns false only on a
        /// veto. Throws when no project is open.
        /// </summary>
        public async Task<bool> CloseCurrentProjectAsync()
        {

            var currentproject = CurrentProject;

            if (currentproject is not null)
            {
                Log.Debug($"Current project name = {currentproject.Name}");

                var canClose = await QueryComponentsForCloseStatus();

                if (canClose == false)
                {
                    Log.Warn("Current project has unsaved changes and cannot be closed");

                    return false;
                }

                Log.Info("Clearing application log...");

                ClearApplicationLogListAtProjectClosing();

                Log.Info("Closing project...");

                await CloseProjectAsync(currentproject.Name);

                currentprojectclosed.OnNext(currentproject);

                CurrentProject = null;

                Log.Info("Project has been closed");
            }
            else
            {
                throw new CBus.CGate.CommandApi.CommandException("No current project");
            }

            return true;
        }



        /// <summary>
        /// Sends stop and then close for the current project, and refreshes the project list.
        /// CurrentProject is read again when the continuation runs. If the stop task is cancelled,
        /// close and refresh are skipped. Faults from the chain are logged, not rethrown, so the
        /// method always returns true.
        /// </summary>
        public async Task<bool> CloseCurrentProjectOnApplicationCloseAsync()
        {
            if (CurrentProject is not null)
            {
                await CGate.SendProjectStopAsync(CurrentProject.Name)
                    .ContinueWith(async(task) =>
                                                     {
                                                         if (task.IsCanceled)
                                                         {
                                                             return;
                                                         }

                                                         await CGate.SendProjectCloseAsync(CurrentProject.Name);

                                                         await GetProjectsAsync();
                                                     }).Unwrap()
                    .ContinueWith(task => { if (task.IsFaulted) Log.Error(task.Exception); });
            }

            return true;
        }

        /// <summary>
        /// Sends the close command only. It leaves CurrentProject, the log and the cache untouched,
        /// unlike CloseCurrentProjectAsync.
        /// </summary>
        public async Task CloseProjectAsync(string projectname)
        {
            Log.Debug($"projectname = {projectname}");

            if (string.IsNullOrWhiteSpace(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            CheckCGateConnection();

            Log.Info("Sending close project command...");

            await CGate.SendProjectCloseAsync(projectname);
        }

        /// <summary>
        /// The new project is saved straight after creation, then the list is reloaded so the cache
        /// contains it.
        /// </summary>
        public async Task CreateProjectAsync(string projectname)
        {
            Log.Debug($"projectname = {projectname}");

            if (string.IsNullOrWhiteSpace(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            CheckCGateConnection();

            Log.Info("Creating new project");

            await CGate.SendProjectNewAsync(projectname);

            Log.Info("Saving new project");

            await CGate.SendProjectSaveAsync(projectname);

            Log.Info("Reloading list of projects");

            await GetProjectsAsync();
        }

        /// <summary>
        /// The project is deleted on CGate and removed from the cache before any close is
        /// attempted. If components veto closing a deleted current project, the method returns with
        /// the project gone but CurrentProject still set.
        /// </summary>
        public async Task DeleteProjectAsync(string projectname)
        {
            Log.Debug($"projectname = {projectname}");

            if (string.IsNullOrWhiteSpace(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            CheckCGateConnection();

            Log.Info("Sending delete project command...");

            await CGate.SendProjectDeleteAsync(projectname);

            if (projectscache.Keys.Contains(projectname))
            {
                Log.Info("Removing project from list...");

                projectscache.RemoveKey(projectname);
            }

            if (CurrentProject is not null && CurrentProject.Name == projectname)
            {
                Log.Info("Closing current project as it has been deleted...");

                var isProjectClosed = await CloseCurrentProjectAsync();

                if (isProjectClosed is false)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// EditDiff applies only the differences reported by BasicProjectEqualityComparer. The
        /// conversion flag is then recomputed as true if any cached project is converting.
        /// </summary>
        public async Task<IEnumerable<Project>> GetProjectsAsync()
        {
            CheckCGateConnection();

            Log.Info("Sending list projects command...");

            var projects = await CGate.SendProjectDirAsync();

            projectscache.EditDiff(projects, new BasicProjectEqualityComparer());

            ProjectConversionIsRunning = projectscache.Items.Any(prj => prj.ConversionState == ProjectSqlConversionState.ConversionInProgress);

            return projects;
        }

        /// <summary>
        /// Returns false for blank names and for names already cached. Any exception also gives
        /// false, so an uncertain check never reports a name as free.
        /// </summary>
        public bool IsProjectNameUnique(string projectname)
        {
            try
            {
                Log.Debug($"projectname = {projectname}");

                return string.IsNullOrWhiteSpace(projectname) is false &&
                       projectscache is not null &&
                       projectscache.Keys.Contains(projectname) is false;
            }
            catch (Exception ex)
            {
                Log.Error(ex.GetType().Name + ": " + ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Only loads the project. Unlike OpenProjectAsync it does not select it, read its details
        /// or set CurrentProject.
        /// </summary>
        public async Task LoadProjectAsync(string projectname)
        {
            Log.Debug($"projectname = {projectname}");

            if (string.IsNullOrWhiteSpace(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            CheckCGateConnection();

            Log.Info("Sending load project command...");

            await CGate.SendProjectLoadAsync(projectname);
        }

        /// <summary>
        /// Drops lines arriving while no project is open, lines for another project, and lines from
        /// paused network addresses. A line that fails to parse yields an empty project name and is
        /// dropped unless the current project's name is empty.
        /// </summary>
        private void OnApplicationLogRecieved(object sender, string e)
        {
            if (CurrentProject is null)
            {
                return;
            }

            GetResponseDetailsInfo(e, out string resProjectName, out string resNetworkAddress);

            if (CurrentProject.Name.Equals(resProjectName) is false)
            {
                return;
            }

            if (pausedNetworkAddress.Any() && pausedNetworkAddress.Contains(resNetworkAddress))
            {
                return;
            }

            appLogList.Add(new KeyValuePair<string, DateTime>(e, DateTime.Now));
        }

        /// <summary>
        /// Commands run in order: load, use, catalogue reload, then reading address and
        /// description. CurrentProject is replaced only after all of them succeed, so a failure
        /// leaves the previous value in place.
        /// </summary>
        public async Task OpenProjectAsync(string projectname)
        {
            Log.Debug($"projectname = {projectname}");

            if (string.IsNullOrWhiteSpace(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            CheckCGateConnection();

            Log.Info("Sending load project command...");

            await CGate.SendProjectLoadAsync(projectname);

            Log.Info("Sending use project command...");

            await CGate.SendProjectUseAsync(projectname);

            Log.Info("Sending reload dali catalog...");

            await CGate.SendDaliCatalogReload(CommandPriority.UserInitiated);

            // The lookups below read the key itself from the returned values, for example
            // "Project/Address".
            var project = new Project(projectname);

            Log.Info("Reading project address details...");

            var values = await CGate.SendDBGetCommandAsync("Project/Address");

            project.Address = values["Project/Address"];

            Log.Info("Reading project description...");

            values = await CGate.SendDBGetCommandAsync("Project/Description");

            project.Description = values["Project/Description"];

            CurrentProject = project;

            Log.Info("Project successfully opened");

            Log.Trace("Exited OpenProjectAsync()");
        }

        public async Task MigrateProjectDb(string projectname)
        {
            Log.Debug($"projectname = {projectname}");

            if (string.IsNullOrWhiteSpace(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            CheckCGateConnection();

            Log.Info("Sending migrate project command...");

            await CGate.SendMigrateProjectAsync(projectname);

            Log.Info("Project DB successfully migrated");
        }
        /// <summary>
        /// The project is transformed and then migrated. Only then is it marked as converting in
        /// the cache. Later conversion events from the event interface move it on from there.
        /// </summary>
        public async Task TransformXMLtoSQL(string projectname)
        {
            Log.Debug($"projectname = {projectname}");

            if (string.IsNullOrWhiteSpace(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            CheckCGateConnection();

            Log.Info("Sending transform XML to SQL project command...");

            await CGate.SendTransformXMLtoSQLProjectAsync(projectname);

            await CGate.SendMigrateProjectAsync(projectname);

            UpdateProjectConversionState(projectname, ProjectSqlConversionState.ConversionInProgress);

            Log.Info("Project transformed from XML to SQL successfully migrated");
        }

        /// <summary>
        /// The marker line follows the "//project/address" form, so GetResponseDetailsInfo can
        /// parse it and ClearApplicationLogForNetwork removes it with that network's lines.
        /// Requires an open project, since CurrentProject.Name is read.
        /// </summary>
        public void PauseApplicationLog(string networkAddress)
        {
            pausedNetworkAddress.Add(networkAddress);

            appLogList.Add(new KeyValuePair<string, DateTime>("applog paused //" + CurrentProject.Name + "/" + networkAddress, DateTime.Now));
        }

        /// <summary>
        /// "job has started" and "job has ended" messages set the overall flag only. Any other
        /// message must carry a project name after a colon. For "Start converting a project:
        /// DIN_RAIL_NSW_PROP", the text from colonpos + 2 skips the colon and the space and gives
        /// "DIN_RAIL_NSW_PROP".
        /// </summary>
        private void ProcessConversionEvent(EventInterfaceMessage message)
        {
            if (message.EventInfo.Contains("The job has started.", StringComparison.OrdinalIgnoreCase))
            {
                Log.Info("Received notification that C-Gate has started the project conversion job");

                ProjectConversionIsRunning = true;
            }
            else if (message.EventInfo.Contains("The job has ended.", StringComparison.OrdinalIgnoreCase))
            {
                Log.Info("Received notification that C-Gate has ended the project conversion job");

                ProjectConversionIsRunning = false;
            }
            else
            {
                var colonpos = message.EventInfo.IndexOf(":", StringComparison.Ordinal);

                if (colonpos == -1)
                {
                    Log.Error("Unable to extract project name from message");

                    return;
                }

                Log.Debug($"{nameof(colonpos)} = {colonpos}");

                var projectname = message.EventInfo[(colonpos + 2)..].Trim();

                Log.Debug($"projectname = {projectname}");

                var found = projectscache.Lookup(projectname);

                // Processing continues after this error. UpdateProjectConversionState then finds
                // nothing and changes nothing.
                if (found.HasValue is false)
                {
                    Log.Error($"Unable to find project {projectname} for conversion status update");
                }

                ProjectSqlConversionState? state = null;

                if (message.EventInfo.Contains("Start converting a project", StringComparison.OrdinalIgnoreCase))
                {
                    state = ProjectSqlConversionState.ConversionInProgress;
                }
                else if (message.EventInfo.Contains("Successfully converted a project", StringComparison.OrdinalIgnoreCase))
                {
                    state = ProjectSqlConversionState.ConversionInProgress;
                }
                else if (message.EventInfo.Contains("Failed to convert a project", StringComparison.OrdinalIgnoreCase))
                {
                    state = ProjectSqlConversionState.ConversionFailed;
                }

                // Messages matching none of the three phrases leave the project's state unchanged.
                if (state.HasValue is false)
                {
                    Log.Warn("Unable to determine new conversion status - status update skipped");

                    return;
                }

                Log.Info($"Updating conversion status for project {projectname} to {state.Value}");

                UpdateProjectConversionState(projectname, state.Value);
            }
        }

        /// <summary>
        /// Only messages with event code "999" from source "XmlToSqlTransformJob" are handled. All
        /// others are ignored without logging.
        /// </summary>
        private void ProcessEventMessage(EventInterfaceMessage message)
        {
            if (message is null)
            {
                Log.Warn("Received null event interface message");

                return;
            }

            //  Example message:
            //
            //      src="XmlToSqlTransformJob" 
            //      evt="999"
            //      info="Start converting a project: DIN_RAIL_NSW_PROP"
            //      time="2022-07-08T04:36:57.094Z"

            if (message.EventCode == "999" && message.Source == "XmlToSqlTransformJob")
            {
                Log.Info("Received project conversion event");

                ProcessConversionEvent(message);
            }
        }

        /// <summary>
        /// The rename is followed by a full list reload, so the cache loses the old key and gains
        /// the new one through EditDiff.
        /// </summary>
        public async Task RenameProjectAsync(string oldname, string newname)
        {
            Log.Debug($"oldname = {oldname}");
            Log.Debug($"newname = {newname}");

            CheckCGateConnection();

            if (string.IsNullOrWhiteSpace(oldname))
            {
                throw new ArgumentNullException(nameof(oldname));
            }

            if (string.IsNullOrWhiteSpace(newname))
            {
                throw new ArgumentNullException(nameof(newname));
            }

            await CGate.SendProjectRenameAsync(oldname, newname);

            await GetProjectsAsync();
        }

        /// <summary>
        /// List.Remove takes out only one occurrence of the address. The marker line needs an open
        /// project in the same way as PauseApplicationLog.
        /// </summary>
        public void ResumeApplicationLog(string networkAddress)
        {
            pausedNetworkAddress.Remove(networkAddress);

            appLogList.Add(new KeyValuePair<string, DateTime>("applog resumed //" + CurrentProject.Name + "/" + networkAddress, DateTime.Now));
        }

        /// <summary>
        /// An "Owner" node is added under InstallationDetail first, so the six field paths below
        /// exist when they are set. The project is saved once, after all fields are written.
        /// </summary>
        public async Task SetOwnerDetailsAsync(string projectname, Installer installer)
        {
            Log.Trace("Entered SetOwnerDetailsAsync");

            if (string.IsNullOrWhiteSpace(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            if (installer is null)
            {
                throw new ArgumentNullException(nameof(installer));
            }

            CheckCGateConnection();

            await CGate.SendDBAddCommandAsync($"//{projectname}/Installation/InstallationDetail", "Owner");

            await CGate.SendDBSetCommandAsync($"//{projectname}/Installation/InstallationDetail/Owner/Name", installer.Name);
            await CGate.SendDBSetCommandAsync($"//{projectname}/Installation/InstallationDetail/Owner/Country", installer.Country);
            await CGate.SendDBSetCommandAsync($"//{projectname}/Installation/InstallationDetail/Owner/State", installer.State);
            await CGate.SendDBSetCommandAsync($"//{projectname}/Installation/InstallationDetail/Owner/City", installer.City);
            await CGate.SendDBSetCommandAsync($"//{projectname}/Installation/InstallationDetail/Owner/Address", installer.Address);
            await CGate.SendDBSetCommandAsync($"//{projectname}/Installation/InstallationDetail/Owner/PostalCode", installer.PostCode);

            await CGate.SendProjectSaveAsync(projectname);

            Log.Trace("Exited SetOwnerDetailsAsync");
        }

        public async Task SetProjectDescriptionAsync(string projectname, string description)
        {
            Log.Trace("Entered SetProjectDescriptionAsync");

            if (string.IsNullOrWhiteSpace(projectname))
            {
                throw new ArgumentNullException(nameof(projectname));
            }

            // A null description is stored as an empty string, so the set command always gets a
            // value.
            if (description is null) description = string.Empty;

            await CGate.SendDBSetCommandAsync($"//{projectname}/Project/Description", description);

            await CGate.SendProjectSaveAsync(projectname);

            Log.Trace("Exited SetProjectDescriptionAsync");
        }
        private void SubscribeToApplicationLogRecieved()
        {
            CGate.ApplicationLogRecieved += OnApplicationLogRecieved;
        }
        private void UnsubscribeFromApplicationLogRecieved()
        {
            CGate.ApplicationLogRecieved -= OnApplicationLogRecieved;
        }

        /// <summary>
        /// The cached project is changed in place and then passed back through AddOrUpdate. That
        /// emits a cache update, which lets the WhenValueChanged subscription see the new state.
        /// Unknown names are ignored.
        /// </summary>
        public void UpdateProjectConversionState(string projectname, ProjectSqlConversionState state)
        {
            var found = projectscache.Lookup(projectname);

            if (found.HasValue)
            {
                found.Value.ConversionState = state;

                projectscache.AddOrUpdate(found.Value);
            }
        }

        #region IDisposable

        /// <summary>
        /// Detaches the application-log handler and disposes both subscriptions once. Repeated
        /// calls do nothing because disposedValue is already true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue is false)
            {
                if (disposing)
                {
                    UnsubscribeFromApplicationLogRecieved();

                    eventinterfacesubscription.Dispose();

                    projectconversiondisposable.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
