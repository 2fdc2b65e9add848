/*
 * Holds the state for a view model of one line on a network device: the identifying addresses, the
 * services it uses, and the fields behind its project-device and network-device lists, counts,
 * status text and progress values. The constructor stores the addresses, takes each service from
 * its arguments or from the Splat locator, captures the current project name and sets both
 * group-visibility flags on. Activation and deactivation are tied to ReactiveUI's WhenActivated,
 * so the setup runs when the view activates and the teardown runs when it deactivates.
 */
using static Splat.DependencyResolverMixins;
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.Quartz;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class DaliLineViewModel : BaseViewModel
    {
        #region Constants

        private const int OPEN_SCAN_DELAY = 500;

        #endregion

        #region Services

        /// <summary>
        /// Each service field is assigned once in the constructor, either from the matching
        /// argument or, when that argument is null, from the Splat locator.
        /// </summary>
        private readonly ISchedulerService schedulerservice;

        private readonly INetworkService networkservice;

        private readonly IDialogService dialogservice;

        private readonly IDeviceService deviceservice;

        private readonly ILiveNetworkService livenetworkservice;

        private readonly ICatalogService catalogservice;

        private readonly IPropertyEditorService propertyeditorservice;

        private readonly IProjectService projectservice;

        private readonly ICGateService cgateservice;

        private readonly IDeploymentQueueService deploymentqueueservice;

        #endregion

        #region Properties

        /// <summary>
        /// The network, device and line numbers come straight from the constructor and stay fixed
        /// for the life of the instance.
        /// </summary>
        private readonly int networkaddress;

        private readonly int deviceaddress;

        private readonly int linenumber;

        /// <summary>
        /// Read once at construction, so a later change of project name is not picked up here.
        /// </summary>
        private readonly string projectname;

        private ObservableAsPropertyHelper<NetworkStatusEnum> networkstatuspropertyhelper;

        private ObservableAsPropertyHelper<bool> fullScanSuccessPropertyHelper;

        private ObservableAsPropertyHelper<string> titlepropertyhelper;

        private ObservableAsPropertyHelper<string> projecttitlepropertyhelper;

        private int projectdevicescount;

        private int projectchannelscount;

        private int checkedprojectdevicescount;

        private int checkedprojectchannelscount;

        private DaliDeviceRowModel selectedprojectchannelsingleitem;

        private ObservableAsPropertyHelper<string> networkcountstatuspropertyhelper;
        
        private ObservableAsPropertyHelper<string> networkerrormessagepropertyhelper;

        private ObservableAsPropertyHelper<string> networkstatusmessagepropertyhelper;

        private ObservableAsPropertyHelper<double> networkscanprogresspropertyhelper;

        private ObservableAsPropertyHelper<double> networkunravelprogresspropertyhelper;

        private ObservableAsPropertyHelper<LiveDaliNetwork> livedalinetworkhelper;

        private int networkdevicescount;

        private int checkednetworkdevicescount;

        private Unit CheckedChanged;

        private bool projectgroupdatavisibility;

        private bool networkgroupdatavisibility;

        private CheckableItemGroup<DaliNetworkDeviceRowModel> checkablenetworkdevices;

        private CheckableItemGroup<DaliDeviceRowModel> checkableProjectDevices;

        /// <summary>
        /// These collections are created with the instance, so they are non-null before any
        /// activation runs.
        /// </summary>
        private ObservableCollectionExtended<DaliDeviceRowModel> projectdevicesobservablecollection = new ObservableCollectionExtended<DaliDeviceRowModel>();
        private SourceList<DaliDeviceRowModel> projectslist = new SourceList<DaliDeviceRowModel>();
        private string projectdevicessearchterm = "";

        private bool updaterequired;
        private bool isnetworklistactive;
        private ObservableCollectionExtended<DaliNetworkDeviceRowModel> networkdevicesobservablecollection = new ObservableCollectionExtended<DaliNetworkDeviceRowModel>();

        /// <summary>
        /// Both identification fields start as null until a value is stored in them.
        /// </summary>
        private int? lastidentifiedshortaddress = null;

        private DateTime? lastidentifiedtime = null;

        protected string deletedevicecaption = Language.Networks.Confirmation_DeleteDevicesCaption;

        protected string deletedevicemessage = Language.Networks.Confirmation_DeleteDevicesMessage;

        private bool isautoidentifyenabled = false;

        /// <summary>
        /// An initial count of 1 lets only one caller hold the lock at a time, so it works as a
        /// mutex that can also be awaited.
        /// </summary>
        private readonly SemaphoreSlim peupdatesemaphorelock = new SemaphoreSlim(1);

        #endregion

        #region Methods

        /// <summary>
        /// Every service parameter is optional, so callers can supply any subset and the rest are
        /// resolved from the locator. The three integers are required.
        /// </summary>
        public DaliLineViewModel(int networkaddr, int deviceaddr, int linenum,
            ISchedulerService schedulersvc = null,
            IDialogService dialogsvc = null,
            INetworkService networksvc = null,
            IDeviceService devicesvc = null,
            ILiveNetworkService livenetworksvc = null,
            ICatalogService catalogsvc = null,
            IPropertyEditorService propertyeditorsvc = null,
            IProjectService projectsvc = null,
            ICGateService cgatesvc = null,
            IDeploymentQueueService deploymentqueuesvc = null)
        {

            Log.Trace("Entered constructor");
            networkaddress = networkaddr;
            deviceaddress = deviceaddr;
            linenumber = linenum;
            // The generic GetService call comes from the statically imported
            // DependencyResolverMixins.
            schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
            networkservice = networksvc ?? Splat.Locator.Current.GetService<INetworkService>();
            dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
            deviceservice = devicesvc ?? Splat.Locator.Current.GetService<IDeviceService>();
            livenetworkservice = livenetworksvc ?? Splat.Locator.Current.GetService<ILiveNetworkService>();
            catalogservice = catalogsvc ?? Splat.Locator.Current.GetService<ICatalogService>();
            propertyeditorservice = propertyeditorsvc ?? Splat.Locator.Current.GetService<IPropertyEditorService>();
            projectservice = projectsvc ?? Splat.Locator.Current.GetService<IProjectService>();
            cgateservice = cgatesvc ?? Splat.Locator.Current.GetService<ICGateService>();
            deploymentqueueservice = deploymentqueuesvc ?? Splat.Locator.Current.GetService<IDeploymentQueueService>();

            // The null-conditional operator leaves projectname null when there is no current
            // project. projectservice itself is dereferenced directly, so it must have been
            // supplied or resolved.
            projectname = projectservice.CurrentProject?.Name;
            // Both the project and network group data start out visible.
            projectgroupdatavisibility = true;
            networkgroupdatavisibility = true;

            // ReactiveUI runs this block on each activation. Anything passed to dispose is
            // disposed on the matching deactivation, so ViewModelActivated runs first and
            // ViewModelDeactivated runs when that activation ends.
            this.WhenActivated(dispose =>
            {
                ViewModelActivated(dispose);
                dispose(Disposable.Create(ViewModelDeactivated));
                
            });
            Log.Trace("Exited constructor");
        }
        #endregion

        /// <summary>
        /// The property editor source starts as None.
        /// </summary>
        private PropertyEditorSource propertyeditorsource = PropertyEditorSource.None;
        /// <summary>
        /// Like the project list, the network device source list is created at declaration, so it
        /// exists before activation.
        /// </summary>
        private SourceList<DaliNetworkDeviceRowModel> networkdeviceslist = new SourceList<DaliNetworkDeviceRowModel>();
    }
}
