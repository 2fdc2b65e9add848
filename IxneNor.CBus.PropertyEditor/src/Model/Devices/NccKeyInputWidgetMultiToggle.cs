/*
 * Models a multi-toggle key-input widget where the user picks one network application, or a fixed
 * "Enable" entry, and eight group addresses. The widget converts that choice to and from an
 * integer bucket. The constructor turns the incoming application change set into a 1-based indexed
 * list. That list feeds the application drop-down. The selected index plus network address then
 * resolve the Application that all eight group slots follow, and each slot hides groups chosen in
 * the other slots. When the index changes, OnApplicationIndexChanged carries existing group
 * selections over to the new application and can offer to create missing groups through the paste
 * handler.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using DynamicData;
    using DynamicData.Binding;
    using ReactiveUI;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.PropertyEditor.Editors;
    using IxneNor.CBus.PropertyEditor.Interfaces;
    using IxneNor.CBus.PropertyEditor.Model.CBus;
    using IxneNor.CBus.Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
    using Splat;
    using PropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

    /// <summary>
    /// NccWidgetMultiToggle class
    /// </summary>
    public class NccKeyInputWidgetMultiToggle : BaseNccKeyInputWidget
    {
        private readonly INetworkService networkService;
        private readonly IDialogService dialogService;
        private readonly ISchedulerService schedulerService;
        private IObservable<Network> networkObservable;
        /// <summary>
        /// Network applications with a 1-based Index from their position, excluding entries whose
        /// address is 255; it is updated on the dispatcher.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ApplicationIndexAndAddress> selectedAppIndexCollection;
        /// <summary>
        /// Application addresses from the previous snapshot, compared against the next one to
        /// detect additions and removals; null until the first notification.
        /// </summary>
        private List<int> selectedAppAdress;
        /// <summary>
        /// Drop-down options rebuilt on every application change, ending with the "Enable" entry
        /// whose value is 5; null until the first notification.
        /// </summary>
        private ReadOnlyObservableCollection<KeyValueSelectionPair> selectedApplicationNameAndAddressCollection;
        /// <summary>
        /// -1 means no application has been handled yet, so the first OnApplicationIndexChanged
        /// call only records the address.
        /// </summary>
        private int previousAppAddress;
        private readonly IObservable<Application> applicationObservable;
        private readonly ReadOnlyObservableCollection<Group> groupCollection;
        /// <summary>
        /// Holds the eight group slots; Groups and EnableGroups both expose the same bound view of
        /// this list.
        /// </summary>
        private SourceList<CbusObservableGroup> groupsProperty;
        private ReadOnlyObservableCollection<CbusObservableGroup> groupsPropertyCollection;
        protected IObservable<IChangeSet<CbusObservableGroup>> groupsPropertyChangeSet;
        private int selectedapplicationindex;
        private bool enableApplication;
        public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.MultiToggle;

        /// <summary>
        /// Only None is offered, so this widget takes no custom key function.
        /// </summary>
        public override ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => 
            new ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(new[] { NccKeyInputWidgetCustomFunctionType.None });

        /// <summary>
        /// Order matters here: the slot list is bound before slots are added, and
        /// applicationObservable must exist before the loop that builds slots, since each slot
        /// receives it.
        /// </summary>
        public NccKeyInputWidgetMultiToggle(int widgetIndex, BasePropertyEditorObject parentObject, IObservable<IChangeSet<CbusObservableApplication>> applications, IObservable<Network> networkObservable, ReadOnlyObservableCollection<NccKeyInputCustomFunctionEventsSection> functionEventsObservableCollection)
            : base(widgetIndex, parentObject)
        {
            this.previousAppAddress = -1;
            this.networkService = Locator.Current.GetService<INetworkService>();
            this.dialogService = Locator.Current.GetService<IDialogService>();
            this.schedulerService = Locator.Current.GetService<ISchedulerService>();
            this.PasteHandler = new PEPasteHandler(this.networkService, this.dialogService, this.schedulerService);
            this.groupsProperty = new SourceList<CbusObservableGroup>();
            // Binding gives Groups and EnableGroups a read-only collection that follows every edit
            // of groupsProperty.
            this.groupsPropertyChangeSet = groupsProperty.Connect();
            this.groupsPropertyChangeSet
                .Bind(out this.groupsPropertyCollection)
                .Subscribe();
            
            // Mirrors the parent's network address and project name so lookups, fetches and pastes
            // in this widget target the parent's network.
            parentObject
                .WhenAnyValue(x => x.NetworkAddress)
                .BindTo(this, x => x.NetworkAddress);
            parentObject
                .WhenAnyValue(x => x.CurrentProjectName)
                .BindTo(this, x => x.CurrentProjectName);

            // AutoRefresh re-emits when an application's address or name changes. Indexing happens
            // before the 255 filter, so remaining entries keep their original positions. For
            // example, if the second application is unused, the list holds indices 1 and 3.
            applications
                .AutoRefresh(x => x.SelectedApplicationAddress)
                .AutoRefresh(x => x.SelectedApplicationName)
                .Transform(ToIndexBasedApplication, true)
                .Filter(x => x.Address != 255)
                .ObserveOn(this.schedulerService.Dispatcher)
                .Bind(out this.selectedAppIndexCollection)
                .Subscribe()
                .DisposeWith(this._modelDisposable);

            // The transformed items are not used; each notification rebuilds the whole option list
            // from selectedAppIndexCollection.
            this.selectedAppIndexCollection
                .ToObservableChangeSet()
                .Transform(x => new KeyValueSelectionPair() { SelectedValue = x.Index, DisplayValue = x.Name }, true)
                .ObserveOn(this.schedulerService.Dispatcher)
                .Subscribe(changes =>
                {
                    var networkApplications = new List<KeyValueSelectionPair>(this.selectedAppIndexCollection.Select(e => new KeyValueSelectionPair()
                    {
                        SelectedValue = e.Index,
                        DisplayValue = e.Name
                    }));

                    // add "Enable" app entry
                    networkApplications.Add(new KeyValueSelectionPair()
                    {
                        SelectedValue = 5,
                        DisplayValue = "Enable"
                    });

                    this.selectedApplicationNameAndAddressCollection = new ReadOnlyObservableCollection<KeyValueSelectionPair>(new(networkApplications));
                    // Prompts the editor to re-query the application property, which reads the new
                    // list through GetStandardValuesForProperty.
                    this.RaisePropertyChanged(nameof(SelectedApplicationIndex));

                    // Check whether the application drop down content changed. If so, reset the
                    // selected application and all our group addresses to what is available
                    var appAddresses = new List<int>();
                    foreach (var a in this.selectedAppIndexCollection)
                    {
                        appAddresses.Add(a.Address);
                    }

                    // The first notification only records the addresses, because there is no
                    // earlier snapshot to compare.
                    if (this.selectedAppAdress != null)
                    {
                        if (!this.selectedAppAdress.SequenceEqual(appAddresses) && this.selectedAppAdress.Count > 0)
                        {
                            // Address of the application at the current index, or 0 when no entry
                            // has that index.
                            int isNowPresent = this.selectedAppIndexCollection.Where(g => g.Index == this.SelectedApplicationIndex).Select(g => g.Address).Distinct().FirstOrDefault();

                            // A smaller count is treated as a removal; an equal count with
                            // different addresses, such as one address swapped for another, takes
                            // the addition branch.
                            if (this.selectedAppAdress.Count > appAddresses.Count)
                            {
                                // A application was removed in the network
                                if (isNowPresent == 0 && this.SelectedApplicationIndex != 5)
                                {
                                    // Falls back to index 1 when the selected application
                                    // disappeared, unless the Enable entry is selected.
                                    this.SelectedApplicationIndex = 1;
                                }
                            }
                            else
                            {
                                // A application was added in the network
                                if (isNowPresent != 0)
                                {
                                    // Setting 0 and then the old value makes the property emit the
                                    // same index again, so subscribers re-run for it; the handler
                                    // below ignores the transient 0.
                                    var selectedAppIndexForceRefresh = this.SelectedApplicationIndex;
                                    this.SelectedApplicationIndex = 0;
                                    this.SelectedApplicationIndex = selectedAppIndexForceRefresh;
                                }
                            }
                        }
                    }

                    this.selectedAppAdress = appAddresses;
                })
                .DisposeWith(this._modelDisposable);

            // Resolves the selected index and network to an Application. Index 5 maps to address
            // 203, and an index with no entry maps to address 0. Null lookups are dropped, so the
            // slots keep their last application.
            this.applicationObservable = this.WhenAnyValue(x => x.SelectedApplicationIndex, x => x.NetworkAddress)
                .ObserveOn(this.schedulerService.Dispatcher)
                .Select(x =>
                {
                    int applicationAddress;
                    var (appIndex, networkAddress) = x;
                    if (appIndex == 5)
                    {
                        applicationAddress = 203;
                    }
                    else
                    {
                        applicationAddress = this.selectedAppIndexCollection.Where(a => a.Index == appIndex).Select(e => e.Address).Distinct().FirstOrDefault();
                    }

                    return this.networkService.LookupApplication(networkAddress, applicationAddress);
                })
                .WhereNotNull();

            // Builds eight slots, each with its own filter that excludes addresses held by the
            // other slots.
            var gpsArr = new CbusObservableGroup[8];
            for (int i = 0; i < 8; i++)
            {
                // The for-loop variable is shared across iterations, so each closure needs its own
                // copy.
                int currentIndex = i;
                // Exclusion is by value, so slots holding 10, 12 and 10 make slot 0 exclude only
                // 12, because the other 10 equals its own address; 255 is never excluded.
                var excludedGpsObservable = groupsPropertyChangeSet
                    .AutoRefresh()
                    .Transform(x => x.SelectedGroupAddress, true)
                    .QueryWhenChanged(gps =>
                    {
                        // Before the eight slots are added the list is shorter, so nothing is
                        // excluded yet.
                        if (currentIndex >= gps.Count)
                        {
                            return Enumerable.Empty<int>();
                        }

                        var currentAddress = gps.ElementAt(currentIndex);
                        var gpsExcludingCurrent = gps.Where(a => a != currentAddress && a != 255);

                        return gpsExcludingCurrent;
                    });

                // The filter keeps a group unless another slot holds its address, and always keeps
                // 255.
                var gpConfig = new CbusObservableGroup.GroupConfig
                {
                    Sort = CbusObservableGroup.GroupConfig.SortNameAsc,
                    Filter = o => o.Filter(excludedGpsObservable.Select(excludedGps => (Func<Group, bool>)(g => !excludedGps.Any(x => x == g.Address) || g.Address == 255)))
                };

                gpsArr[i] = new CbusObservableGroup(networkObservable, applicationObservable, null, gpConfig, new(schedulerService, networkService, dialogService));
                gpsArr[i].BindIsModifiedTo(this);
            }

            // Clearing and adding in one Edit publishes a single change of eight items to the
            // bound collection.
            this.groupsProperty.Edit(grps =>
            {
                grps.Clear();
                grps.AddRange(gpsArr);
            });

            // Ignores 0 and any emission that no longer matches the current index, since the value
            // may have moved on before the dispatcher runs this. Groups and EnableGroups are the
            // same collection, so both branches act on the same eight slots.
            _= this.WhenAnyValue(x => x.SelectedApplicationIndex).ObserveOn(this.schedulerService.Dispatcher).Subscribe(emittedIndex =>
            {
                if (emittedIndex != 0 && emittedIndex == this.SelectedApplicationIndex)
                {
                    int appAddress;
                    if (this.SelectedApplicationIndex == 5)
                    {
                        appAddress = 203;
                        this.OnApplicationIndexChanged(networkObservable, appAddress, this.EnableGroups);
                        this.EnableApplication = true;
                    }
                    else
                    {
                        // Address 0 when no application has this index.
                        appAddress = this.selectedAppIndexCollection.Where(a => a.Index == this.SelectedApplicationIndex).Select(a => a.Address).Distinct().FirstOrDefault();
                        this.OnApplicationIndexChanged(networkObservable, appAddress, this.Groups);
                        this.EnableApplication = false;
                    }
                }
            });
        }

        /// <summary>
        /// Maps position 0 to Index 1; address 255 is named "&lt;Unused&gt;", although such entries
        /// are filtered out afterwards.
        /// </summary>
        private static ApplicationIndexAndAddress ToIndexBasedApplication(CbusObservableApplication app, int index)
        {
            return new()
            {
                Index = index + 1,
                Address = app.SelectedApplicationAddress,
                Name = app.SelectedApplicationAddress == 255 ? "<Unused>" : app.SelectedApplicationName
            };
        }

        /// <summary>
        /// Pastes group data from the previous application into the new one when the user agrees to
        /// create missing groups.
        /// </summary>
        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }

        /// <summary>
        /// 1-based index into the drop-down, where 5 selects the Enable entry and 0 is only a
        /// transient value. The setter announces Groups and EnableGroups for every nonzero value.
        /// </summary>
        [Browsable(true)]
        [Display(Name = "Application", Description = "ApplicationDescription", GroupName = "CategoryApplication", 
            ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(PropertyEditor))]
        public int SelectedApplicationIndex
        {
            get => this.selectedapplicationindex;
            set
            {
                this.SetPropertyIfChanged(ref this.selectedapplicationindex, value);

                if (value != 0)
                {
                    this.RaisePropertyChanged(nameof(this.Groups));
                    this.RaisePropertyChanged(nameof(this.EnableGroups));
                }
            }
        }

        [Browsable(true)]
        [Display(Name = "MultiToggle_Group", Description = "MultiToggle_Group", ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        [PromoteItems(UseExpandableObjectConverter = false)]
        public ReadOnlyObservableCollection<CbusObservableGroup> Groups => this.groupsPropertyCollection;

        /// <summary>
        /// Same collection as Groups; GetPropertyVisibility shows exactly one of the two depending
        /// on whether index 5 is selected.
        /// </summary>
        [Browsable(true)]
        [Display(Name = "MultiToggle_EnableGroup", Description = "MultiToggle_EnableGroup", ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(PropertyEditor))]
        [PromoteItems(UseExpandableObjectConverter = false)]
        public ReadOnlyObservableCollection<CbusObservableGroup> EnableGroups => this.groupsPropertyCollection;

        /// <summary>
        /// Set by the index subscription; it picks the collection that SerialiseToBucket writes and
        /// sets bit 2 of bucket[0].
        /// </summary>
        [Browsable(false)]
        public bool EnableApplication
        {
            get => this.enableApplication;
            set => this.SetPropertyIfChanged(ref this.enableApplication, value);
        }

        /// <summary>
        /// Async void, so the index subscription does not wait for it, and failures are only
        /// logged. For each slot not at 255, the slot is cleared if the previous application is
        /// gone. It is left alone if the new application is unknown or already has the group.
        /// Otherwise the user is asked; declining clears the slot, and accepting pastes the group
        /// into the new application and re-checks it.
        /// </summary>
        private async void OnApplicationIndexChanged(IObservable<Network> networkObservable, int currentAppAddress, ReadOnlyObservableCollection<CbusObservableGroup> Groups)
        {
            try
            {
            if (this.previousAppAddress != -1)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Groups[i].SelectedGroupAddress == 255) continue;

                    var appPrev = this.networkService.LookupApplication(this.NetworkAddress, Convert.ToInt32(this.previousAppAddress));

                    // Process case where the previously selected application now doesn't exist anymore
                    if (appPrev == null)
                    {
                        Groups[i].SelectedGroupAddress = 255;
                        continue;
                    }

                    var appNext = this.networkService.LookupApplication(this.NetworkAddress, currentAppAddress);
                    if (appNext == null) continue;
                    // Checks the new application's cached groups for the slot's current address.
                    var groupIsAvailable = appNext.ObservableGroupsCache.Items.Any(group => group.Address.Equals(Groups[i].SelectedGroupAddress));

                    if (groupIsAvailable) continue;

                    // One dialog is shown per slot whose group is missing, awaited in turn;
                    // continuations stay on the captured context, where the slots are updated.
                    var willUserCreateGroup = await this.IsUserWillingToCreateGroup(appNext.Name).ConfigureAwait(true);

                    if (!willUserCreateGroup)
                    {
                        Groups[i].SelectedGroupAddress = 255;
                        continue;
                    }

                    // Single-element array holding this slot's address, reused for the paste and
                    // the follow-up fetch.
                    var currentSelectedGroupInPreviousSelectedApplication = new[] {Groups[i].SelectedGroupAddress};

                    // Describes that one group in the previous application and wraps it for the
                    // paste handler.
                    var prevAppDataObject = CBusDataFactory.CreateGroupsDataObject(this.CurrentProjectName, this.NetworkAddress, appPrev.Address, currentSelectedGroupInPreviousSelectedApplication.ToList());
                    var commissionPaste = new CommissionPaste(prevAppDataObject);

                    // A System.Range from the start up to, but not including, 254.
                    var range = ..254;
                    
                    await this.PasteHandler.PasteGroupsForPEApplicationChange(this.NetworkAddress, appNext.Address, range, commissionPaste).ConfigureAwait(true);

                    // Re-fetches the group from the new application to check whether the paste
                    // created it.
                    var groupsInCurrentSelectedApplication = await this.networkService.GetGroupsAsync(this.CurrentProjectName, this.NetworkAddress, appNext.Address, currentSelectedGroupInPreviousSelectedApplication).ConfigureAwait(true);

                    // Only keep groups that are still missing from the current application
                    currentSelectedGroupInPreviousSelectedApplication =
                        currentSelectedGroupInPreviousSelectedApplication.Where(x =>
                                !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x))
                            .ToArray();

                    // If the SelectedGroupAddress is now in the current application
                    // RaisePropertyChanged to update the groups property
                    if (!currentSelectedGroupInPreviousSelectedApplication.Contains(Groups[i].SelectedGroupAddress))
                    {
                        Groups[i].RaisePropertyChanged(nameof(this.Groups));
                    }

                    // Set unused if group selected from one app
                    // is not available in the freshly fetched groups of the current app
                    if (currentSelectedGroupInPreviousSelectedApplication.Contains(Groups[i].SelectedGroupAddress))
                        Groups[i].SelectedGroupAddress = 255;
                }
            }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // Outside the try, so the address is recorded even after an exception.
            this.previousAppAddress = currentAppAddress;
        }

        /// <summary>
        /// Returns true only for Ok; Cancel or any other dialog reason gives false.
        /// </summary>
        private async Task<bool> IsUserWillingToCreateGroup(string newApplicationName)
        {
            var dialogResult = await this.dialogService.ShowCustomDialogAsync(Language.Common.Confirmation, Language.PropertyEditor.AddMissingGroupsCaption, string.Format(Language.PropertyEditor.AddMissingGroupsDescription, newApplicationName), new[] { DialogButton.Ok, DialogButton.Cancel }, DialogButton.Ok, DialogType.Confirmation).ConfigureAwait(true);

            return dialogResult.Reason == DialogReason.Ok;
        }

        /// <summary>
        /// Fourteen entries; this widget reads bucket[0] and the next eight. A stored 0 becomes
        /// index 1 after InitialiseFromBucket.
        /// </summary>
        protected override void PopulateBucketWithDefault()
        {
            // default Application-Index 0 and Group = 255;
            this.InitialWidgetPropertyStructBucket = new[] { 0, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };
        }

        /// <summary>
        /// bucket[0] is stored zero-based with the Enable flag in bit 2. A serialised 4 (index bits
        /// 0, flag set) therefore becomes index 5, and a 2 becomes index 3.
        /// </summary>
        public override void InitialiseFromBucket(int[] bucket)
        {
            base.InitialiseFromBucket(bucket);
            this.SelectedApplicationIndex = bucket[0] + 1;

            // Both branches write slots 0 to 7 of the same collection from bucket entries 1 to 8.
            if (this.SelectedApplicationIndex == 5)
            {
                for (int i = 1; i <= 8; i++)
                {
                    this.EnableGroups[i - 1].SelectedGroupAddress = bucket[i];
                }
            }
            else
            {
                for (int i = 1; i <= 8; i++)
                {
                    this.Groups[i - 1].SelectedGroupAddress = bucket[i];
                }
            }
        }

        /// <summary>
        /// Resets to defaults first, then lets the base copy shared state. It then takes the
        /// application index and the first group from a group widget into slot 0, and finally
        /// serialises.
        /// </summary>
        public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
        {
            this.InitialiseFromBucket(this.InitialWidgetPropertyStructBucket);
            base.InitializeFromWidget(oldWidget);

            if (oldWidget is IGroupWidgetProperty oldGroupWidget)
            {
                this.SelectedApplicationIndex = oldGroupWidget.Group.ApplicationIndex;
                this.Groups[0].SelectedGroupAddress = oldGroupWidget.Group.SelectedGroupAddress;
            }

            this.SerialiseToBucket();
        }

        /// <summary>
        /// Worked example: index 3 with the flag off gives (2 &amp; 3) | 0 = 2. Index 5 with the
        /// flag on gives (4 &amp; 3) | 4 = 4. Only two index bits survive the mask.
        /// </summary>
        public override int[] SerialiseToBucket()
        {
            int[] returnBucket = base.SerialiseToBucket();

            returnBucket[0] = ((this.SelectedApplicationIndex - 1) & 0x03) | ((this.EnableApplication ? 1 : 0) << 2);

            int bucketCounter = 1;

            // Either collection yields the same eight slots, filling entries 1 to 8 in slot order.
            if (this.EnableApplication)
            {
                foreach (var group in this.EnableGroups)
                {
                    returnBucket[bucketCounter] = group.SelectedGroupAddress;
                    bucketCounter++;
                }
            }
            else
            {
                foreach (var group in this.Groups)
                {
                    returnBucket[bucketCounter] = group.SelectedGroupAddress;
                    bucketCounter++;
                }
            }

            return returnBucket;
        }

        /// <summary>
        /// No override of enablement; the base decides for every property.
        /// </summary>
        public override bool GetPropertyEnabled(string propertyname)
        {
            return base.GetPropertyEnabled(propertyname);
        }

        /// <summary>
        /// Only one group list is visible at a time, and KeyFunction and RestoreLevel are always
        /// hidden for this widget.
        /// </summary>
        public override bool GetPropertyVisibility(string propertyname)
        {
            return propertyname switch
            {
                nameof(this.EnableGroups) => this.selectedapplicationindex == 5,
                nameof(this.Groups) => this.selectedapplicationindex != 5,
                nameof(this.KeyFunction) => false,
                nameof(this.RestoreLevel) => false,
                _ => base.GetPropertyVisibility(propertyname),
            };
        }

        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            return propertyname switch
            {
                nameof(this.SelectedApplicationIndex) => true,
                _ => base.GetPropertyHasStandardValues(propertyname),
            };
        }

        /// <summary>
        /// Returns the drop-down list built in the constructor, which is null until the first
        /// application notification arrives.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            return propertyname switch
            {
                nameof(this.SelectedApplicationIndex) => this.selectedApplicationNameAndAddressCollection,
                _ => base.GetStandardValuesForProperty(propertyname),
            };
        }
    }
}
