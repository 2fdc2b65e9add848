using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Services.Interfaces.Queue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        /// <summary>
        /// Queues deploy jobs for the given project rows. A row is deployed only if its unit type
        /// has a registered group agent and its match status is PARTIAL or FULL. Rows with unit
        /// type DIMDD4 or DIMDD8 are handled first, then the rest. Returns without any dialog when
        /// the network has not been scanned.
        /// </summary>
        private async Task _ExecuteDeployAsync(IEnumerable<CBusDeviceRowModel> devices)
        {
            Log.Trace("Entered (_ExecuteDeployAsync)");

            // Any status other than Scanned ends the call silently, so nothing is queued and no
            // message is shown.
            if (NetworkStatus != NetworkStatusEnum.Scanned)
            {
                return;
            }

            List<INetworkJob> jobs = new List<INetworkJob>();
            try
            {
                // This warning only informs the user and does not stop the run. Unsupported rows
                // are filtered out again in each loop below, and the supported rows are still
                // deployed.
                if (devices.Any(x => !DeviceRegistry.IsGroupAgentRegistered(x.UnitType)))
                {
                    dialogservice.ShowInformationDialogAsync(Language.DeploymentQueue.Caption_ExtractDeployDevices,
                        Language.DeploymentQueue.Warning_DeployExtractUnsupportedDevice);
                }

                // The key is true for DIMDD4 and DIMDD8. Splitting on it makes dimmer jobs come
                // first in the jobs list, and therefore first in the queue. It also means their
                // pre-deployment workflows run before any other device's.
                var groupedProjectDevices = devices.GroupBy(x => x.UnitType == "DIMDD4" || x.UnitType == "DIMDD8");
                // FirstOrDefault returns null when no row falls into that group, so the fallback
                // gives an empty list instead of a null reference.
                var dimmerDevices = groupedProjectDevices.FirstOrDefault(g => g.Key)?.ToList() ?? new List<CBusDeviceRowModel>();
                var nonDimmerDevices = groupedProjectDevices.FirstOrDefault(g => !g.Key)?.ToList() ?? new List<CBusDeviceRowModel>();

                foreach (var device in dimmerDevices)
                {
                    // Rows with any match status other than PARTIAL or FULL are skipped without a
                    // message.
                    if (DeviceRegistry.IsGroupAgentRegistered(device.UnitType) && (device.MatchStatus == CBusDeviceMatchStatus.PARTIAL || device.MatchStatus == CBusDeviceMatchStatus.FULL))
                    {
                        INetworkJob job = await CreateCbusDeploymentJob(device, networkaddress);

                        // A null job means the row has no address or did not pass its
                        // pre-deployment check. Only that row is dropped and the loop goes on.
                        if (job != null)
                        {
                            jobs.Add(job);
                        }
                    }

                }

                foreach (var device in nonDimmerDevices)
                {
                    if (DeviceRegistry.IsGroupAgentRegistered(device.UnitType) && (device.MatchStatus == CBusDeviceMatchStatus.PARTIAL || device.MatchStatus == CBusDeviceMatchStatus.FULL))
                    {
                        INetworkJob job = await CreateCbusDeploymentJob(device, networkaddress);

                        if (job != null)
                        {
                            jobs.Add(job);
                        }

                        // For a SYS_DAL2 unit, two more jobs follow its own deploy job in list
                        // order: the gateway deploy job, then the save-to-NVM job. The save is
                        // queued after the gateway write.
                        if (job != null && "SYS_DAL2".Equals(device.UnitType))
                        {
                            var projectname = projectservice.CurrentProject?.Name;
                            Log.Trace("_ExecuteDeployAsync Create CreateDeployDaliGatewayJob");
                            INetworkJob daliJob = deploymentqueueservice.CreateDeployDaliGatewayJob(projectname,
                                networkaddress, device.Address.Value, -1, device.Name, true);
                            jobs.Add(daliJob);
                            Log.Trace("_ExecuteDeployAsync Create CreateSaveToNvmDaliJob");
                            INetworkJob daliSaveToNvmJob = deploymentqueueservice.CreateSaveToNvmDaliJob(projectname,
                                networkaddress, device.Address.Value, -1, device.Name);
                            jobs.Add(daliSaveToNvmJob);
                        }
                    }
                }

                // Jobs are queued only after the whole list is built. An exception while building
                // therefore queues nothing and shows the generic deploy error.
                foreach (var job in jobs)
                {
                    // Refresh runs on the dispatcher each time any job in the batch reaches
                    // COMPLETED. A batch of 5 jobs can trigger up to 5 refreshes. The subscription
                    // is made before the job is queued, so a fast completion is still observed.
                    job.WhenAnyValue(x => x.State)
                        .ObserveOn(schedulerservice.Dispatcher)
                        .Subscribe(s =>
                        {
                            if (s == NetworkJobState.Completed)
                            {
                                Refresh.Execute();
                            }
                        });

                    // Jobs are added one at a time in list order. If AddJobAsync throws, jobs
                    // already added stay queued and the later ones are not added.
                    await deploymentqueueservice.AddJobAsync(job);
                }
                
            }
            catch (CommandException ex)
            {
                await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, ex.Message);
                Log.Error(ex);
            }
            catch (Exception ex)
            {
                await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, Networks.Error_UnableToDeploy);
                Log.Error(ex);
            }

            Log.Trace("Exited (_ExecuteDeployAsync)");
        }

        /// <summary>
        /// Returns null when the row has no address or its group agent reports that the
        /// pre-deployment check did not pass. Otherwise it builds a CBus deploy job from the row
        /// and the project device's PP attributes. Callers only reach this for unit types with a
        /// registered group agent.
        /// </summary>
        private async Task<INetworkJob> CreateCbusDeploymentJob(CBusDeviceRowModel deviceRowModel, int networkAddress)
        {
            if (!deviceRowModel.Address.HasValue) return null;
            string projectName = projectservice.CurrentProject?.Name;

            IDinRailOutputGroupAgent agent = DeviceRegistry.GetGroupAgents(deviceRowModel.UnitType);
            // The workflow has to finish before HasPreDeploymentCheckPassed is read. The flag is
            // taken from the same agent instance after the workflow runs.
            await agent.ExecutePreDeploymentWorkflow(projectName, deviceRowModel.Name, networkAddress, deviceRowModel.Address.Value);

            if (!agent.HasPreDeploymentCheckPassed)
            {
                Log.Info($"Deployment cancelled by user for device {deviceRowModel.Name}");
                return null;
            }

            // The PP attributes are read from the current project for this address and network.
            var devicePPAttr = await deviceservice.GetProjectDevicePPAttributes(deviceRowModel.Address.Value, networkaddress, projectservice.CurrentProject?.Name);

            return deploymentqueueservice.CreateDeployCBusJob(projectName,
                networkaddress, deviceRowModel.Address.Value, deviceRowModel.UnitType, deviceRowModel.Firmware,
                deviceRowModel.Name, devicePPAttr, true);
        }

        /// <summary>
        /// Extracts only the network rows whose IsChecked is true. If none are checked, nothing is
        /// queued.
        /// </summary>
        private async Task ExecuteExtractSelectedDevicesAsync()
        {
            Log.Trace("Entered (ExecuteExtractSelectedDevicesAsync)");
            await _ExecuteExtractAsync(NetworkDevices.Where(device => device.IsChecked));
            Log.Trace("Exited (ExecuteExtractSelectedDevicesAsync)");
        }

        /// <summary>
        /// Extracts every row currently in NetworkDevices.
        /// </summary>
        private async Task ExecuteExtractAllDevicesAsync()
        {
            Log.Trace("Entered (ExecuteExtractAllDevicesAsync)");
            await _ExecuteExtractAsync(NetworkDevices);
            Log.Trace("Exited (ExecuteExtractAllDevicesAsync)");
        }

        /// <summary>
        /// Queues extract jobs for network rows whose unit type has a registered group agent. Rows
        /// flagged as unmatched bridge devices are skipped silently. A row at address 255 gets an
        /// error dialog and is skipped. Like deploy, it does nothing when the network has not been
        /// scanned.
        /// </summary>
        private async Task _ExecuteExtractAsync(IEnumerable<CBusNetworkDeviceRowModel> devices)
        {
            Log.Trace("Entered (_ExecuteExtractAsync)");

            // Early return check
            if (NetworkStatus != NetworkStatusEnum.Scanned)
            {
                return;
            }

            var projectname = projectservice.CurrentProject?.Name;
            var extractJobs = new List<INetworkJob>();

            try
            {
                // Unsupported devices warning
                if (devices.Any(x => !DeviceRegistry.IsGroupAgentRegistered(x.UnitType)))
                {
                    // This warning only informs the user. Unsupported rows are left out
                    // individually by the registry check below, and the others are still
                    // extracted.
                    dialogservice.ShowInformationDialogAsync(Language.DeploymentQueue.Caption_ExtractDeployDevices, Language.DeploymentQueue.Warning_DeployExtractUnsupportedDevice);
                }

                foreach (var device in devices)
                {
                    if (IsUnMatchedBridgeDevice(device))
                    {
                        continue;
                    }

                    // Each row at address 255 gets its own error dialog naming its part. The
                    // remaining rows are still processed.
                    if (device.Address == 255)
                    {
                        dialogservice.ShowCustomDialogAsync(IxneNor.CBus.Language.Networks.ExtractDevice, IxneNor.CBus.Language.Networks.CannotExtractDevice, String.Format(IxneNor.CBus.Language.Networks.ExtractFailedInfoAtInvalidAddress, device.PartName),
                            new[] { DialogButton.Ok }, DialogButton.Ok, DialogType.Error);
                        continue;
                    }

                    if (DeviceRegistry.IsGroupAgentRegistered(device.UnitType))
                    {
                        extractJobs.Add(deploymentqueueservice.CreateExtractCBusJob(projectname,
                            networkaddress, device.Address, device.PartName));

                        // For SYS_DAL2, the gateway network extract job follows the unit's own
                        // extract job in list order.
                        if ("SYS_DAL2".Equals(device.UnitType))
                        {
                            Log.Trace("_ExecuteExtractAsync Create CreateExtractDaliGatewayNetworkExtJob");
                            INetworkJob daliJob = deploymentqueueservice.CreateExtractDaliGatewayNetworkExtJob(
                                projectname, networkaddress, device.Address, false);
                            extractJobs.Add(daliJob);

                            // When the gateway extract job completes, the DALI session is saved
                            // for the same project, network and address. This handler has no
                            // ObserveOn, so it runs on whichever thread changes State. The Refresh
                            // handler below is moved to the dispatcher.
                            daliJob.WhenAnyValue(x => x.State)
                                .Subscribe(async s =>
                                {
                                    if (s == NetworkJobState.Completed)
                                    {
                                        await cgateservice.TrySendSaveDaliSession(projectname,
                                            networkaddress, device.Address);
                                    }
                                });
                        }
                    }
                }

                // Every job gets the Refresh subscription, the gateway job included. A completed
                // gateway extract therefore triggers both the session save and a refresh.
                foreach (var job in extractJobs)
                {
                    job.WhenAnyValue(x => x.State)
                        .ObserveOn(schedulerservice.Dispatcher)
                        .Subscribe(s =>
                        {
                            if (s == NetworkJobState.Completed)
                            {
                                Refresh.Execute();
                            }
                        });

                    // Jobs are added in list order. An exception part way through leaves the
                    // earlier jobs queued.
                    await deploymentqueueservice.AddJobAsync(job);
                }
            }
            catch (CommandException ex)
            {
                await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, ex.Message);
                Log.Error(ex);
            }
            catch (Exception ex)
            {
                await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Error, IxneNor.CBus.Language.Networks.Error_UnableToDeploy);
                Log.Error(ex);
            }

            Log.Trace("Exited (_ExecuteExtractAsync)");
        }

        /// <summary>
        ///     Gets the title of the devices workspace
        /// </summary>
        public string Title
        {
            // The workspace title is DeviceWorkspace_Title formatted with the current value of
            // titlepropertyhelper.
            get { return string.Format(IxneNor.CBus.Language.Networks.DeviceWorkspace_Title, this.titlepropertyhelper.Value); }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the deployment queue has no job of type deployment or extract
        /// </summary>
        public bool HasNoDeploymentExtractinQueue
        {
            get { return this.nodeployextractjobhelper.Value; }
        }

        /// <summary>
        /// Reads nodeployjobhelper, the deploy-only counterpart of HasNoDeploymentExtractinQueue.
        /// </summary>
        public bool HasNoDeploymentinQueue
        {
            get { return this.nodeployjobhelper.Value; }
        }

        /// <summary>
        /// Reads noextractjobhelper, the extract-only counterpart of HasNoDeploymentExtractinQueue.
        /// </summary>
        public bool HasNoExtractinQueue
        {
            get { return this.noextractjobhelper.Value; }
        }

        /// <summary>
        ///     Gets the title used for the Project devices datagrid
        /// </summary>
        public string ProjectDevicesTitle
        {
            get { return this.projecttitlepropertyhelper.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the read address can be performed
        /// </summary>
        public bool CanReadresstoMatchNetwork
        {
            get { return this.canreadresstomatchnetwork.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the devices can be unravelled
        /// </summary>
        public bool Canunravel
        {
            get { return this.canunravel.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the devices is currently being unravelled
        /// </summary>
        public bool IsUnraveling
        {
            get { return this.isunraveling.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the selected network device is loading its properties in the property editor
        /// </summary>
        public bool IsNetworkDeviceLoadingInPE
        {
            get { return this.isnetworkdeviceloadinginpe.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the network can be scanned
        /// </summary>
        public bool CanScan
        {
            get { return this.canscan.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the selected network device can be read addressed
        /// </summary>
        public bool CanReadressNetworkdevice
        {
            get { return this.canreadressnetworkdevice.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the selected  Project device can be read addressed
        /// </summary>
        public bool CanReadresstoMatchProject
        {
            get { return this.canreadresstomatchproject.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the network device properties can be launched
        /// </summary>
        public bool CanshowNetworkProperties
        {
            get { return this.canshownetworkproperties.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the devices can be deployed
        /// </summary>
        public bool CanDeploySelected
        {
            get { return this.candeployselected.Value; }
        }

        /// <summary>
        ///     Gets a Boolean indicating whether the devices can be extracted
        /// </summary>
        public bool CanExtractSelected
        {
            get { return this.canextractselected.Value; }
        }

        /// <summary>
        ///     Gets the project devices count
        /// </summary>
        public int ProjectDevicesCount
        {
            get { return this.projectdevicescount; }
            // RaiseAndSetIfChanged raises PropertyChanged only when the new count differs from the
            // stored one.
            set { this.RaiseAndSetIfChanged(ref this.projectdevicescount, value); }
        }

        /// <summary>
        ///     Gets the checked project devices count
        /// </summary>
        public int CheckedProjectDevicesCount
        {
            get { return this.checkedprojectdevicescount; }
            set { this.RaiseAndSetIfChanged(ref this.checkedprojectdevicescount, value); }
        }

        /// <summary>
        ///     Gets the network devices count status
        /// </summary>
        public string NetworkDevicesCountStatus
        {
            get { return this.networkcountstatuspropertyhelper.Value; }
        }

        /// <summary>
        ///     Gets the network devices count
        /// </summary>
        public int NetworkDevicesCount
        {
            get { return this.networkdevicescount; }
            set { this.RaiseAndSetIfChanged(ref this.networkdevicescount, value); }
        }

        /// <summary>
        ///     Gets or sets the checkable group of network devices
        /// </summary>
        public CheckableItemGroup<CBusNetworkDeviceRowModel> CheckableNetworkDevices
        {
            // Replacing the whole group raises PropertyChanged. Bindings to the old group instance
            // do not follow the new one.
            get { return this.checkablenetworkdevices; }
            set { this.RaiseAndSetIfChanged(ref this.checkablenetworkdevices, value); }
        }

        /// <summary>
        ///     Gets or sets the checkable group of Project devices
        /// </summary>
        public CheckableItemGroup<CBusDeviceRowModel> CheckableProjectDevices
        {
            get { return this.checkableProjectDevices; }
            set { this.RaiseAndSetIfChanged(ref this.checkableProjectDevices, value); }
        }

        /// <summary>
        ///     Gets the network scan progress
        /// </summary>
        public double NetworkScanProgress
        {
            get { return this.networkscanprogresspropertyhelper.Value; }
        }

        /// <summary>
        ///     Gets the network unravel progress
        /// </summary>
        public double NetworkUnravelProgress
        {
            get { return this.networkunravelprogresspropertyhelper.Value; }
        }

        /// <summary>
        ///     Gets the collection of Project devices
        /// </summary>
        public IObservableCollection<CBusDeviceRowModel> ProjectDevices
        {
            get { return this.projectdevicesobservablecollection; }
        }

        /// <summary>
        ///     Gets the collection of devices on the network
        /// </summary>
        public IObservableCollection<CBusNetworkDeviceRowModel> NetworkDevices { get; private set; }

        /// <summary>
        ///     Gets the state the network or network device is in
        /// </summary>
        public NetworkStatusEnum NetworkStatus
        {
            // Deploy and extract both check this value first and do nothing unless it is Scanned.
            get { return this.networkstatuspropertyhelper.Value; }
        }

        /// <summary>
        ///     Gets a status var indicating whether a readdress is in progress
        /// </summary>
        public bool ReaddressingInProgress
        {
            get => this.readdressinginprogress;
            private set => this.RaiseAndSetIfChanged(ref readdressinginprogress, value);
        }

        /// <summary>
        ///     Gets a status var indicating whether the network device is un matched in the bridge
        /// </summary>
        public bool UnmatchedBridgeDevice
        {
            get => this.unmatchedBridgeDevice;
            private set => this.RaiseAndSetIfChanged(ref unmatchedBridgeDevice, value);
        }
        /// <summary>
        /// This is a plain auto-property. Setting it raises no PropertyChanged, unlike the flags
        /// around it, so bindings do not see its changes.
        /// </summary>
        public bool ConfirmChannelDimmingModeInProgress { get; private set; }


        /// <summary>
        ///     Gets a status var indicating whether a unit conversion is in progress
        /// </summary>
        public bool ConvertUnitInProgress
        {
            // Raises PropertyChanged only when the flag actually changes.
            get => convertunitinprogress;
            private set => this.RaiseAndSetIfChanged(ref convertunitinprogress, value);
        }

        /// <summary>
        ///     Gets the address ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectAddressAscending { get; private set; }

        /// <summary>
        ///     Gets the address descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectAddressDescending { get; private set; }

        /// <summary>
        ///     Gets the tag name ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectTagNameAscending { get; private set; }

        /// <summary>
        ///     Gets the tag name descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectTagNameDescending { get; private set; }

        /// <summary>
        ///     Gets the unit type ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectUnitTypeAscending { get; private set; }

        /// <summary>
        ///     Gets the unit type descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectUnitTypeDescending { get; private set; }

        /// <summary>
        ///     Gets the cat number ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectCatalogNumberAscending { get; private set; }

        /// <summary>
        ///     Gets the cat number descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectCatalogNumberDescending { get; private set; }

        /// <summary>
        ///     Gets the description ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectDescriptionAscending { get; private set; }

        /// <summary>
        ///     Gets the description descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectDescriptionDescending { get; private set; }

        /// <summary>
        ///     Gets the serial number ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectSerialNumberAscending { get; private set; }

        /// <summary>
        ///     Gets the serial number descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectSerialNumberDescending { get; private set; }

        /// <summary>
        ///     Gets the firmware ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectFirmwareVersionAscending { get; private set; }

        /// <summary>
        ///     Gets the firmware descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectFirmwareVersionDescending { get; private set; }


        /// <summary>
        ///     Gets the ExistsOnNetwork ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectExistsOnNetworkAscending { get; private set; }

        /// <summary>
        ///     Gets the ExistsOnNetwork descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectExistsOnNetworkDescending { get; private set; }

        /// <summary>
        ///     Gets the Application 1 ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectApplication1Ascending { get; private set; }

        /// <summary>
        ///     Gets the Application 1 descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectApplication1Descending { get; private set; }

        /// <summary>
        ///     Gets the Application 2 ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectApplication2Ascending { get; private set; }

        /// <summary>
        ///     Gets the Application 2 descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectApplication2Descending { get; private set; }

        /// <summary>
        ///     Gets the Application 3 ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectApplication3Ascending { get; private set; }

        /// <summary>
        ///     Gets the Application 3 descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectApplication3Descending { get; private set; }

        /// <summary>
        ///     Gets the Application 4 ascending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectApplication4Ascending { get; private set; }

        /// <summary>
        ///     Gets the Application 4 descending sort for the Project grid
        /// </summary>
        public SortContainer<CBusDeviceRowModel> ProjectApplication4Descending { get; private set; }

        /// <summary>
        ///     Gets the address ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkAddressAscending { get; private set; }

        /// <summary>
        ///     Gets the address descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkAddressDescending { get; private set; }

        /// <summary>
        ///     Gets the part name ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkPartNameAscending { get; private set; }

        /// <summary>
        ///     Gets the part name descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkPartNameDescending { get; private set; }

        /// <summary>
        ///     Gets the unit type ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkUnitTypeAscending { get; private set; }

        /// <summary>
        ///     Gets the unit type descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkUnitTypeDescending { get; private set; }

        /// <summary>
        ///     Gets the description ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkDescriptionAscending { get; private set; }

        /// <summary>
        ///     Gets the description descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkDescriptionDescending { get; private set; }

        /// <summary>
        ///     Gets the catalog number ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkCatalogNumberAscending { get; private set; }

        /// <summary>
        ///     Gets the catalog number descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkCatalogNumberDescending { get; private set; }

        /// <summary>
        ///     Gets the serial number ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkSerialNumberAscending { get; private set; }

        /// <summary>
        ///     Gets the serial number descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkSerialNumberDescending { get; private set; }

        /// <summary>
        ///     Gets the firmware ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkFirmwareVersionAscending { get; private set; }

        /// <summary>
        ///     Gets the firmware descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkFirmwareVersionDescending { get; private set; }


        /// <summary>
        ///     Gets the ExistsInProject ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkExistsInProjectAscending { get; private set; }

        /// <summary>
        ///     Gets the ExistsInProject descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkExistsInProjectDescending { get; private set; }

        /// <summary>
        ///     Gets the Application 1 ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkApplication1Ascending { get; private set; }

        /// <summary>
        ///     Gets the Application 1 descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkApplication1Descending { get; private set; }

        /// <summary>
        ///     Gets the Application 2 ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkApplication2Ascending { get; private set; }

        /// <summary>
        ///     Gets the Application 2 descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkApplication2Descending { get; private set; }

        /// <summary>
        ///     Gets the Application 3 ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkApplication3Ascending { get; private set; }

        /// <summary>
        ///     Gets the Application 3 descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkApplication3Descending { get; private set; }

        /// <summary>
        ///     Gets the Application 4 ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkApplication4Ascending { get; private set; }

        /// <summary>
        ///     Gets the Application 4 descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkApplication4Descending { get; private set; }

        /// <summary>
        ///     Gets the Voltage ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkVoltageAscending { get; private set; }

        /// <summary>
        ///     Gets the Voltage descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> NetworkVoltageDescending { get; private set; }

        /// <summary>
        ///     Gets the status ascending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> StatusAscending { get; private set; }

        /// <summary>
        ///     Gets the status descending sort for the network grid
        /// </summary>
        public SortContainer<CBusNetworkDeviceRowModel> StatusDescending { get; private set; }

        /// <summary>
        ///     Gets the paramaters used to sort the in the Project devices datagrid
        /// </summary>
        public SortParameterData<CBusDeviceRowModel> ProjectDevicesSortParameters { get; private set; }

        /// <summary>
        ///     Gets the paramaters used to sort the in the network devices datagrid
        /// </summary>
        public SortParameterData<CBusNetworkDeviceRowModel> NetworkDevicesSortParameters { get; private set; }

        /// <summary>
        /// Text used to search the Project devices grid. PropertyChanged is raised only when the
        /// term changes.
        /// </summary>
        public string ProjectDevicesSearchTerm
        {
            get { return projectdevicessearchterm; }
            set { this.RaiseAndSetIfChanged(ref projectdevicessearchterm, value); }
        }

        /// <summary>
        ///     Gets the network error message that has occured for causing the network status to be in error
        /// </summary>
        public string NetworkErrorMessage
        {
            get { return this.networkerrormessagepropertyhelper.Value; }
        }


        /// <summary>
        ///     Gets the network status message
        /// </summary>
        public string NetworkStatusMessage
        {
            get { return this.networkstatusmessagepropertyhelper.Value; }
        }

        /// <summary>
        /// Both values come from read-only property helpers. They change only when the helpers'
        /// sources emit, never through a setter here.
        /// </summary>
        public bool IsNetworkDimmerDeviceSelected { get { return isnetworkdimmerselected.Value; } }
        public bool IsNetworkDeviceDimmable { get { return isnetworkdevicedimmable.Value; } }
    }
}
