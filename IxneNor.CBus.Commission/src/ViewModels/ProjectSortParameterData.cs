using System.Linq;
using DynamicData.Binding;
using IxneNor.CBus.Commission.Classes;

namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// The sorts offered for the project list, by name ascending or descending; ascending is
/// selected at the start.
/// </summary>
public class ProjectSortParameterData : SortParameterData<ProjectViewModel>
{
    public ProjectSortParameterData()
    {
        Add(new SortContainer<ProjectViewModel>(this, IxneNor.CBus.Language.Projects.Sort_NameAscending, SortExpressionComparer<ProjectViewModel>.Ascending(p => p.Name)));
        Add(new SortContainer<ProjectViewModel>(this, IxneNor.CBus.Language.Projects.Sort_NameDescending, SortExpressionComparer<ProjectViewModel>.Descending(p => p.Name)));
        SelectedItem = SortItems.FirstOrDefault();
    }
}
