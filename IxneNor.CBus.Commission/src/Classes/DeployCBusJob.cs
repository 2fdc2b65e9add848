namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Disposables;
    using System.Threading.Tasks;
    using IxneNor.CBus.Commission.Interfaces;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Core.Classes;
    using IxneNor.CBus.PropertyEditor;
    using IxneNor.CBus.PropertyEditor.Model.Devices;
    using IxneNor.CBus.Services;
    using IxneNor.CBus.Services.Interfaces.Queue;
    using ReactiveUI;
    using Splat;
    using static IxneNor.CBus.Language.DeploymentQueue;

    /// <summary>
    /// This job will deploy a CBus device(unit).
    /// </summary>
    public class DeployCBusJob : BasePPSessionJob
    {
        /// <summary>
        /// The burden attribute name.
        /// </summary>
        private const string PP_ATTR_BURDEN = "Burden";

        /// <summary>
        /// A delay before sending the second burden write.
        /// </summary>
        private const int BURDEN_SECOND_WRITE_DELAY = 100;

        /// <summary>
        /// Variable holding the <see cref="ILiveNetworkService"/>.
        /// </summary>
        private readonly ILiveNetworkService livenetworkservice;

        /// <summary>
        /// Variable holding the device <see cref="PPAttributes"/>.
        /// </summary>
        private readonly IDictionary<string, string> ppattributes;

        /// <summary>
        /// Variable holding the device unit-type.
        /// </summary>
        private readonly string unittype;

        /// <summary>
        /// Variable holding the device version.
        /// </summary>
        private readonly string version;

        /// <summary>
        /// Variable indicating whether to update the device record in the Toolkit database.
        /// </summary>
        private readonly bool updatedbdevice;

        /// <summary>
        /// Variable holding the <see cref="Activity"/>.
        /// </summary>
        private string activity = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeployCBusJob"/> class.
        /// </summary>
        /// <param name="cgatesrv"><see cref="ICGateService"/>.</param>
        /// <param name="networksvc"><see cref="INetworkService"/>.</param>
        /// <param name="propertyeditorsvc"><see cref="IPropertyEditorService"/>.</param>
        /// <param name="prjname">Project Name.</param>
        /// <param name="networkaddr">Network Address.</param>
        /// <param name="unitaddr">Unit Address.</param>
        /// <param name="unittype">Unit Type.</param>
        /// <param name="version">Device Version.</param>
        /// <param name="unitname">Unit Name.</param>
        /// <param name="ppattrs">PP Attributes.</param>
        /// <param name="updatedb">Update Db Device.</param>
        public DeployCBusJob(ICGateService cgatesrv, INetworkService networksvc, IPropertyEditorService propertyeditorsvc, string prjname, int networkaddr, int unitaddr, string unittype, string version, string unitname, IDictionary<string, string> ppattrs, bool updatedb)
            : base(cgatesrv, networksvc, prjname, networkaddr, unitaddr)
        {
            Log.Trace("Entered constructor");

            if (cgatesrv == null)
                throw new ArgumentNullException("cgatesrv");

            if (networksvc == null)
                throw new ArgumentNullException("networksvc");

            if (propertyeditorsvc == null)
                throw new ArgumentNullException("propertyeditorsvc");

            if (cgatesrv == null)
                throw new ArgumentNullException("cgatesrv");

            if (prjname == null)
                throw new ArgumentNullException("prjname");

            if (unittype == null)
                throw new ArgumentNullException("unittype");

            if (version == null)
                throw new ArgumentNullException("version");

            if (unitname == null)
                throw new ArgumentNullException("unitname");

            if (ppattrs == null)
                throw new ArgumentNullException("ppattrs");

            var editorsvc = propertyeditorsvc;

            // Resolved from the Splat locator and may be null, which is why the final sync uses a
            // null-conditional call.
            livenetworkservice = Locator.Current.GetService<ILiveNetworkService>();

            // When the unit type has group agents, only the attributes they accept for saving are
            // kept. Otherwise the caller's dictionary is used as given.
            var groupagent = DeviceRegistry.GetGroupAgents(unittype);
            this.ppattributes = (groupagent != null) ? groupagent.GetValidAttributesForSaving(ppattrs) : ppattrs;
            this.unittype = unittype;
            this.version = version;
            this.updatedbdevice = updatedb;

            Activity = this.FormatActivity(unitname);

            // Keeps Activity in step with names saved in the property editor, but only for a
            // CBusDevice at this job's network and unit address. The subscription ends with the
            // job through disposables.
            editorsvc.ChangesSaved.Subscribe(change =>
            {
                if (change is CBusDevice dev && dev.NetworkAddress == networkaddr && dev.UnitAddress == unitaddr)
                {
                    Activity = FormatActivity(dev.TagName);
                }
            }).DisposeWith(disposables);
            Log.Trace("Exited constructor");
        }

        /// <inheritdoc/>
        public override string Activity
        {
            get => this.activity;
            
            protected set => this.RaiseAndSetIfChanged(ref this.activity, value);
        }

        /// <inheritdoc/>
        protected override async Task RunSessionAsync(string sessionname)
        {
            Log.Trace("Entered (RunSessionAsync)");

            if (sessionname == null)
                throw new ArgumentNullException("sessionname");

            var unitpath = $"//{projectname}/p/{networkaddress}/{unitaddress}";

            // Exactly one unit must answer at the address. Zero or more than one fails the job
            // before anything is written to the device.
            var found = await cgateservice.CheckUnitAddressAsync(networkaddress, unitaddress);
            if (found == 0)
                throw new NetworkJobException(Language.DeploymentQueue.Job_Error_UnitNotFound);

            if (found > 1)
                throw new NetworkJobException(Language.DeploymentQueue.Job_Error_MultipleUnitsFound);

            var typevalue = await cgateservice.GetIdValueAsync(unitpath, "type");
            if ((typevalue != unittype) && CBusUtilities.DynamicDeviceMapDictionary.ContainsKey(typevalue))
            {
                // Dynamic Typeid Devices show as the generic typeid, e.g., device 322/3 shows as type7.
                // So use the cr-mapped typeid to check versus the unit.
                typevalue = CBusUtilities.DynamicDeviceMapDictionary[typevalue];
            }

            // Ordinal string equality after any dynamic-type mapping, so the project type must
            // match the reported type exactly.
            if (typevalue != unittype)
                throw new NetworkJobException(Language.DeploymentQueue.Job_Error_UnitTypeMismatch);

            var versionvalue = await cgateservice.GetIdValueAsync(unitpath, "version");

            // Only the major version has to match. A minor difference is allowed here and is
            // written to the project below when updatedbdevice is set.
            if (DataHelper.MajorVersionComparison(versionvalue, version) != 0) 
                throw new NetworkJobException(Language.DeploymentQueue.Job_Error_UnitVersionMismatch);

            // Send PP LOAD Command.
            await cgateservice.SendPPLoadCommand(sessionname, unitpath, false);

            // All attributes other than Burden are set first, then saved together in one pass.
            // Name matching is case-sensitive, so a differently cased "burden" is sent in this
            // loop.
            foreach (var (attrname, attrval) in ppattributes)
            {
                if (attrname.Equals(PP_ATTR_BURDEN)) // Must be handled last as needs to be communciated twice.
                {
                    continue;
                }

                await cgateservice.SendPPSetCommandAsync(sessionname, attrname, attrval, CGate.CommandApi.CommandPriority.Low);
            }

            // Send broadcast PP SAVE Command.
            await cgateservice.SendPPSaveCommandAsync(sessionname, unitpath, string.Empty);

            // Burden is set and saved twice, with BURDEN_SECOND_WRITE_DELAY milliseconds (100)
            // between the two rounds. Each round is set followed by save.
            if (ppattributes.ContainsKey(PP_ATTR_BURDEN))
            {
                await cgateservice.SendPPSetCommandAsync(sessionname, PP_ATTR_BURDEN, ppattributes[PP_ATTR_BURDEN], CGate.CommandApi.CommandPriority.Low);
                await cgateservice.SendPPSaveCommandAsync(sessionname, unitpath, string.Empty);

                await Task.Delay(BURDEN_SECOND_WRITE_DELAY);
                await cgateservice.SendPPSetCommandAsync(sessionname, PP_ATTR_BURDEN, ppattributes[PP_ATTR_BURDEN], CGate.CommandApi.CommandPriority.Low);
                await cgateservice.SendPPSaveCommandAsync(sessionname, unitpath, string.Empty);
                Log.Trace("Exited (RunSessionAsync)");
            }


            // Reached only when every device write above succeeded; any earlier throw leaves the
            // project untouched.
            if (updatedbdevice)
            {
                // The firmware version is stored only when the full version differs but the major
                // version matched. A null reply skips the store.
                if (DataHelper.VersionComparison(versionvalue, version) != 0) // Save file had dynamic device version.
                {
                    IDictionary<string, string> netfmv = await cgateservice.SendGetCommandAsync(@$"{networkaddress}/p/{unitaddress}", "Version");
                    if (netfmv != null)
                    {
                        await cgateservice.SendDBSetCommandAsync($"//{projectname}/Project/Network[Address={networkaddress}]/Unit[Address={unitaddress}]/FirmwareVersion", netfmv["Version"]);
                    }
                }
                
                // The serial is always stored when the project is updated, and the project is then
                // saved so both values persist.
                IDictionary<string, string> net = await cgateservice.SendGetCommandAsync(@$"{networkaddress}/p/{unitaddress}", "Serial");
                await cgateservice.SendDBSetCommandAsync($"//{projectname}/Project/Network[Address={networkaddress}]/Unit[Address={unitaddress}]/SerialNumber", net["Serial"]);

                await cgateservice.SendProjectSaveAsync(projectname);
            }

            // Runs whether or not the project was updated. It is skipped when no
            // ILiveNetworkService is registered.
            this.livenetworkservice?.SyncDevice(this.networkaddress, this.unitaddress);
        }

        /// <summary>
        /// Format the job activity string.
        /// </summary>
        /// <param name="name">Device name.</param>
        /// <returns>Formatted activity string.</returns>
        private string FormatActivity(string name)
        {
            return string.Format(Language.DeploymentQueue.Job_Activity_DeployCBus, name, unitaddress);
        }
    }
}
