/*
 * Builds a pending list of Dali device rows, each holding one child row per channel, from a chosen
 * catalog entry, then submits that list to the device service for one network, device and line.
 * The constructor binds the catalog cache into LibraryUnits, fills name and description from the
 * chosen entry and wires the Add, Delete and Cancel commands. Picking a quantity starts
 * ExecuteAddDevice, which gives every channel the next free short address and object id and a name
 * checked against existing names. After each add or delete, the name sets, the free address and id
 * lists and the quantity choices are rebuilt from the pending rows. A one-slot semaphore keeps
 * batches from overlapping and decides whether the Add button is enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using DynamicData;
using DynamicData.Binding;

using ReactiveUI;

using Splat;

using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;


namespace IxneNor.CBus.Commission.ViewModels
{
   public class AddMultipleDaliDeviceViewModel : ValidatableViewModel
   {

        /// <summary>
        /// Running total of the quantities handled by ExecuteAddDevice; it is only ever increased.
        /// </summary>
        private int totaldevicecounttobeadded = 0;
        /// <summary>
        /// Cancelled by CancelAddMultiple, the handler behind the Cancel command.
        /// </summary>
        private readonly CancellationTokenSource ctsAddMultiple = new();

        private DaliCatalogDeviceModel selectedCatalogDevice = null;
        /// <summary>
        /// Last free short address list fetched by Add_MultipleDevice_NextAvailableShortAddress;
        /// UpdateAvailableShortAddressList works from a copy of it rather than fetching again.
        /// </summary>
        private List<int> availableShortAddressList = new();
        /// <summary>
        /// Last free object id list fetched by Add_MultipleDevice_NextAvailableObjectId;
        /// UpdateAvailableObjectIdList works from a copy of it.
        /// </summary>
        private List<int> availableObjectIdList = new();
        private List<int> availableDeviceList = new();


        /// <summary>
        /// Network address, device address and line number are fixed at construction and passed to
        /// every device service query and to the final submit.
        /// </summary>
        private int networkAddress;
        private int deviceAddress;
        private int lineNumber;
        public ReactiveCommand<Unit, Unit> Refresh { get; private set; }
        private readonly CompositeDisposable disposables;
        private readonly IDialogService dialogservice;
        private readonly ISchedulerService schedulerservice;
        private readonly IDeviceService deviceservice;
        private readonly ICatalogService catalogservice;
        private IObservableCollection<AddMultipleDaliCatalogDeviceModel> dalicatalogdevices;
        /// <summary>
        /// Target of the filtered and sorted pipeline built on activation; it is exposed as
        /// DaliCatalogDevices and emptied on deactivation.
        /// </summary>
        private ObservableCollectionExtended<AddMultipleDaliCatalogDeviceModel> daliCatalogDeviceObservableCollection = new();
        /// <summary>
        /// Source list that feeds the filter, sort and bind pipeline in
        /// ConfigureProjectDevicesSection.
        /// </summary>
        private SourceList<AddMultipleDaliCatalogDeviceModel> dalicatalogdevicelist = new();
        /// <summary>
        /// Catalog entries wrapped as DaliCatalogDeviceModel and kept in step with
        /// ObservableDeviceCatalogCache by the constructor's binding. Title lookups for the
        /// searched device read from here.
        /// </summary>
        public IObservableCollection<DaliCatalogDeviceModel> LibraryUnits { get; set; } = new ObservableCollectionExtended<DaliCatalogDeviceModel>();
        /// <summary>
        /// One-slot gate. ExecuteAddDevice holds it for a whole batch, and EnableDevice only probes
        /// it with Wait(0), so the Add button is enabled only while no batch is running.
        /// </summary>
        private readonly SemaphoreSlim addButtonSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Catalog keyed by name key, passed in as catalogsvc. The constructor looks up the chosen
        /// entry here by its NameKey.
        /// </summary>
        private IObservableCache<DaliCatalogDevice, string> ObservableDeviceCatalogCache { get; }

        private string description;

        private bool useDefault = true;

        /// <summary>
        /// Pending device rows built by ExecuteAddDevice and sent as a whole by
        /// ExecuteAddMultipleDevice; each device row holds its channel rows in Children.
        /// </summary>
        public IObservableCollection<AddMultipleDaliCatalogDeviceModel> AddMultipleDaliCatalogDeviceModels
        {
            get => addmultipledalicatalogdevicemodels;
            private set => this.RaiseAndSetIfChanged(ref addmultipledalicatalogdevicemodels, value);
        }
        private IObservableCollection<AddMultipleDaliCatalogDeviceModel> addmultipledalicatalogdevicemodels = new ObservableCollectionExtended<AddMultipleDaliCatalogDeviceModel>();
        public DaliCatalogDevice PopulatedCatalogDevice
        {
            get => populatedCatalogDevice;
            set => this.RaiseAndSetIfChanged(ref populatedCatalogDevice, value);
        }

        public string Description
        {
            get => description;
            set => this.RaiseAndSetIfChanged(ref description, value);
        }
        public bool UseDefault
        {
            get => useDefault;
            set => this.RaiseAndSetIfChanged(ref useDefault, value);
        }
        /// <summary>
        /// Saved device names merged with the names of pending rows; UpdateExistDevicesName hands
        /// this same set instance to every device row.
        /// </summary>
        public ISet<string> ExistDevicesName
        {
            get => existDevicesName;
            set => this.RaiseAndSetIfChanged(ref existDevicesName, value);
        }
        public ISet<string> ExistChannelsName
        {
            get => existChannelsName;
            set => this.RaiseAndSetIfChanged(ref existChannelsName, value);
        }


        /// <summary>
        /// A blank or whitespace value falls back to DisplayUnitTitle. For example, setting ""
        /// while DisplayUnitTitle is "Sensor" stores "Sensor". The stored value is the base name
        /// for every device created in a batch.
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(DisplayUnitTitle))
                {
                    value = DisplayUnitTitle;
                }
                this.RaiseAndSetIfChanged(ref name, value);
            }
        }
        public ObservableCollection<string> QuantityToAddList
       {
         get => quantityToAddList;
         set => this.RaiseAndSetIfChanged(ref quantityToAddList, value);
        }

        /// <summary>
        /// Holds text such as "(3)". EnableDevice runs on the incoming value before it is stored,
        /// so the Add and Delete buttons follow the number inside the brackets.
        /// </summary>
        public string Devicecount
        {
            get => devicecount;
            private set
            {
                EnableDevice(value);
                this.RaiseAndSetIfChanged(ref devicecount, value);
            }
        }

        /// <summary>
        /// Label text ending in 64 minus the number of free addresses or ids; it is rewritten by
        /// both next-available helpers.
        /// </summary>
        public string TotalDaliDevices
        {
            get => totalCBusDevices;
            set => this.RaiseAndSetIfChanged(ref totalCBusDevices, value);
        }
      
        public string DisplayUnitTitle
        {
            get => displayUnitTitle;
            set => this.RaiseAndSetIfChanged(ref displayUnitTitle, value);
        }


        public bool IsDeviceCheck
        {
            get => this.isDeviceCheck;
            set => this.RaiseAndSetIfChanged(ref this.isDeviceCheck, value);
        }


        /// <summary>
        /// The field is assigned before ExecuteAddDevice is started, and that call is not awaited.
        /// The batch therefore reads the new quantity and runs on after the setter returns.
        /// </summary>
        public string QuantityToAdd
        {
            get => quantityToAdd;

            private set
            {
                quantityToAdd = value;
                this.ExecuteAddDevice();
                this.RaiseAndSetIfChanged(ref quantityToAdd, value);
            }
        }
        /// <summary>
        /// Device names already saved on the target, fetched again at the start of each batch;
        /// UpdateExistDevicesName copies this set and never changes it.
        /// </summary>
        public ISet<string> SavedDevicesName
        {
            get => savedDevicesName;
            set => this.RaiseAndSetIfChanged(ref savedDevicesName, value);
        }
        public ISet<string> SavedChannelsName
        {
            get => savedChannelsName;
            set => this.RaiseAndSetIfChanged(ref savedChannelsName, value);
        }
        /// <summary>
        /// A non-null value enables the quantity picker and copies title, description and name
        /// through UpdatePrepopulateData. The quantity choices are then rebuilt in the background
        /// through Observable.StartAsync.
        /// </summary>
        public DaliCatalogDeviceModel SelectedCatalogDevice
        {
            get => selectedCatalogDevice;
            set
            {
                IsEnabledQuantityToAdd = value != null;
                this.RaiseAndSetIfChanged(ref selectedCatalogDevice, value);
                UpdatePrepopulateData();
                Observable.StartAsync(async () =>
                {
                    await UpdateQuantityToAddCount();
                });
                
            }
        }
        /// <summary>
        /// Maps a title to the first LibraryUnits entry with that DisplayUnitTitle. The selection
        /// changes only when LibraryUnits has entries, so a title set before the catalog binding
        /// delivers anything leaves SelectedCatalogDevice as it is. A title with no match in a
        /// filled list selects null.
        /// </summary>
        public string SelectedSearchedCatalogDeviceDisplayUnitTitle
        {
            get => selectedSearchedCatalogDevice;
            private set
            {

                DaliCatalogDeviceModel selectedCatalogDevice = LibraryUnits.FirstOrDefault(x => x.DisplayUnitTitle == value);
                if (SelectedCatalogDevice != selectedCatalogDevice && LibraryUnits.Count > 0)
                {
                    SelectedCatalogDevice = selectedCatalogDevice;
                }
                this.RaiseAndSetIfChanged(ref selectedSearchedCatalogDevice, value);
            }
        }
        public int SelectedDevice
        {
            get => selectedDevice;
            private set
            {
                this.RaiseAndSetIfChanged(ref selectedDevice, value);
            }
        }
        /// <summary>
        /// Replaced as a whole collection by UpdateAvailableShortAddressList, so the property
        /// change tells bindings to show the new sorted list.
        /// </summary>
        public ObservableCollectionExtended<int> NextAvailableShortAddress
        {
            get => nextAvailableShortAddress;
            set => this.RaiseAndSetIfChanged(ref nextAvailableShortAddress, value);
        }
        public ObservableCollectionExtended<int> NextAvailableObjectId
        {
            get => nextAvailableObjectId;
            set => this.RaiseAndSetIfChanged(ref nextAvailableObjectId, value);
        }
        public bool IsEnabledDeleteDevice
        {
            get => isEnabledDeleteDevice;
            set => this.RaiseAndSetIfChanged(ref isEnabledDeleteDevice, value);
        }
        /// <summary>
        /// Set from GetDaliDevicesEnabledStatus, so it is true when every pending device and
        /// channel has IsEnabledAddDevice set. The Add command can run only while this and
        /// IsEnabledAddDevice are both true.
        /// </summary>
        public bool HasDuplicatedName
        {
            get => hasDuplicatedName;
            set => this.RaiseAndSetIfChanged(ref hasDuplicatedName, value);
        }
        public bool IsEnabledAddDevice
        {
            get => isEnabledAddDevice;
            set => this.RaiseAndSetIfChanged(ref isEnabledAddDevice, value);
        }
        public bool IsEnabledQuantityToAdd
        {
            get => isEnabledQuantityToAdd;
            set => this.RaiseAndSetIfChanged(ref isEnabledQuantityToAdd, value);
        }
        public bool QuantityToAddSelected
        {
            get => quantityToAddSelected;
            set => this.RaiseAndSetIfChanged(ref quantityToAddSelected, value);
        }
        /// <summary>
        /// Pushes the value to the rows first. It then stores it and also writes the same value
        /// into IsEnabledAddDevice, raising that property's change notice.
        /// </summary>
        public bool IsSelectedAll
        {
            get => isSelectedAll;
            private set
            {
                updateSelectAlldevice(value);
                this.RaiseAndSetIfChanged(ref isSelectedAll, value);
                this.RaiseAndSetIfChanged(ref isEnabledAddDevice, value, nameof(IsEnabledAddDevice));
            }
        }
        public string DaliCatalogDevicesSearchTerm
        {
            get => dalicatalogdevicessearchterm;
            set => this.RaiseAndSetIfChanged(ref dalicatalogdevicessearchterm, value);
        }
        /// <summary>
        /// Clearing select-all while some rows are already unchecked leaves every row alone. So
        /// when a single row is unchecked and the handler drops IsSelectedAll, the other rows stay
        /// checked. Setting true, or clearing while all rows are checked, sets every row to the
        /// value.
        /// </summary>
        private void updateSelectAlldevice(bool value)
        {
            if (!AddMultipleDaliCatalogDeviceModels.All(y => y.IsDeviceChecked) && !value)
            {
                //Do nothing
            } else
            {
                foreach (var daliCatalogDevice in AddMultipleDaliCatalogDeviceModels)
                {
                    daliCatalogDevice.IsDeviceChecked = value;
                }
            }
        }
        private string dalicatalogdevicessearchterm = string.Empty;
        public string quantityToAdd;
        public ISet<string> savedDevicesName;
        public ISet<string> savedChannelsName;
        public string selectedSearchedCatalogDevice;
        private ObservableCollection<string> quantityToAddList = new ObservableCollection<string>();
        /// <summary>
        /// Initial text; EnableDevice does not run for this value because the field is set
        /// directly.
        /// </summary>
        private string devicecount = Library.AddMultiple_Default_Devicelist;
        private int selectedDevice = -1;
        private ObservableCollectionExtended<int> nextAvailableShortAddress = new();
        private ObservableCollectionExtended<int> nextAvailableObjectId = new();
        private ISet<string> existDevicesName;
        private ISet<string> existChannelsName;
        /// <summary>
        /// Starts true, so until the first batch the Add command depends only on
        /// IsEnabledAddDevice.
        /// </summary>
        private bool hasDuplicatedName = true;
        private bool isEnabledAddDevice = false;
        private bool isEnabledDeleteDevice = false;
        private bool isEnabledQuantityToAdd = false;
        private bool quantityToAddSelected = false;
        private string name;
        private string totalCBusDevices;
        private string displayUnitTitle;
        private DaliCatalogDevice populatedCatalogDevice;
        private bool isDeviceCheck = false;
        private bool isSelectedAll = false;

        /// <summary>
        /// Services arrive as object and are cast. Dialog, device and scheduler services fall back
        /// to the Splat locator when null, but catalogsvc has no fallback and must be the catalog
        /// cache. objselectedCatalogDevice must be a DaliCatalogDeviceModel, because its NameKey is
        /// read below.
        /// </summary>
        public AddMultipleDaliDeviceViewModel(object objselectedCatalogDevice, object catalogsvc = null, object dialogsvc = null, object devicesvc = null, object schedulersvc = null, int networkaddress = 0, int deviceaddress = 0, int linenumber = 0)
        {
            disposables = new CompositeDisposable();
            networkAddress = networkaddress;
            deviceAddress = deviceaddress;
            lineNumber = linenumber;
            ObservableDeviceCatalogCache = (IObservableCache<DaliCatalogDevice, string>)catalogsvc;
            dialogservice = (IDialogService)dialogsvc ?? Locator.Current.GetService<IDialogService>();
            deviceservice = (IDeviceService)devicesvc ?? Locator.Current.GetService<IDeviceService>();
            schedulerservice = (ISchedulerService)schedulersvc ?? Locator.Current.GetService<ISchedulerService>();

            // Changes are marshalled to the dispatcher before touching LibraryUnits, and a change
            // set larger than 25 items is applied to it as a single reset.
            ObservableDeviceCatalogCache.Connect()
                .Transform(unit => new DaliCatalogDeviceModel(unit))
                .ObserveOn(schedulerservice.Dispatcher)
                .Bind(LibraryUnits, 25)
                .Subscribe()
                .DisposeWith(disposables);
            
            // Setting the field directly skips the SelectedCatalogDevice setter; PrepopulatedData
            // sets the property itself afterwards.
            selectedCatalogDevice = (DaliCatalogDeviceModel)objselectedCatalogDevice;
            // If no key matches, SingleOrDefault returns a default pair whose Value is null.
            // PrepopulatedData then catches and logs the resulting NullReferenceException, and
            // name and description stay unset.
            var catalogDevice = ObservableDeviceCatalogCache
                            .KeyValues
                            .SingleOrDefault(x => x.Key == selectedCatalogDevice.NameKey)
                            .Value;
            PrepopulatedData(catalogDevice);
            // Add is executable only when the Add button flag and the all-rows-enabled flag are
            // both true.
            var canAdd = this.WhenAnyValue(x => x.IsEnabledAddDevice, x => x.HasDuplicatedName).Select(x => (x.Item1 && x.Item2));
            Add = ReactiveCommand.CreateFromTask(ExecuteAddMultipleDevice, canAdd).DisposeWith(disposables);
            Delete = ReactiveCommand.CreateFromTask(DeleteDevice).DisposeWith(disposables);
            Cancel = ReactiveCommand.CreateFromTask(CancelAddMultiple).DisposeWith(disposables);
            // Subscribes each row added later to the property-change handler that keeps Delete and
            // select-all in step.
            AddMultipleDaliCatalogDeviceModels.CollectionChanged += AddMultipleCatalogDaliDeviceModelchanged;
            // Not awaited, so the quantity list is filled once the device service answers.
            UpdateQuantityToAddCount();
            // The filtered view exists only while the view is active; its subscription goes out
            // with the activation scope, and the bound collection is then cleared.
            this.WhenActivated(dispose =>
            {
                ViewModelActivated(dispose);
                dispose(Disposable.Create(() => ViewModelDeactivated()));
            });
        }
        /// <summary>
        /// Runs when the activation scope is disposed, after the pipeline subscription created in
        /// ConfigureProjectDevicesSection has been handed to the same scope.
        /// </summary>
        private void ViewModelDeactivated()
        {
            Log.Trace("Entered (ViewModelDeactivated)");
            daliCatalogDeviceObservableCollection.Clear();
            Log.Trace("Exited (ViewModelDeactivated)");
        }
        private void ViewModelActivated(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ViewModelActivated)");
            ConfigureProjectDevicesSection(dispose);
            Log.Trace("Exited (ViewModelActivated)");
        }
        private void ConfigureProjectDevicesSection(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ConfigureProjectDevicesSection)");
            // The bound collection must be assigned before the pipeline below binds into it.
            DaliCatalogDevices = daliCatalogDeviceObservableCollection;
            DaliCatalogDevicesSortParameters = new();
            ConfigureProjectDevicesSortParameters();
            // Re-sorts whenever the selected sort parameter changes.
            var sortComparer = DaliCatalogDevicesSortParameters.WhenAnyValue(x => x.SelectedItem)
                .Select(o => o.Comparer);

            // The search term is throttled for 250 ms on the thread pool, so the filter is rebuilt
            // only after typing pauses. ClearAndReplace then swaps the whole filtered set for each
            // new predicate.
            IObservable<Func<AddMultipleDaliCatalogDeviceModel, bool>> filterPredicate = this.WhenAnyValue(
                x => x.DaliCatalogDevicesSearchTerm)
                .Throttle(TimeSpan.FromMilliseconds(250), schedulerservice.ThreadPool)
                .Select(BuildDaliCatalogDevicesFilter);

                dispose(
                dalicatalogdevicelist
                    .AsObservableList()
                    .Connect()
                    .Filter(filterPredicate, ListFilterPolicy.ClearAndReplace)
                    .ObserveOn(schedulerservice.Dispatcher)
                    .Sort(sortComparer)
                    .Bind(DaliCatalogDevices, 25)
                    .ObserveOn(schedulerservice.Dispatcher)
                    .Subscribe()
                );


            Log.Trace("Exited (ConfigureProjectDevicesSection)");
        }

        /// <summary>
        /// Case-insensitive substring match over name, short address, object id, unit type and
        /// description. Null rows or fields count as "", so the starting empty search term matches
        /// every row.
        /// </summary>
        private Func<AddMultipleDaliCatalogDeviceModel, bool> BuildDaliCatalogDevicesFilter(string searchterm)
        {
            return (AddMultipleDaliCatalogDeviceModel row) =>
            {
                return (row?.Name ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                       (row?.ShortAddress ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                       (row?.ObjectId ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                       (row?.UnitType ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase) ||
                       (row?.Description ?? "").Contains(searchterm, StringComparison.InvariantCultureIgnoreCase);
            };
        }

        /// <summary>
        /// Only these two orders are offered, ascending being the default. ShortAddress is text, so
        /// the order is textual: "10" sorts before "9".
        /// </summary>
        private void ConfigureProjectDevicesSortParameters()
        {

            DaliCatalogShortAddressAscending = new(DaliCatalogDevicesSortParameters, Networks.Sort_AddressAscending,
                                                         SortExpressionComparer<AddMultipleDaliCatalogDeviceModel>.Ascending(m => m.ShortAddress));
            DaliCatalogShortAddressDescending = new(DaliCatalogDevicesSortParameters, Networks.Sort_AddressDescending,
                                                         SortExpressionComparer<AddMultipleDaliCatalogDeviceModel>.Descending(m => m.ShortAddress));

            DaliCatalogDevicesSortParameters.Add(DaliCatalogShortAddressAscending);
            DaliCatalogDevicesSortParameters.Add(DaliCatalogShortAddressDescending);

            DaliCatalogDevicesSortParameters.SelectedItem = DaliCatalogShortAddressAscending;
        }
        /// <summary>
        /// Keeps exactly one property-change subscription on each row that enters or leaves through
        /// Add or Remove; other collection actions are not handled here.
        /// </summary>
        void AddMultipleCatalogDaliDeviceModelchanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (AddMultipleDaliCatalogDeviceModel view in e.OldItems)
                {
                    view.PropertyChanged -= AddMultipleCatalogDaliDeviceModelPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (AddMultipleDaliCatalogDeviceModel view in e.NewItems)
                {
                    view.PropertyChanged += AddMultipleCatalogDaliDeviceModelPropertyChanged;
                }
            }
        }
        /// <summary>
        /// Runs on any property change of any row. Delete is enabled while at least one row is
        /// checked, and IsSelectedAll follows whether every row is checked. Each branch sets
        /// IsSelectedAll only when it differs, which limits how often updateSelectAlldevice runs.
        /// </summary>
        public void AddMultipleCatalogDaliDeviceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsEnabledDeleteDevice = false;
            if (AddMultipleDaliCatalogDeviceModels.Any(y => y.IsDeviceChecked))
                IsEnabledDeleteDevice = true;
            else
            {
                IsEnabledDeleteDevice = false;
                IsSelectedAll = false;
            }
            if (AddMultipleDaliCatalogDeviceModels.All((Z => Z.IsDeviceChecked)))
            {
                if (!IsSelectedAll) IsSelectedAll = true;
            }
            else
            {
                if (IsSelectedAll) IsSelectedAll = false;
            }
        }
        /// <summary>
        /// Assigned in the constructor to CancelAddMultiple.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Cancel { get; set; }
        /// <summary>
        /// Assigned in the constructor to ExecuteAddMultipleDevice and gated by IsEnabledAddDevice
        /// and HasDuplicatedName.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Add { get; set; }
        public ReactiveCommand<Unit, Unit> Delete { get; private set; }
        public ReactiveCommand<Unit, Unit> CheckedDevice { get; private set; }

        /// <summary>
        /// Sort choices placed into DaliCatalogDevicesSortParameters by
        /// ConfigureProjectDevicesSortParameters.
        /// </summary>
        public SortContainer<AddMultipleDaliCatalogDeviceModel> DaliCatalogShortAddressAscending { get; private set; }
        public SortContainer<AddMultipleDaliCatalogDeviceModel> DaliCatalogShortAddressDescending { get; private set; }
        public SortParameterData<AddMultipleDaliCatalogDeviceModel> DaliCatalogDevicesSortParameters { get; private set; }
        public IObservableCollection<AddMultipleDaliCatalogDeviceModel> DaliCatalogDevices
        {
            get => dalicatalogdevices;
            private set => this.RaiseAndSetIfChanged(ref dalicatalogdevices, value);
        }

        /// <summary>
        /// Parses the first run of digits, so "(3)" gives 3; a value with no digits makes int.Parse
        /// throw FormatException. Zero disables both buttons and clears select-all. Any other count
        /// enables Add only if the semaphore is free right now: during a batch Wait(0) fails and
        /// Add stays off, and after the batch releases it the call succeeds.
        /// </summary>
        private void EnableDevice(string value)
        {
            IsEnabledAddDevice = false;
            IsEnabledDeleteDevice = false;
            if (int.Parse(Regex.Match(value, @"\d+").Value) == 0)
            {
                IsSelectedAll = false;
                IsEnabledAddDevice= false;
                IsEnabledDeleteDevice = false;
            } else
            {
                // Wait(0) followed at once by Release only tests whether a batch holds the gate;
                // it never blocks.
                if (addButtonSemaphore.Wait(0))
                {
                    addButtonSemaphore.Release();
                    IsEnabledAddDevice = true;
                }
            }
        }
        /// <summary>
        /// Returns false at the first device or channel row whose IsEnabledAddDevice is false, and
        /// true for an empty list. Every device row must have a non-null Children collection.
        /// </summary>
        private bool GetDaliDevicesEnabledStatus()
        {
            foreach (AddMultipleDaliCatalogDeviceModel daliCatalogDevice in AddMultipleDaliCatalogDeviceModels)
            {
                if (!daliCatalogDevice.IsEnabledAddDevice)
                    return false;
                var daliCatalogChannels = (daliCatalogDevice).Children;
                foreach (AddMultipleDaliCatalogDeviceModel daliCatalogChannel in daliCatalogChannels)
                {
                    if (!daliCatalogChannel.IsEnabledAddDevice)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Add device count in list to be added
        /// </summary>
        public async Task ExecuteAddDevice()
        {
            // The full sequence: name sets are refreshed from the service, then for each requested
            // device each channel gets an address, id and name, and finally the summary lists are
            // rebuilt.
            Log.Trace("Entered ExecuteAddDevice");
            try
            {
                // Unlike EnableDevice, this waits, so a second quantity pick queues behind a
                // running batch.
                await addButtonSemaphore.WaitAsync();
                IsEnabledAddDevice = false;
                // The placeholder entry at the top of the quantity list is ignored here. Any other
                // text that is not a number makes int.Parse throw, and the catch below logs it.
                if (QuantityToAdd != Library.AddMultiple_Quantity_Add_Select && QuantityToAdd != null)
                {
                    IsEnabledQuantityToAdd = false;
                    int deviceQuantityToAdd = 0;
                    
                        deviceQuantityToAdd = int.Parse(QuantityToAdd);


                        // Saved channel and device names are fetched once per batch, then merged
                        // with the names of pending rows.
                        SavedChannelsName = await this.Add_MultipleDevice_ExistChannelsName();
                        SavedDevicesName = await this.Add_MultipleDevice_ExistDevicesName();
                    UpdateExistDevicesName();
                    UpdateExistChannelsName();

                    for (int i = 0; i < deviceQuantityToAdd; i++)
                    {

                        //read device count from the database via nc getdeviceslistCount
                        int existsDeviceCount = await deviceservice.GetTotalDaliDevicesCount(networkAddress, deviceAddress, lineNumber);
                        int channelQuantityToAdd =  SelectedCatalogDevice.ChannelCount;


                        //Create channel holder
                        IObservableCollection<AddMultipleDaliCatalogDeviceModel> Children = new ObservableCollectionExtended<AddMultipleDaliCatalogDeviceModel>();

                        //create device model with channels
                        string baseDeviceName = this.Name;
                        // The candidate is checked against ExistDevicesName, and that set is
                        // rebuilt after this device row is added, so the next device in the batch
                        // is compared against this name too.
                        string uniqueDeviceName = DaliUtilities.GetOrCreateUniqueName(baseDeviceName, ExistDevicesName);


                        //create channel device model
                        for (var j = 0; j < channelQuantityToAdd; j++)
                        {
                            // Index j is needed because this device's channels are not yet in the
                            // pending list, so the helper cannot exclude them. With free addresses
                            // {3, 4, 7} and nothing pending, j = 0 gives 3 and j = 1 gives 4.
                            int shortAddress = await this.Add_MultipleDevice_NextAvailableShortAddress(j);
                            // The helper returns -1 when no address is left. Throwing here ends
                            // the batch, and device rows already added in it stay in the list.
                            if (shortAddress < 0 || shortAddress > 63)
                            {
                                throw new ArgumentOutOfRangeException(Library.AddMultiple_ShortAddress_RangeMessage);
                            }

                            // Object ids are picked the same way as short addresses, using the
                            // same index j.
                            int objectId = await this.Add_MultipleDevice_NextAvailableObjectId(j);
                            if (objectId < 0 || objectId > 63)
                            {
                                throw new ArgumentOutOfRangeException(Library.AddMultiple_ObjectId_RangeMessage);
                            }

                            // A device named "Sensor" gives channel names "Sensor ch1", "Sensor
                            // ch2", and so on, before the uniqueness check.
                            string baseChannelName = $"{uniqueDeviceName} ch{j + 1}";
                            string uniqueChannelName = DaliUtilities.GetOrCreateUniqueName(baseChannelName, ExistChannelsName);


                            
                            // Channel rows carry an address and an id and are not devices; they
                            // share the same ExistChannelsName set.
                            Children.Add(new AddMultipleDaliCatalogDeviceModel
                            {
                                UnitNameKey = SelectedCatalogDevice.NameKey,
                                ChannelsFeatureTypes = SelectedCatalogDevice.ChannelsFeatureTypes,
                                ShortAddress = shortAddress.ToString(),
                                ObjectId = objectId.ToString(),
                                ExistChannelsName = ExistChannelsName,
                                Description = null,
                                SelectedSearchedCatalogDeviceModel = SelectedCatalogDevice,
                                Children = null,
                                IsExpanded = false,
                                HasObjectIdOrShortAddress = true,
                                IsDevice = false,
                                Name = uniqueChannelName
                            });
                            // Rebuilds the channel name set from the saved names plus the channels
                            // of rows already in the pending list.
                            UpdateExistChannelsName();
                        }
                        // Device rows have no address or id of their own and start expanded.
                        // Adding a row fires CollectionChanged, which hooks its property changes.
                        AddMultipleDaliCatalogDeviceModels.Add(
                            new AddMultipleDaliCatalogDeviceModel
                            {
                                UnitNameKey = SelectedCatalogDevice.NameKey,
                                ChannelsFeatureTypes = SelectedCatalogDevice.ChannelsFeatureTypes,
                                ShortAddress = null,
                                ObjectId = null,
                                ExistDevicesName = ExistDevicesName,
                                Description = null,
                                SelectedSearchedCatalogDeviceModel = SelectedCatalogDevice,
                                Children = Children,
                                IsExpanded = true,
                                HasObjectIdOrShortAddress = false,
                                IsDevice = true,
                                Name = uniqueDeviceName
                            });
                        UpdateExistDevicesName();
                        // Updated while the semaphore is still held, so EnableDevice keeps Add
                        // disabled until the batch ends.
                        Devicecount = "(" + AddMultipleDaliCatalogDeviceModels.Count + ")";
                    }
                    totaldevicecounttobeadded = totaldevicecounttobeadded + deviceQuantityToAdd;
                    IsEnabledQuantityToAdd = true;
                    // Recomputed after the batch, since the rows may have changed the name state.
                    HasDuplicatedName = GetDaliDevicesEnabledStatus();
                    // The free address and id lists and the quantity choices are rebuilt from the
                    // new pending rows.
                    await this.UpdateAvailableShortAddressList();
                    await this.UpdateAvailableObjectIdList();
                    await UpdateQuantityToAddCount();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"AddMultipleDaliDeviceViewModel: Failed to Add device to the device list");
            }
            finally
            {
                // Release must come before the Devicecount update, because EnableDevice re-enables
                // Add only if its Wait(0) succeeds.
                addButtonSemaphore.Release();
                Devicecount = "(" + AddMultipleDaliCatalogDeviceModels.Count + ")";
            }
        }
        //#Feature: For update device name and channel name validations statuses dynamically
        public void UpdateExistDevicesName()
        {
            try
            {
                ExistDevicesName = SavedDevicesName.ToHashSet();
                foreach (AddMultipleDaliCatalogDeviceModel dalicataligdevice in AddMultipleDaliCatalogDeviceModels)
                {
                    ExistDevicesName.Add(dalicataligdevice.Name);
                }
                foreach (AddMultipleDaliCatalogDeviceModel dalicatalogdevice in AddMultipleDaliCatalogDeviceModels)
                {
                    dalicatalogdevice.ExistDevicesName = ExistDevicesName;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "UpdateExistDevicesName: Failed to Update available devices name dynamically.");
            }
        }
        /// <summary>
        /// Same rebuild as for device names, but walking the channel rows under each device; each
        /// device row's Children must be non-null.
        /// </summary>
        public void UpdateExistChannelsName()
        {
            try
            {
                ExistChannelsName = SavedChannelsName.ToHashSet();
                foreach (AddMultipleDaliCatalogDeviceModel dalicatalogdevice in AddMultipleDaliCatalogDeviceModels)
                {
                    var dalicataligdevicechannels = dalicatalogdevice.Children;
                    foreach (AddMultipleDaliCatalogDeviceModel dalicatalogdevicchannel in dalicataligdevicechannels)
                    {
                        ExistChannelsName.Add(dalicatalogdevicchannel.Name);
                    }
                }
                foreach (AddMultipleDaliCatalogDeviceModel dalicatalogdevice in AddMultipleDaliCatalogDeviceModels)
                {
                    var dalicataligdevicechannels = dalicatalogdevice.Children;
                    foreach (AddMultipleDaliCatalogDeviceModel dalicatalogdevicchannel in dalicataligdevicechannels)
                    {
                        dalicatalogdevicchannel.ExistChannelsName = ExistChannelsName;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "UpdateExistChannelsName: Failed to Update available channels name dynamically.");
            }
        }
        /// <summary>
        /// An empty or null pending list counts as ready, giving true.
        /// </summary>
        public void UpdateIsAddButtonEnabled()
        {
            if (AddMultipleDaliCatalogDeviceModels != null && AddMultipleDaliCatalogDeviceModels.Count > 0)
            {
                HasDuplicatedName = GetDaliDevicesEnabledStatus();
            }
            else
            {
                HasDuplicatedName = true;
            }
        }
        //#Feature: For update short address list dynamically considering numbers of channels and devices additions
        public async Task UpdateAvailableShortAddressList()
        { 
            try
            {
                List<int> nextAvailableShortAddressList = new(availableShortAddressList);
                foreach (AddMultipleDaliCatalogDeviceModel dalicataligdevice in AddMultipleDaliCatalogDeviceModels)
                {
                    var dalicataligdevicechannels = dalicataligdevice.Children;
                    foreach (AddMultipleDaliCatalogDeviceModel channel in dalicataligdevicechannels)
                    {
                        int shortAddressInt32;
                        if (int.TryParse(channel.ShortAddress, out shortAddressInt32))
                        {
                            nextAvailableShortAddressList.Remove(shortAddressInt32);
                        }
                    }
                }
                NextAvailableShortAddress = new ObservableCollectionExtended<int>(nextAvailableShortAddressList.OrderBy(i => i));
            }
            catch (Exception ex)
                {
                    Log.Error(ex, $"UpdateAvailableShortAddressList: Failed to Update available short address dynamically.");
                }
        }
        //#Feature: For update object id list dynamically considering numbers of channels and devices additions
        public async Task UpdateAvailableObjectIdList()
        {
            try
            {
                List<int> nextAvailableObjectIdList = new(availableObjectIdList);
                foreach (AddMultipleDaliCatalogDeviceModel dalicataligdevice in AddMultipleDaliCatalogDeviceModels)
                {
                    var dalicataligdevicechannels = dalicataligdevice.Children;
                    foreach (AddMultipleDaliCatalogDeviceModel channel in dalicataligdevicechannels)
                    {
                        int objectIdInt32;
                        if (int.TryParse(channel.ObjectId, out objectIdInt32))
                        {
                            nextAvailableObjectIdList.Remove(objectIdInt32);
                        }
                    }
                }
                NextAvailableObjectId = new ObservableCollectionExtended<int>(nextAvailableObjectIdList.OrderBy(i => i));
            }
            catch (Exception ex)
                {
                    Log.Error(ex, $"UpdateAvailableObjectIdList: Failed to Update available object id dynamically.");
                }
        }

        /// <summary>
        /// Execute Add Mulitple Daliportal Device
        /// </summary>
        public async Task ExecuteAddMultipleDevice()
        {
            // Submits the whole pending list in one service call, and the list is left in place
            // afterwards.
            Log.Trace("Entered ExecuteAddMultipleDevice");
            try
            {
                if (AddMultipleDaliCatalogDeviceModels == null)
                {
                    throw new Exception(Library.Error_SelectDeviceEmpty);
                }
                await deviceservice.AddMultipleDaliDevice(networkAddress, deviceAddress, lineNumber,AddMultipleDaliCatalogDeviceModels);
                Devicecount = "(" + AddMultipleDaliCatalogDeviceModels.Count + ")";
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Any failure, including the empty-list check, is logged and shown in an error
                // dialog captioned Common.Add.
                await dialogservice.ShowErrorDialogAsync(Common.Add ?? "", ex.Message);
            }
            finally
            {
                // Runs after success or failure, so the quantity choices reflect the target's free
                // addresses after the submit attempt.
                await UpdateQuantityToAddCount();
            }
            Log.Trace("Exited ExecuteAddMultipleDevice");
        }

        /// <summary>
        /// Delete Device which are added to the list to be added
        /// </summary>
        public async Task DeleteDevice()
        {
            Log.Trace("Entered ExecuteAddMultipleDevice");
            try
            {
                if (AddMultipleDaliCatalogDeviceModels == null)
                {
                    throw new Exception(Library.Error_SelectDeviceEmpty);
                }

                // With select-all on, every row is cleared. Otherwise only checked rows are
                // removed.
                if (IsSelectedAll)
                {
                    //Clear all cataloged devices
                    AddMultipleDaliCatalogDeviceModels.Clear();
                    await UpdateQuantityToAddCount();
                    await UpdateAvailableShortAddressList();
                    await UpdateAvailableObjectIdList();
                    UpdateExistDevicesName();
                    UpdateExistChannelsName();
                }
                else
                {
                    // Delete item not all 
                    if (AddMultipleDaliCatalogDeviceModels.Count > 0)
                    {
                        // ToList snapshots the checked rows, because removing items while
                        // enumerating the live query would throw InvalidOperationException.
                        foreach (AddMultipleDaliCatalogDeviceModel item in AddMultipleDaliCatalogDeviceModels.Where(x => x.IsDeviceChecked).ToList())
                        {
                            AddMultipleDaliCatalogDeviceModels.Remove(item);
                        }
                        // After removal the same refresh runs as after an add: quantity choices,
                        // free addresses, free ids, then both name sets.
                        await UpdateQuantityToAddCount();
                        await UpdateAvailableShortAddressList();
                        await UpdateAvailableObjectIdList();
                        UpdateExistDevicesName();
                        UpdateExistChannelsName();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(Common.Add ?? "", ex.Message);
            }
            finally
            {
                // Runs even when deletion fails, so EnableDevice re-evaluates the buttons from the
                // remaining row count.
                Devicecount = "(" + AddMultipleDaliCatalogDeviceModels.Count + ")";
            }
            Log.Trace("Exited ExecuteAddMultipleDevice");
        }

        /// <summary>
        /// Only signals the token source; nothing inside is awaited, so it completes synchronously.
        /// </summary>
        public async Task CancelAddMultiple()
        {
            ctsAddMultiple.Cancel();
        }

        /// <summary>
        /// Prepopulated Data based on selected KeyParameter
        /// </summary>
        private void UpdatePrepopulateData()
        {
            Log.Trace("Entered UpdatePrepopulateData");
            try
            {
                if (SelectedCatalogDevice != null)
                {
                    DisplayUnitTitle = SelectedCatalogDevice.DisplayUnitTitle;
                    Description = SelectedCatalogDevice.Description;
                    Name = SelectedCatalogDevice.DisplayUnitTitle;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        /// <summary>
        /// Constructor-time fill. Setting SelectedCatalogDevice also reruns UpdatePrepopulateData
        /// and starts a quantity recount. The title assignment that follows may then swap the
        /// selection for the matching LibraryUnits entry if the list is already filled. A null
        /// catalogDevice throws on the first line and is caught and logged.
        /// </summary>
        private void PrepopulatedData(DaliCatalogDevice catalogDevice)
        {
            Log.Trace("Entered PrepopulatedData");
            try
            {
                Description = catalogDevice.Description;
                DisplayUnitTitle = catalogDevice.DisplayUnitTitle;
                Name = catalogDevice.DisplayUnitTitle;
                PopulatedCatalogDevice = catalogDevice;
                SelectedCatalogDevice = new DaliCatalogDeviceModel(catalogDevice);
                SelectedSearchedCatalogDeviceDisplayUnitTitle = catalogDevice.DisplayUnitTitle;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

        }
        /// <summary>
        /// Backgroud task to scan multiple available channels name
        /// </summary>
        private async Task<ISet<string>> Add_MultipleDevice_ExistChannelsName()
        {
            Log.Trace("Entered Add_MultipleDevice_ExistChannelsName");
            return await deviceservice.TryGetAllChannelNames(networkAddress, deviceAddress);
        }
        /// <summary>
        /// Backgroud task to scan multiple available devices name
        /// </summary>
        private async Task<ISet<string>> Add_MultipleDevice_ExistDevicesName()
        {
            Log.Trace("Entered Add_MultipleDevice_ExistDevicesName");
            return await deviceservice.TryGetAllDeviceNames(networkAddress, deviceAddress);
        }
        /// <summary>
        /// Get cConenct available short address list and get first available address.
        /// </summary>
        private async Task<int> Add_MultipleDevice_NextAvailableShortAddress(int index)
        {
            Log.Trace("Entered Add_MultipleDevice_NextAvailableShortAddress");
            try
            {
                availableShortAddressList = await deviceservice.GetListofAvailableShortAddress(networkAddress, deviceAddress, lineNumber);
                if (availableShortAddressList == null)
                    return -1;
                // For example, 60 free addresses show 4 in use.
                TotalDaliDevices = Library.AddMultiple_TotalDaliDevices + " " + (64 - availableShortAddressList.Count).ToString();
                if (availableShortAddressList.Count == 0)
                {
                    await dialogservice.ShowInformationDialogAsync(Library.AddMultiple_Information_Caption_Max_devices_exceeded, String.Format(Library.AddMultiple_No_Available_Address, networkAddress));
                    return -1;
                }
                // The copy keeps the stored field intact while pending addresses are removed from
                // it.
                List<int> remainedAvailableShortAddressList = availableShortAddressList.Select(s => s).ToList();
                foreach (AddMultipleDaliCatalogDeviceModel dalicataligdevice in AddMultipleDaliCatalogDeviceModels)
                {
                    var dalicataligdevicechannels = dalicataligdevice.Children;
                    foreach (AddMultipleDaliCatalogDeviceModel channel in dalicataligdevicechannels)
                    {
                        int shortAddressInt32;
                        if (int.TryParse(channel.ShortAddress, out shortAddressInt32))
                        {
                            remainedAvailableShortAddressList.Remove(shortAddressInt32);
                        }
                    }
                }
                // Returns the index-th address not held by any pending channel; for example,
                // remaining {5, 9} with index 1 gives 9.
                if (remainedAvailableShortAddressList.Count > index)
                {
                    return remainedAvailableShortAddressList[index];
                }
                return -1;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return -1;
            }
        }
        /// <summary>
        /// Get cConenct available Object Id list and get first available Object Id.
        /// </summary>
        private async Task<int> Add_MultipleDevice_NextAvailableObjectId(int index)
        {
            Log.Trace("Entered Add_MultipleDevice_NextAvailableObjectId");
            try
            {
                availableObjectIdList = await deviceservice.GetListofAvailableObjectId(networkAddress, deviceAddress, lineNumber);
                if(availableObjectIdList == null)
                    return -1;
                TotalDaliDevices = Library.AddMultiple_TotalDaliDevices + " " + (64 - availableObjectIdList.Count).ToString();
                if (availableObjectIdList.Count == 0)
                {
                    await dialogservice.ShowInformationDialogAsync(Library.AddMultiple_Information_Caption_Max_devices_exceeded, String.Format(Library.AddMultiple_No_Available_Address, networkAddress));
                    return -1;
                }
                List<int> remainedAvailableObjectIdList = availableObjectIdList.Select(s => s).ToList();
                    foreach (AddMultipleDaliCatalogDeviceModel dalicataligdevice in AddMultipleDaliCatalogDeviceModels)
                    {
                        var dalicataligdevicechannels = dalicataligdevice.Children;
                        foreach (AddMultipleDaliCatalogDeviceModel channel in dalicataligdevicechannels)
                        {
                            int objectIdInt32;
                            if (int.TryParse(channel.ObjectId, out objectIdInt32))
                            {
                                remainedAvailableObjectIdList.Remove(objectIdInt32);
                            }
                        }
                    }
                if (remainedAvailableObjectIdList.Count > index)
                {
                    return remainedAvailableObjectIdList[index];
                }
                return -1;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return -1;
            }
        }
        /// <summary>
        /// Adds up the catalog channel count of each row's selected model; a row without one counts
        /// as 0.
        /// </summary>
        private int GetDaliCatalogDeviceModelsChannelsCount(IObservableCollection<AddMultipleDaliCatalogDeviceModel> daliCatalogDeviceModels)
        {
            int channelsCount = 0;
            foreach (AddMultipleDaliCatalogDeviceModel daliCatalogDeviceModel in daliCatalogDeviceModels)
            {
                channelsCount += daliCatalogDeviceModel.SelectedSearchedCatalogDeviceModel?.ChannelCount ?? 0;
            }
            return channelsCount;
        }
        /// <summary>
        /// Free short addresses minus channels already pending, integer-divided by the channel
        /// count of the selected device. With 20 free, two pending 4-channel devices and a
        /// 4-channel selection, (20 - 8) / 4 = 3, so the list becomes the placeholder, 1, 2, 3. A
        /// channel count of zero makes the division throw DivideByZeroException.
        /// </summary>
        private async Task UpdateQuantityToAddCount()
        {
            var listAvailableShortAddress = await deviceservice.GetListofAvailableShortAddress(networkAddress, deviceAddress, lineNumber);
            int selectedSearchedCatalogDeviceChannelsCount = 0;
            if(SelectedCatalogDevice != null)
            {
                selectedSearchedCatalogDeviceChannelsCount = SelectedCatalogDevice.ChannelCount;
            }
            else if(PopulatedCatalogDevice !=  null)
            {
                selectedSearchedCatalogDeviceChannelsCount = PopulatedCatalogDevice.ChannelCount;
            }
            int availableQuantityToAdd = 0;
            if (AddMultipleDaliCatalogDeviceModels != null && AddMultipleDaliCatalogDeviceModels.Count != 0)
                availableQuantityToAdd = (listAvailableShortAddress.Count - GetDaliCatalogDeviceModelsChannelsCount(AddMultipleDaliCatalogDeviceModels)) / selectedSearchedCatalogDeviceChannelsCount;
            else
            {
                availableQuantityToAdd = listAvailableShortAddress.Count / selectedSearchedCatalogDeviceChannelsCount;
            }
            // The list is rebuilt with the placeholder entry first; ExecuteAddDevice ignores that
            // entry.
            QuantityToAddList.Clear();
            QuantityToAddList.Add(Library.AddMultiple_Quantity_Add_Select);
            // The picker is turned off when not even one more device fits or when nothing is
            // selected.
            if ((availableQuantityToAdd == 0) || (SelectedCatalogDevice == null))
            {
                IsEnabledQuantityToAdd = false;
            }
            else
            {
                IsEnabledQuantityToAdd = true;
                for (int i = 1; i <= availableQuantityToAdd; i++)
                {
                    QuantityToAddList.Add(i.ToString());
                }
            }
        }
    }
}
