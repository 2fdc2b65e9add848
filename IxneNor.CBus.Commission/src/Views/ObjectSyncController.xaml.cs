/*
 * Enables three object-list buttons for a device group shown in the property editor. On activation
 * it finds the group's SYS device, watches the deployment queue for extract jobs, and reads the
 * device's firmware version through a database get command. Three flags are shared through
 * UpdateButtons: the version check passing, an extract job in progress, and an object-list save in
 * progress. Each change to one of them calls UpdateButtons again. Transfer and retrieve clicks go
 * to an ObjectSyncControlHandler created at the end of activation. The manager button opens a
 * dialog whose save-completed callback clears the save flag.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.PropertyEditor.Controls;
using PropertyEditorDynamicPropertyModel = IxneNor.CBus.PropertyEditor.Controls.PropertyEditorDynamicPropertyModel;
using IxneNor.CBus.Services.Interfaces.Queue;
using IxneNor.CBus.Language;
using System.Linq;
using System.Reactive.Linq;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for ObjectSyncController.xaml
    /// </summary>
    public partial class ObjectSyncController : BaseReactiveView<UserControl>
    {
        /// <summary>
        /// Null until activation reaches its last step; the click handlers use ?. so transfer and
        /// retrieve do nothing before then.
        /// </summary>
        private ObjectSyncControlHandler controlHandler;
        private PropertyEditorDynamicPropertyModel? propertymodel;
        /// <summary>
        /// Null when the DataContext or its Target is not a CBusDeviceGroup, in which case
        /// activation does nothing.
        /// </summary>
        private CBusDeviceGroup? cbusdevicegroup;
        private IDeviceService deviceservice;
        private IProjectService projectservice;
        private ICGateService cgateservice;
        private IDialogService dialogservice;
        private IDeploymentQueueService deploymentqueueservice;
        /// <summary>
        /// -1 means no SYS device was found under the group.
        /// </summary>
        private int sysdeviceaddress;
        //Get SYS device firmware version, check it needs to be over 1.16.0
        private const string MIN_SYSDEVICE_VERSION = "1.16.0";
        //only enable function buttons if min version passed and extract 
        private bool versioncheckpassed;
        /// <summary>
        /// Blocks only the retrieve button, and sets its tooltip.
        /// </summary>
        private bool isextractjobinprogress;
        /// <summary>
        /// Set when the object list manager dialog returns true and cleared by
        /// SaveCompletedHandler; while set, all three buttons are disabled.
        /// </summary>
        private bool objectsaveinprogress;

        public ObjectSyncController()
        {
            InitializeComponent();

            // Resolved once from Splat's locator in the constructor and used without null checks.
            deviceservice = Splat.Locator.Current.GetService<IDeviceService>();
            projectservice = Splat.Locator.Current.GetService<IProjectService>();
            cgateservice = Splat.Locator.Current.GetService<ICGateService>();
            dialogservice = Splat.Locator.Current.GetService<IDialogService>();
            deploymentqueueservice = Splat.Locator.Current.GetService<IDeploymentQueueService>();
            // ViewActivated runs on each activation, so the lookup, subscription and version read
            // are repeated each time.
            this.WhenActivated(disposables => ViewActivated(disposables));
        }


        /// <summary>
        /// Runs on every activation. Being async void, nothing awaits it, so all failures are
        /// caught and logged here. What it subscribes is added to d, which is disposed when the
        /// view deactivates, even when the add comes after an await.
        /// </summary>
        private async void ViewActivated(CompositeDisposable d)
        {
            try
            {
                propertymodel = this.DataContext as PropertyEditorDynamicPropertyModel;
                cbusdevicegroup = propertymodel?.Target as CBusDeviceGroup;
                if (cbusdevicegroup != null)
                {
                    // Awaited first because both the queue watch and the firmware path need this
                    // address.
                    sysdeviceaddress = await deviceservice.GetSysDeviceAddressUnderGroup(cbusdevicegroup.NetworkAddress, cbusdevicegroup.GroupNumber);
                    string projectname = projectservice.CurrentProject.Name;
                    if (sysdeviceaddress != -1)
                    {
                        // Seeds the flag from the jobs queued now; afterwards it is recomputed
                        // only when the queue's count changes.
                        isextractjobinprogress = deploymentqueueservice.Jobs.Items.Any((x) => x is ExtractCBusJob || x is ExtractDaliLineJob);
                        // The subscription is disposed with d on deactivation, so re-activation
                        // does not stack subscriptions.
                        deploymentqueueservice.Jobs.CountChanged.Subscribe(x =>
                        {
                            isextractjobinprogress = deploymentqueueservice.Jobs.Items.Any((a) =>
                            {
                                var extractcbusjob = a as ExtractCBusJob;
                                if (extractcbusjob != null && (extractcbusjob.State == NetworkJobState.Pending || extractcbusjob.State == NetworkJobState.Running))
                                {
                                    return true;
                                }
                                var extractdalijob = a as ExtractDaliLineJob;
                                return extractdalijob != null && (extractdalijob.State == NetworkJobState.Pending ||
                                                                  extractdalijob.State == NetworkJobState.Running);
                            });
                            UpdateButtons();
                        }).DisposeWith(d);
                        // Example: project "P", network 254 and unit 5 give
                        // "//P/Project/Network[address=254]/Unit[Address=5]/FirmwareVersion".
                        var unitpath = $"//{projectname}/Project/Network[address={cbusdevicegroup.NetworkAddress}]/Unit[Address={sysdeviceaddress}]/FirmwareVersion";
                        var versionvalue = await cgateservice.SendDBGetCommandAsync(unitpath);
                        if (versionvalue != null && versionvalue.Count > 0 &&
                            !string.IsNullOrEmpty(versionvalue.FirstOrDefault().Value))
                        {
                            // When this comparison is negative, the flag stays false and
                            // UpdateButtons is not called, with no error dialog.
                            if (DataHelper.VersionComparison(MIN_SYSDEVICE_VERSION, versionvalue.FirstOrDefault().Value) >=
                                0)
                            {
                                versioncheckpassed = true;
                                UpdateButtons();
                            }
                        }
                        else
                        {
                            // Shown only when no version value comes back; a version that fails
                            // the check is silent.
                            await dialogservice.ShowErrorDialogAsync("Unable to read",
                                $"Unable to read firmware version of SYS device at address {sysdeviceaddress} under group address {cbusdevicegroup.GroupNumber}");
                        }
                    }
                    else
                    {
                        await dialogservice.ShowErrorDialogAsync(
                            $"Unable to find SYS device under group address {cbusdevicegroup.GroupNumber}",
                            $"Unable to find SYS device under group address {cbusdevicegroup.GroupNumber}");
                    }

                    // Created whatever the SYS lookup or version read gave, so it exists once
                    // activation finishes without an exception.
                    controlHandler = new ObjectSyncControlHandler(cbusdevicegroup.NetworkAddress, cbusdevicegroup.GroupNumber);
                }
            }
            catch (Exception ex)
            {
                // An exception before the handler is created leaves controlHandler null, so
                // transfer and retrieve clicks do nothing.
                Log.Error(ex);
            }
        }

        private void UpdateButtons()
        {
            // Example: version passed, no save, extract running gives transfer and manager enabled
            // and retrieve disabled.
            bool enablebutton = (versioncheckpassed && !objectsaveinprogress);

            TransferToControllerButton.IsEnabled = enablebutton;
            RetrieveFromControllerButton.IsEnabled = enablebutton && !isextractjobinprogress;
            ObjectListManagerButton.IsEnabled = enablebutton;
            if (isextractjobinprogress)
            {
                RetrieveFromControllerButton.ToolTip = IxneNor.CBus.Language.PropertyEditor.ObjectSync_ExtractJobError;
            }

            // Applied after the extract tooltip, so the save message wins on the retrieve button
            // when both flags are set.
            if (objectsaveinprogress)
            {
                RetrieveFromControllerButton.ToolTip = IxneNor.CBus.Language.PropertyEditor.ObjectSync_ObjectListSaveInProgress;
                TransferToControllerButton.ToolTip = IxneNor.CBus.Language.PropertyEditor.ObjectSync_ObjectListSaveInProgress;
                ObjectListManagerButton.ToolTip = IxneNor.CBus.Language.PropertyEditor.ObjectSync_ObjectListSaveInProgress;
            }
        }

        private void ObjectListManagerButton_Click(object sender, RoutedEventArgs e)
        {
            // SaveCompletedHandler is handed to the view model as the callback that ends the
            // save-in-progress state.
            var window = new ObjectListManagerWindow
            {
                ViewModel = new ObjectListManagerViewModel(cbusdevicegroup.NetworkAddress, cbusdevicegroup.GroupNumber, cbusdevicegroup.DisplayName, SaveCompletedHandler),
                Owner = Window.GetWindow(this)
            };
            bool? result = window.ShowDialog();
            // A true result means a save was started, so the buttons stay disabled until
            // SaveCompletedHandler runs.
            if (result.Value)
            {
                objectsaveinprogress = true;
                UpdateButtons();
            }
        }

        private void SaveCompletedHandler()
        {
            // Invoke runs the flag change and button update on the UI thread, blocking the calling
            // thread until it is done.
            this.Dispatcher.Invoke(() =>
            {
                objectsaveinprogress = false;
                UpdateButtons();
            });
        }

        private void TransferToControllerButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the hosting window and the group to the handler.
            controlHandler?.ExecuteTransferOperation(Window.GetWindow(this),
                cbusdevicegroup);
        }

        private void RetrieveFromControllerButton_Click(object sender, RoutedEventArgs e)
        {
            // Same as transfer: does nothing if activation never created the handler.
            controlHandler?.ExecuteRetrieveOperation(Window.GetWindow(this),
                cbusdevicegroup);
        }
    }
}
