/*
 * Tree node for a grid view, holding an Address and Name, a child collection, and expand, loading
 * and checkbox state. Every setter except UpdateIsChecked raises a ReactiveUI change notification.
 * Both constructors end up with an empty child list, expanded, checkable, unchecked and not
 * loading.
 */
using IxneNor.CBus.Models;
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;
using Splat;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class GridItemModel : ValidatableModel, ICheckableItemModel
    {
        // Address
        private int _Address;
        public int Address { get => _Address; set => this.RaiseAndSetIfChanged(ref _Address, value); }
        // Name
        private string _Name;
        public string Name { get => _Name; set => this.RaiseAndSetIfChanged(ref _Name, value); }
        // IsSelected
        private bool _isselected;
        // Children
        private IObservableCollection<GridItemModel> children;
        public IObservableCollection<GridItemModel> Children { get => children; set => this.RaiseAndSetIfChanged(ref children, value); }
        // IsExpanded
        private bool isexpanded;
        public bool IsExpanded { get => isexpanded; set => this.RaiseAndSetIfChanged(ref isexpanded, value); }
        // IsLoading
        private bool isloading;
        public bool IsLoading { get => isloading; set => this.RaiseAndSetIfChanged(ref isloading, value); }
        // IsChecked
        private bool ischecked;
        public bool IsChecked { get => ischecked; set => this.RaiseAndSetIfChanged(ref ischecked, value); }
        // IsCheckable
        private bool ischeckable;
        public bool IsCheckable { get => ischeckable; set => this.RaiseAndSetIfChanged(ref ischeckable, value); }

        /// <summary>
        /// Chains to the parameterless constructor so the child collection and default flags are in
        /// place before the address and name are assigned.
        /// </summary>
        public GridItemModel(int address, string name) : this()
        {
            Address = address;
            Name = name;
        }

        public GridItemModel()
        {
            Children = new ObservableCollectionExtended<GridItemModel>();
            IsChecked = false;
            IsCheckable = true;
            IsExpanded = true;
            IsLoading = false;
        }

        /// <summary>
        /// Writes the backing field directly, so no change notification is raised. Subscribers and
        /// bindings on IsChecked are not told of the new value.
        /// </summary>
        public void UpdateIsChecked(bool value)
        {
            ischecked = value;
        }
    }
}
