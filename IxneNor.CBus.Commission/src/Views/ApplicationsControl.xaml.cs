/*
 * Connects the applications workspace view to its view model each time the view is activated. It
 * binds the tile list, selection, sort menus, search text and a computed title. Menus, context
 * menus, the Insert and Delete keys and left clicks on the add tile invoke the view model's Add,
 * Edit and Delete commands, while Copy and Paste are WPF routed commands aimed at the tile list.
 * It also answers the shared DisplaySecondaryWindow interaction by opening modal add, edit or
 * paste-conflict dialogs and returning their outcome as the interaction output.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for ApplicationsControl.xaml
    /// </summary>
    public partial class ApplicationsControl : BaseReactiveView<ApplicationsViewModel>
    {
        public ApplicationsControl()
        {
            InitializeComponent();
            // Every binding and subscription made in ViewActivated is passed to d, so it is
            // disposed on deactivation and not duplicated on the next activation.
            this.WhenActivated(ViewActivated);
        }

        /// <summary>
        /// Besides the bindings, the Refresh command is executed whenever the view model's Refresh
        /// instance changes, including when the view model is first set; SelectMany flattens each
        /// execution so one Subscribe drives them all.
        /// </summary>
        public void ViewActivated(Action<IDisposable> d)
        {
            // ApplicationTiles
            d(this.OneWayBind(ViewModel,
                              vm => vm.ApplicationTiles,
                              v => v.TileItemsCollectionContainer.Collection));

            // Two-way binding, so clearing SelectedItem in the empty-space click handler below
            // also clears SelectedApplicationTile in the view model.
            d(this.Bind(ViewModel,
                        vm => vm.SelectedApplicationTile,
                        v => v.TileItemsControl.SelectedItem));

            d(this.OneWayBind(ViewModel,
                              vm => vm.SortParameters.SortItems,
                              v => v.SortMenuItem.ItemsSource));

            // The same sort items feed both the main sort menu and the context menu, so both
            // always show the same choices.
            d(this.OneWayBind(ViewModel,
                              vm => vm.SortParameters.SortItems,
                              v => v.SortApplicationContextMenuItem.ItemsSource));

            // Search
            d(this.Bind(ViewModel,
                        vm => vm.ApplicationSearchText,
                        v => v.SearchTextBox.Text));

            // Title Text
            d(this.WhenAnyValue(v => v.ViewModel.ApplicationCount, v => v.ViewModel.NetworkName,
                                (count, networkname) => FormatTitle(count, networkname))
                  .BindTo(this, v => v.WorkspaceTitle.Text));

            // Refresh
            d(this.WhenAnyValue(x => x.ViewModel.Refresh)
                  .SelectMany(x => x.Execute())
                  .Subscribe());

            // Menus
            d(this.BindCommand(ViewModel,
                               vm => vm.Add,
                               v => v.AddApplicationMenuItem));

            // Edit is bound only to the context menu item, whereas Add and Delete each get a
            // main-menu and a context-menu item.
            d(this.BindCommand(ViewModel,
                               vm => vm.Edit,
                               v => v.EditApplicationContextMenuItem));

            d(this.BindCommand(ViewModel,
                               vm => vm.Delete,
                               v => v.DeleteApplicationMenuItem));

            d(this.BindCommand(ViewModel,
                               vm => vm.Add,
                               v => v.AddApplicationContextMenuItem));

            d(this.BindCommand(ViewModel,
                               vm => vm.Delete,
                               v => v.DeleteApplicationContextMenuItem));

            // Setting CommandTarget to TileItemsControl makes these routed commands start at the
            // tile list rather than at whatever element has keyboard focus, such as the menu.
            CopyApplicationsMenuItem.Command       = ApplicationCommands.Copy;
            CopyApplicationsMenuItem.CommandTarget = TileItemsControl;

            PasteApplicationsMenuItem.Command       = ApplicationCommands.Paste;
            PasteApplicationsMenuItem.CommandTarget = TileItemsControl;
            
            CopyApplicationsContextMenuItem.Command       = ApplicationCommands.Copy;
            CopyApplicationsContextMenuItem.CommandTarget = TileItemsControl;

            PasteApplicationsContextMenuItem.Command       = ApplicationCommands.Paste;
            PasteApplicationsContextMenuItem.CommandTarget = TileItemsControl;

            // The view model's CommandBindings collection is bound one way onto AttachedBehaviour,
            // so replacing the collection in the view model updates what the attached behaviour
            // holds.
            d(this.OneWayBind(ViewModel,
                              vm => vm.CommandBindings,
                              v => v.AttachedBehaviour.CommandBindings));

            // Keydown
            d(TileItemsControl.Events()
                              .KeyDown.Where(k => k.Key == Key.Insert)
                              .Subscribe(k => ViewModel.Add.Execute().Subscribe()));

            // Execute() returns a cold observable, so the inner Subscribe() is what actually runs
            // the command for the key press.
            d(TileItemsControl.Events()
                              .KeyDown.Where(k => k.Key == Key.Delete)
                              .Subscribe(k => ViewModel.Delete.Execute().Subscribe()));

            // Mouse down on Add tile
            d(AddApplicationTile.Events()
                                .PreviewMouseDown.Where(ev => ev.ChangedButton == MouseButton.Left)
                                .Subscribe(ev => ViewModel.Add.Execute().Subscribe()));

            // Empty space left click
            d(TileItemsControl.Events()
                              .PreviewMouseDown.Subscribe(ev =>
                                {
                                    // ContainerFromElement walks up from the clicked element to
                                    // its enclosing ListBoxItem, and gives null when the click
                                    // landed on empty space between or around tiles.
                                    var item = ItemsControl.ContainerFromElement(TileItemsControl,
                                                                                 ev.OriginalSource as DependencyObject) as ListBoxItem;
                                    if (item == null ) {
                                        TileItemsControl.SelectedItem = null;
                                    }
                                }));

            // Registering through d means this view answers DisplaySecondaryWindow requests only
            // while it is active.
            d(Interactions.DisplaySecondaryWindow.RegisterHandler(interaction =>
                HandleDisplaySecondaryWindow(interaction)));

        }

        private string FormatTitle(int count, string networkname)
        {
            // For example, 3 applications on network "Main" gives the localized title text
            // followed by " (3) - Main".
            return $"{Networks.ApplicationsWorkspace_Title} ({count}) - {networkname}";
        }

        /// <summary>
        /// The three window types are checked one after another; a window type matching none of
        /// them leaves the interaction output unset.
        /// </summary>
        private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow()");
            if (interaction == null) {
                Log.Error($"Parameter interaction is null");
                return;
            }

            if (interaction.Input.WindowType == SecondaryWindow.AddApplication) {
                var winApplication = new NewApplicationWindow {
                    ViewModel = new NewApplicationViewModel(null, null, null, ViewModel.NetworkAddress, false),
                    Owner     = Window.GetWindow(this)
                };
                // ShowDialog returns bool?, and only true counts as accepted; false and null both
                // produce an output of false.
                var result = winApplication.ShowDialog();
                if (result == true) {
                    // The output is an object: the entered address as an int when it parses (for
                    // example "12" gives 12), otherwise false, so callers must check the type.
                    if (int.TryParse(winApplication.ViewModel.ApplicationAddress, 
                                     out var parsedValue )) {
                        interaction.SetOutput(parsedValue);
                    } else {
                        Log.Warn("HandleDisplaySecondaryWindow - unable to parse int");
                        interaction.SetOutput(false);
                    }
                } else {
                    interaction.SetOutput(false);
                }
            }

            if (interaction.Input.WindowType == SecondaryWindow.EditApplication) {

                // The dialog edits a new Application copied from the selected tile, with
                // TopLayerCount mapped to GroupCount and BottomLayerCount to LevelCount.
                var tile = ViewModel.SelectedApplicationTile;
                var application = new Models.Application
                                  {
                                      Name = tile.Name, 
                                      Address = tile.Address,
                                      Description = tile.Description,
                                      GroupCount = tile.TopLayerCount,
                                      LevelCount = tile.BottomLayerCount
                                  };
                var winApplication = new EditApplicationWindow {
                    ViewModel = new EditApplicationViewModel(null, null, ViewModel.NetworkAddress, application),
                    Owner     = Window.GetWindow(this)
                };
                var result = winApplication.ShowDialog();
                // Unlike the add case, the raw bool? dialog result is passed back as the output.
                interaction.SetOutput(result);

            }

            if (interaction.Input.WindowType == SecondaryWindow.PasteConflict) {
                // The conflict view model is taken from the first window parameter; when that is
                // null, no dialog opens and no output is set.
                if (interaction.Input.WindowParameters.FirstOrDefault() != null) {
                    var multipleEntryConflict  = interaction.Input.WindowParameters.FirstOrDefault() as MultipleEntryConflictViewModel;
                    var winMultipleEntryConflict = new MultipleEntryConflictWindow {
                        ViewModel = multipleEntryConflict,
                        Owner     = Window.GetWindow(this)
                    };
                    var result = winMultipleEntryConflict.ShowDialog();
                    if (result == true) {
                        // Accepting with an empty FinalEntries list yields false, the same as
                        // cancelling, so the caller only receives a non-empty list.
                        if (winMultipleEntryConflict.ViewModel.FinalEntries.Any()) {
                            interaction.SetOutput(winMultipleEntryConflict.ViewModel.FinalEntries);
                        } else {
                            Log.Warn("HandleDisplaySecondaryWindow - unable to parse output");
                            interaction.SetOutput(false);
                        }
                    } else {
                        interaction.SetOutput(false);
                    }
                }
            }

            Log.Trace("Exited HandleDisplaySecondaryWindow()");
        }
    }
}
