/*
 * Builds the view model behind a DALI line view. It keeps sorted, bindable collections of project
 * rows and network rows, plus scan-status text, and turns user actions into commands that
 * reconcile, copy, save and auto-address devices. Almost all state follows the Line property: each
 * ctor pipeline uses WhenValueChanged plus Switch to re-subscribe to whichever Line is current,
 * and marshals results onto the dispatcher captured at construction. The two row collections are
 * built lazily on first access. Every long-lived subscription goes into cleanup, and
 * DisposeManaged releases them on the owning dispatcher thread.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using IxneNor.CBus.PropertyEditor.Model;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows.Input;
using System.Windows.Threading;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Extensions;
using IxneNor.CBus.Commission.Models;
using IxneNor.CBus.Core;
using IxneNor.CBus.Dali;
using IxneNor.CBus.Models;
using IxneNor.CBus.Network;
using IxneNor.CBus.Protocol;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Linq.Expressions;
using NLog;
using CBus.CGate.Util;
using IxneNor.CBus.Dali.Models;
using System.Reactive.Concurrency;

namespace IxneNor.CBus.Commission.ViewModels
{
	public partial class DaliLineViewModel : BaseViewModel
	{
		#region types

		

		/// <summary>
		/// Scan phases shown for the line. The Status pipeline parses Line.Status into these values
		/// case-insensitively, and SubscribeScanStatusChange sets them from scanner polls.
		/// </summary>
		public enum NetworkStatusEnum
		{
			NotScanned,
			Scanning,
			Cancelling,
			Collating,
			Scanned,
			Committing
		}

		#endregion

		#region fields

		/// <summary>
		/// Captured on the constructing thread. Pipelines marshal to it, and DisposeManaged
		/// requires disposal on that same thread.
		/// </summary>
		private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
		/// <summary>
		/// Remembers each row's expansion state by Oid, so a project row that is removed and
		/// re-added to the sorted list reopens the way the user left it.
		/// </summary>
		private readonly Dictionary<string, bool> expandedItems;
		private readonly CompositeDisposable cleanup = new();
		/// <summary>
		/// Holds at most one scan-status poll. Assigning a new value disposes the previous poll, so
		/// only the latest NetworkScanStatus is ever tracked.
		/// </summary>
		private readonly SerialDisposable networkScanStatusSubscription = new();
		private readonly IRelayCommand expandCommand;
		private readonly IRelayCommand collapseCommand;

		#endregion fields

		#region properties


		/// <summary>
		/// Built by CreateDaliSource on first read. Lazy caches the result, so later changes to
		/// Line do not rebuild it.
		/// </summary>
		public ReadOnlyObservableCollection<DaliDeviceRowModel> DaliLineDevices => daliDevices.Value;

		public ReadOnlyObservableCollection<DaliNetworkDeviceRowModel> NetworkLineDevices => networkDevices.Value;

		/// <summary>
		/// Null when no line is bound. Otherwise it counts distinct short addresses among checked
		/// rows that also match a conflicting set; see CreateDaliSource and CreateNetworkSource.
		/// </summary>
		public int? ErrorCount { get; private set; }

		#endregion properties

		#region tree control helpers

		/// <summary>
		/// These three forward controller values. The first two ctor pipelines raise their change
		/// notifications so bindings refresh.
		/// </summary>
		public int TreeControlDepth => CBusController.TreeControlDepth;
		public bool ArePacketsDisplayed => CBusController.ArePacketsDisplayed;
		public bool IsNotArePacketsDisplayed => !CBusController.ArePacketsDisplayed;

		#endregion

		#region ctor

		/// <summary>
		/// Wires every reactive pipeline and command. Pipelines using Switch drop the old Line's or
		/// controller's notifications as soon as the property is replaced.
		/// </summary>
		public DaliLineViewModel()
		{
			// Deferred so the sources read Line at first access rather than during construction,
			// when Line is still unset.
			daliDevices = new Lazy<ReadOnlyObservableCollection<DaliDeviceRowModel>>(CreateDaliSource);
			networkDevices = new Lazy<ReadOnlyObservableCollection<DaliNetworkDeviceRowModel>>(CreateNetworkSource);

			expandedItems = new Dictionary<string, bool>();

			// The true argument emits the current value at once, so both packet flags are raised
			// as soon as a controller is assigned.
			this.WhenValueChanged(x => x.CBusController).Select(x => x?.ObservableForProperty(y => y.ArePacketsDisplayed, true) ?? Observable.Empty<IObservedChange<CBusController, bool>>())
				.Switch()
				.ObserveOnDispatcher()
				.ToUnit(() => this.RaisePropertyChanged(nameof(ArePacketsDisplayed)))
				.ToUnit(() => this.RaisePropertyChanged(nameof(IsNotArePacketsDisplayed)))
				.Subscribe()
				.DisposeWith(cleanup);

			this.WhenValueChanged(x => x.CBusController).Select(x => x?.ObservableForProperty(y => y.TreeControlDepth, true) ?? Observable.Empty<IObservedChange<CBusController, int>>())
				.Switch()
				.ObserveOnDispatcher()
				.Subscribe(x => this.RaisePropertyChanged(nameof(TreeControlDepth)))
				.DisposeWith(cleanup);

			// Unrecognised status strings fall back to NotScanned. For example, "collating" parses
			// to Collating, while an empty or unknown value gives NotScanned.
			this.WhenValueChanged(x => x.Line).Select(x => x?.ObservableForProperty(n => n.Status) ?? Observable.Empty<IObservedChange<LiveDaliNetwork, string>>())
				.Switch()
				.ObserveOnDispatcher()
				.Subscribe(s => NetworkState = Enum.TryParse(typeof(NetworkStatusEnum), s.Value, true, out var item) ? (NetworkStatusEnum)item : NetworkStatusEnum.NotScanned)
				.DisposeWith(cleanup);

			// Only the Connected state counts as online. Every other interface state sets
			// isOffline to true.
			this.WhenValueChanged(x => x.Line).Select(x => x?.ObservableForProperty(n => n.State) ?? Observable.Empty<IObservedChange<IxneNor.CBus.Models.Network, NetworkInterfaceState>>())
				.Switch()
				.Select(x => x is { Value: NetworkInterfaceState.Connected })
				.ObserveOnDispatcher()
				.Subscribe(x => isOffline = !x)
				.DisposeWith(cleanup);

			// A poll is started only while the scanner is idle or scanning with a non-negative
			// percentage. Any other status assigns Disposable.Empty, which stops the running poll.
			this.WhenValueChanged(x => x.Line).Select(x => x?.ObservableForProperty(n => n.NetworkScanStatus) ?? Observable.Empty<IObservedChange<LiveDaliNetwork, NetworkScanStatus>>())
				.Switch()
				.Select(x => x.Value)
				.ObserveOnDispatcher()
				.Do(x => networkScanStatusSubscription.Disposable = x is { NetworkState: NetworkState.ScannerIdle or NetworkState.ScannerScanning, PercentageComplete: >= 0 } ? SubscribeScanStatusChange(x) : Disposable.Empty)
				.ToUnit(() => RaisePropertyChanged(nameof(NetworkStatusButtonText)))
				.Subscribe()
				.DisposeWith(cleanup);

			// CombineLatest waits until both sources have emitted. After that, the button switches
			// to "Reconfirm Network Scan" only while a quick scan runs in the Scanned or
			// NotScanned state; otherwise it reassigns its current text.
			this.WhenValueChanged(x => x.Line).Select(x => x?.ObservableForProperty(n => n.QuickScanCommandStatus) ?? Observable.Empty<IObservedChange<LiveDaliNetwork, DaliQuickScanCommandStatus>>())
				.Switch()
				.Select(x => x.Value)
				.CombineLatest(this.WhenValueChanged(n => n.NetworkState))
				.ObserveOnDispatcher()
				.Subscribe(x => NetworkStatusButtonText = x is { First: DaliQuickScanCommandStatus.ScanInProgress, Second: NetworkStatusEnum.Scanned or NetworkStatusEnum.NotScanned } ? "Reconfirm Network Scan" : NetworkStatusButtonText)
				.DisposeWith(cleanup);

			// Null lines are filtered out here instead of mapped to an empty stream, so the last
			// non-null line keeps feeding this flag. Cancelling is offered once at least one
			// device is on the line.
			this.WhenValueChanged(x => x.Line)
				.Where(x => x != null)
				.Select(x => x.ObservableForProperty(n => n.NumberOfDevicesOnLine))
				.Switch()
				.Select(x => x.Value)
				.ObserveOnDispatcher()
				.Subscribe(x => IsNetworkScanCancellable = x > 0)
				.DisposeWith(cleanup);

			// Rows with children (SingleDeviceWithChannel, MultiDevice) sort by the minimum and
			// then the maximum of their children's values. Channel rows use their own value. Any
			// other device type throws ArgumentOutOfRangeException inside the comparer.
			this.WhenValueChanged(s => s.Line).Select(x => x?.ObservableForProperty(n => n.LiveDaliDevices) ?? Observable.Empty<IObservedChange<LiveDaliNetwork, IChangeSet<LiveDaliDevice>>>())
				.Switch()
				.Select(x => x.Value)
				.Publish().RefCount()
				.ObserveOnDispatcher(DispatcherPriority.DataBind)
				.Bind(out var daliDeviceRowModels)
				.Transform(x => x.ToDaliDeviceRowModel())
				.AutoRefresh(x => x.ExistsOnNetwork)
				.AutoRefresh(x => x.ShortAddress)
				.AutoRefresh(x => x.IsChecked)
				.Transform(AddChildren)
				.Sort(SortExpressionComparer<DaliDeviceRowModel>.Ascending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.ShortAddress,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Min(c => c.ShortAddress),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					})
					.ThenByAscending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.ShortAddress,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Max(c => c.ShortAddress),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					})
					.ThenByAscending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.ObjectId,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Min(c => c.ObjectId),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					})
					.ThenByAscending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.ObjectId,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Max(c => c.ObjectId),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					})
					.ThenByAscending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.Name,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Min(c => c.Name),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					})
					.ThenByAscending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.Name,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Max(c => c.Name),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					})
					.ThenByAscending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.UnitType,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Min(c => c.UnitType),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					})
					.ThenByAscending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.UnitType,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Max(c => c.UnitType),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					})
					.ThenByAscending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.ExistsOnNetwork,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Min(c => c.ExistsOnNetwork),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					})
					.ThenByAscending(m => m.DeviceType switch
					{
						DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel => m.ExistsOnNetwork,
						DaliProjectDeviceType.SingleDeviceWithChannel or DaliProjectDeviceType.MultiDevice => m.Children.Max(c => c.ExistsOnNetwork),
						_ => throw new ArgumentOutOfRangeException(nameof(m))
					}))
				.Bind(out var sortedDaliDeviceRowModels)
				.ForEachChange(change =>
				{
					// Saves expansion on Remove and restores it on Add. A row re-created with the
					// same Oid after a refresh therefore keeps its open or closed state.
					var _expandedItems = expandedItems ?? new();
					if (change.Reason == ListChangeReason.Add)
					{
						if (_expandedItems.TryGetValue(change.Item.Current.Oid, out var isExpanded))
							change.Item.Current.NodeIsExpanded = isExpanded;
					}
					else if (change.Reason == ListChangeReason.Remove)
						_expandedItems[change.Item.Current.Oid] = change.Item.Current.NodeIsExpanded;
				})
				.Subscribe();

			// Network rows order by short address, device type and unit type. Within ties, rows
			// that exist on the project come first because of the descending last key.
			this.WhenValueChanged(s => s.Line).Select(x => x?.ObservableForProperty(n => n.LiveNetworkDevices) ?? Observable.Empty<IObservedChange<LiveDaliNetwork, IChangeSet<IxneNor.CBus.Models.Device, int>>>())
				.Switch()
				.Select(x => x.Value)
				.Publish().RefCount()
				.ObserveOnDispatcher(DispatcherPriority.DataBind)
				.Bind(out var networkDeviceRowModels)
				.Transform(x => x.ToDaliNetworkDeviceRowModel())
				.AutoRefresh(x => x.ExistsOnProject)
				.AutoRefresh(x => x.IsChecked)
				.Sort(SortExpressionComparer<DaliNetworkDeviceRowModel>.Ascending(l => l.ShortAddress)
					.ThenByAscending(l => l.DeviceType)
					.ThenByAscending(l => l.UnitType)
					.ThenByDescending(l => l.ExistsOnProject))
				.Bind(out var sortedNetworkDeviceRowModels)
				.Subscribe();

			// This is the only place here that sets Line, so every Line-driven pipeline above
			// follows the bus view's current DaliLine.
			this.WhenValueChanged(x => x.DaliPlusBusView)
				.Select(y => y?.ObservableForProperty(z => z.DaliLine) ?? Observable.Empty<IObservedChange<DaliPlusBusViewModel, LiveDaliNetwork>>())
				.Switch()
				.Select(x => x.Value)
				.ObserveOnDispatcher()
				.Do(x => Line = x)
				.Subscribe()
				.DisposeWith(cleanup);

			// When interface monitoring turns off, every project row that is not "Reconciled" is
			// relabelled "Offline". Reading DaliLineDevices here builds the lazy collection if it
			// is not built yet.
			this.WhenValueChanged(x => x.Line).Select(l => l?.ObservableForProperty(y => y.InterfaceMonitoringState) ?? Observable.Empty<IObservedChange<LiveDaliNetwork, NetworkInterfaceMonitoringState>>())
				.Switch()
				.Where(x => x.Value == NetworkInterfaceMonitoringState.Off)
				.ObserveOnDispatcher()
				.Do(_ => DaliLineDevices.Where(x => x.ExistsOnNetwork != "Reconciled").ForEach(a => a.ExistsOnNetwork = "Offline"))
				.Subscribe()
				.DisposeWith(cleanup);

			// Toggles reconciliation: a reconciled device has its mapping removed, any other
			// device is mapped. CanExecute is true for parameters that are not DaliDevices, null
			// included, and otherwise follows IsAllowed.
			toggleProjectDeviceCommand = this.CreateAsyncCommand(async o =>
			{
				var daliDevice = (PropertyEditor.Model.Devices.DaliDevice)o!;

				if (daliDevice.ExistsOnNetwork == "Reconciled")
				{
					await RemoveReconcileProjectDevice(daliDevice);
				}
				else
				{
					await AddReconcileProjectDevice(daliDevice);
				}
			}, o => !(o! is PropertyEditor.Model.Devices.DaliDevice setting) || setting.IsAllowed);

			// The setting is cached before the project device. The || stops early, so a failed
			// setting leaves the project device cache untouched, and either failure is kept in
			// lastValidationFailure. Handler exceptions are logged and not rethrown.
			changeProjectDeviceCommand = this.CreateCommand(o =>
			{
				if (o is not ValueTuple<IxneNor.CBus.Commission.Models.PropertyEditor.DeviceSetting, IList, ImageListBox, IxneNor.CBus.Commission.Models.PropertyEditor.DaliProjectDevice> t)
					return;

				var (setting, value, imageListBox, daliProjectDevice) = t;

				if (!TryCacheSetting(setting) || !CacheProjectDeviceChange(daliProjectDevice))
					return;

				try
				{
					httpHandler.ExecuteListChangeCommand(daliProjectDevice.ParentOid, setting.PropertyName, value, imageListBox, DeviceType.UcsDaliProjectDevice);
				}
				catch (Exception e)
				{
					logger.Error(e);
				}
			});

			// Writes only the source device's data, with no targets. On success the shell opens
			// the device's own FolderPath.
			copySettingsCommand = this.CreateAsyncCommand(async o =>
			{
				if (o is not ValueTuple<PropertyEditor.Model.Devices.DaliLine, PropertyEditor.Model.Devices.DaliDevice> daliLineDaliDeviceTuple)
					return;

				(var daliLine, var daliDevice) = daliLineDaliDeviceTuple;

				var r = await CopyDaliDeviceSettings(daliLine, daliDevice, Enumerable.Empty<PropertyEditor.Model.Devices.DaliDevice>());

				if (r.Item1)
					Process.Start(new ProcessStartInfo(daliDevice.FolderPath) { UseShellExecute = true });
				else
					Alert("Unable to save settings.");
			});

			// Does nothing until lastCopyDeviceDestination holds a destination. Its line (Item1)
			// is reused, and the folder opens only if it exists and the copy succeeded.
			copySettingsUseLastPresetCommand = this.CreateAsyncCommand(async o =>
			{
				if (o is not PropertyEditor.Model.Devices.DaliDevice daliDevice)
					return;

				if (lastCopyDeviceDestination == null)
					return;

				var (success, _) = await CopyDaliDeviceSettings(lastCopyDeviceDestination.Item1, daliDevice, Enumerable.Empty<PropertyEditor.Model.Devices.DaliDevice>());

				if (Directory.Exists(daliDevice.FolderPath) && success)
					Process.Start(new ProcessStartInfo(daliDevice.FolderPath) { UseShellExecute = true });
				else
					Alert("Unable to save settings.");
			});

			// Each target in the enumerable loads the source's config file from the line folder.
			// The returned folder is opened when the copy succeeds.
			copySettingsToOtherDevicesCommand = this.CreateAsyncCommand(async o =>
			{
				if (o is not ValueTuple<PropertyEditor.Model.Devices.DaliLine, PropertyEditor.Model.Devices.DaliDevice, IEnumerable<PropertyEditor.Model.Devices.DaliDevice>> t)
					return;

				(var daliLine, var daliDevice, var enumerable) = t;

				(bool success, var fullPath) = await CopyDaliDeviceSettings(daliLine, daliDevice, enumerable);

				if (Directory.Exists(fullPath) && success)
					Process.Start(new ProcessStartInfo(fullPath!) { UseShellExecute = true });
				else
					Alert("Unable to save settings.");
			});

			// Builds the same line folder that CopyDaliDeviceSettings writes to,
			// CCTPath/ProjectPath/"DirectoryName NetworkId", after opening the device in the
			// editor.
			saveCommand = this.CreateAsyncCommand(async o =>
			{
				if (o is not ValueTuple<PropertyEditor.Model.Devices.DaliLine, PropertyEditor.Model.Devices.DaliDevice> daliLineDaliDeviceTuple2)
					return;

				(var daliLine, var daliDevice) = daliLineDaliDeviceTuple2;

				EditorManager!.OpenForEditing(daliDevice);

				var fullPath = Path.Combine(CBusController.CCTPath, EditorManager!.ProjectPath!, string.Format("{0} {1}", daliLine.DirectoryName, daliLine.Line!.NetworkId));

				if (!Directory.Exists(fullPath))
					Directory.CreateDirectory(fullPath);

				var (success, fullPath2) = await CopyDaliDeviceSettings(daliLine, daliDevice, Enumerable.Empty<PropertyEditor.Model.Devices.DaliDevice>());

				if (Directory.Exists(fullPath2) && success)
					Process.Start(new ProcessStartInfo(fullPath2!) { UseShellExecute = true });
				else
					Alert("Unable to save settings.");
			});

			// Passes Line with the null-forgiving operator, so the command assumes a line is bound
			// when the pane is shown.
			analysisCommand = this.CreateCommand(_ => ShowLogPane(new DaliLogAnalysisViewModel(Line!, selectedDaliDevice, allProjectManager, daliManager, asyncDialog!, dockingLayout!, httpHandler, cgatePath!, daliDb!)));

			// Marks the line Selected before editing. The editor comes from the Ioc container when
			// EditorManager is null.
			selectDaliDeviceCommand = this.CreateCommand(obj =>
			{
				if (obj is not PropertyEditor.Model.Devices.DaliDevice daliDevice)
					return;

				Line!.LineStatus = LineStatus.Selected;

				var editorMan = EditorManager ?? Ioc.Resolve<IEditorManagement>();
				editorMan.OpenForEditing(daliDevice);
			});

			// A device already listed by the controller (same network number and target address)
			// is just selected. Otherwise a project device with matching AddressInformation is
			// reused or a new one created, its settings are loaded, and it is added, opened and
			// selected.
			selectNetworkDeviceCommand = this.CreateCommand(obj =>
			{
				if (obj is not IxneNor.CBus.Commission.Models.PropertyEditor.Device networkDevice)
					return;

				var displayedDevice = CBusController.Devices?.FirstOrDefault(x => x.NetworkNumber == networkDevice.NetworkNumber && x.TargetAddress == networkDevice.TargetAddress);

				if (displayedDevice != null)
				{
					CBusController.TreeControlDepth = 2;
					CBusController.SelectedDevice = displayedDevice as PropertyEditor.Model.DeviceBase;
				}
				else
				{
					var existingDevice = allProjectManager.ProjectMap.Values.FirstOrDefault(x => x is PropertyEditor.Model.Devices.BaseDevice bd && bd.AddressInformation == networkDevice.AddressInformation) ?? networkDevice.CreateDevice();

					if (existingDevice is PropertyEditor.Model.Devices.ButtonsInterface b)
						b.LoadInterface();

					var controlPropertyRoot = Ioc.Resolve<ISettingsEditorManagement>(new[] { existingDevice as PropertyEditor.Model.DeviceBase });
					controlPropertyRoot.GetUserSettings();

					CBusController.Devices.Add(existingDevice as PropertyEditor.Model.DeviceBase);
					CBusController.TreeControlDepth = 2;
					EditorManager!.OpenForEditing(existingDevice as PropertyEditor.Model.DeviceBase);
					CBusController.SelectedDevice = existingDevice as PropertyEditor.Model.DeviceBase;
				}
			});

			// For a collection, every descendant of every row is expanded. For a single row, it
			// expands only when at least one child is checked, and otherwise it is collapsed.
			expandCommand = this.CreateCommand(obj =>
			{
				if (obj is IEnumerable<DaliDeviceRowModel> children)
				{
					foreach (var x in children.SelectMany(x => x.GetChildrenRecursive()))
					{
						x.NodeIsExpanded = true;
					}
				}
				else if (obj is DaliDeviceRowModel daliDeviceRowModel)
				{
					daliDeviceRowModel.NodeIsExpanded = daliDeviceRowModel.ChildrenCheckedCount > 0;
				}
			});

			// Unlike expand, a single row is always collapsed, whatever its checked children.
			collapseCommand = this.CreateCommand(obj =>
			{
				if (obj is IEnumerable<DaliDeviceRowModel> children)
				{
					foreach (var x in children.SelectMany(x => x.GetChildrenRecursive()))
					{
						x.NodeIsExpanded = false;
					}
				}
				else if (obj is DaliDeviceRowModel daliDeviceRowModel)
				{
					daliDeviceRowModel.NodeIsExpanded = false;
				}
			});

			// LineStatus holds AutoAddress only during the call; the finally block returns it to
			// Idle whether auto-complete succeeds or fails. Errors are shown through Alert rather
			// than rethrown.
			autoCompleteCommand = this.CreateAsyncCommand<DaliLine?>(async obj =>
			{
				if (obj == null)
					return;

				obj!.LineStatus = LineStatus.AutoAddress;

				try
				{
					// The rest resumes on the calling context, and EndProject is also marshalled
					// through the dispatcher.
					await sessionManager.AutoCompleteAsync();
					await dispatcher.InvokeAsync(() =>
					{
						var editorMan = EditorManager ?? Ioc.Resolve<IEditorManagement>();
						editorMan.EndProject();
					});
				}
				catch (Exception e)
				{
					Alert(e.Message);
				}
				finally
				{
					obj.LineStatus = LineStatus.Idle;
				}
			});

			// Any other parameter type throws ArgumentException instead of being ignored.
			cancelCommand = this.CreateCommand(o =>
			{
				if (o is not AutoCompleteConfirm autoCompleteConfirm)
					throw new ArgumentException(null, nameof(o));

				autoCompleteConfirm.Accepted = false;
			});

			// Sets Accepted before clearing folders. InvokeAsync yields the inner Task, or null
			// when there is no EditorManager; null becomes a completed task, so Close always runs
			// after clearing finishes.
			confirmAutoComplteCommand = this.CreateAsyncCommand(async o =>
			{
				if (o is not AutoCompleteConfirm autoCompleteConfirm)
					throw new ArgumentException(null, nameof(o));

				autoCompleteConfirm.Accepted = true;
				await (await dispatcher.InvokeAsync(() => EditorManager?.ClearRevitFolders()) ?? Task.CompletedTask);
				autoCompleteConfirm.Close();
			});
		}

		#endregion ctor

		/// <summary>
		/// Sets the initial status text from the current NetworkState, then remaps NetworkState on
		/// each 500 ms tick from the same status object. The subscription it returns is owned by
		/// networkScanStatusSubscription.
		/// </summary>
		private IDisposable SubscribeScanStatusChange(NetworkScanStatus networkScanStatus)
		{
			percentageComplete = networkScanStatus.PercentageComplete;

			status = NetworkState == NetworkStatusEnum.Scanning ? $"Scanning {percentageComplete}% Complete"
			  : NetworkState == NetworkStatusEnum.Cancelling ? "Cancelling Scan"
			  : NetworkState == NetworkStatusEnum.Collating ? "Collating Device List"
			  : null;

			return TimeObservable.Update(TimeSpan.FromMilliseconds(500))
				.ObserveOnDispatcher()
				.Do(_ =>
				{
					percentageComplete = networkScanStatus.PercentageComplete;

					// Case order matters. Idle at 0% hits NotScanned before the Collating range,
					// so Collating covers 1–99%. Idle at 100% without ScanDone falls to the
					// default, so ScannerScanning at 40 shows "Scanning 40% Complete".
					switch (networkScanStatus)
					{
						case { NetworkState: NetworkState.ScannerIdle, PercentageComplete: -1, State: NetworkInterfaceState.ScanCancelled } or
							 { NetworkState: NetworkState.ScannerIdle, PercentageComplete: 100, State: NetworkInterfaceState.ScanDone }:
							NetworkState = NetworkStatusEnum.Scanned;
							status = NetworkStatusButtonText;
							break;
						case { NetworkState: NetworkState.ScannerIdle, PercentageComplete: 0 }:
							NetworkState = NetworkStatusEnum.NotScanned;
							status = NetworkStatusButtonText;
							break;
						case { NetworkState: NetworkState.ScannerIdle, PercentageComplete: >= 0 and < 100, State: not NetworkInterfaceState.ScanCancelled }:
							NetworkState = NetworkStatusEnum.Collating;
							status = "Collating Device List";
							break;
						default:
							NetworkState = NetworkStatusEnum.Scanning;
							status = $"Scanning {percentageComplete}% Complete";
							break;
					}
				})
				.ToUnit(() => RaisePropertyChanged(nameof(NetworkStatusButtonText)))
				.Subscribe();
		}

		/// <summary>
		/// With no line, an empty change set completes at once, the bound collection stays empty,
		/// and leaving the using block sets ErrorCount to null. Missing values sort as 70000, after
		/// real addresses.
		/// </summary>
		private ReadOnlyObservableCollection<DaliDeviceRowModel> CreateDaliSource()
		{
			if (Line == null!)
				using (Disposable.Create(() => ErrorCount = null))
				{
					Observable.Empty<IChangeSet<LiveDaliDevice>>()
						.Transform(x => x.ToDaliDeviceRowModel())
						.AutoRefresh(x => x.ExistsOnNetwork)
						.AutoRefresh(x => x.ShortAddress)
						.AutoRefresh(x => x.IsChecked)
						.Transform(AddChildren)
						.Sort(SortExpressionComparer<DaliDeviceRowModel>.Ascending(l => l.ShortAddress ?? 70000)
							.ThenByAscending(l => l.DeviceIndex ?? 70000)
							.ThenByAscending(l => l.ChannelIndex ?? 70000)
							.ThenByAscending(l => l.ExistsOnNetwork == "Reconciled"))
						.Bind(out var ro)
						.ToCollection()
						.ObserveOnDispatcher(DispatcherPriority.Background)
						.Subscribe()
						.DisposeWith(cleanup);

					return ro;
				}

			// Parent rows compare by child ranges. For example, children at short addresses 2 and
			// 12 sort before children at 5 and 9, because the minimum 2 is less than 5.
			Line.WhenValueChanged(s => s!.LiveDaliDevices)
				.Publish()
				.RefCount()
				.ObserveOnDispatcher(DispatcherPriority.DataBind)
				.Bind(out var daliDeviceRowModels)
				.Transform(x => x.ToDaliDeviceRowModel())
				.AutoRefresh(x => x.ExistsOnNetwork)
				.AutoRefresh(x => x.ShortAddress)
				.AutoRefresh(x => x.IsChecked)
				.Transform(AddChildren)
				.Sort(SortExpressionComparer<DaliDeviceRowModel>.Ascending(l => l.Children.Min(x => x.ShortAddress!.GetValueOrDefault(70000)))
						.ThenByAscending(l => l.Children.Max(x => x.ShortAddress!.GetValueOrDefault(70000)))
						.ThenByAscending(l => l.Children.Min(x => x.ObjectId!.GetValueOrDefault(70000)))
						.ThenByAscending(l => l.Children.Max(x => x.ObjectId!.GetValueOrDefault(70000)))
						.ThenByAscending(l => string.CompareOrdinal(l.Children.Min(x => x.Name!), l.Children.Max(x => x.Name)))
						.ThenByAscending(l => string.CompareOrdinal(l.Children.Min(x => x.UnitType!), l.Children.Max(x => x.UnitType)))
						.ThenByAscending(l => string.CompareOrdinal(l.Children.Min(x => x.ExistsOnNetwork!), l.Children.Max(x => x.ExistsOnNetwork)))
						.ThenByAscending(l => l.Children.Min(x => x.DeviceIndex.GetValueOrDefault()))
						.ThenByAscending(l => l.Children.Max(x => x.DeviceIndex.GetValueOrDefault())))
				.Bind(out var sortedDaliDeviceRowModels)
				.AutoRefreshOnObservable(x => x.WhenValueChanged(p => p.IsChecked))
				.Transform(y => (y.ShortAddress, y.DeviceIndex, y.ChannelIndex, y.ExistsOnNetwork))
				.Filter(x => x.ExistsOnNetwork == "Reconciled")
				.Transform(x => (x.DeviceIndex ?? -1, x.ChannelIndex ?? -1, x.ShortAddress ?? -1))
				.Transform(x => x.Item3)
				.Bind(out var reconciledItems)
				.ToCollection()
				.ObserveOnDispatcher(DispatcherPriority.Background)
				.Do(_ => ErrorCount = sortedDaliDeviceRowModels.Where(x => x.IsChecked).Select(x => x.ShortAddress.GetValueOrDefault(70000)).Intersect(reconciledItems).Count())
				.Do(selectedItems => logger.Trace(() => selectedItems.ToString()))
				.Subscribe()
				.DisposeWith(cleanup);

			return sortedDaliDeviceRowModels;
		}

		/// <summary>
		/// Same null-line handling as CreateDaliSource. Network rows have no children, so they sort
		/// directly by their own fields.
		/// </summary>
		private ReadOnlyObservableCollection<DaliNetworkDeviceRowModel> CreateNetworkSource()
		{
			if (Line == null!)
				using (Disposable.Create(() => ErrorCount = null))
				{
					Observable.Empty<IChangeSet<IxneNor.CBus.Models.Device, int>>()
						.Transform(x => x.ToDaliNetworkDeviceRowModel())
						.AutoRefresh(x => x.ExistsOnProject)
						.AutoRefresh(x => x.IsChecked)
						.Sort(SortExpressionComparer<DaliNetworkDeviceRowModel>.Ascending(l => l.ShortAddress)
							.ThenByAscending(l => l.DeviceType)
							.ThenByAscending(l => l.UnitType)
							.ThenByDescending(l => l.ExistsOnProject))
						.Bind(out var ro)
						.ToCollection()
						.ObserveOnDispatcher(DispatcherPriority.Background)
						.Subscribe()
						.DisposeWith(cleanup);

					return ro;
				}

			Line.WhenValueChanged(s => s!.LiveNetworkDevices)
				.Publish()
				.RefCount()
				.ObserveOnDispatcher(DispatcherPriority.DataBind)
				.Bind(out var networkDeviceRowModels)
				.Transform(x => x.ToDaliNetworkDeviceRowModel())
				.AutoRefresh(x => x.ExistsOnProject)
				.AutoRefresh(x => x.IsChecked)
				.Sort(SortExpressionComparer<DaliNetworkDeviceRowModel>.Ascending(l => l.ShortAddress)
					.ThenByAscending(l => l.UnitType)
					.ThenByAscending(l => l.ExistsOnProject)
					.ThenByDescending(l => l.IsChecked))
				.Bind(out var sortedNetworkDeviceRowModels)
				.AutoRefreshOnObservable(x => x.WhenValueChanged(p => p.IsChecked))
				.Transform(x => x.ShortAddress)
				.Bind(out var addresses)
				.ToCollection()
				.ObserveOnDispatcher(DispatcherPriority.Background)
				.Do(_ => ErrorCount = sortedNetworkDeviceRowModels.Where(x => x.IsChecked && x.ExistsOnProject).Select(x => x.ShortAddress).Intersect(addresses).Count())
				.Do(selectedItems => logger.Trace(() => selectedItems.ToString()))
				.Subscribe()
				.DisposeWith(cleanup);

			return sortedNetworkDeviceRowModels;
		}

		/// <summary>
		/// Replaces Children with every descendant, so grandchildren become direct children as
		/// well. The array is filled before Clear because GetChildren reads Children lazily, and
		/// clearing first would lose them.
		/// </summary>
		private DaliDeviceRowModel AddChildren(DaliDeviceRowModel daliDeviceRowModel)
		{
			var children = GetChildren(daliDeviceRowModel).ToArray();

			daliDeviceRowModel.Children.Clear();
			daliDeviceRowModel.Children.AddRange(children);

			return daliDeviceRowModel;
		}

		/// <summary>
		/// Depth-first, pre-order. For A with children B (which has child C) and D, the order is B,
		/// C, D.
		/// </summary>
		private IEnumerable<DaliDeviceRowModel> GetChildren(DaliDeviceRowModel m)
		{
			foreach (var x in m.Children)
			{
				yield return x;

				var children = GetChildren(x);

				foreach (var c in children)
				{
					yield return c;
				}
			}
		}

		#region auto address

		/// <summary>
		/// Both lists are null when no line is bound. toAdd holds checked network addresses that no
		/// project row claims. toRemove holds unreconciled project rows of allowed unit types whose
		/// address is absent from the network list.
		/// </summary>
		private (IObservableList<DaliFiftyReconcileNetworkDeviceRowModel>, IObservableList<DaliFiftyReconcileProjectDeviceRowModel>) CreateFiftyFiftyNetworkDelta()
		{
			if (Line == null)
				return (default!, default!);

			var networkDevices = NetworkLineDevices.ToObservableChangeSet()
				.Filter(x => x.IsChecked)
				.Transform(x => new DaliFiftyReconcileNetworkDeviceRowModel(x.ShortAddress)).AsObservableList();

			var existingReconciledDevices = DaliLineDevices
				.ToObservableChangeSet()
				.AutoRefreshOnObservable(x => x.WhenValueChanged(c => c.ShortAddress))
				.AutoRefreshOnObservable(x => x.WhenValueChanged(c => c.ExistsOnNetwork))
				.Filter(x => x.ExistsOnNetwork != "Reconciled" && AllowedFiftyFiftyProjectDeviceTypes(x.UnitType))
				.Transform(x => new DaliFiftyReconcileProjectDeviceRowModel(x)).AsObservableList();

			// Rows with children claim an address through any child. SingleChannel and
			// MultiChannel rows claim it through their own ShortAddress.
			var toAdd = networkDevices.Connect(x => !DaliLineDevices.Any(y => (y.DeviceType is DaliProjectDeviceType.MultiDevice or DaliProjectDeviceType.SingleDeviceWithChannel && y.Children.Any(c => c.ShortAddress == x.ShortAddress)) || (y.ShortAddress == x.ShortAddress && y.DeviceType is DaliProjectDeviceType.SingleChannel or DaliProjectDeviceType.MultiChannel)))
				.AsObservableList();

			var toRemove = existingReconciledDevices.Connect(x => !NetworkLineDevices.Any(y => y.ShortAddress == x.ShortAddress))
				.AsObservableList();

			return (toAdd, toRemove);
		}

		/// <summary>
		/// On the dispatcher, each result with a unit address is redetailised against its project
		/// device. Devices that cannot be found are skipped. The first redetailise failure is
		/// logged, alerted and ends the loop, but every result is still committed afterwards.
		/// </summary>
		public async Task Handle(CirConfirmMessage message)
		{
			await await dispatcher.InvokeAsync(() =>
			{
				foreach (var net in message.Results!)
				{
					if (net.UnitAddress == null) continue;

					var addr = (byte)net.UnitAddress;

					if (daliDb!.FindDevice(net.NetworkNumber, net.DeviceIndex!.Value, net.ChannelIndex!.Value) is not { } pd)
						continue;

					// The last flag is true when either the DLCC in or out response is complete.
					if (daliDb.Redetailisise(net.NetworkNumber, pd, addr, 0, 0, net.HasAllDlccResponseIn.GetValueOrDefault() || net.HasAllDlccResponseOut.GetValueOrDefault()))
						continue;

					var message1 = $"Unable to redetailisise {net.UnitAddress} (address 0x{addr:X})";
					logger.Error(message1);
					Alert(message1);

					break;
				}

				return Task.WhenAll(message.Results!.Select(x => CommitDevice(x)));
			});

			// The outer await waits for the dispatcher operation and the inner await for the
			// handler's task. The handler runs only after all commits finish.
			await await dispatcher.InvokeAsync(async () =>
			{
				await Task.Yield();
				await httpHandler.HandleCircAddressConfigurationMessage(message);
			});
		}

		/// <summary>
		/// Throws ArgumentException unless the device is a DaliDevice. Directory creation sits
		/// outside the try, so its failures propagate; write and copy failures are logged and
		/// return (false, null) instead of the folder path.
		/// </summary>
		private async Task<(bool, string?)> CopyDaliDeviceSettings(PropertyEditor.Model.Devices.DaliLine? daliLine, PropertyEditor.Model.DeviceBase? daliDevice, IEnumerable<PropertyEditor.Model.Devices.DaliDevice> devices)
		{
			if (daliDevice is not PropertyEditor.Model.Devices.DaliDevice)
				throw new ArgumentException();

			var j = new JsonDeviceData(daliDevice);
			var path = Path.Combine(CBusController.CCTPath, EditorManager!.ProjectPath!, $"{daliLine!.DirectoryName} {daliLine.Line!.NetworkId}", "DALI_DEVICE_DATA.json");

			Directory.CreateDirectory(Path.GetDirectoryName(path)!);

			try
			{
				await File.WriteAllTextAsync(path, j.ToString());

				foreach (var x in devices)
					x.CopySettingsFrom(Path.Combine(Path.GetDirectoryName(path)!, "dali_device_data", $"{daliDevice.Oid}.config.json"));

				return (true, Path.GetDirectoryName(path));
			}
			catch (Exception e)
			{
				logger.Error(e);
			}

			return (false, null);
		}

		/// <summary>
		/// Shows the ToRemove rows matching the device's short address, then sends the device's Oid
		/// as the removal argument, with an empty add list.
		/// </summary>
		private async Task RemoveReconcileProjectDevice(PropertyEditor.Model.Devices.DaliDevice daliDevice)
		{
			var list = ToRemove!.Where(x => x.ShortAddress == daliDevice.ShortAddress).ToList();

			await asyncDialog!.ShowDialogAsync(list, "Remove Map Confirmation");

			await Line!.CreateMapAsync(Array.Empty<string>(), new[] { daliDevice.Oid });
		}

		/// <summary>
		/// After the dialog, it maps the device and then runs HandleAdds for that single device.
		/// </summary>
		private async Task AddReconcileProjectDevice(PropertyEditor.Model.Devices.DaliDevice daliDevice)
		{
			var list = ToAdd!.Where(x => x.ShortAddress == daliDevice.ShortAddress).ToList();

			await asyncDialog!.ShowDialogAsync(list, "Add Map Confirmation");

			await Line!.CreateMapAsync(new[] { daliDevice.Oid });
			await HandleAdds(Enumerable.Repeat(daliDevice, 1));
		}

		/// <summary>
		/// On failure the rejected object goes to lastValidationFailure and the previous
		/// CachedProjectDevice is kept.
		/// </summary>
		private bool CacheProjectDeviceChange(IxneNor.CBus.Commission.Models.PropertyEditor.DaliProjectDevice daliProjectDevice)
		{
			var o = new CachedProjectDevice();

			if (!o.TryCreate(daliProjectDevice))
			{
				lastValidationFailure = o;
				return false;
			}

			CachedProjectDevice = o;

			return true;
		}

		/// <summary>
		/// Same pattern for settings: CachedProjectSetting changes only when TryCreate succeeds.
		/// </summary>
		private bool TryCacheSetting(IxneNor.CBus.Commission.Models.PropertyEditor.DeviceSetting setting)
		{
			var o = new CachedProjectSetting();

			if (!o.TryCreate(setting))
			{
				lastValidationFailure = o;
				return false;
			}

			CachedProjectSetting = o;

			return true;
		}

		/// <summary>
		/// Throws after DisposeManaged has set the backing command to null.
		/// </summary>
		public ICommand AutoCompleteCommand => autoCompleteCommand ?? throw new InvalidOperationException($"{nameof(autoCompleteCommand)} not yet initialised");

		public ICommand ExpandCommand => expandCommand;
		public ICommand CollapseCommand => collapseCommand;

		/// <summary>
		/// Line is checked only in debug builds. LineStatus becomes ModelView only when folder
		/// clearing ran to completion; faulted or cancelled tasks leave it unchanged.
		/// </summary>
		public void ResetNetwork()
		{
			Debug.Assert(Line != null, "Line != null");

			dispatcher.InvokeAsync(() => EditorManager?.ClearRevitFolders())
				.Task.Unwrap()
				.ContinueWith(_ => Line!.LineStatus = LineStatus.ModelView, TaskContinuationOptions.OnlyOnRanToCompletion);
		}

		#endregion auto address

		#region disposing

		/// <summary>
		/// VerifyAccess throws unless disposal runs on the constructing dispatcher's thread. The
		/// scan poll is disposed first, then every pipeline held in cleanup.
		/// </summary>
		protected override void DisposeManaged()
		{
			dispatcher.VerifyAccess();

			networkScanStatusSubscription.Dispose();
			cleanup.Dispose();

			autoCompleteCommand = null!;

			base.DisposeManaged();
		}

		#endregion
	}
}
