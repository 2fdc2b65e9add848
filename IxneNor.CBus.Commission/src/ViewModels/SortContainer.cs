using System.Collections.Generic;
using System.Reactive;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Classes;

/// <summary>
/// One sort choice of a list: its display name and comparer. Select makes it the selected sort of
/// the owning <see cref="SortParameterData{T}"/>.
/// </summary>
public class SortContainer<T> : ReactiveObject
{
    public SortContainer(SortParameterData<T> parameters, string name, IComparer<T> comparer)
    {
        Name = name;
        Comparer = comparer;
        Select = ReactiveCommand.Create(() => { parameters.SelectedItem = this; });
    }

    public string Name { get; }

    public IComparer<T> Comparer { get; }

    public ReactiveCommand<Unit, Unit> Select { get; }

    public override string ToString() => Name;
}
