/*
 * Presents the deployment queue as two grids: one for jobs that are not yet completed and one for
 * completed jobs, both fed from the queue service's job list and narrowed by a search term. The
 * constructor gets its services from the Splat locator. It then builds each command's enable
 * condition from the selected tab, the grid selections and whether any job is in the Error,
 * Pending or Completed state. The grid bindings and the tab title counters are built only when the
 * view activates, and their subscriptions go to the activation's dispose callback. Most commands
 * ask for confirmation through the dialog service and then call the queue service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class DeploymentQueueViewModel : BaseViewModel
    {
        /// <summary>
        /// These values are compared with SelectedTabIndex; any index other than TabActive or
        /// TabCompleted, such as TabUnknown, makes the selection-based remove condition a constant
        /// false.
        /// </summary>
        public const int TabUnknown = -1;
        public const int TabActive = 0;
        public const int TabCompleted = 1;

        private readonly IDialogService dialogservice;
        private readonly ILiveNetworkService livenetworkservice;
        private readonly ISchedulerService schedulerservice;
        private readonly IDeploymentQueueService deploymentqueueservice;

        /// <summary>
        /// Both lists start empty so the Any() checks in the command conditions work before the
        /// view supplies a selection. RaiseAndSetIfChanged only notifies when a different list
        /// instance is assigned, so the conditions update only when the view replaces the list, not
        /// when it edits it in place.
        /// </summary>
        private IList<DeploymentQueueRowModel> selecteddevicesfromactivegrid = new List<DeploymentQueueRowModel>();
        private IList<DeploymentQueueRowModel> selecteddevicesfromcompletedgrid = new List<DeploymentQueueRowModel>();

        /// <summary>
        /// These are filled by the Bind calls in ViewModelActivated and exposed read-only as
        /// ActiveJobs and CompletedJobs.
        /// </summary>
        private DynamicData.Binding.ObservableCollectionExtended<DeploymentQueueRowModel> activejobs = new();
        private DynamicData.Binding.ObservableCollectionExtended<DeploymentQueueRowModel> completedjobs = new();

        /// <summary>
        /// Both are assigned in ViewModelActivated, so the title properties hold values only after
        /// activation.
        /// </summary>
        private ObservableAsPropertyHelper<string> completedtitlehelper;
        private ObservableAsPropertyHelper<string> activetitlehelper;

        private int selectedtabindex;
        private string searchterm;

        public DeploymentQueueViewModel()
        {
            Log.Trace("Entered Constructor (DeploymentQueueViewModel)");

            // The service locator is used instead of constructor parameters; the queue and
            // scheduler services are used a few lines below, so they must be registered before
            // this view model is built.
            dialogservice = Splat.Locator.Current.GetService<IDialogService>();
            livenetworkservice = Splat.Locator.Current.GetService<ILiveNetworkService>();
            schedulerservice = Splat.Locator.Current.GetService<ISchedulerService>();
            deploymentqueueservice = Splat.Locator.Current.GetService<IDeploymentQueueService>();

            this.WhenActivated(dispose => ViewModelActivated(dispose));

            // Each observable gives the current tab test at once and again on every change of
            // SelectedTabIndex; they gate the tab-specific bulk removes.
            var istabactive = this.WhenAnyValue(x => x.SelectedTabIndex).Select(s => s == TabActive);
            var istabcompleted = this.WhenAnyValue(x => x.SelectedTabIndex).Select(s => s == TabCompleted);

            // Commands for Queue Ribbon
            var cancreatecommandcanexecute = Observable.Return(false);
           
            // Each of the three state checks below subscribes to this change set on its own.
            // AutoRefresh re-runs the filter when a job raises a property change, so a job moving
            // from Pending to Error updates both flags without being re-added.
            var changeset = deploymentqueueservice.Jobs.Connect();

            // IsNotEmpty emits true while at least one job passes the filter and false once none
            // does.
            var anyfailedobservable = changeset
                .AutoRefresh()
                .Filter(job => job.State == NetworkJobState.Error)
                .IsNotEmpty();

            var anyworkingobservable = changeset
                .AutoRefresh()
                .Filter(job => job.State == NetworkJobState.Pending)
                .IsNotEmpty();

            var anycompletedobservable = changeset
                .AutoRefresh()
                .Filter(job => job.State == NetworkJobState.Completed)
                .IsNotEmpty();

            var retryallcommandcanexecute = Observable.Return(false);

            // A bulk remove is enabled only on its tab and only while a matching job exists. For
            // example, on tab 0 with one Error job this gives true, and switching to tab 1 gives
            // false. The results are observed on the dispatcher because the UI reads command
            // enablement.
            var removeallfailedcommandcanexecute = istabactive.CombineLatest(anyfailedobservable, (a, b) => a && b)
                .ObserveOn(schedulerservice.Dispatcher);

            var removeallworkingcommandcanexecute = istabactive.CombineLatest(anyworkingobservable, (a, b) => a && b)
                .ObserveOn(schedulerservice.Dispatcher);

            var removeallcompletedcommandcanexecute = istabcompleted.CombineLatest(anycompletedobservable, (a, b) => a && b)
                .ObserveOn(schedulerservice.Dispatcher);

            var cmretrycommandcanexecute = Observable.Return(false);

            // The active selection counts as removable only if it is non-empty and none of its
            // rows is InProgress; a selection of one Pending and one InProgress row gives false.
            var removeselectedactivedevicesobservable = this.WhenAnyValue(x => x.SelectedDevicesFromActiveGrid).Select(devices => devices.Any() && devices.All(d => d.Status != DeploymentStatus.InProgress));
            var removeselectedcompleteddevicesobservable = this.WhenAnyValue(x => x.SelectedDevicesFromCompletedGrid).Select(devices => devices.Any());

            // Switch follows only the observable for the current tab and drops the previous one,
            // so after a tab change only that tab's selection drives the result.
            var removeselectedcommandcanexecute = this.WhenAnyValue(x => x.SelectedTabIndex).Select(tabindex => tabindex switch
            {
                TabActive => removeselectedactivedevicesobservable,
                TabCompleted => removeselectedcompleteddevicesobservable,
                _ => Observable.Return(false),
            }).Switch();

            // This condition enables the ribbon's remove-selected command whenever the queue holds
            // any job, whatever is selected. ExecuteRemoveSelectedAsync checks the selection
            // itself.
            var cmremoveselectedcommandcanexecute = deploymentqueueservice.Jobs.Connect()
                .IsNotEmpty()
                .ObserveOn(schedulerservice.Dispatcher);

            // Each command runs its task only while the paired observable is true, and
            // ReactiveCommand also disables it while it is running. The retry commands are paired
            // with constant false conditions here.
            RetryCommand = ReactiveCommand.CreateFromTask(ExecuteRetry, cancreatecommandcanexecute);
            RetryAllCommand = ReactiveCommand.CreateFromTask(ExecuteRetryAll, retryallcommandcanexecute);
            RemoveSelectedCommand = ReactiveCommand.CreateFromTask(ExecuteRemoveSelectedAsync, cmremoveselectedcommandcanexecute);
            RemoveAllFailedCommand = ReactiveCommand.CreateFromTask(ExecuteRemoveFailedAsync, removeallfailedcommandcanexecute);
            RemoveAllWaitingCommand = ReactiveCommand.CreateFromTask(ExecuteRemoveWaitingAsync, removeallworkingcommandcanexecute);
            RemoveAllCompletedCommand = ReactiveCommand.CreateFromTask(ExecuteRemoveCompletedAsync, removeallcompletedcommandcanexecute);

            // Commands for context menu
            ContextMenuRetryCommand = ReactiveCommand.CreateFromTask(ExecuteRetry, cmretrycommandcanexecute);
            ContextRemoveSelectedCommand = ReactiveCommand.CreateFromTask(ExecuteRemoveSelectedAsync, removeselectedcommandcanexecute);

            // Commands for Test stuff

            TestAddDummyCommand = ReactiveCommand.CreateFromTask(ExecuteTest);
            TestAddFailingCommand = ReactiveCommand.CreateFromTask(ExecuteTestFailing);

            Log.Trace("Exited Constructor (DeploymentQueueViewModel)");
        }

        /// <summary>
        /// Runs on each activation and rebuilds every pipeline, so the rows come from the service's
        /// current jobs and not from an earlier activation.
        /// </summary>
        public void ViewModelActivated(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ViewModelActivated)");

            // Reset active networks
            completedjobs.Clear();
            // The pipelines below refill activejobs with every job not in the Completed state
            // (Pending and Error included) and completedjobs with the Completed ones. Each job is
            // wrapped in a DeploymentQueueRowModel, which DisposeMany disposes when its job leaves
            // the set. The 25 passed to Bind is DynamicData's reset threshold: a change set larger
            // than that replaces the contents with one reset notification.
            activejobs.Clear();

            // A new predicate is produced once SearchTerm has been unchanged for 100 ms, and
            // Filter(searchtermfilter) re-tests every row against the newest one. Matching is a
            // case-insensitive substring test; for example, the term "net" matches a row whose
            // TargetNetwork is "Network X".
            var searchtermfilter = this.WhenAnyValue(x => x.SearchTerm)
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(schedulerservice.Dispatcher)
                .Select(term => new Func<DeploymentQueueRowModel, bool>((model) =>
                    {
                        // if there's no term just return everything
                        if (string.IsNullOrWhiteSpace(term))
                        {
                            // A null, empty or whitespace term lets every row through, so clearing
                            // the search shows the whole queue.
                            return true;
                        }

                        // case insensitive match, if we find it return it as a match
                        term = term.ToLower();

                        // Only these three fields are searched; a term that appears only in
                        // another row property does not match.
                        if (model.Message.ToLower().Contains(term) || model.Activity.ToLower().Contains(term) || model.TargetNetwork.ToLower().Contains(term))
                        {
                            return true;
                        }

                        // not a match, so don't return this item
                        return false;
                    }
                ));

            // Active Networks
            dispose(deploymentqueueservice.Jobs.Connect()
                .AutoRefresh()
                .Filter(job => job.State != NetworkJobState.Completed)
                .Transform(job => new DeploymentQueueRowModel(job))
                .DisposeMany()
                .ObserveOn(schedulerservice.Dispatcher)
                .Filter(searchtermfilter)
                .Bind(activejobs, 25).Subscribe());

            // Deployment history
            dispose(deploymentqueueservice.Jobs.Connect()
                .AutoRefresh()
                .Filter(job => job.State == NetworkJobState.Completed)
                .Transform(job => new DeploymentQueueRowModel(job))
                .DisposeMany()
                .ObserveOn(schedulerservice.Dispatcher)
                .Filter(searchtermfilter)
                .Bind(completedjobs, 25).Subscribe());

            // Completed title
            var anyactiveobservable = completedjobs.ToObservableChangeSet().AutoRefresh();

            // Counts the rows bound into completedjobs, so the title follows the search filter and
            // not the whole queue. With 7 completed jobs of which 2 match the search, the title
            // ends in "(2)". The initial value shows "(0)" until the first count arrives.
            completedtitlehelper = anyactiveobservable.Count()
                .Select(count => $"{DeploymentQueue.TitleCompleted} ({count})")
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, x => x.CompletedTitle, initialValue: $"{DeploymentQueue.TitleCompleted} (0)");

            // The active tab title works the same way, counting the filtered rows in activejobs.
            var anyworkingobservable = activejobs.ToObservableChangeSet().AutoRefresh();

            activetitlehelper = anyworkingobservable.Count()
                .Select(count => $"{DeploymentQueue.TitleActive} ({count})")
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, x => x.ActiveTitle, initialValue: $"{DeploymentQueue.TitleActive} (0)");

            Log.Trace("Exited (ViewModelActivated)");
        }

        /// <summary>
        /// The view assigns these lists; the remove conditions and ExecuteRemoveSelectedAsync read
        /// them.
        /// </summary>
        public IList<DeploymentQueueRowModel> SelectedDevicesFromActiveGrid
        {
            get => selecteddevicesfromactivegrid;
            set => this.RaiseAndSetIfChanged(ref selecteddevicesfromactivegrid, value);
        }

        public IList<DeploymentQueueRowModel> SelectedDevicesFromCompletedGrid
        {
            get => selecteddevicesfromcompletedgrid;
            set => this.RaiseAndSetIfChanged(ref selecteddevicesfromcompletedgrid, value);
        }

        public DynamicData.Binding.IObservableCollection<DeploymentQueueRowModel> ActiveJobs => activejobs;

        public DynamicData.Binding.IObservableCollection<DeploymentQueueRowModel> CompletedJobs => completedjobs;

        /// <summary>
        /// These titles are valid only after ViewModelActivated has assigned the helpers.
        /// </summary>
        public string ActiveTitle => activetitlehelper.Value;

        public string CompletedTitle => completedtitlehelper.Value;

        public int SelectedTabIndex
        {
            get => selectedtabindex;
            set => this.RaiseAndSetIfChanged(ref selectedtabindex, value);
        }

        /// <summary>
        /// Changes take effect in both grids after the 100 ms throttle set up in
        /// ViewModelActivated.
        /// </summary>
        public string SearchTerm
        {
            get => searchterm;
            set => this.RaiseAndSetIfChanged(ref searchterm, value);
        }

        public ReactiveCommand<Unit, Unit> RetryCommand { get; }

        public ReactiveCommand<Unit, Unit> RetryAllCommand { get; }

        public ReactiveCommand<Unit, Unit> RemoveSelectedCommand { get; }

        public ReactiveCommand<Unit, Unit> RemoveAllCommand { get; }

        public ReactiveCommand<Unit, Unit> RemoveAllFailedCommand { get; }

        public ReactiveCommand<Unit, Unit> RemoveAllWaitingCommand { get; }

        public ReactiveCommand<Unit, Unit> RemoveAllCompletedCommand { get; }

        public ReactiveCommand<Unit, Unit> ContextMenuRetryCommand { get; }

        public ReactiveCommand<Unit, Unit> ContextRemoveSelectedCommand { get; }

        public ReactiveCommand<Unit, Unit> TestAddDummyCommand { get; }

        public ReactiveCommand<Unit, Unit> TestAddFailingCommand { get; }

        /// <summary>
        /// Removes pending jobs only when the answer is Yes. Cancel is the default button, and any
        /// other answer leaves the queue unchanged.
        /// </summary>
        private async Task ExecuteRemoveWaitingAsync()
        {
            Log.Trace("Entered (ExecuteRemoveWaitingAsync)");

            var result = await dialogservice.ShowConfirmationDialogAsync(
                DeploymentQueue.Confirmation_RemoveWaitingCaption,
                DeploymentQueue.Confirmation_RemoveWaitingMessage,
                DialogButton.Cancel);

            // Came back with a YES?
            if (result.Reason == DialogReason.Yes)
            {
                await deploymentqueueservice.RemovePendingJobsAsync();
            }

            Log.Trace("Exited (ExecuteRemoveWaitingAsync)");
        }

        /// <summary>
        /// This command is enabled only on the active tab while at least one job is in the Error
        /// state.
        /// </summary>
        private async Task ExecuteRemoveFailedAsync()
        {
            Log.Trace("Entered (ExecuteRemoveFailedAsync)");

            // Yes removes the failed jobs and No retries them. Any other reason,
            // including Cancel, leaves them untouched.
            var result = await dialogservice.ShowCustomDialogAsync(
                    Common.Confirmation,
                     DeploymentQueue.Confirmation_RemoveFailedCaption,
                     DeploymentQueue.Confirmation_RemoveFailedMessage,
                     new DialogButton[] { DialogButton.Yes, DialogButton.No, DialogButton.Cancel },
                     DialogButton.Cancel,
                     DialogType.Confirmation);

            // Came back with a YES?
            if (result.Reason == DialogReason.Yes)
            {
                await deploymentqueueservice.RemoveFailedJobsAsync();
            }

            // Came back with a No, try to retry
            else if (result.Reason == DialogReason.No)
            {
                await deploymentqueueservice.RetryFailedJobsAsync();
            }

            Log.Trace("Exited (ExecuteRemoveFailedAsync)");
        }

        /// <summary>
        /// Unlike the other bulk removals, this one removes completed jobs without asking for
        /// confirmation.
        /// </summary>
        private async Task ExecuteRemoveCompletedAsync()
        {
            Log.Trace("Entered (ExecuteRemoveCompletedAsync)");

            await deploymentqueueservice.RemoveCompletedJobsAsync();

            Log.Trace("Exited (ExecuteRemoveCompletedAsync)");
        }

        /// <summary>
        /// Confirms with Cancel as the default and empties the queue only on Yes.
        /// </summary>
        private async Task ExecuteRemoveAllAsync()
        {
            Log.Trace("Entered (ExecuteRemoveAllAsync)");

            var result = await dialogservice.ShowConfirmationDialogAsync(
                    DeploymentQueue.Confirmation_RemoveAllCaption,
                    DeploymentQueue.Confirmation_RemoveAllMessage,
                    DialogButton.Cancel);

            // Came back with a YES?
            if (result.Reason == DialogReason.Yes)
            {
                await deploymentqueueservice.RemoveAllJobsAsync();
            }

            Log.Trace("Exited (ExecuteRemoveAllAsync)");
        }

        /// <summary>
        /// What happens depends on the tab. On the active tab it applies the same rule as the
        /// context-menu condition (non-empty, nothing InProgress) and then asks for confirmation.
        /// On the completed tab it removes the selected jobs without a dialog, and any other tab
        /// index does nothing.
        /// </summary>
        private async Task ExecuteRemoveSelectedAsync()
        {
            Log.Trace("Entered (ExecuteRemoveSelectedAsync)");

            if (SelectedTabIndex == TabActive)
            {
                if (SelectedDevicesFromActiveGrid.Any() && SelectedDevicesFromActiveGrid.All(d => d.Status != DeploymentStatus.InProgress))
                {
                    var result = await dialogservice.ShowConfirmationDialogAsync(
                        DeploymentQueue.Confirmation_RemoveSelectedCaption,
                        DeploymentQueue.Confirmation_RemoveSelectedMessage,
                        DialogButton.Cancel);

                    // Came back with a YES?
                    if (result.Reason == DialogReason.Yes)
                    {
                        // The service receives each row's underlying Job rather than the row
                        // wrappers.
                        await deploymentqueueservice.RemoveJobsAsync(SelectedDevicesFromActiveGrid.Select(d => d.Job));
                    }
                }
            }

            else if (SelectedTabIndex == TabCompleted)
            {
                // An empty completed-grid selection passes an empty sequence to the service.
                await deploymentqueueservice.RemoveJobsAsync(SelectedDevicesFromCompletedGrid.Select(d => d.Job));
            }

            Log.Trace("Exited (ExecuteRemoveSelectedAsync)");
        }

        /// <summary>
        /// The queue service has no retry for single jobs, so this retries the failed jobs as
        /// RetryAll does.
        /// </summary>
        private async Task ExecuteRetry()
        {
            Log.Trace("Entered (ExecuteRetry)");

            await deploymentqueueservice.RetryFailedJobsAsync();

            Log.Trace("Exited (ExecuteRetry)");
        }

        /// <summary>
        /// Uses the same service call as ExecuteRetry, retrying every failed job.
        /// </summary>
        private async Task ExecuteRetryAll()
        {
            Log.Trace("Entered (ExecuteRetryAll)");

            await deploymentqueueservice.RetryFailedJobsAsync();

            Log.Trace("Exited (ExecuteRetryAll)");
        }

        /// <summary>
        /// These test helpers each build a dummy job through the service and add it with
        /// AddJobAsync. ExecuteTestFailing passes a shorter TimeSpan and a fourth argument.
        /// </summary>
        private async Task ExecuteTest()
        {
            await deploymentqueueservice.AddJobAsync(deploymentqueueservice.CreateDummyJob(TimeSpan.FromSeconds(15), "Deploy Dummy Device", "Network X"));
        }

        private async Task ExecuteTestFailing()
        {
            await deploymentqueueservice.AddJobAsync(deploymentqueueservice.CreateDummyJob(TimeSpan.FromSeconds(5), "Deploy Garage", "Network Y", "Unit not found"));
        }
    }
}
