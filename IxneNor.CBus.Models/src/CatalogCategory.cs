/*
 * Groups catalog subcategories under one category name and keeps a text count of how many are
 * checked. The constructor copies the items into an observable collection and watches each item's
 * IsChecked and IsChecked.IsModified. Any change to either recounts the items whose checked state
 * is true into CheckedCount, and CheckedItemCountText is derived from that count. PersistForFilter
 * and Reset pass straight through to every subcategory.
 */
using DynamicData;
using DynamicData.Binding;

using ReactiveUI;

using System.Linq;
using System.Reactive.Linq;

namespace IxneNor.CBus.Models
{
    public class CatalogCategory : ReactiveObject
    {
        private string _name;
        private IObservableCollection<CatalogSubCategory> _items;
        private int checkedcount = 0;
        private readonly ObservableAsPropertyHelper<string> countpropertyhelper;

        public CatalogCategory(string name, IEnumerable<CatalogSubCategory> items)
        {
            _name = name;
            _items = Convert(items);

            // Keying the change set by each item's Item text and merging lets the watch also cover
            // subcategories added to Items later.
            Items.AsObservableChangeSet(x => x.Item)
                .MergeMany(x => x.WhenAnyValue(i => i.IsChecked.IsModified, i => i.IsChecked))
                .Subscribe(_ => OnCheckItemsChanged());

            // Example: three checked items give "(3)", and zero gives an empty string, so no count
            // is shown.
            countpropertyhelper = this.WhenAnyValue(x => x.CheckedCount)
                .Select(x => x == 0 ? string.Empty : $"({x})")
                .ToProperty(this, x => x.CheckedItemCountText);
        }

        public string Name
        {
            get { return _name; }
        }

        public IObservableCollection<CatalogSubCategory> Items
        {
            get { return _items; }
        }

        public string CheckedItemCountText => countpropertyhelper.Value;

        private void OnCheckItemsChanged()
        {
            // The count reads IsChecked.Current for each item, so it reflects the live checked
            // state rather than a persisted one.
            CheckedCount = _items.Count(x => x.IsChecked.Current);
        }

        private int CheckedCount
        {
            get => checkedcount;
            set => this.RaiseAndSetIfChanged(ref checkedcount, value);
        }

        public void PersistForFilter()
        {
            foreach (var item in _items)
            {
                item.Persist();
            }
        }

        public void Reset(bool clearAll = false)
        {
            foreach (var item in _items)
            {
                item.Reset(clearAll);
            }
        }

        private static IObservableCollection<T> Convert<T>(IEnumerable<T> original) => new ObservableCollectionExtended<T>(original);
    }
}
