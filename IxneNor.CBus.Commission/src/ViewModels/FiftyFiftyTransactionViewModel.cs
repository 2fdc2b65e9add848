/*
 * Walks through the project DALI devices one at a time and, for each one, narrows the matching
 * live devices on one line to a single device by switching lamps and asking the user yes or no,
 * then reconciles the pair. The Yes and No commands go to HandleTransition, which reads the
 * private State and calls one of the To_ methods. Each To_ method sets the next State, updates
 * ProcessInfoTitle and ProcessInfo, and may send C-Gate recall commands through the Try methods.
 * InProcess is raised during each of those round trips and disables all three commands.
 * DialogResult is set only by Quit, which every exit path reaches.
 */
namespace IxneNor.CBus.Commission.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Core;
    using Core.Classes;
    using Core.Exceptions;
    using DynamicData;
    using Interfaces;
    using ReactiveUI;
    using IxneNor.CBus.Services;
    using Splat;

    /// <summary>
    /// ViewModel for <see cref="FiftyFiftyTransactionDialog"/>.
    /// </summary>
    public class FiftyFiftyTransactionViewModel
        : BaseViewModel
    {
        /// <summary>
        /// Resolved once from the Splat locator in the constructor and used by the step methods for
        /// C-Gate commands, dialogs, reconcile and live network lookups.
        /// </summary>
        private readonly ICGateService cgateservice;
        private readonly IDialogService dialogservice;
        private readonly IDeviceService deviceservice;
        private readonly ISchedulerService schedulerservice;
        private readonly ILiveNetworkService livenetworkservice;
        /// <summary>
        /// These identify the one DALI line that every command targets; they are passed as strings
        /// to the C-Gate calls and as ints to the device and live network services.
        /// </summary>
        private readonly int networkaddress;
        private readonly int deviceaddress;
        private readonly int linenumber;
        private readonly string projectname;

        private bool? dialogresult;
        /// <summary>
        /// True while a Try method or reconcile is running; the constructor binds command
        /// enablement to its negation.
        /// </summary>
        private bool inprocess;
        private string processinfotitle;
        private string processinfo;

        /// <summary>
        /// Derived column titles, recomputed on the dispatcher scheduler whenever their source
        /// value changes.
        /// </summary>
        private readonly ReactiveUI.ObservableAsPropertyHelper<string> projectcolumntitle;
        private readonly ReactiveUI.ObservableAsPropertyHelper<string> linecolumntitle;
        private readonly ReactiveUI.ObservableAsPropertyHelper<string> reconcilecolumntitle;

        /// <summary>
        /// projectdevices starts with the rows passed to the constructor and shrinks as
        /// PopSelectNextProjectDevice removes each handled device; networkdevices holds the live
        /// shortlist for the current project device.
        /// </summary>
        private readonly DynamicData.Binding.IObservableCollection<DaliFiftyReconcileProjectDeviceRowModel> projectdevices;
        private readonly DynamicData.Binding.IObservableCollection<DaliFiftyReconcileNetworkDeviceRowModel> networkdevices;
        private DaliFiftyReconcileProjectDeviceRowModel? selectedprojectdevice;
        private DaliFiftyReconcileNetworkDeviceRowModel? selectednetworkdevice;
        /// <summary>
        /// Short addresses still in the running for the current device; filled together with
        /// networkdevices and only narrowed by RemoveAll, so it never holds an address that has no
        /// row.
        /// </summary>
        private readonly List<int> deviceBinaryList = new List<int>();
        /// <summary>
        /// HandleTransition dispatches on this value and each To_ method overwrites it, so it
        /// reflects the last step entered.
        /// </summary>
        private FiftyState State { get; set; } = FiftyState.Init;

        /// <summary>
        /// Initializes a new instance of the <see cref="FiftyFiftyTransactionViewModel"/> class.
        /// </summary>
        /// <param name="networkaddr">The network address.</param>
        /// <param name="deviceaddr">The device address.</param>
        /// <param name="linenum">The line number.</param>
        /// <param name="projectnam">The project name.</param>
        /// <param name="devices">The devices.</param>
        public FiftyFiftyTransactionViewModel(
            int networkaddr,
            int deviceaddr,
            int linenum,
            string projectnam,
            DaliFiftyReconcileProjectDeviceRowModel[] devices)
        {
            Log.Trace("Entered constructor");
            this.networkaddress = networkaddr;
            this.deviceaddress = deviceaddr;
            this.linenumber = linenum;
            this.projectname = projectnam;
            // Services are looked up here, so they must be registered with Splat before the dialog
            // is created.
            this.cgateservice = Locator.Current.GetService<ICGateService>();
            this.dialogservice = Locator.Current.GetService<IDialogService>();
            this.deviceservice = Locator.Current.GetService<IDeviceService>();
            this.schedulerservice = Locator.Current.GetService<ISchedulerService>();
            this.livenetworkservice = Locator.Current.GetService<ILiveNetworkService>();

            this.InProcess = false;
            // One shared observable gates all three commands, so Yes, No and Cancel are all
            // disabled while any line operation is running.
            var canExecute = this.WhenAnyValue(vm => vm.InProcess).Select(x => !x);
            this.YesCommand = ReactiveCommand.CreateFromTask(this.ExecuteYes, canExecute);
            this.NoCommand = ReactiveCommand.CreateFromTask(this.ExecuteNo, canExecute);
            this.CancelCommand = ReactiveCommand.CreateFromTask(this.ExecuteCancel, canExecute);
            
            // The rows passed in become the queue of project devices, processed in array order.
            this.projectdevices
                = new DynamicData.Binding.ObservableCollectionExtended<DaliFiftyReconcileProjectDeviceRowModel>(
                    devices);

            this.networkdevices
                = new DynamicData.Binding.ObservableCollectionExtended<DaliFiftyReconcileNetworkDeviceRowModel>();

            this.projectcolumntitle = this.WhenAnyValue(x => x.ProjectDevices.Count)
                .Select(x => string.Format(Language.Networks.DeviceWorkspace_DevicesInProjectTitle, x))
                .ToProperty(this, nameof(this.ProjectColumnTitle), false, this.schedulerservice.Dispatcher);

            this.linecolumntitle = this.WhenAnyValue(x => x.NetworkDevices.Count)
                .Select(x => string.Format(Language.Networks.Dali_FiftyFifty_LineDeviceTitle, x))
                .ToProperty(this, nameof(this.LineColumnTitle), false, this.schedulerservice.Dispatcher);

            // Shows an empty title when no project device is selected or it has no ObjectId.
            this.reconcilecolumntitle = this.WhenAnyValue(x => x.SelectedProjectDevice)
                .Select(x => x?.ObjectId is int objectId
                    ? string.Format(Language.Networks.Dali_FiftyFifty_ReconcilingObjectId, objectId) : string.Empty)
                .ToProperty(this, nameof(this.ReconcileColumnTitle), false, this.schedulerservice.Dispatcher);

            // Only sets the first prompt; nothing is sent to the line until the user answers Yes.
            this.To_LineValidation_Ready();
            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Gets the project devices.
        /// </summary>
        public DynamicData.Binding.IObservableCollection<DaliFiftyReconcileProjectDeviceRowModel> ProjectDevices
        {
            get => this.projectdevices;
        }

        /// <summary>
        /// Gets the network devices.
        /// </summary>
        public DynamicData.Binding.IObservableCollection<DaliFiftyReconcileNetworkDeviceRowModel> NetworkDevices
        {
            get => this.networkdevices;
        }

        /// <summary>
        /// Gets or sets the selected project device.
        /// </summary>
        private DaliFiftyReconcileProjectDeviceRowModel? SelectedProjectDevice
        {
            get => this.selectedprojectdevice;
            // Change notification here drives ReconcileColumnTitle even though the property is
            // private.
            set => this.RaiseAndSetIfChanged(ref this.selectedprojectdevice, value);
        }

        /// <summary>
        /// Gets or sets the selected network device.
        /// </summary>
        private DaliFiftyReconcileNetworkDeviceRowModel? SelectedNetworkDevice
        {
            get => this.selectednetworkdevice;
            set => this.RaiseAndSetIfChanged(ref this.selectednetworkdevice, value);
        }

        /// <summary>
        /// Gets or sets the dialog result.
        /// </summary>
        public bool? DialogResult
        {
            get => this.dialogresult;
            set => this.RaiseAndSetIfChanged(ref this.dialogresult, value);
        }

        /// <summary>
        /// Gets the process information title.
        /// </summary>
        public string ProcessInfoTitle
        {
            get => this.processinfotitle;
            set => this.RaiseAndSetIfChanged(ref this.processinfotitle, value);
        }

        /// <summary>
        /// Gets the process information.
        /// </summary>
        public string ProcessInfo
        {
            get => this.processinfo;
            set => this.RaiseAndSetIfChanged(ref this.processinfo, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether in process.
        /// </summary>
        public bool InProcess
        {
            get => this.inprocess;
            set => this.RaiseAndSetIfChanged(ref this.inprocess, value);
        }

        /// <summary>
        /// Gets a value indicating whether reconcile was successful.
        /// </summary>
        public bool Reconciled { get; set; } = false;

        /// <summary>
        /// Gets the title of the project devices column.
        /// </summary>
        public string ProjectColumnTitle
            => this.projectcolumntitle.Value ?? string.Empty;

        /// <summary>
        /// Gets the title of the line devices column.
        /// </summary>
        public string LineColumnTitle
            => this.linecolumntitle.Value ?? string.Empty;

        /// <summary>
        /// Gets the title of the reconcile column.
        /// </summary>
        public string ReconcileColumnTitle
            => this.reconcilecolumntitle.Value ?? string.Empty;

        /// <summary>
        /// Gets the yes command.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> YesCommand { get; private set; }

        /// <summary>
        /// Gets the no command.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> NoCommand { get; private set; }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; private set; }

        /// <summary>
        /// Executes the yes command by fowarding to the handler.
        /// </summary>
        private async Task ExecuteYes() => await this.HandleTransition(true);

        /// <summary>
        /// Executes the no command by fowarding to the handler.
        /// </summary>
        private async Task ExecuteNo() => await this.HandleTransition(false);

        /// <summary>
        /// Executes the cancel command by fowarding to the handler.
        /// </summary>
        private async Task ExecuteCancel() => await this.To_Abort();

        /// <summary>
        /// Builds the text for the error dialog and aborts. An explicit message wins. Otherwise a
        /// ReconcileException shows its own message, a C-Gate CommandException shows a fixed prefix
        /// followed by the server's message, and any other exception shows Exception.Message. A
        /// null title is replaced by a default in To_AbortWithError.
        /// </summary>
        private async Task HandleErrors(Exception ex, string? title = default, string? message = default)
        {
            string errorMessage = message ?? ex switch {
                ReconcileException re => re.Message,
                IxneNor.CBus.CGate.CommandApi.CommandException ce => Language.Networks.Dali_FiftyFifty_CommandErrorOccurred + ce.ServerMessage,
                _ => ex.Message,
            };

            await this.To_AbortWithError(title, errorMessage);
        }

        /// <summary>
        /// The line is switched off with error handling disabled, so a failure there is only logged
        /// and cannot open a second error dialog or re-enter an abort; then the dialog closes.
        /// </summary>
        private async Task To_Abort()
        {
            this.State = FiftyState.AbortOrError;
            await this.TryExecuteLineOff(handleError: false);
            this.Quit();
        }

        /// <summary>
        /// Sets false on every exit, including after a completed run; Reconciled is what tells
        /// whether any device was matched.
        /// </summary>
        private void Quit()
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// State is set before anything is awaited, so HandleTransition treats any later click as
        /// an abort.
        /// </summary>
        private async Task To_AbortWithError(string? title, string message)
        {
            this.State = FiftyState.AbortOrError;
            await this.TryExecuteLineOff(handleError: false);
            var errorTitle = title ?? Language.Networks.Error_Dali_FiftyFiftyEnded;
            var errorMessage = message ?? string.Empty;
            await this.dialogservice.ShowErrorDialogAsync(errorTitle, errorMessage);
            this.Quit();
        }

        /// <summary>
        /// Marks every shortlist row on or off on the calling thread to match a whole-line command;
        /// no command is sent here.
        /// </summary>
        private void SetAllDeviceIsTurnedOn(bool isTurnedOn)
        {
            foreach (var device in this.networkdevices.ToList()) {
                device.IsTurnedOn = isTurnedOn;
            }
        }

        /// <summary>
        /// The rows are chosen immediately, which also evaluates a lazy shortAddressFilter. The
        /// flag changes are then scheduled on the dispatcher without waiting, so the rows may still
        /// be unchanged when the method returns.
        /// </summary>
        private void SetFilteredDeviceIsTurnedOn(bool isTurnedOn, IEnumerable<int> shortAddressFilter)
        {
            var filteredDevices = this.networkdevices.
                Where(d => shortAddressFilter.Contains(d.ShortAddress)).ToList();
            // Observable.Start runs the action once on the dispatcher scheduler; the subscription
            // handle is discarded.
            _ = System.Reactive.Linq.Observable.Start(() => {
                    foreach (var device in filteredDevices) {
                        device.IsTurnedOn = isTurnedOn;
                    }
                },
                this.schedulerservice.Dispatcher).
                Subscribe();
        }

        /// <summary>
        /// Flashes the whole line so the user can confirm it is the right one: off, wait 500 ms,
        /// full on, wait 1500 ms, off, with the row flags updated after each command. A failure
        /// goes to HandleErrors, which aborts; the method then returns normally, so the caller's
        /// remaining steps still run.
        /// </summary>
        private async Task TryExecuteLineFlash()
        {
            Log.Trace($"Entered {nameof(this.TryExecuteLineFlash)}");

            try {
                // Addresses are sent as decimal strings, and the line number is converted to the
                // DALI line enum for the C-Gate calls.
                string netAdd = this.networkaddress.ToString();
                string devAdd = this.deviceaddress.ToString();
                DaliConstants.DaliLine lineEnum = DaliConstants.ToDaliLineEnum(this.linenumber);

                // Every whole-line command in this class uses this same target string.
                string targetAdd = "80";
                this.InProcess = true;
                await this.cgateservice.SendDaliRecallOffCommandAsync(netAdd, devAdd, lineEnum, targetAdd);
                this.SetAllDeviceIsTurnedOn(false);
                await TaskUtilities.Delay(500, this.schedulerservice.ThreadPool);

                await this.cgateservice.SendDaliRecallMaxCommandAsync(netAdd, devAdd, lineEnum, targetAdd);
                this.SetAllDeviceIsTurnedOn(true);
                await TaskUtilities.Delay(1500, this.schedulerservice.ThreadPool);

                await this.cgateservice.SendDaliRecallOffCommandAsync(netAdd, devAdd, lineEnum, targetAdd);
                this.SetAllDeviceIsTurnedOn(false);
            }
            catch (Exception ex) {
                Log.Error(ex);
                // HandleErrors runs before the finally block, so InProcess is still true and the
                // commands stay disabled while the error dialog is open.
                await this.HandleErrors(ex);
                return;
            }
            finally {
                this.InProcess = false;
                Log.Trace($"Entered {nameof(this.TryExecuteLineFlash)}");
            }
        }

        /// <summary>
        /// Turns on only the given short addresses with one recall-max-many command, whose target
        /// is the bitmask string that BitmaskUtilities builds from them. The rows are marked on
        /// before the command is sent.
        /// </summary>
        private async Task TryExecuteFilteredLineOn(IEnumerable<int> shortAddressToTurnOn)
        {
            Log.Trace($"Entered {nameof(this.TryExecuteFilteredLineOn)}");

            try {
                string netAdd = this.networkaddress.ToString();
                string devAdd = this.deviceaddress.ToString();
                DaliConstants.DaliLine lineEnum = DaliConstants.ToDaliLineEnum(this.linenumber);

                string targetAdd = "80";
                this.InProcess = true;
                string addressBitMask = BitmaskUtilities.ConvertShortAddressToBitmask64HexStr16(shortAddressToTurnOn);
                this.SetFilteredDeviceIsTurnedOn(true, shortAddressToTurnOn);
                await this.cgateservice.SendDaliRecallMaxManyCommandAsync(netAdd, devAdd, lineEnum, addressBitMask);
                // The wait is 50 ms per address plus 50 ms; four addresses wait 250 ms. Count()
                // enumerates the sequence again, which for a lazy slice of deviceBinaryList yields
                // the same items because the list is not changed in between.
                int delayMs = 50 * (1 + shortAddressToTurnOn.Count());
                await TaskUtilities.Delay(delayMs, this.schedulerservice.ThreadPool);
            }
            catch (Exception ex) {
                Log.Error(ex);
                await this.HandleErrors(ex);
                return;
            }
            finally {
                this.InProcess = false;
                Log.Trace($"Entered {nameof(this.TryExecuteFilteredLineOn)}");
            }
        }

        /// <summary>
        /// Counterpart of TryExecuteFilteredLineOn that sends recall-off-many. With an empty
        /// sequence it still sends a command and waits 50 ms.
        /// </summary>
        private async Task TryExecuteFilteredLineOff(IEnumerable<int> shortAddressToTurnOff)
        {
            Log.Trace($"Entered {nameof(this.TryExecuteFilteredLineOff)}");

            try {
                string netAdd = this.networkaddress.ToString();
                string devAdd = this.deviceaddress.ToString();
                DaliConstants.DaliLine lineEnum = DaliConstants.ToDaliLineEnum(this.linenumber);

                string targetAdd = "80";
                this.InProcess = true;
                string addressBitMask = BitmaskUtilities.ConvertShortAddressToBitmask64HexStr16(shortAddressToTurnOff);
                this.SetFilteredDeviceIsTurnedOn(false, shortAddressToTurnOff);
                await this.cgateservice.SendDaliRecallOffManyCommandAsync(netAdd, devAdd, lineEnum, addressBitMask);

                // Same timing as switching on: for example, two addresses wait 150 ms.
                int delayMs = 50 * (1 + shortAddressToTurnOff.Count());
                await TaskUtilities.Delay(delayMs, this.schedulerservice.ThreadPool);
            }
            catch (Exception ex) {
                Log.Error(ex);
                await this.HandleErrors(ex);
                return;
            }
            finally {
                this.InProcess = false;
                Log.Trace($"Entered {nameof(this.TryExecuteFilteredLineOff)}");
            }
        }

        /// <summary>
        /// Turns the whole line off and marks every row off. With handleError false a failure is
        /// only logged; the abort paths and the step after reconcile rely on this so that switching
        /// off never starts another abort.
        /// </summary>
        private async Task TryExecuteLineOff(bool handleError = true)
        {
            Log.Trace($"Entered {nameof(this.TryExecuteLineFlash)}");

            try {
                string netAdd = this.networkaddress.ToString();
                string devAdd = this.deviceaddress.ToString();
                DaliConstants.DaliLine lineEnum = DaliConstants.ToDaliLineEnum(this.linenumber);

                string targetAdd = "80";
                this.InProcess = true;
                await this.cgateservice.SendDaliRecallOffCommandAsync(netAdd, devAdd, lineEnum, targetAdd);
                this.SetAllDeviceIsTurnedOn(false);
            }
            catch (Exception ex) {
                Log.Error(ex);
                if (handleError) {
                    await this.HandleErrors(ex);
                }

                return;
            }
            finally {
                this.InProcess = false;
                Log.Trace($"Entered {nameof(this.TryExecuteLineFlash)}");
            }
        }

        /// <summary>
        /// Reconciles SelectedProjectDevice with SelectedNetworkDevice. Each precondition is
        /// checked first: a missing network row, a negative short address, a missing project row,
        /// or a null or negative ObjectId, DeviceIndex or ChannelIndex. Any of these throws
        /// InvalidOperationException, which the catch turns into an error dialog with the reconcile
        /// title, followed by an abort.
        /// </summary>
        private async Task TryExecuteReconcile()
        {
            Log.Trace($"Entered {nameof(this.TryExecuteReconcile)}");

            int objectId, deviceIndex, channelIndex;

            try {
                var netDevice = this.SelectedNetworkDevice
                    ?? throw new InvalidOperationException("50/50 operation did not find intended network target");
                int shortAddress = netDevice.ShortAddress;
                if (shortAddress < 0) {
                    throw new InvalidOperationException("network short address is invalid");
                }
                var prjDevice = this.SelectedProjectDevice ?? throw new InvalidOperationException("invalid projectdevice");
                if (prjDevice.ObjectId is not int objId || objId < 0) {
                    string msg = $"invalid projectdevice objectId {prjDevice.ObjectId}";
                    throw new InvalidOperationException(msg);
                }

                objectId = objId;
                if (prjDevice.DeviceIndex is not int devIndex || devIndex < 0) {
                    throw new InvalidOperationException(
                        $"invalid projectdevice deviceIndex {prjDevice.ObjectId}");
                }

                deviceIndex = devIndex;
                if (prjDevice.ChannelIndex is not int chnIndex || chnIndex < 0) {
                    throw new InvalidOperationException(
                        $"invalid projectdevice channelIndex {prjDevice.ObjectId}");
                }

                channelIndex = chnIndex;
                this.InProcess = true;
                this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_ReconcilingIntended;
                this.ProcessInfo = Language.Networks.Dali_FiftyFifty_ReconcileScanOperation;

                await this.deviceservice.ReconcileDaliDevice(
                    this.networkaddress,
                    this.deviceaddress,
                    this.projectname,
                    deviceIndex,
                    channelIndex,
                    this.linenumber,
                    shortAddress,
                    objectId,
                    saveOnSuccess: true);
                // Set only after the device service call succeeds and never cleared, so it stays
                // true for the rest of the dialog even if a later step fails.
                this.Reconciled = true;

                // Rescans the line before moving on; the next shortlist is filtered on live device
                // flags such as IsReconciled.
                await this.livenetworkservice.StartDaliNetworkAlreadyExtractedScan(
                    this.networkaddress,
                    this.deviceaddress,
                    this.linenumber);
                this.ProcessInfo = Language.Networks.Dali_FiftyFifty_TurnOffIntended;

                // A failure here is only logged, and the flow still reaches
                // Reconcile_AbortOrContinue.
                await this.TryExecuteLineOff(false);

                await this.To_Reconcile_AbortOrContinue();
            }
            catch (Exception ex) {
                Log.Error(ex);
                await this.HandleErrors(ex, title: Language.CGate.Error_Dali_Reconcile);
                return;
            }
            finally {
                this.InProcess = false;
                Log.Trace($"Entered {nameof(this.TryExecuteReconcile)}");
            }
        }

        /// <summary>
        /// Maps the current State and the answer (true for Yes, false for No) to the next step. The
        /// states that are only passed through while work runs are Init, PopDevice_Validation and
        /// Reconcile_Intended; in these a click is logged and ignored. AbortOrError and any
        /// unlisted value abort whatever the answer.
        /// </summary>
        private async Task HandleTransition(bool userAction)
        {
            Log.Trace($"Entered {nameof(HandleTransition)}");
            try {
                Log.Trace($"Args: {nameof(this.HandleTransition)} s: {this.State}, t: {userAction}");
                
                switch (this.State) {
                    case FiftyState.Init:
                        Log.Error($"user cannot click in state: {FiftyState.Init}");
                        break;

                    case FiftyState.LineValidation_Ready:
                        await (userAction ? this.To_LineValidation_FlashConfirm() : this.To_Abort());
                        break;

                    case FiftyState.LineValidation_FlashConfirm:
                        // Yes confirms the flashing line and builds the shortlist for the device
                        // that To_LineValidation_FlashConfirm already selected, so popDevice is
                        // false. No shows the line-validation warning.
                        await (userAction ? this.To_PopDevice_Validation(popDevice: false) : this.To_LineValidation_AbortOrContinue());
                        break;

                    case FiftyState.LineValidation_AbortOrContinue:
                        // Yes re-runs the flash, which first drops the current project device and
                        // selects the next one.
                        await (userAction ? this.To_LineValidation_FlashConfirm() : this.To_Abort());
                        break;

                    case FiftyState.PopDevice_Validation:
                        Log.Error($"user cannot click in state: {FiftyState.PopDevice_Validation}");
                        break;

                    case FiftyState.PopDevice_AbortOrContinue:
                        await (userAction ? this.To_PopDevice_Validation() : this.To_Abort());
                        break;

                    case FiftyState.PopDevice_ProjectEnd:
                        this.Quit(); 
                        break;

                    case FiftyState.MainDevice_Init:
                        // The whole shortlist is lit. Yes means the intended device is among them
                        // and starts the narrowing. No leads to the failed-identification warning.
                        await (userAction ? this.To_Main_Device_Confirm(true) : this.To_MainDevice_AbortOrContinue());
                        break;

                    case FiftyState.MainDevice_AbortOrContinue:
                        // Continuing skips to the next project device and leaves the current one
                        // unreconciled.
                        await (userAction ? this.To_PopDevice_Validation() : this.To_Abort());
                        break;

                    case FiftyState.MainDevice_Confirm:
                        // During narrowing each answer says whether the intended device is among
                        // those currently lit.
                        await this.To_Main_Device_Confirm(userAction);
                        break;

                    case FiftyState.Reconcile_Intended:
                        Log.Error($"user cannot click in state: {FiftyState.Reconcile_Intended}");
                        break;

                    case FiftyState.Reconcile_AbortOrContinue:
                        // After a successful reconcile, Yes moves to the next project device.
                        await (userAction ? this.To_PopDevice_Validation() : this.To_Abort());
                        break;

                    case FiftyState.AbortOrError:
                    default:
                        await this.To_Abort();
                        break;
                }
            }
            finally {
                Log.Trace($"Exited {nameof(HandleTransition)}");
            }
        }

        /// <summary>
        /// Removes the current project device, if any, together with its shortlist and candidate
        /// addresses. It then selects and highlights the first remaining row that is not
        /// highlighted. Rows already highlighted when passed to the constructor are never selected.
        /// When none is left, SelectedProjectDevice becomes null, which callers treat as the end of
        /// the project.
        /// </summary>
        private void PopSelectNextProjectDevice()
        {
            if (this.SelectedProjectDevice is not null) {
                this.ProjectDevices.Remove(this.SelectedProjectDevice);
                this.NetworkDevices.Clear();
                this.deviceBinaryList.Clear();
            }

            this.SelectedNetworkDevice = null;
            var nextDevice = this.ProjectDevices.FirstOrDefault(x => !x.IsHighlighted);
            if (nextDevice is not null) {
                nextDevice.IsHighlighted = true;
                this.SelectedProjectDevice = nextDevice;
            } else {
                this.SelectedProjectDevice = null;
                Log.Info($"{nameof(this.PopSelectNextProjectDevice)} no project devices remaining");
            }
        }

        private void To_LineValidation_Ready()
        {
            Log.Trace($"Entered {nameof(this.To_LineValidation_Ready)}");
            this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_ConfirmReadyTitle;
            this.ProcessInfo = Language.Networks.Dali_FiftyFifty_ConfirmReadyCaption;
            this.State = FiftyState.LineValidation_Ready;
            Log.Trace($"Entered {nameof(this.To_LineValidation_Ready)}");
        }

        /// <summary>
        /// Moves to the next project device and flashes the whole line. On the first call nothing
        /// is selected yet, so no row is removed. On a later call, such as a retry from
        /// LineValidation_AbortOrContinue, the current device is dropped first. With no rows left
        /// it goes straight to the completed step.
        /// </summary>
        private async Task To_LineValidation_FlashConfirm()
        {
            Log.Trace($"Entered {nameof(this.To_LineValidation_FlashConfirm)}");

            this.State = FiftyState.LineValidation_FlashConfirm;

            this.PopSelectNextProjectDevice();
            if (this.SelectedProjectDevice is null) {
                await this.To_PopDevice_ProjectEnd();
            } else {
                this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_LineValidationTitle;
                this.ProcessInfo = Language.Networks.Dali_FiftyFifty_LineValidationFlashing;
                await this.TryExecuteLineFlash();
                // The user's answer to this prompt arrives through HandleTransition in
                // LineValidation_FlashConfirm.
                this.ProcessInfo = Language.Networks.Dali_FiftyFifty_LineValidationFlashedConfirmation;
            }
            Log.Trace($"Exited {nameof(this.To_LineValidation_FlashConfirm)}");
        }

        private async Task To_LineValidation_AbortOrContinue()
        {
            Log.Trace($"Entered {nameof(this.To_LineValidation_AbortOrContinue)}");
            // State is set before the warning, so the next Yes retries with the next project
            // device and No aborts.
            this.State = FiftyState.LineValidation_AbortOrContinue;

            this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_ContinueLineInvalid;
            this.ProcessInfo = Language.Networks.Dali_FiftyFifty_ContinueWithNext;

            await this.dialogservice.ShowWarningDialogAsync(
                Language.Networks.Dali_FiftyFifty_CheckAndConfirm,
                Language.Networks.Dali_FiftyFifty_CheckFailedLineValidation);

            Log.Trace($"Exited {nameof(this.To_LineValidation_AbortOrContinue)}");
        }

        /// <summary>
        /// Builds the shortlist for the selected project device, first popping to the next one
        /// unless popDevice is false. With at least one candidate the shortlist is lit; with none,
        /// the user is asked whether to skip this device.
        /// </summary>
        private async Task To_PopDevice_Validation(bool popDevice = true)
        {
            Log.Trace($"Entered {nameof(this.To_LineValidation_FlashConfirm)}");

            this.State = FiftyState.PopDevice_Validation;

            if (popDevice) {
                this.PopSelectNextProjectDevice();
            }

            // Null here means the queue of project devices is empty.
            if (this.SelectedProjectDevice is null) {
                await this.To_PopDevice_ProjectEnd();
            } else {
                string? projectDeviceTypes = this.SelectedProjectDevice?.DeviceType;
                if (projectDeviceTypes is null || projectDeviceTypes is null) {
                    await this.To_AbortWithError("Shortlist error", "No project device");
                    return;
                }

                // DeviceType is a comma-separated list and every part must be matched by a live
                // device type. Split does not trim, so spaces around commas stay part of each
                // type.
                string[] types = projectDeviceTypes.Split(',');
                await this.LoadSuitableLiveDevicesForSelected(types);

                if (this.NetworkDevices.Count > 0) {
                    await this.To_Main_Device_Init();
                } else {
                    await this.To_PopDevice_AbortOrContinue();
                }
            }

            Log.Trace($"Exited {nameof(this.To_LineValidation_FlashConfirm)}");
        }

        /// <summary>
        /// Fills NetworkDevices and deviceBinaryList with the live devices on this line that are
        /// not reconciled, not conflicting, not missing, identifiable, match every project type and
        /// are not excluded by type. A missing line, or a line with no live devices, aborts with an
        /// error and leaves both lists unchanged.
        /// </summary>
        private async Task LoadSuitableLiveDevicesForSelected(string[] types)
        {
            Models.LiveDaliNetwork? liveDaliNetwork = this.livenetworkservice.LookupLiveDaliNetwork(
                this.networkaddress,
                this.deviceaddress,
                this.linenumber);

            if (liveDaliNetwork is null) {
                await this.To_AbortWithError("Error loading DALI Line devices", "Line not found");
                return;
            }

            // Items is copied to a list once, so the filter works on a snapshot.
            var liveDevices = liveDaliNetwork.LiveDaliDevices.Items.ToList();
            if (liveDevices.Count == 0) {
                await this.To_AbortWithError(
                    Language.Networks.Error_NoAvailableNetworkDeviceCaption,
                    Language.Networks.Error_NoAvailableNetworkDevice);
                return;
            }

            var networkRows = liveDevices
                .Where(x =>
                    !x.IsReconciled
                    && !x.IsConflicting
                    && !x.IsMissing
                    && x.IsIdentifiable
                    && SubsetMatches(types, x.DeviceType)
                    && AllowedNetworkDeviceType(x.DeviceType))
                .Select(x => new DaliFiftyReconcileNetworkDeviceRowModel(x))
                .ToArray();

            Log.Trace($"Populating Shortlist {nameof(this.To_LineValidation_FlashConfirm)}");
            // Both lists are replaced together, so the candidate addresses stay in step with the
            // rows.
            this.NetworkDevices.Clear();
            this.NetworkDevices.AddRange(networkRows);
            this.deviceBinaryList.Clear();
            this.deviceBinaryList.AddRange(networkRows.Select(x => x.ShortAddress));
        }

        /// <summary>
        /// Excludes live devices whose type contains EMERGENCY-D, compared without regard to case;
        /// such devices never enter the shortlist.
        /// </summary>
        private static bool AllowedNetworkDeviceType(string liveDeviceType)
        {
            bool match = liveDeviceType.Contains("EMERGENCY-D", StringComparison.OrdinalIgnoreCase)
                || liveDeviceType.Contains("EMERGENCY-D", StringComparison.OrdinalIgnoreCase);

            return !match;
        }

        /// <summary>
        /// Returns true only if each project type occurs in the live type as a substring, ignoring
        /// case. A project type containing EMERGENCY-GENERIC is compared as EMERGENCY. For example,
        /// the project types LED and EMERGENCY-GENERIC match the live type LED-EMERGENCY, while the
        /// project type LED alone does not match the live type EMERGENCY.
        /// </summary>
        static private bool SubsetMatches(string[] projectTypes, string liveDeviceType)
        {
            foreach (var projectType in projectTypes) {
                var projectTypeCompare = projectType.Contains("EMERGENCY-GENERIC", StringComparison.OrdinalIgnoreCase)
                    ? "EMERGENCY" : projectType;
                if (!liveDeviceType.Contains(projectTypeCompare, StringComparison.OrdinalIgnoreCase)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lights every candidate so the user can say whether the intended device is on; the answer
        /// arrives in MainDevice_Init.
        /// </summary>
        private async Task To_Main_Device_Init()
        {
            Log.Trace($"Entered {nameof(this.To_Main_Device_Init)}");
            this.State = FiftyState.MainDevice_Init;

            this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_TurnOnShortlist;
            this.ProcessInfo = Language.Networks.Dali_FiftyFifty_LargeShortlistOperation;
            await this.TryExecuteFilteredLineOn(this.deviceBinaryList);

            this.Set_Main_Device_Confirm_UI();
            Log.Trace($"Exited {nameof(this.To_Main_Device_Init)}");
        }

        /// <summary>
        /// Sends nothing. The next answer either skips to the next project device or aborts.
        /// </summary>
        private async Task To_PopDevice_AbortOrContinue()
        {
            Log.Trace($"Entered {nameof(this.To_PopDevice_AbortOrContinue)}");
            this.State = FiftyState.PopDevice_AbortOrContinue;

            this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_ContinueNoNetworkDevices;
            this.ProcessInfo = Language.Networks.Dali_FiftyFifty_ContinueWithNext;
            Log.Trace($"Exited {nameof(this.To_PopDevice_AbortOrContinue)}");
        }

        /// <summary>
        /// Reached when the user says the intended device is not among the lit shortlist; State is
        /// set before the warning so the following answer is routed correctly.
        /// </summary>
        private async Task To_MainDevice_AbortOrContinue()
        {
            Log.Trace($"Entered {nameof(this.To_PopDevice_AbortOrContinue)}");
            this.State = FiftyState.MainDevice_AbortOrContinue;
            this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_ContinueFailedIdentify;
            this.ProcessInfo = Language.Networks.Dali_FiftyFifty_ContinueWithNext;

            await this.dialogservice.ShowWarningDialogAsync(
                Language.Networks.Dali_FiftyFifty_CheckAndConfirm,
                Language.Networks.Dali_FiftyFifty_CheckFailedBinarySearch);

            Log.Trace($"Exited {nameof(this.To_PopDevice_AbortOrContinue)}");
        }

        /// <summary>
        /// Shared prompt shown after every change to which candidates are lit.
        /// </summary>
        private void Set_Main_Device_Confirm_UI()
        {
            Log.Trace($"Entered {nameof(this.Set_Main_Device_Confirm_UI)}");
            this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_ConfirmIntendedIsOn;
            this.ProcessInfo = string.Empty;
            Log.Trace($"Exited {nameof(this.Set_Main_Device_Confirm_UI)}");
        }

        /// <summary>
        /// State is set first, so a click after the completed dialog also quits.
        /// </summary>
        private async Task To_PopDevice_ProjectEnd()
        {
            Log.Trace($"Entered {nameof(this.To_PopDevice_ProjectEnd)}");
            this.State = FiftyState.PopDevice_ProjectEnd;

            this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_CompletedTitle;
            this.ProcessInfo = Language.Networks.Dali_FiftyFifty_CompletedCaption;

            await this.dialogservice.ShowInformationDialogAsync(
                Language.Networks.Dali_FiftyFifty_CompletedTitle,
                Language.Networks.Dali_FiftyFifty_CompletedCaption);

            this.Quit();

            Log.Trace($"Exited {nameof(this.To_PopDevice_ProjectEnd)}");
        }

        /// <summary>
        /// Narrows the candidates from one answer. With more than three candidates it always
        /// halves. With three or fewer it checks for a single device. Yes with exactly one
        /// candidate lit picks that one. No with exactly one candidate unlit swaps the lamps so
        /// that only that one is lit, then picks it. In every other case it halves.
        /// </summary>
        private async Task To_Main_Device_Confirm(bool yes)
        {
            Log.Trace($"Entered {nameof(this.To_Main_Device_Confirm)}");
            this.State = FiftyState.MainDevice_Confirm;

            if (this.deviceBinaryList.Count > 3) {
                await this.DoBinarySearch(yes);
            } else {
                var turnedOffAddresses = this.GetTurnedOffBinaryShortAddresses();
                var turnedOnAddresses = this.GetTurnedOnBinaryShortAddresses();

                if (turnedOnAddresses.Count == 1 & yes) {
                    // hit
                    Log.Trace($"Intended acquired {nameof(this.To_Main_Device_Confirm)} only one ON");
                    await this.To_Reconcile_Intended(turnedOnAddresses.First());
                } else if (turnedOffAddresses.Count == 1 && !yes) {
                    // hit
                    Log.Trace($"Intended acquired {nameof(this.To_Main_Device_Confirm)} only one OFF");
                    this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_TurnOffShortlist;
                    // Switching off the lit candidates and lighting the remaining one lets the
                    // user see the chosen device before it is reconciled.
                    await this.TryExecuteFilteredLineOff(turnedOnAddresses);

                    this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_TurnOnIntended;
                    await this.TryExecuteFilteredLineOn(turnedOffAddresses);

                    await this.To_Reconcile_Intended(turnedOffAddresses.First());
                } else {
                    await this.DoBinarySearch(yes);
                }
            }

            Log.Trace($"Exited {nameof(this.To_Main_Device_Confirm)}");
        }

        /// <summary>
        /// One halving step. On Yes the intended device is lit, so unlit candidates are dropped and
        /// the second half of the rest is switched off. On No it is unlit, so the lit candidates
        /// are switched off and dropped, and the first half of the rest is switched on. Example
        /// with eight lit candidates 1 to 8: Yes switches off 5 to 8; No then drops 1 to 4 and
        /// lights 5 and 6; Yes drops 7 and 8 and switches off 6, leaving 5 lit.
        /// </summary>
        private async Task DoBinarySearch(bool yes)
        {
            Log.Trace($"Entered {nameof(this.DoBinarySearch)}");

            this.ProcessInfo = Language.Networks.Dali_FiftyFifty_LargeShortlistOperation;
            if (yes) {
                var turnedOffAddresses = this.GetTurnedOffBinaryShortAddresses();
                // The unlit set is read from the row flags before the list changes, because it is
                // filtered by the current deviceBinaryList.
                this.deviceBinaryList.RemoveAll(x => turnedOffAddresses.Contains(x));

                this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_TurnOffShortlist;
                var turnOffList = GetHalfSlice(this.deviceBinaryList, firstSlice: false);
                await this.TryExecuteFilteredLineOff(turnOffList);
            } else {
                var turnedOnAddresses = this.GetTurnedOnBinaryShortAddresses();
                this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_TurnOffShortlist;
                await this.TryExecuteFilteredLineOff(turnedOnAddresses);

                // Removed only after the off command, because GetHalfSlice must see the reduced
                // list.
                this.deviceBinaryList.RemoveAll(x => turnedOnAddresses.Contains(x));

                this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_TurnOnShortlist;
                var turnOnList = GetHalfSlice(this.deviceBinaryList, firstSlice: true);
                await this.TryExecuteFilteredLineOn(turnOnList);
            }

            this.Set_Main_Device_Confirm_UI();
            Log.Trace($"Exited {nameof(this.DoBinarySearch)}");
        }
 
        /// <summary>
        /// Candidates whose rows are marked on; rows whose address is no longer in deviceBinaryList
        /// are ignored.
        /// </summary>
        private List<int> GetTurnedOnBinaryShortAddresses()
        {
            return this.networkdevices
                .Where(x => x.IsTurnedOn && this.deviceBinaryList.Contains(x.ShortAddress))
                .Select(x => x.ShortAddress)
                .ToList();
        }

        private List<int> GetTurnedOffBinaryShortAddresses()
        {
            return this.networkdevices
                .Where(x => !x.IsTurnedOn && this.deviceBinaryList.Contains(x.ShortAddress))
                .Select(x => x.ShortAddress)
                .ToList();
        }

        /// <summary>
        /// Splits a list of at least two items; fewer throws InvalidOperationException, which no
        /// caller here catches. For five items halfMaxCount is 2 and halfMinCount is 3, so the
        /// first slice is items 0 to 2 and the second is items 2 to 4; with an odd count the middle
        /// item is in both. For four items the slices are 0 to 1 and 2 to 3. The result is lazy
        /// over fullList.
        /// </summary>
        private static IEnumerable<int> GetHalfSlice(IList<int> fullList, bool firstSlice)
        {
            if (fullList.Count < 2) {
                throw new InvalidOperationException("Binary slicing not allowed when short list less than 2");
            }

            var halfMaxCount = fullList.Count / 2;
            var halfMinCount = fullList.Count - halfMaxCount;

            return firstSlice
                ? fullList.Take(halfMinCount)
                : fullList.Skip(halfMaxCount).Take(halfMinCount);
        }

        /// <summary>
        /// If no row has the given address, SelectedNetworkDevice becomes null and
        /// TryExecuteReconcile aborts with an error.
        /// </summary>
        private async Task To_Reconcile_Intended(int targetShortAddress)
        {
            Log.Trace($"Entered {nameof(this.To_Reconcile_Intended)}");
            this.State = FiftyState.Reconcile_Intended;
            this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_ReconcilingIntended;
            this.ProcessInfo = string.Empty;

            this.SelectedNetworkDevice = this.NetworkDevices.FirstOrDefault(x => x.ShortAddress == targetShortAddress);
            await TryExecuteReconcile();

            Log.Trace($"Exited {nameof(this.To_Reconcile_Intended)}");
        }

        /// <summary>
        /// Sends nothing. Yes moves on to the next project device and No aborts.
        /// </summary>
        private async Task To_Reconcile_AbortOrContinue()
        {
            Log.Trace($"Entered {nameof(this.To_Reconcile_AbortOrContinue)}");
            this.State = FiftyState.Reconcile_AbortOrContinue;

            this.ProcessInfoTitle = Language.Networks.Dali_FiftyFifty_ContinueReconcileSuccess;
            this.ProcessInfo = Language.Networks.Dali_FiftyFifty_ContinueWithNext;
            Log.Trace($"Exited {nameof(this.To_Reconcile_AbortOrContinue)}");
        }

        /// <summary>
        /// Steps of the dialog; HandleTransition decides what Yes or No does in each one.
        /// </summary>
        public enum FiftyState
        {
            /// <summary>
            /// Only current while the constructor runs; a click here is logged and ignored.
            /// </summary>
            Init,
            LineValidation_Ready,
            LineValidation_FlashConfirm,
            LineValidation_AbortOrContinue,
            PopDevice_Validation,
            PopDevice_AbortOrContinue,
            PopDevice_ProjectEnd,
            MainDevice_Init,
            MainDevice_AbortOrContinue,
            MainDevice_Confirm,
            Reconcile_Intended,
            Reconcile_AbortOrContinue,
            /// <summary>
            /// Set by both abort paths; any later click aborts again.
            /// </summary>
            AbortOrError
        }
    }
}
