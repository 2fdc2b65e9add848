/*
 * Presents one DALI device as a row of a checkable, expandable tree and mirrors a live device
 * object into bindable properties. The full constructor turns each watched live-device value into
 * a read-only property through ObservableAsPropertyHelper fields delivered on the scheduler
 * service's Dispatcher. It copies the sixteen group flags once, keeps them in step through
 * subscriptions, and derives broken, fault and reconciliation text from those values. The
 * parameterless constructor sets only the tree state and the children collection, so every
 * helper-backed property there falls back to its getter's default. A private helper turns an
 * application lookup into a display name and returns an empty string when the lookup fails.
 */
using static Splat.DependencyResolverMixins;
using System;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Nested rows of the same type live in Children, so one instance can serve as either a parent
    /// or a leaf of the device tree.
    /// </summary>
    public class DaliNetworkDeviceRowModel : ValidatableViewModel, ICheckableItemModel
    {
        #region Fields and private data
        /// <summary>
        /// Copied once from the live device in the full constructor and not tracked afterwards,
        /// unlike the helper-backed values.
        /// </summary>
        private int shortaddress;
        private bool isexpanded;
        private bool ischeckable;
        private bool isloading;
        private IObservableCollection<DaliNetworkDeviceRowModel> children;
        private bool ischecked;
        private bool hasgroups;

        #region Property helpers
        /// <summary>
        /// Each helper is assigned only in the full constructor; until then, and always for a row
        /// from the parameterless constructor, the matching getter sees null and returns its
        /// fallback.
        /// </summary>
        private ObservableAsPropertyHelper<string> objectidpropertyhelper;
        private ObservableAsPropertyHelper<string> devicetypepropertyhelper;
        private ObservableAsPropertyHelper<string> namepropertyhelper;
        private ObservableAsPropertyHelper<string> descriptionpropertyhelper;
        private ObservableAsPropertyHelper<string> applicationpropertyhelper;
        private ObservableAsPropertyHelper<string> cbusgrouppropertyhelper;
        private ObservableAsPropertyHelper<bool?> deviceusedpropertyhelper;
        /// <summary>
        /// Maps the live device's reconciliation flag to display text rather than exposing the flag
        /// itself.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> existsinprojecthelper;
        #endregion Property helpers

        // DALI Groups/Scenes
        private bool daligroup1;
        private bool daligroup2;
        private bool daligroup3;
        private bool daligroup4;
        private bool daligroup5;
        private bool daligroup6;
        private bool daligroup7;
        private bool daligroup8;
        private bool daligroup9;
        private bool daligroup10;
        private bool daligroup11;
        private bool daligroup12;
        private bool daligroup13;
        private bool daligroup14;
        private bool daligroup15;
        private bool daligroup16;

        // Scheduler Service
        private readonly ISchedulerService schedulerService;

        // Faults
        private ObservableAsPropertyHelper<bool> isconflictinghelper;
        private ObservableAsPropertyHelper<bool> ismissinghelper;
        /// <summary>
        /// Overall fault text with a fixed priority: conflicting wins over missing, missing over
        /// broken, and broken over none.
        /// </summary>
        private ObservableAsPropertyHelper<string> faultstatushelper;
        /// <summary>
        /// Comma-joined labels of the failure flags currently set on the live device, or an empty
        /// string when none is set.
        /// </summary>
        private ObservableAsPropertyHelper<string> brokenstatushelper;
        private ObservableAsPropertyHelper<bool> isidentifiablehelper;
        /// <summary>
        /// Derived from this row's own BrokenStatus rather than from the live device, so it changes
        /// only after BrokenStatus has been updated.
        /// </summary>
        private ObservableAsPropertyHelper<bool> isbrokenhelper;

        #endregion Fields and private data        

        #region Properties

        public string ObjectId => this.objectidpropertyhelper?.Value;

        /// <summary>
        /// Empty, null, "255" and "-1" all show the unassigned text; any other value is shown as
        /// is, so an ObjectId of "12" displays "12".
        /// </summary>
        public string DisplayObjectId => string.IsNullOrEmpty(ObjectId) || "255".Equals(ObjectId) || "-1".Equals(ObjectId) ? Language.Networks.DaliDeviceWorkspace_Unassigned : ObjectId;

        /// <summary>
        /// Setter raises change notification only when the value differs.
        /// </summary>
        public int ShortAddress
        {
            get => shortaddress;
            set => this.RaiseAndSetIfChanged(ref shortaddress, value);
        }

        public string DeviceType => this.devicetypepropertyhelper?.Value;

        public string Name => this.namepropertyhelper?.Value;

        public string Description => this.descriptionpropertyhelper?.Value;

        public string Application => this.applicationpropertyhelper?.Value;

        public string CBusGroup => this.cbusgrouppropertyhelper?.Value;

        public bool? DeviceUsed => this.deviceusedpropertyhelper?.Value;

        /// <summary>
        /// Stays false for rows built without a live device; the full constructor sets it to true.
        /// </summary>
        public bool HasGroups
        {
            get => hasgroups;
            set => this.RaiseAndSetIfChanged(ref hasgroups, value);
        }

        /// <summary>
        /// Starts true, so a row built without a live device reports its groups as read; the full
        /// constructor overwrites it from the live device.
        /// </summary>
        private bool daliGroupsRead = true;

        public bool DaliGroupsRead
        {
            get => daliGroupsRead;
            set => this.RaiseAndSetIfChanged(ref daliGroupsRead, value);
        }

        /// <summary>
        /// The sixteen group flags below follow one pattern: a plain notifying property that the
        /// full constructor seeds and then updates from the live device.
        /// </summary>
        public bool DaliGroup1
        {
            get => daligroup1;
            set => this.RaiseAndSetIfChanged(ref daligroup1, value);
        }

        public bool DaliGroup2
        {
            get => daligroup2;
            set => this.RaiseAndSetIfChanged(ref daligroup2, value);
        }

        public bool DaliGroup3
        {
            get => daligroup3;
            set => this.RaiseAndSetIfChanged(ref daligroup3, value);
        }

        public bool DaliGroup4
        {
            get => daligroup4;
            set => this.RaiseAndSetIfChanged(ref daligroup4, value);
        }

        public bool DaliGroup5
        {
            get => daligroup5;
            set => this.RaiseAndSetIfChanged(ref daligroup5, value);
        }

        public bool DaliGroup6
        {
            get => daligroup6;
            set => this.RaiseAndSetIfChanged(ref daligroup6, value);
        }

        public bool DaliGroup7
        {
            get => daligroup7;
            set => this.RaiseAndSetIfChanged(ref daligroup7, value);
        }

        public bool DaliGroup8
        {
            get => daligroup8;
            set => this.RaiseAndSetIfChanged(ref daligroup8, value);
        }

        public bool DaliGroup9
        {
            get => daligroup9;
            set => this.RaiseAndSetIfChanged(ref daligroup9, value);
        }

        public bool DaliGroup10
        {
            get => daligroup10;
            set => this.RaiseAndSetIfChanged(ref daligroup10, value);
        }

        public bool DaliGroup11
        {
            get => daligroup11;
            set => this.RaiseAndSetIfChanged(ref daligroup11, value);
        }

        public bool DaliGroup12
        {
            get => daligroup12;
            set => this.RaiseAndSetIfChanged(ref daligroup12, value);
        }

        public bool DaliGroup13
        {
            get => daligroup13;
            set => this.RaiseAndSetIfChanged(ref daligroup13, value);
        }

        public bool DaliGroup14
        {
            get => daligroup14;
            set => this.RaiseAndSetIfChanged(ref daligroup14, value);
        }

        public bool DaliGroup15
        {
            get => daligroup15;
            set => this.RaiseAndSetIfChanged(ref daligroup15, value);
        }

        public bool DaliGroup16
        {
            get => daligroup16;
            set => this.RaiseAndSetIfChanged(ref daligroup16, value);
        }

        /// <summary>
        /// Either "Reconciled" or an empty string, and never null, thanks to the fallback.
        /// </summary>
        public string ExistsInProject => this.existsinprojecthelper?.Value ?? string.Empty;

        public bool IsConflicting => isconflictinghelper?.Value ?? false;

        public bool IsMissing => ismissinghelper?.Value ?? false;

        public string BrokenStatus => brokenstatushelper?.Value ?? string.Empty;

        /// <summary>
        /// Defaults to true when no helper exists, unlike the other fault flags, which default to
        /// false.
        /// </summary>
        public bool IsIdentifiable => isidentifiablehelper?.Value ?? true;

        public bool IsBroken => isbrokenhelper?.Value ?? false;

        public string FaultStatus => faultstatushelper?.Value ?? string.Empty;

        /// <summary>
        /// Virtual and false here, so these rows report themselves as not editable unless a
        /// subclass overrides it.
        /// </summary>
        public virtual bool IsEditable => false;

        public bool IsExpanded
        {
            get => isexpanded;
            set => this.RaiseAndSetIfChanged(ref isexpanded, value);
        }

        public bool IsLoading
        {
            get => isloading;
            set => this.RaiseAndSetIfChanged(ref isloading, value);
        }

        public bool IsChecked
        {
            get => ischecked;
            set => this.RaiseAndSetIfChanged(ref ischecked, value);
        }

        public bool IsCheckable
        {
            get => ischeckable;
            set => this.RaiseAndSetIfChanged(ref ischeckable, value);
        }

        /// <summary>
        /// Setter raises change notification, so replacing the whole collection, not just its
        /// contents, is visible to bindings.
        /// </summary>
        public IObservableCollection<DaliNetworkDeviceRowModel> Children
        {
            get => children;
            set => this.RaiseAndSetIfChanged(ref children, value);
        }

        #endregion Properties


        #region Constructors

        public DaliNetworkDeviceRowModel()
        {
            // Resolved from Splat's current locator rather than passed in; the full constructor
            // dereferences it for the scheduler of every helper and subscription.
            this.schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();
            this.Children = new ObservableCollectionExtended<DaliNetworkDeviceRowModel>();

            // Tree defaults shared with the full constructor: unchecked, checkable, expanded and
            // not loading.
            this.IsChecked = false;
            this.IsCheckable = true;
            this.IsExpanded = true;
            this.IsLoading = false;
        }

        /// <summary>
        /// Both services are checked before anything else is set, so a null networkservice or
        /// catalogservice throws ArgumentNullException and leaves no partly wired row.
        /// </summary>
        public DaliNetworkDeviceRowModel(LiveDaliDevice livedevice, int networkAddress, INetworkService networkservice, ICatalogService catalogservice)
        {
            if (networkservice == null)
            {
                throw new ArgumentNullException(nameof(networkservice));
            }

            if (catalogservice == null)
            {
                throw new ArgumentNullException(nameof(catalogservice));
            }

            this.schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();
            this.Children = new ObservableCollectionExtended<DaliNetworkDeviceRowModel>();

            // Plain copy; later changes to the live device's short address do not reach this row.
            this.ShortAddress = livedevice.ShortAddress;

            // Setup property helpers
            this.objectidpropertyhelper = livedevice.WhenAnyValue(x => x.ObjectId).ToProperty(this, x => x.ObjectId, scheduler: this.schedulerService.Dispatcher);
            // Each WhenAnyValue emits the live device's current value and then every change;
            // ToProperty delivers these on the Dispatcher scheduler and raises change notification
            // for the matching property of this row.
            this.devicetypepropertyhelper = livedevice.WhenAnyValue(x => x.DeviceType).ToProperty(this, x => x.DeviceType, scheduler: this.schedulerService.Dispatcher);
            this.namepropertyhelper = livedevice.WhenAnyValue(x => x.Name).ToProperty(this, x => x.Name, scheduler: this.schedulerService.Dispatcher);
            this.descriptionpropertyhelper = livedevice.WhenAnyValue(x => x.Description).ToProperty(this, x => x.Description, scheduler: this.schedulerService.Dispatcher);
            this.applicationpropertyhelper = livedevice.WhenAnyValue(x => x.Application).ToProperty(this, x => x.Application, scheduler: this.schedulerService.Dispatcher);
            this.cbusgrouppropertyhelper = livedevice.WhenAnyValue(x => x.CBusGroup).ToProperty(this, x => x.CBusGroup, scheduler: this.schedulerService.Dispatcher);
            this.deviceusedpropertyhelper = livedevice.WhenAnyValue(x => x.DeviceUsed).ToProperty(this, x => x.DeviceUsed, scheduler: this.schedulerService.Dispatcher);
            // A true IsReconciled becomes "Reconciled" and false becomes an empty string before
            // being stored.
            this.existsinprojecthelper = livedevice.WhenAnyValue(x => x.IsReconciled).Select(x => x ? "Reconciled" : string.Empty).ToProperty(this, x => x.ExistsInProject, scheduler: this.schedulerService.Dispatcher);


            // DALI Scene Properties
            this.HasGroups = true;
            // Group values are copied synchronously first, so the row holds correct values as soon
            // as construction ends instead of waiting for the first emission to be marshalled to
            // the Dispatcher.
            this.DaliGroupsRead = livedevice.DaliGroupsRead;
            this.DaliGroup1 = livedevice.DaliGroup1;
            this.DaliGroup2 = livedevice.DaliGroup2;
            this.DaliGroup3 = livedevice.DaliGroup3;
            this.DaliGroup4 = livedevice.DaliGroup4;
            this.DaliGroup5 = livedevice.DaliGroup5;
            this.DaliGroup6 = livedevice.DaliGroup6;
            this.DaliGroup7 = livedevice.DaliGroup7;
            this.DaliGroup8 = livedevice.DaliGroup8;
            this.DaliGroup9 = livedevice.DaliGroup9;
            this.DaliGroup10 = livedevice.DaliGroup10;
            this.DaliGroup11 = livedevice.DaliGroup11;
            this.DaliGroup12 = livedevice.DaliGroup12;
            this.DaliGroup13 = livedevice.DaliGroup13;
            this.DaliGroup14 = livedevice.DaliGroup14;
            this.DaliGroup15 = livedevice.DaliGroup15;
            this.DaliGroup16 = livedevice.DaliGroup16;

            // Each subscription re-emits the current value, then follows later changes on the
            // Dispatcher; setting an equal value raises no notification because
            // RaiseAndSetIfChanged compares first.
            livedevice.WhenAnyValue(x => x.DaliGroup1).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup1 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup2).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup2 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup3).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup3 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup4).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup4 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup5).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup5 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup6).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup6 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup7).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup7 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup8).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup8 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup9).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup9 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup10).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup10 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup11).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup11 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup12).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup12 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup13).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup13 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup14).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup14 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup15).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup15 = x);
            livedevice.WhenAnyValue(x => x.DaliGroup16).ObserveOn(this.schedulerService.Dispatcher).Subscribe(x => this.DaliGroup16 = x);

            // Fault property helpers
            this.isconflictinghelper = livedevice.WhenAnyValue(x => x.IsConflicting).ToProperty(this, x => x.IsConflicting, scheduler: this.schedulerService.Dispatcher);
            // Missing outranks a broken status but not a conflict in the overall fault text.
            this.ismissinghelper = livedevice.WhenAnyValue(x => x.IsMissing).ToProperty(this, x => x.IsMissing, scheduler: this.schedulerService.Dispatcher);
            // Combines five failure flags, maps each set flag to its localized label and each
            // clear one to an empty string, drops the empty entries and joins the rest with ", "
            // in the fixed flag order; for example, only the lamp and emergency battery flags set
            // gives "LampFailure-text, EmergencyBatteryFailure-text", and no flags set gives an
            // empty string, which makes IsBroken false and lets the fault text fall through to
            // none.
            this.brokenstatushelper = livedevice.WhenAnyValue(x => x.BrokenControlGearFailure, x => x.BrokenLampFailure, x => x.BrokenEmergencyControlGearFailure, x => x.BrokenEmergencyBatteryFailure, x => x.BrokenEmergencyLampFailure, (brokenControlGearFailure, brokenLampFailure, brokenEmergencyControlGearFailure, brokenEmergencyBatteryFailure, brokenEmergencyLampFailure) => string.Join(", ", (new[] { brokenControlGearFailure ? Language.Networks.DaliDevice_BrokenStatus_ControlGearFailure : string.Empty, brokenLampFailure ? Language.Networks.DaliDevice_BrokenStatus_LampFailure : string.Empty, brokenEmergencyControlGearFailure ? Language.Networks.DaliDevice_BrokenStatus_EmergencyControlGearFailure : string.Empty, brokenEmergencyBatteryFailure ? Language.Networks.DaliDevice_BrokenStatus_EmergencyBatteryFailure : string.Empty, brokenEmergencyLampFailure ? Language.Networks.DaliDevice_BrokenStatus_EmergencyLampFailure : string.Empty }) .Where(x => !string.IsNullOrEmpty(x)))).ToProperty(this, x => x.BrokenStatus, scheduler: this.schedulerService.Dispatcher);

            // Is Identifiable Helper
            this.isidentifiablehelper = livedevice.WhenAnyValue(x => x.IsIdentifiable).ToProperty(this, x => x.IsIdentifiable, scheduler: this.schedulerService.Dispatcher);

            // Faults - Broken status
            this.isbrokenhelper = this.WhenAnyValue(x => x.BrokenStatus).Select(x => !string.IsNullOrEmpty(x)).ToProperty(this, x => x.IsBroken, scheduler: this.schedulerService.Dispatcher);

            // Faults - Overall status
            this.faultstatushelper = this.WhenAnyValue(x => x.IsConflicting, x => x.BrokenStatus, x => x.IsMissing, (isConflicting, brokenStatusStr, isMissing) => isConflicting ? Language.Networks.DaliDevice_FaultStatus_Duplicate : isMissing ? Language.Networks.DaliDevice_FaultStatus_Missing : !string.IsNullOrEmpty(brokenStatusStr) ? string.Format(Language.Networks.DaliDevice_FaultStatus_Broken, brokenStatusStr) : Language.Networks.DaliDevice_FaultStatus_None).ToProperty(this, x => x.FaultStatus, scheduler: this.schedulerService.Dispatcher);

            // Replaces Children with a new collection built from the contents of the one assigned
            // earlier in this constructor, which has nothing added in between, so the row starts
            // with no children.
            this.Children = new ObservableCollectionExtended<DaliNetworkDeviceRowModel>(children);

            // Basic info properties
            this.IsChecked = false;
            // Set last, after all helpers are wired, so these basic tree states match the
            // parameterless constructor.
            this.IsCheckable = true;
            this.IsExpanded = true;
            this.IsLoading = false;
        }

        #endregion Constructors

        /// <summary>
        /// Returns the looked-up application's name for the given network and application address,
        /// or an empty string when there is no usable application.
        /// </summary>
        private string GetApplicationName(int networkAddress, int applicationAddress, INetworkService networkservice)
        {
            try
            {
                var application = networkservice.LookupApplication(networkAddress, applicationAddress);
                // A null result and an application whose Address is 255 are treated alike and both
                // yield an empty string.
                if (application == null || application.Address == 255)
                {
                    return string.Empty;
                }
                return application.Name;
            }
            catch (Exception e)
            {
                // Any exception from the lookup is traced and swallowed, so callers get an empty
                // string instead of an exception.
                Log.Trace(e);
                return string.Empty;
            }
        }
    }
}
