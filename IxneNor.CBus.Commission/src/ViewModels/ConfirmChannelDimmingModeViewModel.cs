/*
 * Reads a C-Bus unit's per-channel dimming modes and overridden flags through the C-Gate service,
 * shows one row per channel, and lets the user test and then confirm each channel. The constructor
 * takes services as arguments or resolves them from Splat's Locator, creates the Test and Confirm
 * commands, and starts Initialize without awaiting it, so rows appear after construction while
 * IsInitializing is true. Test drives one channel to a test conduction value, waits, reads back
 * its output status, sets the row's ChannelStatus from that status, and then sends an exit value.
 * Confirm writes the channel's overridden flag as 1. Both commands clear CanExecuteCommands while
 * they run, and every row is given an observable of that property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Services;
using Splat;
using DynamicData.Binding;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ConfirmChannelDimmingModeViewModel : BaseViewModel
    {
        /// <summary>
        /// Filled by Initialize with one row per channel, where the row's ChannelIndex equals its
        /// position in the unit's mode list.
        /// </summary>
        private ObservableCollectionExtended<ChannelModeStatusRowModel> channelmodes = new ObservableCollectionExtended<ChannelModeStatusRowModel>();
        /// <summary>
        /// Shared gate for all rows: each row receives WhenAnyValue of CanExecuteCommands, and both
        /// commands set this false while they run and true in their finally blocks.
        /// </summary>
        private bool canexecutecommands = true;
        private int networkaddress;
        private int unitaddress;
        private string partname;
        private string unittype;
        private ICGateService cgateService;
        private IProjectService projectService;
        private IDialogService dialogService;
        private bool isinitializing;
        /// <summary>
        /// Sent as the conduction value when a test starts, and expected back as the channel's
        /// requested conduction for the test to count as applied.
        /// </summary>
        private const int CONDUCTION_TEST_VALUE = 7833;
        /// <summary>
        /// Sent to the same test command to take the channel out of test conduction.
        /// </summary>
        private const int CONDUCTION_TEST_EXIT_VALUE = 65535;
        /// <summary>
        /// Status flags are compared with this case-insensitively, so "Yes" and "YES" both count as
        /// set.
        /// </summary>
        private const string yes = "yes";

        /// <summary>
        /// True from the start of Initialize until its finally block, even when the reads fail or
        /// return nothing.
        /// </summary>
        public bool IsInitializing
        {
            get => this.isinitializing;
            set => this.RaiseAndSetIfChanged(ref this.isinitializing, value);
        }

        /// <summary>
        /// Flag as trlated from CanExecute()
        /// </summary>
        public bool CanExecuteCommands
        {
            // Goes false while a Test or Confirm command is running.
            get { return canexecutecommands; }
            set { this.RaiseAndSetIfChanged(ref canexecutecommands, value); }
        }

        /// <summary>
        /// Property of the ICommands Test
        /// </summary>
        public ReactiveCommand<ChannelModeStatusRowModel, Unit> Test
        {
            get;
            private set;
        }

        /// <summary>
        /// Property of the ICommands Confirm
        /// </summary>
        public ReactiveCommand<ChannelModeStatusRowModel, Unit> Confirm
        {
            get;
            private set;
        }

        /// <summary>
        /// Rows are only ever added during Initialize, never removed.
        /// </summary>
        public ObservableCollectionExtended<ChannelModeStatusRowModel> ChannelModes
        {
            get { return channelmodes; }
            set { this.RaiseAndSetIfChanged(ref channelmodes, value); }
        }

        /// <summary>
        /// Part name
        /// </summary>
        public string PartName
        {
            get => this.partname;
        }

        /// <summary>
        /// Get unit address
        /// </summary>
        public int UnitAddress
        {
            get => this.unitaddress;
        }

        public ConfirmChannelDimmingModeViewModel(int networkAddress, int unitAddress, string partName, string unitType,
            ICGateService cGateService = null, IProjectService prjService = null, IDialogService dlgService = null)
        {
            this.networkaddress = networkAddress;
            this.unitaddress = unitAddress;
            this.partname = partName;
            this.unittype = unitType;
            // An explicit argument wins; a null argument falls back to the service registered with
            // Splat.
            this.cgateService = cGateService ?? Locator.Current.GetService<ICGateService>();
            this.projectService = prjService ?? Locator.Current.GetService<IProjectService>();
            this.dialogService = dlgService ?? Locator.Current.GetService<IDialogService>();
            // No canExecute observable is passed, so enabling and disabling is left to the rows
            // through their CanExecuteCommands observable and their own flags.
            Test = ReactiveCommand.CreateFromTask<ChannelModeStatusRowModel>(ExecuteTest);
            Confirm = ReactiveCommand.CreateFromTask<ChannelModeStatusRowModel>(ExecuteConfirm);
            // Initialize is async void and not awaited: the constructor returns at its first
            // await, and Initialize catches and logs its own exceptions.
            Initialize();
        }

        /// <summary>
        /// Syncs to the unit, reads the space-separated dimmer mode list and the matching
        /// overridden flag list, and adds a row for each channel index where both values parse as
        /// integers.
        /// </summary>
        private async void Initialize()
        {
            Log.Info("Enter Initialize");
            try
            {
                IsInitializing = true;
                // sync to unit first
                await this.cgateService.SendQSyncCommandAsync(this.projectService.CurrentProject.Name, this.networkaddress,
                    this.unitaddress, CommandPriority.AboveNormal_10);
                // The unit path is network, "p", unit, e.g. network 254 and unit 12 give
                // "254/p/12". All later commands use this same format.
                var unitpath = $"{this.networkaddress}/p/{this.unitaddress}";

                //read dimmer modes
                var response =
                    await this.cgateService.SendGetCommandAsync(unitpath, Commands.DimmerModes,
                        CommandPriority.AboveNormal_10);
                // Only the first entry of each get response is used. A null or empty response
                // leaves ChannelModes empty.
                if (response != null && response.Any())
                {
                    // Empty entries are dropped, so "0  1 0" yields three modes: 0, 1, 0.
                    var modesResponse = response.First().Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    
                    // get overridden flags
                    response =
                        await this.cgateService.SendGetCommandAsync(unitpath, Commands.DimmerModeOverriddenFlags,
                            CommandPriority.AboveNormal_10);
                    if (response != null && response.Any())
                    {
                        var overriddenFlagResponse = response.First().Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        
                        // Counts must agree. If the unit returns 4 modes but 3 flags, no rows are
                        // added at all.
                        if (modesResponse != null && overriddenFlagResponse != null && modesResponse.Length == overriddenFlagResponse.Length)
                        {
                            for (var i = 0; i < modesResponse.Length; i++)
                            {
                                // Stops at the first unparseable entry: rows for earlier channels
                                // stay, and that channel and every later one are skipped.
                                if (!int.TryParse(modesResponse[i], out int mode))
                                {
                                    break;
                                }
                                
                                if (!int.TryParse(overriddenFlagResponse[i], out int overriddenflag))
                                {
                                    break;
                                }
                                
                                // A flag of 0 gives an unconfirmed row that can be tested. Any
                                // other value gives a confirmed row with Test off. Confirm always
                                // starts disabled until a test passes. The label counts from 1, so
                                // index 0 shows as channel 1.
                                this.ChannelModes.Add(new ChannelModeStatusRowModel(this.WhenAnyValue(x => x.CanExecuteCommands))
                                {
                                    ChannelIndex = i,
                                    ChannelName = $"{IxneNor.CBus.Language.PropertyEditor.Channel} {i + 1}",
                                    DimmingMode = GetChannelModeString(mode),
                                    CurrentChannelStatus = overriddenflag == 0 ? ChannelStatus.NotConfirmed : ChannelStatus.Confirmed,
                                    OverridenFlag = overriddenflag,
                                    IsConfirmed = overriddenflag != 0,
                                    IsTestEnabled = overriddenflag == 0,
                                    IsConfirmEnabled = false,
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. Rows added before the exception remain in the list.
                Log.Error(ex);
            }
            finally
            {
                IsInitializing = false;
                Log.Info("Exit Initialize");
            }
        }

        /// <summary>
        /// Marks a channel confirmed by setting its overridden flag property (ModeOverriddenFlag
        /// plus the channel index, e.g. suffix 2 for the third channel) to "1". A null model is
        /// ignored.
        /// </summary>
        private async Task ExecuteConfirm(ChannelModeStatusRowModel model)
        {
            Log.Info("Enter ExecuteConfirm");
            if (model == null)
            {
                return;
            }

            var unitpath = $"{this.networkaddress}/p/{this.unitaddress}";
            try
            {
                CanExecuteCommands = false;
                // The row is changed only after this set returns without throwing. On failure the
                // row keeps its previous state and the error is only logged.
                await this.cgateService.SendSetCommandAsync($"{unitpath} {Commands.ModeOverriddenFlag}{model.ChannelIndex}", "1");
                model.IsConfirmed = true;
                model.IsConfirmEnabled = false;
                model.IsTestEnabled = false;
                model.CurrentChannelStatus = ChannelStatus.Confirmed;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                // Runs on success and failure alike, so the other rows are always re-enabled.
                CanExecuteCommands = true;
                Log.Info("Exit ExecuteConfirm");
            }
        }

        /// <summary>
        /// Runs one channel test: enter test conduction, wait 2 seconds, read output status, set
        /// the row's status, then send the exit value. The finally block sends the exit value again
        /// if an exception came after entering test mode. A null model is ignored.
        /// </summary>
        private async Task ExecuteTest(ChannelModeStatusRowModel model)
        {
            Log.Info("Enter ExecuteTest");
            if (model == null)
            {
                return;
            }

            // Records whether the unit may still be in test conduction, so finally knows whether
            // it must send the exit value.
            bool enteredTestMode = false;
            var unitpath = $"{this.networkaddress}/p/{this.unitaddress}";
            var channelindex = model.ChannelIndex;
            // May be null when no such window is open. It is only passed as the owner of error
            // dialogs.
            var mainWindow = Application.Current?.Windows?.OfType<ConfirmChannelDimmingModeWindow>().FirstOrDefault();

            try
            {
                // disable commands
                CanExecuteCommands = false;
                // Row flags are cleared before any traffic, so the same row cannot be tested twice
                // at once.
                model.IsTestEnabled = false;
                model.IsTestInProgress = true;

                //Test
                await this.EnableTestDimmerChannelConduction(unitpath, channelindex, CONDUCTION_TEST_VALUE);
                // Set only after the enter command completes. If that command throws, finally
                // sends no exit value.
                enteredTestMode = true;

                // wait 2 seconds
                await Task.Delay(2000);

                // The loop runs at most twice. A second pass happens only through continue, when
                // the first read's requested conduction is missing, unparseable or not the test
                // value. Every other path reaches the break after one pass.
                for (var retries = 0; retries <= 1; retries++)
                {
                    var outputchannelstatus = await ReadOutputChannelStatus(channelindex, unitpath);
                    // An empty status dictionary skips classification, so the row keeps its
                    // previous status.
                    if (outputchannelstatus != null && outputchannelstatus.Any())
                    {
                        // Keys are the property name followed by the channel index, and must match
                        // the keys that ReadOutputChannelStatus stores from the responses.
                        var statuskey = $"{Commands.RequestedConduction}{channelindex}";
                        if (!outputchannelstatus.ContainsKey(statuskey) ||
                            !int.TryParse(outputchannelstatus[statuskey], out var requested) || requested != CONDUCTION_TEST_VALUE)
                        {
                            // if this is the first loop and the value being checked is not as expected then we will retry. Sometimes getting a timeout on both attempts. 
                            if (retries == 0)
                                continue;

                            // where a 2nd virgin unit is connected during the test this is the failure that appears.
                            this.dialogService.ShowErrorDialogAsync(
                                Networks.ConfirmChannelDimmingMode_UnexpectedOrNoResponse,
                                Networks.ConfirmChannelDimmingMode_RequestedConductionFailMessage, null, mainWindow);
                        }
                        else
                        {
                            // Example: requested 7833 and actual 0, with the load-incompatible
                            // flag "Yes", gives LoadIncompatible. With that flag missing or "no"
                            // it gives NotConfirmedTestUnsuccessful. An actual value above 0 moves
                            // on to the error flags.
                            statuskey = $"{Commands.ActualConduction}{channelindex}";
                            if (!outputchannelstatus.ContainsKey(statuskey) ||
                                !int.TryParse(outputchannelstatus[statuskey], out var val) || val <= 0)
                            {
                                statuskey = $"{Commands.LoadIncompatible}{channelindex}";
                                if (outputchannelstatus.ContainsKey(statuskey) &&
                                    yes.Equals(outputchannelstatus[statuskey], StringComparison.OrdinalIgnoreCase))
                                {
                                    model.CurrentChannelStatus = ChannelStatus.LoadIncompatible;
                                }
                                else
                                {
                                    model.CurrentChannelStatus = ChannelStatus.NotConfirmedTestUnsuccessful;
                                }
                            }
                            else if (CheckAnyOutputStatusError(outputchannelstatus, channelindex))
                            {
                                // Actual conduction is present, but at least one fault flag
                                // reports "yes".
                                model.CurrentChannelStatus = ChannelStatus.Error;
                            }
                            else
                            {
                                model.CurrentChannelStatus = ChannelStatus.ReadyToConfirm;
                                // This is the only path that enables Confirm, so a channel can be
                                // confirmed only after a test reads positive conduction with no
                                // fault flags set.
                                model.IsConfirmEnabled = true;
                            }
                        }
                    }

                    // Leaves the loop after one classification, or after an empty read.
                    break;
                }

                //Reset
                await this.EnableTestDimmerChannelConduction(unitpath, channelindex, CONDUCTION_TEST_EXIT_VALUE);
                // Cleared after the explicit exit, so finally does not send it a second time.
                enteredTestMode = false;
                model.IsTestInProgress = false;
                model.IsTestEnabled = true;
            }
            catch (CommandException cex)
            {
                // C-Gate command failures get a network or device message. Any other exception
                // shows its own message in the following handler.
                Log.Error(cex);
                this.dialogService.ShowErrorDialogAsync(Networks.ConfirmChannelDimmingMode_CbusNetworkOrDeviceIssue,
                    Networks.ConfirmChannelDimmingMode_ServerError, null, mainWindow);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.dialogService.ShowErrorDialogAsync(Common.Error, ex.Message, null, mainWindow);
            }
            finally
            {
                //Reset
                if (enteredTestMode)
                {
                    try
                    {
                        // The failure of this exit command is only logged, so the row and command
                        // flags below are still restored.
                        await this.EnableTestDimmerChannelConduction(unitpath, channelindex, CONDUCTION_TEST_EXIT_VALUE);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }

                // Restored whatever the test result, so a channel can be tested again, including
                // after a failure.
                model.IsTestInProgress = false;
                model.IsTestEnabled = true;
                CanExecuteCommands = true;
                Log.Info("Exit ExecuteTest");
            }
        }

        /// <summary>
        /// Returns true when any of five flags for the channel reads "yes": over-temperature
        /// wind-back, over-current shutdown, mode error, channel offline or over-temperature
        /// shutdown. A missing key counts as not set.
        /// </summary>
        private bool CheckAnyOutputStatusError(Dictionary<string, string> outputchannelstatus, int channelindex)
        {
            var statuskey = $"{Commands.OverTempWindBackActive}{channelindex}";
            if (outputchannelstatus.ContainsKey(statuskey) &&
                yes.Equals(outputchannelstatus[statuskey], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            statuskey = $"{Commands.OverCurrentShutdown}{channelindex}";
            if (outputchannelstatus.ContainsKey(statuskey) &&
                yes.Equals(outputchannelstatus[statuskey], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            statuskey = $"{Commands.ModeError}{channelindex}";
            if (outputchannelstatus.ContainsKey(statuskey) &&
                yes.Equals(outputchannelstatus[statuskey], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            statuskey = $"{Commands.ChannelOffline}{channelindex}";
            if (outputchannelstatus.ContainsKey(statuskey) &&
                yes.Equals(outputchannelstatus[statuskey], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            statuskey = $"{Commands.OverTemperatureShutdown}{channelindex}";
            if (outputchannelstatus.ContainsKey(statuskey) &&
                yes.Equals(outputchannelstatus[statuskey], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the read-output-channel-status command for the channel, then queries nine status
        /// properties one at a time. The first key and value of each non-empty response go into the
        /// result. Missing responses are skipped, so callers must check ContainsKey.
        /// </summary>
        private async Task<Dictionary<string, string>> ReadOutputChannelStatus(int channelindex, string unitpath)
        {
            var result = new Dictionary<string, string>();
            // This command is sent before the property reads. An exception here, as with any of
            // the gets, propagates to ExecuteTest's catch blocks.
            await this.cgateService.SendDoCommandAsync(unitpath, Commands.ReadOutputChannelStatus, CommandPriority.AboveNormal_10, new[] { $"{channelindex}" });

            var resp = await this.cgateService.SendGetCommandAsync(unitpath, $"{Commands.RequestedConduction}{channelindex}", CommandPriority.AboveNormal_10);
            if (resp != null && resp.Any())
            {
                // Keys come from the response, not from the requested name. Two responses with the
                // same key make Add throw, and ExecuteTest then reports that through its general
                // exception handler.
                result.Add(resp.First().Key, resp.First().Value);
            }

            resp = await this.cgateService.SendGetCommandAsync(unitpath, $"{Commands.ActualConduction}{channelindex}", CommandPriority.AboveNormal_10);
            if (resp != null && resp.Any())
            {
                result.Add(resp.First().Key, resp.First().Value);
            }

            resp = await this.cgateService.SendGetCommandAsync(unitpath, $"{Commands.OverTempWindBackActive}{channelindex}", CommandPriority.AboveNormal_10);
            if (resp != null && resp.Any())
            {
                result.Add(resp.First().Key, resp.First().Value);
            }

            resp = await this.cgateService.SendGetCommandAsync(unitpath, $"{Commands.NoLoadDetected}{channelindex}", CommandPriority.AboveNormal_10);
            if (resp != null && resp.Any())
            {
                result.Add(resp.First().Key, resp.First().Value);
            }

            resp = await this.cgateService.SendGetCommandAsync(unitpath, $"{Commands.OverCurrentShutdown}{channelindex}", CommandPriority.AboveNormal_10);
            if (resp != null && resp.Any())
            {
                result.Add(resp.First().Key, resp.First().Value);
            }

            resp = await this.cgateService.SendGetCommandAsync(unitpath, $"{Commands.ModeError}{channelindex}", CommandPriority.AboveNormal_10);
            if (resp != null && resp.Any())
            {
                result.Add(resp.First().Key, resp.First().Value);
            }

            resp = await this.cgateService.SendGetCommandAsync(unitpath, $"{Commands.LoadIncompatible}{channelindex}", CommandPriority.AboveNormal_10);
            if (resp != null && resp.Any())
            {
                result.Add(resp.First().Key, resp.First().Value);
            }

            resp = await this.cgateService.SendGetCommandAsync(unitpath, $"{Commands.ChannelOffline}{channelindex}", CommandPriority.AboveNormal_10);
            if (resp != null && resp.Any())
            {
                result.Add(resp.First().Key, resp.First().Value);
            }

            resp = await this.cgateService.SendGetCommandAsync(unitpath, $"{Commands.OverTemperatureShutdown}{channelindex}", CommandPriority.AboveNormal_10);
            if (resp != null && resp.Any())
            {
                result.Add(resp.First().Key, resp.First().Value);
            }

            return result;
        }

        /// <summary>
        /// Sends the channel number and the conduction value as the two arguments of the test
        /// command. ExecuteTest uses it with CONDUCTION_TEST_VALUE to start a test and
        /// CONDUCTION_TEST_EXIT_VALUE to end one.
        /// </summary>
        private async Task EnableTestDimmerChannelConduction(string unitpath, int channelnumber, int conductiontestvalue)
        {
            await this.cgateService.SendDoCommandAsync(unitpath, Commands.TestDimmerChannelConduction, CommandPriority.AboveNormal_10, new[] { $"{channelnumber}", $"{conductiontestvalue}" });
        }

        /// <summary>
        /// Mode 0 maps to trailing edge and 1 to leading edge. Any other value gives an empty
        /// string, so that row shows a blank dimming mode.
        /// </summary>
        private string GetChannelModeString(int mode)
        {
            switch (mode)
            {
                case 0:
                    return IxneNor.CBus.Language.PropertyEditor.TrailingEdge;
                case 1:
                    return IxneNor.CBus.Language.PropertyEditor.LeadingEdge;
                default:
                    return string.Empty;
            }
        }
    }
}
