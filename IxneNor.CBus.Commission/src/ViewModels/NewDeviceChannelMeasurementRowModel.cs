/*
 * Backs one row for adding a measurement device and channel. It picks the first free device
 * address on the given network and application, names the device and channel from format strings,
 * and keeps the channel choices in step with the chosen device. Reactive subscriptions turn each
 * DeviceID change into a name update and a refresh, on the dispatcher, of DeviceExists, the
 * channel addresses and ChannelID. The nested validator reads live service state through
 * predicates the constructor assigns. Validate stores each property's result in a cached
 * PropertyValidationState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using DynamicData;
using DynamicData.Binding;

using FluentValidation;
using FluentValidation.Results;

using ReactiveUI;

using Splat;

using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public class NewDeviceChannelMeasurementRowModel : BaseDeviceChannelMeasurementRowModel
{
    #region Fields
    private readonly string nameformat;
    private readonly string format;
    private readonly int networkaddress;
    private readonly int applicationaddress;

    private IObservableCollection<DeviceChannel>? devicechannels;
    private readonly ObservableCollectionExtended<DeviceChannel> devicesobservablecollection = new();

    /// <summary>
    /// Holds one state per property name, created lazily by GetValidationState. The exposed
    /// validation properties and Validate therefore update the same instance.
    /// </summary>
    private readonly Dictionary<string, PropertyValidationState> validationstates = new();
    private readonly _ErrorValidator validator;
    private readonly CompositeDisposable disposables = new();
    private bool disposed;
    private bool deviceexists;
    private IEnumerable<int>? availablechannels;
    private readonly ISchedulerService schedulerservice;
    private readonly INetworkService networkservice;
    private string? devicename;
    private string? channelname;
    #endregion Fields

    #region Constructors
    /// <summary>
    /// A null scheduler or network service falls back to the one registered with the Splat locator.
    /// </summary>
    public NewDeviceChannelMeasurementRowModel(int networkaddr, int applicationaddr, string devicenameformat, string channelnameformat, ISchedulerService schedulersvc, INetworkService networksvc)
    {
        networkaddress = networkaddr;
        applicationaddress = applicationaddr;
        schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
        networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();

        // Follows the network at networkaddress, switches to its application cache so a replaced
        // network is picked up, then watches the application at applicationaddress.
        var application = networkservice.ObservableNetworksCache.WatchValue(networkaddress)
                                        .Select(n => n.ObservableApplicationsCache.Connect()).Switch()
                                        .WatchValue(applicationaddress);

        DeviceChannels = devicesobservablecollection;
        // Mirrors the current application's device channels into devicesobservablecollection,
        // leaving out address 255. The subscription lives until Dispose.
        application.Select(application => application.ObservableDeviceChannelsCache.Connect()).Switch()
                   .Filter(device => device.Address != 255)
                   .Bind(devicesobservablecollection)
                   .Subscribe()
                   .DisposeWith(disposables);

        // Range(0, 255) yields 0 through 254, the same range the validator allows.
        AvailableDeviceAddresses = Enumerable.Range(0, 255);
        // Picks the lowest address with no device. If all 255 are taken, FirstOrDefault returns 0,
        // which is an occupied address.
        DeviceID = AvailableDeviceAddresses.FirstOrDefault(x => networkservice.LookupDevice(networkaddress, applicationaddress, x) == null);
        AvailableChannelAddresses = networkservice.GetAvailableChannelAddresses(networkaddress, applicationaddress, DeviceID);
        // If no channel address is available, this falls back to 0.
        ChannelID = AvailableChannelAddresses.FirstOrDefault();
        nameformat = devicenameformat;
        format = channelnameformat;
        // For example, a format of "DEV{0}" with DeviceID 3 gives "DEV3".
        DeviceName = string.Format(nameformat, DeviceID);
        ChannelName = string.Format(format, ChannelID);
        // Both Variance objects must exist before the subscriptions below. WhenAnyValue emits the
        // current value at once, and those handlers read them.
        NameText = new Variance<string>(DeviceName);
        ChannelNameText = new Variance<string>(ChannelName);
        UnitCode = "FE";
        // Until the predicates below are assigned, the validator's uniqueness and availability
        // rules fail.
        validator = new _ErrorValidator();

        this.WhenAnyValue(x => x.DeviceID)
            .Subscribe(UpdateNameWithAddress)
            .DisposeWith(disposables);
        this.WhenAnyValue(x => x.DeviceName)
            .Subscribe(x => NameText.Current = x)
            .DisposeWith(disposables);
        this.WhenAnyValue(x => x.ChannelID)
            .Subscribe(UpdateChannelNameWithAddress)
            .DisposeWith(disposables);
        this.WhenAnyValue(x => x.ChannelName)
            .Subscribe(x => ChannelNameText.Current = x)
            .DisposeWith(disposables);
        // The refresh is marshalled to the dispatcher, so DeviceExists and the channel list
        // reflect the initial DeviceID only after the dispatcher runs it.
        this.WhenAnyValue(x => x.DeviceID)
            .ObserveOn(schedulerservice.Dispatcher)
            .Subscribe(a => RefreshChannelsData(a))
            .DisposeWith(disposables);

        // These fetch or create the states that later Validate calls update.
        AddressValidation = GetValidationState(nameof(DeviceID));
        NameValidation = GetValidationState(nameof(DeviceName));
        ChannelAddressValidation = GetValidationState(nameof(ChannelID));
        ChannelNameValidation = GetValidationState(nameof(ChannelName));

        // If no listed channel sits at DeviceID, the name must not already exist in the service.
        // If a device is there, its own name (the candidate is trimmed before comparing) is also
        // accepted. For example, with device 5 named "Lamp", entering "Lamp" passes even though
        // the service knows it.
        validator.IsUniqueDeviceNameFunc = isuniquename =>
        {
            var device = DeviceChannels?.SingleOrDefault(i => i.Address == DeviceID);
            return device is null
                ? networkservice.DeviceNameExists(networkaddress, applicationaddress, isuniquename) is false
                : DeviceChannels.Any(g => g.Address == DeviceID && g.Name == isuniquename?.Trim()) || networkservice.DeviceNameExists(networkaddress, applicationaddress, isuniquename) is false;
        };
        // While the device does not exist yet, every channel name and channel address passes these
        // two checks.
        validator.IsUniqueChannelNameFunc = s => !DeviceExists || networkservice.ChannelNameExists(networkaddress, applicationaddress, DeviceID, s) is false;
        validator.IsAvailableChannelAddressFunc = n => !DeviceExists || networkservice.GetAvailableChannelAddresses(networkaddress, applicationaddress, DeviceID).Contains(n);

        // Runs on the dispatcher for each DeviceID value. It decides whether the device exists and
        // which channel addresses can be offered.
        void RefreshChannelsData(int deviceid)
        {
            DeviceExists = networkservice.LookupDevice(networkaddress, applicationaddress, deviceid) != null;
            // A new device has no channels, so all addresses 0 through 254 are offered.
            AvailableChannelAddresses = DeviceExists
                ? networkservice.GetAvailableChannelAddresses(networkaddress, applicationaddress, deviceid)
                : Enumerable.Range(0, 255);
            // Resetting ChannelID also fires UpdateChannelNameWithAddress through its
            // subscription.
            ChannelID = AvailableChannelAddresses.FirstOrDefault();
        }
    }
    #endregion Constructors

    #region Properties
    public IObservableCollection<DeviceChannel>? DeviceChannels { get => devicechannels; private set => this.RaiseAndSetIfChanged(ref devicechannels, value); }
    public bool DeviceExists { get => deviceexists; private set => this.RaiseAndSetIfChanged(ref deviceexists, value); }
    public override string? DeviceName { get => devicename; set => this.RaiseAndSetIfChanged(ref devicename, value); }
    public Variance<string?> NameText { get; set; }
    public Variance<string?> ChannelNameText { get; set; }
    public IEnumerable<int> AvailableDeviceAddresses { get; }
    /// <summary>
    /// Replaced, not mutated, on each refresh, so bindings see a change notification.
    /// </summary>
    public IEnumerable<int> AvailableChannelAddresses { get => availablechannels; private set => this.RaiseAndSetIfChanged(ref availablechannels, value); }
    public PropertyValidationState AddressValidation { get; }
    public PropertyValidationState NameValidation { get; }
    public PropertyValidationState ChannelAddressValidation { get; }
    public PropertyValidationState ChannelNameValidation { get; }
    #endregion Properties

    #region Methods
    public override string? ChannelName { get => channelname; set => this.RaiseAndSetIfChanged(ref channelname, value); }
    /// <summary>
    /// Runs on every DeviceID change. An existing device always supplies its stored name. Otherwise
    /// the name is regenerated from the format unless the user has edited it.
    /// </summary>
    private void UpdateNameWithAddress(int address)
    {
        var name = networkservice.LookupDevice(networkaddress, applicationaddress, address);
        if (name is not null)
        {
            // The chained assignment sets NameText.Original first and then DeviceName. The
            // DeviceName subscription then copies the value into NameText.Current.
            DeviceName = NameText.Original = name.Name;
            return;
        }

        // Skipping this when modified keeps a name the user typed while they move between free
        // addresses.
        if (NameText.IsModified is false)
        {
            DeviceName = NameText.Original = string.Format(nameformat, address);
        }
    }
    private void UpdateChannelNameWithAddress(int address)
    {
        if (ChannelNameText.IsModified is false)
        {
            // A channel name the user has edited is left alone. Otherwise the name follows the new
            // address, e.g. format "CH{0}" with address 2 gives "CH2".
            ChannelNameText.Original = ChannelName = string.Format(format, address);
        }
    }
    /// <summary>
    /// Runs only the rules for the named property and writes the outcome into that property's
    /// cached state. A null name does nothing.
    /// </summary>
    public override void Validate(string propertyname)
    {
        if (propertyname is not null)
        {
            var result = validator.Validate(this, strategy => strategy.IncludeProperties(propertyname));
            var validationstate = GetValidationState(propertyname);
            validationstate.IsValid = result.IsValid;
            // If Errors is null, the state gets PropertyValidationState.Empty rather than null.
            validationstate.Errors = result.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
        }
    }
    private void EnableValidation<TRet>(Expression<Func<NewDeviceChannelMeasurementRowModel, TRet>> property1)
    {
        // The member name from the expression body, e.g. x => x.DeviceName gives "DeviceName",
        // matches the key used by GetValidationState.
        var propertyname = property1.Body.GetMemberInfo().Name;
        // Validate then runs on the current value and on every later change, until Dispose.
        this.WhenAnyValue(property1)
            .Subscribe(value => Validate(propertyname))
            .DisposeWith(disposables);
    }
    private PropertyValidationState GetValidationState(string propertyname)
    {
        if (validationstates.ContainsKey(propertyname) is false)
        {
            // Each state is bound to the dispatcher scheduler and reused for every later lookup of
            // the same name.
            validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerservice.Dispatcher);
        }
        return validationstates[propertyname];
    }

    /// <summary>
    /// Repeated calls return early. Subscriptions are released only when disposing is true, and the
    /// base class is disposed either way.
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
    #endregion Methods

    #region Classes
    /// <summary>
    /// Rules that depend on live network data delegate to the predicate fields, which the row model
    /// fills in.
    /// </summary>
    private class _ErrorValidator : AbstractValidator<NewDeviceChannelMeasurementRowModel>
    {
        public Predicate<string>? IsUniqueDeviceNameFunc;
        public Predicate<string>? IsUniqueChannelNameFunc;
        public Predicate<int>? IsAvailableChannelAddressFunc;

        public _ErrorValidator()
        {
            // Device and channel names share the same chain: not empty, unique, at most 32
            // characters, and allowed characters only.
            RuleFor(x => x.DeviceName).NotEmpty().WithMessage(Networks.Validation_NotEmpty)
                                      .Must(BeUniqueDeviceName).WithMessage(Networks.Validation_Unique)
                                      .MaximumLength(32).WithMessage(Networks.Validation_MaxLength)
                                      .Must(ValidationPredicates.BeValidCGateParameter).WithMessage(Networks.Validation_AllowedCharacters);
            RuleFor(x => x.ChannelName).NotEmpty().WithMessage(Networks.Validation_NotEmpty)
                                       .Must(BeUniqueChannelName).WithMessage(Networks.Validation_Unique)
                                       .MaximumLength(32).WithMessage(Networks.Validation_MaxLength)
                                       .Must(ValidationPredicates.BeValidCGateParameter).WithMessage(Networks.Validation_AllowedCharacters);
            RuleFor(x => x.DeviceID).InclusiveBetween(0, 254).WithMessage(Networks.Validation_AddressInRange);
            // ChannelID must be in 0 through 254 and also pass the availability predicate.
            RuleFor(x => x.ChannelID).InclusiveBetween(0, 254).WithMessage(Networks.Validation_AddressInRange).Must(BeAvailableChannelAddress).WithMessage(Networks.Validation_AvailableAddress);
        }

        private bool BeAvailableChannelAddress(int s)
        {
            // A predicate that has not been assigned yields false, so the rule fails rather than
            // passes.
            return IsAvailableChannelAddressFunc?.Invoke(s) ?? false;
        }

        private bool BeUniqueDeviceName(string s)
        {
            return IsUniqueDeviceNameFunc?.Invoke(s) ?? false;
        }

        private bool BeUniqueChannelName(string s)
        {
            return IsUniqueChannelNameFunc?.Invoke(s) ?? false;
        }
    }
    #endregion Classes
}
