/*
 * Shows the live application log of one network as a filtered grid. Each raw entry from the
 * project service's log list becomes an ApplicationLogData row: a parser is chosen by the text's
 * prefix, and the entry is dropped when it belongs to another network or fails to parse. Surviving
 * rows pass a throttled text search and the filter view model's application, group and device
 * choice, then are bound to GridDataSource on the dispatcher. After rows arrive, their device
 * addresses are decorated with part names from a per-instance cache and the newest row becomes
 * SelectedItem. Commands clear, pause or resume the log for this network through the project
 * service, and save the visible rows to a file.
 */
using static Splat.DependencyResolverMixins;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class ApplicationLogViewModel : BaseViewModel
    {
        /// <summary>
        /// Network whose entries are kept; every parsed entry is compared with it, and the clear,
        /// pause and resume calls pass it as a string.
        /// </summary>
        private int SelectedNetworkAddress;
        /// <summary>
        /// Set at the end of the constructor; the save command appends the date and time to it.
        /// </summary>
        private string defaultSaveFileName;
        private ApplicationLogFilterViewModel filterViewModel;
        /// <summary>
        /// Records whether the last pause command paused the log, so the next one resumes it;
        /// starts as not paused.
        /// </summary>
        private bool applicationLogPaused = false;
        private string searchText = string.Empty;
        private ApplicationLogData selectedItem = new ApplicationLogData();
        /// <summary>
        /// Fallback application names keyed by application address, used when the network service
        /// has no application for that address.
        /// </summary>
        private IDictionary<int, string> defaultAppAddressAndNameDict;

        private INetworkService networkService;
        private IProjectService projectService;
        private IDeviceService deviceService;
        private ISchedulerService schedulerService;
        private IDialogService dialogService;
        private ILiveNetworkService liveNetworkService;
        private readonly ObservableAsPropertyHelper<bool> isFilterAppliedHelper;
        /// <summary>
        /// Device address to part name cache, filled from the device service whenever a name is
        /// needed while it is empty.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> tempDeviceDictionary = new();

        /// <summary>
        /// Holds only rows that passed both filters, so the save command writes exactly what the
        /// grid shows.
        /// </summary>
        public IObservableCollection<ApplicationLogData> GridDataSource { get; set; } = new ObservableCollectionExtended<ApplicationLogData>();

        /// <summary>
        /// Each service argument left null is resolved from the Splat locator instead.
        /// </summary>
        public ApplicationLogViewModel(int networkAddress, INetworkService? nsvc = null, IProjectService? prsvc = null, ISchedulerService? srsvc = null,
            IDialogService? dsvc = null, IDeviceService? dsvsc = null, ILiveNetworkService? lvnsc = null)
        {
            SelectedNetworkAddress = networkAddress;
            this.networkService = nsvc ?? Splat.Locator.Current.GetService<INetworkService>();
            this.projectService = prsvc ?? Splat.Locator.Current.GetService<IProjectService>();
            this.deviceService = dsvsc ?? Splat.Locator.Current.GetService<IDeviceService>();
            this.schedulerService = srsvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
            this.dialogService = dsvc ?? Splat.Locator.Current.GetService<IDialogService>();
            this.liveNetworkService = lvnsc ?? Splat.Locator.Current.GetService<ILiveNetworkService>();
            ClearCommand = ReactiveCommand.Create(ExecuteClearCommand);
            PauseCommand = ReactiveCommand.Create(ExecutePauseCommand);
            SaveCommand = ReactiveCommand.Create(ExecuteSaveCommand);
            FilterCommand = ReactiveCommand.Create(ExecuteFilterCommand);

            defaultAppAddressAndNameDict = CBusConstants.APPLICATIONS_DEFAULT_WITH_NAME;
            // The filter view model gets the same network and default names, so its choices carry
            // the same text the rows carry.
            filterViewModel = new ApplicationLogFilterViewModel(SelectedNetworkAddress, defaultAppAddressAndNameDict, this.networkService, this.deviceService);

            // Passing true emits the current value at once, so a pass-all predicate exists before
            // any typing; later edits wait for 0.2 s of quiet before a new predicate is built, and
            // each new predicate refilters the whole list.
            var searchFilter = this.WhenValueChanged(x => x.SearchText, true)
                                   .Throttle(TimeSpan.FromSeconds(0.2), this.schedulerService.Dispatcher)
                                   .Select(BuildFilter);

            // Rebuilds the application, group and device predicate whenever the selected filters
            // list is replaced.
            var advanceFiler = this.WhenValueChanged(x => x.FilterViewModel.SelectedFilters, true)
                                   .Select(BuildAdvanceFilter);

            // True as soon as any selected filter is not "All"; an empty list counts as no filter.
            isFilterAppliedHelper = this.WhenAnyValue(x => x.FilterViewModel.SelectedFilters)
                                        .Select(x => !x.TrueForAll(y => y == "All"))
                                        .ToProperty(this, x => x.IsFilterApplied, initialValue: false);


            //Load cache
            try
            {
                // The returned task is not awaited, so this catch only sees a CommandException
                // thrown before the call returns.
                this.networkService.PreLoadCacheForNetworkAsync(SelectedNetworkAddress);
            }
            catch (CommandException ce)
            {
                Log.Error(ce);
            }



            // Parsing runs on the source's thread and everything after ObserveOn on the
            // dispatcher. The null filter drops entries the parsers rejected. Bind resets the grid
            // instead of replaying items when a change set exceeds 25 changes. Clear and Remove
            // changes stop after Bind, so only additions reach the device name and selection step.
            this.projectService.ApplicationLogList
                               .Connect()
                               .Transform(log => OnApplicationLogRecieved(log), false)
                               .ObserveOn(this.schedulerService.Dispatcher)
                               .Filter(log => log != null)
                               .Filter(searchFilter)
                               .Filter(advanceFiler)
                               .Bind(GridDataSource, 25)
                               .WhereReasonsAreNot(ListChangeReason.Clear, ListChangeReason.Remove)
                               .Subscribe(async (changes) =>
                               {
                                   // Awaited inside the async subscriber, so device names can
                                   // appear after their rows are already shown.
                                   await UpdateDeviceInfoForProcessedLog(changes);

                                   if (GridDataSource.Count > 0)
                                   {
                                       // The last row is the newest, so the grid follows incoming
                                       // entries.
                                       SelectedItem = GridDataSource[GridDataSource.Count - 1];
                                   }
                               });


            string logFileName = this.projectService.CurrentProject.Name;
            string networkName = this.networkService.LookupNetwork(SelectedNetworkAddress).TagName;

            // For example, project "Site" and network tag "Net1" give "ApplicationLog_Site_Net1".
            this.defaultSaveFileName = "ApplicationLog_" + logFileName + "_" + networkName;
        }

        public ReactiveCommand<Unit, Unit> ClearCommand { get; }

        public ReactiveCommand<Unit, Unit> PauseCommand { get; }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        public ReactiveCommand<Unit, Unit> FilterCommand { get; }

        public string SearchText
        {
            get => searchText;
            set => this.RaiseAndSetIfChanged(ref searchText, value);
        }

        public ApplicationLogFilterViewModel FilterViewModel
        {
            get => filterViewModel;
        }

        public bool IsFilterApplied
        {
            get => isFilterAppliedHelper.Value;
        }

        public ApplicationLogData SelectedItem
        {
            get => selectedItem;
            set => this.RaiseAndSetIfChanged(ref selectedItem, value);
        }

        /// <summary>
        /// Pairs a device address with its part name while the device list is copied into the
        /// cache.
        /// </summary>
        private record deviceListRecord(int Address, string PartName);

        /// <summary>
        /// The key is the raw log text and the value its timestamp. After marker removal, text
        /// starting "ereport" goes to the error parser, "applog" to the pause/resume parser, and
        /// anything else to the application change parser. A null from any parser is returned as
        /// is, and the pipeline's null filter drops it.
        /// </summary>
        private ApplicationLogData OnApplicationLogRecieved(KeyValuePair<string, DateTime> appLog)
        {
            var response = FetchResponse(appLog.Key);

            var isError = response.StartsWith("ereport");
            var isPauseResume = response.StartsWith("applog");

            var data = isError ? ProcessErrorResponse(response) : isPauseResume ? ProcessPauseResumeResponse(response) : ProcessApplicationChangeResponse(response);

            if (data == null)
                return null;

            // This culture-formatted text is what the search matches and what the save writes.
            data.DateAndTime = appLog.Value.ToString(CultureInfo.CurrentCulture);

            return data;
        }

        private string FetchResponse(string e)
        {
            if (e.StartsWith("#s#"))
            {
                // Removes the three-character prefix, then any further leading '#'.
                return e.Substring(3).TrimStart('#').Trim();
            }

            // Without the prefix, only leading '#' and surrounding whitespace go, e.g. "##text "
            // becomes "text".
            return e.TrimStart('#').Trim();
        }

        private ApplicationLogData ProcessErrorResponse(string response)
        {
            try
            {
                IApplicationLogProcessor? processor = LogProcessorProvider.GetApplicationLogService("ereport");

                var applogData = processor?.ProcessLogData(response);

                if (applogData == null)
                    return null;

                // The text between the first space and the character before "//" is used as a
                // separator, so the part after it, which starts with the address path, can be
                // checked for its network.
                var unit = GetChangedAppNameFromResponse(response).Trim();
                var temp = response.Split(unit, StringSplitOptions.RemoveEmptyEntries);

                // If the split leaves a single piece, temp[1] throws and the catch below drops the
                // entry.
                var isFromCurrentSelectedNetwork = IsLogFromCurrentSelectedNetwork(temp[1], out string networkAddress, out string applicationAddress);

                if (!isFromCurrentSelectedNetwork)
                    return null;

                if (!string.IsNullOrEmpty(applogData.Device))
                {
                    // Pads the device address to three digits, e.g. "5" becomes "005", the form
                    // UpdateDeviceName looks for.
                    applogData.Device = applogData.Device.PadLeft(3, '0');
                }

                return applogData;
            }
            catch (Exception ex)
            {
                // Any parse failure is logged with the raw text and the entry is dropped.
                Log.Error(ex, "Application Log recieved: " + response);
                return null;
            }
        }

        private ApplicationLogData ProcessPauseResumeResponse(string response)
        {
            try
            {
                // Unlike the error path, the network is checked before the parser runs, and the
                // result gets no device padding or name lookups.
                var unit = GetChangedAppNameFromResponse(response).Trim();
                var temp = response.Split(unit, StringSplitOptions.RemoveEmptyEntries);

                var isFromCurrentSelectedNetwork = IsLogFromCurrentSelectedNetwork(temp[1], out string networkAddress, out string applicationAddress);

                if (!isFromCurrentSelectedNetwork)
                    return null;

                IApplicationLogProcessor? processor = LogProcessorProvider.GetApplicationLogService("applog");

                var applogData = processor?.ProcessLogData(response);

                return applogData;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Application Log recieved: " + response);
                return null;
            }
        }

        private async Task UpdateDeviceInfoForProcessedLog(IChangeSet<ApplicationLogData> changes)
        {
            // Only the first change of the set is examined. A single-item change carries its row
            // in Item.Current; a range change leaves that null and lists its rows in Range
            // instead.
            var singleChange = changes.ElementAtOrDefault(0)?.Item.Current;
            if (singleChange is not null)
            {
                await UpdateDeviceName(singleChange.Device);
            }
            else
            {
                var newlyAddedItems = changes.ElementAtOrDefault(0)?.Range;
                if (newlyAddedItems is not null)
                {
                    foreach (var newItem in newlyAddedItems)
                    {
                        await UpdateDeviceName(newItem.Device);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the unit's part name to the rows that show only its padded address, e.g. "005"
        /// becomes "005 Kitchen". Names are fetched once per network and kept in
        /// tempDeviceDictionary.
        /// </summary>
        private async Task UpdateDeviceName(string device)
        {
            // Empty or non-numeric text ends here, which includes a device already decorated as
            // "005 Name", so a row is never decorated twice.
            if (string.IsNullOrEmpty(device) || !int.TryParse(device, out int address))
            {
                return;
            }

            if (tempDeviceDictionary.IsEmpty)
            {
                // If the device list comes back empty the cache stays empty, and the next call
                // fetches again.
                var devices = await deviceService.GetDevicesAsync(SelectedNetworkAddress);
                foreach (var record in devices.Select(x => new deviceListRecord(x.Address, x.PartName)))
                {
                    tempDeviceDictionary.TryAdd(record.Address, record.PartName);
                }
            }

            if (tempDeviceDictionary.TryGetValue(address, out string partname) && !string.IsNullOrEmpty(partname))
            {
                // Matches the exact padded text, so it updates every row still showing this bare
                // address, including older ones.
                foreach (var row in GridDataSource.Where(x => x.Device == device))
                {
                    row.Device = $"{device} {partname}";
                }
            }
        }

        /// <summary>
        /// Returns the text between the first space and the character before "//". Trace: "abc unit
        /// //P/254" has its first space at 3 and "//" at 9, so count is 9 - 3 - 2 = 4 and the
        /// result is "unit". It assumes one character sits between that text and "//".
        /// </summary>
        private string GetChangedAppNameFromResponse(string response)
        {
            int first = response.IndexOf(' ');
            int last = response.IndexOf("//");

            int count = last - first - 2;

            var getUnitFromResponse = response.Substring(first + 1, count);

            return getUnitFromResponse;
        }

        /// <summary>
        /// Trace: "//P/254/56/1 on" gives first token "//P/254/56/1", split on '/' without empties
        /// to ["P","254","56","1"], so network "254" and application "56". The first segment is
        /// ignored. The application is empty when the path has only two segments, and a non-numeric
        /// network throws to the caller's catch.
        /// </summary>
        private bool IsLogFromCurrentSelectedNetwork(string eventParam, out string networkAddress, out string applicationAddress)
        {
            var tempEventParam = eventParam.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            var uniParam = tempEventParam[0].Split('/', StringSplitOptions.RemoveEmptyEntries);

            var unit = uniParam[0].Trim();

            networkAddress = uniParam[1].Trim();
            applicationAddress = uniParam.Length >= 3 ? uniParam[2].Trim() : string.Empty;

            return Convert.ToInt32(networkAddress) == SelectedNetworkAddress;
        }

        private ApplicationLogData ProcessApplicationChangeResponse(string response)
        {
            try
            {
                // With leading slashes gone the first word names the event kind, e.g. "kind arg
                // //P/254/56/5" gives unit "kind" and eventParam "//P/254/56/5".
                response = response.TrimStart('/');

                int first = response.IndexOf(' ');
                int last = response.IndexOf("//");

                string unit = response.Substring(0, first).Trim();
                string eventParam = response.Substring(last);

                var isFromCurrentSelectedNetwork = IsLogFromCurrentSelectedNetwork(eventParam, out string networkAddress, out string applicationAddress);

                if (!isFromCurrentSelectedNetwork)
                    return null;

                // The lowercased kind picks the parser; a kind with no parser is logged as a
                // warning and dropped.
                IApplicationLogProcessor? processor = LogProcessorProvider.GetApplicationLogService(unit.ToLower());

                if (processor == null)
                {
                    Log.Warn("event log not implemented, log recieved : " + response);
                    return null;
                }

                var applogData = processor.ProcessLogData(response);

                if (applogData == null)
                    return null;

                // An empty application address makes Convert.ToInt32 throw, which the catch below
                // turns into a dropped entry.
                applogData.Application = GetApplicationName(Convert.ToInt32(networkAddress), Convert.ToInt32(applicationAddress));

                if (!string.IsNullOrEmpty(applogData.Device))
                {
                    applogData.Device = applogData.Device.PadLeft(3, '0');
                }

                // Group decoration comes last and returns the same object.
                return UpdateGroup(applogData, Convert.ToInt32(networkAddress), Convert.ToInt32(applicationAddress), applogData.Group);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Application Log recieved: " + response);
                return null;
            }
        }

        /// <summary>
        /// The network service's name wins over the default table, e.g. 56 becomes "56 Name"; with
        /// neither, just "56". The address is not padded here; the advanced filter pads when
        /// comparing.
        /// </summary>
        private string GetApplicationName(int networkAddress, int applicationAddress)
        {
            var appLookUp = applicationAddress.ToString();

            var application = networkService.LookupApplication(networkAddress, applicationAddress);

            if (application != null)
            {
                appLookUp += " " + application.Name;
            }
            else if (defaultAppAddressAndNameDict.ContainsKey(applicationAddress))
            {
                appLookUp += " " + defaultAppAddressAndNameDict[applicationAddress];
            }

            return appLookUp;
        }

        private ApplicationLogData UpdateGroup(ApplicationLogData applogData, int networkAddress, int applicationAddress, string groupAddress)
        {
            // Rows without a group show "N/A" rather than staying empty.
            if (string.IsNullOrEmpty(groupAddress))
            {
                applogData.Group = "N/A";
            }
            else
            {
                // For example, "5" becomes "005", then " Name" is added when the network service
                // knows the group.
                var groupLookUp = groupAddress.Trim().PadLeft(3, '0');

                var group = networkService.LookupGroup(networkAddress, applicationAddress, Convert.ToInt32(groupAddress));

                if (group != null)
                {
                    groupLookUp += " " + group.Name;
                }

                applogData.Group = groupLookUp.Trim();
            }

            return applogData;
        }

        private void ExecuteClearCommand()
        {
            // Any Clear or Remove change this causes in the log list is filtered out before the
            // grid subscriber runs its device and selection step.
            projectService.ClearApplicationLogForNetwork(SelectedNetworkAddress.ToString());
        }

        private void ExecutePauseCommand()
        {
            if (!applicationLogPaused)
            {
                projectService.PauseApplicationLog(SelectedNetworkAddress.ToString());
            }
            else
            {
                projectService.ResumeApplicationLog(SelectedNetworkAddress.ToString());
            }

            // Flipped only after the service call returns, so a throwing call leaves the state
            // unchanged.
            applicationLogPaused = !applicationLogPaused;
        }

        private void ExecuteSaveCommand()
        {
            // Appends the date as yyyyMMdd and the time as hhmm to the base name.
            var defaultFileNameWithSuffix = defaultSaveFileName + "_Date(" + DateTime.Now.ToString("yyyyMMdd") + ")_Time(" + DateTime.Now.ToString("hhmm") + ")";

            var fileOptions = new FileDialogOptions
            {
                Filter = "log files (*.log)|*.log|csv files (*.csv)|*csv",
                AddExtension = true,
                InitialDirectory = CommonData.DocumentsDirectory,
                FileName = defaultFileNameWithSuffix,
                OverwritePrompt = true
            };

            var result = dialogService.ShowSaveFileDialog(fileOptions);

            if (result)
            {
                // Index 1 gives ".log"; any other index gives ".csv".
                var ext = fileOptions.FilterIndex == 1 ? ".log" : ".csv";

                // The extension is added only when the chosen name does not already end with it.
                var name = fileOptions.FileName.EndsWith(ext) ? fileOptions.FileName : fileOptions.FileName + ext;

                Save(name);
            }
        }

        private void ExecuteFilterCommand()
        {
        }

        /// <summary>
        /// Builds a fresh predicate for each throttled search value; the pipeline swaps it in and
        /// refilters.
        /// </summary>
        private Func<ApplicationLogData, bool> BuildFilter(string searchfor)
        {
            if (string.IsNullOrEmpty(searchfor)) searchfor = string.Empty;

            // Whitespace-only text counts as empty, so every row passes.
            var isSearchEmpty = new Func<ApplicationLogData, bool>(d => string.IsNullOrWhiteSpace(searchfor));

            // Case-insensitive substring match on any of five fields, e.g. "005" matches device
            // "005 Name" or group "005 Hall".
            var containsSearchForText = new Func<ApplicationLogData, bool>(d => d.Application?.Contains(searchfor, StringComparison.OrdinalIgnoreCase) == true
                                                                            || d.Group?.Contains(searchfor, StringComparison.OrdinalIgnoreCase) == true
                                                                            || d.Device?.Contains(searchfor, StringComparison.OrdinalIgnoreCase) == true
                                                                            || d.Event.Contains(searchfor, StringComparison.OrdinalIgnoreCase)
                                                                            || d.DateAndTime.Contains(searchfor, StringComparison.OrdinalIgnoreCase));

            return new Func<ApplicationLogData, bool>(d => isSearchEmpty(d) || containsSearchForText(d));
        }

        /// <summary>
        /// The list is read as application, group and device in that order; null or fewer than
        /// three entries lets every row pass.
        /// </summary>
        private Func<ApplicationLogData, bool> BuildAdvanceFilter(List<string> advancedFilter)
        {
            bool emptyAdvancedFilterCreteria = false;
            // Like "Unknown", this choice matches only rows whose field is empty.
            var unused = "255 Unused";

            if (advancedFilter == null || advancedFilter.Count < 3)
                emptyAdvancedFilterCreteria = true;

            var application = advancedFilter.Count < 1 ? "All" : advancedFilter[0];
            var group = advancedFilter.Count < 2 ? "All" : advancedFilter[1];
            var device = advancedFilter.Count < 3 ? "All" : advancedFilter[2];

            var isEmptyAdvancedFilter = new Func<ApplicationLogData, bool>(d => emptyAdvancedFilterCreteria == true);

            var containsAdvancedFilter = new Func<ApplicationLogData, bool>(d =>
            {
                bool applicationFilter = true;
                bool groupFilter = true;
                bool deviceFilter = true;

                if (application != "All")
                {
                    if (application != "Unknown" && application != unused)
                    {
                        // Compares only the first word padded to three digits, so filter "56 Name"
                        // and row "56 Name" both give "056", and filter "5" matches row group "005
                        // Hall".
                        applicationFilter = d.Application != null && d.Application.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0].Trim().PadLeft(3, '0') == application.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0].Trim().PadLeft(3, '0');
                    }
                    else
                    {
                        applicationFilter = string.IsNullOrEmpty(d.Application);
                    }
                }

                if (group != "All")
                {
                    if (group != "Unknown" && group != unused)
                    {
                        groupFilter = d.Group != null && d.Group.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0].Trim().PadLeft(3, '0') == group.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0].Trim().PadLeft(3, '0');
                    }
                    else
                    {
                        groupFilter = string.IsNullOrEmpty(d.Group);
                    }
                }

                if (device != "All")
                {
                    if (device != "Unknown" && device != unused)
                    {
                        deviceFilter = d.Device != null && d.Device.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0].Trim().PadLeft(3, '0') == device.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0].Trim().PadLeft(3, '0');
                    }
                    else
                    {
                        deviceFilter = string.IsNullOrEmpty(d.Device);
                    }
                }

                return applicationFilter && groupFilter && deviceFilter;
            });

            // A row passes when the filter is incomplete or when all three field checks pass.
            return new Func<ApplicationLogData, bool>(d => isEmptyAdvancedFilter(d) || containsAdvancedFilter(d));
        }

        /// <summary>
        /// Writes one line per visible row in grid order, replacing any existing file content.
        /// </summary>
        private void Save(string filePath)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var item in GridDataSource)
            {
                var outputString = $"Application: {item.Application} Group: {item.Group} Device: {item.Device} Date-Time:{item.DateAndTime} Event:{item.Event}";
                builder.AppendLine(outputString);
            }

            File.WriteAllText(filePath, builder.ToString());
        }

        /// <summary>
        /// True only when the live network exists and its scan status is Completed; a missing
        /// network counts as None and gives false.
        /// </summary>
        private bool IsNetworkOpenedAndScanned()
        {
            var network = liveNetworkService.LookupLiveNetwork(SelectedNetworkAddress);
            var networkStatus = network?.ScanStatus ?? NetworkScanStatus.None;

            return networkStatus == NetworkScanStatus.Completed;
        }
    }
}
