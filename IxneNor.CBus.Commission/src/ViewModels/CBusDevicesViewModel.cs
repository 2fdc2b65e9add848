/*
 * A view model for the device workspace of one C-Bus network, identified by the address given to
 * its constructor. It resolves its services either from constructor arguments or from the Splat
 * locator, and it keeps state for two device lists: project rows and live network rows, each with
 * its own selection and check group. On every activation it runs ViewModelActivated and registers
 * ViewModelDeactivated to run when that activation is torn down. Two helpers turn the network's
 * interface state and live scan and unravel progress into a status enum and a status text.
 */
using static Splat.DependencyResolverMixins;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        private const int OPEN_SCAN_DELAY = 500;

        #region Services

        readonly ISchedulerService schedulerservice;

        readonly INetworkService networkservice;

        readonly IDialogService dialogservice;

        readonly IDeviceService deviceservice;

        readonly ILiveNetworkService livenetworkservice;

        readonly ICatalogService catalogservice;

        readonly IPropertyEditorService propertyeditorservice;

        readonly IDeploymentQueueService deploymentqueueservice;

        /// <summary>
        /// Key passed to LookupNetwork and LookupLiveNetwork, so every status lookup here refers to
        /// this one network.
        /// </summary>
        readonly int networkaddress;

        /// <summary>
        /// Declared nullable because the locator may return null when no service is registered, so
        /// uses must allow for a missing service.
        /// </summary>
        readonly IProjectService? projectservice;

        readonly ICGateService? cgateservice;

        /// <summary>
        /// Unlike the other services this one has no constructor parameter and is always taken from
        /// the locator.
        /// </summary>
        readonly IBlockingTasks blockingTasks;

        #endregion Services

        #region Observable As Property Helpers (Read-only bindings)

        private ObservableAsPropertyHelper<NetworkStatusEnum> networkstatuspropertyhelper;
        private ObservableAsPropertyHelper<string> titlepropertyhelper;
        private ObservableAsPropertyHelper<string> projecttitlepropertyhelper;

        /// <summary>
        /// Both counts start at zero.
        /// </summary>
        private int projectdevicescount = 0;

        private int checkedprojectdevicescount = 0;

        private ObservableAsPropertyHelper<string> networkcountstatuspropertyhelper;

        private ObservableAsPropertyHelper<string> networkerrormessagepropertyhelper;
        private ObservableAsPropertyHelper<string> networkstatusmessagepropertyhelper;
        private ObservableAsPropertyHelper<double> networkscanprogresspropertyhelper;
        private ObservableAsPropertyHelper<double> networkunravelprogresspropertyhelper;
        
        /// <summary>
        /// //checks whether the device / project has valid deploy file(s) for deploying.
        /// </summary>
        private ObservableAsPropertyHelper<bool> nodeployextractjobhelper;
        /// <summary>
        /// check whether the project has deployment file(s) to deploy to devices
        /// </summary>
        private ObservableAsPropertyHelper<bool> nodeployjobhelper;
        /// <summary>
        /// checks whether the project or device has extraction files to extract
        /// </summary>
        private ObservableAsPropertyHelper<bool> noextractjobhelper;
        private ObservableAsPropertyHelper<bool> canreadresstomatchnetwork;
        private ObservableAsPropertyHelper<bool> canunravel;
        private ObservableAsPropertyHelper<bool> isunraveling;
        private ObservableAsPropertyHelper<bool> isnetworkdeviceloadinginpe;
        private ObservableAsPropertyHelper<bool> isnetworkdimmerselected;
        private ObservableAsPropertyHelper<bool> isnetworkdevicedimmable;
        private ObservableAsPropertyHelper<bool> canscan;
        private ObservableAsPropertyHelper<bool> canreadressnetworkdevice;
        private ObservableAsPropertyHelper<bool> canreadresstomatchproject;
        private ObservableAsPropertyHelper<bool> canshownetworkproperties;
        private ObservableAsPropertyHelper<bool> candeployselected;
        private ObservableAsPropertyHelper<bool> canextractselected;
        private int networkdevicescount = 0;

        #endregion Observable As Property Helpers (Read-only bindings)

        #region Public Bindings

        /// <summary>
        /// Public field, initialised to an empty list so readers never see null.
        /// </summary>
        public List<DeviceSummary> deviceSummaries = new();

        #endregion Public Bindings

        #region Collections

        private ObservableCollectionExtended<CBusDeviceRowModel> projectdevicesobservablecollection = new();

        /// <summary>
        /// DynamicData source list holding project rows; its changes are published as change sets
        /// through Connect.
        /// </summary>
        private SourceList<CBusDeviceRowModel> projectslist = new SourceList<CBusDeviceRowModel>();

        /// <summary>
        /// Starts empty, so no filter text is set at first.
        /// </summary>
        private string projectdevicessearchterm = "";

        /// <summary>
        /// One check group per list, so network and project rows are checked independently.
        /// </summary>
        private CheckableItemGroup<CBusNetworkDeviceRowModel> checkablenetworkdevices;
        private CheckableItemGroup<CBusDeviceRowModel> checkableProjectDevices;

        private ObservableCollectionExtended<CBusNetworkDeviceRowModel> networkdevicesobservablecollection = new();
        /// <summary>
        /// The null-forgiving default leaves these fields null until a row is selected, despite
        /// their non-nullable types.
        /// </summary>
        private CBusNetworkDeviceRowModel selectednetworkdevice = default!;
        /// <summary>
        /// Holds a single callback set by SubscribeNetworkSelectionChange and stays null until that
        /// method is called.
        /// </summary>
        private System.Action<int> ExecuteNetworkSelectionChange = default!;
        private CBusDeviceRowModel selectedprojectdevice = default!;
        private bool updaterequired = false;
        private bool isnetworklistactive = false;
        private IxneNor.CBus.Models.DeviceSummary selectedPCDevice = default!;
        #endregion Collections

        /// <summary>
        /// Only an explicit true counts as confirmation: null (dialog closed without a choice)
        /// gives true and false gives true, meaning cancelled, while true gives false.
        /// </summary>
        private Predicate<bool?> HasUserCancelled = dialogresult => !dialogresult.HasValue || !dialogresult.Value;

        #region Results

        public List<UnravelResult> UnravelResults = new();

        #endregion Results

        /// <summary>
        /// Each optional service argument wins over the locator; a null argument falls back to
        /// Splat.Locator.Current, so tests can pass in substitutes and the application can pass
        /// nothing.
        /// </summary>
        public CBusDevicesViewModel(int networkaddr, ISchedulerService schedulersvc = null, IDialogService dialogsvc = null, INetworkService networksvc = null, IDeviceService devicesvc = null, IProjectService projectsvc = null, IPropertyEditorService propertyeditorsvc = null, ILiveNetworkService livenetworksvc = null, ICatalogService catalogsvc = null, IDeploymentQueueService deploymentqueuesvc = null, ICGateService cgatesvc = null)
        {
            Log.Trace("Entered constructor");
            networkaddress = networkaddr;

            schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
            networkservice = networksvc ?? Splat.Locator.Current.GetService<INetworkService>();
            dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
            deviceservice = devicesvc ?? Splat.Locator.Current.GetService<IDeviceService>();
            livenetworkservice = livenetworksvc ?? Splat.Locator.Current.GetService<ILiveNetworkService>();
            catalogservice = catalogsvc ?? Splat.Locator.Current.GetService<ICatalogService>();
            propertyeditorservice = propertyeditorsvc ?? Splat.Locator.Current.GetService<IPropertyEditorService>();
            projectservice = projectsvc ?? Splat.Locator.Current.GetService<IProjectService>();
            deploymentqueueservice = deploymentqueuesvc ?? Splat.Locator.Current.GetService<IDeploymentQueueService>();
            cgateservice = cgatesvc ?? Splat.Locator.Current.GetService<ICGateService>();
            blockingTasks = Splat.Locator.Current.GetService<IBlockingTasks>();

            #region Activate

            // WhenActivated runs this block on each activation, and the disposables passed to
            // dispose are released when the view deactivates.
            this.WhenActivated(dispose =>
            {
                ViewModelActivated(dispose);

                // Registered after ViewModelActivated has run, so ViewModelDeactivated runs only
                // once that activation is torn down.
                dispose(Disposable.Create(
                    () => ViewModelDeactivated()
                ));
            });

            #endregion Activate

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Replaces any earlier callback rather than adding to it, so the last caller is the only
        /// one notified.
        /// </summary>
        public void SubscribeNetworkSelectionChange(Action<int> action)
        {
            ExecuteNetworkSelectionChange = action;
        }

        /// <summary>
        /// Closed, Opening and Open map to localized text, while every other status (Scanning,
        /// Scanned, Unravelling, Access, NotAccess) shows the device count; for example Scanned
        /// with 12 devices gives "12".
        /// </summary>
        private string GetNetworkDevicesCountStatus()
        {
            Log.Trace("Entered (GetNetworkDevicesCountStatus)");
            try
            {
                // The finally block writes the exit trace even if reading NetworkStatus or the
                // count throws.
                return NetworkStatus switch
                {
                    NetworkStatusEnum.Closed => Networks.DeviceWorkspace_NetworkClosed,
                    NetworkStatusEnum.Opening => Networks.DeviceWorkspace_NetworkOpening,
                    NetworkStatusEnum.Open => Networks.DeviceWorkspace_NetworkOpen,
                    _ => NetworkDevicesCount.ToString()
                };
            }
            finally
            {
                Log.Trace("Exited (GetNetworkDevicesCountStatus)");
            }
        }

        /// <summary>
        /// The interface state is checked first, and only when it is OPEN do the scan and unravel
        /// states refine the result.
        /// </summary>
        private NetworkStatusEnum GetNetworkSyncStatus()
        {
            Log.Trace("Entered (GetNetworkSyncStatus)");
            try
            {
                // An unknown network or live network falls back to the zero value of each enum,
                // which goes through the same switch as any other state.
                var state = networkservice.LookupNetwork(networkaddress)?.InterfaceState ?? 0;
                var livenetwork = livenetworkservice.LookupLiveNetwork(networkaddress);
                var scanstatus = livenetwork?.ScanStatus ?? 0;
                var unravelstatus = livenetwork?.UnravelStatus ?? 0;

                // Examples with OPEN: scan None plus unravel InProgress gives Unravelling; scan
                // InProgress gives Scanning whatever the unravel state; scan Completed gives
                // Scanned unless unravelling. Error and any unlisted state give Closed.
                return state switch
                {
                    NetworkInterfaceState.CLOSED => NetworkStatusEnum.Closed,
                    NetworkInterfaceState.OPENING => NetworkStatusEnum.Opening,
                    NetworkInterfaceState.OPEN => scanstatus switch
                    {
                        NetworkScanStatus.None => unravelstatus == NetworkUnravelStatus.InProgress ? NetworkStatusEnum.Unravelling : NetworkStatusEnum.Open,
                        NetworkScanStatus.InProgress => NetworkStatusEnum.Scanning,
                        NetworkScanStatus.Completed => unravelstatus == NetworkUnravelStatus.InProgress ? NetworkStatusEnum.Unravelling : NetworkStatusEnum.Scanned,
                        _ => NetworkStatusEnum.Open
                    },
                    NetworkInterfaceState.Error => NetworkStatusEnum.Closed,
                    NetworkInterfaceState.Accessible => NetworkStatusEnum.Access,
                    NetworkInterfaceState.NotAccessible => NetworkStatusEnum.NotAccess,
                    _ => NetworkStatusEnum.Closed,
                };
            }
            finally
            {
                Log.Trace("Exited (GetNetworkSyncStatus)");
            }
        }

        /// <summary>
        /// Records which list supplied the item now shown in the property editor; it starts as None
        /// before anything is selected.
        /// </summary>
        private enum PropertyEditorSource
        {
            None,
            Project,
            Network
        }

        private PropertyEditorSource propertyeditorsource = PropertyEditorSource.None;

        private bool candeployprojectdevice;

        private bool canextractnetworkdevice;

        /// <summary>
        /// Starts false; marks an add-device operation as running.
        /// </summary>
        private bool isAddDeviceinProgress = false;


        // using this SemaphporSlim as lock for update PE properties value of device or group.
        // this is for avoid the user change selected apply ( multiple call task in the back)
        private readonly SemaphoreSlim peupdatesemaphorelock = new(1);

        private bool isNACIPischecked;
        /// <summary>
        /// These in-progress flags all start false.
        /// </summary>
        private bool readdressinginprogress;
        private bool convertunitinprogress;
        private bool unmatchedBridgeDevice;
    }
}
