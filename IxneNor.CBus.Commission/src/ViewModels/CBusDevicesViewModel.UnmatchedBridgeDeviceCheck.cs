/*
 * Reports whether a selected row is an unmatched bridge device: a non-group row whose match status
 * is NONE and whose unit type contains one of four bridge codes, ignoring case; anything failing
 * is logged and answered false.
 */
using Newtonsoft.Json;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Linq;
using System.Net.Http;
using System.Windows;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        private bool IsUnMatchedBridgeDevice(dynamic selectedDevice) 
        {
            try 
            {
                if (selectedDevice == null)
                {
                    return false;
                }

                // Group rows are never bridges, whatever their properties.
                if (selectedDevice is GroupRowModel)
                {
                    return false;
                }

                // Checked first so Contains is never called on a null unit type.
                if (selectedDevice.UnitType == null)
                {
                    return false;
                }

                // Case-insensitive substring match, so "xbridge2f" counts.
                if (selectedDevice.MatchStatus == CBusDeviceMatchStatus.NONE &&
                (selectedDevice.UnitType.Contains("BRIDGE1N", StringComparison.OrdinalIgnoreCase) ||
                selectedDevice.UnitType.Contains("BRIDGE1F", StringComparison.OrdinalIgnoreCase) ||
                selectedDevice.UnitType.Contains("BRIDGE2N", StringComparison.OrdinalIgnoreCase) ||
                selectedDevice.UnitType.Contains("BRIDGE2F", StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
                return false;
            }
            catch(Exception ex) 
            {
                // Also catches runtime binding failures, such as a device lacking MatchStatus.
                Log.Error(ex.Message);
                return false;
            }
        }
    }
}
