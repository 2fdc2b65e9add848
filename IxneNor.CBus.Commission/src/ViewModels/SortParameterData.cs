using System.Collections.ObjectModel;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Classes;

/// <summary>
/// The sort choices offered for one list and the one currently selected.
/// </summary>
public class SortParameterData<T> : ReactiveObject
{
    private SortContainer<T> selecteditem;

    public ObservableCollection<SortContainer<T>> SortItems { get; } = new();

    public SortContainer<T> SelectedItem
    {
        get => selecteditem;
        set => this.RaiseAndSetIfChanged(ref selecteditem, value);
    }

    public void Add(SortContainer<T> item) => SortItems.Add(item);
}
