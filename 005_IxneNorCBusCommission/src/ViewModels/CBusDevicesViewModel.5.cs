using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text.Json;
using System.Windows;
using CBus.Services.Quartz;
using ReactiveUI;
using IxneNor.CBus.Commission.Common;
using IxneNor.CBus.Commission.LevelLighting;
using IxneNor.CBus.Commission.Models;
using IxneNor.CBus.Commission.PCEDeen;
using IxneNor.CBus.Commission.Views;
using CBus.Services.Core.Models;
using CBus.Services.Core.SchedulingService;
using CBus.Services.Core.Services;
using CBus.Services.Core.Tools.Device;
using Flurl.Http;
using Microsoft.Win32;
using NLog;
using Quartz;
using ActiproSoftware.Windows.Controls.DockingWindows;
using ActiproSoftware.Windows.Controls.DockingWindows.Events;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Controls.Grids.Commands;
using ActiproSoftware.Windows.Controls.Grids.Display;
using CBus.Services.Core.Services.Connector.Events;
using CBus.Services.Core.Services.DiaglogueServices;
using CBus.Services.Core.Services.FileLogging;
using CBus.Services.Core.Services.GetTime;
using CBus.Services.Core.Tools.Device.Events;
using CBus.Services.Core.Tools.Device.UnitModel;
using IxneNor.CBus.Commission.Views.PopUpMessage;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        /// <summary>
        /// Returns true only when the row's UnitType text contains one of the four bridge codes or
        /// "GATE" anywhere, ignoring case; every other outcome is false.
        /// </summary>
        private bool IsBridgeDevice(object selectedDevice)
        {
            // UnitType is read through dynamic, so a row without that property, or with a
            // non-string UnitType, fails at run time and ends in the catch.
            try
            {
                if (selectedDevice == null) { return false; }
                // Group rows are turned away before any dynamic read.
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
                // Any failure here, including a binding failure, means "not a bridge" instead of
                // reaching the caller.
                return false;
            }
        }
    }
}
