/*
 * A named nightlight colour profile with an index and an editable flag, where only Name notifies
 * observers.
 */
using ReactiveUI;
namespace IxneNor.CBus.PropertyEditor.Model;

public class NameBasedNightlightColourProfile : ReactiveObject
{
    private string name = null!;
    public string Name { get => name; set => this.RaiseAndSetIfChanged(ref name, value); }
    public int Index { get; set; }
    public bool IsEditable { get; set; }
}
