using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.Core;
using Splat;
using System.Collections.Generic;
using IxneNor.CBus.PropertyEditor;

namespace IxneNor.CBus.Commission.ViewModels.Projects
{
    /// <summary>
    /// Explorer node model for the project.
    /// </summary>
    public class ProjectExplorerNodeModel : BaseExplorerNodeModel
    {
        /// <summary>
        /// Root node of the explorer tree; it has no parent. Each network in the network cache
        /// becomes a NetworkExplorerNodeModel. The current filter is applied to it on the thread
        /// pool and it is sorted by network address. Only after that is it bound into Items on the
        /// dispatcher, because Items feeds the UI.
        /// </summary>
        public ProjectExplorerNodeModel( string projectname, ISchedulerService schedulerservice,INetworkService networkservice, ILiveNetworkService liveNetworkService, IPropertyEditorService propertyEditorService,
            IDeviceService deviceService, IDeploymentQueueService deploymentQueueService) : base(null, schedulerservice)
        {
            // Initialize the model properties
            {
                Name              = projectname;
                Items             = new ObservableCollectionExtended<BaseExplorerNodeModel>();
                Icon              = ProjectIcon;
                CanAdd            = true;
                // The project root can never be deleted, so the Delete command stays disabled
                // while it is selected.
                CanDelete         = false;
                IsNodeExpanded    = true;
            }

            // Instantiate dynamic networks
            networkservice
                .ObservableNetworksCache
                .Connect()
                .Transform( network => (BaseExplorerNodeModel)new NetworkExplorerNodeModel( this, network.Address, schedulerservice, networkservice,liveNetworkService, propertyEditorService, deviceService, deploymentQueueService ) )
                .ObserveOn( schedulerservice.ThreadPool )
                .ForEachChange(node => node.Current.ApplyCurrentFilter())
                .SortBy( n => ((NetworkExplorerNodeModel)n).NetworkAddress )
                .ObserveOn( schedulerservice.Dispatcher )
                .Bind( Items )
                .Subscribe();
        }
    }

    /// <summary>
    /// View model class for the project explorer.
    /// </summary>
    public class ExplorerViewModel : ValidatableViewModel
    {
        #region Fields

        // Infrastructure

        private readonly    CompositeDisposable   disposables = new CompositeDisposable();
        /// <summary>
        /// Lets Dispose run its body only once.
        /// </summary>
        private             bool                  disposed;

        // Properties

        private   string                     searchtext             = "";
        private   bool                       notAccessibleNetwork;
        private   BaseExplorerNodeModel      selectednode           = null;
        /// <summary>
        /// -1 means no jump is pending. Any other value is a network address whose devices node
        /// should be selected once it appears.
        /// </summary>
        private   int                        requestedswichtonetworkaddress = -1;

        // Services
        private readonly      IDialogService        dialogservice;
        private readonly      IProjectService       projectsservice;
        private readonly      ISchedulerService     schedulerservice;
        private readonly      INetworkService       networkservice;

