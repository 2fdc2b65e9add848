/*
 * Kinds of node in the model. Invalid is value 0, so an unset CBusNodeType reads as Invalid.
 */
namespace IxneNor.CBus.Models
{
    public enum CBusNodeType
    {
        Invalid = default,
        Project,
        Network,
        Application,
        Group,
        Level,
        Device,
        Channel,
        Unit,
        UnitGroup
    }
}
