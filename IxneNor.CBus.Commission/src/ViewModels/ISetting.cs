namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// A setting whose edited value may differ from its stored one; settings screens watch
/// IsModified of every such property.
/// </summary>
public interface ISetting
{
    bool IsModified { get; }
}
