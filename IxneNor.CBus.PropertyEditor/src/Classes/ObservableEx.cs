/*
 * Reactive helpers. One applies an optional operator to an observable and falls back to the
 * source. The other two bind DynamicData keyed change sets to a collection, choosing the overload
 * for sorted change sets when the stream object is already a sorted change set stream.
 */
using System.Collections.ObjectModel;
using DynamicData;
using DynamicData.Binding;

namespace IxneNor.CBus.PropertyEditor.Classes;

public static class ObservableEx
{
    public static IObservable<TSource> InvokeIfNotNull<TSource>(this IObservable<TSource> source, Func<IObservable<TSource>, IObservable<TSource>?> operation)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }
        // If operation is null, or returns null, the source passes through unchanged, so callers
        // can chain this without checking first.
        var ret = operation?.Invoke(source);
        return ret ?? source;
    }


    public static IObservable<IChangeSet<TObject, TKey>> DynamicSortBind<TObject, TKey>(this IObservable<IChangeSet<TObject, TKey>> source, out ReadOnlyObservableCollection<TObject> readOnlyObservableCollection)
    {
        // The `as` cast succeeds only when the stream instance itself implements the sorted
        // interface. Otherwise the plain keyed Bind is used and no sort order is applied to the
        // collection.
        var observable = source as IObservable<ISortedChangeSet<TObject, TKey>>;
        return observable != null ? observable.Bind(out readOnlyObservableCollection) : source.Bind(out readOnlyObservableCollection);
    }

    public static IObservable<IChangeSet<TObject, TKey>> DynamicSortBindCollection<TObject, TKey>(this IObservable<IChangeSet<TObject, TKey>> source, IObservableCollection<TObject> observableCollection)
    {
        var observable = source as IObservable<ISortedChangeSet<TObject, TKey>>;
        return observable == null ? source.Bind(observableCollection) : observable.Bind(observableCollection);
    }
}
