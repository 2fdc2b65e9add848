/*
 * Exposes a network address and a single application number, both read-only.
 */
namespace IxneNor.CBus.PropertyEditor.Interfaces
{
    public interface ISimpleApplicationDevice
    {
        int NetworkAddress { get; }

        int Application { get; }
    }
}
