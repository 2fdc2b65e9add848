/*
 * A row view model for one channel's error entry. It follows the network cache from network to
 * application to device channel by address and exposes the device name, channel name, error device
 * type and network interface state as observable-backed properties. Device and channel names are
 * edited inline through IEditableObject: entering edit mode copies the current name into an
 * editable field, every change to that field is validated against uniqueness checks in the network
 * service, and EndEdit sends valid renames. The ACK and Clear commands send error report messages
 * and are enabled only while the network is open, no name is being edited and the severity
 * qualifies.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Splat;
using System.ComponentModel;
using System.Collections.Generic;

namespace IxneNor.CBus.Commission.ViewModels;

public class DeviceChannelErrorRowModel : BaseDeviceChannelErrorRowModel, IEditableObject
{
    /// <summary>
    /// These addresses locate this row's network and application in the cache and are passed to
    /// every network service call.
    /// </summary>
    private readonly int networkaddress;
    private readonly int applicationaddress;
    private readonly CompositeDisposable disposables = new();
    private readonly ISchedulerService schedulerservice;
    private readonly INetworkService networkservice;
    private readonly IProjectService projectservice;
    private bool disposed;

    private readonly ObservableAsPropertyHelper<int> devicetypeintpropertyhelper;
    private readonly ObservableAsPropertyHelper<string> devicetypepropertyhelper;

    private readonly ObservableAsPropertyHelper<string> devicenamepropertyhelper;
    private readonly ObservableAsPropertyHelper<string> channelnamepropertyhelper;
    private readonly ObservableAsPropertyHelper<NetworkInterfaceState> networkstatepropertyhelper;

    /// <summary>
    /// Holds one PropertyValidationState per property name, created on first request, so the
    /// UI-bound properties and Validate share the same instance.
    /// </summary>
    private readonly Dictionary<string, PropertyValidationState> validationstates = new();

    private bool isdevicenameineditmode;
    private string editabledevicename;
    /// <summary>
    /// Bound to the application's device channels except address 255 and exposed as DeviceChannels,
    /// which the device-name uniqueness check searches.
    /// </summary>
    private ObservableCollectionExtended<DeviceChannel> devicesobservablecollection = new();
    private IObservableCollection<DeviceChannel> devicechannels;
    private bool ischannelnameineditmode;
    private string editablechannelname;
    private readonly _BaseErrorValidator validator;

    public DeviceChannelErrorRowModel(int networkaddr, int applicationaddr, Channel channel, ISchedulerService schedulersvc, IProjectService projectsvc, INetworkService networksvc)
    {
        networkaddress = networkaddr;
        applicationaddress = applicationaddr;
        // A null service argument falls back to the instance registered with Splat's Locator.
        schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
        networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
        projectservice = projectsvc ?? Locator.Current.GetService<IProjectService>();
        DeviceID = channel.ParentAddress;

        // Each Switch drops the previous inner stream, so the chain always follows the latest
        // network, then application, then device channel for these addresses.
        IObservable<Network> networkobservable = networkservice.ObservableNetworksCache.WatchValue(networkaddress);
        IObservable<DeviceChannel> devicechannelobservable = networkobservable
            .Select(n => n.ObservableApplicationsCache.WatchValue(applicationaddress)).Switch()
            .Select(a => a.ObservableDeviceChannelsCache.WatchValue(channel.ParentAddress)).Switch();

        devicenamepropertyhelper = devicechannelobservable
            .Select(g => g.Name)
            .ToProperty(this, o => o.DeviceName)
            .DisposeWith(disposables);

        // Null custom properties, a missing "ErrorDeviceType" entry or an empty value emit
        // nothing, so ErrorDeviceType keeps its last parsed value.
        devicetypeintpropertyhelper = devicechannelobservable
            .Select(g => g.CustomProperties)
            .WhereNotNull()
            .Select(customs => customs.ObservableCustomPropertiesCache.WatchValue("ErrorDeviceType")).Switch()
            .WhereNotNull()
            .Where(x => !string.IsNullOrEmpty(x.Value))
            .Select(x => int.Parse(x.Value))
            .ToProperty(this, o => o.ErrorDeviceType)
            .DisposeWith(disposables);

        // Recomputed each time ErrorDeviceType changes.
        devicetypepropertyhelper = this.WhenAnyValue(x => x.ErrorDeviceType)
            .Select(x => CBusUtilities.GetDeviceTypeString(x))
            .ToProperty(this, o => o.ErrorDeviceTypeString);

        channelnamepropertyhelper = devicechannelobservable
            .Select(g => g.ObservableChannelsCache.WatchValue(channel.Address)).Switch()
            .Select(c => c.Name)
            .ToProperty(this, o => o.ChannelName)
            .DisposeWith(disposables);

        ChannelID = channel.Address;

        // The application is watched again through the applications change set so its device
        // channel changes can be bound into the collection below.
        IObservable<Application> applicationobservable = networkobservable
            .Select(n => n.ObservableApplicationsCache.Connect()).Switch()
            .WatchValue(applicationaddress);

        DeviceChannels = devicesobservablecollection;

        IObservable<IChangeSet<DeviceChannel, int>> devicechanges = applicationobservable
            .Select(app => app.ObservableDeviceChannelsCache.Connect()).Switch();

        devicechanges
            .Filter(device => device.Address != 255)
            .Bind(devicesobservablecollection)
            .Subscribe()
            .DisposeWith(disposables);

        // Created before the validator runs so that Validate later finds and updates these same
        // instances through GetValidationState.
        NameValidation = GetValidationState(nameof(NewDeviceName));
        ChannelNameValidation = GetValidationState(nameof(NewChannelName));

        validator = new _BaseErrorValidator();
        // Keeping the current name is always accepted. For example, with DeviceName "Hall" and
        // input " Hall ", the trimmed input matches and the rule passes. Otherwise the network
        // service is asked, with the untrimmed input, whether the name already exists in this
        // application.
        validator.IsUniqueDeviceNameFunc = isuniquename =>
        {
            if (!string.IsNullOrEmpty(DeviceName) && DeviceName == isuniquename?.Trim())
            {
                return true;
            }

            DeviceChannel current = DeviceChannels?.SingleOrDefault(i => i.Address == DeviceID);
            if (current != null)
            {
                bool unchanged = DeviceChannels.Any(g => g.Address == DeviceID && g.Name == isuniquename?.Trim());
                if (unchanged)
                {
                    return true;
                }
                return !networkservice.DeviceNameExists(networkaddress, applicationaddress, isuniquename);
            }
            return !networkservice.DeviceNameExists(networkaddress, applicationaddress, isuniquename);
        };
        // Channel names are compared without trimming, and the existence check is scoped to this
        // row's device.
        validator.IsUniqueChannelNameFunc = s =>
        {
            if (!string.IsNullOrEmpty(ChannelName) && ChannelName == s)
            {
                return true;
            }
            return !networkservice.ChannelNameExists(networkaddress, applicationaddress, DeviceID, s);
        };

        // WhenAnyValue emits the current value on subscribe, so each property is validated once
        // here and again on every change.
        EnableValidation(v => v.NewDeviceName);
        EnableValidation(v => v.NewChannelName);

        // Re-raises NameValidation so bindings on the object refresh when only its IsValid
        // changes.
        this.WhenAnyValue(x => x.NameValidation.IsValid)
            .Subscribe(b => this.RaisePropertyChanged(nameof(NameValidation)));

        // Observed on the dispatcher so NetworkState change notifications, which drive both
        // commands' enabled state, arrive on the UI thread.
        networkstatepropertyhelper = networkobservable
            .Select(n => n.WhenAnyValue(x => x.InterfaceState)).Switch()
            .ObserveOn(schedulerservice.Dispatcher)
            .ToProperty(this, x => x.NetworkState)
            .DisposeWith(disposables);

        // Example: open network, non-empty error code, not acknowledged, no name in edit,
        // MostRecent true and severity 2 gives true. Severity 0 or 1, or both MostRecent and
        // MostSevere false, gives false.
        IObservable<bool> canacknowledge = this.WhenAnyValue(
            x => x.IsDeviceNameInEditMode,
            x => x.IsChannelNameInEditMode,
            x => x.IsAcknowledged,
            x => x.NetworkState,
            x => x.ErrorCode,
            x => x.MostRecent,
            x => x.MostSevere,
            x => x.Severity,
            (deviceisinedit, channelisinedit, isacknowledged, networkstatus, errorcode, mostrecent, mostsevere, severity) =>
                !(deviceisinedit || channelisinedit)
                && !isacknowledged
                && networkstatus == NetworkInterfaceState.OPEN
                && !string.IsNullOrEmpty(errorcode)
                && (mostrecent || mostsevere)
                && severity != 0
                && severity != 1);

        // The same as canacknowledge but without the acknowledged, most-recent and most-severe
        // conditions, so an already acknowledged error can still be cleared.
        IObservable<bool> canclear = this.WhenAnyValue(
            x => x.IsDeviceNameInEditMode,
            x => x.IsChannelNameInEditMode,
            x => x.NetworkState,
            x => x.ErrorCode,
            x => x.Severity,
            (deviceisinedit, channelisinedit, networkstatus, errorcode, severity) =>
                !(deviceisinedit || channelisinedit)
                && networkstatus == NetworkInterfaceState.OPEN
                && !string.IsNullOrEmpty(errorcode)
                && severity != 0
                && severity != 1);

        ACKCommand = ReactiveCommand.CreateFromTask(ExecuteACKCommand, canacknowledge);
        ClearCommand = ReactiveCommand.CreateFromTask(ExecuteClearCommand, canclear);
    }

    public IObservableCollection<DeviceChannel> DeviceChannels
    {
        get => devicechannels;
        private set => this.RaiseAndSetIfChanged(ref devicechannels, value);
    }

    public override bool IsEditable => false;

    /// <summary>
    /// The setter ignores writes; the value always comes from the cache, and renames go through
    /// NewDeviceName and EndEdit.
    /// </summary>
    public override string DeviceName
    {
        get => devicenamepropertyhelper.Value;
        set { }
    }

    public override int ErrorDeviceType => devicetypeintpropertyhelper.Value;

    public override string ErrorDeviceTypeString => devicetypepropertyhelper.Value;

    public override string ChannelName
    {
        get => channelnamepropertyhelper.Value;
        set { }
    }

    /// <summary>
    /// Entering edit mode seeds NewDeviceName before the flag is raised, so the editor opens with
    /// the current name and that name is validated immediately.
    /// </summary>
    public bool IsDeviceNameInEditMode
    {
        get => isdevicenameineditmode;
        set
        {
            if (value)
            {
                NewDeviceName = DeviceName;
            }
            this.RaiseAndSetIfChanged(ref isdevicenameineditmode, value);
        }
    }

    public string NewDeviceName
    {
        get => editabledevicename;
        set => this.RaiseAndSetIfChanged(ref editabledevicename, value);
    }

    /// <summary>
    /// Entering edit mode seeds NewChannelName from the current channel name before the flag is
    /// raised.
    /// </summary>
    public bool IsChannelNameInEditMode
    {
        get => ischannelnameineditmode;
        set
        {
            if (value)
            {
                NewChannelName = ChannelName;
            }
            this.RaiseAndSetIfChanged(ref ischannelnameineditmode, value);
        }
    }

    public string NewChannelName
    {
        get => editablechannelname;
        set => this.RaiseAndSetIfChanged(ref editablechannelname, value);
    }

    public NetworkInterfaceState NetworkState => networkstatepropertyhelper.Value;

    public ReactiveCommand<Unit, Unit> ACKCommand { get; private set; }

    private async Task ExecuteACKCommand()
    {
        await networkservice.SendErrorReportMessage(Error, ErrorMessageType.ACK);
    }

    public ReactiveCommand<Unit, Unit> ClearCommand { get; private set; }

    private async Task ExecuteClearCommand()
    {
        await networkservice.SendErrorReportMessage(Error, ErrorMessageType.CLEAR);
    }

    /// <summary>
    /// The member name taken from the expression body is the property name the validator is
    /// filtered to in Validate.
    /// </summary>
    private void EnableValidation<TRet>(System.Linq.Expressions.Expression<Func<DeviceChannelErrorRowModel, TRet>> property1)
    {
        string propertyname = property1.Body.GetMemberInfo().Name;
        this.WhenAnyValue(property1)
            .Subscribe(value => Validate(propertyname))
            .DisposeWith(disposables);
    }

    public PropertyValidationState NameValidation { get; }

    public PropertyValidationState ChannelNameValidation { get; }

    /// <summary>
    /// A null name does nothing. Only the rules for the named property run, and the result is
    /// written into that property's shared state, with PropertyValidationState.Empty used when
    /// there is no error list.
    /// </summary>
    public override void Validate(string propertyname)
    {
        if (propertyname != null)
        {
            ValidationResult result = validator
                .Validate(this, strategy => strategy.IncludeProperties(propertyname));
            PropertyValidationState state = GetValidationState(propertyname);
            state.IsValid = result.IsValid;
            state.Errors = result.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
        }
    }

    private PropertyValidationState GetValidationState(string propertyname)
    {
        if (!validationstates.ContainsKey(propertyname))
        {
            validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerservice.Dispatcher);
        }
        return validationstates[propertyname];
    }

    public void BeginEdit()
    {
    }

    /// <summary>
    /// Leaving edit mode discards the typed names, because the next edit reseeds them from the
    /// current values.
    /// </summary>
    public void CancelEdit()
    {
        IsDeviceNameInEditMode = false;
        IsChannelNameInEditMode = false;
    }

    /// <summary>
    /// EndEdit returns without waiting for the renames to finish.
    /// </summary>
    public void EndEdit()
    {
        SaveDeviceData();
    }

    /// <summary>
    /// The device rename is awaited before the channel rename is attempted. An invalid name is not
    /// sent, but edit mode still ends. The device flag is cleared after the rename attempt, while
    /// the channel flag is cleared before it.
    /// </summary>
    private async void SaveDeviceData()
    {
        if (IsDeviceNameInEditMode)
        {
            if (NameValidation.IsValid)
            {
                try
                {
                    await networkservice.EditDeviceNameAsync(networkaddress, applicationaddress, DeviceID, NewDeviceName);
                }
                catch (Exception ex)
                {
                    // A failed rename leaves the name as the network cache reports it.
                    Log.Error(ex, "Failed to rename the device");
                }
            }
            IsDeviceNameInEditMode = false;
        }

        if (IsChannelNameInEditMode)
        {
            IsChannelNameInEditMode = false;
            if (ChannelNameValidation.IsValid)
            {
                try
                {
                    await networkservice.EditDeviceChannelNameAsync(networkaddress, applicationaddress, DeviceID, ChannelID, NewChannelName);
                }
                catch (Exception ex)
                {
                    // A failed rename leaves the name as the network cache reports it.
                    Log.Error(ex, "Failed to rename the channel");
                }
            }
        }
    }

    /// <summary>
    /// The disposed flag turns repeated calls into no-ops, so the disposables and the base class
    /// are disposed only once.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            disposables.Dispose();
        }

        base.Dispose(disposing);
        disposed = true;
    }
}
