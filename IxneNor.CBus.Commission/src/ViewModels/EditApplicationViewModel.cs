/*
 * Edits the name and description of one existing application on a network and saves them through
 * the network service. The constructor gives a FluentValidation validator delegates that close
 * over the edited application. It then subscribes to each edited property, so every change reruns
 * that property's rules and updates a shared PropertyValidationState. The Edit command is enabled
 * only while both properties are valid and at least one differs from the original; on success it
 * sets DialogResult to true. Subscriptions are held in a CompositeDisposable that Dispose
 * releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Services;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using Splat;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class EditApplicationViewModel : ValidatableViewModel
    {

        private readonly ISchedulerService schedulerService;
        private readonly INetworkService networkService;

        private bool disposed;

        private bool? dialogresult;

        private string applicationaddress;

        private string applicationname;

        private string applicationdescription;

        private readonly int NetworkAddress;

        /// <summary>
        /// Holds one state object per property name, created on first use and then reused, so
        /// bindings and Validate update the same instance.
        /// </summary>
        private readonly Dictionary<string, PropertyValidationState> validationstates = new Dictionary<string, PropertyValidationState>();
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private readonly EditApplicationViewModelValidator validator = new EditApplicationViewModelValidator();
        public EditApplicationViewModel(ISchedulerService? scvc, INetworkService? nsvc, int networkaddress, Application applicationToEdit)
        {
            Log.Trace("Entered constructor EditApplicationViewModel");
            // A null service falls back to the one registered with Splat's Locator. This must
            // happen before any GetValidationState call, because that call reads the scheduler's
            // Dispatcher.
            schedulerService = scvc ?? Locator.Current.GetService<ISchedulerService>();
            networkService = nsvc ?? Locator.Current.GetService<INetworkService>();

            NetworkAddress = networkaddress;
            // The address can't change while editing, so the only available address is the one the
            // application already has.
            AvailableApplicationAddresses = new[] { applicationToEdit.Address.ToString() };
            
            ApplicationAddress = applicationToEdit.Address.ToString();
            // Keeping the current name counts as unique. If the original name is non-empty and the
            // trimmed input equals it, the check passes without asking the network service, which
            // would otherwise find the application's own name.
            validator.IsUniqueApplicationNameFunc = s =>  { if (!string.IsNullOrEmpty(applicationToEdit.Name)) if (s?.Trim() == applicationToEdit.Name) return true; return !networkService.ApplicationNameExists(networkaddress, s?.Trim()); };
            validator.IsAvailableApplicationAddressFunc = s => AvailableApplicationAddresses.Contains(s.Trim());
            // The validator delegates are set above because WhenAnyValue emits the current value
            // on subscribe. Validate therefore runs right here, and again when the properties are
            // assigned below.
            this.EnableValidation(v => v.ApplicationName);
            this.EnableValidation(v => v.ApplicationDescription);
            
            ApplicationName = applicationToEdit.Name;
            ApplicationDescription = applicationToEdit.Description;

            // These return the same instances Validate already created, since the dictionary is
            // keyed by property name.
            ApplicationNameValidation = GetValidationState("ApplicationName");
            ApplicationDescriptionValidation = GetValidationState("ApplicationDescription");

            // Saving is allowed only when something changed. With original name "Lights" and
            // description "Main", typing "Lights " leaves the trimmed name equal and the
            // description unchanged, so Edit stays disabled.
            var canCreateApplication = this
                .WhenAnyValue(x => x.ApplicationNameValidation.IsValid,
                              x => x.ApplicationDescriptionValidation.IsValid,
                              x => x.ApplicationName,
                              x => x.ApplicationDescription,
                              (a, b, c, d) => a && b && (!applicationToEdit.Name.Equals(c?.Trim()) || !applicationToEdit.Description.Equals(d)));

            this.Edit = ReactiveCommand.CreateFromTask(this.ExecuteEditAsync, canCreateApplication);

            Log.Trace("Exited constructor EditApplicationViewModel");
        }
        
        public IEnumerable<string> AvailableApplicationAddresses { get; }
        
        public string ApplicationAddress { get => applicationaddress; set => this.RaiseAndSetIfChanged(ref applicationaddress, value); }

        public string ApplicationName { get => applicationname; set => this.RaiseAndSetIfChanged(ref applicationname, value); }
        public string ApplicationDescription { get => applicationdescription; set => this.RaiseAndSetIfChanged(ref applicationdescription, value); }
        
        public PropertyValidationState ApplicationNameValidation { get; }
        public PropertyValidationState ApplicationDescriptionValidation { get; }
        
        public ReactiveCommand<Unit, Unit> Edit { get; private set; }

        public override void Validate(string propertyname)
        {
            // IncludeProperties limits the run to the rules of that one property, so editing the
            // name doesn't rerun the description rules.
            if (propertyname is { } s)
            {
                ValidationResult result = this.validator.Validate(this, strategy => strategy.IncludeProperties(propertyname));

                PropertyValidationState state = this.GetValidationState(propertyname);
                state.IsValid = result.IsValid;
                // A null error list is replaced with the shared empty list, so bindings never
                // receive null.
                state.Errors = result.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            }
        }

        public bool? DialogResult { get => this.dialogresult; set => this.RaiseAndSetIfChanged(ref this.dialogresult, value); }
        private async Task ExecuteEditAsync()
        {
            try
            {
                Log.Trace("Entered ExecuteEditAsync");
                // DialogResult is set only after the service call completes. If the call throws,
                // the result stays unchanged and the exception propagates out of the command after
                // the exit trace is logged.
                await networkService.EditApplicationAsync(NetworkAddress, Convert.ToInt32(ApplicationAddress), ApplicationName, ApplicationDescription);
                DialogResult = true;
            }
            finally { Log.Trace("Exited ExecuteEditAsync"); }
        }

        private void EnableValidation<TRet>(Expression<Func<EditApplicationViewModel, TRet>> property1)
        {
            // Takes the member name from the lambda, e.g. v => v.ApplicationName gives
            // "ApplicationName". That name must match the keys used by GetValidationState and the
            // property names the validator filters on.
            var propertyname = property1.Body.GetMemberInfo().Name;

            this.WhenAnyValue(property1)
                .Subscribe(value => this.Validate(propertyname))
                .DisposeWith(this.disposables);
        }

        private PropertyValidationState GetValidationState(string propertyname)
        {
            if (!validationstates.ContainsKey(propertyname))
            {
                validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerService.Dispatcher);
            }

            return validationstates[propertyname];
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return here, so the subscriptions are disposed at most once.
            if (this.disposed)
                return;

            if (disposing)
            {
                this.disposables.Dispose();
            }

            base.Dispose(disposing);
            this.disposed = true;
        }
    }

    public class EditApplicationViewModelValidator : AbstractValidator<EditApplicationViewModel>
    {
        public Predicate<string> IsAvailableApplicationAddressFunc;
        public Predicate<string> IsUniqueApplicationNameFunc;
        
        public EditApplicationViewModelValidator()
        {
            // Name rules are declared in this order: non-empty, at most 32 characters, allowed
            // characters, unique, then the reserved-name checks.
            DefaultValidatorOptions.WithMessage<EditApplicationViewModel, string>(this.RuleFor(x => x.ApplicationName).NotEmpty(), Language.Networks.Validation_NotEmpty);
            
            DefaultValidatorOptions.WithMessage<EditApplicationViewModel, string>(this.RuleFor(x => x.ApplicationName).MaximumLength(32), Language.Networks.Validation_MaxLength);
            DefaultValidatorOptions.WithMessage<EditApplicationViewModel, string>(this.RuleFor(x => x.ApplicationName).Must(ValidationPredicates.BeValidCGateParameter), Language.Networks.Validation_AllowedCharacters);
            DefaultValidatorOptions.WithMessage<EditApplicationViewModel, string>(this.RuleFor(x => x.ApplicationName).Must(BeUniqueApplicationName), Language.Networks.Validation_Unique);
            DefaultValidatorOptions.WithMessage<EditApplicationViewModel, string>(this.RuleFor(x => x.ApplicationName).Must(BeValidApplicationName), Language.Networks.Validation_ReservedName);
            // For an address listed in APPLICATIONS_AND_RESTRICTED_NAMES, the name must match that
            // address's restricted name. The message shows the address and its default name from
            // APPLICATIONS_DEFAULT_WITH_NAME. An address that doesn't parse becomes 0 through
            // GetValueOrDefault before either lookup.
            DefaultValidatorOptions.WithMessage<EditApplicationViewModel, string>(this.RuleFor(x => x.ApplicationName).Must(BeValidNameForTheGivenAddress)
                                                                                                             .When(x => CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.ContainsKey(DataHelper.StringToNullableInt(x.ApplicationAddress)!.GetValueOrDefault())), 
                                                                                                              a => string.Format(Language.Networks.Validation_ReservedAddressName, a.ApplicationAddress, CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME[DataHelper.StringToNullableInt(a.ApplicationAddress)!.GetValueOrDefault()]));
            // For any other address, the name must not equal any restricted name.
            DefaultValidatorOptions.WithMessage<EditApplicationViewModel, string>(this.RuleFor(x => x.ApplicationName).Must(BeValidApplicationName)
                                                                                                             .When(x => !CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.ContainsKey(DataHelper.StringToNullableInt(x.ApplicationAddress)!.GetValueOrDefault())), 
                                                                                                              _ => Language.Networks.Validation_ReservedName);
            
            // The description has no NotEmpty rule, only the 255-character limit and the
            // allowed-character check.
            DefaultValidatorOptions.WithMessage<EditApplicationViewModel, string>(this.RuleFor(x => x.ApplicationDescription).MaximumLength(255), Language.Networks.Validation_MaxLength);
            DefaultValidatorOptions.WithMessage<EditApplicationViewModel, string>(this.RuleFor(x => x.ApplicationDescription).Must(ValidationPredicates.BeValidCGateParameter), Language.Networks.Validation_AllowedCharacters);
        }
        
        /// <summary>
        /// With no delegate assigned, every name fails the uniqueness rule.
        /// </summary>
        private bool BeUniqueApplicationName(string s) => IsUniqueApplicationNameFunc?.Invoke(s) ?? false;
        private bool BeValidNameForTheGivenAddress(EditApplicationViewModel model, string appName)
        {
            var enumAddress = DataHelper.StringToNullableInt(model.ApplicationAddress).GetValueOrDefault();
            // Compares ignoring case, with surrounding spaces trimmed from the input, so " LIGHTS
            // " matches "lights".
            return CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES[enumAddress].Equals(appName?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rejects a name that matches any restricted name, compared the same way, whatever the
        /// address.
        /// </summary>
        private bool BeValidApplicationName(EditApplicationViewModel model, string appName) => !CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.Values.Any(x => x.Equals(appName?.Trim(), StringComparison.OrdinalIgnoreCase));
    }
}
