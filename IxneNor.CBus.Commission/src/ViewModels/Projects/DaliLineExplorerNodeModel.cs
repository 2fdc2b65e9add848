/*
 * Leaf node for one DALI line of a gateway. Its name, addresses, line number and tooltip are
 * copied from a LiveDaliNetwork once, at construction.
 */
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels.Projects
{
    public class DaliLineExplorerNodeModel : BaseExplorerNodeModel
    {
        public DaliLineExplorerNodeModel(BaseExplorerNodeModel parent, LiveDaliNetwork daligatewayline, ISchedulerService schedulerservice, INetworkService networkservice, ILiveNetworkService liveNetworkService) : base(parent, schedulerservice)
        {
            Icon = DaliDeviceIcon;
            Name = daligatewayline.Name;
            NetworkAddress = daligatewayline.NetworkAddress;
            DeviceAddress = daligatewayline.Address;
            LineNumber = daligatewayline.LineNumber;
            // Joins the device address and the letter that DaliConstants.ToLineChar returns for
            // the line number, giving "<address>/Line <letter>".
            Extra = $"{daligatewayline.Address}/Line {DaliConstants.ToLineChar(LineNumber)}";
            ToolTip = daligatewayline.GatewayName;
        }
        public int DeviceAddress { get; }

        public int NetworkAddress { get; }
        public int LineNumber { get; }
    }
}
