using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Channels;
using System.Reactive.Linq;
using System.Reactive;
using System.Diagnostics;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Formerly DaliNetworkInfoModel
    /// </summary>
    public class LiveDaliNetwork : BaseModel
    {
        private int networkaddress;
        private int address;
        private int linenumber;
        private string name;
        private string gatewayname;
        private string dalisessionid;
        private int mmicount;
        private readonly ObservableAsPropertyHelper<double> scanprogresspropertyhelper;
        private int topunitaddress;
        private DaliQuickScanCommandStatus daliquickscanstatus = DaliQuickScanCommandStatus.None;
        private NetworkScanStatus scanstatus = NetworkScanStatus.None;
        /// <summary>
        /// This boolean indicates whether the full network scan was SUCCESSFULLY performed or NOT.
        /// </summary>
        private bool fullScanSuccess = false;
        /// <summary>
        /// This list is changed only by the methods of this class. Consumers get the read-only
        /// LiveDaliDevices view.
        /// </summary>
        private readonly SourceList<LiveDaliDevice> dalidevicelist = new SourceList<LiveDaliDevice>();
        private string errormessage = string.Empty;

        /// <summary>
        /// A queue of actions to be performed on this network. For the moment, we only support a scan, but this queue could be used to group operations for a particular line, for example: address some issues with concurrency etc.
        /// </summary>
        public BlockingCollection<Func<Task>> ScanActions { get; set; } = new BlockingCollection<Func<Task>>();

        public LiveDaliNetwork()
        {
            LiveDaliDevices = dalidevicelist.AsObservableList();

            // ScanProgress is recomputed whenever any device's ScanStage changes, DeviceCount
            // changes, or DaliQuickScanStatus or ScanStatus changes.
            scanprogresspropertyhelper = Observable.Merge(LiveDaliDevices.Connect().MergeMany(d => d.WhenAnyValue(x => x.ScanStage)).Select(v => Unit.Default),
                                                this.WhenAnyValue(x => x.DeviceCount).Select(v => Unit.Default),
                                                this.WhenAnyValue(x => x.ScanStatus, x => x.DaliQuickScanStatus).Select(v => Unit.Default))
                                     .Select(_ => GetProgress())
                                     .ToProperty(this, x => x.ScanProgress);
        }

        /// <summary>
        /// Holds the dali device data which format is same as UI dali device data.
        /// </summary>
        public IObservableList<LiveDaliDevice> LiveDaliDevices { get; }

        /// <summary>
        /// DALI QUICK SCAN flag that indicates whether DALI QUICK SCAN is started for a dali line or not.
        /// </summary>
        public DaliQuickScanCommandStatus DaliQuickScanStatus
        {
            get { return daliquickscanstatus; }
            set { this.RaiseAndSetIfChanged(ref daliquickscanstatus, value); }
        }

        /// <summary>
        /// The unique identifier of the CNI in the range 1-254 included in the dali device scan command
        /// </summary>
        public int NetworkAddress
        {
            get { return networkaddress; }
            set { this.RaiseAndSetIfChanged(ref networkaddress, value); }
        }

        /// <summary>
        /// The unique identifier of the DALI decode line unit included in the dali device scan command
        /// </summary>
        public int Address
        {
            get { return address; }
            set { this.RaiseAndSetIfChanged(ref address, value); }
        }

        /// <summary>
        /// The line number included in the dali device scan command
        /// </summary>
        public int LineNumber
        {
            get { return linenumber; }
            set { this.RaiseAndSetIfChanged(ref linenumber, value); }
        }

        /// <summary>
        /// The unique identifier unique identifier tag included in the dali device scan command
        /// </summary>
        public string DaliSessionId
        {
            get { return dalisessionid; }
            set { this.RaiseAndSetIfChanged(ref dalisessionid, value); }
        }

        /// <summary>
        /// Name of the dali line
        /// </summary>
        public string Name
        {
            get { return name; }
            set { this.RaiseAndSetIfChanged(ref name, value); }
        }

        /// <summary>
        /// Name of the dali CNI
        /// </summary>
        public string GatewayName
        {
            get { return gatewayname; }
            set { this.RaiseAndSetIfChanged(ref gatewayname, value); }
        }

        /// <summary>
        /// Number of devices discovered
        /// </summary>
        public int DeviceCount
        {
            get { return mmicount; }
            set { this.RaiseAndSetIfChanged(ref mmicount, value); }
        }

        /// <summary>
        /// Percentage of progress of the scan
        /// </summary>
        public double ScanProgress => scanprogresspropertyhelper.Value;



        /// <summary>
        /// Holds extracted command Id for dali DALI_ADDRESS_ASSIGNMENT_GUIDANCE_EXT
        /// Alternative: ExtractCommandResultsModel?.commandId
        /// Updated when sending ExtractCommandId.
        /// </summary>
        public ulong ExtractCommandId { get; set; }
        /// <summary>
        /// Holds Scan Task Disposable Object. Updated when starting a scan
        /// </summary>
        public IDisposable ScanTaskDisposable { get; set; }
        /// <summary>
        /// Holds scan action queue. Updated when starting a scan
        /// </summary>
        public Channel<Func<Task>> ScanActionChannel { get; set; }
        /// <summary>
        /// Holds the current status of the device scan from C-GATE
        /// </summary>
        public NetworkScanStatus ScanStatus
        {
            get { return scanstatus; }
            set { this.RaiseAndSetIfChanged(ref scanstatus, value); }
        }
        /// <summary>
        /// This boolean is true when a full network scan was successful, it is false if something went wrong with the scan on any of the hardware line devices and none of the network settings must be rewritten.
        /// </summary>
        public bool FullScanSuccess
        {
            get { return fullScanSuccess; }
            set { this.RaiseAndSetIfChanged(ref fullScanSuccess, value); }
        }

        /// <summary>
        /// Holds the error message of scan failures
        /// </summary>
        public string ErrorMessage
        {
            get { return errormessage; }
            set { this.RaiseAndSetIfChanged(ref errormessage, value); }
        }

        public int ErrorCode { get; set; }

        /// <summary>
        /// Returns the device with this short address, or creates and adds a blank one if none
        /// exists. Absence is detected by First throwing InvalidOperationException. With duplicate
        /// addresses, the earliest entry wins.
        /// </summary>
        public LiveDaliDevice GetOrCreateDevice(int address)
        {
            LiveDaliDevice d;

            try
            {
                d = dalidevicelist.Items.First(d => d.ShortAddress == address);
            }
            catch (InvalidOperationException)
            {
                d = new LiveDaliDevice
                {
                    // This will mark the device as 'not scanned' in the UI.
                    ShortAddress = address
                };

                dalidevicelist.Add(d);
            }

            // Keeps DeviceCount in step with the list, and a change in count also refreshes
            // ScanProgress.
            UpdateDeviceCount();

            return d;
        }

        /// <summary>
        /// Replaces the first device with the same ShortAddress, or adds the device if none has
        /// that address. The new device is appended, so a replaced device moves to the end of the
        /// list. A null argument throws before the list is touched.
        /// </summary>
        public void AddOrReplaceDevice(LiveDaliDevice newdevice)
        {
            if (newdevice == null)
            {
                throw new ArgumentNullException(nameof(newdevice));
            }

            dalidevicelist.Edit(list =>
            {
                try
                {
                    LiveDaliDevice existingDevice = dalidevicelist.Items.First(d => d.ShortAddress == newdevice.ShortAddress);

                    // Remove the old device
                    dalidevicelist.Remove(existingDevice);
                }
                catch (InvalidOperationException)
                {
                    Debug.WriteLine($"{System.Threading.Thread.CurrentThread.ManagedThreadId}: LiveDaliNetwork::AddOrReplaceDevice - address {newdevice.ShortAddress} does not already exist so its just an insert, no need to remove anything.");
                }

                dalidevicelist.Add(newdevice);

                Debug.WriteLine($"{System.Threading.Thread.CurrentThread.ManagedThreadId}: LiveDaliNetwork::AddOrReplaceDevice - replaced address {newdevice.ShortAddress}.");


            });

            UpdateDeviceCount();
        }

        public void ClearDevices()
        {
            dalidevicelist.Clear();

            UpdateDeviceCount();
        }


        private double GetProgress()
        {
            // Order matters here. With no quick scan started, progress is 0 even if ScanStatus
            // already reports Completed.
            if (DaliQuickScanStatus == DaliQuickScanCommandStatus.None)
            {
                return 0d;
            }

            if (ScanStatus == NetworkScanStatus.Completed)
            {
                return 100d;
            }

            var itemCount = LiveDaliDevices.Count;

            // If the scan has just started and no device was found, show 5%
            if (itemCount == 0 && DaliQuickScanStatus == DaliQuickScanCommandStatus.Started)
            {
                return 5;
            }

             // While the scan is going on, the progress is calculated based on the number of devices scanned and the total number of devices found on the DALI line.
            if (itemCount > 0)
            {
                // Each device contributes its ScanStage as an integer. With two devices whose
                // stages sum to 100, progress is 5 + (100 / 2) * 0.95 = 52.5.
                var progress = LiveDaliDevices.Items.Sum(x => (int)x.ScanStage);
                // The initial 0-5% of the progress is for the discovery of the devices on the line, so the remaining is (100 - 5 = 95)
                return 5 + ((float)progress / itemCount) * 0.95;
            }

            // Reached only with no devices and a quick scan status other than None or Started.
            return 100;
        }

        public void SetTopUnit(int address)
        {
            topunitaddress = address;
        }

        public void RemoveDevice(int address)
        {
            // An unknown address changes nothing, and only the first match is removed.
            var device = dalidevicelist.Items.FirstOrDefault(d => d.ShortAddress == address);
            if (device != null)
            {
                dalidevicelist.Remove(device);
            }

            UpdateDeviceCount();
        }

        private void UpdateDeviceCount()
        {
            var count = dalidevicelist.Items.Count();

            if (DeviceCount != count)
            {
                DeviceCount = count;
            }
        }


    }
}