        private readonly      IPropertyEditorService      propertyEditorService;
        private readonly      IDeviceService              deviceService;
        private readonly      IDeploymentQueueService     deploymentQueueService;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExplorerViewModel" /> class.
        /// </summary>
        /// <param name="project">The <see cref="Project" />.</param>
        /// <param name="dialogsvc">The <see cref="IDialogService" />.</param>
        /// <param name="projectsvc">The <see cref="IProjectService" />.</param>
        /// <param name="schedulersvc">The <see cref="ISchedulerService" />.</param>
        /// <param name="networksvc">The <see cref="INetworkService" />.</param>
        public ExplorerViewModel( Project project, IDialogService dialogsvc = null, IProjectService projectsvc = null, ISchedulerService schedulersvc = null, INetworkService networksvc = null, ILiveNetworkService liveNetworkService = null,
            IPropertyEditorService pesvc = null, IDeviceService devicesvc = null, IDeploymentQueueService deploymentService = null)
        {
            Log.Trace("Entered constructor (ExplorerViewModel)");
            {
                // Instantiate services
                dialogservice        = dialogsvc    ?? Locator.Current.GetService<IDialogService>();
                projectsservice      = projectsvc   ?? Locator.Current.GetService<IProjectService>();
                schedulerservice     = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
                networkservice       = networksvc   ?? Locator.Current.GetService<INetworkService>();
                propertyEditorService = pesvc        ?? Locator.Current.GetService<IPropertyEditorService>();
                deviceService         = devicesvc    ?? Locator.Current.GetService<IDeviceService>();
                deploymentQueueService = deploymentService ?? Locator.Current.GetService<IDeploymentQueueService>();

                // Instantiate the project node
                BaseExplorerNodeModel projectNode = new ProjectExplorerNodeModel(
                    project.Name, schedulerservice, networkservice, liveNetworkService, propertyEditorService, deviceService, deploymentQueueService);

                // The source list only ever holds the single project node, so Nodes has exactly
                // one root. Binding with a reset threshold of 25 makes larger change sets reset
                // the collection instead of raising item-by-item notifications. Search text
                // changes are throttled by 0.2 s on the dispatcher, so the tree is re-filtered
                // only once typing pauses. A pending network jump is attempted when items are
                // added to the project node while RequestedSwichToNetworkAddress is not -1.
                var source = new SourceList<BaseExplorerNodeModel>();
                source.Add( projectNode );

                // Subscribe to SearchText property changes
                this.WhenValueChanged( x => x.SearchText, notifyOnInitialValue: true )
                    .Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher)
                    .ObserveOn( schedulerservice.Dispatcher )
                    .Subscribe( text => projectNode.Filter( text ) );

                // Update project node items
                source
                   .Connect()
                   .Bind( Nodes, 25 )
                   .Subscribe().DisposeWith( disposables );

                // Create an observable that tracks changes in the project node items
                var hasItemsChanged = projectNode
                    .Items
                    .ToObservableChangeSet()
                    .Select( a => a.Any( change => change.Reason == ListChangeReason.Add ) );

                // Create an observable that checks if RequestedSwichToNetworkAddress is not -1
                var isNetworkAddressValid = this.WhenAnyValue( x => x.RequestedSwichToNetworkAddress )
                    .Select( x => x != -1 );

                // Subscribe to changes in SwitchToNetworkAddress and items changes
                hasItemsChanged
                    .And( isNetworkAddressValid )
                    .Where( x => x )
                    .ObserveOn( schedulerservice.Dispatcher )
                    .Subscribe( _ => SwitchNodeToNewNetworkDevices() )
                    .DisposeWith( disposables );

                // Add/Delete command executes and availabilities
                var hasSelectedNodeCanAddSetter     = this.WhenValueChanged( x => x.SelectedNode, notifyOnInitialValue: true ).Select( x => x != null && x.CanAdd );
                // Both predicates are evaluated only when SelectedNode changes. A later change to
                // CanAdd or CanDelete on the same node is not picked up until the selection
                // changes.
                var hasSelectedNodeCanDeleteSetter  = this.WhenValueChanged( x => x.SelectedNode, notifyOnInitialValue: true ).Select( x => x != null && x.CanDelete );

                // Refresh has no availability condition and can always run.
                Refresh   = ReactiveCommand.CreateFromTask( ExecuteRefreshAsync );
                Add       = ReactiveCommand.CreateFromTask( ExecuteAddAsync,    hasSelectedNodeCanAddSetter   ).DisposeWith(disposables);
                Delete    = ReactiveCommand.CreateFromTask( ExecuteDeleteAsync, hasSelectedNodeCanDeleteSetter).DisposeWith(disposables);
            }
            Log.Trace("Exited constructor (ExplorerViewModel)");
        }

        #endregion

        #region Properties

        /// <summary>
        /// The explorer tree nodes
        /// </summary>
        public IObservableCollection<BaseExplorerNodeModel> Nodes { get; set; } = new ObservableCollectionExtended<BaseExplorerNodeModel>();

        /// <summary>
        /// Gets/sets the search result filter text.
        /// </summary>
        public string SearchText
        {
            get => searchtext;
            set => this.RaiseAndSetIfChanged( ref searchtext, value );
        }

        /// <summary>
        /// Gets/sets a value indicating if a network is accessible, but not configured yet.
        /// </summary>
        public bool NotAccessibleNetwork
        {
            get => notAccessibleNetwork;
            set => this.RaiseAndSetIfChanged( ref notAccessibleNetwork, value );
        }

        /// <summary>
        /// Network address to jump to, set through LookUpForNetwork; -1 when nothing is pending.
        /// </summary>
        public int RequestedSwichToNetworkAddress
        {
            get => requestedswichtonetworkaddress;
            set => this.RaiseAndSetIfChanged( ref requestedswichtonetworkaddress, value );
        }

