using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor;
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.Services;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Splat;
using Interactions = IxneNor.CBus.Core.Interactions;

namespace IxneNor.CBus.Commission.Services;

using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
{
    public event IPropertyEditorService.DeploymentQueueHandler DeploymentQueueJobComplete;

    private readonly SourceCache<IPropertyEditorObject, string> dataobjects;
    public IObservableCache<IPropertyEditorObject, string> DataObjects { get; }

    private bool isbusy;
    public bool IsBusy
    {
        get => this.isbusy;
        set => this.RaiseAndSetIfChanged(ref this.isbusy, value);
    }

    private bool ismodified;
    public bool IsModified
    {
        get => ismodified;
        set => this.RaiseAndSetIfChanged(ref this.ismodified, value);
    }

    private bool isPeLoaded;

    public Subject<IPropertyEditorObject> ChangesSaved { get; } = new();

    private readonly IDialogService dialogService;
    private readonly INetworkService networkService;
    private readonly ILiveNetworkService liveNetworkService;
    private readonly IDeploymentQueueService deploymentQueueService;
    private readonly ISchedulerService schedulerService;
    private readonly IDeviceService deviceservice;
    public PropertyEditorService(
            ICGateService cgsvc = null,
            IDialogService dgsvc = null,
            IxneNor.CBus.Services.INetworkService nsvc = null)
    {
        CGate = cgsvc ?? Splat.Locator.Current.GetService<ICGateService>();
        dialogService = dgsvc ?? Splat.Locator.Current.GetService<IDialogService>();
        networkService = nsvc ?? Splat.Locator.Current.GetService<INetworkService>();
        liveNetworkService = Splat.Locator.Current.GetService<ILiveNetworkService>();
        deploymentQueueService = Splat.Locator.Current.GetService<IDeploymentQueueService>();
        schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();
        deviceservice = Splat.Locator.Current.GetService<CBus.Services.IDeviceService>();

        // Objects are keyed by OID, so adding an object whose OID is already
        // present replaces the existing entry instead of adding a second one.
        this.dataobjects = new SourceCache<IPropertyEditorObject, string>(x => x.OID);
        DataObjects = dataobjects.AsObservableCache();

        // IsModified is recomputed whenever the set of objects changes or any object's IsModified
        // flips. The result is marshalled to the dispatcher because the save flags are bound to
        // the UI.
        DataObjects.Connect()
            .Transform(x => x as BasePropertyEditorObject)
            .AutoRefresh(x => x.IsModified)
            .ToCollection()
            .ObserveOn(schedulerService.Dispatcher)
            .Subscribe(x =>
            {
                // The service counts as modified if any one shown object is. Both save options
                // follow this flag.
                IsModified = x.Any(y => y.IsModified);
                SecondarySaveIsEnabled = IsModified;
                SaveIsEnabled = IsModified;
            });

        // Another version of the closing handler (a save check with another CheckIfModifiedAndSaveChanges);
        // the handler registered is HandleProjectIsClosing (PropertyEditorService.DaliSecondarySaveAndClosing.cs).
#if OTHER_VERSION
        // SetOutput is called only after the save check has finished, so the project close waits
        // for the installer's answer and any save.
        Interactions.ProjectIsClosing.RegisterHandler(async interaction =>
        {
            Debug.WriteLine("Closing project - check if modified");
            await CheckIfModifiedAndSaveChanges(new(), true);
            interaction.SetOutput();
        });
#else
        Interactions.ProjectIsClosing.RegisterHandler(HandleProjectIsClosing);
#endif
    }

    public async Task ClearObjectsAsync(PropertyEditorSaveArgs args)
    {
        if (args == null)
            throw new ArgumentNullException(nameof(args));

        try
        {
            // Waits for a save that is still running before clearing. The field is then reset so
            // later calls do not wait on the same finished task.
            if (isDataObjectSaveInProcess != null)
            {
                await isDataObjectSaveInProcess.Task;
                isDataObjectSaveInProcess = null;
            }

            // The installer is offered a save before the objects are dropped. Without this,
            // unsaved edits would be lost.
            await CheckIfModifiedAndSaveChanges(args);

            dataobjects.Clear();

            await UpdateSecondarySaveAsync();
        }
        catch (Exception e)
        {
            Log.Error(e);
            // An error dialog is shown only if no window titled Common.Error (compared
            // case-insensitively) is already open. This keeps failures from stacking dialogs. The
            // same check guards every error dialog in this service.
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                await dialogService.ShowErrorDialogAsync(PropertyEditor.OperationFailed, PropertyEditor.Error_DeviceNotReady);
            }
        }
    }

    /// <summary>
    /// Clears right away without offering a save. Args is only checked for null.
    /// </summary>
    public void ClearObjects(PropertyEditorSaveArgs args)
    {
        if (args == null)
            throw new ArgumentNullException(nameof(args));

        try
        {
            dataobjects.Clear();
        }
        catch (Exception e)
        {
            Log.Error(e);
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                dialogService.ShowCustomDialog(
                    Common.Error,
                    PropertyEditor.OperationFailed,
                    PropertyEditor.Error_ClearingPropertyEditor,
                    new DialogButton[] { DialogButton.Ok },
                    DialogButton.Ok,
                    DialogType.Error);
            }
        }
    }

    public async Task DisplayAdditionalObjectAsync(PropertyEditorDisplayArgs args)
    {
        IsBusy = true;

        try
        {
            // The object is fetched before the save prompt. If the fetch fails, the installer is
            // not asked and the shown objects stay as they were.
            var obj = await GetSingleObjectAsync(args);
            if (obj == null)
                throw new PropertyEditorException("Failed to get object for display");

            obj.NetworkAddress = args.NetworkAddress.Value;

            var save = new PropertyEditorSaveArgs
            {
                Network = args.NetworkAddress,
                ProjectName = args.ProjectName,
                DeviceAddress = args.Address
            };

            // Busy is cleared while the save prompt runs, so the dialog and the editor are not
            // held by the busy state. It is set again afterwards.
            IsBusy = false;
            await CheckIfModifiedAndSaveChanges(save);
            IsBusy = true;

            // Added next to the shown objects rather than replacing them. An object with the same
            // OID replaces its entry.
            dataobjects.AddOrUpdate(obj);
        }
        catch (PSyncFailedException psync)
        {
            string errowidowcaption = PropertyEditor.OperationFailed;
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, psync.Message);
            }
        }

        catch (Exception e)
        {
            Log.Error(e);
            string errowidowcaption = string.Empty;
            string erromessage = string.Empty;

            // A lock failure is recognised only by this message text. Any other wording falls
            // through to the device-not-ready dialog.
            if (e.Message.Contains("Unable to lock network"))
            {
                errowidowcaption =  PropertyEditor.ErrorWindowcaptionPPLock;
                erromessage = PropertyEditor.ErrorPPLockMessage;
            }
            else
            {
                errowidowcaption = PropertyEditor.OperationFailed;
                erromessage = PropertyEditor.Error_DeviceNotReady;
            }
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, erromessage);
            }
        }

        finally
        {
            IsBusy = false;
        }
    }

    public async Task DisplayMultipleObjectsAsync(IEnumerable<string> oids, PropertyEditorDisplayArgs args)
    {
        if (oids == null)
            throw new ArgumentNullException(nameof(oids));

        IsBusy = true;

        try
        {
            var objs = new List<IPropertyEditorObject>();
            foreach (var oid in oids)
            {
                // The caller's args is changed on each pass, so afterwards it holds the last OID.
                args.OID = oid;
                var obj = await GetSingleObjectAsync(args);
                // Objects that could not be loaded are skipped silently. If none load, the shown
                // set still ends up cleared.
                if (obj == null) continue;
                obj.NetworkAddress = args.NetworkAddress.Value;
                objs.Add(obj);
            }

            var save = new PropertyEditorSaveArgs
            {
                Network = args.NetworkAddress,
                ProjectName = args.ProjectName,
                DeviceAddress = args.Address
            };

            IsBusy = false;
            await CheckIfModifiedAndSaveChanges(save);
            IsBusy = true;

            // Clear followed by add replaces the whole shown set, unlike
            // DisplayAdditionalObjectAsync.
            dataobjects.Clear();
            dataobjects.AddOrUpdate(objs);
            await UpdateSecondarySaveAsync();
        }
        catch (PSyncFailedException psync)
        {
            string errowidowcaption = PropertyEditor.OperationFailed;
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, psync.Message);
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
            string errowidowcaption = string.Empty;
            string erromessage = string.Empty;

            if (e.Message.Contains("Unable to lock network"))
            {
                errowidowcaption = PropertyEditor.ErrorWindowcaptionPPLock;
                erromessage = PropertyEditor.ErrorPPLockMessage;
            }
            else
            {
                errowidowcaption = PropertyEditor.OperationFailed;
                erromessage = PropertyEditor.Error_DeviceNotReady;
            }
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, erromessage);
            }
        }

        finally
        {
            IsBusy = false;
        }
    }

    public async Task DisplayMultipleObjectsAsync(IEnumerable<(int DeviceIndex, int ChannelIndex)> indexes, PropertyEditorDisplayArgs args)
    {
        IsBusy = true;

        try
        {
            var objs = new List<IPropertyEditorObject>();

            int devicecount = 0;

            // ToList takes a snapshot, so the sequence is enumerated only once.
            foreach (var index in indexes.ToList())
            { 
                // At most two objects are loaded. Later index pairs are ignored.
                if (devicecount >= 2) break;

                // Index pairs are used only for DaliDevice (DALI channels). For any other type every entry is
                // skipped, and the shown set is replaced with an empty one.
                if (args.ObjectType == PropertyEditorObjectType.DaliDevice)
                {
                    args.DeviceIndex = index.DeviceIndex;
                    args.ChannelIndex = index.ChannelIndex;
                }
                else continue;

                var obj = await GetSingleObjectAsync(args);
                if (obj == null) continue;

                obj.NetworkAddress = args.NetworkAddress.Value;
                objs.Add(obj);
                devicecount++;
            }

            var save = new PropertyEditorSaveArgs
            {
                Network = args.NetworkAddress,
                ProjectName = args.ProjectName,
                DeviceAddress = args.Address
            };

            IsBusy = false;
            await CheckIfModifiedAndSaveChanges(save);
            IsBusy = true;

            dataobjects.Clear();
            dataobjects.AddOrUpdate(objs);
            await UpdateSecondarySaveAsync();
        }
        catch (PSyncFailedException psync)
        {
            string errowidowcaption = PropertyEditor.OperationFailed;
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, psync.Message);
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
            string errowidowcaption = string.Empty;
            string erromessage = string.Empty;

            if (e.Message.Contains("Unable to lock network"))
            {
                errowidowcaption = PropertyEditor.ErrorWindowcaptionPPLock;
                erromessage = PropertyEditor.ErrorPPLockMessage;
            }
            else
            {
                errowidowcaption = PropertyEditor.OperationFailed;
                erromessage = PropertyEditor.Error_DeviceNotReady;
            }
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, erromessage);
            }
        }

        finally
        {
            IsBusy = false;
        }
    }

    public async Task DisplayMultipleObjectsAsync(IEnumerable<int> unitaddresses, PropertyEditorDisplayArgs args)
    {
        IsBusy = true;

        try
        {
            var objs = new List<IPropertyEditorObject>();
            foreach (var unitaddress in unitaddresses.ToList())
            {
                // For DaliDevice (DALI channels) each value is a device index. For other types it is a unit
                // address written into args.Address.
                if (args.ObjectType == PropertyEditorObjectType.DaliDevice)
                {
                    args.DeviceIndex = unitaddress;
                }
                else args.Address = unitaddress;

                var obj = await GetSingleObjectAsync(args);
                if (obj == null) continue;

                obj.NetworkAddress = args.NetworkAddress.Value;
                objs.Add(obj);
            }

            // For types other than DaliDevice, DeviceAddress is the last unit address in the
            // loop, for example 12 for the addresses 5, 9, 12.
            var save = new PropertyEditorSaveArgs
            {
                Network = args.NetworkAddress,
                ProjectName = args.ProjectName,
                DeviceAddress = args.Address
            };

            IsBusy = false;
            await CheckIfModifiedAndSaveChanges(save);
            IsBusy = true;

            dataobjects.Clear();
            dataobjects.AddOrUpdate(objs);
            await UpdateSecondarySaveAsync();
        }
        catch (PSyncFailedException psync)
        {
            string errowidowcaption = PropertyEditor.OperationFailed;
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, psync.Message);
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
            string errowidowcaption = string.Empty;
            string erromessage = string.Empty;

            if (e.Message.Contains("Unable to lock network"))
            {
                errowidowcaption = PropertyEditor.ErrorWindowcaptionPPLock;
                erromessage = PropertyEditor.ErrorPPLockMessage;
            }
            else
            {
                errowidowcaption = PropertyEditor.OperationFailed;
                erromessage = PropertyEditor.Error_DeviceNotReady;
            }
            if (System.Windows.Application.Current.Windows.OfType<MessageDialogWindow>().Any(c => c.Title.Equals(Common.Error, StringComparison.OrdinalIgnoreCase)) is false)
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, erromessage);
            }
        }

        finally
        {
            IsBusy = false;
        }
    }


    private bool secondarysaveisvisible;
    public bool SecondarySaveIsVisible
    {
        get => this.secondarysaveisvisible;
        private set => this.RaiseAndSetIfChanged(ref this.secondarysaveisvisible, value);
    }

    private string secondarysavetext;
    public string SecondarySaveText
    {
        get => this.secondarysavetext;
        private set => this.RaiseAndSetIfChanged(ref this.secondarysavetext, value);
    }

    private bool secondarysaveisenabled;
    public bool SecondarySaveIsEnabled
    {
        get => this.secondarysaveisenabled;
        private set => this.RaiseAndSetIfChanged(ref this.secondarysaveisenabled, value);
    }

    private bool saveisenabled;

    /// <summary>
    /// Whether the shown objects can be saved; follows IsModified.
    /// </summary>
    public bool SaveIsEnabled
    {
        get => this.saveisenabled;
        private set => this.RaiseAndSetIfChanged(ref this.saveisenabled, value);
    }

    private bool secondarysaveisselected;
    public bool SecondarySaveIsSelected
    {
        get => this.secondarysaveisselected;
        set => this.RaiseAndSetIfChanged(ref this.secondarysaveisselected, value);
    }

    private bool secondarysaveisselectedinitialvalue;
    public bool SecondarySaveIsSelectedInitialValue
    {
        get => this.secondarysaveisselectedinitialvalue;
        private set => this.RaiseAndSetIfChanged(ref this.secondarysaveisselectedinitialvalue, value);
    }

    private string devicename;

    public string DeviceName
    {
        get => this.devicename;
        set
        {
            // Every assignment marks the item as modified, even when the value is unchanged,
            // because these flags are set before RaiseAndSetIfChanged compares.
            IsModified = true;
            DeviceNameChanged = true;
            this.RaiseAndSetIfChanged(ref this.devicename, value);
        }
    }

    private string loadedDeviceName;
    public string LoadedDeviceName
    { 
        get => this.loadedDeviceName;
        // Writes the devicename field directly instead of going through DeviceName, so loading a
        // name does not mark it as modified or changed.
        set
        {
            this.loadedDeviceName = value;
            this.RaiseAndSetIfChanged(ref this.devicename, value);
        }
    }

    private IDisposable secondarysavedisposable;

    private bool deviceNameChanged;
    public bool DeviceNameChanged
    {
        get => this.deviceNameChanged;
        set
        {
            this.deviceNameChanged = value;
        }
    }

    private bool isdevicenameeditable;
    public bool IsDeviceNameEditable
    {
        get => this.isdevicenameeditable;
        set
        {
            this.RaiseAndSetIfChanged(ref this.isdevicenameeditable, value);
        }
    }

    /// <summary>
    /// Non-null while an object save is running. ClearObjectsAsync waits on it before clearing.
    /// </summary>
    private TaskCompletionSource isDataObjectSaveInProcess;
}
