namespace IxneNor.CBus.Services
{
    /// <summary>
    /// Common type of the DO* records that make up a copied C-Bus tree (project, network,
    /// application, group, level, device, channel, unit, unit group).
    /// </summary>
    public interface INodeDataObject
    {
    }
}
