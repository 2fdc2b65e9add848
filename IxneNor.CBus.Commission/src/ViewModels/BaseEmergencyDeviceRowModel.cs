/*
 * Abstract row model for an emergency device grid: subclasses supply the gateway, line, name, test
 * group, mode and light source life values, while the base holds the checked state and object ID
 * and raises ReactiveUI change notifications when either changes.
 */
using ReactiveUI;
using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.Commission.ViewModels;

public abstract class BaseEmergencyDeviceRowModel : ValidatableViewModel, ICheckableItemModel
{
    public abstract string CDGAddress { get; set; }
    public abstract string CDGName { get; set; }
    public abstract string LineAB { get; set; }
    public abstract string LineName { get; set; }
    public abstract string EELName { get; set; }
    public abstract int TestGroup { get; set; }
    public abstract int Mode { get; set; }
    public abstract int LightSourceLife { get; set; }
    
    /// <summary>
    /// Rows are read-only unless a subclass overrides this.
    /// </summary>
    public virtual bool IsEditable => false;

    private bool ischecked;
    public bool IsChecked
    {
        get => ischecked;
        set => this.RaiseAndSetIfChanged(ref ischecked, value);
    }

    private int objectId;
    public int ObjectID
    {
        get => objectId;
        set => this.RaiseAndSetIfChanged(ref objectId, value);
    }
}
