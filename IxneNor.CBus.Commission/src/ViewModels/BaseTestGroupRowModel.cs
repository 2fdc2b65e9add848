/*
 * Base row for a checkable test-group list: subclasses supply Name and DTT, while IsChecked and
 * Address raise change notifications only when the value actually changes. Rows are read-only
 * unless a subclass overrides IsEditable.
 */
using ReactiveUI;
using Splat;

namespace IxneNor.CBus.Commission.ViewModels
{
    public abstract class BaseTestGroupRowModel : ValidatableViewModel, ICheckableItemModel
    {
        private bool ischecked;
        private int address;

        public abstract string Name { get; set; }

        public abstract int DTT { get; set; }

        public virtual bool IsEditable => false;

        public bool IsChecked
        {
            get { return ischecked; }
            set { this.RaiseAndSetIfChanged(ref this.ischecked, value); }
        }

        public int Address
        {
            get { return this.address; }
            set { this.RaiseAndSetIfChanged(ref this.address, value); }
        }
    }    
}
