/*
 * Backs the project list screen and is used through one shared instance that GetInstance creates
 * and Dispose clears. Projects from the project service's cache flow through a DynamicData
 * pipeline: a throttled name filter, a transform into ProjectViewModel, a user-selected sort, then
 * paging into the bound Projects collection on the dispatcher. Commands create, import, open and
 * refresh projects, and Create and Refresh are gated on the C-Gate service's IsConnected. Import
 * copies a .c2z archive to a sibling .zip, extracts it under the documents Projects folder, and
 * asks for a new name when that project folder and database already exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using NLog;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Models;
using IxneNor.CBus.Commission.Interfaces;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System;
using System.IO;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.PLinq;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Services;
using DynamicData.Binding;
using IxneNor.CBus.CGate;
using Microsoft.Win32;
using System.IO.Compression;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using Splat;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// The constructor is private, so instances come only from GetInstance.
    /// </summary>
    public class ProjectsViewModel : BaseViewModel
    {
        /// <summary>
        /// Not readonly because UpdateCgateServiceInstance replaces it on every GetInstance call.
        /// </summary>
        private IxneNor.CBus.Commission.Interfaces.ICGateService cgateservice;
        private readonly IDisposable cleanup;
        private readonly IxneNor.CBus.Services.IDialogService dialogservice;
        private bool disposed;
        /// <summary>
        /// Backs NoMatches, which is true while Projects holds zero items.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> nomatches;

        /// <summary>
        /// Subscription that mirrors the service's ProjectConversionIsRunning; Dispose releases it.
        /// </summary>
        private IDisposable projectconversiondisposable;
        private bool projectconversioninprogress;
        private readonly IxneNor.CBus.Services.IProjectService projectsservice;
        private readonly ISchedulerService schedulerservice;
        private string searchtext;
        private ProjectViewModel selectedproject;
        private IBlockingTasks blockingTasks;
        private string importedProjectName;
        /// <summary>
        /// Shared instance returned by GetInstance; Dispose sets it back to null so the next call
        /// builds a new one.
        /// </summary>
        private static ProjectsViewModel _projectsViewModelInstance;

        /// <summary>
        /// The first call builds the instance from the given services, and any null argument falls
        /// back to the Splat Locator. Later calls ignore the first three arguments but still swap
        /// in cgatesvc. On every call, a connected service triggers a refresh.
        /// </summary>
        public static ProjectsViewModel GetInstance(
        IxneNor.CBus.Services.IDialogService dialogsvc = null,
        IxneNor.CBus.Services.IProjectService projectsvc = null,
        ISchedulerService schedulersvc = null,
        IxneNor.CBus.Commission.Interfaces.ICGateService cgatesvc = null
        )
        {

            if (_projectsViewModelInstance == null)
            {

                _projectsViewModelInstance = new ProjectsViewModel(dialogsvc, projectsvc, schedulersvc, cgatesvc);


            }

            _projectsViewModelInstance.UpdateCgateServiceInstance(cgatesvc);

            if (_projectsViewModelInstance.cgateservice.IsConnected)
            {
                // StartAsync starts the refresh without awaiting it, so GetInstance returns before
                // the project list has loaded.
                Observable.StartAsync(async () => await _projectsViewModelInstance.Refresh.Execute());
            }

            return _projectsViewModelInstance;

        }

        /// <summary>
        /// Resolves the service and rebuilds both can-execute observables. Commands created in the
        /// constructor keep the observables they were handed then, so reassigning these fields
        /// later does not change those commands.
        /// </summary>
        private void UpdateCgateServiceInstance(ICGateService cgatesvc)
        {

            cgateservice = cgatesvc ?? Locator.Current.GetService<ICGateService>();


            this.cancreate = this.WhenAnyValue(x => x.cgateservice.IsConnected, (bool connected) => connected);
            this.canrefresh = this.WhenAnyValue(x => x.cgateservice.IsConnected, (bool connected) => connected);

        }


        /// <summary>
        /// Services are resolved first because the pipeline below uses projectsservice and
        /// schedulerservice. UpdateCgateServiceInstance must run before Create and Refresh are
        /// built, because a null canExecute would leave those commands always enabled.
        /// </summary>
        private ProjectsViewModel(
            IxneNor.CBus.Services.IDialogService dialogsvc = null,
            IxneNor.CBus.Services.IProjectService projectsvc = null,
            ISchedulerService schedulersvc = null,
            ICGateService cgatesvc = null
        )
        {
            Log.Trace("Entered constructor");

            this.cgateservice = cgatesvc ?? Locator.Current.GetService<ICGateService>();
            this.dialogservice = dialogsvc ?? Locator.Current.GetService<IxneNor.CBus.Services.IDialogService>();
            this.projectsservice = projectsvc ?? Locator.Current.GetService<IxneNor.CBus.Services.IProjectService>();
            this.schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            this.blockingTasks = Locator.Current.GetService<IBlockingTasks>();

            // Each activation reloads the projects through ViewModelActivated.
            this.WhenActivated(async d => await this.ViewModelActivated(d));

            // Setting SearchText before WhenValueChanged makes the first emitted value an empty
            // string, and BuildFilter turns that into a pass-all filter.
            this.SearchText = "";
            // Throttle waits for a 250 ms pause, so typing "abc" quickly rebuilds the filter once,
            // with "abc".
            var searchfilter = this.WhenValueChanged(x => x.SearchText)
                .Throttle(TimeSpan.FromMilliseconds(250))
                .Select(BuildFilter);

            // Emits the comparer of the selected sort option, delivered on the thread pool
            // scheduler.
            var comparer = this.SortParameters.WhenAnyValue(x => x.SelectedItem)
                .Select(o => o.Comparer)
                .ObserveOn(this.schedulerservice.ThreadPool);

            // The starting request of page 1 and size 10 matches the PageParameters defaults.
            // DistinctUntilChanged drops repeated requests, and Sample passes on at most the
            // latest request per 100 ms.
            var pageprocessor = this.PageParameters.WhenChanged(vm => vm.PageSize, vm => vm.CurrentPage,
                    (_, size, page) => new PageRequest(page, size))
                .StartWith(new PageRequest(1, 10))
                .DistinctUntilChanged()
                .Sample(TimeSpan.FromMilliseconds(100));

            // Filter reapplies whenever searchfilter emits. Transform wraps each Project in a new
            // ProjectViewModel using ordered parallel options. ObserveOn moves the results to the
            // dispatcher before Do and Bind, because Projects and PageParameters are read by the
            // UI. UpdatePaging writes the page response back into PageParameters. cleanup owns the
            // whole subscription.
            this.cleanup = this.projectsservice.ObservableProjectsCache
                .Connect()
                .Filter(searchfilter)
                .Transform(project => new ProjectViewModel(project, this.projectsservice, this.schedulerservice, this.dialogservice),
                    new ParallelisationOptions(ParallelType.Ordered, 5))
                .Sort(comparer)
                .Page(pageprocessor)
                .ObserveOn(this.schedulerservice.Dispatcher)
                .Do(changes => this.PageParameters.UpdatePaging(changes.Response))
                .Bind(this.Projects)
                .Subscribe();

            // Keeps ProjectConversionInProgress in step with the service's conversion flag.
            this.projectconversiondisposable = this.WhenAnyValue(x => x.projectsservice.ProjectConversionIsRunning)
                .Subscribe((isrunning) => this.ProjectConversionInProgress = isrunning);

            // Projects holds only the current page, so NoMatches means the filtered page is empty.
            // DistinctUntilChanged raises the change only when that state flips.
            _ = this.WhenAnyValue(x => x.Projects.Count, (count) => count == 0).DistinctUntilChanged().ToProperty(this, x => x.NoMatches, out this.nomatches);

            this.UpdateCgateServiceInstance(cgatesvc);
            this.Create = ReactiveCommand.CreateFromTask(this.ExecuteCreate, this.cancreate);
            this.Import = ReactiveCommand.CreateFromTask(this.ExecuteImport);
            this.FilterByDescription = ReactiveCommand.Create(this.ExecuteFilterByDescription);
            this.FilterByName = ReactiveCommand.Create(this.ExecuteFilterByName);
         
            this.Refresh = ReactiveCommand.CreateFromTask(this.ExecuteRefresh, this.canrefresh);

            // Open is enabled only while a project is selected.
            var canopen = this.WhenAnyValue(x => x.SelectedProject, (ProjectViewModel selected) => selected != null);
            this.Open = ReactiveCommand.CreateFromTask(this.ExecuteOpen, canopen);

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Any exception in the import leads to a retry prompt, and the finally block removes the
        /// temporary .zip copy.
        /// </summary>
        private async Task ExecuteImport()
        {
            var dialog = new OpenFileDialog();
            var path = string.Empty;
            try
            {
                dialog.Filter = "C2Z Files  (*.c2z)|*.c2z";
                dialog.DefaultExt = ".c2z";
                dialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"C-Bus Commission\Projects\");

                var result = dialog.ShowDialog();

                if (result == true)
                {
                    var filename = dialog.FileName;

                    // The archive is read through a .zip copy placed beside the original: Site.c2z
                    // is copied to Site.zip in the same folder, overwriting any existing file.
                    path = Path.ChangeExtension(filename, ".zip");

                    File.Copy(filename, Path.ChangeExtension(filename, ".zip"), true);

                    using (ZipArchive archive = ZipFile.OpenRead(path))
                    {


                        // [..^1] strips the trailing backslash, so later path pieces are joined
                        // with an explicit "\\".
                        string targetpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), $@"C-Bus Commission\Projects\"[..^1]);

                        string specificPath = Path.GetFileNameWithoutExtension(filename);


                        var databasefile = string.Empty;

                        // Each .db entry appends its own name segment to targetpath, and
                        // databasefile ends as the last one found. With a single Site.db entry,
                        // targetpath becomes ...\Projects\Site.
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            if(entry.FullName.EndsWith(".db"))
                            {  
                                databasefile = entry.FullName;
                                targetpath += "\\"+Path.GetFileNameWithoutExtension(entry.Name); 

                            }                              
                        }


                        // An archive with no .db entry lands in the catch below and triggers the
                        // retry prompt.
                        if (string.IsNullOrEmpty(databasefile))
                        {
                            throw new InvalidDataException("The archive contains no project database.");
                        }

                        // A new folder is extracted directly. An existing folder goes through the
                        // checks below.
                        if (!System.IO.Directory.Exists(targetpath))
                        {
                            // no directory so extract
                            ZipFile.ExtractToDirectory(path, targetpath);
                        }
                        else
                        {

                            // An existing folder that lacks the database file is treated as
                            // incomplete: it is deleted and extracted again.
                            if (!System.IO.File.Exists(targetpath + "\\" + databasefile)) 
                            {
                                //no database, corrupt so tidy up
                                System.IO.Directory.Delete(targetpath, true);

                                ZipFile.ExtractToDirectory(path, targetpath);
                            }
                            else
                            {
                                // The folder and database both exist, so the user picks a name in
                                // the ProjectNameConflict window. A null or empty answer extracts
                                // nothing, but Refresh still runs.
                                this.ImportedProjectName = Path.GetFileNameWithoutExtension(databasefile);
                                var args = new SecondaryWindowArgs(SecondaryWindow.ProjectNameConflict, ImportedProjectName, this.dialogservice, this.schedulerservice);
                                string? chosenprojectname = await Interactions.DisplaySecondaryWindow.Handle(args) as string;
                                if (!string.IsNullOrEmpty(chosenprojectname))
                                {
                                    // Keeping the same name replaces the existing project folder
                                    // with the archive's contents.
                                    if (chosenprojectname.Equals(ImportedProjectName))
                                    {
                                    
                                        System.IO.Directory.Delete(targetpath, true);

                                        ZipFile.ExtractToDirectory(path, targetpath);

                                    }
                                    else
                                    {

                                        //create the new name
                                        var database = string.Empty;
                                        // With a new name, the archive is extracted into
                                        // Projects\<chosen>, replacing any folder already there,
                                        // and the database is renamed to match. For example,
                                        // choosing "Site2" for an archive holding Site.db gives
                                        // ...\Projects\Site2\Site2.db.
                                        var newloc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), $@"C-Bus Commission\Projects\"[..^1]);

                                        foreach (ZipArchiveEntry entry in archive.Entries)
                                        {

                                            if (entry.FullName.EndsWith(".db"))
                                            {
                                                database = entry.FullName;
                                                break;
                                            }
                                        }
                                        var newdatabasename = chosenprojectname + ".db";
                                        newloc += "\\" + Path.GetFileNameWithoutExtension(newdatabasename);

                                        if (Directory.Exists(newloc))
                                        {
                                            System.IO.Directory.Delete(newloc, true);
                                        }

                                        using (ZipArchive copyarchive = ZipFile.OpenRead(path))
                                        {

                                            ZipFile.ExtractToDirectory(path, newloc);
                                        }


                                        System.IO.File.Move(newloc + "\\" + database, newloc + "\\" + newdatabasename);


                                    }

                                }

                            }
                        }

                        // Runs after every path through the import that did not throw, including a
                        // cancelled name conflict.
                        await Refresh.Execute();
                    }
                }
            }
            catch (Exception ex)
            {
                // On Yes, the whole import restarts with a new file dialog. That retry is awaited
                // inside the catch, so this attempt's finally block runs only after the retry
                // finishes.
                Log.Error($"Import Project Dialog close failed " + ex.Message);

                var retryresult = await dialogservice.ShowConfirmationDialogAsync(global::IxneNor.CBus.Language.Projects.Project_Import, global::IxneNor.CBus.Language.Projects.Project_ImportRetry, DialogButton.OkCancel);
                if (retryresult != null && retryresult.Reason == DialogReason.Yes)
                {
                    await ExecuteImport();
                }
            }
            finally
            {
                // path stays empty when the file dialog is cancelled, so nothing is deleted then.
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
        }

        /// <summary>
        /// A null disposable skips loading. Errors here are only logged, unlike ExecuteRefresh,
        /// which also shows a dialog.
        /// </summary>
        private async Task ViewModelActivated(Action<IDisposable>? disposable)
        {
            if (null == disposable)
                return;
            
            try
            {
                // If projectsservice were null, the awaited value would be null and the await
                // would throw; the catch below logs that.
                await this.projectsservice?.GetProjectsAsync();
            }
            catch (Exception e)
            {
                Log.Error(e.GetType().Name + " - " + e.Message);
            }
        }

        public bool NoMatches => this.nomatches.Value;

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Clearing the static instance lets
        /// GetInstance build a fresh one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
                return;

            if (disposing)
            {
                this.cleanup.Dispose();
                this.projectconversiondisposable.Dispose();
                _projectsViewModelInstance = null;
            }

            base.Dispose(disposing);
            this.disposed = true;
        }

        /// <summary>
        /// These defaults must match the PageRequest(1, 10) that starts the paging stream.
        /// </summary>
        public PageParameterData PageParameters { get; } = new(1, 10);

        /// <summary>
        /// Holds only the view models for the current page; Bind fills it on the dispatcher.
        /// </summary>
        public IObservableCollection<ProjectViewModel> Projects { get; set; } = new ObservableCollectionExtended<ProjectViewModel>();

        public bool ProjectConversionInProgress { get => this.projectconversioninprogress; set => this.RaiseAndSetIfChanged(ref this.projectconversioninprogress, value); }

 
        public string SearchText { get => this.searchtext; set => this.RaiseAndSetIfChanged(ref this.searchtext, value); }


        public string ImportedProjectName { get => this.importedProjectName; set => this.RaiseAndSetIfChanged(ref this.importedProjectName, value); }


        public ProjectViewModel SelectedProject { get => this.selectedproject; set => this.RaiseAndSetIfChanged(ref this.selectedproject, value); }

        public ProjectSortParameterData SortParameters { get; set; } = new();

        /// <summary>
        /// A null, empty or whitespace search passes every project. Otherwise the filter matches a
        /// case-insensitive substring of Name, so "lab" matches "Main Lab".
        /// </summary>
        private static Func<Project, bool> BuildFilter(string searchfor)
        {

            return string.IsNullOrWhiteSpace(searchfor) 
                ? (Project p) => true 
                : (p) => p.Name.Contains(searchfor, StringComparison.OrdinalIgnoreCase);
           
        }


        public ReactiveCommand<Unit, Unit> Create { get; private set; }

        public ReactiveCommand<Unit, Unit> Import { get; private set; }

        /// <summary>
        /// When a project is open, the method first checks for blocking network work, asks for
        /// confirmation and closes the project. It then shows the new-project window and opens the
        /// name it returns.
        /// </summary>
        private async Task ExecuteCreate()
        {
            Log.Trace("Entered ExecuteCreate");
            try
            {
                var project = projectsservice.CurrentProject;

                if (project != null)
                {
                    var name = project.Name;

                    // Each blocking check logs the reason and returns without showing the user any
                    // dialog.
                    if (this.blockingTasks.AreAnyNetworkInOpeningState(BlockedOperations.CreateProject))
                    {
                        Log.Debug("Network is opening, so new project creation not possible.");
                        return;
                    }
                    else if (this.blockingTasks.IsNetworkScanRunning(BlockedOperations.CreateProject))
                    {
                        Log.Debug("Scan is running, so new project creation not possible.");
                        return;
                    }
                    else if (this.blockingTasks.AreAnyActiveNetworkJobToComplete(BlockedOperations.CreateProject))
                    {
                        Log.Debug("Deployment job are running, so new project creation not possible.");
                        return;
                    }
                    else
                    {
                        var result =
                            await dialogservice.ShowConfirmationDialogAsync(global::IxneNor.CBus.Language.Projects.Confirmation_ProjectSwitchCaption, string.Format(global::IxneNor.CBus.Language.Projects.Confirmation_ProjectSwitch, name), DialogButton.OkCancel);
                        // Only an explicit non-Yes answer cancels. A null result lets the switch go
                        // ahead.
                        if ((result != null) && (result.Reason != DialogReason.Yes))
                        {

                            return;

                        }

                        // If the current project fails to close, the creation stops here.
                        var success = await projectsservice.CloseCurrentProjectAsync();

                        if (!success)
                        {
                            return;
                        }
                    }
                }
                // Without a current project, creation comes straight here.
                var args = new SecondaryWindowArgs(SecondaryWindow.NewProject);
                var windowresult = await Interactions.DisplaySecondaryWindow.Handle(args);
                var newproject = windowresult as string;
                Log.Debug("newproject = " + newproject);
                // A blank result, such as a cancelled window, opens nothing.
                if(!string.IsNullOrWhiteSpace(newproject))
                {
                    await this.projectsservice.OpenProjectAsync(newproject);
                }

            }
            catch (CommandException e)
            {
                // Server command errors show the server's message. Other exceptions show their own
                // message.
                Log.Error($"Project creation failed. Server response: {e.ServerCode} {e.ServerMessage}");
                await dialogservice.ShowErrorDialogAsync(global::IxneNor.CBus.Language.Projects.Project_Create, "Project creation failed.\r\n\r\n" + e.ServerMessage);

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(global::IxneNor.CBus.Language.Projects.Project_Create, ex.Message);
            }

            Log.Trace("Exited ExecuteCreate");
        }





        public ReactiveCommand<Unit, Unit> FilterByDescription { get; private set; }

        /// <summary>
        /// Only logs entry and exit; the displayed list is filtered through SearchText in the
        /// pipeline.
        /// </summary>
        private void ExecuteFilterByDescription()
        {
            Log.Trace("Entered ExecuteFilterByDescription");
            Log.Trace("Exited ExecuteFilterByDescription");


        }

        public ReactiveCommand<Unit, Unit> FilterByName { get; private set; }

        private void ExecuteFilterByName()
        {
            Log.Trace("Entered ExecuteFilterByName");
            Log.Trace("Exited ExecuteFilterByName");
        }


        public ReactiveCommand<Unit, Unit> Open { get; private set; }

        /// <summary>
        /// The null check repeats the canopen rule, for calls that bypass the command. The project
        /// is opened by its Name.
        /// </summary>
        private async Task ExecuteOpen()
        {
            Log.Trace("Entered ExecuteOpen");

            if (this.SelectedProject == null)
            {
                Log.Error("SelectedProject is null");
                return;
            }

            Log.Debug("SelectedProject = " + this.SelectedProject.Name);


            await this.projectsservice.OpenProjectAsync(this.SelectedProject.Name);



            Log.Trace("Exited ExecuteOpen");
        }


        public ReactiveCommand<Unit, Unit> Refresh { get; private set; }

        private IObservable<bool> cancreate;
        private IObservable<bool> canrefresh;

        /// <summary>
        /// The returned data is discarded; Projects is fed from ObservableProjectsCache through the
        /// constructor's pipeline.
        /// </summary>
        public async Task ExecuteRefresh()
        {
            try
            {
                if (this.projectsservice == null)
                {
                    Log.Error("Service reference projectsservice is null");
                    return;
                }
                else
                {
                    var data = await this.projectsservice.GetProjectsAsync();
                }
            }
            catch (ConnectionException ce)
            {
                // A lost C-Gate connection gets fixed guidance text. Any other error shows its own
                // message below.
                Log.Error(ce.GetType().Name + " - " + ce.Message);

                await this.dialogservice.ShowErrorDialogAsync(
                    "Refresh Projects", "Not connected to C-Gate. Check that it is running.");

            }
            catch (Exception e)
            {
                Log.Error(e.GetType().Name + " - " + e.Message);

                await this.dialogservice.ShowErrorDialogAsync("Refresh Projects", e.Message);

            }
        }


    }
}
