/*
 * Presents the applications of one network, identified by its network address, as a searchable,
 * sortable list of tiles. The network's entry in the network service cache is watched, and each
 * emitted network drives the network name, the application count and, while the view is active,
 * the tile list. The search text and the selected sort option enter that pipeline as observables.
 * Refresh, Add, Edit and Delete are reactive commands. The WPF copy and paste bindings move
 * clipboard data through the Paste command into a PasteHandler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using DynamicData.Aggregation;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Each instance is tied to one network address for its whole life. Services are taken from the
    /// constructor arguments, or from Splat's Locator when an argument is null.
    /// </summary>
    public class ApplicationsViewModel : BaseViewModel
    {
        /// <summary>
        /// Filled from the watched network's TagName. Until the network first emits, NetworkName
        /// returns the helper's default value.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> networknamepropertyhelper;
        /// <summary>
        /// Counts the network's applications other than address 255. It switches to the new cache
        /// whenever the watched network entry emits again.
        /// </summary>
        private readonly ObservableAsPropertyHelper<int> applicationcountpropertyhelper;

        private readonly INetworkService networkservice;
        private readonly IProjectService projectservice;
        private readonly IDialogService dialogservice;
        private readonly ISchedulerService schedulerservice;


        /// <summary>
        /// Set once in the constructor. It is the key for every cache lookup and service call in
        /// this class.
        /// </summary>
        private int networkaddress;
        /// <summary>
        /// Backing field for SelectedApplicationTile. Copy, Edit and Delete all read the current
        /// selection.
        /// </summary>
        private ApplicationTileViewModel? selectedapplicationtile;
        /// <summary>
        /// Backing field for ApplicationSearchText. Each change is throttled and turned into a
        /// filter predicate by BuildFilter.
        /// </summary>
        private string? applicationSearchText;


        /// <summary>
        /// Filled in the constructor with the copy and paste bindings, so the view can attach them.
        /// </summary>
        public ObservableCollection<CommandBinding> CommandBindings { get; } = new();

        /// <summary>
        /// Order matters here: SortParameters must be created and given a selected item before the
        /// sort observable is built, because that observable dereferences SelectedItem without a
        /// null check.
        /// </summary>
        public ApplicationsViewModel(int networkaddress, INetworkService? networksvc = null, IProjectService? projectsvc = null, IDialogService? dialogsvc = null, ISchedulerService? schedulersvc = null)
        {
            networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            projectservice = projectsvc ?? Locator.Current.GetService<IProjectService>();
            dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>();
            schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();

            this.networkaddress = networkaddress;
            // The handler is given the same resolved services as this view model.
            PasteHandler = new PasteHandler(projectservice, networkservice, dialogservice, schedulerservice);

            // Watch emits whenever the cache entry for this address changes, and Select takes its
            // current value. The name, count and tile pipelines each start from this observable.
            var networkobservable = networkservice.ObservableNetworksCache
                                                  .Watch(networkaddress)
                                                  .Select(x => x.Current);


            // Created before activation so the Bind in WhenActivated has a target and the view can
            // bind to the collection straight away.
            ApplicationTiles = new ObservableCollectionExtended<ApplicationTileViewModel>();

            //..Setup observable to create the network name
            networknamepropertyhelper = networkobservable.Select(n => n.TagName)
                                                    .ToProperty(this, x => x.NetworkName);

            //..Setup observable to create the application count
            applicationcountpropertyhelper = networkobservable.Select(x => x.ObservableApplicationsCache.Connect())
                                                              .Switch()
                                                              .Filter(app => app.Address != 255)
                                                              .Count()
                                                              .ToProperty(this, x => x.ApplicationCount);

            // Add Command Bindings
            var copy = new CommandBinding(ApplicationCommands.Copy, ExecuteCopy, CanCopy);
            // Unlike copy, paste is registered without a can-execute handler.
            var paste = new CommandBinding(ApplicationCommands.Paste, ExtractClipboardExecutePaste);
            
            CommandBindings.AddRange(new[]{ copy, paste });

            // Must exist before ConfigureSortParameters adds the sort options to it.
            SortParameters = new SortParameterData<ApplicationTileViewModel>();

            ConfigureSortParameters();

            // The filter waits for 250 ms without a change in ApplicationSearchText before it
            // emits. If "lig" is typed quickly, only one predicate is built, for "lig", once
            // typing pauses.
            var filter = this.WhenValueChanged(x => x.ApplicationSearchText)
                             .Throttle(TimeSpan.FromMilliseconds(250), schedulerservice.Dispatcher)
                             .Select(BuildFilter);

            // Emits the comparer of each newly selected sort option, which makes Sort reorder the
            // tiles. It starts with the default chosen in ConfigureSortParameters.
            var sort = this.WhenAnyValue(x => x.SortParameters.SelectedItem)
                           .Select(o => o!.Comparer);

            // The tile pipeline is subscribed only while the view is active and is disposed on
            // deactivation. Address 255 is dropped here just as in the count, so ApplicationCount
            // equals the number of tiles when no search is applied. The search filter runs before
            // Transform, so tiles are built only for matching applications. With resetThreshold
            // 100, a change set of more than 100 items re-sorts the whole list instead of moving
            // items one at a time. Changes are moved onto the dispatcher before Bind because
            // ApplicationTiles is bound to the UI. A refresh updates a cached application in place:
            // AutoRefresh passes its property changes on, and Transform rebuilds its tile.
            this.WhenActivated((Action<IDisposable> disposables) =>
            {
                //..Create observable to Sort, Filter and bind to the viewmodel
                disposables(networkobservable.Select(x => x.ObservableApplicationsCache.Connect())
                                 .Switch()
                                 .Filter(app => app.Address != 255)
                                 .AutoRefresh()
                                 .Filter(filter)
                                 .Transform(app => CreateTile(app), transformOnRefresh: true)
                                 .Sort(sort, resetThreshold: 100)
                                 .ObserveOn(schedulerservice.Dispatcher)
                                 .Bind(ApplicationTiles)
                                 .Subscribe());
            });


            // Edit is enabled only while a tile is selected whose address is not a key in the
            // restricted-names table.
            var hasSelectedApplication = this.WhenAnyValue(x => x.SelectedApplicationTile)
                                             .Select(v => v != null && CanEdit(v.Address));

            // Delete is enabled only while a tile is selected whose address is not in the
            // non-deletable set.
            var hasSelectedUserApplication = this.WhenAnyValue(x => x.SelectedApplicationTile)
                                                 .Select(v =>  v != null && CanDelete(v.Address));

            // Refresh, Add and Paste have no can-execute observable, so they are always enabled.
            Refresh = ReactiveCommand.CreateFromTask(ExecuteRefreshAsync);
            Add = ReactiveCommand.CreateFromTask(ExecuteAddAsync);
            Edit = ReactiveCommand.CreateFromTask(ExecuteEditAsync,hasSelectedApplication);
            Paste = ReactiveCommand.CreateFromTask<CommissionPaste>(ExecutePasteAsync);
            Delete = ReactiveCommand.CreateFromTask(ExecuteDeleteAsync, hasSelectedUserApplication);
        }

        public int NetworkAddress => networkaddress;

        public string? NetworkName => networknamepropertyhelper.Value;

        public int ApplicationCount => applicationcountpropertyhelper.Value;

        public IObservableCollection<ApplicationTileViewModel> ApplicationTiles { get; }

        public ApplicationTileViewModel? SelectedApplicationTile
        {
            get => selectedapplicationtile;
            // Raises a change notification only when the value differs. That re-evaluates the Edit
            // and Delete can-execute observables.
            set => this.RaiseAndSetIfChanged(ref selectedapplicationtile, value);
        }

        public SortParameterData<ApplicationTileViewModel> SortParameters { get; }



        public string? ApplicationSearchText
        {
            get => applicationSearchText;
            set
            {
                this.RaiseAndSetIfChanged(ref applicationSearchText, value);
            }
        }


        #region Commands
        /// <summary>
        /// ExecutePasteAsync reads this property at each paste, so a handler assigned after
        /// construction is the one that gets used.
        /// </summary>
        internal PasteHandler PasteHandler { get; set; }


        public ReactiveCommand<Unit,Unit> Refresh { get; }
        /// <summary>
        /// Reads the network from the cache at the moment the command runs, then asks the network
        /// service to reload its applications. A missing network is logged at info level. Any
        /// exception is logged and not rethrown, so the command completes normally.
        /// </summary>
        private async Task ExecuteRefreshAsync()
        {
            Log.Trace($"Entered {nameof(ExecuteRefreshAsync)}");

            try
            {
                var optionalnetwork = networkservice.ObservableNetworksCache.Lookup(networkaddress);

                // The branch runs only when the lookup's Value is a Network instance.
                if (optionalnetwork.Value is Network network)
                {
                    await networkservice.LoadApplicationsForNetworkAsync(network);
                }
                else
                {
                    Log.Info($"Network not found for address {networkaddress}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExecuteRefreshAsync)}");
            }
        }


        public ReactiveCommand<Unit,Unit> Add { get; }
        /// <summary>
        /// Opens the add window only when the network service reports at least one free application
        /// address. Otherwise an error dialog is shown and no window opens.
        /// </summary>
        private async Task ExecuteAddAsync()
        {
            Log.Trace("Entered ExecuteAddAsync");

            var availableaddresses = networkservice.GetAvailableApplicationAddresses(networkaddress);

            if (availableaddresses.Count() > 0)
            {
                // ShowDialog Add Application to this network 
                var propertyeditorargs = new SecondaryWindowArgs(SecondaryWindow.AddApplication);

                // The interaction's handler returns the window's result. Only an int result is
                // treated as the address of the added application.
                var argsResult = await Interactions.DisplaySecondaryWindow.Handle(propertyeditorargs);

                if (argsResult is int address)
                {
                    // FirstOrDefault returns null if no tile has that address, for example when
                    // the current search hides it. In that case the selection is cleared.
                    SelectedApplicationTile = ApplicationTiles.FirstOrDefault(t => t.Address == address);
                }
            }
            else
            {
                await dialogservice.ShowErrorDialogAsync(Networks.Error_NoAvailableApplicationAddressesCaption, Networks.Error_NoAvailableApplicationAddresses);
            }

            Log.Trace("Exited ExecuteAddAsync");
        }


        public ReactiveCommand<Unit,Unit> Edit { get; }
        /// <summary>
        /// Opens the edit window through the same secondary-window interaction that Add uses.
        /// </summary>
        private async Task ExecuteEditAsync()
        {
            var args = new SecondaryWindowArgs(SecondaryWindow.EditApplication);
            
            var argsResult = await Interactions.DisplaySecondaryWindow.Handle(args);
        }


        /// <summary>
        /// Copies only the selected application. The null-forgiving access depends on CanCopy
        /// having enabled the command only while a tile is selected.
        /// </summary>
        private void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace("Entered ExecuteCopy");

            var addresses = new[]{ SelectedApplicationTile!.Address };

            networkservice.CopyApplicationsToClipboard(networkaddress, addresses);

            Log.Trace("Exited ExecuteCopy");
        }
        /// <summary>
        /// Marking the event handled stops the can-execute query from routing further up the
        /// element tree.
        /// </summary>
        private void CanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedApplicationTile != null;
            e.Handled = true;
        }


        /// <summary>
        /// Does nothing when the clipboard holds no copy data. Otherwise it wraps the data and runs
        /// the Paste command. The Subscribe is needed because the observable returned by
        /// ReactiveCommand.Execute does nothing until it is subscribed.
        /// </summary>
        private void ExtractClipboardExecutePaste(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Trace("Entered ExtractClipboardExecutePaste");

            var copyresult = networkservice.GetCopyDataFromClipboard();

            if (copyresult == null)
                return;

            Paste.Execute(new CommissionPaste(copyresult)).Subscribe();

            Log.Trace("Exited ExtractClipboardExecutePaste");
        }
        public ReactiveCommand<CommissionPaste,Unit> Paste { get; set; }
        /// <summary>
        /// Only the Application paste node type has a case, so any other type returns without
        /// action. Failures are reported through dialogs and are not rethrown.
        /// </summary>
        private async Task ExecutePasteAsync(CommissionPaste data)
        {
            Log.Trace("Entered ExecutePasteAsync");

            try
            {
                switch (data.PasteNodeType)
                {
                    case CommissionPasteNodeType.Application:
                        // Hands the target network address, the range 0..254 and the pasted data
                        // to PasteHandler.
                        await PasteHandler.PasteApplicationsAsync(networkaddress, 0..254, data);
                        break;
                }
            }
            catch (CGate.CommandApi.CommandException exCommand)
            {
                //..Check to see if the error is due to a project file issue
                if (Language.CGate.Error_Project_Load == exCommand.Message)
                {
                    // A command error whose message is the project-load error names the project
                    // here. Other command errors are logged and end in the generic error dialog.
                    Log.Error($"Project Load failed. Server response: {exCommand.ServerCode} {exCommand.ServerMessage}");
                    await dialogservice.ShowErrorDialogAsync(Networks.Application_PasteApplication, Language.CGate.Error_Project_Load + " \"" + data.CBusCopyData.Project.Name + "\"");
                }
                else
                {
                    Log.Error($"Paste failed. Server response: {exCommand.ServerCode} {exCommand.ServerMessage}");
                    await dialogservice.ShowErrorDialogAsync(Networks.Application_PasteApplication, "Failed to complete operation");
                }
            }
            catch
            {
                // Exceptions that are not command exceptions end in the same generic dialog,
                // without a log entry here.
                await dialogservice.ShowErrorDialogAsync(Networks.Application_PasteApplication, "Failed to complete operation");
            }
            finally
            {
                Log.Trace("Exited ExecutePasteAsync");
            }
        }


        public ReactiveCommand<Unit,Unit> Delete { get; }
        /// <summary>
        /// The selection is copied to a local before the confirmation is awaited, so the
        /// application deleted is the one that was selected when the command started. The
        /// deletability check is repeated at execution time.
        /// </summary>
        private async Task ExecuteDeleteAsync()
        {
            Log.Trace("Entered ExecuteDeleteAsync");

            var tile = SelectedApplicationTile;

            if (tile != null && CanDelete(tile.Address) )
            {
                var result = await dialogservice.ShowConfirmationDialogAsync(Networks.Confirmation_DeleteApplicationCaption, Networks.Confirmation_DeleteApplicationMessage, DialogButton.OKCancel);

                // The confirmation shows Yes and No; any result other than Yes leaves the
                // application in place.
                if (result.Reason == DialogReason.Yes)
                {
                    try
                    {
                        // A failed delete is logged and reported in an error dialog. The command
                        // itself does not fault.
                        await networkservice.DeleteApplicationAsync(networkaddress, tile.Address);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Unable to Delete Application");
                        await dialogservice.ShowErrorDialogAsync(Networks.Confirmation_DeleteApplicationCaption, Language.PropertyEditor.OperationFailed);
                    }
                }
            }

            Log.Trace("Exited ExecuteDeleteAsync");
        }


        #endregion


        //..Create a new viewmodel to bind to individual application
        private ApplicationTileViewModel CreateTile(Application application)
        {
            // The tile type and layer counts depend on the address. Address 192 or 205 gives
            // ThreeLayerControl with the application's top and bottom layer counts. Address 202 or
            // 203 gives ThreeLayerControl with GroupCount and LevelCount. Address 56 and every
            // other address give LightingLike with GroupCount and LevelCount.
            var tile = new ApplicationTileViewModel
                       {
                           Address = application.Address,
                           Name = application.Name,
                           Description = application.Description,
                           Type = application.Address switch
                                                {
                                                    56 => TileType.LightingLike,
                                                    192 => TileType.ThreeLayerControl,
                                                    202 => TileType.ThreeLayerControl,
                                                    203 => TileType.ThreeLayerControl,
                                                    205 => TileType.ThreeLayerControl,
                                                    _ => TileType.LightingLike
                                                },
                           TopLayerCount = application.Address switch
                                                   {
                                                       192 => application.TopLayerCount,
                                                       205 => application.TopLayerCount,
                                                       _ => application.GroupCount
                                                   },
                           BottomLayerCount = application.Address switch
                                                      {
                                                          192 => application.BottomLayerCount,
                                                          205 => application.BottomLayerCount,
                                                          _ => application.LevelCount
                                                      }
                       };

            return tile;
        }


        #region Helper Methods

        /// <summary>
        /// True unless the address is in the non-deletable set. It gates both the Delete command
        /// and the check inside ExecuteDeleteAsync.
        /// </summary>
        private bool CanDelete(int address) => !CBusConstants.APPLICATIONS_NONDELETABLES.Contains(address);

        /// <summary>
        /// True unless the address is a key of the restricted-names table.
        /// </summary>
        private bool CanEdit(int address) => !CBusConstants.APPLICATIONS_AND_RESTRICTED_NAMES.ContainsKey(address);

        /// <summary>
        /// Adds four options: address ascending, address descending, name ascending and name
        /// descending. The order of the Add calls is their order in SortItems. The first option,
        /// address ascending, becomes the default selection that the sort observable starts from.
        /// </summary>
        private void ConfigureSortParameters()
        {
            SortParameters.Add(new SortContainer<ApplicationTileViewModel>(SortParameters, Networks.Sort_AddressAscending, SortExpressionComparer<ApplicationTileViewModel>.Ascending(m => m.Address)));
            SortParameters.Add(new SortContainer<ApplicationTileViewModel>(SortParameters, Networks.Sort_AddressDescending, SortExpressionComparer<ApplicationTileViewModel>.Descending(m => m.Address)));

            SortParameters.Add(new SortContainer<ApplicationTileViewModel>(SortParameters, Networks.Sort_NameAscending, SortExpressionComparer<ApplicationTileViewModel>.Ascending(m => m.Name)));
            SortParameters.Add(new SortContainer<ApplicationTileViewModel>(SortParameters, Networks.Sort_NameDescending, SortExpressionComparer<ApplicationTileViewModel>.Descending(m => m.Name)));

            SortParameters.SelectedItem = SortParameters.SortItems.FirstOrDefault();
        }

        
        /// <summary>
        /// A null, empty or whitespace-only search matches every application. Any other text
        /// matches case-insensitively as a substring of the name, the description or the decimal
        /// address. For example, "12" matches addresses 12, 120 and 212. The text is not trimmed,
        /// so " 5" does not match address 56.
        /// </summary>
        private static Func<Application, bool> BuildFilter(string? searchfor)
        {
            if (string.IsNullOrWhiteSpace(searchfor) )
                return p => true;

            return p => (!string.IsNullOrEmpty(p.Name) && p.Name.Contains(searchfor, StringComparison.OrdinalIgnoreCase)) ||
                        (!string.IsNullOrEmpty(p.Description) && p.Description.Contains(searchfor, StringComparison.OrdinalIgnoreCase)) ||
                        p.Address.ToString().Contains(searchfor, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }



    /// <summary>
    /// Plain data for one tile, filled once by CreateTile. Its properties raise no change
    /// notifications, so an updated application reaches the view only through the tile that
    /// Transform rebuilds on refresh.
    /// </summary>
    public class ApplicationTileViewModel : BaseViewModel
    {
        public TileType Type { get; set; }
        public int Address { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// For addresses 192 and 205, this holds the application's top layer count. For every other
        /// address it holds the group count.
        /// </summary>
        public int TopLayerCount { get; set; }
        /// <summary>
        /// For addresses 192 and 205, this holds the application's bottom layer count. For every
        /// other address it holds the level count.
        /// </summary>
        public int BottomLayerCount { get; set; }
    }
}
