#nullable enable
namespace IxneNor.CBus.Commission.ViewModels.Projects
{
    using System;
    using System.Linq;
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
    /// The application explorer node view model class.
    /// </summary>
    public class ApplicationExplorerNodeModel : BaseExplorerNodeModel
    {
        /// <summary>
        /// Member namepropertyhelper.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> namepropertyhelper;

        /// <summary>
        /// Member labelpropertyhelper.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> labelpropertyhelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationExplorerNodeModel"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="networkaddress">The network address.</param>
        /// <param name="applicationaddress">The application address.</param>
        /// <param name="schedulerservice">The scheduler service.</param>
        /// <param name="networkservice">The network service.</param>
        public ApplicationExplorerNodeModel(BaseExplorerNodeModel? parent, int networkaddress, int applicationaddress, ISchedulerService schedulerservice, INetworkService networkservice)
            : base(parent, schedulerservice)
        {
            // Both addresses are fixed at construction and identify which cached application this
            // node follows.
            this.NetworkAddress = networkaddress;
            this.ApplicationAddress = applicationaddress;

            // This follows the network with this address in the cache, then its applications, then
            // the single application with this address. It re-emits whenever that application
            // entry changes.
            var applicationitem = networkservice.ObservableNetworksCache
                .WatchValue(networkaddress)
                .Select(network => network.ObservableApplicationsCache.Connect())
                .Switch()
                .WatchValue(applicationaddress);

            // Name tracks the application's name. Until the first value arrives, it is the default
            // for string (null).
            this.namepropertyhelper = applicationitem
                .Select(application => application.Name)
                .ToProperty(this, o => o.Name);

            // Label always mirrors Name.
            this.labelpropertyhelper = this.WhenAnyValue(n => n.Name).ToProperty(this, x => x.Label);
        }

        /// <summary>
        /// Gets the network address.
        /// </summary>
        /// <value>
        /// The network address.
        /// </value>
        public int NetworkAddress { get; }

        /// <summary>
        /// Gets the application address.
        /// </summary>
        /// <value>
        /// The application address.
        /// </value>
        public int ApplicationAddress { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public override string Name
        {
            get => this.namepropertyhelper.Value;
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        public override string Label
        {
            get => this.labelpropertyhelper.Value;
        }

        /// <summary>
        /// The icon is chosen by application address. Any address not listed gets the
        /// non-pre-integrated icon.
        /// </summary>
        public override string Icon
        {
            get
            {
                return this.ApplicationAddress switch
                {
                    // Air Conditioning for Single Zone - cool/heat
                    172 => AppIconAirconditioning,
                    // Alarm Clock 2
                    223 => AppIconAlarmClock,
                    // Bus Door Control
                    238 => AppIconDoorOpen,
                    // Enable/Disable or On/Off/Standby
                    203 => AppIconOnOffStandby,
                    // Error Reporting
                    206 => AppIconReportBug,
                    // HVAC Single Zone Agws5
                    136 => AppIconAirconditionerHotHeating,
                    // Lighting
                    115 => AppIconAirconditioning,
                    // Lighting News
                    116 => AppIconAirconditioning,
                    // Building Automation Sprinkler Controller
                    113 => AppIconBuildingSprinkler,
                    // Lighting
                    56 => "lighting",
                    // Process Triggers
                    228 => AppIconActionRuler,
                    // Media Platform
                    192 => AppIconMedia,
                    // IP Remote Media Control Live
                    205 => AppIconMediaLive,
                    // Building Automation Swimming Pool Controller
                    114 => AppIconBuildingSwimmingpool,
                    // Security
                    208 => AppIconSecurity,
                    // Telephony
                    224 => AppIconPhone,
                    // Time Clock2 5 event
                    202 => AppIconTimerProgrammable,
                    // All other application address
                    _ => AppIconNonPreIntegrated,
                };
            }
        }
    }
}
