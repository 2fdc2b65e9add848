/*
 * Renames a device found by catalogue number, network and unit address, writing a unique name to
 * its DeviceName and TagName fields through CGate, recording a part name, saving the project and
 * raising an edit event for the network. The part name "NEWUNIT" selects a name based on the
 * catalogue number; any other value is used as the base.
 */
using System;
using System.Threading.Tasks;
using IxneNor.CBus.CGate;
using IxneNor.CBus.Services;
using ReactiveUI;
using System.Dynamic;
using IxneNor.CBus.Commission.Interfaces;

namespace IxneNor.CBus.Commission.Services;

/// <inheritdoc cref="IDeviceService"/>
public partial class DeviceService : BaseDataService, IDeviceService
{
    /// <inheritdoc/>
    public async Task MigrateDeviceNameDuringExtraction(string catalogueNumber, int networkaddress, int unitaddress, string partname)
    {
        CheckCGateConnection();

        var device = await FetchDeviceDetailsForMigration(catalogueNumber, networkaddress, unitaddress);

        // The comparison is exact and case-sensitive, so "newunit" takes the other branch.
        if (partname.Equals("NEWUNIT"))
        {
            // The name is cleared and saved before the unique name is requested, so that request
            // runs after a saved project in which this device has no DeviceName.
            await CGate.SendDBSetCommandAsync(string.Format("!{0}/DeviceName", device.OID), "");
            await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);

            var uniquename = await GetUniqueDeviceName(catalogueNumber, networkaddress);

            await CGate.SendDBSetCommandAsync(string.Format("!{0}/DeviceName", device.OID), uniquename);
            await CGate.SendDBSetCommandAsync(string.Format("!{0}/TagName", device.OID), uniquename);

            await UpdatePartNameForExistingDevice(device.OID, uniquename);
        }
        else
        {
            var uniquename = await GetUniqueDeviceName(partname, networkaddress);

            await CGate.SendDBSetCommandAsync(string.Format("!{0}/DeviceName", device.OID), uniquename);
            await CGate.SendDBSetCommandAsync(string.Format("!{0}/TagName", device.OID), uniquename);

            // Unlike the "NEWUNIT" branch, the recorded part name is the caller's value, not the
            // unique name.
            await UpdatePartNameForExistingDevice(device.OID, partname);
        }

        // Save the project
        await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);

        // Listeners are notified only after the project has been saved.
        InvokeProjectDevicesChangedEvent(networkaddress, OperationTypes.Edited);
    }
}
