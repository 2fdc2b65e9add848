using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DynamicData.Binding;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.Views
{
    public partial class ObservableLevelPropertyEditorCustomControl : BaseReactiveCompositePropertyView<BaseLevelVM, ValidatableDevice>
    {
        public ObservableLevelPropertyEditorCustomControl()
        {
            Log.Trace($"Entered {nameof(ObservableLevelPropertyEditorCustomControl)}");

            InitializeComponent();

            // ViewActivated runs on every activation, and everything added to d is disposed on
            // deactivation.
            this.WhenActivated(ViewActivated);

            Log.Trace($"Exited {nameof(ObservableLevelPropertyEditorCustomControl)}");
        }

        protected void ViewActivated(CompositeDisposable d)
        {
            Log.Trace($"Entered {nameof(ViewActivated)}");

            base.ViewActivated(d);

            // Without a view model no commands or bindings are created for this activation.
            if (ViewModel == null)
            {
                Log.Fatal($"{nameof(ObservableLevelPropertyEditorCustomControl)} null {nameof(ViewModel)}");
                return;
            }

            // The scheduler's dispatcher is the target of every ObserveOn below.
            var (networkService, dialogService, scheduler) = ViewModel.LevelControlHandlerServices;
            var controlHandler = new ObservableLevelPropertyEditorControlHandler(networkService, dialogService);

            var dispatcher = scheduler.Dispatcher;

            // ??= keeps any command already set on the view model; only missing ones are created
            // here.
            ViewModel.ValidateLevelName ??=
                ReactiveCommand.Create<string, bool>(levelName =>
                {
                    // Reports invalid once the handler is cleared on deactivation.
                    return controlHandler?.ValidateLevelName(ViewModel.NetworkAddress, ViewModel.ApplicationAddress, ViewModel.GroupAddress, levelName) ?? false;
                }).DisposeWith(d);

            ViewModel.AddNewLevelFromName ??=
                ReactiveCommand.CreateFromTask<string, Unit>(
                async leveName =>
                {
                    var address = await controlHandler.ExecuteAdd(ViewModel.NetworkAddress, ViewModel.ApplicationAddress, ViewModel.GroupAddress, leveName);

                    if (address != null)
                    {
                        // A new address moves the selection through the SelectedValue binding.
                        if (address != ViewModel.SelectedLevelAddress)
                        {
                            Log.Trace($"{nameof(ViewModel.AddNewLevelFromName)} created {address.Value}");

                            //// because the levels is retrieved in a stream on the databaase
                            //// we can not be sure if the level is in the combo box
                            ViewModel.SelectedLevelAddress = address.Value;
                        }
                        else // because the address is the same, we need to update the name
                        {
                            // If the level has not reached LevelItemsSource yet, name is null and
                            // the text is cleared.
                            var newLevel = ViewModel.LevelItemsSource.FirstOrDefault(x => x.Address.Equals(ViewModel.SelectedLevelAddress));
                            var name = newLevel?.Name;

                            LevelComboBox.Text = name;
                        }
                    }

                    return Unit.Default;
                }
                ).DisposeWith(d);

            ViewModel.AddNewLevelDialog ??=
                    ReactiveCommand.Create<Unit, Unit>(a =>
                    {
                        Window parent = Window.GetWindow(this);

                        var address = controlHandler.ExecuteShowAddDialog(parent, ViewModel.NetworkAddress, ViewModel.ApplicationAddress, ViewModel.GroupAddress);

                        if (address != null)
                        {
                            if (address != ViewModel.SelectedLevelAddress)
                            {
                                Log.Trace($"{nameof(ViewModel.AddNewLevelDialog)} created {address.Value}");

                                //// because the levels is retrieved in a stream on the databaase
                                //// we can not be sure if the level is in the combo box
                                ViewModel.SelectedLevelAddress = address.Value;
                            }
                            else // because the address is the same, we need to update the name
                            {
                                var newLevel = ViewModel.LevelItemsSource.FirstOrDefault(x => x.Address.Equals(ViewModel.SelectedLevelAddress));
                                var name = newLevel?.Name;

                                LevelComboBox.Text = name;
                            }
                        }

                        return Unit.Default;
                    }
                    ).DisposeWith(d);

            // Keeps the edit command disabled while no item is selected.
            var isSelectedValueSource = this
                            .WhenAnyValue(x => x.LevelComboBox.SelectedItem)
                            .Select(x => x != null);

            ViewModel.EditLevelFromAddressDialog ??=
                    ReactiveCommand.Create<int, Unit>(leveAddressToEdit =>
                    {
                        Window parent = Window.GetWindow(this);

                        var returned = controlHandler.ExecuteShowEditDialog(parent, ViewModel.NetworkAddress, ViewModel.ApplicationAddress, ViewModel.GroupAddress, leveAddressToEdit);

                        if (returned)
                        {
                            Log.Trace($"{nameof(ViewModel.EditLevelFromAddressDialog)} edited {leveAddressToEdit}");

                            //// since the same level was edited we need to trigger an update
                            ViewModel.SelectedLevelAddress = leveAddressToEdit;
                        }

                        return Unit.Default;
                    }
                    , isSelectedValueSource
                    ).DisposeWith(d);

            // Runs on deactivation. Nulling the commands lets the next activation's ??= build new
            // ones around a new handler; without it they would keep the old handler.
            Disposable.Create(() =>
            {
                controlHandler = null;

                var viewModel = ViewModel;
                if (viewModel != null)
                {
                    viewModel.ValidateLevelName = null;
                    viewModel.AddNewLevelFromName = null;
                    viewModel.AddNewLevelDialog = null;
                    viewModel.EditLevelFromAddressDialog = null;
                }
            }).DisposeWith(d);

            // Starts false, so on activation text search is off and the box is editable until the
            // drop-down first opens.
            var dropDownVisible = new BehaviorSubject<bool>(false).DisposeWith(d);

            LevelComboBox.Events().DropDownOpened
                                 .Subscribe(a => dropDownVisible.OnNext(true))
                                 .DisposeWith(d);

            LevelComboBox.Events().DropDownClosed
                                 .Subscribe(a => dropDownVisible.OnNext(false))
                                 .DisposeWith(d);

            //  NOTE:     we bind to and observe a dropDownVisible flag 
            //            to move the updates off the UI thread, preventing UI glitches or delay
            //            the displayed value will always be correct, even if the combobox is not drawn yet
            dropDownVisible.ObserveOn(dispatcher)                                   // Move off of the Event to avoid UI freeze when we interact with the Selector
                .BindTo(this, x => x.LevelComboBox.IsTextSearchEnabled)             // Determines whether incrememental search is used to search through items
                .DisposeWith(d);

            dropDownVisible.Select(x => !x)                                         // Move off of the Event to avoid UI freeze when we interact with the Selector
                .ObserveOn(dispatcher)
                .Do(x =>                                                            // The combobox does remember focus for itself, when it loses it for some reason, we need to manually set it
                {
                    // False means the drop-down is open, so the text is left alone and only
                    // IsEditable is set.
                    if (!x)
                        return;

                    if (this.LevelComboBox.SelectedItem is not null && this.LevelComboBox.SelectedItem is Level) // When the content of combobox was loaded, we can continue
                    {
                        var comboSelectedValue = (Level)this.LevelComboBox.SelectedItem;

                        // Skips a redundant Text write, which would otherwise feed the debounced
                        // validation below.
                        if (LevelComboBox.Text == comboSelectedValue.Name)
                            return;

                        LevelComboBox.Text = comboSelectedValue.Name;
                    }
                })
                .BindTo(this, x => x.LevelComboBox.IsEditable)                            // Determines whether content can be changed or just selected
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.EditLevelFromAddressDialog, v => v.EditButton, vm => vm.SelectedLevelAddress)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.AddNewLevelDialog, v => v.AddButton)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.EditButtonIsEnabled, v => v.EditButton.IsEnabled)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.EditButtonIsVisible, v => v.EditButton.Visibility)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.AddButtonIsVisible, v => v.AddButton.Visibility)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.LevelItemsSource, v => v.LevelComboBox.ItemsSource)
                .DisposeWith(d);

            // Only selections that add an item update SelectedLevelAddress, so a cleared selection
            // during an ItemsSource refresh does not overwrite the view model.
            var selector = LevelComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0);
            this.Bind(ViewModel, vm => vm.SelectedLevelAddress, v => v.LevelComboBox.SelectedValue, selector)
                .DisposeWith(d);

            //// NOTE SelectedValue does not update when the combobox is not in view, but the levels are loaded in the ViewModel
            //// Force the SelectedValue out of sync once again
            //// we can only get all items on the starup of the dropdown
            ViewModel.LevelItemsSource.ObserveCollectionChanges()
                .ObserveOn(dispatcher)
                .Subscribe(a =>
                {
                    // Each change to the list re-applies the view model's address, so the
                    // selection appears once the level arrives. This observes the list instance
                    // present at activation.
                    this.LevelComboBox.SelectedValue = ViewModel.SelectedLevelAddress;
                }).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ToolTip, v => v.LevelComboBox.ToolTip)
                .DisposeWith(d);

            // Any selection change resets the red border and error tooltip.
            LevelComboBox.Events().SelectionChanged
                .Subscribe(
                    a =>
                    {
                        // NOTE added because the combo box is not always in view
                        // but the selected value has updated
                        controlHandler?.ClearValidityStatus();
                    })
                .DisposeWith(d);

            LevelComboBox.Events()
                .PreviewKeyDown.Where(e =>
                {
                    // Enter only triggers validation in editable mode with non-blank text, and
                    // only when adding is allowed.
                    if (LevelComboBox.IsEditable && e.Key == Key.Enter)
                    {
                        if (e.Source is ComboBox cb)
                        {
                            if (cb.Text.Length > 0 && !string.IsNullOrWhiteSpace(cb.Text))
                            {
                                return ViewModel.AddButtonIsVisible;
                            }
                        }
                    }

                    return false;
                })
                .Subscribe(e =>
                {
                    var selectedItem = (e.Source as ComboBox).SelectedItem as Level;
                    var text = (e.Source as ComboBox).Text;

                    // because there might be a total match with eg "Level 2" and "Level 2"
                    // we need to check the selectedValue, and not only the text if the user want to do an "update"
                    // because the user might have clicked inside the textbox after selecting a value

                    if (selectedItem != null && selectedItem.Name.Equals(text))
                    {
                        controlHandler.ClearValidityStatus();
                    }
                    else
                    {
                        // Validated synchronously so Handled is set while the key event is still being routed.
                        var isValid = controlHandler?.ValidateLevelName(ViewModel.NetworkAddress, ViewModel.ApplicationAddress, ViewModel.GroupAddress, text) ?? false;
                        if (!isValid)
                        {
                            // Marks the Enter key as handled when the name is invalid; a valid
                            // name leaves it unhandled.
                            e.Handled = true;
                        }
                    }
                })
                .DisposeWith(d);

            LevelComboBox.Events().PreviewLostKeyboardFocus.Where(e =>
                    {
                        // With the drop-down closed, add fires when the text differs from the
                        // selected level's name (selected "Level 2", text "Hall" sends "Hall"), or
                        // when nothing is selected and the text is non-empty.
                        var result = !LevelComboBox.IsTextSearchEnabled &&
                        (!(((ComboBox)e.Source).SelectedItem is null || ((Level)((ComboBox)e.Source).SelectedItem).Name.Equals(((ComboBox)e.Source).Text)) ||
                          ((ComboBox)e.Source).SelectedItem is null && !string.IsNullOrEmpty(((ComboBox)e.Source).Text));

                        return result;
                    })
                .Select(e => ((ComboBox)e.Source).Text)
                .InvokeCommand(ViewModel.AddNewLevelFromName).DisposeWith(d);

            // Re-validates on a text, application or group change. Throttle emits only after 200
            // ms of quiet, so typing "Hall" quickly validates once. It emits off the UI thread,
            // hence ObserveOn before touching the combo box.
            this.WhenAnyValue(x => x.LevelComboBox.Text,
                                       x => x.ViewModel.ApplicationAddress,
                                       x => x.ViewModel.GroupAddress,
                                       (leveltext, appadd, grpadd) => leveltext)
                .Throttle(TimeSpan.FromMilliseconds(200))   // debounce textbox
                .ObserveOn(dispatcher)
                .Subscribe(async levelname =>  //// triggered when groups are changed
                {
                    var validateLevelName = ViewModel?.ValidateLevelName;

                    if (LevelComboBox.SelectedItem is Level selectedValue)
                    {
                        // Text equal to the selected level's name, or an invalid group, resets the
                        // status instead of validating.
                        if (IsDefaultOrPreSelection(levelname) || !controlHandler.IsValidGroup(ViewModel.GroupAddress))
                        {
                            controlHandler.ClearValidityStatus();
                            return;
                        }
                        else
                        {
                            if(validateLevelName != null)
                            {
                                _ = await validateLevelName.Execute(levelname);
                            }
                        }
                    }
                    else
                    {
                        // With no item selected, any text is validated as a new name unless the
                        // group is invalid.
                        if (validateLevelName != null)
                        {
                            if (!controlHandler.IsValidGroup(ViewModel.GroupAddress))
                            {
                                controlHandler.ClearValidityStatus();
                            }
                            else
                            {
                                _ = await validateLevelName.Execute(levelname);
                            }
                        }
                    }
                }).DisposeWith(d);

            controlHandler.WhenAnyValue(x => x.IsValid)
                .ObserveOn(dispatcher)
                .Subscribe(isValid =>
                {
                    // The border is transparent while valid and red otherwise.
                    this.LevelComboBox.BorderBrush = isValid ? Brushes.Transparent : Brushes.Red;
                }).DisposeWith(d);

            controlHandler.WhenAnyValue(x => x.ErrorDescription)
                .ObserveOn(dispatcher)
                .Subscribe(desc =>
                {
                    // A new tooltip is built on each change; its background follows the
                    // SEErrorBrush resource.
                    var tooltip = new ToolTip
                    {
                        Content = controlHandler.ErrorDescription
                    };
                    tooltip.SetResourceReference(Control.BackgroundProperty, "SEErrorBrush");

                    // A null or empty description removes the error tooltip rather than showing an
                    // empty one.
                    this.LevelComboBox.ToolTip = string.IsNullOrEmpty(controlHandler.ErrorDescription) ? null : tooltip;
                }).DisposeWith(d);

            Log.Trace($"Exited {nameof(ViewActivated)}");
        }

        /// <summary>
        /// True when the text matches the selected level's name. SelectedItem must be null or a
        /// Level; the caller checks for a Level first.
        /// </summary>
        private bool IsDefaultOrPreSelection(string dropDownText)
        {
            return dropDownText == ((Level)LevelComboBox.SelectedItem)?.Name;
        }
    }
}
