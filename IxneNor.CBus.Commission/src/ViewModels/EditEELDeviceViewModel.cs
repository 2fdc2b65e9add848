/*
 * Backs a dialog that renames the device, channel and subchannel names of one row while its
 * addresses stay fixed. The constructor copies the row's IDs and names into properties, gives the
 * validator uniqueness checks that ask the network service, and subscribes so that each name is
 * revalidated whenever it changes, with results kept in per-property validation states. The Accept
 * command is enabled only when all three names are valid, at least one differs from the row's
 * stored name after trimming, and the last save has not failed. On success it sets DialogResult to
 * true; on any exception it sets EditFailed instead. Disposing releases the change subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.Models.Validation;
using Splat;
using IxneNor.CBus.Language;
using System.Linq.Expressions;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class EditEELDeviceViewModel : ValidatableViewModel
    {
        #region fields

        private int networkAddress;
        private int applicationAddress;
        private BaseDeviceEELRowModel rowToEdit;
        private SubChannel subChannel;

        private ISchedulerService schedulerservice;
        private INetworkService networkservice;

        private bool disposed;

		#endregion

        #region Поля

        private bool? dialogresult;
		private bool editfailed;
        private string devicename;
        private string channelname;
        private string subchannelname;

		/// <summary>
		/// Keyed by property name and filled lazily by GetValidationState, so Validate and the
		/// three exposed validation properties share one state object per name.
		/// </summary>
		private readonly Dictionary<string, PropertyValidationState> validationstates = new();
		private readonly CompositeDisposable disposables = new();

        /// <summary>
        /// Created by the field initializer before the constructor body runs, so the constructor
        /// can assign its uniqueness predicates before any validation happens.
        /// </summary>
        private readonly EditDeviceViewModelValidator validator = new();

		#endregion

        public EditEELDeviceViewModel(int networkaddress, int applicationaddress, BaseDeviceEELRowModel rowtoedit, SubChannel subchannel, INetworkService networksvc, ISchedulerService schedulersvc)
        {
            Log.Info($"Entered {nameof(EditEELDeviceViewModel)}");

            this.networkAddress = networkaddress;
            this.applicationAddress = applicationaddress;

            // A null row or subchannel throws at once; null services instead fall back to the
            // Splat locator below.
            this.rowToEdit = rowtoedit ?? throw new ArgumentNullException(nameof(rowtoedit));
            this.subChannel = subchannel ?? throw new ArgumentNullException(nameof(subchannel));

            this.networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            this.schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();

            CDGAddress = rowToEdit.DeviceID;
            // The channel index picks one letter, so ChannelID 0 gives "A" and 2 gives "C"; a
            // value outside 0–3 makes Substring throw ArgumentOutOfRangeException.
            LineAddress = "ABCD".Substring(rowToEdit.ChannelID, 1);
            ObjectId = rowToEdit.SubChannelID;

            // Each list holds only the current value, so the address pickers offer no other
            // choice.
            AvailableCDGAddresses = new int[] { CDGAddress };
            AvailableLineAddresses = new string[] { LineAddress };
            AvailableObjectIds = new int[] { ObjectId };

            CDGName = rowToEdit.DeviceName;
            LineName = rowToEdit.ChannelName;
            EELName = rowToEdit.SubChannelName;

            // A trimmed input equal to the row's existing non-empty name counts as unique without
            // asking the service, so keeping the current name never fails. For example, with
            // DeviceName "Hall", the input " Hall " trims to "Hall" and returns true.
            validator.IsUniqueDeviceNameFunc = (string s) => {
                if (!string.IsNullOrEmpty(rowToEdit.DeviceName))
                {
                    if (s?.Trim() == rowToEdit.DeviceName) return true;
                }
                return !networkservice.DeviceNameExists(networkAddress, applicationAddress, s?.Trim());
            };

            validator.IsUniqueChannelNameFunc = (string s) => {                
                if (!string.IsNullOrEmpty(rowToEdit.ChannelName))
                {
                    if (s?.Trim() == rowToEdit.ChannelName) return true;
                }
                // Channel names are checked only within the row's device, and subchannel names
                // below only within its device and channel.
                return !networkservice.ChannelNameExists(networkAddress, applicationAddress, rowToEdit.DeviceID, s?.Trim());
            };
            
            validator.IsUniqueSubChannelNameFunc = (string s) => {
                if (!string.IsNullOrEmpty(rowToEdit.SubChannelName))
                {
                    if (s?.Trim() == rowToEdit.SubChannelName) return true;
                }
                return !networkservice.SubChannelNameExists(networkAddress, applicationAddress, rowToEdit.DeviceID, rowToEdit.ChannelID, s?.Trim());
            };

            // WhenAnyValue emits the current value as soon as it is subscribed, so each name is
            // validated once here and its state object is created then.
            EnableValidation(v => v.CDGName);
            EnableValidation(v => v.LineName);
            EnableValidation(v => v.EELName);

            // Editing any name after a failed save allows another attempt.
            this.WhenAnyValue(x => x.CDGName, x => x.LineName, x => x.EELName)
                .Subscribe(_ => EditFailed = false)
                .DisposeWith(disposables);

            // Get the validation states
            CDGNameValidation = GetValidationState(nameof(CDGName));
            LineNameValidation = GetValidationState(nameof(LineName));
            EELNameValidation = GetValidationState(nameof(EELName));

            // A name that matches the stored one after trimming does not count as a change. For
            // example, changing only "Hall" to "Hall " leaves the command disabled. After a failed
            // save, the command stays off until a name edit resets EditFailed.
            var accept =
                this.WhenAnyValue(
                    x => x.CDGNameValidation.IsValid,
                    x => x.LineNameValidation.IsValid,
                    x => x.EELNameValidation.IsValid,
                    x => x.CDGName,
                    x => x.LineName,
                    x => x.EELName,
                    x => x.EditFailed,
                    (cdgisvalid, lineisvalid, eelisvalid, cdgname, linename, eelname, editfailed) =>                        
                            cdgisvalid && lineisvalid && eelisvalid
                        &&  (!rowToEdit.DeviceName.Equals(cdgname?.Trim()) || !rowToEdit.ChannelName.Equals(linename?.Trim()) || !rowToEdit.SubChannelName.Equals(eelname?.Trim()))
                        &&  !editfailed
                    );

            // ReactiveCommand also reports itself unable to execute while a run is in progress, so
            // repeat clicks during the save are ignored.
            Accept = ReactiveCommand.CreateFromTask(ExecuteAcceptAsync, accept);

            Log.Info($"Exited {nameof(EditEELDeviceViewModel)}");
        }

        #region Properties

        /// <summary>
        /// Null until a save succeeds; this class only ever sets it to true.
        /// </summary>
        public bool? DialogResult
        {
            get => dialogresult;
            set => this.RaiseAndSetIfChanged(ref dialogresult, value);
        }

        // Result of edit
        public bool EditFailed
        {
            get => editfailed;
            set => this.RaiseAndSetIfChanged(ref editfailed, value);
        }

        // Read only properties - don't change
        public int CDGAddress { get; internal set; }
        /// <summary>
        /// Single letter derived from ChannelID in the constructor.
        /// </summary>
        public string LineAddress { get; internal set; }
        public int ObjectId { get; internal set; }

        public IEnumerable<int> AvailableCDGAddresses { get; internal set; }
        public IEnumerable<string> AvailableLineAddresses { get; internal set; }
        public IEnumerable<int> AvailableObjectIds { get; internal set; }

        // Editable properties
        public string CDGName
        {
            get => devicename;
            set => this.RaiseAndSetIfChanged(ref devicename, value);
        }
        
        public string LineName
        {
            get => channelname;
            set => this.RaiseAndSetIfChanged(ref channelname, value);
        }

        public string EELName
        {
            get => subchannelname;
            set => this.RaiseAndSetIfChanged(ref subchannelname, value);
        }

        public PropertyValidationState CDGNameValidation { get; }
        public PropertyValidationState LineNameValidation { get; }
        public PropertyValidationState EELNameValidation { get; }

        /// <summary>
        /// Validates a specific property against the const validator
        /// </summary>
        /// <param name="propertyname"></param>
        public override void Validate(string propertyname)
        {
            // A null name is ignored, and no state is created or changed.
            if (propertyname is { } name)
            {
                // IncludeProperties runs only that property's rules, so the service-backed
                // uniqueness check for one name runs only when that name changes.
                ValidationResult validation = validator.Validate(this, strategy => strategy.IncludeProperties(name));
                PropertyValidationState validationstate = GetValidationState(propertyname);
                validationstate.IsValid = validation.IsValid;
                // Falls back to the shared empty list when the result carries no error collection.
                validationstate.Errors = validation.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            }
        }

        /// <summary>
        /// Ensures that a given property is validated when it changes
        /// </summary>
        private void EnableValidation<TRet>(Expression<Func<EditEELDeviceViewModel, TRet>> property1)
        {
            // Takes the member name from the lambda body, e.g. "CDGName", which matches the nameof
            // keys used elsewhere.
            var propertyname = property1.Body.GetMemberInfo().Name;
            this.WhenAnyValue(property1)
                .Subscribe(value => Validate(propertyname))
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Gets the validation state data for a specific property.
        /// Creates the state if it doesn't exist.
        /// </summary>
        private PropertyValidationState GetValidationState(string propertyname)
        {
            // Each state is built once with the scheduler's dispatcher and then reused for every
            // later validation of that property.
            if (!validationstates.ContainsKey(propertyname))
            {
                validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerservice.Dispatcher);
            }
            return validationstates[propertyname];
        }

        #endregion


        #region Commands

        // Action
        public ReactiveCommand<Unit, Unit> Accept { get; private set; }
        /// <summary>
        /// The names are passed to the service exactly as entered; trimming applies only to the
        /// uniqueness and change checks.
        /// </summary>
        private async Task ExecuteAcceptAsync()
        {
            try
            {
                Log.Trace($"Entered {nameof(ExecuteAcceptAsync)}");

                // Initialise result flag
                EditFailed = false;

                // Any exception from the service is caught below, so the dialog stays open with
                // EditFailed set rather than the command faulting.
                await networkservice.EditSubChannelAsync(networkAddress, applicationAddress, subChannel, CDGName, LineName, EELName);
                
                // Set only after the service call completes without throwing.
                DialogResult = true;
            }
            catch (Exception)
            {
                EditFailed = true;                
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExecuteAcceptAsync)}");
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // A repeated Dispose call returns here without doing anything.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Ends the name-change subscriptions created in the constructor and in
                // EnableValidation.
                disposables.Dispose();                
            }

            base.Dispose(disposing);
            disposed = true;
        }

    }

    /// <summary>
    /// Gives each of the three names the same four rules with localized messages: not empty, at
    /// most 32 characters, allowed characters, and unique.
    /// </summary>
    public class EditDeviceViewModelValidator : AbstractValidator<EditEELDeviceViewModel>
    {
        /// <summary>
        /// Public predicates that the owning view model assigns. Each is given the raw input and
        /// does its own trimming.
        /// </summary>
        public Predicate<string> IsUniqueDeviceNameFunc;
        public Predicate<string> IsUniqueChannelNameFunc;
        public Predicate<string> IsUniqueSubChannelNameFunc;

        public EditDeviceViewModelValidator()
        {
            RuleFor(x => x.CDGName).NotEmpty()
                .WithMessage(Networks.Validation_NotEmpty);

            RuleFor(x => x.CDGName).MaximumLength(32)
                .WithMessage(Networks.Validation_MaxLength);

            RuleFor(x => x.CDGName).Must(ValidationPredicates.BeValidCGateParameter)
                .WithMessage(Networks.Validation_AllowedCharacters);

            RuleFor(x => x.CDGName).Must(BeUniqueDeviceName)
                .WithMessage(Networks.Validation_Unique);
                                   
            RuleFor(x => x.LineName).NotEmpty()
                .WithMessage(Networks.Validation_NotEmpty);

            RuleFor(x => x.LineName).MaximumLength(32)
                .WithMessage(Networks.Validation_MaxLength);

            RuleFor(x => x.LineName).Must(ValidationPredicates.BeValidCGateParameter)
                .WithMessage(Networks.Validation_AllowedCharacters);

            RuleFor(x => x.LineName).Must(BeUniqueChannelName)
                .WithMessage(Networks.Validation_Unique);
                        
            RuleFor(x => x.EELName).NotEmpty()
                .WithMessage(Networks.Validation_NotEmpty);

            RuleFor(x => x.EELName).MaximumLength(32)
                .WithMessage(Networks.Validation_MaxLength);

            RuleFor(x => x.EELName).Must(ValidationPredicates.BeValidCGateParameter)
                .WithMessage(Networks.Validation_AllowedCharacters);

            RuleFor(x => x.EELName).Must(BeUniqueSubChannelName)
                .WithMessage(Networks.Validation_Unique);
        }

        private bool BeUniqueDeviceName(string s)
        {
            // If no predicate has been assigned, the name is treated as not unique, so the rule
            // fails.
            return IsUniqueDeviceNameFunc?.Invoke(s) ?? false;
        }

        private bool BeUniqueChannelName(string s)
        {                
            return IsUniqueChannelNameFunc?.Invoke(s) ?? false;
        }
        private bool BeUniqueSubChannelName(string s)
        {   
            return IsUniqueSubChannelNameFunc?.Invoke(s) ?? false;
        }
    }


}
