/*
 * Combo box entry view model that pairs an integer Value with a display Name. Each of its
 * properties raises a ReactiveUI change notification through RaiseAndSetIfChanged, so bound
 * controls update when it changes.
 */
using IxneNor.CBus.Models;
using ReactiveUI;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ComboboxItemIntModel : BaseModel
    {
        // Value
        private int value;
        public int Value { get => value; set => this.RaiseAndSetIfChanged(ref this.value, value); }
        // Name
        private string name;
        public string Name { get => name; set => this.RaiseAndSetIfChanged(ref name, value); }
        //IsEnabled
        private bool isenabled = true;
        public bool IsEnabled { get => isenabled; set => this.RaiseAndSetIfChanged(ref isenabled, value); }

        // Constructors
        public ComboboxItemIntModel() : base() { }
        public ComboboxItemIntModel(string itemname, int itemvalue) : this()
        {
            Name = itemname;
            Value = itemvalue;
        }
    }
}
