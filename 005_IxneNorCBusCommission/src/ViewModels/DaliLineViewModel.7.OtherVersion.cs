// Members of DaliLineViewModel from another version of the program. They call services this
// version does not have (a specific-address DALI scan, removal of every unreconciled device, a
// DALI workspace service); this version runs the full scan through ExecuteFullScanAsync() and
// removes unreconciled project devices through ExecuteDeleteAsync. Left out of the build.
namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class DaliLineViewModel
    {
        /// <summary>
        /// Requests full scan network in C-Bus Toolkit.
        /// </summary>
        private async Task ExecuteFullScanAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteFullScanAsync)");
            await ExecuteOpenNetworkAndScanType(async () =>
            {
                // query for specific short addresses that are missing or conflicting FIRST.
                await livenetworkservice.StartDaliNetworkSpecificAddressScan(networkaddress, deviceaddress, linenumber, LiveDaliNetwork.Name,
                LiveDaliNetwork.LiveDaliDevices.Items.Where(n => n.IsConflicting == true || n.IsMissing == true).Select(p => p.ShortAddress).ToArray());

                // Force complete rescan after Starting with selected addresses
                LiveDaliNetwork.DeviceCount = 0;

                // regular full scan
                await livenetworkservice.StartDaliNetworkFullScan(networkaddress, deviceaddress, linenumber);
            }, ct);
            Log.Trace("Exited (ExecuteFullScanAsync)");
        }

        private async Task ExecuteRemoveUnreconciledDevicesAsync()
        {
                            // Captured before the service call, which changes the devices on the
                            // line.
                            var removingProjectDevices = CheckableProjectDevices.SelectedItems;
                            // This removes every unreconciled DALI device on the line, not only
                            // the selected ones. Only the rows captured above are logged and
                            // dropped from the project list.
                            await deviceservice.RemoveAllUnReconciledDaliDevicesAsync(networkaddress, deviceaddress, linenumber);
                            removingProjectDevices.ForEach(x => LogDeviceRemovalDetails("Project Device Removed", x.ObjectId, x.DaliType, x.ShortAddress, x.Name, x.GroupMembership));

                            DaliWorkspaceService.RemoveCheckableProjectDevices(removingProjectDevices);
        }
    }
}
