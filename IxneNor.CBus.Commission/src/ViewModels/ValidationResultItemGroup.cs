using System;
using System.Linq;
using System.Reactive.Disposables;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;

namespace IxneNor.CBus.Commission.ViewModels
{
  /// <summary>
  /// Helper class used to help with item group validation and to shortcut dependency property management
  /// </summary>
  /// <typeparam name="T">The interface type of the items to group</typeparam>
  public class ValidationResultItemGroup<T> : ReactiveObject, IDisposable where T : IValidationResultItemModel
  {
    // Stream disposal
    private CompositeDisposable disposables = new();
    // Private field used for Validation error count
    private int errorcount = 0;
    // Collection of items
    private readonly IObservableCollection<T> items;
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="itemobservablecollection"></param>
    public ValidationResultItemGroup(IObservableCollection<T> itemobservablecollection)
    {
      // Store the item collection
      items = itemobservablecollection;
      // Subscribe to all item changes
      itemobservablecollection
          .ToObservableChangeSet<IObservableCollection<T>, T>()
          .MergeMany(row => row.WhenAnyValue(r => r.HasValidationError))
          .Subscribe(_ => OnValidationChanged())
          .DisposeWith(disposables);
      // Recount when rows are added or removed
      itemobservablecollection
          .ToObservableChangeSet<IObservableCollection<T>, T>()
          .Subscribe(_ => OnValidationChanged())
          .DisposeWith(disposables);
    }
    /// <summary>
    /// Contains the number of validation errors
    /// </summary>
    public int ValidationErrorCount
    {
      // This is recounted by scanning every item whenever any row's HasValidationError changes
      // or a row is added or removed.
      get => errorcount;
      // The setter is public, but any value written from outside is replaced on the next
      // validation change from a row.
      set => this.RaiseAndSetIfChanged(ref errorcount, value);
    }
    /// <summary>
    /// Contains the number of items to be validated in the collection
    /// </summary>
    public int ItemsToValidate
    {
      // This is evaluated on every read, and no property change is raised for it.
      get => items.Count();
    }
    /// <summary>
    /// Accessor to be called when a row has changed
    /// </summary>
    private void OnValidationChanged()
    {
      // Set value of observer property
      ValidationErrorCount = items.Count(x => x.HasValidationError == true);
    }
    #region IDisposable Support
    /// <summary>
    /// Disposes of the CompositeDisposable
    /// </summary>
    public void Dispose() => disposables.Dispose();
    #endregion
  }
}
