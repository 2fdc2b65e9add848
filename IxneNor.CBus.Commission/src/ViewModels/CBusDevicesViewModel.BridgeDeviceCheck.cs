/*
 * Decides whether the item selected in the devices grid is a bridge or gateway unit by reading its
 * UnitType property through dynamic binding.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text.Json;
using System.Windows;
using ReactiveUI;
using IxneNor.CBus.Commission.Views;
using Flurl.Http;
using Microsoft.Win32;
using NLog;
using ActiproSoftware.Windows.Controls.Grids;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        /// <summary>
        /// Matches by substring and ignores case, so a UnitType of "bridge2f-x" returns true;
        /// grouping rows, null items and a null UnitType return false.
        /// </summary>
        private bool IsBridgeDevice(object selectedDevice)
        {
            try
            {
                if (selectedDevice == null) { return false; }
                // Grouping rows are filtered out before any dynamic member access.
                if (selectedDevice is GroupRowModel)
                {
                    return false;
                }
                else if (((dynamic)selectedDevice).UnitType == null)
                {
                    return false;
                }
                else return ((dynamic)selectedDevice).UnitType.Contains("BRIDGE1N", StringComparison.OrdinalIgnoreCase)
                    || ((dynamic)selectedDevice).UnitType.Contains("BRIDGE1F", StringComparison.OrdinalIgnoreCase)
                    || ((dynamic)selectedDevice).UnitType.Contains("BRIDGE2N", StringComparison.OrdinalIgnoreCase)
                    || ((dynamic)selectedDevice).UnitType.Contains("BRIDGE2F", StringComparison.OrdinalIgnoreCase)
                    || ((dynamic)selectedDevice).UnitType.Contains("GATE", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any binding failure, such as a type without UnitType or a non-string UnitType,
                // returns false instead of throwing.
                return false;
            }
        }
    }
}
