/*
 * Abstract base for scene summaries; each subclass supplies the scene label view model.
 */
namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseSceneSummaryVM : BaseCompositeVM
{
 public abstract BaseSceneLabelVM SceneVM { get; }
}
