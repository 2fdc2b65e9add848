namespace IxneNor.CBus.Commission.ViewModels
{
    // .Net
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    // 3rd party
    using CountryData;
    using FluentValidation;
    using FluentValidation.Results;
    using ReactiveUI;
    using Splat;
    // Application
    using IxneNor.CBus.CGate.CommandApi;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Models.Validation;
    using IxneNor.CBus.Services;

    /// <summary>View model for the New Project dialog box.</summary>
    public class NewProjectViewModel : ValidatableViewModel
    {
        /// <summary>DialogResult is set to true when the user dismisses the new project
        /// dialog by clicking the 'Create' button. When the user cancels the new 
        /// project dialog by clicking the 'Cancel' button, or closes it using the 
        /// system menu or using the titlebar close button the DialogResult is set to
        /// false.</summary>
        public bool? DialogResult
        {
            get => this.dialogresult;
            set => this.RaiseAndSetIfChanged(ref this.dialogresult, value);
        }
        /// <summary>
        /// Stays null until Create succeeds or Cancel runs, which are the only places in this class
        /// that set it.
        /// </summary>
        private bool? dialogresult;

        /// <summary>True when the user has clicked on the Cancel button. We want to 
        /// expose this so that the view model that started this dialog knows whether
        /// it was shown modally or not (by looking at this property rather than by
        /// looking at the dialog result).
        /// </summary>
        public bool IsCancelling { get => this.iscancelling.Value; }

        /// <summary>True when the user has clicked on the Create button. We want to 
        /// expose this so that the view model that started this dialog knows whether
        /// it was shown modally or not (by looking at this property rather than by
        /// looking at the dialog result).
        /// </summary>
        public bool IsCreating { get => this.iscreating.Value; }

        /// <summary>Backing field to hold whether the current project name is valid or
        /// not, where validity means that the project name must be non-empty, 
        /// startswith() a letter (upper or lower case), and only contain letters,
        /// numbers, underscores.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public bool IsNameValid
        {
            get => this.isnamevalid;
            set => this.RaiseAndSetIfChanged(ref this.isnamevalid, value);
        }
        /// <summary>
        /// IsCancelling and IsCreating read these helpers. Both are assigned in the constructor by
        /// ToProperty, and reading either property before that would dereference null.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> iscancelling;
        private readonly ObservableAsPropertyHelper<bool> iscreating;
        private bool isnamevalid;

        /// <summary>Backing field to hold the name of the new project being created.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string Name
        {
            get => this.name;
            set => this.RaiseAndSetIfChanged(ref this.name, value);
        }
        private string name;

        /// <summary>Backing field to hold the error messages related to the project 
        /// name validation, if the project name is invalid. Accompanied by the
        /// IsNameValid property, which is set to true if the new project is valid.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string NameErrors
        {
            get => this.nameerrors;
            set => this.RaiseAndSetIfChanged(ref this.nameerrors, value);
        }
        private string nameerrors;

        /// <summary>Backing field to hold whether the current project description is 
        /// valid or not, where validity is defined by the ProjectValidator class.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public bool IsDescriptionValid
        {
            get => this.isdescriptionvalid;
            set => this.RaiseAndSetIfChanged(ref this.isdescriptionvalid, value);
        }
        private bool isdescriptionvalid;

        /// <summary>Backing field to hold the description of the new project being 
        /// created.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string Description
        {
            get => this.description;
            set => this.RaiseAndSetIfChanged(ref this.description, value);
        }
        private string description;

        /// <summary>Backing field to hold the error messages related to the project
        /// description validation, if the project description is invalid. 
        /// Accompanied by the IsDescriptionValid property which is set to true only
        /// if the project description is valid.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string DescriptionErrors
        {
            get => this.descriptionerrors;
            set => this.RaiseAndSetIfChanged(ref this.descriptionerrors, value);
        }
        private string descriptionerrors;

        /// <summary>Backing field to hold whether the current project customer contact
        /// validation is valid or not, where validity is defined by the 
        /// InstallerValidator class.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public bool IsCustomerContactValid
        {
            get => this.iscustomercontactvalid;
            set => this.RaiseAndSetIfChanged(ref this.iscustomercontactvalid, value);
        }
        private bool iscustomercontactvalid;

        /// <summary>Backing field to hold the name of the contact person at the 
        /// customer's location.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string CustomerContact
        {
            get => this.customercontact;
            set => this.RaiseAndSetIfChanged(ref this.customercontact, value);
        }
        private string customercontact;

        /// <summary>Backing field to hold the error messages related to the owner name
        /// validation. Accompanied by the IsCustomerContactValid property, which is 
        /// set to true if the contact name is valid.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string CustomerContactErrors
        {
            get => this.customercontacterrors;
            set => this.RaiseAndSetIfChanged(ref this.customercontacterrors, value);
        }
        private string customercontacterrors;

        /// <summary>Backing field to hold whether the current address is valid or not.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public bool IsAddressValid
        {
            get => this.isaddressvalid;
            set => this.RaiseAndSetIfChanged(ref this.isaddressvalid, value);
        }
        private bool isaddressvalid;

        /// <summary>Backing field to hold the address where the customer's facility is
        /// located (ie. not where the project is being carried out).
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string Address
        {
            get => this.address;
            set => this.RaiseAndSetIfChanged(ref this.address, value);
        }
        private string address;

        /// <summary>Backing field to hold the error messages related to the address
        /// validation, if the address is invalid. Accompanied by the IsAddressValid
        /// property, which is set to true if the address is valid.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string AddressErrors
        {
            get => this.addresserrors;
            set => this.RaiseAndSetIfChanged(ref this.addresserrors, value);
        }
        private string addresserrors;

        /// <summary>Backing field to hold whether the current city is valid or not.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public bool IsCityValid
        {
            get => this.iscityvalid;
            set => this.RaiseAndSetIfChanged(ref this.iscityvalid, value);
        }
        private bool iscityvalid;

        /// <summary>Backing field to hold the city where the customer's facility is
        /// located (ie. not where the project is being carried out).
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string City
        {
            get => this.city;
            set => this.RaiseAndSetIfChanged(ref this.city, value);
        }
        private string city;

        /// <summary>Backing field to hold the error messages related to the city
        /// validation, if the city is invalid. Accompanied by the IsCityValid
        /// property, which is set to true if the city is valid.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string CityErrors
        {
            get => this.cityerrors;
            set => this.RaiseAndSetIfChanged(ref this.cityerrors, value);
        }
        private string cityerrors;

        /// <summary>Backing field to hold whether the current postcode is valid or not.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public bool IsPostCodeValid
        {
            get => this.ispostcodevalid;
            set => this.RaiseAndSetIfChanged(ref this.ispostcodevalid, value);
        }
        private bool ispostcodevalid;

        /// <summary>Backing field to hold the postcode where the customer's facility is
        /// located (ie. not where the project is being carried out).
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string PostCode
        {
            get => this.postcode;
            set => this.RaiseAndSetIfChanged(ref this.postcode, value);
        }
        private string postcode;

        /// <summary>Backing field to hold the error messages related to the postcode
        /// validation, if the postcode is invalid. Accompanied by the IsPostCodeValid
        /// property, which is set to true if the postcode is valid.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string PostCodeErrors
        {
            get => this.postcodeerrors;
            set => this.RaiseAndSetIfChanged(ref this.postcodeerrors, value);
        }
        private string postcodeerrors;

        /// <summary>Backing field to hold whether the current country is valid or not.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public bool IsCountryValid
        {
            get => this.iscountryvalid;
            set => this.RaiseAndSetIfChanged(ref this.iscountryvalid, value);
        }
        private bool iscountryvalid;

        /// <summary>Backing field to hold the country where the customer's facility is
        /// located (ie. not where the project is being carried out).
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string Country
        {
            get => this.country;
            set
            {
                this.RaiseAndSetIfChanged(ref this.country, value);
                // State is cleared through its property, so the view and the State validation
                // subscription see the cleared value. The clearing runs whether or not
                // RaiseAndSetIfChanged changed anything, so assigning the same country again still
                // clears the state.
                this.State = "";
            }
        }
        private string country;

        /// <summary>Property to get the list of United Nations countries,
        /// for the Country property in this class to be bound to.
        /// </summary>
        public IEnumerable<ICountryInfo> CountryList { get => this.countrylist; }
        private readonly IAddressService addressservice;
        private IEnumerable<ICountryInfo> countrylist;

        /// <summary>Backing field to hold the error messages related to the country
        /// validation, if the country is invalid. Accompanied by the IsCountryValid
        /// property, which is set to true if the country is valid.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string CountryErrors
        {
            get => this.countryerrors;
            set => this.RaiseAndSetIfChanged(ref this.countryerrors, value);
        }
        private string countryerrors;

        /// <summary>Backing field to hold whether the current state is valid or not.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public bool IsStateValid
        {
            get => this.isstatevalid;
            set => this.RaiseAndSetIfChanged(ref this.isstatevalid, value);
        }
        private bool isstatevalid;

        /// <summary>Backing field to hold the state where the customer's facility is
        /// located (ie. not where the project is being carried out).
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string State
        {
            get => this.state;
            set => this.RaiseAndSetIfChanged(ref this.state, value);
        }
        private string state;

        /// <summary>Backing field to hold the error messages related to the state
        /// validation, if the state is invalid. Accompanied by the IsStateValid
        /// property, which is set to true if the state is valid.
        /// Use the accessor property to get/set this value.
        /// </summary>
        public string StateErrors
        {
            get => this.stateerrors;
            set => this.RaiseAndSetIfChanged(ref this.stateerrors, value);
        }
        private string stateerrors;

        /// <summary>IDialogService is the implementation of the dialog service 
        /// interface.
        /// </summary>
        private readonly IDialogService dialogservice;

        /// <summary>IProjectService is the implementation of the project service
        /// interface.
        /// </summary>
        private readonly IProjectService projectservice;

        /// <summary>Initialises a new instance of the <see cref="NewProjectViewModel"/>
        /// class.
        /// </summary>
        public NewProjectViewModel()
        {
            Log.Trace("Entered constructor");
            this.projectservice = Splat.Locator.Current.GetService<IProjectService>();
            this.addressservice = Splat.Locator.Current.GetService<IAddressService>();
            this.dialogservice = Splat.Locator.Current.GetService<IDialogService>();
            // The country list is fetched once and never refreshed. IAddressService must be
            // registered with Splat before construction, since GetService returns null for an
            // unregistered type and this line would then throw.
            this.countrylist = this.addressservice.GetCountryList();
            // Culture English names look like "English (United Kingdom)". The opening parenthesis
            // is at index 8 and the closing one at 23, so the substring starts at 9 with length 23
            // - 8 - 1 = 14, giving "United Kingdom". The result goes straight into the backing
            // field, so the State clearing in the Country setter does not run here.
            string countryname = System.Globalization.CultureInfo.CurrentCulture.EnglishName;
            // The returned strings are of the form "English (United Kingdom)"
            this.country = countryname.IndexOf('(') >= 0 && countryname.LastIndexOf(')') > countryname.IndexOf('(')
                ? countryname.Substring(
                    countryname.IndexOf('(') + 1,
                    countryname.LastIndexOf(')') - countryname.IndexOf('(') - 1)
                : "";
            // WhenAnyValue emits the current value as soon as it is subscribed. Country and State
            // are set here, before the subscriptions below, so both are validated once during
            // construction. State is "" rather than null because the null filters below would
            // otherwise skip that first validation. Name, Description and the address fields start
            // null, so their flags stay false until the user types into them.
            this.state = "";

            // Here we go whenever the Name/Description properties change (due to user
            // input)
            // and we validate that property, updating our class fields so the binding machinery
            // will pick up any validation errors and will take action.
            this.WhenAnyValue(x => x.Name)
               .Where(name => name != null)
               .Subscribe(name => Validate("Name"));

            // Because of the null filter, a field set back to null is not revalidated and keeps
            // its last flag, whereas an empty string is validated.
            this.WhenAnyValue(x => x.Description)
               .Where(name => name != null)
               .Select(name => name.Trim()) // trims both ends
               .Subscribe(name => Validate("Description"));

            this.WhenAnyValue(x => x.CustomerContact)
               .Where(customercontact => customercontact != null)
               .Select(customercontact => customercontact.Trim())
               .Subscribe(customercontact => Validate("CustomerContact"));

            this.WhenAnyValue(x => x.Address)
               .Where(address => address != null)
               .Select(address => address.Trim())
               .Subscribe(address => Validate("Address"));

            this.WhenAnyValue(x => x.City)
               .Where(city => city != null)
               .Select(city => city.Trim())
               .Subscribe(city => Validate("City"));

            this.WhenAnyValue(x => x.PostCode)
               .Where(postcode => postcode != null)
               .Select(postcode => postcode.Trim())
               .Subscribe(postcode => Validate("PostCode"));

            this.WhenAnyValue(x => x.State)
               .Where(state => state != null)
               .Select(state => state.Trim())
               .Subscribe(state => Validate("State"));

            this.WhenAnyValue(x => x.Country)
               .Where(country => country != null)
               .Select(country => country.Trim())
               .Subscribe(country => Validate("Country"));

            // Here we have an observable bool that looks for changes in all of the project
            // properties that are validated, so that as soon as each property is individually
            // validated, we fire this observable off and it will check the validation for all
            // of the project properites as a whole. We bind/subscribe the Create command to
            // this observable.
            IObservable<bool> canExecuteCreate =
                this.WhenAnyValue(
                    x => x.IsNameValid,
                    x => x.IsDescriptionValid,
                    x => x.IsCustomerContactValid,
                    x => x.IsDescriptionValid,
                    x => x.IsAddressValid,
                    x => x.IsCityValid,
                    x => x.IsCountryValid,
                    x => x.IsPostCodeValid,
                    x => x.IsStateValid,
                    (p1, p2, p3, p4, p5, p6, p7, p8, p9) => p1 && p2 && p3 && p4 && p5 && p6 && p7 && p8 && p9);
            // Create is enabled only when every flag in canExecuteCreate is true. All flags start
            // false, and each is set only by Validate for its own property, so every field must
            // have been validated successfully at least once before Create can run.
            this.Create = ReactiveCommand.CreateFromTask(ExecuteCreate, canExecuteCreate);

            // Here we map the IsExecuting bool of the CreateCommand instance to an
            // observable ObservableAsPropertyHelper which we can bind to in the view
            // to make things clickable or not (rather than rely on the ICommand binding
            // which would require us to implement the CanExecute part of ICommand meaning
            // we wouldn't get the full advantages of using ReactiveUI framework).
            this.Create.IsExecuting.ToProperty(this, x => x.IsCreating, out this.iscreating);

            // And here we have a similarly constructed observable which determines whether
            // the Cancel command can execute, i.e. not while the project is being created.
            IObservable<bool> canExecuteCancel = this.WhenAnyValue(x => x.IsCreating, creating => !creating);
            // canExecuteCancel, built just above, reads IsCreating, whose helper is assigned by
            // the ToProperty call before it. That call must stay first, otherwise reading
            // IsCreating would dereference a null helper. Cancel is disabled only while the Create
            // command reports IsExecuting.
            this.Cancel = ReactiveCommand.Create(ExecuteCancel, canExecuteCancel);

            // Map the IsExecuting bool of the Cancel command to an observable
            // ObservableAsPropertyHelper so that the view can bind to it.
            this.Cancel.IsExecuting.ToProperty(this, x => x.IsCancelling, out this.iscancelling);
            Log.Trace("Exited constructor");
        }

        /// <summary>Event handler raised by the ProjectValidator to check with the
        /// project service whether the project name is unique.
        /// </summary>
        /// <param name="sender">Standard event handler object sender.</param>
        /// <param name="args">Custom event handler argument of type ProjectValidator
        /// EventArgs.</param>
        private void CheckNameIsUnique(object sender, ProjectValidationEventArgs args)
        {
            // This runs synchronously inside the validator's Validate call. Each validation that
            // reaches the uniqueness rule therefore queries the project service before the result
            // is returned.
            args.IsUnique = this.projectservice.IsProjectNameUnique(args.ProjectName);
        }

        /// <summary>Override to return a Validator into the base layer's Validator
        /// property.
        /// </summary>
        protected override IValidator GetValidator()
        {
            ProjectValidator validator = new ProjectValidator();
            // Each call builds a new validator with its own subscription to this view model's
            // uniqueness handler.
            validator.CheckProjectNameUniquenessEvent += CheckNameIsUnique;
            return validator;
        }

        /// <summary>Perform multi property validation, ie. only validate one property at
        /// a time but include all of the other relevant project properties in the 
        /// validation so that the property being validated does not get
        /// falsely reported as valid when all of the properties are examined as a
        /// fully populated project.
        /// </summary>
        /// <param name="propertyname">Indicate which property we are wanting to validate
        /// right now.</param>
        public override void Validate(string propertyname)
        {
            Log.Trace("Entered Validate()");
            try
            {
                IEnumerable<ValidationFailure> errors;

                // Must be sure that the strings are trimmed before validating, as without
                // this we might combine a valid, but untrimmed, property with a couple of
                // other valid & trimmed, and thus get a false positive valid result.
                var project = new Project(Name, Description, DateTime.Now, Address)
                {
                    // DateTime.Now is just a dummy value for the Created property, obviously
                    // the actual value would be computed by the business layer when it is
                    // time to create it.
                    Name = string.IsNullOrEmpty(Name) ? Name : Name,
                    Description = string.IsNullOrEmpty(Description) ? Description : Description.Trim(),
                    Address = string.IsNullOrEmpty(Address) ? Address : Address.Trim(),
                };
                // The cast relies on Validator being the ProjectValidator that GetValidator
                // returns. If it is anything else the cast yields null and the Validate call
                // throws. The catch below only logs that, so every flag and error string stays as
                // it was.
                ProjectValidator projectvalidator = Validator as ProjectValidator;
                // FluentValidation runs only the rule set named after propertyname. A property
                // with no rule set of that name in ProjectValidator produces no failures from this
                // call.
                ValidationResult valres = projectvalidator.Validate(project, options =>
                {
                    // Only validate the rule set named after the property being validated.
                    options.IncludeRuleSets(propertyname);
                });

                // Each branch looks only at failures whose PropertyName matches its own property,
                // so failures reported under other names by the same rule set do not change that
                // flag. When the property is valid, an empty string clears the error text shown in
                // the view.
                if (propertyname == "Name")
                {
                    // We really just want to know if any validation errors exist for the
                    // name property.
                    this.IsNameValid = valres.Errors.FirstOrDefault(
                        x => x.PropertyName == "Name") == null;
                    if (this.IsNameValid)
                    {
                        this.NameErrors = "";
                    }
                    else
                    {
                        errors = valres.Errors.Where(x => x.PropertyName == "Name");
                        this.NameErrors = ValidatableViewModel.ValidationErrorsToString(errors);
                    }
                }
                else if (propertyname == "Description")
                {
                    // We really just want to know if any validation errors exist for the
                    // description property.
                    this.IsDescriptionValid = valres.Errors.FirstOrDefault(
                        x => x.PropertyName == "Description") == null;
                    if (this.IsDescriptionValid)
                    {
                        this.DescriptionErrors = "";
                    }
                    else
                    {
                        errors = valres.Errors.Where(x => x.PropertyName == "Description");
                        this.DescriptionErrors = ValidatableViewModel.ValidationErrorsToString(
                            errors);
                    }
                }

                // For the owner and address I have chosen to reuse the Installer model and
                // its associated validator, because the similar sets of data values. Here
                // we need to set up a validation on the installer object sufficient to
                // be determined valid or not as far as we are concerned for the data
                // we are collecting and expect to be filled in by the user here in this
                // dialog, but not more complex validity than we actually need. So lets do
                // that and extract the results for our purposes here.
                Installer installer = CreateOwner();
                // Only one of the branches below runs per call. The installer and its validator
                // are still built when propertyname is Name or Description, where no branch uses
                // them.
                InstallerValidator installervalidator = new InstallerValidator();
                // The Installer's Name holds the customer contact, so both the rule set and the
                // failure filter use "Name", not "CustomerContact".
                if (propertyname == "CustomerContact")
                {
                    valres = installervalidator.Validate(installer, options =>
                    {
                        // Just validate the name of the customer contact person.
                        options.IncludeRuleSets("Name");
                    });

                    this.IsCustomerContactValid = valres.Errors.FirstOrDefault(
                        x => x.PropertyName == "Name") == null;
                    if (this.IsCustomerContactValid)
                    {
                        this.CustomerContactErrors = "";
                    }
                    else
                    {
                        errors = valres.Errors.Where(x => x.PropertyName == "Name");
                        this.CustomerContactErrors = 
                            ValidatableViewModel.ValidationErrorsToString(errors);
                    }
                }
                else if (propertyname == "Address")
                {
                    valres = installervalidator.Validate(installer, options =>
                    {
                        // Just validate the installer addres
                        options.IncludeRuleSets("Address");
                    });

                    this.IsAddressValid = valres.Errors.FirstOrDefault(
                        x => x.PropertyName == "Address") == null;
                    if (this.IsAddressValid)
                    {
                        this.AddressErrors = "";
                    }
                    else
                    {
                        errors = valres.Errors.Where(x => x.PropertyName == "Address");
                        this.AddressErrors = 
                            ValidatableViewModel.ValidationErrorsToString(errors);
                    }
                }
                else if (propertyname == "City")
                {
                    valres = installervalidator.Validate(installer, options =>
                    {
                        // Just validate the installer city
                        options.IncludeRuleSets("City");
                    });

                    this.IsCityValid = valres.Errors.FirstOrDefault(
                        x => x.PropertyName == "City") == null;
                    if (this.IsCityValid)
                    {
                        this.CityErrors = "";
                    }
                    else
                    {
                        errors = valres.Errors.Where(x => x.PropertyName == "City");
                        this.CityErrors = 
                            ValidatableViewModel.ValidationErrorsToString(errors);
                    }
                }
                else if (propertyname == "Country")
                {
                    valres = installervalidator.Validate(installer, options =>
                    {
                        // Just validate the installer country
                        options.IncludeRuleSets("Country");
                    });

                    this.IsCountryValid = valres.Errors.FirstOrDefault(
                        x => x.PropertyName == "Country") == null;
                    if (this.IsCountryValid)
                    {
                        this.CountryErrors = "";
                    }
                    else
                    {
                        errors = valres.Errors.Where(x => x.PropertyName == "Country");
                        this.CountryErrors = 
                            ValidatableViewModel.ValidationErrorsToString(errors);
                    }
                }
                else if (propertyname == "State")
                {
                    valres = installervalidator.Validate(installer, options =>
                    {
                        // Just validate the installer state
                        options.IncludeRuleSets("State");
                    });

                    this.IsStateValid = valres.Errors.FirstOrDefault(
                        x => x.PropertyName == "State") == null;
                    if (this.IsStateValid)
                    {
                        this.StateErrors = "";
                    }
                    else
                    {
                        errors = valres.Errors.Where(x => x.PropertyName == "State");
                        this.StateErrors = 
                            ValidatableViewModel.ValidationErrorsToString(errors);
                    }
                }
                else if (propertyname == "PostCode")
                {
                    valres = installervalidator.Validate(installer, options =>
                    {
                        // Just validate the installer postcode
                        options.IncludeRuleSets("PostCode");
                    });

                    this.IsPostCodeValid = valres.Errors.FirstOrDefault(
                        x => x.PropertyName == "PostCode") == null;
                    if (this.IsPostCodeValid)
                    {
                        this.PostCodeErrors = "";
                    }
                    else
                    {
                        errors = valres.Errors.Where(x => x.PropertyName == "PostCode");
                        this.PostCodeErrors = 
                            ValidatableViewModel.ValidationErrorsToString(errors);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during validation is logged and swallowed, and the flags keep
                // their previous values. A field whose validation keeps throwing therefore keeps
                // Create disabled unless it had already been marked valid.
                Log.Error(ex);
            }
            finally
            {
                Log.Trace("Exited Validate()");
            }
        }

        /// <summary>Create the new project. If we create the project successfully,
        /// close this dialog and return true as the result. Otherwise log the error
        /// and show it to the user in an error dialog.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Create
        {
            get;
            set;
        }
        private async Task ExecuteCreate()
        {
            Log.Trace("Entered ExecuteCreate");
            Log.Debug($"{nameof(DialogResult)} = {DialogResult}");
            try
            {
                // We assume the caller has figured out the path from the C-Gate base
                // working directory, so we only need to encode the project name, so to
                // speak.
                await this.projectservice.CreateProjectAsync(name);
                // The project has to exist before its description and owner details can be set, so
                // these calls stay in this order. If a later call throws, the earlier steps are
                // not undone here. The error dialog is shown and DialogResult is left unchanged.
                await this.projectservice.SetProjectDescriptionAsync(name, this.Description);
                Installer installer = CreateOwner();
                await this.projectservice.SetOwnerDetailsAsync(name, installer);
                // DialogResult becomes true only after all three service calls have completed
                // without throwing.
                this.DialogResult = true;
            }
            catch (CommandException ex)
            {
                // Command failures also log the server code and server message, which the user
                // does not see. The error dialog gets only ex.Message.
                Log.Error($"{ex.GetType().Name}: {ex.Message} ({ex.ServerCode}: {ex.ServerMessage})");
                await this.dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Projects.Project_Create, ex.Message, null);
            }
            catch (Exception ex)
            {
                // Any other failure reaches the user the same way, with only the exception type
                // name and message logged.
                Log.Error(ex.GetType().Name + ": " + ex.Message);
                await this.dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Projects.Project_Create, ex.Message, null);
            }
            finally
            {
                Log.Trace("Exited ExecuteCreate");
            }
        }

        /// <summary>Cancel the new project, ie. don't create a new project. Close this
        /// dialog and return false as the result.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Cancel
        {
            get;
            set;
        }
        public void ExecuteCancel()
        {
            Log.Trace("Entered ExecuteCancel");
            // Cancel only records the result and makes no project service call.
            this.DialogResult = false;
            Log.Debug($"{nameof(DialogResult)} = {DialogResult}");
            Log.Trace("Exited ExecuteCancel");
        }

        /// <summary>Helper function to create a new Installer dataobject from the
        /// current customer contact data values in the new project creation dialog.
        /// </summary>
        /// <returns>Instance of the Installer dataobject type with the current values
        /// as input by the user in the new project creation dialog.</returns>
        private Installer CreateOwner()
        {
            // Null fields become "" so the installer validator never sees null, and every value is
            // trimmed. ExecuteCreate saves an Installer built by this same method, so what is
            // saved matches what was validated.
            var installer = new Installer
            {
                Name = this.CustomerContact?.Trim() ?? "",
                Country = this.Country?.Trim() ?? "", 
                State = this.State?.Trim() ?? "",
                PostCode = this.PostCode?.Trim() ?? "",
                City = this.City?.Trim() ?? "",
                Address = this.Address?.Trim() ?? "",
            };

            return installer;
        }
    }
}
