/*
 * Row for a group that does not yet exist on the network, with an editable name and address
 * checked by FluentValidation. The constructor picks a free group address, builds a default name
 * from a format string, and wires two subscriptions: an address change rebuilds the name until the
 * user edits it, and every name change is copied into NameText. Validate runs only one property's
 * rules and writes the outcome into a cached PropertyValidationState.
 */
namespace IxneNor.CBus.Commission.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using DynamicData;
    using FluentValidation;
    using ReactiveUI;
    using Splat;
    using IxneNor.CBus.Commission.Classes;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Models.Validation;
    using IxneNor.CBus.Services;

    public class NewGroupRowModel : BaseGroupRowModel
    {
        #pragma warning disable 0169, 0414

        private readonly int networkaddress;
        private readonly int applicationaddress;

        #pragma warning restore 0169, 0414

        private readonly NewGroupRowModel._Validator validator;

        private readonly Dictionary<string, PropertyValidationState> validationstates =
            new Dictionary<string, PropertyValidationState>();

        private bool disposed;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        private readonly IxneNor.CBus.Services.ISchedulerService schedulerservice;

        #pragma warning disable 0169, 0414 // The service stored from constructor
        private readonly IxneNor.CBus.Services.INetworkService networkservice;
        #pragma warning restore 0169, 0414

        private string name;

        private int currentlevel;
        
        private string nameformat;

        public NewGroupRowModel(int networkaddr, int applicationaddr, string groupName,
            IxneNor.CBus.Services.ISchedulerService schedulersvc,
            IxneNor.CBus.Services.INetworkService networksvc)
        {
            this.networkaddress = networkaddr;
            this.applicationaddress = applicationaddr;

            this.schedulerservice = schedulersvc ?? Locator.Current.GetService<IxneNor.CBus.Services.ISchedulerService>();
            this.networkservice = networksvc ?? Locator.Current.GetService<IxneNor.CBus.Services.INetworkService>();

            // Get unused addresses in network that can be used by a new group
            this.AvailableAddresses = networkservice.GetAvailableGroupAddresses(networkaddress, applicationaddress);
            // Takes the first free address the service returns, or 0 when the list is empty.
            this.Address = this.AvailableAddresses.FirstOrDefault();
            this.nameformat = groupName;

            // The format takes the address as argument 0; for example "Group {0}" with address 12
            // gives "Group 12".
            this.Name = string.Format(this.nameformat, this.Address);
            
            // NameText and nameformat must be set before the subscriptions below, because
            // WhenAnyValue calls them at once with the current values.
            this.NameText = new Variance<string>(this.Name);
            this.validator = new NewGroupRowModel._Validator();

            this.WhenAnyValue(x => x.Address)
                .Subscribe(this.UpdateNameWithAddress)
                .DisposeWith(this.disposables);

            this.WhenAnyValue(x => x.Name)
                .Subscribe(x => this.NameText.Current = x)
                .DisposeWith(this.disposables);

            // Creating these needs schedulerservice, assigned above; Validate later returns these
            // same instances for these property names.
            this.AddressValidation = this.GetValidationState(nameof(this.Address));
            this.NameValidation = this.GetValidationState(nameof(this.Name));

            // Both checks ask the network service at validation time, so names or addresses taken
            // after construction are still caught.
            this.validator.IsUniqueGroupNameFunc = (s) => !networkservice.GroupNameExists(networkaddress, applicationaddress, s);
            this.validator.IsAvailableGroupAddressFunc = (n) => networkservice.GetAvailableGroupAddresses(networkaddress, applicationaddress).Contains(n);
        }

        public override string Name
        {
            get => this.name;
            set => this.RaiseAndSetIfChanged(ref this.name, value);
        }

        public Variance<string> NameText { get; set; }

        public int CurrentLevel
        {
            get => this.currentlevel;
            set => this.RaiseAndSetIfChanged(ref this.currentlevel, value);
        }

        public string CurrentLevelText => "Off";

        public IEnumerable<int> AvailableAddresses { get; }
        public PropertyValidationState AddressValidation { get; }
        public PropertyValidationState NameValidation { get; }

        private void UpdateNameWithAddress(int address)
        {
            // Once NameText reports a modification, address changes leave the name alone;
            // otherwise it is rebuilt from the format.
            if (!this.NameText.IsModified)
            {
                // Original and Name get the same new value and the Name subscription copies it
                // into Current, so original and current text match again.
                this.NameText.Original = this.Name = string.Format(this.nameformat, address);
            }
        }

        public override void Validate(string propertyname)
        {
            // A null property name validates nothing; otherwise only that property's rules run,
            // leaving the other fields' states untouched.
            if (propertyname is { })
            {
                var result = this.validator.Validate(this, opt => opt.IncludeProperties(propertyname));

                var state = GetValidationState(propertyname);
                state.IsValid = result.IsValid;
                // Each failure becomes its message; Empty stands in when the result carries no
                // error list.
                state.Errors = result.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            }
        }

        private void EnableValidation<TRet>(System.Linq.Expressions.Expression<Func<NewGroupRowModel, TRet>> property1)
        {
            var propertyname = property1.Body.GetMemberInfo().Name;
            this.WhenAnyValue(property1).Subscribe(value => this.Validate(propertyname))
                .DisposeWith(this.disposables);
        }

        private PropertyValidationState GetValidationState(string propertyname)
        {
            // Created lazily, one per property name, and cached so every caller shares the same
            // instance.
            if (!this.validationstates.ContainsKey(propertyname))
            {
                this.validationstates[propertyname] =
                    new PropertyValidationState(propertyname, this.schedulerservice.Dispatcher);
            }

            return this.validationstates[propertyname];
        }

        protected override void Dispose(bool disposing)
        {
            // A second call returns at once, so the subscriptions are disposed only once.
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

        private class _Validator : AbstractValidator<NewGroupRowModel>
        {
            public Predicate<int> IsAvailableGroupAddressFunc;
            public Predicate<string> IsUniqueGroupNameFunc;

            public _Validator()
            {
                // Under FluentValidation's default cascade every failing check reports, so an
                // overlong duplicate name shows both messages.
                this.RuleFor(x => x.Name)
                    .NotEmpty().WithMessage(Networks.Validation_NotEmpty)
                    .Must(BeUniqueGroupName).WithMessage(Networks.Validation_Unique)
                    .MaximumLength(32).WithMessage(Networks.Validation_MaxLength)
                    .Must(ValidationPredicates.BeValidCGateParameter).WithMessage(Networks.Validation_AllowedCharacters);

                // Addresses must lie in 0..254 inclusive and be free on the network when checked.
                this.RuleFor(x => x.Address)
                    .InclusiveBetween(0, 254).WithMessage(Networks.Validation_AddressInRange)
                    .Must(BeAvailableGroupAddress).WithMessage(Networks.Validation_AvailableAddress);
            }

            private bool BeAvailableGroupAddress(int s)
            {
                // An unset predicate makes the rule fail rather than pass.
                return this.IsAvailableGroupAddressFunc?.Invoke(s) ?? false;
            }

            private bool BeUniqueGroupName(string s)
            {
                return this.IsUniqueGroupNameFunc?.Invoke(s) ?? false;
            }
        }
    }
}
