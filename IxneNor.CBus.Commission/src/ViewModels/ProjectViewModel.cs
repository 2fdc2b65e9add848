/*
 * Backs one project entry in a project list with four commands, open, delete, export and rename,
 * all enabled by the same rule: the project is Converted and is not the project currently open.
 * Services come from the constructor arguments or, when those are null, from the Splat locator.
 * Opening switches away from any current project only after the blocking-task checks pass and the
 * user confirms. A server rejection of an incompatible project leads to a schema migration that
 * reopens the project on success. The commands are held in a composite disposable that Dispose
 * releases.
 */
using static Splat.DependencyResolverMixins;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.IO;
using System.IO.Compression;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Holds a project's name, description and conversion state as change-notifying properties; the
    /// Project model is read once in the constructor and not kept.
    /// </summary>
    public class ProjectViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Both substrings must appear in a server message with code 408 for ExecuteOpenAsync to
        /// treat the failure as an incompatible project schema.
        /// </summary>
        private const string PROJECT_LOAD_FAILED = "Project load failed";
        private const string INCOMPATIBLE_PROJECT = "Incompatible project";
        private string name;
        private ProjectSqlConversionState conversionstate = ProjectSqlConversionState.Unknown;
        private string description;
        /// <summary>
        /// Owns the four commands and is disposed once in Dispose.
        /// </summary>
        private readonly CompositeDisposable disposables;
        private bool disposed;

        private readonly IProjectService projectservice;
        private readonly ISchedulerService schedulerservice;
        private readonly IDialogService dialogservice;
        private readonly ISettingsService settingservice;
        /// <summary>
        /// Asked before a project switch whether network opening, scanning or jobs block it.
        /// </summary>
        private readonly IBlockingTasks blockingTasks;

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectViewModel(
            Project project,
            IProjectService? projectsvc = null,
            ISchedulerService? schedulersvc = null,
            IDialogService? dialogsvc = null,
            ISettingsService? settingsvc = null,
            IBlockingTasks? blTasks = null)
        {
            this.disposables = new CompositeDisposable();
            // The trailing ! only silences the nullable warning; no null check is made on the
            // located services.
            this.projectservice = projectsvc ?? Splat.Locator.Current.GetService<IProjectService>()!;
            this.schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>()!;
            this.dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>()!;
            this.settingservice = settingsvc ?? Splat.Locator.Current.GetService<ISettingsService>()!;
            this.blockingTasks = blTasks ?? Splat.Locator.Current.GetService<IBlockingTasks>()!;

            // Set before the commands are built, so the first evaluation of the can-execute
            // observables already sees the project's state.
            this.ConversionState = project.ConversionState;
            this.Description = project.Description;
            this.Name = project.Name;

            Log.Debug($"{nameof(this.Name)} = {this.Name}, {nameof(this.ConversionState)} = {this.ConversionState}");

            // True only when the state is Converted and either no project is open or the open one
            // has another name; e.g. Converted with CurrentProject named "A" gives true for Name
            // "B" and false for Name "A". DistinctUntilChanged passes on only actual changes in
            // the result.
            IObservable<bool> canDelete = this.WhenAnyValue(
                x => x.ConversionState, x => x.projectservice.CurrentProject,
                (state, e) => state is ProjectSqlConversionState.Converted && (e is null || e.Name != this.Name))
                .DistinctUntilChanged();

            // Same rule as canDelete, so Open cannot target the project already open.
            IObservable<bool> canOpen = this.WhenAnyValue(
                x => x.ConversionState, x => x.projectservice.CurrentProject,
                (state, f) => state is ProjectSqlConversionState.Converted && (f is null || f.Name != this.Name))
                .DistinctUntilChanged();

            // Same rule; Export is unavailable for the open project.
            IObservable<bool> canExport = this.WhenAnyValue(
                x => x.ConversionState, x => x.projectservice.CurrentProject,
                (state, g) => state is ProjectSqlConversionState.Converted && (g is null || g.Name != this.Name))
                .DistinctUntilChanged();

            // Same rule as the other three commands.
            IObservable<bool> canRename = this.WhenAnyValue(
                x => x.ConversionState, x => x.projectservice.CurrentProject,
                (state, h) => state is ProjectSqlConversionState.Converted && (h is null || h?.Name != this.Name))
                .DistinctUntilChanged();

            // Delete command
            this.Delete = ReactiveCommand.CreateFromTask(this.ExecuteDeleteAsync, canDelete).DisposeWith(this.disposables);

            // Open command
            this.Open = ReactiveCommand.CreateFromTask(this.ExecuteOpenAsync, canOpen).DisposeWith(this.disposables);

            // Export command
            this.Export = ReactiveCommand.CreateFromTask(this.ExecuteExportC2ZFileAsync, canExport).DisposeWith(this.disposables);

            //Rename command
            this.Rename = ReactiveCommand.CreateFromTask(this.ExecuteRenameAsync, canRename).DisposeWith(this.disposables);
        }

        /// <summary>
        /// Used as the project key in every project service call made here.
        /// </summary>
        public string Name
        {
            get => this.name;
            set => this.RaiseAndSetIfChanged(ref this.name, value);
        }

        public ProjectSqlConversionState ConversionState
        {
            get => this.conversionstate;
            set => this.RaiseAndSetIfChanged(ref this.conversionstate, value);
        }

        public string Description
        {
            get => this.description;
            set => this.RaiseAndSetIfChanged(ref this.description, value);
        }

        /// <summary>
        /// Delete returns the project name on every path; Open and Rename return it on normal
        /// completion and an empty string after an error.
        /// </summary>
        public ReactiveCommand<Unit, string> Delete { get; set; }

        public ReactiveCommand<Unit, string> Open { get; set; }

        public ReactiveCommand<Unit, Unit> Export { get; set; }

        public ReactiveCommand<Unit, string> Rename { get; set; }

        private async Task<string> ExecuteOpenAsync()
        {
            try
            {
                // Becomes true only when no project was open and window layout is not remembered;
                // the switch path writes false to the settings service.
                bool triggerLayoutChange = false;
                Project? currentproject = this.projectservice.CurrentProject;
                if (currentproject != null)
                {
                    string projectname = currentproject.Name;
                    // The three blocking checks run in order, and any one that reports a blocking
                    // operation returns the name with the current project still open.
                    bool isAnyNetworkOpening = this.blockingTasks.AreAnyNetworkInOpeningState(BlockedOperations.SwitchProject);
                    if (isAnyNetworkOpening)
                    {
                        Log.Debug($"Network is opening, so switch projects not possible.");
                        return this.Name;
                    }

                    bool isnetworkScanRunning = this.blockingTasks.IsNetworkScanRunning(BlockedOperations.SwitchProject);
                    if (isnetworkScanRunning)
                    {
                        Log.Debug($"Scan is running, so switch projects not possible.");
                        return this.Name;
                    }

                    bool areAnyActiveNetworkJob = blockingTasks.AreAnyActiveNetworkJobToComplete(BlockedOperations.SwitchProject);
                    if (areAnyActiveNetworkJob)
                    {
                        Log.Debug($"Deployment job are running, so switch projects not possible.");
                        return this.Name;
                    }

                    DialogResult? result = await this.dialogservice.ShowConfirmationDialogAsync(
                        IxneNor.CBus.Language.Projects.Confirmation_ProjectSwitchCaption,
                        string.Format(IxneNor.CBus.Language.Projects.Confirmation_ProjectSwitch, projectname),
                        DialogButton.YesNo);

                    // A null dialog result counts as consent, so only an explicit non-Yes answer
                    // cancels the switch.
                    if (result is not null && result.Reason is not DialogReason.Yes)
                    {
                        Log.Debug("User chose not to switch projects");
                        return this.Name;
                    }
                    Log.Info("Closing current project " + projectname);
                    // Opening runs in a continuation on the captured UI synchronization context
                    // and only if closing returned true; Unwrap makes this await also wait for the
                    // inner open so its exceptions reach the catches below. If closing threw,
                    // reading task.Result rethrows it wrapped in an AggregateException, which
                    // reaches the general catch.
                    await this.projectservice.CloseCurrentProjectAsync().ContinueWith(async task =>
                    {
                        if (!task.Result) { return; }
                        Log.Info("Opening project " + this.Name);
                        await this.projectservice.OpenProjectAsync(this.Name);
                    },
                    TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
                }
                else
                {
                    if (!this.settingservice.Settings.General.Layout.RememberWindowLayout)
                    {
                        triggerLayoutChange = true;
                    }
                    Log.Info("Opening project " + this.Name);
                    await this.projectservice.OpenProjectAsync(this.Name);
                }
                this.settingservice.IsLayoutChangeTriggered = triggerLayoutChange;
                return this.Name;
            }
            catch (CommandException ex)
            {
                // E.g. ServerCode 408 with a message containing both marker strings goes to the
                // schema upgrade, while 408 with any other message falls through to the error
                // dialog.
                if (ex.ServerCode == 408 &&
                    ex.ServerMessage.Contains(PROJECT_LOAD_FAILED) &&
                    ex.ServerMessage.Contains(INCOMPATIBLE_PROJECT))
                {
                    // The upgrade path reopens the project itself on success, so this call returns
                    // an empty string either way.
                    await this.ConfirmAndUpgradeDbSchema();
                    return string.Empty;
                }

                Log.Error($"{ex.GetType().Name}: {ex.Message} ({ex.ServerCode}: {ex.ServerMessage})");
                await this.dialogservice.ShowErrorDialogAsync(this.Name, ex.Message);
                return string.Empty;
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                await this.dialogservice.ShowErrorDialogAsync(this.Name, ex.Message);
                return string.Empty;
            }
        }

        private async Task ExecuteExportC2ZFileAsync()
        {
            try
            {
                // The suggested file name is the project name, an underscore, the current date
                // formatted yyyyMMdd and .c2z; e.g. Name "Home" gives Home_ followed by eight
                // digits and .c2z.
                SaveFileDialog savedlg = new SaveFileDialog
                {
                    Filter = "C2Z Files  (*.c2z)|*.c2z",
                    DefaultExt = ".c2z",
                    Title = "Export",
                    InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"C-Bus Commission\Projects\"),
                    FileName = this.Name + "_" + DateTime.Now.ToString("yyyyMMdd") + ".c2z"
                };
                // The source is the project's own folder under the same Projects folder the dialog
                // starts in, zipped as it stands on disk.
                string currentProjectPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"C-Bus Commission\Projects\") + this.Name;
                bool? result = savedlg.ShowDialog();
                if (result == true)
                {
                    // An existing target is removed first because ZipFile.CreateFromDirectory
                    // throws when the destination file already exists.
                    if (File.Exists(savedlg.FileName)) File.Delete(savedlg.FileName);
                    ZipFile.CreateFromDirectory(currentProjectPath, savedlg.FileName);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Export Project Dialog close failed {ex.Message}");
                // Any failure, from the dialog, the delete or the zip step, offers a retry that
                // restarts the whole export with a new save dialog.
                DialogResult? result = await this.dialogservice.ShowConfirmationDialogAsync(
                            IxneNor.CBus.Language.Projects.Project_Export,
                            IxneNor.CBus.Language.Projects.Project_ExportRetry,
                            DialogButton.YesNo);

                if (result != null && result?.Reason is DialogReason.Yes)
                {
                    this.ExecuteExportC2ZFileAsync();
                }
                return;
            }
        }

        /// <summary>
        /// Shows ConversionInProgress during the migration and restores the previous state
        /// afterwards whether or not it succeeded; since all four commands require Converted, they
        /// are disabled while the migration runs.
        /// </summary>
        private async Task ConfirmAndUpgradeDbSchema()
        {
            await this.dialogservice.ShowInformationDialogAsync(IxneNor.CBus.Language.Projects.ProjectUpgrade, IxneNor.CBus.Language.Projects.ProjectUpgradeConfirmation);
            ProjectSqlConversionState previousstate = this.ConversionState;
            this.ConversionState = ProjectSqlConversionState.ConversionInProgress;
            if (await this.UpgradeDbSchema())
            {
                // Reopening goes through the full open flow again, so if the server still reports
                // an incompatible project, this method runs again.
                await this.ExecuteOpenAsync();
            }
            this.ConversionState = previousstate;
        }

        /// <summary>
        /// Returns true once MigrateProjectDb completes; after a CommandException each Yes starts a
        /// fresh attempt by recursion and any other answer returns false. Exceptions of other types
        /// are not caught here and reach the caller.
        /// </summary>
        private async Task<bool> UpgradeDbSchema()
        {
            try
            {
                await this.projectservice.MigrateProjectDb(this.Name);
                return true;
            }
            catch (CommandException ex)
            {
                DialogResult? result = await this.dialogservice.ShowConfirmationDialogAsync(
                    IxneNor.CBus.Language.Projects.ProjectUpgrade,
                    string.Format(IxneNor.CBus.Language.Projects.ProjectUpgradeFailed, ex.ServerCode, ex.ServerMessage),
                    DialogButton.YesNo);

                if (result.Reason == DialogReason.Yes)
                {
                    return await this.UpgradeDbSchema();
                }
                return false;
            }
        }

        private async Task<string> ExecuteRenameAsync()
        {
           
                try
                {
                    var args = new SecondaryWindowArgs(SecondaryWindow.RenameProject, this.Name);
                    // The rename window is shown through a ReactiveUI interaction; its output is
                    // cast with as, so a non-string output becomes null and is handled like an
                    // empty name.
                    string newname = (await Interactions.DisplaySecondaryWindow.Handle(args)) as string;
                    this.Log.Debug("newname = " + newname);

                    if (String.IsNullOrWhiteSpace(newname))
                    {
                        this.Log.Debug("New project name was empty, returning current name");
                        return Name;
                    }

                    this.Log.Info("Renaming project from " + this.Name + " to " + newname);
                    await this.projectservice.RenameProjectAsync(this.Name, newname);

                    // Returns the old name, since this view model's Name is not updated by the
                    // rename.
                    return this.Name;
                }
                catch (CommandException ex)
                {
                    this.Log.Error($"{ex.GetType().Name}: {ex.Message} ({ex.ServerCode}: {ex.ServerMessage})");
                    await this.dialogservice.ShowErrorDialogAsync(Common.Rename + " " + this.Name, ex.Message);
                    return String.Empty;
                }
                catch (Exception ex)
                {
                    this.Log.Error($"{ex.GetType().Name}: {ex.Message}");
                    await this.dialogservice.ShowErrorDialogAsync(Common.Rename + " " + this.Name, ex.Message);
                    return String.Empty;
                }
        }


        private async Task<string> ExecuteDeleteAsync()
        {
            try
            {
                Project? currentproject = this.projectservice.CurrentProject;
                // Checked again at run time, so invoking Delete while this project is open shows
                // an error instead of deleting.
                if (currentproject != null && currentproject.Name == this.Name)
                {
                    Log.Warn("Project " + this.Name + " is currently open and cannot be deleted");
                    await this.dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Projects.Error_Project_DeleteNotAllowed + " " + this.Name, IxneNor.CBus.Language.Projects.Error_Project_Open);
                    return this.Name;
                }

                // ask for confirmation
                DialogResult? result = await this.dialogservice.ShowConfirmationDialogAsync(
                    Common.Delete + " " + this.Name,
                    IxneNor.CBus.Language.Projects.Confirmation_Delete,
                    DialogButton.YesNoCancel);

                // Only an explicit Yes deletes; No, Cancel or a null result falls through to the
                // final return, unlike the switch confirmation in ExecuteOpenAsync.
                if (result is not null && result.Reason is DialogReason.Yes)
                {
                    Log.Info("Deleting project " + this.Name);
                    await this.projectservice.DeleteProjectAsync(this.Name);
                    return this.Name;
                }
                Log.Info("User chose not to delete project " + this.Name);
            }
            catch (CommandException ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message} ({ex.ServerCode}: {ex.ServerMessage})");
                await this.dialogservice.ShowErrorDialogAsync(Common.Delete + " " + this.Name, ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                await this.dialogservice.ShowErrorDialogAsync(Common.Delete + " " + this.Name, ex.Message);
            }
            return this.Name;
        }
        /// <summary>
        /// The disposed flag makes repeated calls release the commands only once; base disposal
        /// runs on both the disposing and the non-disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed) { return; }
            if (disposing)
            {
                this.disposables.Dispose();
            }
            base.Dispose(disposing);
            this.disposed = true;
        }
    }
}
