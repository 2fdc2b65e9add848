using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using DynamicData.Kernel;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class DaliLineViewModel : BaseViewModel
    {
        #region ReactiveCommand

        private async Task ExecuteRefreshAsync()
        {
            this.Log.Trace("Entered (ExecuteRefreshAsync)");

            await await Observable.Start(async () =>
            {
                await this.livenetworkservice.StartDaliNetworkAlreadyExtractedScan(networkaddress, deviceaddress, linenumber);

                IEnumerable<DaliDeviceSummary> projects = await this.deviceservice.GetDaliDevicesAsync(networkaddress, deviceaddress, linenumber);
                IEnumerable<DaliDeviceRowModel> rows = projects.Select(x => DaliDeviceRowModelFactory.Create(x, this.networkaddress, this.deviceaddress, this.linenumber));

                // Edit applies the clear and the add as one change set, so bound views get a
                // single update instead of an empty list followed by the new rows.
                projectslist.Edit(list =>
                {
                    list.Clear();
                    list.AddRange(rows);
                });

                // Network status and the cache preload are fetched only after the device list has
                // been replaced.
                await this.networkservice.GetNetworkStatusAsync(this.networkaddress);
                await this.networkservice.PreLoadCacheForNetworkAsync(this.networkaddress);
            }, this.schedulerservice.Dispatcher);

            this.Log.Trace("Exited (ExecuteRefreshAsync)");
        }

        private async Task ExecuteRefreshDaliLiveNetworkOnlyAsync()
        {
            this.Log.Trace("Entered (ExecuteRefreshDaliLiveNetworkOnlyAsync)");

            await await Observable.Start(this.ReplaceAllLiveNetworkDevicesAsync, this.schedulerservice.Dispatcher);

            this.Log.Trace("Exited (ExecuteRefreshDaliLiveNetworkOnlyAsync)");
        }

        private async Task ExecuteDeleteAsync()
        {
            DialogResult? result = await this.dialogservice.ShowConfirmationDialogAsync(this.deletedevicecaption, this.deletedevicemessage, DialogButton.YesNo);
            // Only an explicit Yes proceeds. A null result, such as a dismissed dialog, cancels.
            if(result is { Reason:DialogReason.Yes })
            {
                // MultiChannel rows are filtered out first, so the throwing switch arm is never
                // reached. A checked SingleChannel row removes its parent's Oid.
                IEnumerable<string> devices = this.ProjectDevices
                    .Where(x => x.IsChecked && x.DeviceType != DaliProjectDeviceType.MultiChannel)
                    .Select(x => x.DeviceType switch
                    {
                        DaliProjectDeviceType.SingleChannel => x.ParentInfo!.Oid,
                        DaliProjectDeviceType.MultiDevice => x.Oid,
                        DaliProjectDeviceType.SingleDeviceWithChannel => x.Oid,
                        DaliProjectDeviceType.MultiChannel => throw new InvalidOperationException(),
                        _ => throw new ArgumentOutOfRangeException(nameof(x.DeviceType)),
                    });

                // When the checked device and checked channel counts differ, single-channel rows
                // that are unchecked but have every child checked are also removed by their own
                // Oid. When the counts are equal, no extra channels are added.
                bool singleCommand = this.CheckedProjectDevicesCount != this.CheckedProjectChannelsCount;

                IEnumerable<string> channels = singleCommand
                ? this.ProjectDevices
                    .Where(x => !x.IsChecked && x.DeviceType == DaliProjectDeviceType.SingleChannel && x.ChildrenCheckedCount > 0 && x.Children.All(c=>c.IsChecked))
                    .Select(x => x.Oid)
                : Enumerable.Empty<string>();

                IEnumerable<string> addresses = devices.Concat(channels);

                if(addresses.Any())
                {
                    try
                    {   
                        await this.deviceservice.RemoveMultipleDaliDevices(this.networkaddress, this.deviceaddress, this.linenumber, addresses);
                    }
                    catch (CommandException ex)
                    {
                        this.Log.Error(ex);
                        await this.dialogservice.ShowErrorDialogAsync($"{IxneNor.CBus.Language.Common.Remove}", ex.Message);
                    }                
                }
                // Refresh runs even when the removal failed or nothing was selected, so the list
                // shows what the line actually holds.
                await this.Refresh.Execute();
            }
        }

        #region Reset all commands.

        private async Task ExecuteResetAllAsync(CancellationToken ct)
        {
            this.Log.Trace("Entered (ExecuteResetAllAsync)");

            try
            {
                // This is a deferred query, so each loop below reads NetworkDevices again.
                IEnumerable<int> indices = this.NetworkDevices.Select(x => x.ShortAddress);

                string sessionName = this.cgateservice.GenerateDaliSessionName(this.projectname, this.networkaddress, this.deviceaddress, true);
                int lineNb = this.linenumber + 1; // CgateClient line number starts with 1.

                // A single reconciled channel on any short address blocks the whole reset. The
                // check runs before the warning dialog, so the user is never asked to confirm a
                // reset that cannot proceed.
                foreach (int fi in indices)
                {
                    string context = $"/catalog/line[{lineNb}]/device[*]/channels[shortAddress={fi}]/reconciled";

                    var reconciled = await this.cgateservice.SendDaliGetCommandAsync(sessionName, context, CommandPriority.Low);

                    // A reply of "null" means no channel matched this short address and counts as
                    // not reconciled; any other reply is parsed as a boolean.
                    bool r = (!reconciled.Equals("null") && Convert.ToBoolean(reconciled));
                    if (r)
                    {
                        await this.dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Networks.Error_Dali_ResetAll,
                            IxneNor.CBus.Language.Networks.Error_Dali_ResetAll_CantForReconciled);
                        return;
                    }
                }

                DialogResult? result = await this.dialogservice.ShowWarningDialogAsync(IxneNor.CBus.Language.Networks.DaliDeviceWorkspace_ResetAll, IxneNor.CBus.Language.Networks.Confirmation_Dali_ResetAllMessage);
                // Anything other than OK leaves the devices untouched.
                if (result is { Reason: DialogReason.Ok })
                {
                    int applicationAddress = 80;
                    // The factory reset targets the whole line. After it, the in-memory state is
                    // cleared separately for each short address.
                    await this.cgateservice.SendDaliFactoryResetCommandAsync($"//{this.projectname}/{this.networkaddress}/p/{this.deviceaddress}", this.linenumber, applicationAddress);

                    foreach (int fi in indices)
                    {
                        await this.cgateservice.SendDaliFuncInMemoryReset(sessionName, lineNb, fi, CommandPriority.Low);
                    }

                    await this.Refresh.Execute();
                }
            }
            catch (CommandException ex)
            {
                // Only CommandException is shown to the user. Other exceptions propagate out of
                // the command.
                await this.dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.Networks.Error_Dali_ResetAll, ex.Message);
            }

            this.Log.Trace("Exited (ExecuteResetAllAsync)");
        }

        #endregion

        #endregion

        #region UnIdentify

        // Another version of ExecuteStopIdentifyAsync; the one built is in DaliLineViewModel.AddressingRemoveAndExtract.cs.
