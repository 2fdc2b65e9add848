/*
 * Builds the view model behind a DALI device library filter panel: it mirrors the catalog's
 * category cache into CatalogCategory and derives filter state from the items' IsChecked values.
 * Two filter functions, one rebuilt from throttled SearchText and one from PreviewFilterCriteria,
 * are applied together to the device cache to count matching devices for a preview label. Refresh
 * recomputes the modified, checked and preview-criteria lists, and those lists drive whether Apply
 * and Clear are enabled. Apply, Cancel and Clear hand the pending changes to the catalog service
 * and close the panel.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.Commission.ViewModels;

public class DaliLibraryFilterViewModel : BaseViewModel
{
    /// <summary>
    /// Holds the category cache subscription so that Dispose can end it.
    /// </summary>
    private readonly CompositeDisposable disposables;
    private bool disposed;

    private readonly IDialogService dialogservice;
    private readonly ICatalogService catalogservice;
    private readonly ISchedulerService schedulerservice;

    private CatalogCategory? selectedCategory;

    private bool isFilterOpen;

    public IObservableCollection<CatalogCategory> CatalogCategory { get; set; } = new ObservableCollectionExtended<CatalogCategory> { };
    private List<string> filterCriteria = new List<string> { };
    private List<string> previewFilterCriteria = new List<string> { };

    private readonly ObservableAsPropertyHelper<string> previewResultsCounthelper;
    private readonly ObservableAsPropertyHelper<int> previewResultsCountIntegerhelper;

    /// <summary>
    /// Only the element counts of this list and of filterIsAnyChecked are read, by the Apply and
    /// Clear enable checks.
    /// </summary>
    private List<bool> filterModified = new List<bool> { };
    private List<bool> filterIsAnyChecked = new List<bool> { };

    /// <summary>
    /// Any service left null is resolved from the Splat locator, so tests can pass their own
    /// instances.
    /// </summary>
    public DaliLibraryFilterViewModel(IDialogService? dialogsvc = null!, ICatalogService? catalogsvc = null!, ISchedulerService? schedulersvc = null!)
    {
        Log.Trace($"Entered constructor ({nameof(DaliLibraryFilterViewModel)})");

        // Dependency inject services and models unless unit testing
        disposables = new CompositeDisposable();
        dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>()!;
        catalogservice = catalogsvc ?? Locator.Current.GetService<ICatalogService>()!;
        schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>()!;

        _ = catalogservice.ObservableCategoryCache.Connect().ObserveOn(schedulerservice.Dispatcher).Bind(CatalogCategory).Subscribe(_ =>
          {
              SelectedCategory = CatalogCategory.FirstOrDefault();
              // Only items that are checked and not pending modification are listed, each as
              // category name and item joined by " - ", for example "Lamps - LED".
              FilterCriteria = CatalogCategory.SelectMany(x => x.Items, (c, m) => new { c, m })
                                              .Where(x => x.m.IsChecked.Current == true && x.m.IsChecked.IsModified == false)
                                              .Select(x => x.c.Name + " - " + x.m.Item).ToList();
              // Recomputes the modified, checked and preview lists whenever the category cache
              // changes.
              Refresh.Execute().Subscribe();
          }).DisposeWith(disposables);

        // use only one observable due to dynamic change with results observable for filters
        IObservable<Func<DaliCatalogDevice, bool>> throttledSearch = this.WhenValueChanged(x => x.SearchText).Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher)
            .Select(BuildFilter);
        // A new predicate is built each time PreviewFilterCriteria is replaced, and DynamicData
        // then re-evaluates the device cache with it.
        IObservable<Func<DaliCatalogDevice, bool>> filterCriteriaObservable = this.WhenValueChanged(x => x.PreviewFilterCriteria)
        .Select(BuildCriteriaFilter);

        // A device is counted only if it passes both the search filter and the criteria filter,
        // and the count becomes PreviewShowResultsCount.
        previewResultsCountIntegerhelper = catalogservice.ObservableDALIDeviceCatalogCache.Connect().ObserveOn(schedulerservice.Dispatcher).Filter(throttledSearch).Filter(filterCriteriaObservable)
            .Count()
            .ToProperty(this, x => x.PreviewShowResultsCount, scheduler: schedulerservice.Dispatcher);
        // A count of 0 shows Library.NoResults, and any other count, for example 12, is inserted
        // into the Library.ShowResultsCount format string.
        previewResultsCounthelper = this.WhenAnyValue(x => x.PreviewShowResultsCount)
            .Select(x => x == 0 ? Library.NoResults : string.Format(Library.ShowResultsCount, x))
            .ToProperty(this, x => x.PreviewShowResultsCountText, scheduler: schedulerservice.Dispatcher);

        // Apply is enabled only when at least one item has a pending change and the preview would
        // show at least one device.
        IObservable<bool> applyCanExecute = this.WhenAnyValue(x => x.FilterModified, x => x.PreviewShowResultsCount)
            .Select(x => x.Item1.Count != 0 && x.Item2 != 0);
        // Clear is enabled while at least one item is checked.
        IObservable<bool> clearCanExecute = this.WhenAnyValue(x => x.FilterIsAnyChecked)
            .Select(x => x.Count != 0);

        Refresh = ReactiveCommand.Create(RefreshFilterState);
        Apply = ReactiveCommand.CreateFromTask(ExecuteApply, applyCanExecute);
        Cancel = ReactiveCommand.CreateFromTask(ExecuteCancel);
        Clear = ReactiveCommand.CreateFromTask(ExecuteClear, clearCanExecute);

        Log.Trace($"Exited constructor ({nameof(DaliLibraryFilterViewModel)})");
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

    private string searchtext = "";
    public string SearchText { get => searchtext; set => this.RaiseAndSetIfChanged(ref searchtext, value); }

    /// <summary>
    /// If the service call throws, the error is logged and IsFilterOpen is not set, so the panel
    /// stays open. ExecuteCancel and ExecuteClear follow the same pattern.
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
            Log.Error(ex, $"Error in ExecuteApply");
        }
        finally
        {
            Log.Trace("Exited ExecuteApply");
        }
    }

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
            Log.Error(ex, $"Error in ExecuteCancel");
        }
        finally
        {
            Log.Trace("Exited ExecuteCancel");
        }
    }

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
            Log.Error(ex, $"Error in ExecuteClear");
        }
        finally
        {
            Log.Trace("Exited ExecuteClear");
        }
    }

    /// <summary>
    /// Each list is rebuilt as a new instance. RaiseAndSetIfChanged compares the old and new
    /// values, so a new list raises a change even when its contents are unchanged, and this re-runs
    /// the enable checks and the criteria filter.
    /// </summary>
    private void RefreshFilterState()
    {
        // Keeps one true entry per modified item, so the list's Count is the number of pending
        // changes.
        FilterModified = CatalogCategory.SelectMany(x => x.Items, (c, m) => new { c, m }).Where(x => x.m.IsChecked.IsModified == true).Select(x => x.m.IsChecked.IsModified).ToList();
        FilterIsAnyChecked = CatalogCategory.SelectMany(x => x.Items, (c, m) => new { c, m }).Where(x => x.m.IsChecked.Current).Select(x => x.m.IsChecked.Current).ToList();
        // Unlike FilterCriteria, this includes checked items that are still pending, so the count
        // previews the result before Apply.
        PreviewFilterCriteria = CatalogCategory.SelectMany(x => x.Items, (c, m) => new { c, m }).Where(x => x.m.IsChecked.Current == true).Select(x => x.c.Name + " - " + x.m.Item).ToList();
    }


    /// <summary>
    /// A null search is turned into an empty string so that the Contains calls below receive a
    /// non-null argument.
    /// </summary>
    internal static Func<DaliCatalogDevice, bool> BuildFilter(string searchfor)
    {
        if (string.IsNullOrEmpty(searchfor))
        {
            searchfor = string.Empty;
        }

        // Devices flagged HideInCatalog never pass, whatever the search text is.
        Func<DaliCatalogDevice, bool> isInCatalog = d => !d.HideInCatalog;
        // Blank or whitespace-only text such as "  " matches every device shown in the catalog.
        Func<DaliCatalogDevice, bool> isSearchEmpty = d => isInCatalog(d) && string.IsNullOrWhiteSpace(searchfor);

        // item must be in catalog and either match a search for text
        Func<DaliCatalogDevice, bool> containsSearchForText = d => isInCatalog(d) &&
           (
               d.DisplayUnitTitle.Contains(searchfor, StringComparison.OrdinalIgnoreCase) ||
               d.Author.Contains(searchfor, StringComparison.OrdinalIgnoreCase) ||
               d.Category.Contains(searchfor, StringComparison.OrdinalIgnoreCase) ||
               d.DisplayDescription.Contains(searchfor, StringComparison.OrdinalIgnoreCase) ||
               (d.ChannelsFeatureTypes.Exists(x => x.Select(a => DaliConstants.ToDaliDisplayDeviceType(a)).Any(b => b.Contains(searchfor, StringComparison.OrdinalIgnoreCase)))) ||
               (d.DisplayDeviceTypes.Any(x => x.Any(a => a.Contains(searchfor, StringComparison.OrdinalIgnoreCase))))

           );
        return d => isSearchEmpty(d) || containsSearchForText(d);
    }

    /// <summary>
    /// Receives the current PreviewFilterCriteria list from the observable built in the
    /// constructor.
    /// </summary>
    internal static Func<DaliCatalogDevice, bool> BuildCriteriaFilter(List<string> criteria)
    {
        Func<DaliCatalogDevice, bool> hasFilterCriteriaEmpty = d => criteria.Count == 0;
        Func<DaliCatalogDevice, bool> isInCriteria = d => true;
        return d => hasFilterCriteriaEmpty(d) || isInCriteria(d);
    }

    /// <summary>
    /// The disposed flag makes repeated calls do nothing. The subscriptions in disposables are
    /// released only when disposing is true, and the base class is disposed in either case.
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
