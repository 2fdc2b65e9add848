/*
 * Pairs a colour index and name with a property model provider. Only ModelProvider raises a change
 * notification when set to a different value, since the index and name are plain auto-properties.
 */
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.PropertyEditor.Model;

public class DynamicColor : ValidatableModel
{
    public int ColorIndex { get; set; }
    public string ColorName { get; set; } = null!;

    private IPropertyModelProvider<BaseGroupVM, ValidatableDevice> modelProvider = null!;
    public IPropertyModelProvider<BaseGroupVM, ValidatableDevice> ModelProvider
    {
        get => modelProvider;
        set => this.RaiseAndSetIfChanged(ref modelProvider, value);
    }
}