        /// <summary>
        /// Gets/sets the selected explorer tree node.
        /// </summary>
        public BaseExplorerNodeModel SelectedNode
        {
            get => selectednode;
            set => this.RaiseAndSetIfChanged( ref selectednode, value );
        }

        /// <summary>
        /// Add user selected type node command.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Add { get; set; }

        /// <summary>
        /// Delete selected nodes command.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Delete { get; set; }

        /// <summary>
        /// Refresh the view model command.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Refresh { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Workflow to add a new node into explorer tree
        /// </summary>
        /// <returns> awaitable result</returns>
        private async Task ExecuteAddAsync()
        {
            Log.Trace("Entered ExecuteAddAsync");
            try
            {
                var selectedNode = this.SelectedNode;

                // Project and network nodes open the same add-device window. Applications are
                // reloaded only after that interaction completes.
                switch (selectedNode)
                {
                    case NetworkExplorerNodeModel:
                    case ProjectExplorerNodeModel:
                        await Interactions.DisplaySecondaryWindow.Handle(new SecondaryWindowArgs(SecondaryWindow.AddNetwork));
                        await networkservice.LoadApplicationsAsync();
                        break;
                    default:
                        Log.Warn($"{nameof(ExplorerViewModel)}, {nameof(ExecuteAddAsync)} node {this.SelectedNode.GetType()} not implemented");
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors are reported in a dialog and not rethrown, so they never reach the
                // command's exception stream.
                Log.Error(e);
                await dialogservice.ShowErrorDialogAsync(Language.Common.Add ?? "", e.Message);
            }
            finally
            {
                // Runs whether the add succeeded, failed or did nothing, so the not-accessible
                // list is always refreshed.
                networkservice.UpdateNotAccessibleNetworks();
            }
            Log.Trace("Exited ExecuteAddAsync");
        }

        /// <summary>
        /// Workflow to remove selected nodes.
        /// </summary>
        /// <returns> awaitable result </returns>
        private async Task ExecuteDeleteAsync()
        {
            Log.Trace("Entered ExecuteDeleteAsync");
            // Stays empty unless the bridge path runs, where DeleteBridgeNetwork fills it.
            List<int> connectedNetworkAddress = new();
            try
            {
                BaseExplorerNodeModel node = this.SelectedNode;

                if (node is NetworkExplorerNodeModel networknode)
                {
                    // Bridge networks get their own confirmation text and extra cleanup of devices
                    // on connected networks.
                    if (networkservice.IsBridgeNetwork(networknode.NetworkAddress))
                    {
                        // Await the result of the confirmation dialog
                        var result = await dialogservice.ShowConfirmationDialogAsync(
                            Language.Common.Delete + " " + this.SelectedNode.Name,
                            Language.Explorer.Confirmation_DeleteBridgeNetwork,
                            DialogButton.OkCancel);

                        // Check if the result is not null and the reason is Yes
                        if (result != null && result.Reason == DialogReason.Yes)
                        {
                            // Runs only on an explicit Yes; a null dialog result counts as cancel.
                            // The order matters: DeleteBridgeNetwork produces the connected
                            // addresses, bridge devices are then deleted using that list, and only
                            // after that is the network removed.
                            networkservice.DeleteBridgeNetwork(networknode.NetworkAddress, out connectedNetworkAddress);
                            await deviceService.DeleteBridgeDevices(connectedNetworkAddress, networknode.NetworkAddress);
                            await networkservice.DeleteNetworkAsync(networknode.NetworkAddress);
                        }
                    }
                    else
                    {
                        // Await the result of the confirmation dialog
                        var result = await dialogservice.ShowConfirmationDialogAsync(
                            Language.Common.Delete + " " + this.SelectedNode.Name,
                            Language.Explorer.Confirmation_Delete,
                            DialogButton.OkCancel);

                        // Check if the result is not null and the reason is Yes
                        if (result != null && result.Reason == DialogReason.Yes)
                        {
                            // Delete the network asynchronously
                            await networkservice.DeleteNetworkAsync(networknode.NetworkAddress);
                        }
                    }
                }
                else
                {
                    // Only network nodes can be deleted here. Any other node type is just logged.
                    Log.Warn($"Selected node is not a network: {this.SelectedNode.GetType()}");
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await dialogservice.ShowErrorDialogAsync(Language.Common.Delete ?? "", e.Message);
            }
            finally
            {
                // Refreshed after every delete attempt, including a cancelled confirmation.
                networkservice.UpdateNotAccessibleNetworks();
            }
            Log.Trace("Exited ExecuteDeleteAsync");
        }

        /// <summary>
        /// Refresh the view model command.
        /// </summary>
        private async Task ExecuteRefreshAsync()
        {
            // With no current project, or one with an empty name, refresh returns at once and
            // skips the not-accessible update in the finally block.
            if( projectsservice?.CurrentProject == null || string.IsNullOrEmpty(projectsservice.CurrentProject.Name) )
            {
                return;
            }

            try
            {
                // Networks are loaded before applications. A failure in the first call skips the
                // second.
                await networkservice.LoadNetworksAsync();
                await networkservice.LoadApplicationsAsync();
            }
            catch( Exception e )
            {
                Log.Error( e, "ExplorerViewModel: Failed to load networks" );
                // The error is shown to the user and swallowed, so the Refresh command completes
                // normally.
                await dialogservice.ShowErrorDialogAsync(Language.Common.Information ?? "", e.Message);
            }
            finally
            {
                networkservice.UpdateNotAccessibleNetworks();
            }
        }

        /// <summary>
        /// Disposes the subscriptions of the view model.
        /// </summary>
        /// <param name="disposing"> Disposing resources. </param>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls are no-ops. Owned subscriptions are released only on an explicit
            // dispose, not from a finalizer.
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                disposables.Dispose();
            }
            base.Dispose(disposing);
            // Set after base.Dispose, so a failure in the base leaves the object eligible for
            // another attempt.
            disposed = true;
        }

