/*
 * Drives a property grid for whatever objects the property editor service currently has selected.
 * The service's DataObjects change set is bound to a read-only collection on the main thread.
 * Every change to it, and every user change of SelectedTab, runs UpdateDataObject, which rebuilds
 * DataObjects, Tabs, CategoryEditors and the sort comparer. Display values such as the name, type,
 * image, name editability and the unsupported-device flag are ObservableAsPropertyHelpers that
 * recompute whenever DataObjects is replaced. Secondary-save state combines flags from the service
 * with IsModified. Save, Cancel and ResetDevice forward to the service, and subscriptions added to
 * disposables are released in Dispose.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class PropertyEditorViewModel : ValidatableViewModelForDeviceName
    {

        /// <summary>
        /// Plain field with no change notification; it is set from the service in the constructor
        /// and again from DataObjectDisplayName at the end of each UpdateDataObject.
        /// </summary>
        private string loadedDeviceName;
        /// <summary>
        /// Holds the secondary-save helpers, the ResetDevice follow-up subscription and the
        /// group-change subscription; the DataObjects and SelectedTab subscriptions are not added
        /// here.
        /// </summary>
        private readonly CompositeDisposable disposables = new();
        private bool disposed;
        private readonly IDialogService dialogservice;
        private readonly IPropertyEditorService propertyeditorservice;
        private readonly ISchedulerService schedulerservice;
        private readonly IDeviceService deviceservice;
        private INetworkService networkservice;
        private IProjectService projectservice;
        private string searchtext;
        private DataModelSortComparer _categoryModelSortComparer;
        /// <summary>
        /// Raw selection bound from the service; UpdateDataObject reads it, and DataObjects is a
        /// possibly tab-scoped copy of it.
        /// </summary>
        private ReadOnlyObservableCollection<IPropertyEditorObject> selectedDataObjects;
        /// <summary>
        /// Replaced with a new collection on each update rather than changed in place, so
        /// WhenAnyValue(DataObjects) fires and every derived helper recomputes.
        /// </summary>
        private IObservableCollection<IPropertyEditorObject> dataobjects = new ObservableCollectionExtended<IPropertyEditorObject>();
        /// <summary>
        /// Accumulates tab headers across updates; it is cleared only when the selection is not
        /// entirely tabbed.
        /// </summary>
        private IObservableCollection<IPropertyEditorTabHeader> tabs = new ObservableCollectionExtended<IPropertyEditorTabHeader>();
        private ObservableAsPropertyHelper<string> dataObjectNameHelper;
        private ObservableAsPropertyHelper<bool> dataObjectIsDeviceNameEditableHelper;
        private ObservableAsPropertyHelper<string> dataObjectTypeHelper;
        private ObservableAsPropertyHelper<string> dataObjectImageSourceHelper;
        private ObservableAsPropertyHelper<bool> editorReadOnlyStateHelper;
        private CategoryEditorCollection categoryeditorobjects = new();
        private bool secondarysaveischecked;
        private ObservableAsPropertyHelper<bool> secondarysaveisvisiblehelper;
        private ObservableAsPropertyHelper<string> secondarysavetexthelper;
        private ObservableAsPropertyHelper<bool> secondarysaveisenabledhelper;
        private ObservableAsPropertyHelper<bool> unsupporteddeviceloadedhelper;
        public ReactiveCommand<Unit, ValidatableDevice> ResetDevice;
        private ObservableAsPropertyHelper<bool> secondarysaveischeckedhelper;
        private bool hastabs = false;
        private bool isvalid;
        private bool isdevicenameeditable;
        private int selectedtab = 0;
        /// <summary>
        /// True while UpdateDataObject changes Tabs or SelectedTab, so the SelectedTab subscription
        /// does not start a nested update.
        /// </summary>
        private bool istabsupdating = false;

        /// <summary>
        /// Any service argument left null is resolved from the Splat locator; the project service
        /// always comes from the locator.
        /// </summary>
        public PropertyEditorViewModel(
            IDialogService? dialogsvc = null,
            IPropertyEditorService? propertyeditorsvc = null,
            ISchedulerService? schedulersvc = null,
            IDeviceService? devicesvc = null,
            INetworkService? networksvc = null) : base()
        {
            Log.Trace("Entered constructor (PropertyEditorViewModel)");

            dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
            propertyeditorservice = propertyeditorsvc ?? Splat.Locator.Current.GetService<IPropertyEditorService>();
            schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
            deviceservice = devicesvc ?? Splat.Locator.Current.GetService<IDeviceService>();
            networkservice = networksvc ?? Splat.Locator.Current.GetService<INetworkService>();
            projectservice = Splat.Locator.Current.GetService<IProjectService>();

            //Handle added or removed edit items and update the current edit items
            propertyeditorservice.DataObjects
                .Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out selectedDataObjects)
                .Subscribe(UpdateDataObject);

            // Skip(1) drops the value WhenAnyValue emits on subscribe. Assigning SelectedTab
            // inside UpdateDataObject raises this synchronously, and the istabsupdating check
            // stops that from recursing into another update.
            this.WhenAnyValue(x => x.SelectedTab)
                .Skip(1)
                .Subscribe(x =>
                {
                    if (!istabsupdating)
                    {
                        UpdateDataObject();
                    }
                });

            //Create helper properties
            dataObjectNameHelper = this
                .WhenAnyValue(x => x.DataObjects)
                .Select(x => GetDataObjectsDisplayName(x.Count))
                .ToProperty(this, x => x.DataObjectDisplayName);

            dataObjectIsDeviceNameEditableHelper = this
                .WhenAnyValue(x => x.DataObjects)
                .Select(x => GetIsDeviceNameEditable(x.Count))
                .ToProperty(this, x => x.DataObjectEditableDeviceName);

            dataObjectTypeHelper = this
                .WhenAnyValue(x => x.DataObjects)
                .Select(x => GetDataObjectsDisplayType(x.Count))
                .ToProperty(this, x => x.DataObjectDisplayType);

            dataObjectImageSourceHelper = this
                .WhenAnyValue(x => x.DataObjects)
                .Select(x => GetDataObjectImageSource(x.Count))
                .ToProperty(this, x => x.ImageSource);

            editorReadOnlyStateHelper = this
                .WhenAnyValue(x => x.DataObjects)
                .Select(_ => GetEditorReadOnlyState())
                .ToProperty(this, x => x.IsPropertyEditorReadOnly);

            // True when the selection holds a CBusDevice whose unit type has no registered group
            // agent; it feeds both secondary-save helpers.
            unsupporteddeviceloadedhelper = this
                .WhenAnyValue(x => x.DataObjects)
                .Select(_ => AnyUnsupportedDevicesLoaded())
                .ToProperty(this, vm => vm.UnSupportedDeviceLoaded);

            secondarysaveisvisiblehelper = propertyeditorservice
                .WhenAnyValue(x => x.SecondarySaveIsVisible)
                .ToProperty(this, vm => vm.SecondarySaveIsVisible);

            secondarysavetexthelper = propertyeditorservice
                .WhenAnyValue(x => x.SecondarySaveText)
                .ToProperty(this, vm => vm.SecondarySaveText);

            // Enabled only when every input agrees: for example, modified = true, read-only =
            // false, unsupported = false and the service's SecondarySaveIsEnabled = true gives
            // true. Any other combination gives false.
            secondarysaveisenabledhelper = this
                .WhenAnyValue(x => x.IsModified, x => x.IsPropertyEditorReadOnly, x => x.UnSupportedDeviceLoaded,
                    (a, b, c) => a == true && b != true && c != true)
                .CombineLatest(propertyeditorservice.WhenAnyValue(x => x.SecondarySaveIsEnabled),
                    (a, b) => a & b)
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, vm => vm.SecondarySaveIsEnabled)
                .DisposeWith(disposables);

            // Checked only while there are unsaved changes, the service has secondary save
            // selected and no unsupported device is loaded; otherwise it reads false even if the
            // service flag stays set.
            secondarysaveischeckedhelper = this
                .WhenAnyValue(x => x.IsModified)
                .CombineLatest(propertyeditorservice.WhenAnyValue(x => x.SecondarySaveIsSelected), this.WhenAnyValue(x => x.UnSupportedDeviceLoaded), (a, b, c) => a && b == true && c != true)
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, vm => vm.SecondarySaveIsChecked)
                .DisposeWith(disposables);

            //Other events
            this.WhenAnyValue(x => x.propertyeditorservice.IsBusy)
                .Subscribe(x => this.IsBusy = x);

            // Mirrors the service's modified flag, so a failed name validation that clears it on
            // the service also disables Save and Cancel.
            this.WhenAnyValue(x => x.propertyeditorservice.IsModified)
                .Subscribe(x => this.IsModified = x);

            IObservable<bool> fCanExecute = this.WhenAnyValue(x => x.IsModified, x => x.IsPropertyEditorReadOnly)
                .Select(modified => modified.Item1 == true && modified.Item2 != true);
            // Reset applies only to a single selected object; zero or several objects disable it.
            IObservable<bool> fCanExecuteReset = this.WhenAnyValue(x => x.DataObjects).Select(x => x.Count == 1);

            //Commands
            this.Save = ReactiveCommand.CreateFromTask(SaveAsync, fCanExecute);
            this.Cancel = ReactiveCommand.CreateFromTask(CancelAsync, fCanExecute);
            // The command only produces the device to reset; the pipeline below does the actual
            // work with it.
            this.ResetDevice = ReactiveCommand.CreateFromTask<ValidatableDevice>(ResetDeviceValue, fCanExecuteReset);
            // The unit Reset returns goes back to its loaded values and reads its status again.
            this.ResetDevice.Where(x => x is not null)
                .SelectMany(x => Observable.FromAsync(() => propertyeditorservice.CancelChangesAsync(x)))
                .Subscribe()
                .DisposeWith(disposables);

            this.SearchText = "";
            // Takes the service's current name before any selection update has run.
            LoadedDeviceName = propertyeditorservice.DeviceName;
            Log.Trace("Exited constructor (PropertyEditorViewModel)");
        }

        public string SearchText
        {
            get => this.searchtext;
            set => this.RaiseAndSetIfChanged(ref searchtext, value);
        }

        public bool HasTabs
        {
            get => hastabs;
            set => this.RaiseAndSetIfChanged(ref hastabs, value);
        }
        public bool IsValid
        {
            get => isvalid;
            set => this.RaiseAndSetIfChanged(ref isvalid, value);
        }

        public bool IsDeviceNameEditable
        {
            get => isdevicenameeditable;
            set => this.RaiseAndSetIfChanged(ref isdevicenameeditable, value);
        }

        /// <summary>
        /// Holds the TabIndex of the active tab, not a position in Tabs; values below 1 make
        /// UpdateDataObject show the whole objects instead of tab contents.
        /// </summary>
        public int SelectedTab
        {
            get => selectedtab;
            set => this.RaiseAndSetIfChanged(ref selectedtab, value);
        }

        public IObservableCollection<IPropertyEditorObject> DataObjects
        {
            get => dataobjects;
            set => this.RaiseAndSetIfChanged(ref dataobjects, value);
        }

        public IObservableCollection<IPropertyEditorTabHeader> Tabs
        {
            get => tabs;
            set => this.RaiseAndSetIfChanged(ref tabs, value);
        }

        public CategoryEditorCollection CategoryEditors
        {
            get => categoryeditorobjects;
            set => this.RaiseAndSetIfChanged(ref categoryeditorobjects, value);
        }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// The getter comes from the helper and the setter writes the service. A typed "Kitchen  "
        /// is stored as "Kitchen", and the getter only reflects it once DataObjects is rebuilt.
        /// </summary>
        public string DataObjectDisplayName
        {
            get => dataObjectNameHelper.Value;
            set
            {
                propertyeditorservice.DeviceName = value.TrimEnd();
            }
        }

        /// <summary>
        /// Like DataObjectDisplayName, the getter comes from the helper and the setter writes the
        /// service's flag.
        /// </summary>
        public bool DataObjectEditableDeviceName
        {
            get => dataObjectIsDeviceNameEditableHelper.Value;
            set
            {
                propertyeditorservice.IsDeviceNameEditable = value;
            }
        }

        public string LoadedDeviceName
        {
            get => loadedDeviceName;
            set
            {
                loadedDeviceName = value;
            }
        }

        public string DataObjectDisplayType => dataObjectTypeHelper.Value;
        public string ImageSource => dataObjectImageSourceHelper.Value;
        public bool IsPropertyEditorReadOnly => false;

        public bool SecondarySaveIsVisible => secondarysaveisvisiblehelper.Value;
        public string SecondarySaveText => secondarysavetexthelper.Value;
        public bool SecondarySaveIsEnabled => secondarysaveisenabledhelper.Value;
        /// <summary>
        /// The setter writes the service's selection; the getter reports the combined value from
        /// secondarysaveischeckedhelper.
        /// </summary>
        public bool SecondarySaveIsChecked
        {
            get => secondarysaveischeckedhelper.Value;
            set
            {
                propertyeditorservice.SecondarySaveIsSelected = value;
            }
        }

        public bool UnSupportedDeviceLoaded => unsupporteddeviceloadedhelper.Value;

        public DataModelSortComparer CategoryModelSortComparer
        {
            get => _categoryModelSortComparer;
            set => this.RaiseAndSetIfChanged(ref _categoryModelSortComparer, value);
        }

        public ReactiveCommand<Unit, Unit> Save { get; private set; }
        public ReactiveCommand<Unit, Unit> Cancel { get; private set; }

        /// <summary>
        /// Uses the first object's sorted category list when it has one. It falls back to the
        /// default comparer when there are no objects or the list is null.
        /// </summary>
        public DataModelSortComparer GetGridSortComparer()
        {
            var f = this.DataObjects.FirstOrDefault();

            if (f is not null)
            {
                var catsort = f.GetSortedCategoryList();
                if (catsort is not null)
                    return new CategorySortComparer(catsort);
            }

            return new DataModelSortComparer();
        }
        /// <summary>
        /// Builds save arguments from the first selected object and the current project name. Any
        /// exception is logged and shown in an error dialog rather than rethrown, so the Save
        /// command does not fault.
        /// </summary>
        public async Task SaveAsync()
        {
            if (propertyeditorservice is null) return;

            try
            {
                var args = new PropertyEditorSaveArgs()
                {
                    Network = this.DataObjects.FirstOrDefault().NetworkAddress,
                    DeviceAddress = this.DataObjects.FirstOrDefault()?.DeviceAddress,
                    ProjectName = projectservice.CurrentProject.Name,
                };
                await propertyeditorservice.SaveChangesAsync(args);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Asks the service to discard pending changes; the resulting modified state returns
        /// through the IsModified mirror.
        /// </summary>
        public async Task CancelAsync()
        {
            if (propertyeditorservice is null) return;
            await propertyeditorservice.CancelChangesAsync();
        }

        /// <summary>
        /// Runs synchronously and only asks the service to refresh its objects.
        /// </summary>
        public void UpdatePEAsync()
        {
            propertyeditorservice.UpdateObjects();
        }

        /// <summary>
        /// Rebuilds the grid's view of the selection. When every selected object has tabs, it shows
        /// either the whole objects or the items of the chosen tab. Otherwise it shows the
        /// selection as it is and drops the tabs. Categories, HasTabs, the comparer and
        /// LoadedDeviceName are then derived from the result.
        /// </summary>
        private void UpdateDataObject()
        {
            ObservableCollectionExtended<IPropertyEditorObject> observableCollectionExtended = new();
            // An empty selection counts as not tab-scoped, so it takes the else branch and clears
            // Tabs.
            var tabScopedDataObjects = selectedDataObjects.Count > 0 && selectedDataObjects.All(x => x.HasTabs);
            if (tabScopedDataObjects)
            {
                this.istabsupdating = true;
                // Each object's headers are materialized so the intersection below can enumerate
                // them repeatedly.
                var selected = this.selectedDataObjects.ToList().Select(x => x.TabHeaders.ToList());
                var intersected = selected.First();
                foreach (var second in selected)
                {
                    // Keeps headers whose DisplayName every object has: if A has General and
                    // Outputs and B has General and Inputs, only General survives. The first pass
                    // intersects the first list with itself, which leaves it unchanged.
                    intersected = intersected.IntersectBy(second.Select(x => x.DisplayName), x => x.DisplayName).ToList();
                }
                // Tabs is not cleared on this path, so headers already present are removed to
                // avoid duplicates; headers from an earlier selection stay.
                intersected = intersected.ExceptBy(Tabs.Select(x => x.DisplayName), x => x.DisplayName).ToList();
                Tabs.AddRange(intersected);

                if (Tabs.Count > 0)
                {
                    // If no tab has the current index, the first tab's index is chosen; -1 would
                    // only result if that entry were null.
                    if (this.Tabs.FirstOrDefault(x => x.TabIndex == this.SelectedTab) is null) // doesn't contain the selected index, so I do!
                    {
                        this.SelectedTab = this.Tabs.FirstOrDefault()?.TabIndex ?? -1;
                    }
                    // Index 0 or below shows the whole objects; an index of 1 or more shows tab
                    // content.
                    if (this.SelectedTab < 1)
                    {
                        observableCollectionExtended.AddRange(selectedDataObjects);
                    }
                    else
                    {
                        // For SelectedTab = 2, this collects every tab item across all objects
                        // whose header TabIndex is 2, so the grid edits only that tab's items.
                        observableCollectionExtended.AddRange(selectedDataObjects.SelectMany(x => x.Tabs.Items.Where(a => a.TabHeader.TabIndex == this.SelectedTab)));
                    }
                }
                else
                {
                    observableCollectionExtended.AddRange(selectedDataObjects);

                }
                this.istabsupdating = false;
            }
            else
            {
                this.istabsupdating = true;
                this.Tabs.Clear();
                observableCollectionExtended.AddRange(selectedDataObjects);
                this.istabsupdating = false;
            }

            //always update categories
            var categoryEditorCollection = new CategoryEditorCollection();
            // Objects that return null categories add nothing; the collection is rebuilt from
            // scratch every time.
            foreach (var item in observableCollectionExtended)
            {
                var categories = item.GetCategoryEditors();
                if (categories is not null)
                {
                    categoryEditorCollection.AddRange(categories);
                }
            }
            this.CategoryEditors = categoryEditorCollection;

            // Replacing DataObjects triggers the name, type, image, editability, read-only and
            // unsupported-device helpers.
            this.DataObjects = observableCollectionExtended;
            this.HasTabs = tabScopedDataObjects && this.Tabs.Count > 0;
            this.CategoryModelSortComparer = GetGridSortComparer();
            this.LoadedDeviceName = DataObjectDisplayName;
        }

        /// <summary>
        /// The change set's contents are ignored; every change leads to a full rebuild from
        /// selectedDataObjects.
        /// </summary>
        private void UpdateDataObject(IChangeSet<IPropertyEditorObject, string> obj)
        {
            UpdateDataObject();
        }

        /// <summary>
        /// Returns the first object only when it is a CBusDevice or DaliDevice; otherwise it
        /// returns null, which the ResetDevice pipeline filters out.
        /// </summary>
        private Task<ValidatableDevice> ResetDeviceValue()
        {
            if (DataObjects.Any())
            {
                if ((DataObjects.FirstOrDefault() is CBusDevice cbusdevice))
                    return Task.FromResult<ValidatableDevice>(cbusdevice);
                if ((DataObjects.FirstOrDefault() is DaliDevice dalidevice))
                    return Task.FromResult<ValidatableDevice>(dalidevice);
            }
            return Task.FromResult<ValidatableDevice>(null);
        }

        /// <summary>
        /// Follows the network with key 254 and, within it, the application with key 56. Switch
        /// keeps only the latest groups cache and drops the previous one. If the networks cache is
        /// null, the whole null-conditional chain short-circuits and nothing is subscribed.
        /// </summary>
        private void SubscribeGroupChanges()
        {
            networkservice.ObservableNetworksCache?.WatchValue(254)
                ?.Select(n =>
                {
                    return n.ObservableApplicationsCache.Connect();
                })
                ?.Switch()
                ?.WatchValue(56)
                ?.Select(x =>
                {
                    return x.ObservableGroupsCache.Connect();
                })
                ?.Switch()
                ?.ObserveOn(schedulerservice.Dispatcher)
                .Subscribe(GroupChangeHandler)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Null or empty change sets are ignored; changes are passed only to a first object that
        /// implements IGroupDevice.
        /// </summary>
        private void GroupChangeHandler(IChangeSet<Group, int> changes)
        {
            if (changes?.Count > 0)
            {
                if (DataObjects.FirstOrDefault() is IGroupDevice cbusdevice)
                {
                    cbusdevice.GroupUpdated(changes);
                }
            }
        }

        /// <summary>
        /// No objects gives an empty string and several give "Multiple Selections". A single object
        /// uses its type's name property, and unknown types give an empty string.
        /// </summary>
        private string GetDataObjectsDisplayName(int dataObjectCount)
        {
            if (dataObjectCount > 0)
            {
                if (dataObjectCount > 1) return "Multiple Selections";
                else
                {
                    return DataObjects.FirstOrDefault() switch
                    {
                        CBusDevice cbusdevice => cbusdevice.DeviceName,
                        CBusDeviceGroup group => group.DeviceName,
                        DaliDevice dalidevice => dalidevice.CommonName,
                        IPropertyEditorTab tab => tab.DisplayName,
                        _ => string.Empty,
                    };
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Only a single selection can be editable; a CBusDevice decides for itself, and any other
        /// single object is editable.
        /// </summary>
        private bool GetIsDeviceNameEditable(int dataObjectCount)
        {
            if (dataObjectCount <= 0 || dataObjectCount > 1) return false;

            return DataObjects.FirstOrDefault() switch
            {
                CBusDevice cbusdevice => cbusdevice.IsDeviceNameEditable,
                _ => true
            };
        }

        /// <summary>
        /// Zero or several objects pass without checks. For one object, the first matching switch
        /// arm wins, so a CBusDeviceGroup is tested before the CBusDevice arm. On failure the
        /// service's IsModified is cleared, which disables Save and Cancel.
        /// </summary>
        public bool ValidateDeviceNamePE(string value, out string errorMessage)
        {
            bool success = false;
            errorMessage = string.Empty;

            switch (this.DataObjects.Count())
            {
                case 0:
                    return true;
                case 1:
                    errorMessage = string.Empty;
                    success = this.DataObjects.FirstOrDefault() switch
                    {
                        CBusDeviceGroup => ValidateGroupDeviceName(value, out errorMessage, deviceservice.DeviceNameList),
                        CBusDevice => ValidateDeviceName(value, out errorMessage, deviceservice.DeviceNameList),
                        DaliDevice d => ValidateDaliDeviceName(value, out errorMessage, d),
                        _ => AcceptName(out errorMessage)
                    };
                    break;
                default:
                    return true;
            }
            switch (success)
            {
                case true:
                    errorMessage = string.Empty;
                    break;
                case false:
                    this.propertyeditorservice.IsModified = false;
                    break;
            }

            return success;

            // Fallback for object kinds without a name rule: the name is accepted with no message.
            static bool AcceptName(out string m)
            {
                m = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Validation works by assigning the name, so a valid name is applied at once. A rejection
        /// is expected as an ArgumentException whose message becomes the error, and other
        /// exceptions propagate.
        /// </summary>
        private bool ValidateDaliDeviceName(string value, out string errorMessage, DaliDevice daliDevice)
        {
            try
            {
                daliDevice.CommonName = value;
                errorMessage = string.Empty;
                return true;
            }
            catch (ArgumentException ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads only the first object. It looks up the member named by ObjectType's string form on
        /// its runtime type and uses that member's DisplayAttribute name, or the plain string form
        /// when there is no attribute.
        /// </summary>
        private string GetDataObjectsDisplayType(int dataObjectCount)
        {
            if (dataObjectCount <= 0) return string.Empty;

            var type = this.DataObjects.First().ObjectType;
            object[] attributes = type.GetType().GetMember(type.ToString()).First().GetCustomAttributes(typeof(DisplayAttribute), false);
            return attributes?.FirstOrDefault() is DisplayAttribute displayAttribute ? displayAttribute.Name : type.ToString();
        }

        /// <summary>
        /// One object gives its own image. Several objects that share one image give that image,
        /// while mixed images give an empty string. An empty selection forms no groups and also
        /// gives an empty string.
        /// </summary>
        private string GetDataObjectImageSource(int dataObjectCount)
        {

            if (dataObjectCount == 1) return this.DataObjects.First().ImageSource;
            if (this.DataObjects.GroupBy(x => x.ImageSource).Count() == 1) return this.DataObjects.First().ImageSource;
            return string.Empty;
        }

        /// <summary>
        /// The editor counts as read-only exactly when nothing is selected.
        /// </summary>
        private bool GetEditorReadOnlyState()
        {
            return this.DataObjects.Any() != true;
        }

        private bool AnyUnsupportedDevicesLoaded()
        {
            return DataObjects?.Any(x => x is CBusDevice cbusdevice && DeviceRegistry.IsGroupAgentRegistered(cbusdevice.UnitType) == false) ?? false;
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Managed subscriptions are released
        /// only when disposing is true, and the base class is always given the same call once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                // Free any other managed objects here
                disposables.Dispose();
            }

            base.Dispose(disposing);
            disposed = true;
        }
    }
}
