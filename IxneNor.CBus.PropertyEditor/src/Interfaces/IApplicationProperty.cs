/*
 * Exposes the current Application model object, read-only, under the name CurrentApplictaion.
 */
using IxneNor.CBus.Models;

namespace IxneNor.CBus.PropertyEditor.Interfaces
{
    public interface IApplicationProperty
    {
        Application CurrentApplictaion { get; }
    }
}
