/*
 * Renames one existing C-Bus device from details fetched by catalogue number, network and unit
 * address, picking one of four cases by whether its partname and tagname equal the "NEWUNIT"
 * marker. Each case writes DeviceName through CGate database set commands, and some also write
 * TagName and the part name. The project is then saved and a device-added change is raised for the
 * network.
 */
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Services;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;


namespace IxneNor.CBus.Commission.Services
{
    public partial class DeviceService : BaseDataService, IDeviceService
    {        
        public async Task MigrateDeviceNameForExistingDevice(string catalogueNumber, int networkaddress, int unitaddress)
        {            
            CheckCGateConnection();

            // The result is dynamic, so partname, tagname and OID are resolved at run time, and a
            // missing member fails only when it is first read.
            dynamic jsonresult = await FetchDeviceDetailsForMigration(catalogueNumber, networkaddress, unitaddress);


            if (jsonresult.partname.Equals("NEWUNIT")) //New Unit
            {
                if (jsonresult.tagname.Equals("NEWUNIT"))
                {
                    // With both markers, DeviceName is blanked and the project saved before a name
                    // is generated from the catalogue number.
                    await CGate.SendDBSetCommandAsync(string.Format("!{0}/DeviceName", jsonresult.OID), "");
                    await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);

                    var uniquename = await GetUniqueDeviceName(catalogueNumber, networkaddress);
                    await CGate.SendDBSetCommandAsync(string.Format("!{0}/DeviceName", jsonresult.OID), uniquename);
                    await CGate.SendDBSetCommandAsync(string.Format("!{0}/TagName", jsonresult.OID), uniquename);
                    // The part name gets the generated name, so it matches DeviceName and TagName.
                    await UpdatePartNameForExistingDevice(jsonresult.OID, uniquename);
                }
                else
                {
                    // The existing tag is kept; DeviceName is regenerated from it, and the part
                    // name takes the tag itself.
                    var newname = await GetUniqueDeviceName(jsonresult.tagname, networkaddress);
                    await CGate.SendDBSetCommandAsync(string.Format("!{0}/DeviceName", jsonresult.OID), newname);
                    await UpdatePartNameForExistingDevice(jsonresult.OID, jsonresult.tagname);
                }
            }
            else
            {
                if (jsonresult.tagname.Equals("NEWUNIT")) //New Unit                
                {
                    // The part name is known but the tag is not, so DeviceName and TagName both
                    // get a name generated from the part name.
                    var newtag = await GetUniqueDeviceName(jsonresult.partname, networkaddress);
                    await CGate.SendDBSetCommandAsync(string.Format("!{0}/DeviceName", jsonresult.OID), newtag);
                    await CGate.SendDBSetCommandAsync(string.Format("!{0}/TagName", jsonresult.OID), newtag);
                }
                else
                {
                    var newname = await GetUniqueDeviceName(jsonresult.tagname, networkaddress);
                    await CGate.SendDBSetCommandAsync(string.Format("!{0}/DeviceName", jsonresult.OID), newname);
                }
            }

            // A single save covers all four cases and runs after every write.
            await CGate.SendProjectSaveAsync(projectservice.CurrentProject.Name);
            InvokeProjectDevicesChangedEvent(networkaddress, OperationTypes.Added);
        }
    }
}
