/*
 * A reactive, loggable object with a read-only modified flag, unlike IModifiable, whose flag can
 * be set.
 */
using ReactiveUI;
using Splat;

namespace IxneNor.CBus.Models
{
    public interface IVariance : IReactiveObject, IEnableLogger
    {
        bool IsModified { get; }
    }
}