#if OTHER_VERSION
        public async Task ExecuteStopIdentifyAsync()
        {
            this.Log.Trace("Entered (ExecuteStopIdentifyAsync)");

            await Observable.Start(async () =>
            {
                var a = await this.cgateservice.SendDaliIdentifyCommand(networkaddress, deviceaddress, linenumber, 255, 255, 5);
                return;
            });

            this.Log.Trace("Exited (ExecuteStopIdentifyAsync)");
        }
#endif

        #endregion

        #region UnReconcile

        public async Task ExecuteUnReconcileAsync()
        {
            this.Log.Trace("Entered (ExecuteUnReconcileAsync)");
            try
            {
                string projectname = this.projectservice.CurrentProject.Name;
                DaliDeviceRowModel selecteddevice = this.SelectedProjectChannelSingleItem;
                // A missing index or no selection throws here. The catch below logs it and shows
                // the generic unreconcile error.
                int deviceindex = selecteddevice.DeviceIndex.Value;
                int channelindex = selecteddevice.ChannelIndex.Value;
                await this.deviceservice.UnReconcileDaliDevice(networkaddress,
                                                               deviceaddress,
                                                               linenumber,
                                                               deviceindex,
                                                               channelindex,
                                                               true);
                await this.Refresh.Execute();
            }
            catch (Exception ex)
            {
                this.Log.Error(ex, "Failed to unreconcile");
                await this.dialogservice.ShowErrorDialogAsync($"", Language.CGate.Error_Dali_UnReconcile);
            }
            finally
            {
                this.Log.Trace("Exited ExecuteUnReconcileAsync");
            }
        }

        #endregion
    }
}
