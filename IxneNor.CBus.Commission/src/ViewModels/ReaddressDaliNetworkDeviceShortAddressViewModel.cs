/*
 * Backs a dialog that gives one DALI device a new short address. When the view activates, the free
 * addresses are worked out from the devices already on the line, and the first one is preselected.
 * The Readdress command can run only while an address is selected. On success it sets DialogResult
 * to true; if the device service throws a CommandException, the error is logged and shown, and
 * DialogResult is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using DynamicData.Kernel;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ReaddressDaliNetworkDeviceShortAddressViewModel : ValidatableViewModel
    {
        private readonly IDeviceService deviceservice;
        private readonly IDialogService dialogservice;
        public int NetworkAddress { get; set; }
        public int DeviceAddress { get; set; }
        public int LineNumber { get; set; }
        public int CurrentShortAddress { get; set; }
        public IObservableCollection<DaliNetworkDeviceRowModel> NetworkDevices { get; set; }

        private IEnumerable<int> availableaddresses;
        public IEnumerable<int> AvailableAddresses
        {
            get => availableaddresses;
            set => this.RaiseAndSetIfChanged(ref availableaddresses, value);
        }

        private int? selectedaddress;
        public int? SelectedAddress
        {
            get => selectedaddress;
            set => this.RaiseAndSetIfChanged(ref selectedaddress, value);
        }

        private bool? dialogresult;
        public bool? DialogResult
        {
            get => dialogresult;
            set => this.RaiseAndSetIfChanged(ref dialogresult, value);
        }

        /// <summary>
        /// Services come from the Splat locator. The public constructor chains here and then fills
        /// in the addressing data.
        /// </summary>
        private ReaddressDaliNetworkDeviceShortAddressViewModel()
        {
            deviceservice = Splat.DependencyResolverMixins.GetService<IDeviceService>(global::Splat.Locator.Current);
            dialogservice = Splat.DependencyResolverMixins.GetService<IDialogService>(global::Splat.Locator.Current);

            // Used as the command's can-execute signal, so Readdress is disabled whenever no
            // address is selected.
            var isvalidad = this.WhenAnyValue(x => x.SelectedAddress)
                .Select(s => s != null);

            Readdress = ReactiveCommand.CreateFromTask(ExecuteReaddress, isvalidad);

            // The available addresses are computed on activation rather than in the constructor,
            // because NetworkDevices is only assigned after this constructor returns.
            this.WhenActivated(ViewModelActivated);
        }
        public ReaddressDaliNetworkDeviceShortAddressViewModel(int networkAddress, int deviceAddress, int lineNumber, IObservableCollection<DaliNetworkDeviceRowModel> networkDevices, int currentShortAddress) : this()
        {
            NetworkAddress = networkAddress;
            DeviceAddress = deviceAddress;
            LineNumber = lineNumber;
            NetworkDevices = networkDevices;
            CurrentShortAddress = currentShortAddress;
        }

        private void ViewModelActivated(Action<System.IDisposable> disposables)
        {
            UpdateAvailableAddress();
        }

        public ReactiveCommand<Unit, Unit> Readdress { get; }

        private async Task ExecuteReaddress()
        {
            // The pattern match takes the nullable value only when it is present.
            if (SelectedAddress is { } selectedAddress)
            {
                try
                {

                    int selectedAddressInt = selectedAddress;
                    await deviceservice.ReaddressOneDaliNetworkDeviceAsync(NetworkAddress, DeviceAddress, LineNumber, CurrentShortAddress, selectedAddressInt, true);

                    DialogResult = true;
                }
                catch (CommandException e)
                {
                    // The dialog stays open after a failure so the user can pick another address
                    // or cancel.
                    Log.Error(e, nameof(ReaddressDaliNetworkDeviceShortAddressViewModel) + "." + nameof(ExecuteReaddress));
                    await dialogservice.ShowErrorDialogAsync(IxneNor.CBus.Language.CGate.Error_Dali_NetworkDeviceReassignOne, e.Message);
                }
            }
            else
            {
                DialogResult = false;
                Log.Error("Cannot readdress the short address due to incorrect address provided");
            }
        }

        private void UpdateAvailableAddress()
        {
            // Gives the addresses 0 to 63 that no listed device uses. If devices hold 0, 1 and 5,
            // the result is 2, 3, 4, 6 and so on up to 63. The query is deferred, so it is re-read
            // against NetworkDevices each time it is enumerated.
            AvailableAddresses = Enumerable.Range(0, 64)
                .Except(NetworkDevices.Select(x => x.ShortAddress));

            // Casting to int? makes FirstOrDefault give null when nothing is free, which disables
            // the command; without the cast an empty list would wrongly yield address 0.
            SelectedAddress = AvailableAddresses.Cast<int?>().FirstOrDefault();
        }
    }
}
