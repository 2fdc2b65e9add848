/*
 * Chooses the row constructor by channel count. Exactly one channel gives a single-channel row
 * built from that first channel, and any other count gives a parent row with one child per
 * channel.
 */
using IxneNor.CBus.Models;
using System.Linq;

namespace IxneNor.CBus.Commission.ViewModels {
    public static class DaliDeviceRowModelFactory {
        public static DaliDeviceRowModel Create(DaliDeviceSummary devicesummary, int networkaddress, int deviceaddress, int linenumber) {
            if (devicesummary.Channels.Count == 1) {
                return new DaliDeviceRowModel(devicesummary, devicesummary.Channels.First(), networkaddress, deviceaddress, linenumber);
            }
            else {
                return new DaliDeviceRowModel(devicesummary, networkaddress, deviceaddress, linenumber);
            }
        }
    }
}
