/*
 * Backs one editable grid row for a measurement channel on a device, found by network address,
 * application address and the channel's parent device address. The device name, channel name and
 * network state are read-only values that follow the network service's nested caches live. Rename
 * edits go into NewDeviceName and NewChannelName, and the nested FluentValidation validator checks
 * them on each change. They are sent to the network service only when EndEdit runs and the
 * matching validation state is valid. Timeout period and unit code start from the channel's custom
 * properties, and each later change is pushed through a command. Subscriptions are collected in
 * one CompositeDisposable that Dispose releases.
 */
using static Splat.DependencyResolverMixins;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using FluentValidation;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Implements IEditableObject so a grid can drive editing: CancelEdit leaves both edit modes,
    /// EndEdit starts the save, and BeginEdit does nothing.
    /// </summary>
    public class DeviceChannelMeasurementRowModel : BaseDeviceChannelMeasurementRowModel, IEditableObject
    {
        private readonly int networkaddress;

        private readonly int applicationaddress;

        private readonly ISchedulerService schedulerservice;

        private readonly INetworkService networkservice;

        private readonly IProjectService projectservice;

        private bool disposed;

        private readonly ObservableAsPropertyHelper<string> devicenamepropertyhelper;

        private readonly ObservableAsPropertyHelper<string> channelnamepropertyhelper;

        private readonly ObservableAsPropertyHelper<NetworkInterfaceState> networkstatepropertyhelper;

        private readonly ObservableAsPropertyHelper<bool> istimeoutperiodzeropropertyhelper;

        /// <summary>
        /// Target of the DynamicData Bind in the constructor, exposed through DeviceChannels; it
        /// holds the application's devices except address 255.
        /// </summary>
        private ObservableCollectionExtended<DeviceChannel> devicesobservablecollection = new ObservableCollectionExtended<DeviceChannel>();
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        private IObservableCollection<DeviceChannel> devicechannels;

        private bool isdevicenameineditmode;

        private string editabledevicename;

        private bool ischannelnameineditmode;

        private string editablechannelname;

        private bool istimeoutineditmode;

        private int editabletimeoutperiod;

        private bool isunittypeineditmode;

        private string editableunittype;

        /// <summary>
        /// Created in the constructor before the validation subscriptions start, because each of
        /// those subscriptions validates at once with the current value.
        /// </summary>
        private readonly _BaseMeasurementValidator validator;

        /// <summary>
        /// One validation state per property name, created on first request by GetValidationState
        /// and then reused, so NameValidation and ChannelNameValidation are the same objects that
        /// Validate updates.
        /// </summary>
        private readonly Dictionary<string, PropertyValidationState> validationstates = new Dictionary<string, PropertyValidationState>();

        public IObservableCollection<DeviceChannel> DeviceChannels
        {
            get => devicechannels;
            private set => this.RaiseAndSetIfChanged(ref devicechannels, value);
        }

        public override bool IsEditable => false;

        public override string DeviceName
        {
            get => devicenamepropertyhelper.Value;
            // Assignments are ignored: the shown name always comes from the cache, and renames go
            // through NewDeviceName and EndEdit.
            set { }
        }

        public override string ChannelName
        {
            get => channelnamepropertyhelper.Value;
            set { }
        }

        public bool IsDeviceNameInEditMode
        {
            get => isdevicenameineditmode;
            set
            {
                // Every set to true, even when already true, copies the current cached name into
                // NewDeviceName, which in turn triggers validation.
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

        public bool IsChannelNameInEditMode
        {
            get => ischannelnameineditmode;
            set
            {
                // Unlike the device name, the copy happens only on the change from false to true,
                // so setting true again keeps a partly typed channel name.
                if (value && !ischannelnameineditmode)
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

        public bool IsTimeoutPeriodZero => istimeoutperiodzeropropertyhelper.Value;

        public NetworkInterfaceState NetworkState => networkstatepropertyhelper.Value;

        public ReactiveCommand<int, Unit> UpdateTimeout { get; set; }

        public async Task UpdateTimeoutAsync(int timeout)
        {
            // The timeout is sent as its decimal string, so 30 becomes "30".
            await networkservice.EditDeviceChannelTimeoutAsync(networkaddress, applicationaddress, DeviceID, ChannelID, timeout.ToString());
        }

        public ReactiveCommand<string, Unit> UpdateUnitType { get; set; }

        public async Task UpdateUnitTypeAsync(string unitcode)
        {
            await networkservice.EditDeviceChannelUnitTypeAsync(networkaddress, applicationaddress, DeviceID, ChannelID, unitcode);
        }

        /// <summary>
        /// Takes the property name from the lambda body, then validates that property on each value
        /// change. WhenAnyValue also emits the current value on subscribe, so the property is
        /// validated as soon as this runs.
        /// </summary>
        private void EnableValidation<TRet>(System.Linq.Expressions.Expression<Func<DeviceChannelMeasurementRowModel, TRet>> property1)
        {
            var propertyname = ExpressionMixins.GetMemberInfo(property1.Body).Name;
            this.WhenAnyValue(property1)
                .Subscribe(value => Validate(propertyname))
                .DisposeWith(disposables);
        }

        public PropertyValidationState NameValidation { get; }
        public PropertyValidationState ChannelNameValidation { get; }

        public override void Validate(string propertyname)
        {
            // A null name does nothing. Otherwise only that one property's rules run, and its
            // shared state receives the result and the error messages, or the empty list when
            // Errors is null.
            if (propertyname is { })
            {
                var validationresult = validator.Validate(this, strategy => strategy.IncludeProperties(propertyname));
                var state = GetValidationState(propertyname);
                state.IsValid = validationresult.IsValid;
                state.Errors = validationresult.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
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
        /// Leaving edit mode drops NewDeviceName and NewChannelName without sending anything; the
        /// next device edit copies the cached name back in.
        /// </summary>
        public void CancelEdit()
        {
            IsDeviceNameInEditMode = false;
            IsChannelNameInEditMode = false;
        }

        public void EndEdit()
        {
            SaveDeviceData();
        }

        /// <summary>
        /// Runs as async void, so EndEdit returns before the network calls finish; a failure in
        /// either call is logged here and does not reach the caller.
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

                // The device edit mode is cleared only after the rename call has finished or
                // failed. It is also cleared when validation failed, which drops the invalid text.
                IsDeviceNameInEditMode = false;
            }

            if (IsChannelNameInEditMode)
            {
                // The channel edit mode is instead cleared before the await, so the editor closes
                // while the rename is still in progress.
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

        public DeviceChannelMeasurementRowModel(int networkaddr, int applicationaddr, Channel channel, ISchedulerService schedulersvc, IProjectService projectsvc, INetworkService networksvc) : base()
        {
            networkaddress = networkaddr;
            applicationaddress = applicationaddr;
            // Each service falls back to the Splat locator when the caller passes null.
            schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
            networkservice = networksvc ?? Splat.Locator.Current.GetService<INetworkService>();
            projectservice = projectsvc ?? Splat.Locator.Current.GetService<IProjectService>();

            DeviceID = channel.ParentAddress;

            // Device name
            var network = networkservice.ObservableNetworksCache.WatchValue(networkaddress);
            // Each Switch follows the newest cache entry, so replacing the network, application or
            // device in its cache moves these properties to the new entry.
            var deviceadress = network.Select(n => n.ObservableApplicationsCache.WatchValue(applicationaddress)).Switch().Select(a => a.ObservableDeviceChannelsCache.WatchValue(channel.ParentAddress)).Switch();
            devicenamepropertyhelper = deviceadress.Select(g => g.Name).ToProperty(this, o => o.DeviceName).DisposeWith(disposables);
            channelnamepropertyhelper = deviceadress.Select(g => g.ObservableChannelsCache.WatchValue(channel.Address)).Switch().Select(c => c.Name).ToProperty(this, o => o.ChannelName).DisposeWith(disposables);

            ChannelID = channel.Address;

            foreach (var cp in channel.CustomProperties.ObservableCustomPropertiesCache.Items)
            {
                // Only the TimeoutPeriod and UnitCode custom properties are read. An empty timeout
                // becomes 0, a non-numeric one makes int.Parse throw, and an empty unit code
                // becomes "FE". They are set before the subscriptions below, so these are the
                // initial values those subscriptions skip.
                if (cp.Name == "TimeoutPeriod")
                    TimeoutPeriod = string.IsNullOrEmpty(cp.Value) ? 0 : int.Parse(cp.Value);
                if (cp.Name == "UnitCode")
                    UnitCode = string.IsNullOrEmpty(cp.Value) ? "FE" : cp.Value;
            }

            var applications = network.Select(n => n.ObservableApplicationsCache.Connect()).Switch()
                                      .WatchValue(applicationaddress);

            // DeviceChannels refers to this same instance, which the Bind below keeps in step with
            // the application's device cache.
            DeviceChannels = devicesobservablecollection;
            var devicechannelcollection = applications.Select(application => application.ObservableDeviceChannelsCache.Connect()).Switch();
            // filter network device (i.e. device address 255).
            devicechannelcollection.Filter(device => device.Address != 255)
                .Bind(devicesobservablecollection)
                .Subscribe()
                .DisposeWith(disposables);

            UpdateTimeout = ReactiveCommand.CreateFromTask<int>(UpdateTimeoutAsync);
            istimeoutperiodzeropropertyhelper = this.WhenAnyValue(x => x.TimeoutPeriod,
                                                                  timeout => timeout == 0)
                                                .ObserveOn(schedulerservice.Dispatcher)
                                                .ToProperty(this, x => x.IsTimeoutPeriodZero);
            // WhenAnyValue emits the current value on subscribe, and Skip(1) drops it, so only
            // later changes to TimeoutPeriod send a timeout to the network.
            this.WhenAnyValue(x => x.TimeoutPeriod)
                .ObserveOn(schedulerservice.Dispatcher)
                .Skip(1)
                .InvokeCommand(UpdateTimeout);

            UpdateUnitType = ReactiveCommand.CreateFromTask<string>(UpdateUnitTypeAsync);
            // Same pattern for the unit code: the initial value is skipped and each later change
            // is sent.
            this.WhenAnyValue(x => x.UnitCode)
                .ObserveOn(schedulerservice.Dispatcher)
                .Skip(1)
                .InvokeCommand(UpdateUnitType);

            // Both states are fetched before any validation runs, so the public properties hold
            // the same instances that Validate later updates.
            NameValidation = GetValidationState(nameof(NewDeviceName));
            ChannelNameValidation = GetValidationState(nameof(NewChannelName));

            validator = new _BaseMeasurementValidator();
            // Accepts a name equal, after trimming, to the current device name, such as " Kitchen
            // " when the device is "Kitchen". Otherwise, if DeviceChannels holds exactly one
            // device with this row's address, a match on that device's trimmed name also passes.
            // Any other name passes only if the network service reports no device with the
            // untrimmed name.
            validator.IsUniqueDeviceNameFunc = isuniquename =>
            {
                if (!string.IsNullOrEmpty(DeviceName))
                    if (DeviceName == isuniquename?.Trim()) return true;   // nothing to do -- same as before.

                // if the device channel exists for this device, check for an exiting channel with that name. 
                if (DeviceChannels?.SingleOrDefault(i => i.Address == DeviceID) is { })
                {
                    bool exists = DeviceChannels.Any(g => g.Address == DeviceID && g.Name == isuniquename?.Trim());
                    if (exists) return true;
                    return !networkservice.DeviceNameExists(networkaddress, applicationaddress, isuniquename);
                }
                else
                    return !networkservice.DeviceNameExists(networkaddress, applicationaddress, isuniquename);
            };
            // The channel check compares without trimming. Only the exact current channel name
            // passes locally; any other name must be unknown to the network service for this
            // device.
            validator.IsUniqueChannelNameFunc = s =>
            {
                if (!string.IsNullOrEmpty(ChannelName))
                    if (ChannelName == s) return true; // nothing to do -- same as before.
                return !networkservice.ChannelNameExists(networkaddress, applicationaddress, DeviceID, s);
            };

            EnableValidation(v => v.NewDeviceName);
            EnableValidation(v => v.NewChannelName);

            // Raising a change for NameValidation itself lets bindings on the whole object refresh
            // when its IsValid flips.
            this.WhenAnyValue(x => x.NameValidation.IsValid)
                .Subscribe(b =>
                {
                    this.RaisePropertyChanged(nameof(NameValidation));
                });

            // Follows InterfaceState of whichever network entry is current and delivers it on the
            // dispatcher.
            networkstatepropertyhelper = network.Select(n => n.WhenAnyValue(x => x.InterfaceState)).Switch()
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, x => x.NetworkState)
                .DisposeWith(disposables);
        }

        #region Disposable

        /// <summary>
        /// This disposes the validation subscriptions, the Bind subscription and the name and
        /// network state helpers. The guard makes repeated calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                disposables.Dispose();
            }
            // The base class is disposed on both paths, after this class's own subscriptions.
            base.Dispose(disposing);
            disposed = true;
        }

        #endregion
    }

    /// <summary>
    /// Rules run in the order listed. Under FluentValidation's default cascade, each failing rule
    /// adds its message, so one name can report more than one error.
    /// </summary>
    internal class _BaseMeasurementValidator : AbstractValidator<DeviceChannelMeasurementRowModel>
    {
        public Predicate<string> IsUniqueChannelNameFunc;
        public Predicate<string> IsUniqueDeviceNameFunc;

        public _BaseMeasurementValidator()
        {
            // Device name validation
            RuleFor(x => x.NewDeviceName)
                .NotEmpty().WithMessage(Networks.Validation_DeviceNameNotEmpty)
                .Must(BeUniqueDeviceName).WithMessage(Networks.Validation_DeviceNameUnique)
                .MaximumLength(32).WithMessage(Networks.Validation_DeviceNameMaxLength)
                .Must(ValidationPredicates.BeValidCGateParameter).WithMessage(Networks.Validation_DeviceNameAllowedCharacters)
                ;

            // Channel name validation
            RuleFor(x => x.NewChannelName)
                .NotEmpty().WithMessage(Networks.Validation_ChannelNameNotEmpty)
                .Must(BeUniqueChannelName).WithMessage(Networks.Validation_ChannelNameUnique)
                .MaximumLength(32).WithMessage(Networks.Validation_ChannelNameMaxLength)
                .Must(ValidationPredicates.BeValidCGateParameter).WithMessage(Networks.Validation_ChannelNameAllowedCharacters)
                ;
        }

        /// <summary>
        /// A predicate that was never assigned counts as not unique, so the rule fails.
        /// </summary>
        private bool BeUniqueDeviceName(string s)
        {
            return IsUniqueDeviceNameFunc?.Invoke(s) ?? false;
        }

        private bool BeUniqueChannelName(string s)
        {
            return IsUniqueChannelNameFunc?.Invoke(s) ?? false;
        }
    }
}
