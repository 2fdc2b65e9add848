/*
 * A view-model row for adding a device channel error on one network and application. It picks a
 * free device address and channel address, and proposes names from format strings. It tracks edits
 * to the device and channel names against their proposed values. It narrows the error-type options
 * to the selected device category and checks each property with FluentValidation rules. Everything
 * is driven from the constructor through reactive subscriptions: DeviceID changes fan out to
 * names, existence, category and channel addresses. ChannelID changes then fan out to the channel
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using DynamicData;
using DynamicData.Binding;
using FluentValidation;
using FluentValidation.Internal;
using FluentValidation.Results;
using Splat;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Services;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// Subscriptions made in the constructor are collected in one CompositeDisposable and released
/// together in Dispose.
/// </summary>
public class NewDeviceChannelErrorRowModel : BaseDeviceChannelErrorRowModel
{
	/// <summary>
	/// Network and application addresses passed to every network service lookup made by this row.
	/// </summary>
	private readonly int networkaddress;

	private readonly int applicationaddress;

    /// <summary>
    /// Backing field for DeviceChannels; the constructor points it at devicesobservablecollection.
    /// </summary>
    private DynamicData.Binding.IObservableCollection<DeviceChannel> devicechannels;

    private readonly _ErrorValidator validator;

    /// <summary>
    /// Guards Dispose so the subscriptions are released at most once.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// The error-type list given to the constructor, kept so UpdateChannelNameWithAddress can test
    /// whether a channel address falls in a single-address error range.
    /// </summary>
    IEnumerable<EReportErrorTypeInfo> allerrortypes;

    IEnumerable<int> availablechannels;

    private readonly ISchedulerService schedulerservice;

    private readonly INetworkService networkservice;

    private string devicename;

    private string channelname;

    /// <summary>
    /// Composite format for the device name, filled with the device address; format below is the
    /// same for the channel name and channel address.
    /// </summary>
    private string nameformat;

    /// <summary>
    /// Set by RefreshChannelsData whenever DeviceID points at a device already present on the
    /// network.
    /// </summary>
    private bool deviceexists;

    private readonly ObservableAsPropertyHelper<string> devicetypepropertyhelper;

    private readonly ObservableAsPropertyHelper<bool> canenabledevicetyecomboboxpropertyhelper;

    private string format;

    /// <summary>
    /// Receives the application's device channels, minus address 255, bound from the network cache.
    /// </summary>
    private ObservableCollectionExtended<DeviceChannel> devicesobservablecollection = new ObservableCollectionExtended<DeviceChannel>();

    /// <summary>
    /// One validation state per property name, created on first request so the same instance is
    /// reused by the bound properties and by Validate.
    /// </summary>
    private readonly Dictionary<string, PropertyValidationState> validationstates = new();

    private readonly CompositeDisposable disposables = new();

	/// <summary>
	/// Mirrors the device-category list; AvailableComboBoxDeviceTypeOptions holds one combo option
	/// per non-null category built by PopulateDeviceTypes.
	/// </summary>
	public ObservableCollectionExtended<BaseEReportDeviceTypeInfo> AvailableDeviceCategories { get; private set; } = 
	    new ObservableCollectionExtended<BaseEReportDeviceTypeInfo>();
	
	public ObservableCollectionExtended<PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption> AvailableComboBoxDeviceTypeOptions { get; private set; } = 
	    new ObservableCollectionExtended<PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption>();

	/// <summary>
	/// Error types passing the current category filter; AvailableComboBoxErrorTypeOptions holds
	/// their combo options.
	/// </summary>
	public ObservableCollectionExtended<EReportErrorTypeInfo> AvailableErrorTypes { get; private set; } = 
	    new ObservableCollectionExtended<EReportErrorTypeInfo>();

	public ObservableCollectionExtended<PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption> AvailableComboBoxErrorTypeOptions { get; private set; } = 
	    new ObservableCollectionExtended<PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption>();

	public NewDeviceChannelErrorRowModel(
		int networkaddr, 
		int applicationaddr, 
		string devicenameformat, 
		string channelnameformat,
        List<BaseEReportDeviceTypeInfo> availableDeviceCategories,
        List<EReportErrorTypeInfo> allErrorTypes,
        ISchedulerService schedulersvc = null,
		INetworkService networksvc = null)
	{
		networkaddress = networkaddr;
		applicationaddress = applicationaddr;
		// Services fall back to the Splat locator when not passed in, so the constructor needs
		// them registered there.
		schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
		networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
		// Emits the Application at applicationaddress inside the network at networkaddress,
		// re-emitting as either cache changes.
		IObservable<Application> observable = (from networkAndAppCache in networkservice.ObservableNetworksCache.WatchValue(networkaddress)
			from network in networkAndAppCache.ObservableApplicationsCache.Connect((Func<Application, bool>)null, true)
			select network).WatchValue(applicationaddress);
		DeviceChannels = devicesobservablecollection;
		IObservable<IChangeSet<DeviceChannel, int>> observable2;
		observable2 = (from application in observable
		from channels in application.ObservableDeviceChannelsCache.Connect((Func<DeviceChannel, bool>)null, true)
		select channels);
		// Changes of more than 25 items are applied to the bound collection as a single reset
		// rather than item by item.
		DynamicData.ObservableCacheEx.Bind<DeviceChannel, int>(DynamicData.ObservableCacheEx.Filter<DeviceChannel, int>(observable2, (DeviceChannel device) => device.Address != 255, true), (IObservableCollection<DeviceChannel>)devicesobservablecollection, 25).Subscribe().DisposeWith(disposables);
		// Range(0, 255) yields 0 to 254, the same range the DeviceID rule accepts.
		AvailableDeviceAddresses = Enumerable.Range(0, 255);
		// Picks the lowest address with no device; if every address is taken FirstOrDefault yields
		// 0.
		DeviceID = Enumerable.FirstOrDefault(AvailableDeviceAddresses, (int x) => networkservice.LookupDevice(networkaddress, applicationaddress, x) == null);
		// The first Bind receives raw categories and the second receives their combo options, so
		// the two collections stay in the same order.
		availableDeviceCategories.AsObservableChangeSet()
			.ObserveOn(this.schedulerservice.Dispatcher)
			.Bind((IObservableCollection<BaseEReportDeviceTypeInfo>)AvailableDeviceCategories, 25)
			.Transform(PopulateDeviceTypes)
			.WhereNotNull()
			.Bind((IObservableCollection<PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption>)AvailableComboBoxDeviceTypeOptions, 25)
			.Subscribe()
			.DisposeWith(disposables);
		// Set before observable3 is built so the first filter emitted is for category 0.
		ErrorDeviceType = 0;
		IObservable<Func<EReportErrorTypeInfo, bool>> observable3;
		// Maps each ErrorDeviceType to the category with that DeviceType. A category that is not
		// found gives null, and BuildErrorTypesFilter turns null into a pass-all filter.
		observable3 = (from selectedcategory in this.WhenAnyValue((NewDeviceChannelErrorRowModel x) => x.ErrorDeviceType)
		select availableDeviceCategories.FirstOrDefault((BaseEReportDeviceTypeInfo x) => (int)x.DeviceType == selectedcategory) into x
		select BuildErrorTypesFilter(x));
		devicetypepropertyhelper = this.WhenAnyValue((NewDeviceChannelErrorRowModel x) => x.ErrorDeviceType)
			.Select((int x) => CBusUtilities.GetDeviceTypeString(x))
			.ToProperty(this, 
				(NewDeviceChannelErrorRowModel o) => o.ErrorDeviceTypeString,
				false, null);
		// Enabled for a new device, or for an existing device with no stored type; an existing
		// device whose stored type is 3 disables it.
		canenabledevicetyecomboboxpropertyhelper = 
			this.WhenAnyValue(
					(NewDeviceChannelErrorRowModel x) => x.DeviceExists, 
					(NewDeviceChannelErrorRowModel x) => x.ErrorDeviceType, 
					(bool devexists, int errordevtype) => !devexists || (devexists && errordevtype == 0))
			.ToProperty(this, (NewDeviceChannelErrorRowModel o) => (o.CanEnableDeviceTypeComboBox), false, null);
		allerrortypes = allErrorTypes;
		// CalculateDiff makes a new filter add and remove only the error types whose result
		// changed, instead of rebuilding the list.
		allErrorTypes.AsObservableChangeSet()
			.Filter(observable3, ListFilterPolicy.CalculateDiff)
			.ObserveOn(this.schedulerservice.Dispatcher)
			.Bind((IObservableCollection<EReportErrorTypeInfo>)AvailableErrorTypes, 25)
			.Transform(PopulateErrorTypes)
			.WhereNotNull()
			.Bind((IObservableCollection<PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption>)AvailableComboBoxErrorTypeOptions, 25)
			.Subscribe()
			.DisposeWith(disposables);
		// Initial channel addresses for the chosen device; ChannelID takes the first, or 0 if none
		// are returned.
		AvailableChannelAddresses = networkservice.GetAvailableChannelAddresses(networkaddress, applicationaddress, DeviceID);
		ChannelID = Enumerable.FirstOrDefault(AvailableChannelAddresses);
		nameformat = devicenameformat;
		format = channelnameformat;
		DeviceName = string.Format(nameformat, DeviceID);
		ChannelName = string.Format(format, ChannelID);
		// Variance keeps the proposed name as a baseline so later edits can be told apart from
		// generated names.
		NameText = new Variance<string>(DeviceName);
		ChannelNameText = new Variance<string>(ChannelName);
		validator = new _ErrorValidator();
		// WhenAnyValue emits the current value on subscribe, so these handlers also run once
		// during construction with the initial DeviceID and ChannelID.
		this.WhenAnyValue((NewDeviceChannelErrorRowModel x) => x.DeviceID).Subscribe(UpdateNameWithAddress).DisposeWith(disposables);
		this.WhenAnyValue((NewDeviceChannelErrorRowModel x) => x.DeviceName).Subscribe(delegate(string x)
		{
			NameText.Current = x;
		}).DisposeWith(disposables);
		this.WhenAnyValue((NewDeviceChannelErrorRowModel x) => x.ChannelID).Subscribe(UpdateChannelNameWithAddress).DisposeWith(disposables);
		this.WhenAnyValue((NewDeviceChannelErrorRowModel x) => x.ChannelName).Subscribe(delegate(string x)
		{
			ChannelNameText.Current = x;
		}).DisposeWith(disposables);
		// Runs on the dispatcher because it writes DeviceExists, ErrorDeviceType,
		// AvailableChannelAddresses and ChannelID, which drive bound UI and further subscriptions.
		this.WhenAnyValue((NewDeviceChannelErrorRowModel x) => x.DeviceID).ObserveOn(schedulerservice.Dispatcher).Subscribe(delegate(int a)
		{
			RefreshChannelsData(a);
		}).DisposeWith(disposables);
		// Created here so the four public validation properties share the instances that Validate
		// later updates.
		AddressValidation = GetValidationState("DeviceID");
		NameValidation = GetValidationState("DeviceName");
		ChannelAddressValidation = GetValidationState("ChannelID");
		ChannelNameValidation = GetValidationState("ChannelName");
		// Because && binds before ||, a name passes when the device at DeviceID is listed and
		// already has this name, or when no device on the network and application uses it. Either
		// case lets an existing device keep its own name.
		validator.IsUniqueDeviceNameFunc =  new Predicate<string>( delegate(string isuniquename)
		{
            IObservableCollection<DeviceChannel> observableCollection = DeviceChannels;
			DeviceChannel deviceChannel = observableCollection?.SingleOrDefault((DeviceChannel i) => i.Address == DeviceID);
			return (deviceChannel != null) 
			       && DeviceChannels.Any((DeviceChannel g) => (g.Address == DeviceID) && (g.Name == isuniquename)) 
			       || !this.networkservice.DeviceNameExists(networkaddress, applicationaddress, isuniquename);
		});
		// Channel-name clashes are only checked for an existing device; a new device has no
		// channels to clash with.
		validator.IsUniqueChannelNameFunc = new Predicate<string>( delegate(string s)
		{
			return (!DeviceExists || !(networkservice.ChannelNameExists(networkaddress, applicationaddress, DeviceID, s)));
		});
		// A new device accepts any channel address here; the range rule still limits it to 0 to
		// 256.
		validator.IsAvailableChannelAddressFunc = new Predicate<int>( delegate(int n)
		{
			return !DeviceExists || Enumerable.Contains(networkservice.GetAvailableChannelAddresses(networkaddress, applicationaddress, DeviceID), n);
		});
	}

	/// <summary>
	/// Re-reads state for the chosen device address. It sets existence, restores the stored
	/// category from the ErrorDeviceType custom property, and resets the channel address list and
	/// ChannelID.
	/// </summary>
	private void RefreshChannelsData(int deviceid)
	{
		DeviceChannel a = this.networkservice.LookupDevice(networkaddress, applicationaddress, deviceid);
		this.DeviceExists = a != null;
		if (this.DeviceExists)
		{
			IEnumerable<CustomProperty> customProperties = a.CustomProperties?.ObservableCustomPropertiesCache?.Items;
			// The stored value is text; Convert.ToInt32 throws FormatException if it is not a
			// whole number.
			string value = customProperties?.FirstOrDefault((CustomProperty x) => x.Name == "ErrorDeviceType")?.Value;
			if (customProperties != null && !string.IsNullOrEmpty(value))
			{
				ErrorDeviceType = Convert.ToInt32(value);
			}
			else
			{
				ErrorDeviceType = 0;
			}
		}
		else
		{
			ErrorDeviceType = 0;
		}
		// A new device offers all 256 channel addresses, 0 to 255; an existing one offers only
		// what the service reports as free.
		AvailableChannelAddresses = DeviceExists ? networkservice.GetAvailableChannelAddresses(networkaddress, applicationaddress, deviceid) : Enumerable.Range(0, 256);
		// Changing ChannelID here triggers UpdateChannelNameWithAddress through the subscription
		// set up in the constructor.
		ChannelID = Enumerable.FirstOrDefault(AvailableChannelAddresses);
	}

	public IObservableCollection<DeviceChannel> DeviceChannels
	{
		get => devicechannels;
		private set => this.RaiseAndSetIfChanged(ref devicechannels, value, "DeviceChannels");
	}

	public bool DeviceExists
	{
		get => deviceexists;
		private set => this.RaiseAndSetIfChanged(ref deviceexists, value, "DeviceExists");
	}

	/// <summary>
	/// True when no device exists at DeviceID, or when the device exists and ErrorDeviceType is 0.
	/// </summary>
	public bool CanEnableDeviceTypeComboBox => this.canenabledevicetyecomboboxpropertyhelper.Value;

	public override string ErrorDeviceTypeString => devicetypepropertyhelper.Value;

	public override string DeviceName
	{
		get => devicename;
		set => this.RaiseAndSetIfChanged(ref devicename, value, "DeviceName");
	}

	public Variance<string> NameText { get; set; }

	public Variance<string> ChannelNameText { get; set; }

	public IEnumerable<int> AvailableDeviceAddresses { get; }

	public IEnumerable<int> AvailableChannelAddresses
	{
		get => availablechannels;
		private set
		{
			this.RaiseAndSetIfChanged(ref availablechannels, value, "AvailableChannelAddresses");
		}
	}

	public PropertyValidationState AddressValidation { get; }

	public PropertyValidationState NameValidation { get; }

	public PropertyValidationState ChannelAddressValidation { get; }

	public PropertyValidationState ChannelNameValidation { get; }

	public override string ChannelName
	{
		get => channelname;
		set => this.RaiseAndSetIfChanged(ref channelname, value, "ChannelName");
	}

	/// <summary>
	/// An existing device always supplies its own name, replacing any edit. Otherwise a name is
	/// generated only while the user has not edited it; with a format of "Dev{0}" and address 12 it
	/// becomes "Dev12". In both branches Original is set to the new name.
	/// </summary>
	private void UpdateNameWithAddress(int address)
	{
		DeviceChannel deviceChannel = this.networkservice.LookupDevice(networkaddress, applicationaddress, address);
		string current;
		if (deviceChannel != null)
		{
			Variance<string> variance = NameText;
			// Setting DeviceName also pushes the value into NameText.Current through the
			// constructor subscription, before Original is updated here.
			DeviceName = (current = deviceChannel.Name);
			variance.Original = current;
		}
		else if (!this.NameText.IsModified)
		{
            Variance<string> variance = NameText;
			DeviceName = (current = string.Format(nameformat, address));
			variance.Original = current;
		}
	}

	/// <summary>
	/// If any single-address error type covers the address, the channel name is forced to that
	/// name, even over user edits. Otherwise it follows the same rule as the device name.
	/// </summary>
	private void UpdateChannelNameWithAddress(int address)
	{
		string current;
		// IsSingleAddress is nullable and .Value throws InvalidOperationException when it has no
		// value.
		if (this.allerrortypes.Any((EReportErrorTypeInfo er) => er.IsSingleAddress.Value && er.IsWithRange(address)))
		{
			Variance<string> variance = ChannelNameText;
			ChannelName = (current = GetErrorTypeString(address));
			variance.Original = current;
		}
		else if (!this.ChannelNameText.IsModified)
		{
			Variance<string> variance = this.ChannelNameText;
			ChannelName = (current = string.Format(format, address));
			variance.Original = current;
		}
	}

	/// <summary>
	/// With no category every error type passes. A category with an empty ErrorTypeIds list also
	/// passes every type. Otherwise only the listed error type ids pass.
	/// </summary>
	internal static Func<EReportErrorTypeInfo, bool> BuildErrorTypesFilter(BaseEReportDeviceTypeInfo deviceType)
	{
		if (deviceType == null)
		{
			return (EReportErrorTypeInfo d) => true;
		}
		return (EReportErrorTypeInfo d) => 
			((!deviceType.ErrorTypeIds.Any()) 
			|| (deviceType.ErrorTypeIds.Any((int x) => x == (int)d.ErrorType)));
	}

	/// <summary>
	/// Returning null lets the WhereNotNull step in the constructor drop the entry instead of
	/// binding it.
	/// </summary>
	internal static PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption PopulateDeviceTypes(BaseEReportDeviceTypeInfo info)
	{
		if (info == null)
		{
			return null;
		}
		string text = CBusUtilities.GetDeviceTypeString((int)info.DeviceType);
		return new PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption(text, (int)info.DeviceType);
	}

	internal static PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption PopulateErrorTypes(EReportErrorTypeInfo info)
	{
		if (info == null)
		{
			return null;
		}
		string errorTypeString = BaseDeviceChannelErrorRowModel.GetErrorTypeString((int)info.ErrorType);
		return new PropertyEditor.Model.BaseMemberComboVM.ComboBoxOption(errorTypeString, (int)info.ErrorType);
	}

	/// <summary>
	/// Runs only the rules for the named property and writes the outcome into that property's
	/// shared validation state; a null name does nothing.
	/// </summary>
	public override void Validate(string propertyname)
	{
		if (propertyname != null)
		{
			ValidationResult validationResult = validator.Validate(this, (ValidationStrategy<NewDeviceChannelErrorRowModel> strategy) => strategy.IncludeProperties(propertyname));
			PropertyValidationState validationState = GetValidationState(propertyname);
			validationState.IsValid = validationResult.IsValid;
			IList<ValidationFailure> errors = validationResult.Errors;
			IEnumerable<string> errormessages = errors?.Select((ValidationFailure f) => f.ErrorMessage);
			// A null error list is replaced by PropertyValidationState.Empty so the bound state
			// never holds null errors.
			validationState.Errors = errormessages ?? PropertyValidationState.Empty;
		}
	}

	/// <summary>
	/// Resolves the member name from the expression body and re-runs Validate for it on every value
	/// change, including the initial one emitted on subscribe.
	/// </summary>
	private void EnableValidation<TRet>(Expression<Func<NewDeviceChannelErrorRowModel, TRet>> property1)
	{
        string propertyname = ExpressionMixins.GetMemberInfo(property1.Body).Name;
		this.WhenAnyValue(property1).Subscribe(delegate(TRet value)
		{
			Validate(propertyname);
		}).DisposeWith(disposables);
	}

	private PropertyValidationState GetValidationState(string propertyname)
	{
		if (!validationstates.ContainsKey(propertyname))
		{
			validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerservice.Dispatcher);
		}
		return validationstates[propertyname];
	}

	/// <summary>
	/// Releases the subscriptions only when called from Dispose rather than a finalizer, then lets
	/// the base class clean up before marking this instance disposed.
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

	/// <summary>
	/// The predicate fields are filled in by the owning row after construction. Until then, each Be
	/// method that reads them returns false, so the uniqueness and availability rules fail.
	/// </summary>
	private class _ErrorValidator : AbstractValidator<NewDeviceChannelErrorRowModel>
	{
        public Predicate<int> IsAvailableChannelAddressFunc = null;

        public Predicate<string> IsUniqueChannelNameFunc = null;

        public Predicate<string> IsUniqueDeviceNameFunc = null;

        public _ErrorValidator()
		{
			// DeviceName must be non-empty, unique, at most 32 characters and a valid C-Gate
			// parameter, each check with its own message.
			DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, string>(DefaultValidatorExtensions.Must<NewDeviceChannelErrorRowModel, string>(DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, string>(DefaultValidatorExtensions.MaximumLength<NewDeviceChannelErrorRowModel>(DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, string>(DefaultValidatorExtensions.Must<NewDeviceChannelErrorRowModel, string>(DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, string>(DefaultValidatorExtensions.NotEmpty<NewDeviceChannelErrorRowModel, string>(base.RuleFor<string>((NewDeviceChannelErrorRowModel x) => x.DeviceName)), Networks.Validation_NotEmpty), new Func<string, bool>(BeUniqueDeviceName)), Networks.Validation_Unique), 32), Networks.Validation_MaxLength), new Func<string, bool>(ValidationPredicates.BeValidCGateParameter)), Networks.Validation_AllowedCharacters);
			// The reserved-name check applies only when the name already passes the other
			// ChannelName checks, so its message is not stacked on theirs.
			DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, string>(DefaultValidatorOptions.When<NewDeviceChannelErrorRowModel, string>(DefaultValidatorExtensions.Must<NewDeviceChannelErrorRowModel, string>(base.RuleFor<string>((NewDeviceChannelErrorRowModel x) => x.ChannelName), new Func<NewDeviceChannelErrorRowModel, string, bool>(BeValidChannelName)), (NewDeviceChannelErrorRowModel x) => ((!string.IsNullOrEmpty(x.ChannelName)) && BeUniqueChannelName(x.ChannelName) && x.ChannelName.Length <= 32 && (ValidationPredicates.BeValidCGateParameter(x.ChannelName))), ApplyConditionTo.CurrentValidator), Networks.Validation_ReservedNameChannel);
			DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, string>(DefaultValidatorExtensions.Must<NewDeviceChannelErrorRowModel, string>(DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, string>(DefaultValidatorExtensions.MaximumLength<NewDeviceChannelErrorRowModel>(DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, string>(DefaultValidatorExtensions.Must<NewDeviceChannelErrorRowModel, string>(DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, string>(DefaultValidatorExtensions.NotEmpty<NewDeviceChannelErrorRowModel, string>(base.RuleFor<string>((NewDeviceChannelErrorRowModel x) => x.ChannelName)), Networks.Validation_NotEmpty), new Func<string, bool>(BeUniqueChannelName)), Networks.Validation_Unique), 32), Networks.Validation_MaxLength), new Func<string, bool>(ValidationPredicates.BeValidCGateParameter)), Networks.Validation_AllowedCharacters);
			// DeviceID must be between 0 and 254 inclusive.
			DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, int>(DefaultValidatorExtensions.InclusiveBetween<NewDeviceChannelErrorRowModel, int>(base.RuleFor<int>((NewDeviceChannelErrorRowModel x) => x.DeviceID), 0, 254), Networks.Validation_AddressInRange);
			// ChannelID must be between 0 and 256 inclusive and in the available set returned by
			// IsAvailableChannelAddressFunc.
			DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, int>(DefaultValidatorExtensions.Must<NewDeviceChannelErrorRowModel, int>(DefaultValidatorOptions.WithMessage<NewDeviceChannelErrorRowModel, int>(DefaultValidatorExtensions.InclusiveBetween<NewDeviceChannelErrorRowModel, int>(base.RuleFor<int>((NewDeviceChannelErrorRowModel x) => x.ChannelID), 0, 256), Networks.Validation_AddressInRange), new Func<int, bool>(BeAvailableChannelAddress)), Networks.Validation_AvailableAddress);
		}

		private bool BeAvailableChannelAddress(int s)
		{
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

		/// <summary>
		/// Rejects a channel name equal, ignoring case and surrounding spaces, to a single-address
		/// error type's name. The exception is the error type whose range covers the current
		/// ChannelID, whose own name is allowed.
		/// </summary>
		private bool BeValidChannelName(NewDeviceChannelErrorRowModel model, string s)
		{
			List<EReportErrorTypeInfo> allAvailableErrors = DeviceErrorFactory.GetAllAvailableErrors();
			// SingleOrDefault throws if more than one single-address error type covers the same
			// ChannelID.
			EReportErrorTypeInfo eReportErrorTypeInfo = allAvailableErrors.SingleOrDefault((EReportErrorTypeInfo er) => er.IsSingleAddress.Value && er.IsWithRange(model.ChannelID));
			if (eReportErrorTypeInfo == null)
			{
				return !allAvailableErrors.Where((EReportErrorTypeInfo er) => er.IsSingleAddress.Value).Any((EReportErrorTypeInfo x) => BaseDeviceChannelErrorRowModel.GetErrorTypeString((int)x.ErrorType).Equals(s?.Trim(), StringComparison.OrdinalIgnoreCase));
			}
			return !allAvailableErrors.Where((EReportErrorTypeInfo er) => er.IsSingleAddress.Value && !er.IsWithRange(model.ChannelID)).Any((EReportErrorTypeInfo x) => BaseDeviceChannelErrorRowModel.GetErrorTypeString((int)x.ErrorType).Equals(s?.Trim(), StringComparison.OrdinalIgnoreCase));
		}
	}
}
