/*
 * Tracks the live state of one network interface for the UI: the devices found by a scan, the
 * results of an unravel run, and the status of both operations. Devices and results sit in private
 * DynamicData SourceLists that only the methods here edit, while LiveDevices and UnravelResult
 * expose read-only observable views of them. The constructor wires a pipeline that recomputes
 * ScanProgress from NetSyncStatus, ScanStatus and the device list whenever a device's ScanStage or
 * DeviceCount changes. DeviceCount acts as a high-water mark that adding devices can raise but
 * nothing here lowers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

using DynamicData;
using DynamicData.Binding;

using ReactiveUI;

using IxneNor.CBus.Language;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// UI model representing the state of a cbus network interface.
    /// </summary>
    public class LiveNetwork : BaseModel
    {
        //values used for unravel progress calculation, just to have something to indicate progress over steps along the way.
        public const int UnravelStep = 5;
        public const int UnravelUnitCountStep = 1;
        public const int UnravelUnitAtStep = 5;
        public const int UnravelGatewayStep = 10;
        public const int UnravelUnitStartStep = 15;
        public const int UnravelUnitEndStep = 85;
        public const int UnravelEndedStep = 100;
        public const int UnravelCompleteStep = 50;

        #region FIELDS
        private int address;
        private int mmicount;
        private NetSyncCommandStatus netsyncstatus;
        private readonly ObservableAsPropertyHelper<double> scanprogresspropertyhelper;
        private NetworkScanStatus scanstatus = NetworkScanStatus.None;
        private NetworkUnravelStatus unravelstatus = NetworkUnravelStatus.None;
        private int unravelcount;
        private double unravelprogress;
        private int unravelunitindex;
        private int unravelunitcount;
        private bool showduplicatedeviceconfirmation;
        private bool showunravelresult;
        /// <summary>
        /// Addresses are not kept unique in this list; UpdateDuplicateStatuses is what flags
        /// repeats.
        /// </summary>
        private SourceList<LiveDevice> devicelist = new();
        private SourceList<UnravelResult> unravelresult = new();
        private int topunitaddress;
        private string errormessage;
        #endregion

        public BlockingCollection<Func<Task>> ScanActions { get; set; } = new();

        public LiveNetwork()
        {
            LiveDevices = devicelist.AsObservableList();
            UnravelResult = unravelresult.AsObservableList();
            // Each device's ScanStage changes and each DeviceCount change are reduced to a bare
            // signal, and every signal triggers a full GetProgress call. Changing NetSyncStatus or
            // ScanStatus alone emits nothing, so ScanProgress refreshes only on the next device or
            // count change.
            scanprogresspropertyhelper = LiveDevices.Connect()
                                          .MergeMany(d => d.WhenAnyValue(x => x.ScanStage))
                                          .Select(v => Unit.Default)
                                          .Merge(this.WhenAnyValue(x => x.DeviceCount).Select(v => Unit.Default))
                                          .Select(_ => GetProgress())
                                          .ToProperty(this, x => x.ScanProgress);
        }

        #region PUBLIC PROPERTIES

        public IObservableList<LiveDevice> LiveDevices { get; }

        public IObservableList<UnravelResult> UnravelResult { get; }

        public NetSyncCommandStatus NetSyncStatus
        {
            get => netsyncstatus;
            set => this.RaiseAndSetIfChanged(ref netsyncstatus, value);
        }

        public NetworkUnravelStatus UnravelStatus
        {
            get => unravelstatus;
            set => this.RaiseAndSetIfChanged(ref unravelstatus, value);
        }

        /// <summary>
        /// Gets or sets the network address.
        /// </summary>
        public int Address
        {
            get => address;
            set => this.RaiseAndSetIfChanged(ref address, value);
        }

        /// <summary>
        /// Gets or sets the count of devices in the network.
        /// </summary>
        public int DeviceCount
        {
            get => mmicount;
            set => this.RaiseAndSetIfChanged(ref mmicount, value);
        }

        public int UnravelDeviceCount
        {
            get => unravelcount;
            set => this.RaiseAndSetIfChanged(ref unravelcount, value);
        }

        public bool ShowDuplicateDeviceConfirmation
        {
            get => showduplicatedeviceconfirmation;
            set => this.RaiseAndSetIfChanged(ref showduplicatedeviceconfirmation, value);
        }

        public double ScanProgress => scanprogresspropertyhelper.Value;


        public double UnravelProgress
        {
            get => unravelprogress;
            set => this.RaiseAndSetIfChanged(ref unravelprogress, value);
        }

        public int UnravelUnitIndex
        {
            get => unravelunitindex;
            set => this.RaiseAndSetIfChanged(ref unravelunitindex, value);
        }

        public int UnravelUnitCount
        {
            get => unravelunitcount;
            set => this.RaiseAndSetIfChanged(ref unravelunitcount, value);
        }

        public bool ShowUnravelResult
        {
            get => showunravelresult;
            set => this.RaiseAndSetIfChanged(ref showunravelresult, value);
        }

        /// <summary>
        /// Id of the NetSync command we sent
        /// </summary>
        public ulong NetSyncCommandId { get; set; }

        /// <summary>
        /// Id of the NetUnravel command we sent
        /// </summary>
        public ulong NetUnravelCommandId { get; set; }

        public IDisposable ScanTaskDisposable { get; set; }

        public Channel<Func<Task>> ScanActionChannel { get; set; }

        public NetworkScanStatus ScanStatus
        {
            get => scanstatus;
            set => this.RaiseAndSetIfChanged(ref scanstatus, value);
        }
        public string ErrorMessage
        {
            get => errormessage;
            set => this.RaiseAndSetIfChanged(ref errormessage, value);
        }
        public int ErrorCode { get; set; }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Returns the first device with the given address, or appends a new one with only Address
        /// set; First throws InvalidOperationException when nothing matches, and that exception is
        /// what selects the create path. With duplicates, the earliest in the list wins.
        /// </summary>
        public LiveDevice GetOrCreateDevice(int address)
        {
            LiveDevice result;
            try
            {
                result = devicelist.Items.First(d => d.Address == address);
            }
            catch (InvalidOperationException)
            {
                result = new LiveDevice();
                result.Address = address;
                devicelist.Add(result);
            }
            // Called on both paths, but it can only raise DeviceCount, so a lookup hit changes
            // nothing.
            UpdateDeviceCount();
            return result;
        }

        public void AddOrReplaceDevice(LiveDevice newdevice)
        {
            if (newdevice == null)
            {
                throw new ArgumentNullException("newdevice");
            }
            // Removal and insertion run in one Edit so subscribers see a single change set. Only
            // the first device with the same address is removed; further duplicates stay, and the
            // new device goes to the end.
            devicelist.Edit(list =>
            {
                try
                {
                    var olditem = devicelist.Items.First(d => d.Address == newdevice.Address);
                    list.Remove(olditem);
                }
                catch (InvalidOperationException)
                {
                }
                list.Add(newdevice);
            });
            UpdateDeviceCount();
        }

        public LiveDevice GetDeviceWithSerial(string serial)
        {
            LiveDevice result;
            try
            {
                // FirstOrDefault yields null when no serial matches, so null means not found and
                // the first equal serial wins.
                result = devicelist.Items.FirstOrDefault(d => d.Serial == serial);
            }
            catch (InvalidOperationException)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Only the list is emptied; DeviceCount keeps its previous value.
        /// </summary>
        public void ClearDevices()
        {
            devicelist.Clear();
        }
        #endregion

        #region INTERNAL METHODS



        /// <summary>
        /// Returns 0 before any NetSync status, 100 once the scan is Completed, and 5 while a sync
        /// has Started with no devices yet. Otherwise it returns 5 plus 0.95 times the average
        /// ScanStage integer. For example, stages cast to 40 and 60 give 5 + (100 / 2) * 0.95 =
        /// 52.5. A non-None status other than Started with an empty list falls through to 100.
        /// </summary>
        private double GetProgress()
        {
            if (NetSyncStatus == NetSyncCommandStatus.None)
            {
                return 0;
            }
            if (ScanStatus == NetworkScanStatus.Completed)
            {
                return 100;
            }

            var liveDeviceCount = LiveDevices.Count;
            if (liveDeviceCount == 0 && NetSyncStatus == NetSyncCommandStatus.Started)
            {
                return 5;
            }
            if(liveDeviceCount > 0)
            {
                return 5 + LiveDevices.Items.Sum(x => (int)x.ScanStage) / (float)liveDeviceCount * 0.95;
            }
            return 100;

        }

        public void AddUnravelResult(UnravelResult unraveledItem)
        {
            unravelresult.Add(unraveledItem);
        }

        public void SetTopUnit(int address)
        {
            topunitaddress = address;
        }

        /// <summary>
        /// Finds the result that moved this address onto the stored top-unit address, puts
        /// NewAddress back to OldAddress and marks it RESTORED. Addresses are compared as decimal
        /// strings, and the top address is 0 until SetTopUnit runs. Example: top unit 5 and
        /// restored 12 match OldAddress "12" with NewAddress "5", and NewAddress becomes "12". No
        /// match changes nothing.
        /// </summary>
        public void SetRestoredUnit(int restoredAddress)
        {
            var item = unravelresult.Items.FirstOrDefault(x => x.OldAddress == restoredAddress.ToString() && x.NewAddress == topunitaddress.ToString());
            if (item != null)
            {
                item.NewAddress = item.OldAddress;
                item.Outcome = UnravelOutcome.RESTORED;
            }
        }

        /// <summary>
        /// Removes only the first device at that address and leaves DeviceCount unchanged; an
        /// absent address is ignored.
        /// </summary>
        public void RemoveDevice(int address)
        {
            var deviceToRemove = devicelist.Items.FirstOrDefault(d => d.Address == address);
            if (deviceToRemove != null)
            {
                devicelist.Remove(deviceToRemove);
            }
        }

        /// <summary>
        /// Counts, for each device, how many entries share its address, so every member of a
        /// duplicate group is flagged and a device that is alone again is cleared. This runs only
        /// when called, not on list changes, and the work grows with the square of the list size.
        /// </summary>
        public void UpdateDuplicateStatuses()
        {
            foreach (var item in LiveDevices.Items)
            {
                item.IsDuplicateAddress = devicelist.Items.Count(x => x.Address == item.Address) > 1;
            }
        }

        public void ClearUnravelResult()
        {
            unravelresult.Clear();
        }

        /// <summary>
        /// Raises DeviceCount to the list size only when the list is larger, so a higher count set
        /// from outside survives; with DeviceCount 10 and three devices it stays 10.
        /// </summary>
        private void UpdateDeviceCount()
        {
            var count = devicelist.Items.Count();
            if (DeviceCount < devicelist.Items.Count())
            {
                DeviceCount = count;
            }
        }

        #endregion
    }
}
