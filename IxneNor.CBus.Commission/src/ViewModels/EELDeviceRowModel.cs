/*
 * A view-model row for one emergency lighting sub-channel. Chained WatchValue/Switch pipelines
 * resolve network, application, device, channel and sub-channel from the network service caches,
 * so the shown names follow cache updates, and the application's groups are mirrored into a
 * bindable collection. Light source life and test group address are read once from the
 * sub-channel's custom properties, and later changes to either are written back through the
 * network service by reactive commands on the dispatcher. Group changes and test group changes
 * both re-check that the selected test group still exists. Subscriptions are collected in one
 * CompositeDisposable and released on Dispose.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using System.Reactive.Disposables;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using IxneNor.CBus.Services;
using Splat;
using System.Linq.Expressions;
using DynamicData.Binding;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class EELDeviceRowModel : BaseDeviceEELRowModel, IEditableObject
    {
        #region Fields

        private readonly int networkaddress;
        private readonly int applicationaddress;
        private readonly ISchedulerService schedulerservice;
        private readonly INetworkService networkservice;
        private readonly IProjectService projectservice;
        private IObservableCollection<KeyValueSelectionPair> availablegroups;
        /// <summary>
        /// Created inline so it exists before the constructor binds the group stream to it and
        /// exposes it through AvailableTestGroups.
        /// </summary>
        private ObservableCollectionExtended<KeyValueSelectionPair> groupsavailablecollection = new();
        /// <summary>
        /// Tracks if the the instance has been disposed
        /// </summary>
        private bool disposed;
        private readonly ObservableAsPropertyHelper<string> devicenamepropertyhelper;
        private readonly ObservableAsPropertyHelper<string> channelnamepropertyhelper;
        /// <summary>
        /// most recently sub-channel name.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> subchannelnamepropertyhelper;
        private readonly ObservableAsPropertyHelper<string> linehelper;
        private readonly ObservableAsPropertyHelper<bool> availabetestgroupchanged;
        private readonly CompositeDisposable disposables = new();

        #endregion

        #region Constructors

        public EELDeviceRowModel(int networkaddr, int applicationaddr, SubChannel subchannel,
            ISchedulerService schedulersvc, IProjectService projectsvc, INetworkService networksvc)
        {
            networkaddress = networkaddr;
            applicationaddress = applicationaddr;
            // Each service falls back to the Splat locator when the argument is null.
            schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>()!;
            networkservice = networksvc ?? Locator.Current.GetService<INetworkService>()!;
            projectservice = projectsvc ?? Locator.Current.GetService<IProjectService>()!;
            
            this.DeviceID = subchannel.DeviceAddress;
            // Each Select followed by Switch drops the old inner subscription and follows the new
            // cache entry, so when a network or application object is replaced, every stream below
            // it moves to the new instance.
            var network = this.networkservice.ObservableNetworksCache.WatchValue(networkaddress);
            var application = network.Select(n => n.ObservableApplicationsCache.WatchValue(applicationaddress)).Switch();
            var groupschanged = application.Select(application => application.ObservableGroupsCache.Connect()).Switch();
            this.AvailableTestGroups = this.groupsavailablecollection;
            // Transform turns each group into a selection item, and Bind applies the add, remove
            // and update changesets to groupsavailablecollection.
            groupschanged
                .Transform(EmergencyAndExitLightingApplicationViewModel.ToAvailableTestGroupItem)
                .Bind(this.groupsavailablecollection)
                .Subscribe()
                .DisposeWith(this.disposables);
            
            // The device, channel and sub-channel are looked up by the sub-channel's
            // DeviceAddress, ParentAddress and Address in turn.
            var device = application.Select(a => a.ObservableDeviceChannelsCache.WatchValue(subchannel.DeviceAddress)).Switch();
            var channel = device.Select(a => a.ObservableChannelsCache.WatchValue(subchannel.ParentAddress)).Switch();
            var sub = channel.Select(a => a.ObservableSubChannelsCache.WatchValue(subchannel.Address)).Switch();
            this.devicenamepropertyhelper = device.Select(g=>g.Name).ToProperty(this, o => o.DeviceName)
                .DisposeWith(this.disposables);
            this.channelnamepropertyhelper = channel.Select(c=>c.Name).ToProperty(this, o => o.ChannelName)
                .DisposeWith(this.disposables);
            this.ChannelID = subchannel.ParentAddress;
            // The channel address is used as an index into the four letters; for example, address
            // 2 gives "C".
            this.linehelper = channel.Select(c => "ABCD".Substring(c.Address, 1)).ToProperty(this, o => o.Line)
                .DisposeWith(this.disposables);
            this.SubChannelID = subchannel.Address;
            this.subchannelnamepropertyhelper = sub.Select(c=>c.Name).ToProperty(this, o => o.SubChannelName)
                .DisposeWith(this.disposables);
            
            // Only the properties present at construction are read, and later edits to the cache
            // are not seen here. An empty value gives the default (1825 for light source life, 255
            // for test group), and any other value must parse as an integer.
            foreach (CustomProperty cp in subchannel.CustomProperties.ObservableCustomPropertiesCache.Items)
            {
                if (cp.Name == "LightSourceLife")
                {
                    LightSourceLife = string.IsNullOrEmpty(cp.Value) ? 1825 : int.Parse(cp.Value);
                }

                if (cp.Name == "TestGroupAddress")
                {
                    TestGroup = string.IsNullOrEmpty(cp.Value) ? 255 :int.Parse(cp.Value); 
                }
            }

            this.UpdateLightSourceLifeCommand = ReactiveCommand.CreateFromTask<int>(this.UpdateLightSourceLifeCommandAsync);
            // WhenAnyValue emits the current value on subscribe and there is no Skip, so the light
            // source life just read is written back once straight away.
            this.WhenAnyValue(x => x.LightSourceLife)
                .ObserveOn(this.schedulerservice.Dispatcher)
                .InvokeCommand(this.UpdateLightSourceLifeCommand)
                .DisposeWith(this.disposables);
            
            this.UpdatTestGroupCommand = ReactiveCommand.CreateFromTask<int>(this.UpdatTestGroupCommandAsync);

            // Any change to the group collection yields true; nothing shown sets it back to false.
            this.availabetestgroupchanged = this.AvailableTestGroups.ObserveCollectionChanges()
                .Select(x=>true)
                .ToProperty(this, o => o.AvailableTestGroupChanged);  
            // Skip(1) drops the initial value, so only later test group changes are sent to the
            // network.
            this.WhenAnyValue(x => x.TestGroup)
                .ObserveOn(this.schedulerservice.Dispatcher)
                .Skip(1)
                .InvokeCommand(this.UpdatTestGroupCommand)
                .DisposeWith(this.disposables);
            
            
            // Both a group changeset and a test group change lead to UpdateTestGroup on the
            // dispatcher, so the selection is re-checked against whichever side changed.
            groupschanged.Select(_=>Unit.Default).Merge(this.WhenAnyValue(x => x.TestGroup).Select(_=>Unit.Default))
                .ObserveOn(this.schedulerservice.Dispatcher)
                .Subscribe(_ =>
                {
                    this.UpdateTestGroup();
                })
                .DisposeWith(this.disposables);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Names come from the property helpers, so the row is read-only and the name setters below
        /// ignore assignments.
        /// </summary>
        public override bool IsEditable => false;
        
        public override string DeviceName
        {
            get => this.devicenamepropertyhelper.Value;
            set {}
        }
        
        public override string ChannelName
        {
            get => this.channelnamepropertyhelper.Value;
            set {}
        }
        
        /// <summary>
        /// Gets the most recently received sub-channel name.
        /// </summary>
        public override string SubChannelName
        {
            get => this.subchannelnamepropertyhelper.Value;
            set {}
        }
        
        /// <summary>
        /// Gets the line letter derived from the channel address.
        /// </summary>
        public string Line=>this.linehelper.Value;

        public IObservableCollection<KeyValueSelectionPair> AvailableTestGroups
        {
            get => this.availablegroups;
            private set => this.RaiseAndSetIfChanged(ref this.availablegroups, value);
        }

        public bool AvailableTestGroupChanged=>this.availabetestgroupchanged.Value;
        
        #endregion

        #region Public Methods
        public void BeginEdit()
        {
        }

        public void CancelEdit()
        {
        }

        public void EndEdit()
        {
        }

        public ReactiveUI.ReactiveCommand<int, Unit> UpdateLightSourceLifeCommand { get; set; }

        /// <summary>
        /// A new SubChannel is built from the stored IDs only to identify the target, and the value
        /// is sent as its decimal string.
        /// </summary>
        public async Task UpdateLightSourceLifeCommandAsync(int lightsourcelife)
        {
            await this.networkservice.EditSubChannelCustomPropertyAsync(this.networkaddress,
                this.applicationaddress, new SubChannel(this.DeviceID, this.ChannelID) { Address = this.SubChannelID },
                "LightSourceLife", lightsourcelife.ToString());
        }

        public ReactiveUI.ReactiveCommand<int, Unit> UpdatTestGroupCommand { get; set; }

        public async Task UpdatTestGroupCommandAsync(int testgroup)
        {
            await this.networkservice.EditSubChannelCustomPropertyAsync(this.networkaddress,
                this.applicationaddress, new SubChannel(this.DeviceID, this.ChannelID) { Address = this.SubChannelID },
                "TestGroupAddress", testgroup.ToString());
        }

        /// <summary>
        /// An empty list or a test group of 255 is left alone, so the selection is not cleared
        /// before the groups load. With groups {3, 4}, a test group of 5 becomes 255. That change
        /// fires the TestGroup subscriptions, which write "255" and call this method again, and it
        /// then returns at once. When the group is found, a PropertyChanged is raised so bound
        /// selectors re-match it against the updated list.
        /// </summary>
        private void UpdateTestGroup()
        {
            if (this.groupsavailablecollection != null && this.groupsavailablecollection.Any() && TestGroup != 255)
            {
                var groupaddr = this.groupsavailablecollection.Any(x => x.SelectedValue == TestGroup) ? TestGroup : 255;
                if (groupaddr != TestGroup)
                {
                    TestGroup = 255;
                }
                else
                {
                    this.RaisePropertyChanged(nameof(TestGroup));
                }
            }
        }

        #endregion

        /// <summary>
        /// The flag stops a second call from disposing again. Subscriptions are released only on
        /// explicit disposal, and the base class is always called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed) return;

            if (disposing)
            {
                this.disposables.Dispose();
            }

            base.Dispose(disposing);
            this.disposed = true;
        }
    }
}
