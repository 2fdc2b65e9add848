/*
 * Base for a checkable level row with the same shape as the group row base: a check flag and an
 * address, each raising a change only when its value differs.
 */
using ReactiveUI;

namespace IxneNor.CBus.Commission.ViewModels
{
    public abstract class BaseLevelRowModel : ValidatableViewModel, ICheckableItemModel
    {
        private bool ischecked;
        private int leveladdress;

        public abstract string Name { get; set; }
        public virtual bool IsEditable => false;

        public bool IsChecked
        {
            get => this.ischecked;
            set => this.RaiseAndSetIfChanged(ref this.ischecked, value);
        }

        public int Address
        {
            get => this.leveladdress;
            set => this.RaiseAndSetIfChanged(ref this.leveladdress, value);
        }
    }
}
