/*
 * Base for a checkable group row, holding its check state and address; both setters raise a
 * property change only when the new value differs.
 */
using ReactiveUI;

namespace IxneNor.CBus.Commission.ViewModels
{
    public abstract class BaseGroupRowModel : ValidatableViewModel, ICheckableItemModel
    {
        private bool ischecked;
        private int address;

        public abstract string Name { get; set; }
        /// <summary>
        /// Read-only unless a subclass overrides it.
        /// </summary>
        public virtual bool IsEditable => false;

        public bool IsChecked
        {
            get => this.ischecked;
            set => this.RaiseAndSetIfChanged(ref this.ischecked, value);
        }

        public int Address
        {
            get => this.address;
            set => this.RaiseAndSetIfChanged(ref this.address, value);
        }
    }
}
