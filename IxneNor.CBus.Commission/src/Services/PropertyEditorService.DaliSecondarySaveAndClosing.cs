/*
 * Decides whether the DALI secondary save option (to network or to project) is shown, enabled and
 * preselected for the objects in the editor, and also handles project closing. Both secondary save
 * paths first reduce the loaded DALI devices to one (network address, device address, line number)
 * key. If there is no key, or more than one, they log a warning and stop. The project path then
 * watches the live DALI network for that key and reevaluates whenever its devices change, while
 * the network path queries the project's devices once. The remaining members track IsModified,
 * read a unit's power supply setting through a CGate session and raise the saved event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;
using DynamicData;
using FluentValidation;
using NLog;
using ReactiveUI;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.CGate;
using IxneNor.CBus.Services;
using MessageDialogWindow = IxneNor.CBus.Commission.Views.MessageDialogWindow;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        /// <summary>
        /// [[] and []] match literal brackets, so "Project/Network[2]/Unit[5]/Name" yields
        /// networkindex 2, unitindex 5 and propertyname "Name".
        /// </summary>
        private static readonly Regex RegexUnitPath = new Regex(@"^Project/Network[[](?<networkindex>\d+)[]]/Unit[[](?<unitindex>\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);

        /// <summary>
        /// Same shape as the unit pattern, but for UnitsGroup entries.
        /// </summary>
        private static readonly Regex RegexUnitGroupPath = new Regex(@"^Project/Network[[](?<networkindex>\d+)[]]/UnitsGroup[[](?<unitindex>\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);

        /// <summary>
        /// Captures a custom property inside a unit group as customindex, plus the trailing
        /// property name.
        /// </summary>
        private static readonly Regex RegexUnitGroupCustomPropertyPath = new Regex(@"^Project/Network[[](?<networkindex>\d+)[]]/UnitsGroup[[](?<unitindex>\d+)[]]/CustomProperties/CustomProperty[[](?<customindex>\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);

        private static Regex RegexUnitCustomPropertyPath = new Regex(@"^Project/Network[[](?<networkindex>\d+)[]]/Unit[[](?<unitindex>\d+)[]]/CustomProperties/CustomProperty[[](?<customindex>\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);

        /// <summary>
        /// Captures the output channel index of a unit as channelindex.
        /// </summary>
        private static readonly Regex RegexUnitOutputChannelPath = new Regex(@"^Project/Network[[](?<networkindex>\d+)[]]/Unit[[](?<unitindex>\d+)[]]/OutputChannel[[](?<channelindex>\d+)[]]/(?<propertyname>.*)$", RegexOptions.Compiled);

        /// <summary>
        /// Shows save to network but starts it disabled, so only the live-network subscription
        /// below can enable it.
        /// </summary>
        private void UpdateSecondarySaveForDaliChannelProject()
        {
            SecondarySaveIsVisible = true;
            SecondarySaveText = Language.PropertyEditor.SecondarySaveToNetwork;
            SecondarySaveIsEnabled = false;
            // Only DaliDevice objects with a non-null DeviceAddress contribute. Distinct merges
            // identical tuples, and the query runs again for each of Any, Count and First.
            var uniformKeyList = DataObjects.Items
                .Where(device => device is DaliDevice { DeviceAddress: { } })
                .Cast<DaliDevice>()
                .Select(d => (networkAddress: d.NetworkAddress, deviceAddress: (int)d.DeviceAddress, lineNumber: d.LineNumber))
                .Distinct();
            if (!uniformKeyList.Any())
            {
                // As device is reconcilable there must be address/key set
                Log.Warn("Dali Devices must have at leasty one network address/key");
                return;
            }
            // With two or more distinct keys the method returns, leaving the option visible but
            // disabled and the selection unchanged.
            if (uniformKeyList.Count() != 1)
            {

                // There should only ever be one address/key combination for Dali network
                Log.Warn("Dali Devices must have same network address/key. Using address/key of first device");
                return;
            }
            var (networkAddress, deviceAddress, lineNumber) = uniformKeyList.First();
            // WatchValue emits the network for the key. A null network yields false. Otherwise
            // every device list change, including item property changes through AutoRefresh,
            // reruns the match. Switch drops the previous network's stream when the network is
            // replaced. The subscription is kept in secondarysavedisposable.
            secondarysavedisposable = liveNetworkService.LiveDaliNetworks.WatchValue((networkAddress, deviceAddress, lineNumber))
                .Select(network =>
                {
                    if (network == null)
                    {
                        return Observable.Return(false);
                    }

                    return network.LiveDaliDevices.Connect().AutoRefresh().QueryWhenChanged(liveDeviceList =>
                    {
                        return MatchesAnyLiveDaliDevice(liveDeviceList);
                    });
                }).Switch()
                .Subscribe((v) => SecondarySaveIsEnabled = v);
            // The initial selection comes from a one-off snapshot of the live network, separate
            // from the subscription.
            var projectNetworkProperty = liveNetworkService.LookupLiveDaliNetwork(networkAddress, deviceAddress, lineNumber);
            if (projectNetworkProperty != null)
            {
                var projectDevices = projectNetworkProperty.LiveDaliDevices.Items.ToList();
                SecondarySaveIsSelectedInitialValue = MatchesAnyLiveDaliDevice(projectDevices);
            }
            else
            {
                SecondarySaveIsSelectedInitialValue = false;
            }
            SecondarySaveIsSelected = SecondarySaveIsSelectedInitialValue;
        }

        /// <summary>
        /// Returns true at the first live device that has the same ShortAddress as a reconciled
        /// project DaliDevice and is itself reconciled, not conflicting and not missing. An empty
        /// list gives false. For example, project address 3 reconciled against a live device at 3
        /// that is missing gives false.
        /// </summary>
        private bool MatchesAnyLiveDaliDevice(IEnumerable<LiveDaliDevice> liveDeviceList)
        {
            // Snapshot taken once per call, so it is reused for every live device in the loop.
            var propertiesList = DataObjects.Items.ToList();

            foreach (var liveDaliDevice in liveDeviceList)
            {
                if (propertiesList
                    .Where(d => d is DaliDevice)
                    .Cast<DaliDevice>()
                    .Any(daliDevice => daliDevice.ShortAddress == liveDaliDevice.ShortAddress
                                       && daliDevice.Reconciled
                                       && liveDaliDevice.IsReconciled
                                       && !liveDaliDevice.IsConflicting && !liveDaliDevice.IsMissing))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows save to project and enables it at once. Only the initial selection depends on the
        /// device summary fetched from deviceservice.
        /// </summary>
        private async Task UpdateSecondarySaveForDaliChannelNetworkAsync()
        {
            SecondarySaveIsVisible = true;
            SecondarySaveText = Language.PropertyEditor.SecondarySaveToProject;
            SecondarySaveIsEnabled = true;
            var uniformKeyList = DataObjects.Items
                .Where(device => device is DaliDevice { DeviceAddress: { } })
                .Cast<DaliDevice>()
                .Select(d => (networkAddress: d.NetworkAddress, deviceAddress: (int)d.DeviceAddress, lineNumber: d.LineNumber))
                .Distinct();

            if (!uniformKeyList.Any())
            {
                // As device is reconcilable there must be address/key set
                Log.Warn("Dali Devices must have at leasty one network address/key");
                return;
            }
            if (uniformKeyList.Count() != 1)
            {
                // There should only ever be one address/key combination for Dali network
                Log.Warn("Dali Devices must have same network address/key. Using address/key of first device");
                return;
            }
            var daliNetworkKey = uniformKeyList.First();
            var projectDevicesSummary = await deviceservice.GetDaliDevicesAsync(daliNetworkKey.networkAddress, daliNetworkKey.deviceAddress, daliNetworkKey.lineNumber);
            // The All check runs first, so the Cast inside Any only happens when every object is a
            // DaliDevice. The value is true when some project device has a reconciled channel and
            // any channel's ShortAddress matches a reconciled editor device.
            SecondarySaveIsSelectedInitialValue = DataObjects.Items.All(x => x is DaliDevice) &&
                projectDevicesSummary.Any(x => 
                    x.Channels.Any(c => c.Reconciled) &&
                    (
                        DataObjects.Items
                            .Cast<DaliDevice>()
                            .Any(d => d.Reconciled && x.Channels.Any(c => c.ShortAddress == d.ShortAddress))
                        )
                    );
            SecondarySaveIsSelected = SecondarySaveIsSelectedInitialValue;
        }

        /// <summary>
        /// Clears the editor only when the interaction is non-null, IsModified is set and objects
        /// exist. Any exception sets the closing output to false for the PE component, and a
        /// successful run sets no output here.
        /// </summary>
        private async Task HandleProjectIsClosing(IInteractionContext<System.Reactive.Unit, ProjectClosingNotification> interaction)
        {
            try
            {
                if (interaction is not null)
                {
                    if (IsModified)
                    {
                        if (dataobjects.Items.Any())
                        {
                            var firstDataObject = dataobjects.Items.First();
                            // The network and project name of the first object are used for the
                            // whole clear.
                            await ClearObjectsAsync(new PropertyEditorSaveArgs(network: firstDataObject.NetworkAddress, projectName: firstDataObject.CurrentProjectName));
                        }
                    }
                }
            }
            catch
            {
                interaction.SetOutput(new ProjectClosingNotification(false, ProjectComponents.PE));
            }
        }

        private void RaisePropertyEditorSaved(IPropertyEditorObject obj)
        {
            // Invoked only when the event has subscribers.
            DeploymentQueueJobComplete?.Invoke(obj);
        }

        /// <summary>
        /// Syncs the unit, then loads it into a database PP session and reads
        /// CBusPowerSupplyControl.
        /// </summary>
        private async Task<bool> GetCbusPowerSupplyFromLiveDevice(string projectName, int networkAddress, int deviceAddress)
        {
            var unitAddress = $"{networkAddress}/p/{deviceAddress}";
            await CGate.SendPSyncCommandAsync(unitAddress);
            var unitPath = $"//{projectName}/p/{networkAddress}/{deviceAddress}";

            // await using disposes the session on every exit, including the early returns below.
            await using var session = await CGate.StartDatabasePPSession(projectName, networkAddress, deviceAddress);
            await CGate.SendPPLoadCommand(session.SessionName, unitPath, false);
            var result = await CGate.SendPPGetCommandAsync(session.SessionName, "CBusPowerSupplyControl");

            // Zero results or several results both count as no power supply.
            if (result.Count() != 1)
            {
                return false;
            }

            var cbusPowerSupplyStatus = result.FirstOrDefault().Value;
            if (string.IsNullOrEmpty(cbusPowerSupplyStatus))
            {
                return false;
            }

            // Converted with DataHelper.ConvertToInteger using 16; any result of 1 or more counts
            // as an inbuilt power supply.
            var inbuiltPowerSupplyValue = DataHelper.ConvertToInteger(cbusPowerSupplyStatus, 16);
            return inbuiltPowerSupplyValue >= 1;
        }

        /// <summary>
        /// True if any object is modified; an empty collection gives false.
        /// </summary>
        private void UpdateIsModified(IReadOnlyCollection<BasePropertyEditorObject> modified) => IsModified = modified.Any(x => x.IsModified);

        /// <summary>
        /// Only forwards the interaction to HandleProjectIsClosing.
        /// </summary>
        private async Task OnProjectIsClosingAsync(IInteractionContext<System.Reactive.Unit, ProjectClosingNotification> interaction) { await HandleProjectIsClosing(interaction);}
    }
}
