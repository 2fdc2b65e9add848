/*
 * Row model for a level being added under one group. The constructor picks the first free level
 * address and builds a default name from a format string. Reactive subscriptions then keep the
 * name in step with the address, and Name in step with NameText, until NameText counts as
 * modified. A nested FluentValidation validator checks the name and address. Its uniqueness and
 * availability predicates query the network service each time it runs. Validation results are
 * cached per property, and disposal ends the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Linq;
using FluentValidation;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class NewLevelRowModel : BaseLevelRowModel
    {
        #region Private Fields

        private readonly ISchedulerService schedulerservice;
        private readonly INetworkService networkservice;
        private readonly _Validator validator;
        private bool disposed;
        private readonly int networkaddress;
        private readonly int applicationaddress;
        private readonly int groupaddress;
        private string nameformat;
        private string name;
        /// <summary>
        /// One PropertyValidationState per property name, created lazily by GetValidationState.
        /// This lets Validate update the same instances exposed as AddressValidation and
        /// NameValidation.
        /// </summary>
        private readonly Dictionary<string, PropertyValidationState> validationstates = new Dictionary<string, PropertyValidationState>();
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        #endregion Private Fields

        public NewLevelRowModel(int networkaddr, int applicationaddr, int groupaddr, string levelName, ISchedulerService schedulersvc, INetworkService networksvc)
        {
            networkaddress = networkaddr;
            applicationaddress = applicationaddr;
            groupaddress = groupaddr;
            // When an argument is null, the service is resolved from the Splat locator instead.
            schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
            networkservice = networksvc ?? Splat.Locator.Current.GetService<INetworkService>();

            //Set available Level addresses
            AvailableAddresses = networkservice.GetAvailableLevelAddresses(networkaddress, applicationaddress, groupaddress);

            //Set initial values of properties from constructor parameters
            Address = AvailableAddresses.FirstOrDefault();

            // nameformat takes the address as its first argument, so a format "Level {0}" with
            // address 5 gives "Level 5". If no address is free, FirstOrDefault gives 0.
            nameformat = levelName;
            Name = string.Format(nameformat, Address);
            NameText = new Variance<string>(Name);

            //Update Name text when Address changed
            this.WhenAnyValue(x => x.Address)
                .Subscribe(UpdateNameWithAddress)
                .DisposeWith(disposables);

            //Update NameText when Name changed
            this.WhenAnyValue(x => x.Name)
                .Subscribe(x => NameText.Current = x)
                .DisposeWith(disposables);

            //Configure Validators
            validator = new _Validator();

            //Bind Validation States
            AddressValidation = GetValidationState(nameof(Address));
            // The predicates are set after the validator is built. Until then, both Must rules
            // fail because BeUniqueLevelName and BeAvailableLevelAddress return false for a null
            // predicate.
            NameValidation = GetValidationState(nameof(Name));

            // Uniqueness is checked against the service for each validation. Availability fetches
            // the address list again rather than using the AvailableAddresses snapshot.
            validator.IsUniqueLevelNameFunc = (s) => !networkservice.LevelNameExists(networkaddress, applicationaddress, groupaddress, s);
            validator.IsAvailableLevelAddressFunc = (n) => networkservice.GetAvailableLevelAddresses(networkaddress, applicationaddress, groupaddress).Contains(n);
        }

        #region Properties

        public override string Name
        {
            get => name;
            // A change is raised only when the value differs, and that change drives the
            // subscription that copies Name into NameText.Current.
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public int NetworkAddress => networkaddress;
        public int ApplicationAddress => applicationaddress;
        public int GroupAddress => groupaddress;

        public Variance<string> NameText { get; set; }

        public IEnumerable<int> AvailableAddresses { get; }

        #endregion Properties

        #region Validation

        public PropertyValidationState AddressValidation { get; }
        public PropertyValidationState NameValidation { get; }

        #region Private methods

        private void UpdateNameWithAddress(int address)
        {
            // The name is regenerated only while NameText is not modified. Setting Name first
            // updates NameText.Current through the subscription, then Original is set to the same
            // value, so the two stay equal.
            if (!NameText.IsModified)
            {
                NameText.Original = Name = string.Format(nameformat, address);
            }
        }

        #endregion Private methods

        #region Public methods

        public override void Validate(string propertyname)
        {
            // A null property name does nothing. Otherwise only that property's rules run, and the
            // result goes into its cached state. Null errors become PropertyValidationState.Empty.
            if (propertyname != null)
            {
                var result = validator.Validate(this, strategy => strategy.IncludeProperties(propertyname));
                var state = GetValidationState(propertyname);
                state.IsValid = result.IsValid;
                state.Errors = result.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            }
        }

        #endregion Public methods

        #region Private methods

        private void EnableValidation<TRet>(System.Linq.Expressions.Expression<Func<NewLevelRowModel, TRet>> property1)
        {
            // The property name is taken from the expression body. Each emitted value, including
            // the initial one from WhenAnyValue, revalidates that property.
            string propertyname = property1.Body.GetMemberInfo().Name;
            this.WhenAnyValue(property1)
                .Subscribe(value => Validate(propertyname))
                .DisposeWith(disposables);
        }

        private PropertyValidationState GetValidationState(string propertyname)
        {
            if (!validationstates.ContainsKey(propertyname))
            {
                // A new state is bound to the scheduler service's dispatcher.
                validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerservice.Dispatcher);
            }
            return validationstates[propertyname];
        }

        #endregion Private methods

        #endregion Validation

        #region Validator Class

        class _Validator : AbstractValidator<NewLevelRowModel>
        {
            public Predicate<int> IsAvailableLevelAddressFunc;
            public Predicate<string> IsUniqueLevelNameFunc;

            public _Validator()
            {
                // The name must be non-empty, unique in the group, at most 32 characters, and made
                // only of allowed characters. Each rule has its own message.
                RuleFor(x => x.Name)
                    .NotEmpty()
                    .WithMessage(Networks.Validation_NotEmpty)
                    .Must(BeUniqueLevelName)
                    .WithMessage(Networks.Validation_Unique)
                    .MaximumLength(32)
                    .WithMessage(Networks.Validation_MaxLength)
                    .Must(ValidationPredicates.BeValidCGateParameter)
                    .WithMessage(Networks.Validation_AllowedCharacters);

                // The address must lie in 0 to 255 inclusive and also be in the group's current
                // list of available addresses.
                RuleFor(x => x.Address)
                    .InclusiveBetween(0, 255)
                    .WithMessage(Networks.Validation_AddressInRange)
                    .Must(BeAvailableLevelAddress)
                    .WithMessage(Networks.Validation_AvailableAddress);
            }

            bool BeAvailableLevelAddress(int s) => IsAvailableLevelAddressFunc?.Invoke(s) ?? false;

            bool BeUniqueLevelName(string s) => IsUniqueLevelNameFunc?.Invoke(s) ?? false;
        }

        #endregion Validator Class

        #region IDisposable Support

        protected override void Dispose(bool disposing)
        {
            // A second call does nothing. The subscriptions are disposed only when called with
            // disposing true, and the base cleanup runs once before the flag is set.
            if (disposed)
                return;

            if (disposing)
            {
                disposables.Dispose();
            }

            base.Dispose(disposing);

            disposed = true;
        }

        #endregion IDisposable Support
    }
}
