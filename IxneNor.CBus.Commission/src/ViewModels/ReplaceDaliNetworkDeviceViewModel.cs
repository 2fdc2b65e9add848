/*
 * Backs the dialog that replaces a faulty DALI device, at one short address on a line of a network
 * unit, with another device on the same line. Candidates come from the given NetworkDevices
 * collection when the view activates. Identify sends a wink-off and then a wink-on for the chosen
 * candidate. Replace hands the old and new short addresses to the device service. Both commands
 * stay disabled until a short address is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Services;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ReplaceDaliNetworkDeviceViewModel : ValidatableViewModel
    {
        private int? selectedaddress;
        private bool? dialogresult;
        private IEnumerable<ReplaceDevice> availabledevices;
        private readonly ICGateService cgateservice;
        private readonly IProjectService projectservice;
        private readonly IDeviceService deviceservice;
        private readonly IDialogService dialogservice;

        public int NetworkAddress { get; set; }

        public int DeviceAddress { get; set; }

        public int LineNumber { get; set; }

        public string ObjectId { get; set; }

        public int CurrentShortAddress { get; set; }

        public string CurrentDeviceDisplay { get; set; }

        public IObservableCollection<DaliNetworkDeviceRowModel> NetworkDevices { get; set; }

        public IEnumerable<ReplaceDevice> AvailableDevices
        {
            get => this.availabledevices;
            set => this.RaiseAndSetIfChanged(ref this.availabledevices, value);
        }

        public int? SelectedAddress
        {
            get => this.selectedaddress;
            set => this.RaiseAndSetIfChanged(ref this.selectedaddress, value);
        }

        public bool? DialogResult
        {
            get => this.dialogresult;
            set => this.RaiseAndSetIfChanged(ref this.dialogresult, value);
        }

        /// <summary>
        /// Replace command
        /// </summary>
        public ReactiveCommand<Unit, Unit> Replace { get; }

        public ReactiveCommand<Unit, Unit> Identify { get; }

        /// <summary>
        /// Resolves the services first, because the public constructor reads projectservice right
        /// after this runs; both commands share the same enable condition.
        /// </summary>
        private ReplaceDaliNetworkDeviceViewModel()
        {
            this.cgateservice = Locator.Current.GetService<ICGateService>();
            this.projectservice = Locator.Current.GetService<IProjectService>();
            this.deviceservice = Locator.Current.GetService<IDeviceService>();
            this.dialogservice = Locator.Current.GetService<IDialogService>();

            var addressValid = this.WhenAnyValue(x => x.SelectedAddress)
                .Select(s => s.HasValue);

            this.Replace = ReactiveCommand.CreateFromTask(this.ExecuteReplaceAsync, addressValid);

            this.Identify = ReactiveCommand.CreateFromTask(this.ExecuteIdentifyAsync, addressValid);

            this.WhenActivated(this.ViewModelActivated);
        }

        /// <summary>
        /// Example: short address 4 whose row has device type T gives CurrentDeviceDisplay "4 - T";
        /// with no matching row it is "4 - ". ObjectId is //project/network/p/device, for example
        /// //Home/254/p/10.
        /// </summary>
        public ReplaceDaliNetworkDeviceViewModel(
            int networkAddress,
            int deviceAddress,
            int lineNumber,
            IObservableCollection<DaliNetworkDeviceRowModel> networkDevices,
            int currentShortAddress) : this()
        {
            this.NetworkAddress = networkAddress;
            this.DeviceAddress = deviceAddress;
            this.LineNumber = lineNumber;
            this.NetworkDevices = networkDevices;
            this.CurrentShortAddress = currentShortAddress;

            var row = networkDevices.FirstOrDefault(x => x.ShortAddress == currentShortAddress);
            this.CurrentDeviceDisplay = $"{currentShortAddress} - {row?.DeviceType ?? string.Empty}";

            // Requires a current project; its name prefixes the object id used by the wink
            // commands.
            var name = this.projectservice.CurrentProject.Name;
            this.ObjectId = $"//{name}/{this.NetworkAddress}/p/{this.DeviceAddress}";
        }

        private void ViewModelActivated(Action<IDisposable> disposables)
        {
            this.UpdateAvailableAddress();
        }

        /// <summary>
        /// Passes the faulty and replacement short addresses to the device service; DialogResult
        /// becomes true only after that call returns.
        /// </summary>
        private async Task ExecuteReplaceAsync()
        {
            if (this.SelectedAddress is int selectedAddressInt)
            {
                try
                {
                    await this.deviceservice.ReplaceBadDaliNetworkDeviceAsync(
                        networkaddress: this.NetworkAddress,
                        deviceaddress: this.DeviceAddress,
                        lineNumber: this.LineNumber,
                        existingBadShortAddress: this.CurrentShortAddress,
                        replacementGoodShortAddress: selectedAddressInt,
                        true);

                    this.DialogResult = true;
                }
                catch (CommandException e)
                {
                    // Only CommandException is caught here: the error is logged and shown, and
                    // DialogResult is left as it was.
                    this.Log.Error(e, $"{nameof(ReplaceDaliNetworkDeviceViewModel)}.{nameof(ExecuteReplaceAsync)}", e);

                    await this.dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_FailedToReplace, e.Message);
                }
            }
            else
            {
                // Without a selection the result is false and nothing is sent.
                this.DialogResult = false;

                this.Log.Error("Cannot readdress the short address due to incorrect address provided");
            }
        }

        /// <summary>
        /// Turns off winking on the line, then winks the selected short address with a timeout of
        /// 10. Both commands go out at low priority, addressed by the device's object id.
        /// </summary>
        private async Task ExecuteIdentifyAsync()
        {
            this.Log.Trace($"Entered ({nameof(this.ExecuteIdentifyAsync)})");

            if (this.SelectedAddress is int selectedAddressInt)
            {
                try
                {
                    try
                    {
                        await this.cgateservice.SendDaliWinkOffCommandAsync(
                            this.ObjectId,
                            line: DaliConstants.ToDaliLineEnum(this.LineNumber),
                            mode: DaliConstants.DaliExecMode.EXEC,
                            priority: CommandPriority.Low);

                        // The short address is sent as text, so 7 becomes "7".
                        await this.cgateservice.SendDaliWinkOnCommandAsync(
                            this.ObjectId,
                            line: DaliConstants.ToDaliLineEnum(this.LineNumber),
                            mode: DaliConstants.DaliExecMode.EXEC,
                            optionaladdress: selectedAddressInt.ToString(),
                            optionaltimeout: 10,
                            priority: CommandPriority.Low);
                    }
                    catch (CommandException ce)
                    {
                        // A failure in either command skips the rest; the server's message is
                        // shown in preference to the exception text.
                        this.Log.Error(ce, $"Error ({nameof(this.ExecuteIdentifyAsync)})");

                        await this.dialogservice.ShowErrorDialogAsync(
                            Networks.Error_Dali_IdentifyFailed,
                            ce.ServerMessage ?? ce.Message);
                    }
                }
                finally
                {
                    // The exit trace is written whether or not a command failed.
                    this.Log.Trace($"Exited ({nameof(this.ExecuteIdentifyAsync)})");
                }
            }
            else
            {
                // Reached with no selection; it shows an error dialog with an empty body.
                this.Log.Error($"{nameof(this.ExecuteIdentifyAsync)} network device not selected");

                await this.dialogservice.ShowErrorDialogAsync(Networks.Error_Dali_IdentifyUnselected, string.Empty);
            }
        }

        /// <summary>
        /// Candidates are devices not marked "Reconciled", with no fault, and other than the faulty
        /// device itself. The result is a deferred LINQ query, so each enumeration rereads
        /// NetworkDevices and builds new ReplaceDevice objects. The first candidate is preselected;
        /// none qualifying gives null, which disables both commands.
        /// </summary>
        private void UpdateAvailableAddress()
        {
            this.AvailableDevices = this.NetworkDevices
                .Where(d => d.ExistsInProject != "Reconciled" &&
                            d.FaultStatus == Networks.DaliDevice_FaultStatus_None &&
                            d.ShortAddress != this.CurrentShortAddress)
                .Select(x => new ReplaceDevice
                {
                    ShortAddress = x.ShortAddress,
                    Display = $"{x.ShortAddress} - {x.DeviceType ?? string.Empty}",
                });

            // Auto-select the first available address
            this.SelectedAddress = this.AvailableDevices.FirstOrDefault()?.ShortAddress;
        }

        /// <summary>
        /// One entry in the replacement list: the short address to use and its text "short address
        /// - device type".
        /// </summary>
        public class ReplaceDevice
        {
            public int ShortAddress { get; set; }

            public string Display { get; set; }
        }
    }
}
