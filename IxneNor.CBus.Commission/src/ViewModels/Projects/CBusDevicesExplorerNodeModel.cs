/*
 * Leaf node under a network that carries its network address, the C-Bus device icon and a
 * localized name; Items stays null, so filtering treats it as a node without children.
 */
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels.Projects
{
    public class CBusDevicesExplorerNodeModel : BaseExplorerNodeModel
    {
        public CBusDevicesExplorerNodeModel(BaseExplorerNodeModel parent, int networkaddress, ISchedulerService schedulerservice,INetworkService networkservice) : base(parent, schedulerservice)
        {
            Icon = CBusDeviceIcon;
            Name = Explorer.Explorer_CBusDevices;
            NetworkAddress = networkaddress;
        }

        public int NetworkAddress { get; }
    }
}
