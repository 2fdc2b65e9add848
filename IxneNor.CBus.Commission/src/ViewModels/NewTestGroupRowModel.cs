using FluentValidation;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Row for a group that is not yet added. It suggests an address and a name and validates both
    /// against the network before saving.
    /// </summary>
    public class NewTestGroupRowModel : BaseTestGroupRowModel
    {
        private readonly int networkaddress;

        private readonly int applicationaddress;

        private readonly _Validator validator;

        private readonly ISchedulerService schedulerservice;

        private readonly INetworkService networkservice;

        private readonly Dictionary<string, PropertyValidationState> validationstates = new Dictionary<string, PropertyValidationState>();

        private string name;

        private int dtt;

        private bool disposed;

        ///<summary>Contains all disposable observable subscriptions and then when disposed all of the subscriptions are cleaned up.</summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        private string nameformat;

        public NewTestGroupRowModel(int networkaddr, int applicationaddr, string groupName, ISchedulerService schedulersvc, INetworkService networksvc)
        {
            this.networkaddress = networkaddr;
            this.applicationaddress = applicationaddr;
            this.schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            this.networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            AvailableAddresses = networkservice.GetAvailableGroupAddresses(networkaddress, applicationaddress);
            // Becomes 0 when no address is free. 0 then fails the availability rule because it is
            // not in the list.
            Address = AvailableAddresses.FirstOrDefault();
            nameformat = groupName;
            // nameformat takes the address as {0}. For example, "Test {0}" with address 5 gives
            // "Test 5".
            Name = string.Format(nameformat, Address);
            // NameText must exist before the Address subscription below, because that subscription
            // fires immediately and reads NameText.IsModified.
            NameText = new Variance<string>(this.Name);
            DTT = 240;
            validator = new _Validator();


            this.WhenAnyValue(x => x.Address).Subscribe(UpdateNameWithAddress).DisposeWith(disposables);
            // Keeps NameText.Current in step with Name, so a user edit marks the name as modified.
            this.WhenAnyValue(x => x.Name).Subscribe(x => NameText.Current = x).DisposeWith(disposables);

            // Creates the validation states up front, so the view binds to the same instances that
            // Validate later updates.
            AddressValidation = GetValidationState(propertyname: nameof(Address));
            NameValidation = GetValidationState(propertyname: nameof(Name));
            DTTValidation = GetValidationState(propertyname: nameof(DTT));

            // Both predicates query the network service each time they run, so groups added after
            // construction are taken into account. AvailableAddresses stays a snapshot.
            validator.IsUniqueGroupNameFunc = s => networkservice.GroupNameExists(networkaddress, applicationaddress, s) == false;

            validator.IsAvailableGroupAddressFunc = n => networkservice.GetAvailableGroupAddresses(networkaddress, applicationaddress).Contains(n);
        }

        public override string Name
        {
            get => this.name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public Variance<string> NameText
        {
            get; set;
        }

        public override int DTT
        {
            get => this.dtt;
            set
            { this.RaiseAndSetIfChanged(ref this.dtt, value); }
        }

        public IEnumerable<int> AvailableAddresses
        {
            get;
        }

        public PropertyValidationState AddressValidation
        {
            get;
        }

        public PropertyValidationState NameValidation
        {
            get;
        }

        public PropertyValidationState DTTValidation
        {
            get;
        }

        private void UpdateNameWithAddress(int address)
        {
            if (NameText.IsModified == false)
            {
                // The name the user never touched follows the address. Once the user edits it,
                // address changes leave it alone.
                NameText.Original = this.Name = string.Format(nameformat, address);    // If user hasn't changed name, change name according to address
            }
        }

        public override void Validate(string propertyname)
        {
            // A null property name fails the pattern test, so nothing is validated.
            if (propertyname is string)
            {                
                // Runs only the rules for this property, leaving other properties' error states
                // untouched.
                var result = validator.Validate(this, strategy => strategy.IncludeProperties(propertyname));
                var state = GetValidationState(propertyname);
                state.IsValid = result.IsValid;
                // A null error list is treated as no errors.
                state.Errors = result.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            }           
        }

        /// <summary>
        /// <para>
        /// Enable validation checks for the property identified by the lambda expression.
        /// Implicitly calls 'this.Validate(x => x.property1)'
        /// causing the ValidationState property to be updated for that entry which will
        /// cause its controls to be updated with the correct styles for invalid data
        /// following any changes.
        /// </para>
        /// <para>
        /// Validation checks ideally should be available by default but then for every
        /// property it would do this.Validate(x => x.property)
        /// even before the user has changed the value. While this is the case when the dialog first starts up,
        /// we don't want those 'invalid' styles being displayed yet until any user edits occur.
        /// When that happens, ReactiveUI knows and we can explicitly call EnableValidation(x => x.property)
        /// for the changed property to show the user explicitly that the data they gave is not valid.
        /// </para>
        /// </summary>
        private void EnableValidation<TRet>(System.Linq.Expressions.Expression<Func<NewTestGroupRowModel, TRet>> property1)
        {
            // Takes the member name from the lambda body, so the expression must be a plain
            // property access such as x => x.Name.
            var propertyname = property1.Body.GetMemberInfo().Name;
            // WhenAnyValue emits at once, so enabling validation also validates the current value.
            this.WhenAnyValue<NewTestGroupRowModel, TRet>(property1).Subscribe(value => Validate(propertyname: propertyname)).DisposeWith(disposables);
        }

        /// <summary>
        /// Gets the validation state property instance for the property name.
        /// </summary>
        private PropertyValidationState GetValidationState(string propertyname)
        {
            if (!validationstates.ContainsKey(key: propertyname))
            {
                // One state per property name, created on first request and marshalled to the
                // dispatcher.
                validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerservice.Dispatcher);
            }
            return validationstates[propertyname];
        }

        protected override void Dispose(bool disposing)
        {
            // Makes Dispose idempotent. The subscriptions are released only on an explicit
            // dispose.
            if (this.disposed)
            {
                return;
            }
            if (disposing)
            {
                this.disposables.Dispose();
            }
            base.Dispose(disposing);
            this.disposed = true;
        }

        private class _Validator : AbstractValidator<NewTestGroupRowModel>
        {
            /// <summary>
            /// Function that will be configured to perform addtional testing for validating a group.
            /// </summary>
            public Predicate<int> IsAvailableGroupAddressFunc;

            public Predicate<string> IsUniqueGroupNameFunc;

            /// <summary>
            /// Within each rule the checks run in order. With FluentValidation's default cascade,
            /// every failing check adds its own message.
            /// </summary>
            public _Validator()
            {
                RuleFor(x => x.Name).NotEmpty()
                                    .WithMessage(Language.Networks.Validation_NotEmpty)
                                    .Must(BeUniqueGroupName)
                                    .WithMessage(Language.Networks.Validation_Unique)
                                    .MaximumLength(32)
                                    .WithMessage(Language.Networks.Validation_MaxLength)
                                    .Must(ValidationPredicates.BeValidCGateParameter)
                                    .WithMessage(Language.Networks.Validation_AllowedCharacters);
                // Group addresses are 0..63 inclusive and must also be currently free.
                RuleFor(x => x.Address).InclusiveBetween(0, 63)
                                       .WithMessage(Language.Networks.Validation_AddressInRange)
                                       .Must(BeAvailableGroupAddress)
                                       .WithMessage(Language.Networks.Validation_AvailableAddress);
                // The same 90..1440 range that TestGroupRowModel accepts when it reads a stored
                // DTT.
                RuleFor(x => x.DTT).InclusiveBetween(90, 1440)
                                       .WithMessage(Language.Networks.Validation_AddressInRange);
            }

            private bool BeAvailableGroupAddress(int s)
            { return IsAvailableGroupAddressFunc?.Invoke(s) ?? false; }

            private bool BeUniqueGroupName(string s)
            { return IsUniqueGroupNameFunc?.Invoke(s) ?? false; }
        }
    }
}