        /// <summary>
        /// Only records the request. The actual selection happens in SwitchNodeToNewNetworkDevices,
        /// triggered by additions to the project node's items.
        /// </summary>
        public void LookUpForNetwork(int networkaddress)
        {
            // Set the requested network address
            RequestedSwichToNetworkAddress = networkaddress;

            // Update the list of not accessible networks
            networkservice.UpdateNotAccessibleNetworks();
        }

        /// <summary>
        /// Switches the selected node within the project explorer to display devices from a new network.
        /// </summary>
        private void SwitchNodeToNewNetworkDevices()
        {
            // The trigger can fire when no request is pending, so -1 is checked again here. The
            // first entry of Nodes is treated as the project node. When several devices nodes
            // exist, the first one under the matching network is chosen. The request is reset
            // whether or not the node was found, so a missed jump is never retried on later
            // additions.
            if ( RequestedSwichToNetworkAddress == -1)
            {
                return;
            }

            // Find the project node within the nodes collection
            var projectNode = Nodes.FirstOrDefault() as ProjectExplorerNodeModel;

            // Find the network node based on the provided network address within the project node items
            var networkNode = projectNode?.Items?.
                  Where(  x => x is NetworkExplorerNodeModel network &&
                          network.NetworkAddress == RequestedSwichToNetworkAddress).FirstOrDefault();

            // If the network node is found and contains CBusDevicesExplorerNodeModel items
            if (networkNode != null && networkNode.Items?.Any(x => x is CBusDevicesExplorerNodeModel) == true)
            {
                // Find the first CBusDevicesExplorerNodeModel within the network node items
                var devicesNode = networkNode.Items.Where(x => x is CBusDevicesExplorerNodeModel).
                    FirstOrDefault();

                // If a CBusDevicesExplorerNodeModel is found
                if (devicesNode != null)
                {
                    // Expand all parent nodes
                    ExpandParent(devicesNode.Parent);

                    // Select the devices node within the explorer tree
                    devicesNode.IsNodeSelected = true;
                }
            }

            // Reset the requested network address for switching nodes
            RequestedSwichToNetworkAddress = -1;
        }


        /// <summary>
        /// Expands all parent nodes for a given node.
        /// </summary>
        /// <param name="node">The node whose parents will be expanded.</param>
        private void ExpandParent(BaseExplorerNodeModel? node)
        {
            // Recursion ends at a node with no parent. Every ancestor up to the root is expanded
            // so the selected node is visible.
            if (node != null)
            {
                node.IsNodeExpanded = true;
                ExpandParent(node.Parent);
            }
        }

        #endregion
    }
}
