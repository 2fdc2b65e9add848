/*
 * Holds the editable address and name of one entry row and validates them per property with the
 * supplied EntryConflictViewModelValidator. The constructor first fills a source list of free
 * addresses, leaving out those that pasted entries use, and binds it to AvailableAddresses. It
 * then watches Name and Address, so each change reruns Validate for that property. Validate writes
 * errors and warnings into per-property validation states. Reactive pipelines combine the two
 * states into joined error and warning texts and the HasValidationError and HasOnlyWarnings flags,
 * all published through the scheduler service's dispatcher. Disposal ends the binding and watches
 * held in the shared disposables.
 */
namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using DynamicData;
    using DynamicData.Binding;
    using FluentValidation;
    using FluentValidation.Results;
    using ReactiveUI;
    using Services;
    using IxneNor.CBus.Services;
    using IxneNor.CBus.Commission.ViewModels;
    using IxneNor.CBus.Language;
    using Splat;

    [ExcludeFromCodeCoverage]
    public class NewEntryConflictRowModel : EntryRowModel, IValidationResultItemModel
    {
        #region Public Properties
        public bool CanEnableAddressCombobox { get; }

        #region Private Fields
        private bool disposed;
        #endregion

        /// <summary>
        /// A mirror of availableaddresses, filled here only through the Bind in the constructor.
        /// </summary>
        public ObservableCollectionExtended<int> AvailableAddresses { get; private set; } = [];

        public PropertyValidationState AddressValidation { get; }

        public readonly SourceList<int> availableaddresses = new();

        private readonly ISchedulerService schedulerservice;

        private readonly EntryConflictViewModelValidator validator;

        public PropertyValidationState NameValidation { get; }

        public EntryConflictViewModelValidator EntryValidator { get { return this.validator; } }

        public bool HasAddressError
        {
            get => this.hasaddresserror;
            set => this.RaiseAndSetIfChanged(ref this.hasaddresserror, value);
        }

        public bool HasAddressWarning
        {
            get => this.hasaddresswarning;
            set => this.RaiseAndSetIfChanged(ref this.hasaddresswarning, value);
        }

        public bool HasNoneorOnlyNameUniqueError
        {
            get => this.hasonlynameuniqueerror;
            set => this.RaiseAndSetIfChanged(ref this.hasonlynameuniqueerror, value);
        }

        public string ValidationErrors => this.validationerrors.Value;

        public string ValidationWarnings => this.validationwarning.Value;

        public bool HasValidationError => this.hasvalidationerror.Value;

        public bool HasOnlyWarnings => this.hasvalidationwarning.Value;
        #endregion

        /// <summary>
        /// When scvc is null, the scheduler service is looked up from Splat's locator, and its
        /// Dispatcher is used for every derived property and validation state. canenablecombobox
        /// only sets CanEnableAddressCombobox.
        /// </summary>
        public NewEntryConflictRowModel(int entryindex, int entryaddress, string entryname, EntryConflictViewModelValidator conflictvalidator, IEnumerable<int> initialavailableaddresslist, IObservableCollection<EntryRowModel> pastedentries, bool canenablecombobox = true, ISchedulerService scvc = null)
                     : base(entryindex, entryaddress, entryname, initialavailableaddresslist)
        {
            this.Log.Trace("Entered constructor NewEntryConflictRowModel");
            this.validator = conflictvalidator;
            this.CanEnableAddressCombobox = canenablecombobox;

            // Initialise the scheduler service used for marshalling UI changes
            this.schedulerservice = scvc ?? Splat.Locator.Current.GetService<ISchedulerService>();

            // The source list is filled before Connect, so the Bind below pushes the initial
            // addresses into AvailableAddresses as its first change set.
            this.UpdateInitialAvailableAddress(entryindex, pastedentries);

            this.availableaddresses.Connect()
                .Bind(AvailableAddresses)
                .Subscribe()
                .DisposeWith(this.disposables);
            // WhenAnyValue emits the current value on subscribe, so Validate runs for Name and
            // Address right here, which requires the validator assigned above. These first runs
            // create the validation states that the next two lines fetch.
            this.EnableValidation(v => v.Name);
            this.EnableValidation(v => v.Address);
            this.AddressValidation = this.GetValidationState("Address");
            this.NameValidation = this.GetValidationState("Name");

            // A combined text is produced only when both states have error strings. Joining with
            // CRLF and trimming removes the blank line left by an empty side. Example: an empty
            // address error and the name error "Name must be unique" give just "Name must be
            // unique".
            this.validationerrors = this.WhenAnyValue(
                    x => x.AddressValidation.ErrorString,
                    x => x.NameValidation.ErrorString)
                .WhereNotNull()
                .Where(x => x.Item1 != null && x.Item2 != null)
                .Select(errors => string.Join("\r\n", errors.Item1, errors.Item2).Trim())
                .ToProperty(this, nameof(this.ValidationErrors), scheduler: this.schedulerservice.Dispatcher);

            this.hasvalidationerror =
                this.WhenAnyValue(x => x.ValidationErrors)
                    .WhereNotNull()
                    .Select(x => !string.IsNullOrEmpty(x))
                    .ToProperty(this, nameof(this.HasValidationError), scheduler: this.schedulerservice.Dispatcher);

            // Union lists the name warnings first and drops duplicates across the two states, so a
            // warning reported for both properties appears once.
            this.validationwarning = this.WhenAnyValue(
                    x => x.NameValidation.Warnings,
                    x => x.AddressValidation.Warnings)
                .Where(x => x.Item1 != null && x.Item2 != null)
                .Select(warning => warning.Item1.Union(warning.Item2))
                .Select(warning => string.Join("\r\n", warning).Trim())
                .ToProperty(this, nameof(this.ValidationWarnings), scheduler: this.schedulerservice.Dispatcher);

            // True only when there is warning text and no error, so a row with both errors and
            // warnings reports false.
            this.hasvalidationwarning = this.WhenAnyValue(x => x.ValidationWarnings, x => x.HasValidationError)
                .Select(x => !string.IsNullOrEmpty(x.Item1) && x.Item2 == false)
                .ToProperty(this, nameof(this.HasOnlyWarnings), scheduler: this.schedulerservice.Dispatcher);

            this.Log.Trace("Exited constructor NewEntryConflictRowModel");
        }

        #region Public Methods
        /// <summary>
        /// Builds the address choices for the row with index pindex. This row's current Address
        /// comes first when pastedentries contains an entry with that index, followed by each
        /// initially available address that no pasted entry uses. The source list is edited only
        /// when its members differ from that result as sets; a difference only in order or
        /// duplicates triggers nothing. pastedentries is enumerated without a null check.
        /// </summary>
        public void UpdateInitialAvailableAddress(int pindex, IEnumerable<EntryRowModel> pastedentries)
        {
            var filteralladdressesfrompastedentries = this.InitialAvailableAddresses.Where(x => pastedentries.Any(g => g.Address == x) == false).ToList();
            var finalavailableAddresses = new List<int>(); // Final list of available addresses to be displayed in the combobox after updating initially
            if (pastedentries.Any(x => x.Index == pindex))
            {
                finalavailableAddresses.Add(Address); // only if row index is found in pasted entries, it means that the address is overriden by pastes
            }

            finalavailableAddresses.AddRange(filteralladdressesfrompastedentries);

            if (finalavailableAddresses.Except(this.availableaddresses.Items).Any() || this.availableaddresses.Items.Except(finalavailableAddresses).Any())
            {
                // Edits in place inside one Edit call. Unwanted items are removed first; if the
                // list is then empty, the result is added in order, otherwise the missing items
                // are appended, so existing addresses keep their positions. Example: initial
                // [1,2,3] and a pasted entry at this index with this row's Address 2 give [2,1,3].
                // If the list held [1,3,4], 4 is removed and 2 appended, giving [1,3,2].
                this.availableaddresses.Edit(innerlist =>
                {
                    foreach (var item in innerlist.ToList())
                    {
                        if (!finalavailableAddresses.Contains(item))
                        {
                            innerlist.Remove(item);
                        }
                    }

                    if (innerlist.Count == 0)
                    {
                        innerlist.AddRange(finalavailableAddresses);
                    }
                    else
                    {
                        foreach (var item in finalavailableAddresses)
                        {
                            if (!innerlist.Contains(item))
                            {
                                innerlist.Add(item);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs the validator for this one property only and sorts the failures by severity into
        /// the property's state. Error messages go to Errors, Warning messages go to Warnings, and
        /// other severities are dropped. IsValid stays true when only warnings were found, and a
        /// null property name does nothing.
        /// </summary>
        public override void Validate(string propertyname)
        {
            if (propertyname is string notnullpropertyname)
            {
                var result = this.validator.Validate(this, strategy => strategy.IncludeProperties(notnullpropertyname));
                var state = this.GetValidationState(propertyname);
                state.Errors = result.Errors?.Where(x => x.Severity == Severity.Error).Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
                state.Warnings = result.Errors?.Where(x => x.Severity == Severity.Warning).Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
                state.IsValid = result.IsValid || !state.Errors.Any();

                if (propertyname == nameof(this.Address))
                {
                    this.HasAddressError = state.Errors.Any();
                    this.HasAddressWarning = state.Warnings.Any();
                }
                else if (propertyname == nameof(this.Name))
                {
                    var statepropertyname = state.PropertyName;
                    var nameuniqueerrortext = Networks.Validation_Unique.Replace("{PropertyName}", statepropertyname);
                    // True when the name is valid, or when its single error is the localized
                    // uniqueness message with {PropertyName} replaced by the state's property
                    // name. Example: errors [that message] give true; that message plus any other
                    // error gives false.
                    this.HasNoneorOnlyNameUniqueError = state.IsValid == true || state.Errors.Count() == 1 && state.Errors.Any(x => x == nameuniqueerrortext);
                }
            }
        }

        #endregion

        #region Private Methods
        private readonly CompositeDisposable disposables = new();
        private readonly Dictionary<string, PropertyValidationState> validationstates = new();
        private readonly ObservableAsPropertyHelper<bool> hasvalidationerror;
        private readonly ObservableAsPropertyHelper<string> validationerrors;
        private readonly ObservableAsPropertyHelper<bool> hasvalidationwarning;
        private readonly ObservableAsPropertyHelper<string> validationwarning;

        /// <summary>
        /// Creates a state for each property name on first request and returns the same instance
        /// after that, so the states fetched in the constructor are the ones Validate updates. Keys
        /// are case-sensitive.
        /// </summary>
        private PropertyValidationState GetValidationState(string propertyname)
        {
            if (!this.validationstates.ContainsKey(propertyname))
            {
                this.validationstates[propertyname] = new PropertyValidationState(propertyname, this.schedulerservice.Dispatcher);
            }

            return this.validationstates[propertyname];
        }

        private void EnableValidation<TRet>(System.Linq.Expressions.Expression<Func<NewEntryConflictRowModel, TRet>> property1)
        {
            // The name comes from the member in the lambda body, so v => v.Address yields
            // "Address", the same key that GetValidationState uses and that Validate checks.
            var propertyname = property1.Body.GetMemberInfo().Name;
            this.WhenAnyValue(property1)
                .Subscribe(value => this.Validate(propertyname))
                .DisposeWith(this.disposables);
        }
        private bool hasaddresserror;
        private bool hasaddresswarning;
        private bool hasonlynameuniqueerror;

        #endregion

        /// <summary>
        /// Guards against repeated disposal. The subscriptions are released only on an explicit
        /// Dispose, while the base class is called in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
}
