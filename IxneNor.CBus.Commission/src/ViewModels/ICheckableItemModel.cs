using System.ComponentModel;

namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// A row whose check box is tracked by a <see cref="CheckableItemGroup{T}"/>; the group follows
/// IsChecked through property change notifications.
/// </summary>
public interface ICheckableItemModel : INotifyPropertyChanged
{
    bool IsChecked { get; set; }
}
