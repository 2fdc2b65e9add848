/*
 * Runs a queued job that reads one unit's live settings from an open network and records them in
 * the project database. RunAsync first makes sure exactly one unit answers at the address. It then
 * reads the unit's type, version, catalog number and part name, and either checks them against an
 * existing device record or adds a new record. Next it reads every unit attribute through
 * ReadDeviceAttributes, which holds a network-wide lock around a short session. It stores the
 * power-supply flag and serial number, writes the attributes through a second database session and
 * saves the project; a failed check ends the job with a NetworkJobException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Services.Interfaces.Queue;

namespace IxneNor.CBus.Commission.Classes;

internal class ExtractCBusJob : BaseNetworkJob
{
    #region Constants

    /// <summary>
    /// Lock attempts happen at most four times, waiting 2000 ms after each of the first three
    /// failures, so a job waits at most 6000 ms before giving up.
    /// </summary>
    private const int LOCK_ATTEMPTS = 4;
    private const int LOCK_RETRY_DELAY = 2000;
    private const string PP_ATTR_APPLICATION = "Application";

    #endregion

    protected string _partname;
    protected ICGateService cgateservice;
    protected IDeviceService deviceservice;

    protected ObservableAsPropertyHelper<string> targetnetworkhelper;

    protected readonly int networkaddress;
    protected INetworkService networkservice;
    protected readonly string projectname;
    protected IProjectService projectservice;

    protected readonly int unitaddress;

    /// <inheritdoc />
    public override string Activity { get; protected set; } = string.Empty;

    #region Constructor

    /// <summary>Constructor for extraction job</summary>
    /// <param name="cgatesvc">ICGate service</param>
    /// <param name="projectsvc">Project service</param>
    /// <param name="networksvc">Network service</param>
    /// <param name="devicesvc">Device service</param>
    /// <param name="prjname">Project name</param>
    /// <param name="networkaddr">Target network address</param>
    /// <param name="unitaddr">Unit address</param>
    /// <param name="partname">Device part name</param>
    public ExtractCBusJob(ICGateService cgatesvc, IProjectService projectsvc, INetworkService networksvc,
        IDeviceService devicesvc, string prjname, int networkaddr, int unitaddr, string partname)
    {
        if (cgatesvc == null) throw new ArgumentNullException(nameof(cgatesvc));

        if (projectsvc == null) throw new ArgumentNullException(nameof(projectsvc));

        if (networksvc == null) throw new ArgumentNullException(nameof(networksvc));

        if (devicesvc == null) throw new ArgumentNullException(nameof(devicesvc));

        if (string.IsNullOrWhiteSpace(prjname)) throw new ArgumentNullException(nameof(prjname));

        if (string.IsNullOrWhiteSpace(partname)) throw new ArgumentNullException(nameof(partname));

        cgateservice = cgatesvc;
        projectservice = projectsvc;
        networkservice = networksvc;
        deviceservice = devicesvc;
        projectname = prjname;
        networkaddress = networkaddr;
        unitaddress = unitaddr;
        _partname = partname;

        // Keeps the TargetNetwork text in step with the networks cache: it is formatted from the
        // network's TagName while the cache holds an entry for this address and is empty
        // otherwise, and the subscription is released with the job's disposables.
        targetnetworkhelper = networkservice.ObservableNetworksCache
            .WatchValue(networkaddress)
            .Select(n => n != null
                ? Observable.Return(string.Format(Language.DeploymentQueue.Job_TargetNetwork, n.TagName))
                : Observable.Return(string.Empty))
            .Switch()
            .ToProperty(this, x => x.TargetNetwork)
            .DisposeWith(disposables);

        Activity = string.Format(Language.DeploymentQueue.Job_Activity_ExtractCBus, partname, unitaddress);
    }

    #endregion

    /// <inheritdoc />
    public override string TargetNetwork => targetnetworkhelper.Value;

    /// <inheritdoc />
    protected override int TargetNetworkAddress => networkaddress;

    /// <inheritdoc />
    public override async Task RunAsync()
    {
        var nw = networkservice.LookupNetwork(networkaddress);

        // Checked before any unit command is sent, so an offline or missing network fails the job
        // without touching the unit.
        if (nw == null || nw.InterfaceState != NetworkInterfaceState.OPEN)
            throw new NetworkJobException(Language.DeploymentQueue.Job_Error_NetworkOffline);

        // The result is a count of units answering at the address: zero and more than one are both
        // rejected, so only a single responding unit is extracted.
        int found = await cgateservice.CheckUnitAddressAsync(networkaddress, unitaddress);

        if (found == 0)
            throw new NetworkJobException(Language.DeploymentQueue.Job_Error_UnitNotFound);

        if (found > 1) throw new NetworkJobException(Language.DeploymentQueue.Job_Error_MultipleUnitsFound);

        // For network 254 and unit 12 this builds "254/p/12", the live unit path used for the id
        // and get commands below.
        string unitpath = $"{networkaddress}/p/{unitaddress}";

        string typevalue = await cgateservice.GetIdValueAsync(unitpath, "type");
        string versionvalue = await cgateservice.GetIdValueAsync(unitpath, "version");

        IDictionary<string, string> catalog =
            await cgateservice.SendGetCommandAsync(unitpath, "CatalogNumber", CommandPriority.Medium);
        IDictionary<string, string> partname =
            await cgateservice.SendGetCommandAsync(unitpath, "PartName", CommandPriority.Medium);

        // Check unit against database, if device is there then check type, version and block if mismatch.
        // If unit is not there, the utility is free to add it with its type and version
        var devices = await deviceservice.GetDevicesAsync(networkaddress);

        // A matching device record means the live unit must agree with it; no record means the
        // unit is new and is added from its live values.
        var devicesummary = devices.FirstOrDefault(d => d.Address == unitaddress);

        if (devicesummary != null)
        {
            // map newer device types to their database type
            if (typevalue != devicesummary.UnitType && CBusUtilities.DynamicDeviceMapDictionary.ContainsKey(typevalue))
                typevalue = CBusUtilities.DynamicDeviceMapDictionary[typevalue];

            if (typevalue != devicesummary.UnitType)
                throw new NetworkJobException(Language.DeploymentQueue.Job_Error_UnitTypeMismatch);

            // Any non-zero result from DataHelper.MajorVersionComparison rejects the unit; the
            // stored record is left unchanged.
            if (DataHelper.MajorVersionComparison(versionvalue, devicesummary.FirmwareVersion) != 0)
                throw new NetworkJobException(Language.DeploymentQueue.Job_Error_UnitVersionMismatch);
        }
        else
        {
            // If the catalog reply is empty, FirstOrDefault yields a default pair and the value
            // passed is null; the same holds for the part name below.
            await deviceservice.AddDevice(networkaddress, typevalue, versionvalue,
                catalog.FirstOrDefault().Value, string.Empty, unitaddress, true, "NEWUNIT", "NEWUNIT",
                string.Empty);

            // treat the partname as a part of the device import
            await deviceservice.MigrateDeviceNameDuringExtraction(catalog.FirstOrDefault().Value,
                networkaddress, unitaddress, partname.FirstOrDefault().Value);
        }

        IDictionary<string, string> deviceattributes = await ReadDeviceAttributes();

        // if Inbuilt power supply control is available, read live value and save to C-Bus database
        if (DeviceConstants.IsUnitTypeDIMDDX(typevalue) || DeviceConstants.IsUnitTypeRelay(typevalue))
        {
            bool cbusPowerSupplyStatus = false;
            var liveDevicePowerSupply =
                deviceattributes.FirstOrDefault(x => x.Key.Equals("CBusPowerSupplyControl"));
            if (!string.IsNullOrEmpty(liveDevicePowerSupply.Value))
            {
                // A value that converts to 1 or more marks the supply as enabled; a missing or
                // empty attribute leaves the flag false.
                int inbuiltPowerSupplyValue = DataHelper.ConvertToInteger(liveDevicePowerSupply.Value, 16);
                cbusPowerSupplyStatus = inbuiltPowerSupplyValue >= 1;
            }
            // save this flag to C-Bus database
            string dbunitpath = $"//{projectname}/Project/Network[Address={networkaddress}]/Unit[Address={unitaddress}]";
            await cgateservice.SendDBSetCommandAsync(dbunitpath + "/SwitchablePowerSupplyEnabled", cbusPowerSupplyStatus.ToString());
        }

        IDictionary<string, string> net = await cgateservice.SendGetCommandAsync(unitpath, "*", CommandPriority.Medium);
        string dbserialpath =
            $"//{projectname}/Project/Network[Address={networkaddress}]/Unit[Address={unitaddress}]/SerialNumber";
        // The serial is read from a second "*" get on the live unit, and the indexer needs a
        // "Serial" key in that reply.
        await cgateservice.SendDBSetCommandAsync(dbserialpath, net["Serial"]);

        // When the registry has agents for this type, only the attributes they accept are saved;
        // otherwise every attribute read is written.
        var agent = DeviceRegistry.GetGroupAgents(typevalue);

        deviceattributes = agent is not null
            ? agent.GetValidAttributesForSaving(deviceattributes)
            : deviceattributes;

        // The session loads the stored unit record, applies each attribute and saves it back; the
        // finally block disposes the session even when a command throws.
        var session = await cgateservice.StartDatabasePPSession(projectname, networkaddress, unitaddress);
        try
        {
            string dbaddress = $"/db/Project/Network[Address={networkaddress}]/Unit[Address={unitaddress}]";
            await cgateservice.SendPPLoadCommand(session.SessionName, dbaddress, false, CommandPriority.Medium);

            foreach (var (attribute, value) in deviceattributes)
                await cgateservice.SendPPSetCommandAsync(session.SessionName, attribute, value, CommandPriority.High);

            await cgateservice.SendPPSaveCommandAsync(session.SessionName, dbaddress, null, CommandPriority.High);
        }
        finally
        {
            if (session != null) await session.DisposeAsync();
        }

        // The project is saved only after the session has been disposed, so the written attributes
        // are included.
        await cgateservice.SendProjectSaveAsync(projectname);
    }

    /// <summary>
    /// Rechecks the network, syncs the unit, then takes the queue lock for the whole network so
    /// other sessions on that network cannot run at the same time. With project "HOME", network 254
    /// and unit 12, the lock is "SLCCv2_NetQueue_HOME_N254" and the session
    /// "SLCCv2_NetQueue_HOME_N254_U12". Returns every attribute from a "*" get after loading with
    /// true.
    /// </summary>
    private async Task<IDictionary<string, string>> ReadDeviceAttributes()
    {
        var nw = networkservice.LookupNetwork(networkaddress);

        if (nw == null || nw.InterfaceState != NetworkInterfaceState.OPEN)
            throw new NetworkJobException(Language.DeploymentQueue.Job_Error_NetworkOffline);

        string devicePath = $"{networkaddress}/p/{unitaddress}";

        await cgateservice.SendPSyncCommandAsync(devicePath);

        string lockname = $"SLCCv2_NetQueue_{projectname}_N{networkaddress}";
        bool lockaquired = false;
        int attempt = 1;

        while (!(lockaquired == true || attempt > LOCK_ATTEMPTS))
        {
            try
            {
                await cgateservice.SendPPLockCommandAsync(lockname, networkaddress, false, CommandPriority.High);
                lockaquired = true;
            }
            catch
            {
                // No delay follows the last failed attempt, so the loop ends at once when attempt
                // passes LOCK_ATTEMPTS.
                if (attempt < LOCK_ATTEMPTS) await Task.Delay(LOCK_RETRY_DELAY);
            }

            attempt++;
        }

        if (lockaquired == false) throw new NetworkJobException(Language.DeploymentQueue.Job_Error_LockFailed);

        try
        {
            string sessionname = $"{lockname}_U{unitaddress}";

            await cgateservice.SendPPStartCommandAsync(sessionname, lockname, CommandPriority.High);
            // The nested finally blocks end the session before the lock is released, and the
            // unlock still runs if starting the session fails.
            try
            {
                string unitpath = $"//{projectname}/p/{networkaddress}/{unitaddress}";

                await cgateservice.SendPPLoadCommand(sessionname, unitpath, true, CommandPriority.High);

                return await cgateservice.SendPPGetCommandAsync(sessionname, "*", CommandPriority.High);
            }
            finally
            {
                await cgateservice.SendPPEndCommandAsync(sessionname, CommandPriority.High);
            }
        }
        finally
        {
            await cgateservice.SendPPUnlockAsync(lockname, CommandPriority.High);
        }
    }

    /// <summary>
    /// Strips every occurrence of unitAddress from each key and trims leading slashes and spaces:
    /// with unitAddress "254/p/12", key "254/p/12/Level" becomes "Level". A null response gives an
    /// empty dictionary, and two keys that reduce to the same tag make Add throw.
    /// </summary>
    private IDictionary<string, string> ProcessDbResponse(IDictionary<string, string> dbResponse, string unitAddress)
    {
        var processedResult = new Dictionary<string, string>();
        if (dbResponse != null)
            foreach (var responseLine in dbResponse)
            {
                var tag = responseLine.Key.Replace(unitAddress, string.Empty).TrimStart('/').Trim();
                processedResult.Add(tag, responseLine.Value);
            }

        return processedResult;
    }
}
