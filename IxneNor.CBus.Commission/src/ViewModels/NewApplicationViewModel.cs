/*
 * Drives a dialog that adds an application address, with a name and description, to one network.
 * The constructor resolves its services, falling back to the Splat locator when an argument is
 * null. It lists the free addresses, preselects the first one, and connects the validator's checks
 * to live per-property validation. Reactive subscriptions refill the name from bridged networks or
 * built-in defaults whenever the address changes. The Create command is enabled only while all
 * three validation states are valid, and it may rename matching applications in bridged networks
 * before creating the new one. Subscriptions live in a CompositeDisposable that Dispose releases.
 */
using FluentValidation;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class NewApplicationViewModel : ValidatableViewModel
    {
        private readonly NewApplicationViewModelValidator validator = new NewApplicationViewModelValidator();
        /// <summary>
        /// Caches one PropertyValidationState per property name, so Validate updates the same
        /// objects that the public *Validation properties expose.
        /// </summary>
        private readonly Dictionary<string, PropertyValidationState> validationstates = new Dictionary<string, PropertyValidationState>();
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        //fields
        private ISchedulerService schedulerservice;
        private INetworkService networkservice;
        private IDialogService dialogservice;

        //data fields
        private bool? dialogresult;
        private string applicationaddress;
        private string applicationname;
        private string applicationdescription;
        private readonly int networkaddress;
        /// <summary>
        /// Fetched once in the constructor and enumerated again by every name lookup and by each
        /// run of Create.
        /// </summary>
        private readonly IEnumerable<int> bridgednetworkaddresses;

        private readonly ObservableAsPropertyHelper<bool> applicationnameisenabledhelper;

        public NewApplicationViewModel(ISchedulerService schedulersvc, IDialogService dialogsvc, INetworkService networksvc, int networkaddress, bool onlyLightingRangeApplicationAdd = false)
        {
            Log.Trace($"Entered constructor {nameof(NewApplicationViewModel)}");

            //fields
            this.schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            this.networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            this.dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>();

            this.networkaddress = networkaddress;

            //get all available application addresses
            List<string> availableapplicationaddresses = this.networkservice.GetAvailableApplicationAddresses(networkaddress).Select(x => x.ToString()).ToList();

            //Get the bridged network addresses
            this.bridgednetworkaddresses = this.networkservice.GetBridgedNetworks(networkaddress);

            // With the flag set, only addresses 48 to 127 are kept; for example, free addresses
            // "36", "56" and "200" leave only "56". The Where query is lazy, so the filter runs
            // again on every enumeration.
            this.AvailableApplicationAddresses = !onlyLightingRangeApplicationAdd ? availableapplicationaddresses : availableapplicationaddresses.Where(x => Convert.ToInt32(x) >= 48 && Convert.ToInt32(x) <= 127);

            // Null when no address is free; the validator's HaveAvailableApplicationsFunc covers
            // that case.
            this.ApplicationAddress = this.AvailableApplicationAddresses.FirstOrDefault();

            //validate the view model at runtime with custom validations
            this.validator.IsUniqueApplicationNameFunc = s => !this.networkservice.ApplicationNameExists(networkaddress, s?.Trim()) && !this.networkservice.ApplicationNameExists(networkaddress, DataHelper.StringToNullableInt(this.ApplicationAddress).GetValueOrDefault(), s?.Trim());
            // Accepts only an address that appears in the (possibly filtered) list after trimming.
            this.validator.IsAvailableApplicationAddressFunc = s => this.AvailableApplicationAddresses.Contains(s.Trim());
            this.validator.HaveAvailableApplicationsFunc = () => this.AvailableApplicationAddresses.Any();

            //enable live validation for specific properties
            this.EnableValidation(v => v.ApplicationAddress);
            this.EnableValidation(v => v.ApplicationName);
            this.EnableValidation(v => v.ApplicationDescription);

            //refresh validation on other field changes
            this.WhenAnyValue(x => x.ApplicationAddress).Subscribe(value => this.Validate(nameof(this.ApplicationName))).DisposeWith(this.disposables);

            //initialize validationstates
            this.ApplicationAddressValidation = this.GetValidationState(nameof(ApplicationAddress));
            this.ApplicationNameValidation = this.GetValidationState(nameof(ApplicationName));
            this.ApplicationDescriptionValidation = this.GetValidationState(nameof(ApplicationDescription));

            //refresh application name on application address change
            this.WhenAnyValue(x => x.ApplicationAddress, x => x.ApplicationAddressValidation.IsValid).ObserveOn(this.schedulerservice.Dispatcher).Subscribe(x => this.RefreshApplicationName(x.Item1, x.Item2)).DisposeWith(this.disposables);

            // The name field is disabled for addresses found in the restricted-names table and
            // stays false until the first value arrives on the dispatcher.
            this.applicationnameisenabledhelper = this.WhenAnyValue(x => x.ApplicationAddress).Select(x => !CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.ContainsKey(DataHelper.StringToNullableInt(this.ApplicationAddress).GetValueOrDefault())).ToProperty(this, x => x.ApplicationNameIsEnabled, initialValue: false, scheduler: this.schedulerservice.Dispatcher);

            // Create can execute only when all three properties are currently valid.
            IObservable<bool> canexecute = this.WhenAnyValue(x => x.ApplicationAddressValidation.IsValid, x => x.ApplicationNameValidation.IsValid, x => x.ApplicationDescriptionValidation.IsValid, (a, b, c) => a & b & c);
            this.Create = ReactiveCommand.CreateFromTask(this.ExecuteCreateAsync, canexecute);

            Log.Trace($"Exited constructor {nameof(NewApplicationViewModel)}");
        }

        //properties
        public bool? DialogResult { get => this.dialogresult; set => this.RaiseAndSetIfChanged(ref this.dialogresult, value); }

        public string ApplicationAddress
        {
            get => this.applicationaddress;
            set => this.RaiseAndSetIfChanged(ref this.applicationaddress, value);
        }
        public string ApplicationName { get => this.applicationname; set => this.RaiseAndSetIfChanged(ref this.applicationname, value); }

        public bool ApplicationNameIsEnabled => this.applicationnameisenabledhelper.Value;

        public string ApplicationDescription
        {
            get => this.applicationdescription;
            set => this.RaiseAndSetIfChanged(ref this.applicationdescription, value);
        }

        public IEnumerable<string> AvailableApplicationAddresses { get; }

        public PropertyValidationState ApplicationAddressValidation { get; }
        public PropertyValidationState ApplicationNameValidation { get; }
        public PropertyValidationState ApplicationDescriptionValidation { get; }

        //commands
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Create { get; private set; }

        private async Task ExecuteCreateAsync()
        {
            try
            {
                Log.Trace($"Entered {nameof(this.ExecuteCreateAsync)}");

                // The address has already passed validation against the available list, so it is
                // expected to convert.
                int appaddress = Convert.ToInt32(this.ApplicationAddress);
                // A name is found only if some bridged network already holds an application at
                // this address.
                string appnamefrombridgednetwork = this.GetFirstOrDefaultApplicationName(appaddress);
                IEnumerable<(int, Application)> bridgednetworkswithapplication = Enumerable.Empty<(int, Application)>();

                //check if user has entered custom name and if a app with the same address is already present in a bridged network, the use its name and overwrite its name in the bridged network
                if (!string.IsNullOrEmpty(appnamefrombridgednetwork) && !string.Equals(this.ApplicationName, appnamefrombridgednetwork))
                {
                    // Collects every bridged network that holds the address, not just the first
                    // one that supplied the name.
                    foreach (int bridgednetworkaddr in this.bridgednetworkaddresses)
                    {
                        Application bridgedapplication = this.networkservice.LookupApplication(bridgednetworkaddr, appaddress);
                        if (bridgedapplication != null)
                        {
                            // Append returns a new sequence, so the result must be assigned back
                            // or the entry is lost.
                            bridgednetworkswithapplication = bridgednetworkswithapplication.Append((bridgednetworkaddr, bridgedapplication));
                        }
                    }
                }

                if (bridgednetworkswithapplication.Any())
                {
                    DialogResult confirmationresult = await this.dialogservice.ShowConfirmationDialogAsync(CBus.Language.Networks.Confirmation_UpdateApplicationCaption, string.Format(CBus.Language.Networks.Confirmation_UpdateApplicationMessage, this.ApplicationAddress), DialogButton.YesNo);
                    // A null result matches neither branch, so the bridged networks are left alone
                    // and creation still goes ahead.
                    if (confirmationresult != null)
                    {
                        if (confirmationresult.Reason == DialogReason.No)
                        {
                            //user selected to not update the bridge networks. Undo any changes by resetting the ApplicationName field
                            this.RefreshApplicationName(this.ApplicationAddress, this.ApplicationAddressValidation.IsValid);
                            return;
                        }
                        else
                        {
                            //update the bridged network applications
                            foreach ((int network, Application application) in bridgednetworkswithapplication)
                            {
                                // Only the name changes; each bridged application keeps its own
                                // description. The edits run one after another.
                                await this.networkservice.EditApplicationAsync(network, appaddress, this.ApplicationName, application.Description);
                            }
                        }
                    }
                }

                // A description that was never entered is sent as an empty string.
                await this.networkservice.CreateApplicationAsync(this.networkaddress, appaddress, this.ApplicationName, this.ApplicationDescription ?? string.Empty);

                // Set only after creation succeeds; if any awaited call throws, the exception
                // leaves this method and only the trace in finally runs.
                this.DialogResult = true;
            }
            finally
            {
                Log.Trace($"Exited {nameof(this.ExecuteCreateAsync)}");
            }
        }

        /// <summary>
        /// A built-in default name for the address takes priority over a name found in a bridged
        /// network. If neither exists, the current name is left as it is.
        /// </summary>
        private void RefreshApplicationName(string address, bool isvalidaddress)
        {
            int? addr = DataHelper.StringToNullableInt(address);
            if (addr != null)
            {
                string appname = this.GetFirstOrDefaultApplicationName(addr.Value);
                if (CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME.ContainsKey(addr.Value))
                {
                    appname = CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME[addr.Value];
                }
                if (!string.IsNullOrEmpty(appname))
                {
                    this.ApplicationName = appname;
                }
            }
        }

        /// <summary>
        /// Returns the name from the first bridged network, in enumeration order, that has an
        /// application at this address, or null when none does.
        /// </summary>
        private string GetFirstOrDefaultApplicationName(int address)
        {
            foreach (int bridgenetwork in this.bridgednetworkaddresses)
            {
                Application app = this.networkservice.LookupApplication(bridgenetwork, address);
                if (app != null)
                {
                    return app.Name;
                }
            }

            return null;
        }

        //methods
        public override void Validate(string propertyname)
        {
            // A null property name is ignored, and nothing is validated.
            if (propertyname != null)
            {
                string prop = propertyname;

                // Runs only the rules for this one property, so other properties' states stay as
                // they are.
                FluentValidation.Results.ValidationResult validationresult = this.validator.Validate(this, strategy => strategy.IncludeProperties(prop));

                PropertyValidationState validationstate = this.GetValidationState(prop);
                validationstate.IsValid = validationresult.IsValid;
                // Replaces the earlier error list with the messages from this run.
                validationstate.Errors = validationresult.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            }
        }
        /// <summary>
        /// The expression must be a plain member access, because its member name is used as the key
        /// for the validator and the state cache.
        /// </summary>
        private void EnableValidation<TRet>(System.Linq.Expressions.Expression<Func<NewApplicationViewModel, TRet>> property1)
        {
            string propertyname = property1.Body.GetMemberInfo().Name;
            this.WhenAnyValue(property1).Subscribe(value => this.Validate(propertyname)).DisposeWith(this.disposables);
        }

        /// <summary>
        /// Creates a state on first request, bound to the dispatcher, and returns the same instance
        /// on every later call.
        /// </summary>
        private PropertyValidationState GetValidationState(string propertyname)
        {
            if (!this.validationstates.ContainsKey(propertyname))
            {
                this.validationstates[propertyname] = new PropertyValidationState(propertyname, this.schedulerservice.Dispatcher);
            }
            return this.validationstates[propertyname];
        }

        private bool disposed = false;

        protected override void Dispose(bool disposing)
        {
            // A second call does nothing, so the subscriptions and the base class are disposed
            // only once.
            if (this.disposed)
            {
                return;
            }
            if (disposing)
            {
                // Ends the validation, name-refresh and address subscriptions created in the
                // constructor and EnableValidation.
                this.disposables.Dispose();
            }
            base.Dispose(disposing);
            this.disposed = true;
        }
    }
}
