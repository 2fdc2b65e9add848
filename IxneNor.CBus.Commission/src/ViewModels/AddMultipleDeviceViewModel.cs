/*
 * Backs a dialog that queues several devices of one catalog type for one network and then passes
 * them to the device service in a single call. The constructor fills the catalog fields from the
 * cache entry whose key matches the chosen device's identifier. It also binds the whole catalog
 * cache into LibraryUnits and computes the quantity choices. Picking a quantity generates that
 * many rows. Each row takes the first free unit address not already held by a row, plus a name
 * from the device service that avoids the names in existinguniquedevice. Row check boxes drive the
 * delete and select-all state through handlers attached as rows enter the collection.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using DynamicData.Binding;
using System;
using System.Reactive.Concurrency;
using IxneNor.CBus.Language;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Row names are checked with the base class's ValidateDeviceName against both Devicenamelist
    /// and the pending names.
    /// </summary>
    public class AddMultipleDeviceViewModel : ValidatableViewModelForDeviceName
    {
        /// <summary>
        /// Pending row names, kept in the same order as AddMultipleCatalogDeviceModels, so
        /// EditableName and UpdateSelectedDeviceName can index it by row position. The constructor
        /// replaces this initial list.
        /// </summary>
        private List<string>? existinguniquedevice = new List<string>(); 
        private readonly int networkAddress;
        private readonly CompositeDisposable disposables;
        private readonly IDialogService dialogservice;
        private readonly ISchedulerService schedulerservice;
        private readonly IDeviceService deviceservice;
        private readonly ICatalogService catalogservice;
        /// <summary>
        /// Cancelled by the Cancel command through CancelAddMultiple.
        /// </summary>
        private readonly CancellationTokenSource ctsAddMultiple = new CancellationTokenSource();
        private CatalogDeviceModel selectedCatalogDevice = null;
        /// <summary>
        /// Free unit addresses as last fetched by Add_MultipleDevice_NextavailableUnitAddress.
        /// UpdateNextAvailableAddress works from this cached copy, so it reflects the latest fetch
        /// rather than a fresh query.
        /// </summary>
        private List<int> AvailableUnitAddressList = new List<int>();
        /// <summary>
        /// Catalog numbers for which quantity selection is turned off. They are matched
        /// case-insensitively in AvoidAddingBridgeDevice.
        /// </summary>
        private List<string> BridgeDeviceCatalognumbers = new List<string>{ "5500NB", "5100B" , "SLC5500NB" };
        private CatalogDevice populatedCatalogDevice;
        private string description;
        private ObservableCollection<string> quantityToAddList = new ObservableCollection<string>();
        /// <summary>
        /// Holds the row count in parentheses, for example "(3)". EnableDevice parses the first run
        /// of digits in it, so any value written here must contain digits.
        /// </summary>
        private string devicecount = Library.AddMultiple_Default_Devicelist;
        private string totalCBusDevices;
        private string catalogueNumber;
        private string unitType;
        private bool isDeviceCheck;
        public string quantityToAdd;
        public string selectedSearchedCatalogDevice;
        string defualtFirmwareVersion;
        ObservableCollection<string> firmwareVersions;

        int selectedDevice = -1;
        int selectedErrorRow = -1;
        string selectedDeviceName;
        /// <summary>
        /// Sorted copy of NextAvailableAddressList exposed to the view. It is replaced with a new
        /// collection each time it is recomputed.
        /// </summary>
        public DynamicData.Binding.ObservableCollectionExtended<int> nextAvailableAddress = new ObservableCollectionExtended<int>();
        bool isEnabledDeleteDevice = false;
        bool isEnabledAddDevice = false;
        bool isEnabledQuantityToAdd = false;
        string selectedFirmwareVersion;
        bool quantityToAddSelected;
        bool isSelectedAll;
        List<string>? uniquedevices;
        string? editablename;
        bool isEnableQuantityToAddSelection;

        /// <summary>
        /// Working set of free addresses not used by any row. It accumulates across calls, and
        /// NextAvailableAddress is built from it.
        /// </summary>
        DynamicData.Binding.ObservableCollectionExtended<int> NextAvailableAddressList = new ObservableCollectionExtended<int>();

        #region properties
        private IObservableCache<CatalogDevice, int> ObservableDeviceCatalogCache { get; } 
        public ObservableCollection<AddMultipleCatalogDeviceModel> AddMultipleCatalogDeviceModels { get; set; } = new ObservableCollection<AddMultipleCatalogDeviceModel>();
        public CatalogDevice PopulatedCatalogDevice
        {
            get => populatedCatalogDevice;
            set => this.RaiseAndSetIfChanged(ref populatedCatalogDevice, value);
        }
        public string Description
        {
            get => description;
            set => this.RaiseAndSetIfChanged(ref description, value);
        }
        public ObservableCollection<string> QuantityToAddList
        {
            get => quantityToAddList;
            set => this.RaiseAndSetIfChanged(ref quantityToAddList, value);
        }       
        public IObservableCollection<CatalogDeviceModel> LibraryUnits
        {
            get;
            set;
        } = new ObservableCollectionExtended<CatalogDeviceModel>();
        /// <summary>
        /// EnableDevice runs before the value is stored, so the button states follow the new count.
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
        /// The setter validates a rename of the row at SelectedDevice, which must be a valid row
        /// index because existinguniquedevice is indexed directly. On failure it marks that row as
        /// the error row, disables Add and throws ArgumentException with the validation message for
        /// the binding to show. On success it clears the error row and writes the value to the row
        /// and to the name list.
        /// </summary>
        public string EditableName
        {
            get
            {
                return editablename;
            }
            set
            {
                // If the trimmed value equals the row's own current name, that entry is blanked
                // first. Re-entering the unchanged name then does not count as a duplicate of
                // itself.
                if (value.TrimEnd() == existinguniquedevice[SelectedDevice])
                    existinguniquedevice[SelectedDevice] = string.Empty; 

                if (!ValidateDeviceName(value.TrimEnd(), out string validationerror, Devicenamelist, existinguniquedevice))
                {
                    SelectedErrorRow = SelectedDevice;
                    IsEnabledAddDevice = false;
                    throw new ArgumentException(validationerror);
                }
                SelectedErrorRow = -1;
                this.RaiseAndSetIfChanged(ref editablename, value);
                UpdateSelectedDeviceName(value);                
            }
        }
        /// <summary>
        /// Parses the first digit run of value: "(0)" gives 0, which clears select-all and disables
        /// both buttons, while "(3)" enables Add. Delete is always switched off here and comes back
        /// on through AddMultipleCatalogDeviceModelPropertyChanged once a row is checked. int.Parse
        /// throws if value holds no digits.
        /// </summary>
        void EnableDevice(String value)
        {
            IsEnabledAddDevice = false;
            IsEnabledDeleteDevice = false;
            if (int.Parse(Regex.Match(value, @"\d+").Value) == 0) {
                        IsSelectedAll=false;
                        IsEnabledAddDevice = false;
                        IsEnabledDeleteDevice = false;
                        }
            else IsEnabledAddDevice = true;
        }
        public string TotalCBusDevices
        {
            get => totalCBusDevices;
            set => this.RaiseAndSetIfChanged(ref totalCBusDevices, value);
        }
        public string CatalogueNumber
        {
            get => catalogueNumber;
            private set
            {
                // Quantity selection is switched off for bridge catalog numbers before the number
                // is stored.
                AvoidAddingBridgeDevice(value);
                this.RaiseAndSetIfChanged(ref catalogueNumber, value);
            }
        }
        private void AvoidAddingBridgeDevice(String value)
        {            
            IsEnabledQuantityToAdd = !BridgeDeviceCatalognumbers.Contains(value, StringComparer.OrdinalIgnoreCase);
        }
        public string UnitType
        {
            get => unitType;
            set => this.RaiseAndSetIfChanged(ref unitType, value);
        }
        public bool IsDeviceCheck
        {
            get => isDeviceCheck;
            set => this.RaiseAndSetIfChanged(ref isDeviceCheck, value);
        }
        public string QuantityToAdd
        {
            get => quantityToAdd;
            private set
            {
                // The field is assigned first so that ExecuteAddDevice reads the new quantity.
                // That call is not awaited, so rows keep being appended as its awaits complete.
                quantityToAdd = value;
                ExecuteAddDevice();
                this.RaiseAndSetIfChanged(ref quantityToAdd, value);
            }
        }
        public string SelectedSearchedCatalogDevice
        {
            get => selectedSearchedCatalogDevice;
            private set
            {               
                // Assigned first so UpdatePrepopulateData matches the new selection against
                // LibraryUnits.
                selectedSearchedCatalogDevice = value;
                UpdatePrepopulateData();
                this.RaiseAndSetIfChanged(ref selectedSearchedCatalogDevice, value);
            }
        }
        public string DefualtFirmwareVersion
        {
            get => defualtFirmwareVersion;
            set => this.RaiseAndSetIfChanged(ref defualtFirmwareVersion, value);
        }
        /// <summary>
        /// Plain accessor without change notification. UpdatePrepopulateData and PrepopulatedData
        /// also replace the backing field directly.
        /// </summary>
        public ObservableCollection<string> FirmwareVersions
        {
            get
            {
                return firmwareVersions;
            }
            set
            {
                firmwareVersions = value;
            }
        }

        public int SelectedDevice
        {
            get => selectedDevice;
            private set
            {
                // Copies the name of the row at the new index into selectedDeviceName, without
                // notification, before the index itself is stored.
                UpdateSelectedDevice(value);
                this.RaiseAndSetIfChanged(ref selectedDevice, value);
            }
        }
        public int SelectedErrorRow
        {
            get => selectedErrorRow;
            private set
            {
                this.RaiseAndSetIfChanged(ref selectedErrorRow, value);
            }
        }
        public string SelectedDeviceName
        {
            get => selectedDeviceName;
            private set
            {
                this.RaiseAndSetIfChanged(ref selectedDeviceName, value);
            }
        }
        public DynamicData.Binding.ObservableCollectionExtended<int> NextAvailableAddress
        {
            get => nextAvailableAddress;
            set => this.RaiseAndSetIfChanged(ref nextAvailableAddress, value);
        }
        public bool IsEnabledDeleteDevice
        {
            get => isEnabledDeleteDevice;
            set => this.RaiseAndSetIfChanged(ref isEnabledDeleteDevice, value);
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
        public string SelectedFirmwareVersion
        {
            get => selectedFirmwareVersion;
            private set
            {
                UpdateSelectedFirmwareVersion(value);
                this.RaiseAndSetIfChanged(ref selectedFirmwareVersion, value);
            }
        }
        /// <summary>
        /// Applies one firmware version to every pending row.
        /// </summary>
        private void UpdateSelectedFirmwareVersion(string value)
        {
            foreach (AddMultipleCatalogDeviceModel item in AddMultipleCatalogDeviceModels)
            {
                item.SelectedFirmwareVersion = value;
            }
        }
        /// <summary>
        /// Writes the name to the row at selectedDevice, and its trimmed form to the same position
        /// in existinguniquedevice, then re-enables Add. With -1 or an index past the end, no row
        /// matches and nothing changes.
        /// </summary>
        private void UpdateSelectedDeviceName(string value)
        {
            int index = 0;
            foreach (AddMultipleCatalogDeviceModel item in AddMultipleCatalogDeviceModels)
            {
                if (selectedDevice == index)
                {
                    item.Name = value;
                    existinguniquedevice[index]= value.TrimEnd();
                    IsEnabledAddDevice = true;
                }
                index++;
            }
        }

        /// <summary>
        /// With an index that matches no row, selectedDeviceName keeps its previous value.
        /// </summary>
        private void UpdateSelectedDevice(int selecteddevice)
        {
            int index = 0;
            foreach (AddMultipleCatalogDeviceModel item in AddMultipleCatalogDeviceModels)
            {
                if (selecteddevice == index)
                {
                    selectedDeviceName = item.Name;
                }
                index++;
            }
        }

        public bool QuantityToAddSelected
        {
            get => quantityToAddSelected;
            set => this.RaiseAndSetIfChanged(ref quantityToAddSelected, value);
        }
        public bool IsSelectedAll
        {
            get => isSelectedAll;
            // Row check states are updated before the flag is stored. The same value is then also
            // written into isEnabledAddDevice, so checking all rows enables Add.
            private set
            {
                updateSelectAlldevice(value);
                this.RaiseAndSetIfChanged(ref isSelectedAll, value);
                this.RaiseAndSetIfChanged(ref isEnabledAddDevice, value);
            }
        }
        public List<string>? Uniquedevices
        {
            get => uniquedevices;
            set => this.RaiseAndSetIfChanged(ref uniquedevices, value);
        }

        /// <summary>
        /// Unchecking select-all while some rows are already unchecked leaves every row as it is.
        /// Example: three rows are checked and the user unchecks row 2, so the row handler sets
        /// IsSelectedAll to false, and rows 1 and 3 stay checked. Checking select-all, or
        /// unchecking it while all rows are checked, sets every row to the value.
        /// </summary>
        private void updateSelectAlldevice(bool value)
        {
            if (!AddMultipleCatalogDeviceModels.All(y => y.IsDeviceChecked) && !value)
            { }
            else
            {
                foreach (AddMultipleCatalogDeviceModel item in AddMultipleCatalogDeviceModels)
                {
                    item.IsDeviceChecked = value;
                }
            }
        }
        #endregion
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Cancel { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Add { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Delete { get; private set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CheckedDevice { get; private set; }
        /// <summary>
        /// Refreshed from GetAllDevices by UpdateQuantityToAddCount and passed to
        /// ValidateDeviceName. It stays null until that call first completes.
        /// </summary>
        public IDictionary<string, string> Devicenamelist { get; private set; }
        public bool IsEnableQuantityToAddSelection
        {
            get => isEnableQuantityToAddSelection;
            set => this.RaiseAndSetIfChanged(ref isEnableQuantityToAddSelection, value);
        }

        /// <summary>
        /// Services arrive as object and are cast. The dialog, device and scheduler services fall
        /// back to the Splat locator when null. The catalog cache has no fallback, so it must be
        /// supplied, and the selected device must be a CatalogDeviceModel.
        /// </summary>
        public AddMultipleDeviceViewModel(object objselectedCatalogDevice, object catalogsvc = null, object dialogsvc = null, object devicesvc = null, object schedulersvc = null, int networkaddress = 0)
        {
            disposables = new CompositeDisposable();
            networkAddress = networkaddress;
            existinguniquedevice = new List<string>();
            selectedCatalogDevice = (CatalogDeviceModel)objselectedCatalogDevice;
            ObservableDeviceCatalogCache = (IObservableCache<CatalogDevice, int>)catalogsvc;
            dialogservice = (IDialogService)dialogsvc ?? Locator.Current.GetService<IDialogService>();
            deviceservice = (IDeviceService)devicesvc ?? Locator.Current.GetService<IDeviceService>();
            schedulerservice = (ISchedulerService)schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            // Mirrors every catalog entry as a CatalogDeviceModel in LibraryUnits, updating on the
            // dispatcher. The subscription is owned by disposables.
            ObservableDeviceCatalogCache.Connect()
                .Transform(unit => new CatalogDeviceModel(unit))
                .ObserveOn(schedulerservice.Dispatcher)
                .Bind(LibraryUnits)
                .Subscribe()
                .DisposeWith(disposables);
            // With no matching key, the default pair yields a null device. PrepopulatedData then
            // logs the resulting exception instead of filling the fields.
            CatalogDevice populatedUnit = ObservableDeviceCatalogCache.KeyValues.SingleOrDefault(x => x.Key == selectedCatalogDevice.Identifier).Value;
            PrepopulatedData(populatedUnit);
            Add = ReactiveCommand.CreateFromTask(ExecuteAddMultipleDevice).DisposeWith(disposables);
            Delete = ReactiveCommand.CreateFromTask(DeeleteDevice).DisposeWith(disposables);
            Cancel = ReactiveCommand.CreateFromTask(CancelAddMultiple).DisposeWith(disposables);
            // Hooked before any row exists, so every row added later gets its PropertyChanged
            // handler through AddMultipleCatalogDeviceModelchanged.
            AddMultipleCatalogDeviceModels.CollectionChanged += new NotifyCollectionChangedEventHandler(AddMultipleCatalogDeviceModelchanged);
            // Not awaited; Devicenamelist and the quantity choices are filled in once the device
            // service answers.
            UpdateQuantityToAddCount();
        }

        /// <summary>
        /// Attaches the row handler to added rows and detaches it from removed ones. Only the Add
        /// and Remove actions are handled.
        /// </summary>
        private void AddMultipleCatalogDeviceModelchanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (AddMultipleCatalogDeviceModel item in e.OldItems)
                {
                    item.PropertyChanged -= new PropertyChangedEventHandler(AddMultipleCatalogDeviceModelPropertyChanged);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (AddMultipleCatalogDeviceModel item in e.NewItems)
                {
                    item.PropertyChanged += new PropertyChangedEventHandler(AddMultipleCatalogDeviceModelPropertyChanged);
                }
            }
        }
        /// <summary>
        /// Runs on any property change of any row and recomputes state from all rows. Delete is
        /// enabled while at least one row is checked. Select-all is set when every row is checked
        /// and cleared otherwise, and it is written only when it differs, to keep
        /// updateSelectAlldevice from rewriting rows needlessly.
        /// </summary>
        public void AddMultipleCatalogDeviceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsEnabledDeleteDevice = false;
            if ((from x in AddMultipleCatalogDeviceModels where x.IsDeviceChecked == true select x).Any())
                IsEnabledDeleteDevice = true;
            else
            {
                IsEnabledDeleteDevice = false;
                IsSelectedAll = false;
            }

            if (AddMultipleCatalogDeviceModels.All(Z => Z.IsDeviceChecked == true))
            {
                if (IsSelectedAll == false)
                    IsSelectedAll = true;
            }
            else if (IsSelectedAll == true)
                IsSelectedAll = false;
        }
        /// <summary>
        /// Does nothing for the placeholder choice or an empty value. Each iteration re-queries
        /// free addresses, takes the first one no row uses and asks the device service for a name
        /// that avoids the pending names. That name is then added to the list, so the next name
        /// differs. Example: quantity "3" with free addresses 5, 6 and 9 and no rows gives rows at
        /// 5, 6 and 9, with Devicecount going "(1)", "(2)", "(3)".
        /// </summary>
        public async Task ExecuteAddDevice()
        {
            Log.Trace("Entered ExecuteAddDevice");
            try
            {
                if (QuantityToAdd != Library.AddMultiple_Quantity_Add_Select && !String.IsNullOrEmpty(QuantityToAdd))
                {
                    // Selection is locked while rows are generated. On any failure it stays
                    // locked, because the catch block sets it to false.
                    IsEnabledQuantityToAdd = false;
                    int iquantityToAdd = int.Parse(QuantityToAdd);
                    for (int i = 0; i < iquantityToAdd; i++)
                    {
                        int address = await Add_MultipleDevice_NextavailableUnitAddress();
                        // The helper returns -1 when no address is available or the lookup fails.
                        // 254 is the upper bound accepted here. The exception stops the loop, and
                        // rows added before it remain.
                        if (address < 0 || address > 254)
                        {
                            throw new ArgumentOutOfRangeException(Library.AddMultiple_UnitAddress_RangeMessage);
                        }
                        string uniquedevice = await deviceservice.GetUniqueDeviceName(CatalogueNumber, networkAddress, existinguniquedevice);
                        AddMultipleCatalogDeviceModels.Add(new AddMultipleCatalogDeviceModel
                        {
                            Address = address.ToString(),
                            CatalogNumber = CatalogueNumber,
                            UnitType = UnitType,
                            Name = uniquedevice,
                            FirmwareVersions = this.firmwareVersions,
                            SelectedFirmwareVersion = this.defualtFirmwareVersion
                        });;
                        Devicecount = "(" + AddMultipleCatalogDeviceModels.Count.ToString() + ")";
                        existinguniquedevice.Add(uniquedevice);
                    }
                    // Neither call is awaited. The address list and quantity choices then reflect
                    // the rows just added.
                    UpdateAvailableaddressList();
                    UpdateQuantityToAddCount();
                    IsEnabledQuantityToAdd = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "AddMultipleDeviceViewModel: Failed to Add device to the device list");
                IsEnabledQuantityToAdd = false;
            }
        }
        /// <summary>
        /// Runs synchronously, since nothing is awaited. It recomputes the working set and
        /// publishes a sorted copy.
        /// </summary>
        public async Task UpdateAvailableaddressList()
        {
            try
            {
                UpdateNextAvailableAddress();
                NextAvailableAddress = new ObservableCollectionExtended<int>(from i in NextAvailableAddressList orderby i ascending select i);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UpdateAvailableaddressList: Failed to Update available address dynamically.");
            }
        }

        /// <summary>
        /// Clears the exposed list first. For each cached free address, the address is added to the
        /// working set when no row uses it and removed when a row does. Example: cached free
        /// addresses 5, 6 and 9 with a row at 5 leave {6, 9}.
        /// </summary>
        private void UpdateNextAvailableAddress()
        {
            NextAvailableAddress.Clear();
            foreach (int address in AvailableUnitAddressList)
            {
                if (!AddMultipleCatalogDeviceModels.Any(x => x.Address == address.ToString()) && !NextAvailableAddress.Contains(address))
                {
                    if (!NextAvailableAddressList.Contains(address))
                        NextAvailableAddressList.Add(address);
                }
                else if (AddMultipleCatalogDeviceModels.Any(x => x.Address == address.ToString()))
                {
                    if (NextAvailableAddressList.Contains(address))
                        NextAvailableAddressList.Remove(address);
                }
            }
        }

        /// <summary>
        /// Same as UpdateAvailableaddressList, but also withholds selectedAddress. Example: with
        /// {6, 9} free and a row picking 6, only 9 is offered.
        /// </summary>
        public void UpdateAvailableaddressListAfterSelection(int selectedAddress)
        {
            try
            {
                UpdateNextAvailableAddress();
                if (NextAvailableAddressList.Contains(selectedAddress))
                    NextAvailableAddressList.Remove(selectedAddress);
                NextAvailableAddress = new ObservableCollectionExtended<int>(from i in NextAvailableAddressList orderby i ascending select i);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UpdateAvailableaddressList: Failed to Update available address dynamically.");
            }
        }
        /// <summary>
        /// Sends all pending rows to the device service. Any exception is logged and shown in an
        /// error dialog captioned with Common.Add.
        /// </summary>
        public async Task ExecuteAddMultipleDevice()
        {
            Log.Trace("Entered ExecuteAddMultipleDevice");
            try
            {
                if (AddMultipleCatalogDeviceModels == null)
                {
                    throw new Exception(Library.Error_SelectDeviceEmpty);                 
                }
                // More than 100 pending rows need confirmation. A null result or any reason other
                // than Yes adds nothing. The finally block still discards the rows and names.
                if (AddMultipleCatalogDeviceModels.Count > 100)
                {
                    DialogResult result = await dialogservice.ShowConfirmationDialogAsync(Library.AddMultiple_Information_Caption_Max_devices_exceeded, String.Format(Library.AddMultiple_Information_Message_Max_devices_exceeded, networkAddress), DialogButton.OKCancel);
                    if (result != null)
                    {
                        if (result.Reason == DialogReason.Yes)
                        {
                            // ToList hands over a separate list, so the Clear in the finally block
                            // does not empty what the service received.
                            await deviceservice.AddMultipleDevice(networkAddress, AddMultipleCatalogDeviceModels.ToList());
                        }
                    }
                }
                else
                {
                    // At most 100 rows are sent without asking.
                    await deviceservice.AddMultipleDevice(networkAddress, AddMultipleCatalogDeviceModels.ToList());
                }
            }
            catch (Exception ex)
            {
                Log.Error<Exception>(ex);
                await dialogservice.ShowErrorDialogAsync(Common.Add ?? "", ex.Message);
            }
            finally
            {
                // The rows and names are cleared first, so the count and the quantities offered
                // are those of the emptied list.
                existinguniquedevice.Clear();
                AddMultipleCatalogDeviceModels.Clear();
                Devicecount = "(" + AddMultipleCatalogDeviceModels.Count.ToString() + ")";
                await UpdateQuantityToAddCount();
            }
            Log.Trace("Exited ExecuteAddMultipleDevice");
        }
        /// <summary>
        /// With select-all set, clears every row and name. Otherwise it removes only the checked
        /// rows, and with no rows it does nothing. The count is rewritten in finally, and through
        /// EnableDevice a count of zero clears select-all and disables both buttons.
        /// </summary>
        public async Task DeeleteDevice()
        {
            Log.Trace("Entered ExecuteAddMultipleDevice");
            try
            {
                if (AddMultipleCatalogDeviceModels == null)
                {
                    throw new Exception(Library.Error_SelectDeviceEmpty);                 
                }
                if (IsSelectedAll == true) {
                          // The quantity and address updates are not awaited. The name list is
                          // cleared after them.
                          AddMultipleCatalogDeviceModels.Clear();
                                UpdateQuantityToAddCount();
                                UpdateAvailableaddressList();
                                existinguniquedevice.Clear();
                } else
                {
                    if (AddMultipleCatalogDeviceModels.Count > 0)
                {
                    // Iterates over a snapshot, because removing from the live collection while
                    // enumerating it would throw.
                    foreach (AddMultipleCatalogDeviceModel item in (from x in AddMultipleCatalogDeviceModels where x.IsDeviceChecked == true select x).ToList())
                    {
                        AddMultipleCatalogDeviceModels.Remove(item);
                        // List.Remove drops the first equal name. While pending names are
                        // distinct, both lists lose the same position and stay aligned.
                        existinguniquedevice.Remove(item.Name);
                    }
                    UpdateQuantityToAddCount();
                    UpdateAvailableaddressList();
                }
                }
            }
            catch (Exception ex)
            {
                Log.Error<Exception>(ex);
                await dialogservice.ShowErrorDialogAsync(Common.Add ?? "", ex.Message);
            }
            finally
            {
                Devicecount = "(" + AddMultipleCatalogDeviceModels.Count.ToString() + ")";                
            }
            Log.Trace("Exited ExecuteAddMultipleDevice");
        }
        /// <summary>
        /// Only cancels the token.
        /// </summary>
        public async Task CancelAddMultiple() => ctsAddMultiple.Cancel();

        /// <summary>
        /// Copies description, catalog number, firmware list and unit type from the first
        /// LibraryUnits entry whose Display equals the selection. The default firmware is the last
        /// non-internal version in catalog order, or null when there are none. Setting
        /// CatalogueNumber here also applies the bridge check.
        /// </summary>
        private void UpdatePrepopulateData()
        {
            Log.Trace("Entered UpdatePrepopulateData");
            try
            {
                if (SelectedSearchedCatalogDevice != string.Empty)
                {
                    foreach (CatalogDeviceModel item in LibraryUnits)
                    {
                        if (item.Display == SelectedSearchedCatalogDevice)
                        {
                            Description = item.Description;
                            CatalogueNumber = item.CatalogNumber;
                            firmwareVersions = GetCatalogDeviceModelFirmwareRevisionsList(item);
                            defualtFirmwareVersion = firmwareVersions.LastOrDefault();
                            UnitType = item.UnitType;
                            break;
                        }
                    } 
                }
            }
            catch (Exception ex)
            {
                Log.Error<Exception>(ex);
            }
        }
        /// <summary>
        /// Writes backing fields directly, so only PopulatedCatalogDevice raises a notification.
        /// The default firmware comes from the device's DefaultFirmware rather than from the list.
        /// An exception part way leaves the fields assigned so far.
        /// </summary>
        private void PrepopulatedData(CatalogDevice catalogDevice)
        {
            Log.Trace("Entered PrepopulatedData");
            try
            {
                description = catalogDevice.Description;
                catalogueNumber = catalogDevice.CatalogNumber;
                unitType = catalogDevice.UnitType;
                firmwareVersions = GetFirmwareRevisionsList(catalogDevice);
                defualtFirmwareVersion = catalogDevice.DefaultFirmware.MinVersion.ToString();
                PopulatedCatalogDevice = catalogDevice;
            }
            catch (Exception ex)
            {
                Log.Error<Exception>(ex);
            }
        }
        /// <summary>
        /// Re-fetches free addresses on every call and returns the first one, in the service's
        /// order, that no pending row uses. TotalCBusDevices becomes 255 minus the free count, for
        /// example 250 free gives 5. A null list, an empty list (after an information dialog), no
        /// unused address or an exception all give -1.
        /// </summary>
        private async Task<int> Add_MultipleDevice_NextavailableUnitAddress()
        {
            Log.Trace("Entered Add_MultipleDevice_NextavailableUnitAddress");
            try
            {
                AvailableUnitAddressList = await deviceservice.GetListofAvailableUnitAddress(networkAddress);
                if (AvailableUnitAddressList == null)
                    return -1;
                TotalCBusDevices = Library.AddMultiple_TotalC_BusDevices + " " + (255 - AvailableUnitAddressList.Count).ToString();
                if (AvailableUnitAddressList.Count == 0)
                {
                    await dialogservice.ShowInformationDialogAsync(Library.AddMultiple_Information_Caption_Max_devices_exceeded, String.Format(Library.AddMultiple_No_Available_Address, networkAddress));
                    return -1;
                }

                foreach (int address in AvailableUnitAddressList)
                {
                    if (!AddMultipleCatalogDeviceModels.Any(x => x.Address == address.ToString()))
                    {
                        return address;
                    }
                }
                return -1;
            }
            catch (Exception ex)
            {
                Log.Error<Exception>(ex);
                return -1;
            }
        }
        /// <summary>
        /// The quantities offered are the free addresses minus pending rows, capped at 50, after a
        /// leading placeholder. Example: 60 free with 15 pending offers 1 to 45, and 80 free with
        /// none pending offers 1 to 50. A result of zero leaves only the placeholder and disables
        /// selection.
        /// </summary>
        private async Task UpdateQuantityToAddCount()
        {
            Devicenamelist = await deviceservice.GetAllDevices(networkAddress);
            var ListAvailableUnitAddress = await deviceservice.GetListofAvailableUnitAddress(networkAddress);
            int AvailableQuantityToAdd = 0;
            if (AddMultipleCatalogDeviceModels != null)
                AvailableQuantityToAdd = ListAvailableUnitAddress.Count - AddMultipleCatalogDeviceModels.Count;
            else
                AvailableQuantityToAdd = ListAvailableUnitAddress.Count;
            QuantityToAddList.Clear();
            QuantityToAddList.Add(Library.AddMultiple_Quantity_Add_Select);
            if (AvailableQuantityToAdd == 0)
            { IsEnableQuantityToAddSelection = false; return; }
            if (ListAvailableUnitAddress != null && AvailableQuantityToAdd < 50)
            {
                for (int i = 1; i <= AvailableQuantityToAdd; i++)
                {
                    QuantityToAddList.Add(i.ToString());
                }
            }
            else if (ListAvailableUnitAddress != null && AvailableQuantityToAdd >= 50)
            {
                for (int i = 1; i <= 50; i++)
                {
                    QuantityToAddList.Add(i.ToString());
                }
            }
            IsEnableQuantityToAddSelection = true;
        }
        /// <summary>
        /// Lists MinVersion of each non-internal revision in catalog order. Any exception gives an
        /// empty list.
        /// </summary>
        public ObservableCollection<string> GetFirmwareRevisionsList(CatalogDevice catalogDevice)
        {
            Log.Trace("Entered GetFirmwareRevisionsList");
            try
            {
                return new ObservableCollection<string>(catalogDevice.FirmwareRevisions.Where(x => !x.IsInternal).Select(x => x.MinVersion).ToList());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "AddMultipleDeviceViewModel: Failed to get the firmware revisions");
                return new ObservableCollection<string>();
            }
        }

        /// <summary>
        /// Same filter as GetFirmwareRevisionsList, read from the model's FirmwareVersions.
        /// </summary>
        public ObservableCollection<string> GetCatalogDeviceModelFirmwareRevisionsList(CatalogDeviceModel catalogDeviceModel)
        {
            Log.Trace("Entered GetCatalogDeviceModelFirmwareRevisionsList");
            try
            {
                return new ObservableCollection<string>(catalogDeviceModel.FirmwareVersions.Where(x => !x.IsInternal).Select(x => x.MinVersion).ToList());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "AddMultipleDeviceViewModel: Failed to get the firmware revisions");
                return new ObservableCollection<string>();
            }
        }

        /// <summary>
        /// Loads the selected row's name through the validating EditableName setter, so the name is
        /// re-checked and written back. If no row matches selectedDevice, nothing happens.
        /// </summary>
        public void BeginEdit()
        {
            int index = 0;
            foreach (AddMultipleCatalogDeviceModel item in AddMultipleCatalogDeviceModels)
            {
                if (selectedDevice == index)
                {
                    EditableName = item.Name;
                }
                index++;
            }
        }
        public void CancelEdit()
        {
        }
        public void EndEdit()
        {
        }
    }
}
