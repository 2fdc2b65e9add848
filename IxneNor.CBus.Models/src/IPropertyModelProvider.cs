using ReactiveUI;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Exposes a target object together with its view model. TViewModel must derive from
    /// ReactiveObject, and TTargetType must be a reference type.
    /// </summary>
    public interface IPropertyModelProvider<TViewModel, TTargetType>
        where TViewModel : ReactiveObject
        where TTargetType : class
    {
        TTargetType PropertyModelTarget { get; }
        TViewModel PropertyModelValue { get; }
    }
}
