namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// A row whose check box is tracked by a <see cref="CheckableItemGroup{T}"/>.
/// </summary>
public interface ICheckableItemModel
{
    bool IsChecked { get; set; }
}
