/*
 * Drives a catalog filter panel: it mirrors the catalog service's categories onto the dispatcher
 * and, on each category change, picks the first category, rebuilds the applied criteria and runs
 * Refresh. Refresh rebuilds the modified, checked and preview-criteria lists from every category
 * item. The preview criteria and the throttled search text together filter the device cache into a
 * live count, which is turned into display text. Apply, Cancel and Clear hand the pending changes
 * to the catalog service and close the panel. Dispose releases the category subscription kept in
 * disposables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public class LibraryFilterViewModel : BaseViewModel
{
    /// <summary>
    /// Holds the category-binding subscription so Dispose can end it.
    /// </summary>
    private readonly CompositeDisposable disposables;
    /// <summary>
    /// Makes a second Dispose call a no-op.
    /// </summary>
    private bool disposed;

    private readonly IDialogService dialogservice;
    private readonly ICatalogService catalogservice;
    private readonly ISchedulerService schedulerservice;

    private CatalogCategory? selectedCategory;
    private bool isFilterOpen;
    /// <summary>
    /// Applied criteria: items that are checked and have no pending change, as "Category - Item"
    /// strings.
    /// </summary>
    private List<string> filterCriteria;
    /// <summary>
    /// Criteria from every currently checked item, pending changes included, used only for the
    /// preview count.
    /// </summary>
    private List<string> previewFilterCriteria;

    private readonly ObservableAsPropertyHelper<string> previewResultsCounthelper;
    private readonly ObservableAsPropertyHelper<int> previewResultsCountIntegerhelper;
    /// <summary>
    /// Holds one true per modified item, so only its Count carries meaning.
    /// </summary>
    private List<bool> filterModified;
    /// <summary>
    /// Holds one true per checked item; only its Count is read.
    /// </summary>
    private List<bool> filterIsAnyChecked;

    private string searchtext = "";

    /// <summary>
    /// Filled from the category cache; more than 25 changes in one batch reset the collection
    /// instead of updating it item by item.
    /// </summary>
    public IObservableCollection<CatalogCategory> CatalogCategory { get; set; } = new ObservableCollectionExtended<CatalogCategory>();

    public LibraryFilterViewModel(IDialogService? dialogsvc = default, ICatalogService? catalogsvc = default, ISchedulerService? schedulersvc = default)
    {
        Log.Trace("Entered constructor (LibraryFilterViewModel)");

        disposables = new CompositeDisposable();
        filterCriteria = new List<string>();
        previewFilterCriteria = new List<string>();
        filterModified = new List<bool>();
        filterIsAnyChecked = new List<bool>();

        // Each service falls back to Splat's Locator when not passed in; the null-forgiving
        // operator means an unregistered service fails on first use.
        dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>()!;
        catalogservice = catalogsvc ?? Locator.Current.GetService<ICatalogService>()!;
        schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>()!;

        catalogservice.ObservableCategoryCache
                      .Connect()
                      .ObserveOn(schedulerservice.Dispatcher)
                      .Bind(CatalogCategory, 25)
                      .Subscribe(_ =>
                      {
                          // Every cache change resets the selection to the first category, or null
                          // when there are none.
                          SelectedCategory = CatalogCategory.FirstOrDefault();
                          // Flattens to category and item pairs; an item checked as "Dimmer" in
                          // "Lighting" gives "Lighting - Dimmer".
                          FilterCriteria = CatalogCategory.SelectMany(x => x.Items, (c, m) => new { c, m })
                                                          .Where(x => x.m.IsChecked.Current && !x.m.IsChecked.IsModified)
                                                          .Select(x => x.c.Name + " - " + x.m.Item).ToList();

                          // Rebuilds the preview lists so the count and command guards follow the
                          // new category data.
                          Refresh.Execute().Subscribe();
                      })
                      .DisposeWith(disposables);

        // Waits for a 0.2 second pause in typing before building a new search predicate.
        IObservable<Func<CatalogDevice, bool>> searchFilter = this.WhenValueChanged(x => x.SearchText)
                                                                  .Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher)
                                                                  .Select(BuildFilter);

        // RefreshFilterState always assigns a new list, so each refresh sends a fresh criteria
        // predicate.
        IObservable<Func<CatalogDevice, bool>> previewCriteria = this.WhenValueChanged(x => x.PreviewFilterCriteria)
                                                                     .Select(BuildCriteriaFilter);

        // A device is counted only when it passes both the search and the criteria predicate; the
        // count is re-evaluated whenever either predicate or the device cache changes.
        previewResultsCountIntegerhelper = catalogservice.ObservableDeviceCatalogCache.Connect()
                                                                                       .ObserveOn(schedulerservice.Dispatcher)
                                                                                       .Filter(searchFilter)
                                                                                       .Filter(previewCriteria)
                                                                                       .Count()
                                                                                       .ToProperty(this, x => x.PreviewShowResultsCount);

        // A count of 0 gives the no-results text; any other count, for example 12, is formatted
        // into the show-results text.
        previewResultsCounthelper = this.WhenAnyValue(x => x.PreviewShowResultsCount)
                                        .Select(x => x == 0 ? Library.NoResults : string.Format(Library.ShowResultsCount, x))
                                        .ToProperty(this, x => x.PreviewShowResultsCountText);

        // Apply is enabled only when at least one item has a pending change and the preview count
        // is not zero.
        var modifiedItemsFilter = this.WhenAnyValue(x => x.FilterModified, x => x.PreviewShowResultsCount)
                                      .Select(x => x.Item1.Count != 0 && x.Item2 != 0);

        // Clear is enabled only while at least one item is checked.
        var selectedItemsFilter = this.WhenAnyValue(x => x.FilterIsAnyChecked)
                                      .Select(x => x.Count != 0);

        Refresh = ReactiveUI.ReactiveCommand.Create(RefreshFilterState);
        Apply = ReactiveUI.ReactiveCommand.CreateFromTask(ExecuteApply, modifiedItemsFilter);
        Cancel = ReactiveUI.ReactiveCommand.CreateFromTask(ExecuteCancel);
        Clear = ReactiveUI.ReactiveCommand.CreateFromTask(ExecuteClear, selectedItemsFilter);

        Log.Trace("Exited constructor (LibraryFilterViewModel)");
    }

    public ReactiveCommand<Unit, Unit> Refresh { get; private set; }
    public ReactiveCommand<Unit, Unit> Apply { get; private set; }
    public ReactiveCommand<Unit, Unit> Cancel { get; private set; }
    public ReactiveCommand<Unit, Unit> Clear { get; private set; }

    public CatalogCategory? SelectedCategory { get => selectedCategory; set => this.RaiseAndSetIfChanged(ref selectedCategory, value); }
    public bool IsFilterOpen { get => isFilterOpen; set => this.RaiseAndSetIfChanged(ref isFilterOpen, value); }
    private List<string> PreviewFilterCriteria { get => previewFilterCriteria; set => this.RaiseAndSetIfChanged(ref previewFilterCriteria, value); }
    private int PreviewShowResultsCount => previewResultsCountIntegerhelper.Value;
    public string PreviewShowResultsCountText => previewResultsCounthelper.Value;

    public List<string> FilterCriteria { get => filterCriteria; set => this.RaiseAndSetIfChanged(ref filterCriteria, value); }
    private List<bool> FilterModified { get => filterModified; set => this.RaiseAndSetIfChanged(ref filterModified, value); }
    private List<bool> FilterIsAnyChecked { get => filterIsAnyChecked; set => this.RaiseAndSetIfChanged(ref filterIsAnyChecked, value); }
    public string SearchText { get => searchtext; set => this.RaiseAndSetIfChanged(ref searchtext, value); }

    /// <summary>
    /// Commits pending changes; on failure the error is logged, the command does not fault, and the
    /// panel stays open because IsFilterOpen is not reset.
    /// </summary>
    private async Task ExecuteApply()
    {
        Log.Trace("Entered ExecuteApply");
        try
        {
            await catalogservice.ApplyFilterChanges();
            IsFilterOpen = false;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error in ExecuteApply");
        }
        finally
        {
            Log.Trace("Exited ExecuteApply");
        }
    }

    /// <summary>
    /// Discards pending changes through the catalog service; errors are logged and leave the panel
    /// open.
    /// </summary>
    private async Task ExecuteCancel()
    {
        Log.Trace("Entered ExecuteCancel");
        try
        {
            await catalogservice.CancelFilterChanges();
            IsFilterOpen = false;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error in ExecuteCancel");
        }
        finally
        {
            Log.Trace("Exited ExecuteCancel");
        }
    }

    /// <summary>
    /// Asks the catalog service to clear the filter and then closes the panel; a failure is logged
    /// and the panel stays open.
    /// </summary>
    private async Task ExecuteClear()
    {
        Log.Trace("Entered ExecuteClear");
        try
        {
            await catalogservice.ClearFilterChanges();
            IsFilterOpen = false;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error in ExecuteClear");
        }
        finally
        {
            Log.Trace("Exited ExecuteClear");
        }
    }

    /// <summary>
    /// Walks all items of all categories three times. Each assignment is a new list, so change
    /// notifications always fire and the Apply and Clear guards and the preview count re-evaluate
    /// even when the contents are unchanged.
    /// </summary>
    private void RefreshFilterState()
    {
        FilterModified = CatalogCategory.SelectMany(x => x.Items, (c, m) => new { c, m })
                                        .Where(x => x.m.IsChecked.IsModified)
                                        .Select(x => x.m.IsChecked.IsModified).ToList();

        FilterIsAnyChecked = CatalogCategory.SelectMany(x => x.Items, (c, m) => new { c, m })
                                            .Where(x => x.m.IsChecked.Current)
                                            .Select(x => x.m.IsChecked.Current).ToList();

        PreviewFilterCriteria = CatalogCategory.SelectMany(x => x.Items, (c, m) => new { c, m })
                                               .Where(x => x.m.IsChecked.Current)
                                               .Select(x => x.c.Name + " - " + x.m.Item).ToList();
    }

    /// <summary>
    /// Hidden devices never match. A null, empty or whitespace-only search matches every visible
    /// device. Any other text matches when it appears, ignoring case, in the catalog number,
    /// category, description or unit type, so "relay" matches the description "Relay module".
    /// </summary>
    internal static Func<CatalogDevice, bool> BuildFilter(string searchfor)
    {
        // Null is normalized so the Contains calls below never receive a null argument.
        if (String.IsNullOrEmpty(searchfor))
        {
            searchfor = String.Empty;
        }

        Func<CatalogDevice, bool> isInCatalog = d => !d.HideInCatalog;
        Func<CatalogDevice, bool> isSearchEmpty = d => isInCatalog(d) && string.IsNullOrWhiteSpace(searchfor);
        Func<CatalogDevice, bool> containsSearchForText = d => isInCatalog(d)
                                                                && (d.CatalogNumber.Contains(searchfor, StringComparison.OrdinalIgnoreCase) ||
                                                                    d.Category.Contains(searchfor, StringComparison.OrdinalIgnoreCase) ||
                                                                    d.Description.Contains(searchfor, StringComparison.OrdinalIgnoreCase) ||
                                                                    d.UnitType.Contains(searchfor, StringComparison.OrdinalIgnoreCase));

        // The empty-search check runs first, so Contains is never evaluated for a blank search.
        return d => isSearchEmpty(d) || containsSearchForText(d);
    }

    /// <summary>
    /// An empty criteria list lets every device through, hidden ones included, since only the
    /// search predicate checks HideInCatalog.
    /// </summary>
    internal static Func<CatalogDevice, bool> BuildCriteriaFilter(List<string> criteria)
    {
        Func<CatalogDevice, bool> hasFilterCriteriaEmpty = d => criteria.Count == 0;
        // The text before the first "-" is matched against MainCategory and the text after the
        // last "-" against SubCategory, both trimmed and case-insensitive. "Network - Relay"
        // yields "Network" and "Relay". Both halves must be found in the same entry of the list.
        Func<CatalogDevice, bool> isInCriteria = d => criteria.Any(x => string.Equals(x.Split("-").First().Trim(), d.MainCategory, StringComparison.OrdinalIgnoreCase) &&
                                                                        string.Equals(x.Split("-").Last().Trim(), d.SubCategory, StringComparison.OrdinalIgnoreCase));

        // The list is captured by reference, so each replacement of PreviewFilterCriteria must
        // come with a new predicate.
        return d => hasFilterCriteriaEmpty(d) || isInCriteria(d);
    }

    /// <summary>
    /// Managed subscriptions are released only when disposing is true; the flag is set after the
    /// base class has run.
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
}
