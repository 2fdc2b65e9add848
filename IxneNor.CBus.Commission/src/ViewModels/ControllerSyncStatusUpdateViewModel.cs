/*
 * Declares the state and construction of a ReactiveUI view model for a controller sync status and
 * update window. The constructor stores the device name and takes each service either from its
 * argument or, when that argument is null, from the Splat locator. Bindable properties such as
 * DialogResult, IsOperationCompleted, Header and StatusMessage go through RaiseAndSetIfChanged, so
 * bound views are notified only when a new value differs from the old one. The remaining fields
 * hold arrays and string-keyed dictionaries of tag and object records, along with a cancellation
 * token source and a TaskCompletionSource.
 */
using DynamicData;
using Flurl.Http;
using Newtonsoft.Json;
using ReactiveUI;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Splat;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel
    {
        public IFlurlClient HttpClient { get; set; }
        /// <summary>
        /// 600 seconds is ten minutes.
        /// </summary>
        private const int TIMEOUT_SECONDS = 600;
        private string devicename;
        private IDeviceService deviceservice;
        private bool dialogresult;
        private ICGateService cgateService;
        private IProjectService projectservice;
        private INetworkService networkservice;
        private IDialogService dialogservice;
        private IControllerSyncDialogService controllersyncservice;
        private CacNetworkTag[] controllerroutingtables;
        private CacCBusTagmapExt[] controllercbustagmaps;
        private CBusSettingsTag controllercbussetting;
        private int sysdeviceaddress;
        private string ipaddress;
        private bool iscontrollershacdevice;
        private Dictionary<string, CacCBusTagmapExt> newtagmapneedstocreate;
        private Dictionary<string, CacCBusTagmapExt> newlevelstocreate;
        private Dictionary<string, CacCBusTagmapExt> levelstoupdate;
        private List<CacCBusTagmapExt> duplicatetags;
        private Dictionary<string, CacCBusTagmapExt> tagmapupdaterequired;
        private Dictionary<string, CacObjTag> objsupdaterequired;
        private Dictionary<string, CacObjTag> newobjsneedstocreate;
        private Dictionary<string, CacObjTag> existingobjsnochange;
        private Dictionary<string, CacObjTag> objsneedstodelete;

        /// <summary>
        /// Returns 0 while duplicatetags is still null instead of throwing, so the count can be
        /// bound before any duplicates are collected.
        /// </summary>
        public int DuplicateItemCount { get => duplicatetags?.Count ?? 0; }

        public bool DialogResult
        {
            get => dialogresult;
            set => this.RaiseAndSetIfChanged(ref dialogresult, value);
        }

        private string statusmessage;
        private bool isoperationcompleted;
        CacObjTag[] dbcbusobjs;
        CacObjTag[] controllercbusobjs;
        Dictionary<string, CacCBusTagmapExt> dbtagmaps;
        Dictionary<string, ObjectListItemModel> dbobjectlists;
        string nacobjectlistoid;
        TaskCompletionSource popupwaitsignal;
        /// <summary>
        /// Created eagerly, so it is never null right after construction; the public setter lets a
        /// caller swap in its own source.
        /// </summary>
        public CancellationTokenSource ControllerCancellationToken { get; set; } = new CancellationTokenSource();
        public bool IsOperationCompleted
        {
            get => isoperationcompleted;
            set => this.RaiseAndSetIfChanged(ref isoperationcompleted, value);
        }
        /// <summary>
        /// A plain public field rather than a property, so assigning it raises no change
        /// notification to bound views.
        /// </summary>
        public bool IsControllerInDefault;
        private int localnetworkaddress;
        private bool statuswindowupdateenabled;
        private List<int> skippednetworkaddresses;
        /// <summary>
        /// Starts as an empty list, unlike skippednetworkaddresses, which stays null until
        /// assigned.
        /// </summary>
        private List<int> networkupdated = new List<int>();
        private string header;
        private bool popupdialogactive;
        private List<string> objsneedstoskip;

        /// <summary>
        /// Header text to be used for window title in controller sync status and update dialog
		///</summary>
        public string Header
        {
            get => header;
            set => this.RaiseAndSetIfChanged(ref header, value);
        }

        public string StatusMessage
        {
            get => statusmessage;
            set => this.RaiseAndSetIfChanged(ref statusmessage, value);
        }

        public Window WindowHandler { get; set; }
        public bool PullOperationInProgress { get; private set; }

        /// <summary>
        /// Every service parameter defaults to null, and a null argument falls back to the service
        /// registered with the Splat locator.
        /// </summary>
        public ControllerSyncStatusUpdateViewModel(string deviceName, IDeviceService deviceSvc = null, ICGateService cgateSvc = null, IProjectService projectSvc = null, INetworkService networkSvc = null, IDialogService dialogSvc = null)
        {
            this.devicename = deviceName;
            deviceservice = deviceSvc ?? Locator.Current.GetService<IDeviceService>();
            cgateService = cgateSvc ?? Locator.Current.GetService<ICGateService>();
            projectservice = projectSvc ?? Locator.Current.GetService<IProjectService>();
            networkservice = networkSvc ?? Locator.Current.GetService<INetworkService>();
            dialogservice = dialogSvc ?? Locator.Current.GetService<IDialogService>();
            // Has no constructor parameter, so this service always comes from the locator and
            // cannot be supplied by the caller.
            controllersyncservice = Locator.Current.GetService<IControllerSyncDialogService>();
            // Assigned through the Header property rather than the field, so the window title
            // binding is notified with the localized header text.
            Header=IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Header;
        }
    }
}
