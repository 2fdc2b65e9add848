#nullable enable
namespace IxneNor.CBus.Commission.ViewModels.Projects
{
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ActiproSoftware.Windows.Controls.Docking.Serialization;
    using DynamicData;
    using DynamicData.Binding;
    using Newtonsoft.Json;
    using ReactiveUI;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.PropertyEditor.Classes;
    using IxneNor.CBus.Services;
    using Language = IxneNor.CBus.Language.Explorer;

    /// <summary>
    /// The Application Log explorer node view model class.
    /// </summary>
    public class ApplicationLogExplorerNodeModel : BaseExplorerNodeModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationLogExplorerNodeModel"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="schedulerservice">The scheduler service.</param>
        /// <param name="networkservice">The network service.</param>
        public ApplicationLogExplorerNodeModel(BaseExplorerNodeModel? parent, int networkaddress, ISchedulerService schedulerservice, INetworkService networkservice)
            : base(parent, schedulerservice)
        {
            // Unlike the application nodes, this node's icon and name are fixed and never track
            // the network cache.
            this.Icon = ApplicationLogIcon;
            this.Name = Language.Explorer_ApplicationLog;
            // Only the network address ties this node to a network. No application address is
            // kept.
            this.NetworkAddress = networkaddress;
        }

        /// <summary>
        /// Gets the network address.
        /// </summary>
        /// <value>
        /// The network address.
        /// </value>
        public int NetworkAddress { get; }
    }
}
