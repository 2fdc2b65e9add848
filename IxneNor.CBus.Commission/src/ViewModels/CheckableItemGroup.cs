/*
 * Tracks which items of an observable collection are checked and keeps summary state for a
 * select-all header. Two DynamicData subscriptions on the collection's change set call
 * UpdateState, and the second also mirrors the checked items into SelectedItems. UpdateState
 * recomputes CheckedCount, the three-way CheckAllState and SingleItem from the whole collection.
 * BindToCheckBox links a WPF header checkbox in both directions.
 */
namespace IxneNor.CBus.Commission.ViewModels
{
    using System;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows.Controls;
    using DynamicData;
    using DynamicData.Binding;
    using ReactiveMarbles.ObservableEvents;
    using ReactiveUI;

    public class CheckableItemGroup<T> : ReactiveObject, IDisposable
        where T : ICheckableItemModel
    {
        private T singleitem;
        private CompositeDisposable disposables = new CompositeDisposable();
        private readonly DynamicData.Binding.IObservableCollection<T> items;
        private int checkedcount = 0;
        private bool? checkallstate = false;
        private readonly ObservableCollectionExtended<T> selecteditems = new ObservableCollectionExtended<T>();

        public CheckableItemGroup(DynamicData.Binding.IObservableCollection<T> itemobservablecollection)
        {
            this.items = itemobservablecollection;

            IObservable<IChangeSet<T>> observablechangeset = itemobservablecollection.ToObservableChangeSet<DynamicData.Binding.IObservableCollection<T>, T>();

            // Fires on structural changes such as adds, removes and resets, so the counts follow
            // items coming and going.
            observablechangeset.Subscribe(_ => this.UpdateState())
                .DisposeWith(this.disposables);

            // AutoRefresh re-emits an item when it raises a property change, so toggling IsChecked
            // sends it back through the filter and into or out of SelectedItems.
            observablechangeset
                .AutoRefresh()
                .Filter(x => x.IsChecked)
                .Bind(this.selecteditems)
                .Subscribe(_ => this.UpdateState())
                .DisposeWith(this.disposables);

            this.SelectedItemsChanged = Observable.FromEventPattern(this.selecteditems, "CollectionChanged");
        }

        public DynamicData.Binding.IObservableCollection<T> SelectedItems => this.selecteditems;

        public IObservable<object> SelectedItemsChanged { get; }

        public T SingleItem
        {
            get => this.singleitem;
            set => this.RaiseAndSetIfChanged(ref this.singleitem, value);
        }

        public int CheckedCount
        {
            get => this.checkedcount;
            set => this.RaiseAndSetIfChanged(ref this.checkedcount, value);
        }

        /// <summary>
        /// Sets every item, checked or not; each actual change then flows back through the
        /// AutoRefresh pipeline into UpdateState.
        /// </summary>
        public void SetCheckState(bool ischecked)
        {
            foreach (T selectableResultItem in this.items)
            {
                selectableResultItem.IsChecked = ischecked;
            }
        }

        public bool? CheckAllState
        {
            get => this.checkallstate;
            set => this.RaiseAndSetIfChanged(ref this.checkallstate, value);
        }

        /// <summary>
        /// The returned disposable owns both bindings and must be disposed by the caller; disposing
        /// this group does not end them.
        /// </summary>
        public IDisposable BindToCheckBox(CheckBox checkbox)
        {
            var disposables = new CompositeDisposable();

            // When the checkbox is unchecked set the items in the table not checked
            checkbox.Events().Checked
                .Merge(checkbox.Events().Unchecked)
                .Subscribe(e =>
                {
                    // We need to block these events manually to avoid reentrant events
                    SetCheckState((bool)checkbox.IsChecked);

                    e.Handled = true;
                }).DisposeWith(disposables);

            // When the check boxes are changed set the state of the selection header checkbox
            this.WhenAnyValue(x => x.CheckAllState)
                .BindTo(checkbox, cb => cb.IsChecked)
                .DisposeWith(disposables);

            return disposables;
        }

        private void UpdateState()
        {
            // Recounts over the whole collection instead of adjusting a running total, so repeated
            // calls give the same result.
            this.CheckedCount = this.items.Count(x => x.IsChecked);
            this.CheckAllState = this.ToCheckedState(this.CheckedCount);
            // SingleItem is set only when exactly one item is checked; with none or several it
            // resets to default, null for reference types.
            if (this.CheckedCount == 1)
            {
                this.SingleItem = this.items.First(i => i.IsChecked);
            }
            else
            {
                this.SingleItem = default;
            }
        }

        private bool? ToCheckedState(int selectedcount)
        {
            // Empty collection or nothing checked gives false, all checked gives true, anything
            // between gives null, the indeterminate state; with 4 items, 0 gives false, 4 gives
            // true, 2 gives null.
            if (selectedcount == 0 || this.items.Count == 0)
            {
                return false;
            }

            if (selectedcount == this.items.Count)
            {
                return true;
            }

            return null;
        }

        public void Dispose()
        {
            this.disposables.Dispose();
        }
    }
}
