/*
 * Backs a dialog that resolves conflicts when a batch of entries is pasted into an address range.
 * The constructor checks each pasted entry against the range, the available addresses, the
 * existing entries and duplicates within the paste, and turns each failing entry into an editable
 * conflict row. A DynamicData pipeline, started when the view activates, keeps the full pasted
 * list and the filtered, sorted conflict rows in step. Throttled change streams re-wire each row's
 * validator callbacks and revalidate addresses and names. Paste, Skip and Cancel then fill
 * FinalEntries and set DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    using System.Reactive.Concurrency;
    using Splat;

    public class MultipleEntryConflictViewModel : BaseViewModel
    {
        #region Private Fields

        private readonly CompositeDisposable disposables = new();

        /// <summary>
        /// Receives every pasted entry from the cache, because it is bound before the conflict
        /// filter, so it also holds entries that never conflicted; validators and the final results
        /// read it.
        /// </summary>
        private readonly ObservableCollectionExtended<EntryRowModel> pastedentrieslist = new ObservableCollectionExtended<EntryRowModel>();

        /// <summary>
        /// Holds only the conflict rows, in the selected sort order; DisplayConflicts and the
        /// validation counter both point at this collection.
        /// </summary>
        private readonly ObservableCollectionExtended<NewEntryConflictRowModel> displayconflictobservablecollection = new ObservableCollectionExtended<NewEntryConflictRowModel>();

        /// <summary>
        /// Keyed by Index, so a pasted entry whose Index repeats an earlier one replaces it rather
        /// than adding a second row.
        /// </summary>
        private readonly SourceCache<EntryRowModel, int> pastedcache = new SourceCache<EntryRowModel, int>((n => n.Index));

        #endregion

        #region Constructors

        protected IxneNor.CBus.Commission.Classes.ConflictScreenLocalizationModel LocalizationTexts { get; set; }

        public MultipleEntryConflictViewModel(
            Range range,
            IEnumerable<int> availableaddress,
            IEnumerable<EntryRowModel> existingentries,
            IEnumerable<EntryRowModel> pastedentries,
            ISchedulerService scvc,
            CommissionPasteNodeType nodeType = CommissionPasteNodeType.UnSpecified,
            SecondaryWindow? window = null)
        {
            Log.Trace("Entered constructor MultipleEntryConflictViewModel");

            // Falls back to the service locator when no scheduler service is passed in.
            schedulerservice = scvc ?? Locator.Current.GetService<ISchedulerService>();
            // Addresses are editable only when no secondary window is supplied, and
            // node-type-specific wording is used only in that windowed case.
            this.CanEnableAddressColumn = window == null;

            var convertNaming = !this.CanEnableAddressColumn;
            this.LocalizationTexts = ConflictScreenLocalizationFactory.GetLocalizationTexts(convertNaming ? nodeType : CommissionPasteNodeType.UnSpecified);

            this.LoadBindingTexts();

            this.initialavailableaddresses = availableaddress;

            this.ObservablePastedCache = this.pastedcache.AsObservableCache();
            // Filled before the pipeline connects at activation, so the first Connect emits every
            // pasted entry at once.
            this.pastedcache.AddOrUpdate(pastedentries);
            this.ExistingEntries = existingentries;

            // A name passes only if it is non-blank, at most 32 characters, a valid C-Gate
            // parameter, unused by any existing entry and used once in the paste; two pasted
            // entries both named "Kitchen" give a count of 2, so both fail.
            Predicate<string> isvalidname = name =>
            {
                if (string.IsNullOrEmpty(name.Trim()))
                {
                    return false;
                }

                if (name.Length > 32)
                {
                    return false;
                }

                if (!CGateUtilities.IsValidCGateParameter(name))
                {
                    return false;
                }

                if (existingentries.Any(g => g.Name == name))
                {
                    return false;
                }

                if (pastedentries.Count(g => g.Name == name) > 1)
                {
                    return false;
                }

                return true;
            };

            // An address passes only if it lies within the range bounds inclusive, is in the
            // available list, appears once in the paste and is unused by existing entries; with
            // range 1..10, address 11 fails the first check.
            Predicate<int> isvalidaddress = address =>
            {
                if (address < range.Start.Value || address > range.End.Value)
                {
                    return false;
                }

                if (!availableaddress.Contains(address))
                {
                    return false;
                }

                if (pastedentries.Count(g => g.Address == address) > 1)
                {
                    return false;
                }

                if (existingentries.Any(x => x.Address == address))
                {
                    return false;
                }

                return true;
            };

            // Conflict indices are captured once here, so fixing a row later revalidates it but
            // never removes it from the displayed conflicts.
            var intialconflict = pastedentries
                .Where(x => !isvalidaddress(x.Address) || !isvalidname(x.Name))
                .Select(x => x.Index).ToList();

            bool IsConflicting(EntryRowModel x) => intialconflict.Contains(x.Index);

            NewEntryConflictRowModel NewEntryRowModel(EntryRowModel row) =>
                this.CreateConflictRow(range, availableaddress, row, nodeType);

            SortParameters = new SortParameterData<NewEntryConflictRowModel>();
            this.ConfigureSortParameters();

            // Each change of the selected sort item pushes its comparer into the pipeline's Sort,
            // re-ordering the displayed rows.
            var sort = SortParameters.WhenAnyValue(x => x.SelectedItem).Select(o => o.Comparer);

            this.WhenActivated(disposable =>
            {
                // Collection changes are marshalled to the dispatcher; the full list is bound
                // first, then entries are filtered to the captured conflicts, wrapped as editable
                // rows, sorted and bound for display.
                this.ObservablePastedCache.Connect()
                    .ObserveOn(this.schedulerservice.Dispatcher)
                    .Bind(this.pastedentrieslist)
                    .Filter(IsConflicting)
                    .Transform(NewEntryRowModel)
                    .Sort(sort)
                    .Bind(this.displayconflictobservablecollection)
                    .Subscribe()
                    .DisposeWith(disposable);

                DisplayConflicts = this.displayconflictobservablecollection;
                // Wraps the display collection so the command conditions below can watch its
                // ValidationErrorCount.
                ValidationDisplayConflictsCounter = new ValidationResultItemGroup<NewEntryConflictRowModel>(this.displayconflictobservablecollection);

                // Merges every row's Address and Index into one stream; the 2 ms throttle
                // collapses bursts to the last (Address, Index) pair before revalidation.
                this.displayconflictobservablecollection.ToObservableChangeSet()
                    .MergeMany(i => i.WhenAnyValue(x => x.Address, x => x.Index))
                    .Throttle(TimeSpan.FromMilliseconds(2), this.schedulerservice.Dispatcher)
                    .Subscribe(OnDisplayConflictAddressChanged)
                    .DisposeWith(disposable);

                // Same merge for Name changes; only the fact of a change matters, so the value is
                // discarded.
                this.displayconflictobservablecollection.ToObservableChangeSet()
                    .MergeMany(i => i.WhenAnyValue(x => x.Name, x => x.Index))
                    .Throttle(TimeSpan.FromMilliseconds(2), this.schedulerservice.Dispatcher)
                    .Subscribe(_ => this.OnDisplayConflictNameChanged())
                    .DisposeWith(disposable);
            });

            // Paste is enabled only when no row has a validation error.
            var canPaste = this.WhenAnyValue(x => x.ValidationDisplayConflictsCounter.ValidationErrorCount, (x) => x == 0);

            // Skip needs at least one error but fewer errors than pasted entries: 5 pasted with 2
            // errors enables it, 2 pasted with 2 errors or any count with 0 errors disables it.
            var canSkip = this.WhenAnyValue(x => x.ValidationDisplayConflictsCounter.ValidationErrorCount, x => x.ObservablePastedCache,
                (x, y) => y.Count > x && x != 0);

            Paste = ReactiveCommand.Create(this.ExecutePaste, canPaste);
            Skip = ReactiveCommand.Create(this.ExecuteSkip, canSkip);
            Cancel = ReactiveCommand.Create(this.ExecuteCancel);

            Log.Trace("Exited constructor MultipleEntryConflictViewModel");
        }

        #endregion

        #region Public Properties

        public bool CanEnableAddressColumn { get; }

        public IObservableCache<EntryRowModel, int> ObservablePastedCache { get; }

        public IEnumerable<EntryRowModel> ExistingEntries { get; }

        public IObservableCollection<NewEntryConflictRowModel> DisplayConflicts
        {
            get => this.displayconflicts;
            private set => this.RaiseAndSetIfChanged(ref this.displayconflicts, value);
        }

        public ValidationResultItemGroup<NewEntryConflictRowModel> ValidationDisplayConflictsCounter
        {
            get => this.validationdisplayconflictscounter;
            private set => this.RaiseAndSetIfChanged(ref this.validationdisplayconflictscounter, value);
        }

        public IEnumerable<IEntryRowModel> FinalEntries { get; private set; }

        public SortParameterData<NewEntryConflictRowModel> SortParameters { get; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds one editable row per conflicting entry, each with its own validator bound to the
        /// range and node type.
        /// </summary>
        private NewEntryConflictRowModel CreateConflictRow(Range range, IEnumerable<int> availableaddress, EntryRowModel row,
            CommissionPasteNodeType nodeType)
        {
            var entryValidator = new EntryConflictViewModelValidator(range, nodeType);
            var isApplicationTemplate = nodeType == CommissionPasteNodeType.Application;
            var isApplicationDefaultWithName = CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME.Keys.Contains(row.Address);
            var isAddressInRange = row.Address >= range.Start.Value && row.Address <= range.End.Value;
            var isAddressOutsideApplicationRange = row.Address < 48 || row.Address > 127;

            // The address cell is locked only when both hold: an application template with the
            // address inside the range, and a default-named application address outside 48 to 127.
            var overideCanEnableAddressColumn =
                !(isApplicationTemplate && isAddressInRange) || !(isApplicationDefaultWithName && isAddressOutsideApplicationRange);

            // Application templates offer only the available addresses from 48 to 127 inclusive.
            var updatedAvailableAddress = isApplicationTemplate
                ? availableaddress.Where(x => x >= 48 && x <= 127)
                : availableaddress;

            // The row shares the live pasted list, and its address column needs both the
            // dialog-level flag and the per-row override.
            var newrow = new NewEntryConflictRowModel(row.Index, row.Address, row.Name, entryValidator, updatedAvailableAddress,
                this.pastedentrieslist, this.CanEnableAddressColumn && overideCanEnableAddressColumn, this.schedulerservice);

            return newrow;
        }

        /// <summary>
        /// Re-wires every conflict row's name callbacks and revalidates Name; All is used only to
        /// visit each row, since the lambda always returns true.
        /// </summary>
        private void OnDisplayConflictNameChanged()
        {
            this.displayconflictobservablecollection.All(x =>
            {
                x.EntryValidator.IsUniqueNameFunc = isuniquename =>
                {
                    // UnionBy keeps the first item per Index, so a displayed row's edited values
                    // win over the original pasted entry with the same Index.
                    var matches = this.DisplayConflicts
                        .Select(i => i)
                        .UnionBy(this.pastedentrieslist.Select(i => i), i => i.Index);

                    // A name is unique when no other Index carries it; the row's own Index is
                    // skipped so it does not clash with itself.
                    return !matches.Any(g => g.Index != x.Index && g.Name == isuniquename);
                };

                x.EntryValidator.IsExistingNameFunc = isuniquename =>
                {
                    // Existing entries at this row's own address are ignored when checking for a
                    // clash with an existing name.
                    return this.ExistingEntries.Any(g => g.Address != x.Address && g.Name == isuniquename);
                };

                x.Validate(nameof(NewEntryConflictRowModel.Name));

                return true;
            });
        }

        /// <summary>
        /// The tuple is (Address, Index) of the row whose change triggered the call.
        /// </summary>
        private void OnDisplayConflictAddressChanged((int, int) row)
        {
            this.displayconflictobservablecollection.All(x =>
            {
                x.EntryValidator.IsUniqueAddressFunc = isuniqueaddress =>
                {
                    // Same merge as for names: edited conflict rows first, then the remaining
                    // pasted entries by Index.
                    var matches = this.DisplayConflicts
                        ?.Select(i => i)
                        .UnionBy(this.pastedentrieslist.Select(i => i), i => i.Index);

                    return !matches.Any(g => g.Index != x.Index && g.Address == isuniqueaddress);
                };

                x.EntryValidator.IsExistingAddressFunc = isuniqueaddress =>
                {
                    // Unlike the name check, any existing entry with this address counts, whatever
                    // the row's address.
                    return this.ExistingEntries.Any(i => i.Address == isuniqueaddress);
                };

                // An address counts as available if it was in the initial available list or is
                // held by an existing entry.
                x.EntryValidator.IsAvailableAddressFunc = isuniqueaddress =>
                {
                    var isInitalAvailableAddress = this.initialavailableaddresses.Any(i => i == isuniqueaddress);
                    var isNonInitalAvailableAddress = false;

                    if (!isInitalAvailableAddress)
                    {
                        isNonInitalAvailableAddress = this.ExistingEntries.Any(i => i.Address == isuniqueaddress);
                    }

                    return isInitalAvailableAddress || isNonInitalAvailableAddress;
                };

                var matches = this.DisplayConflicts
                    .Select(i => i)
                    .UnionBy(this.pastedentrieslist.Select(i => i), i => i.Index);

                // Passes the triggering row's Index and the current merged entries so each row can
                // refresh its offered addresses.
                x.UpdateInitialAvailableAddress(row.Item2, matches);

                x.Validate(nameof(NewEntryConflictRowModel.Address));

                return true;

            });

            // Cross validate Name as well
            this.OnDisplayConflictNameChanged();
        }

        /// <summary>
        /// Offers four orders, by address or name, ascending or descending; the first added,
        /// address ascending, is selected by default.
        /// </summary>
        private void ConfigureSortParameters()
        {
            SortParameters.Add(new SortContainer<NewEntryConflictRowModel>(SortParameters, Networks.Sort_AddressAscending,
                SortExpressionComparer<NewEntryConflictRowModel>.Ascending(m => m.Address)));

            SortParameters.Add(new SortContainer<NewEntryConflictRowModel>(SortParameters, Networks.Sort_AddressDescending,
                SortExpressionComparer<NewEntryConflictRowModel>.Descending(m => m.Address)));

            SortParameters.Add(new SortContainer<NewEntryConflictRowModel>(SortParameters, Networks.Sort_NameAscending,
                SortExpressionComparer<NewEntryConflictRowModel>.Ascending(m => m.Name)));

            SortParameters.Add(new SortContainer<NewEntryConflictRowModel>(SortParameters, Networks.Sort_NameDescending,
                SortExpressionComparer<NewEntryConflictRowModel>.Descending(m => m.Name)));

            SortParameters.SelectedItem = SortParameters.SortItems.FirstOrDefault();
        }

        #region Reactive Commands

        public ReactiveCommand<Unit, Unit> Paste { get; private set; }

        /// <summary>
        /// Result is every conflict row with its edits plus the pasted entries that never
        /// conflicted, merged by Index; it is a deferred query over the live collections.
        /// </summary>
        private void ExecutePaste()
        {
            try
            {
                Log.Trace("Entered ExecutePaste");
                this.FinalEntries = this.DisplayConflicts.Select(x => x).UnionBy(this.pastedentrieslist.Select(x => x), x => x.Index);
                this.DialogResult = true;
            }
            finally
            {
                Log.Trace("Exited ExecutePaste");
            }
        }

        public ReactiveCommand<Unit, Unit> Skip { get; private set; }

        /// <summary>
        /// Drops conflict rows that still have errors: 5 pasted with 2 conflicts, one of them
        /// fixed, yields 4 final entries.
        /// </summary>
        private void ExecuteSkip()
        {
            try
            {
                Log.Trace("Entered ExecuteSkip");

                var alwayspassed = this.DisplayConflicts.Where(x => !x.HasValidationError).Select(x => x);
                // Non-conflicting pasted entries are those whose Index matches no displayed
                // conflict row.
                var alwayspasseddefaults = this.pastedentrieslist.Where(x => !this.DisplayConflicts.Any(y => x.Index == y.Index));

                this.FinalEntries = alwayspassed.UnionBy(alwayspasseddefaults, x => x.Index);
                this.DialogResult = true;
            }
            finally
            {
                Log.Trace("Exited ExecuteSkip");
            }
        }

        public ReactiveCommand<Unit, Unit> Cancel { get; private set; }

        /// <summary>
        /// Discards all entries and reports a negative dialog result.
        /// </summary>
        private void ExecuteCancel()
        {
            try
            {
                Log.Trace("Entered ExecuteCancel");
                this.FinalEntries = Enumerable.Empty<EntryRowModel>();
                this.DialogResult = false;
            }
            finally
            {
                Log.Trace("Exited ExecuteCancel");
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Copies titles and button text from LocalizationTexts, which must already be set, as the
        /// constructor does before calling this.
        /// </summary>
        internal void LoadBindingTexts()
        {
            this.Title = this.LocalizationTexts.title;
            this.Header = this.LocalizationTexts.header;
            this.Description = this.LocalizationTexts.description;
            this.ConfirmationButtonText = this.LocalizationTexts.confirmationbuttontext;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// The disposed flag makes repeated calls return early; owned disposables are released only
        /// on explicit disposal.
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

        #endregion

        #endregion

        #region Private Fields

        private ISchedulerService schedulerservice;
        private bool disposed;
        private bool? dialogresult;
        private IObservableCollection<NewEntryConflictRowModel> displayconflicts;
        private ValidationResultItemGroup<NewEntryConflictRowModel> validationdisplayconflictscounter;
        /// <summary>
        /// The available addresses given at construction, used by each row's availability check.
        /// </summary>
        private IEnumerable<int> initialavailableaddresses;

        #region Binding Texts

        private string title;
        private string header;
        private string description;
        private string confirmbuttontext;

        #endregion

        #endregion

        #region Public Propeties

        /// <summary>
        /// Gets or sets the dialog result.
        /// </summary>
        public bool? DialogResult
        {
            get => dialogresult;
            set => this.RaiseAndSetIfChanged(ref dialogresult, value);
        }

        #region Binding Texts

        public string Title
        {
            get => title;
            protected set => this.RaiseAndSetIfChanged(ref title, value);
        }

        public string Header
        {
            get => header;
            protected set => this.RaiseAndSetIfChanged(ref header, value);
        }

        public string Description
        {
            get => description;
            protected set => this.RaiseAndSetIfChanged(ref description, value);
        }

        public string ConfirmationButtonText
        {
            get => confirmbuttontext;
            protected set => this.RaiseAndSetIfChanged(ref confirmbuttontext, value);
        }

        #endregion

        #endregion
    }
}
