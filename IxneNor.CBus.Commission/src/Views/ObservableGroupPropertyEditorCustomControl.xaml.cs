/*
 * Wires a WPF group picker (an editable combo box with Add and Edit buttons) to a BaseGroupVM each
 * time the view is activated, and undoes that wiring on deactivation. A control handler built from
 * the view model's services validates names and adds or edits groups, and the view exposes it
 * through reactive commands stored on the view model. Typed text goes through throttled validation
 * into the handler, whose IsValid and ErrorDescription drive a red border and an error tooltip.
 * Enter and focus loss decide whether typed text is only checked or sent off as a new group name.
 * Opening the drop-down switches the box from editable to text-search mode.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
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

namespace IxneNor.CBus.Commission.Views;

public partial class ObservableGroupPropertyEditorCustomControl
    : BaseReactiveCompositePropertyView<BaseGroupVM, ValidatableDevice>
{
    /// <summary>
    /// Defers all bindings to ViewActivated, which runs on every activation with a fresh
    /// CompositeDisposable that is disposed on deactivation.
    /// </summary>
    public ObservableGroupPropertyEditorCustomControl() {
        Log.Trace($"Entered {nameof(ObservableGroupPropertyEditorCustomControl)}");
        InitializeComponent();
        this.WhenActivated(ViewActivated);
        Log.Trace($"Exited {nameof(ObservableGroupPropertyEditorCustomControl)}");
    }

    public void ViewActivated(CompositeDisposable d) {
        Log.Trace($"Entered {nameof(ViewActivated)}");

        // The base bindings are set up first, before the null check, so they exist even when this
        // view's own wiring is skipped.
        base.ViewActivated(d);

        // Without a view model there is nothing to bind, so no commands or subscriptions are
        // created for this activation.
        if (ViewModel is null) {
            Log.Fatal($"{nameof(ObservableGroupPropertyEditorCustomControl)} null ViewModel");
            return;
        }

        (var networkService, var dialogService, var schedulerService) = ViewModel!.GroupControlHandlerServices;
        // A new handler is built on each activation and captured by every closure below, so its
        // validity state belongs to this activation only.
        var controlHandler = new ObservableGroupPropertyEditorControlHandler(networkService, dialogService);

        var mainScheduler = schedulerService.Dispatcher;

        #region Reactive Commands

        // The commands are assigned only when unset (??=). The disposable at the end of the region
        // clears them, so the next activation creates them again around the new handler.
        ViewModel!.ValidateGroupName ??= ReactiveCommand.Create
          <string, bool>(groupName =>
                              controlHandler?.ValidateGroupName(
                                  ViewModel.NetworkAddress,
                                  ViewModel.ApplicationAddress,
                                  groupName) ?? false).DisposeWith(d);

        // Awaits the handler's add for the typed name. An empty result leaves the selection and
        // text as they are.
        ViewModel!.AddNewGroupFromName ??= ReactiveCommand.CreateFromTask
            <string, System.Reactive.Unit>(async groupName =>
                                        {
                                            var result = await controlHandler.ExecuteAdd(
                                                ViewModel.NetworkAddress,
                                                ViewModel.ApplicationAddress,
                                                groupName);
                                            if (result.HasValue) {
                                                // A new address becomes the selection. If the add
                                                // returned the address already selected,
                                                // re-assigning it would not move the selection, so
                                                // the box text is reset to that group's name
                                                // instead. The text is null if no item has that
                                                // address.
                                                if (result.Value != ViewModel.SelectedGroupAddress) {
                                                    Log.Trace($"{nameof(ViewModel.AddNewGroupFromName)} created {result.Value}");
                                                    ViewModel.SelectedGroupAddress = result.Value;
                                                }
                                                else {
                                                    var match = ViewModel.GroupItemsSource.FirstOrDefault(
                                                                    x => x.Address.Equals(
                                                                        ViewModel.SelectedGroupAddress))
                                                              ?.Name;
                                                    GroupComboBox.Text = match;
                                                }
                                            }

                                            return
                                                System.Reactive.Unit.Default;
                                        }).DisposeWith(
                    d);

        // Same outcome handling as AddNewGroupFromName, but the name comes from a modal dialog.
        ViewModel!.AddNewGroupDialog ??= ReactiveCommand.Create
            <System.Reactive.Unit, System.Reactive.Unit>(a => {
                                               // GetWindow returns null when the control is not
                                               // hosted in a window, and that null is passed on as
                                               // the dialog owner.
                                               Window? parentWindow = Window.GetWindow(this);
                                               var result = controlHandler.ExecuteShowAddDialog(parentWindow,
                                                   ViewModel.NetworkAddress, ViewModel.ApplicationAddress);


                                               if (result.HasValue) {
                                                   if (result.Value != ViewModel.SelectedGroupAddress) {
                                                       Log.Trace($"{nameof(ViewModel.AddNewGroupDialog)} created {result.Value}");
                                                       ViewModel.SelectedGroupAddress = result.Value;
                                                   }
                                                   else {
                                                       var match = ViewModel.GroupItemsSource.FirstOrDefault(
                                                                       x => x.Address.Equals(
                                                                           ViewModel.SelectedGroupAddress))
                                                                 ?.Name;
                                                       GroupComboBox.Text = match;
                                                   }
                                               }

                                               return System.Reactive.Unit.Default;
                                           })
                              .DisposeWith(d);

        // The parameter comes from SelectedGroupAddress through the EditButton binding. A true
        // result re-selects that address after the edit.
        ViewModel!.EditGroupFromAddressDialog ??= ReactiveCommand.Create<int, System.Reactive.Unit>(
            groupAddressToEdit => {
                Window? parentWindow = Window.GetWindow(this);
                var result = controlHandler.ExecuteShowEditDialog(parentWindow,
                    ViewModel.NetworkAddress, ViewModel.ApplicationAddress, groupAddressToEdit);

                if (result) {
                    Log.Trace($"{nameof(ViewModel.EditGroupFromAddressDialog)} edited {groupAddressToEdit}");
                    ViewModel.SelectedGroupAddress = groupAddressToEdit;
                }

                return System.Reactive.Unit.Default;
            }).DisposeWith(d);

        // Runs on deactivation. It detaches the handler from the closures and removes the commands
        // from the view model, so a later activation does not reuse ones tied to a disposed
        // handler.
        Disposable.Create(
            () => {
                                controlHandler = null;

                                var vm = ViewModel;
                                if (vm != null) {
                                    vm.ValidateGroupName = null;
                                    vm.AddNewGroupFromName = null;
                                    vm.AddNewGroupDialog = null;
                                    vm.EditGroupFromAddressDialog = null;
                                }
                           }).DisposeWith(d);

        #endregion Reactive Commands

        // Tracks whether the drop-down is open, starting closed. The two bindings below derive the
        // combo box mode from it.
        var dropDownVisible = new BehaviorSubject<bool>(false).DisposeWith(d);
        GroupComboBox.Events().DropDownOpened.Subscribe(_ => dropDownVisible.OnNext(true)).DisposeWith(d);
        GroupComboBox.Events().DropDownClosed.Subscribe(_ => dropDownVisible.OnNext(false)).DisposeWith(d);

        // Text search is on only while the list is open.
        dropDownVisible
           .ObserveOn(schedulerService.Dispatcher)
           .BindTo(this, x => x.GroupComboBox.IsTextSearchEnabled)
           .DisposeWith(d);

        // Editing is on only while the list is closed. For example, closing the list emits true
        // here, and any text left over from browsing is reset to the selected group's name before
        // IsEditable is set.
        dropDownVisible
           .Select(x => !x)
           .ObserveOn(schedulerService.Dispatcher)
           .Do(
                x => {
                    // Opening the list needs no text reset.
                    if (!x) { return; }

                    if (GroupComboBox.SelectedItem != null && GroupComboBox.SelectedItem is Group grp) {
                        if (GroupComboBox.Text == grp.Name) { return; }
                        GroupComboBox.Text = grp.Name;
                    }
                })
           .BindTo(this, x => x.GroupComboBox.IsEditable)
           .DisposeWith(d);

        this.OneWayBind(ViewModel,
                         vm => vm.EditButtonIsEnabled,
                         v => v.EditButton.IsEnabled)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                         vm => vm.EditButtonIsVisible,
                         v => v.EditButton.Visibility)
            .DisposeWith(d);

        #region Copmmand Bindings

        // The Edit button passes the current SelectedGroupAddress as the command parameter.
        this.BindCommand(ViewModel,
                          vm => vm.EditGroupFromAddressDialog,
                          v => v.EditButton,
                          vm => vm.SelectedGroupAddress)
            .DisposeWith(d);

        this.BindCommand(ViewModel,
                          vm => vm.AddNewGroupDialog,
                          v => v.AddButton)
            .DisposeWith(d);

        this.OneWayBind(ViewModel,
                         vm => vm.AddButtonIsVisible,
                         v => v.AddButton.Visibility)
            .DisposeWith(d);

        #endregion Copmmand Bindings

        this.OneWayBind(ViewModel,
                         vm => vm.GroupItemsSource,
                         v => v.GroupComboBox.ItemsSource)
            .DisposeWith(d);

        // Only selections that add an item count. Clearing the selection, for example while the
        // item list is replaced, does not push an empty value to the view model.
        var selectionChanged = GroupComboBox.Events().SelectionChanged
                                            .Where(x => x.AddedItems.Count > 0);

        // View-to-model updates happen only on the filtered signal above. Model-to-view updates
        // follow SelectedGroupAddress as usual.
        this.Bind(
                ViewModel,
                vm => vm.SelectedGroupAddress,
                v => v.GroupComboBox.SelectedValue,
                selectionChanged)
            .DisposeWith(d);

        // After any change to the item list, the view model's address is applied to the combo box
        // again, because the selection can be lost when the items it pointed to change.
        ViewModel.GroupItemsSource.ObserveCollectionChanges()
                 .ObserveOn(mainScheduler)
                 .Subscribe(
                      _ => {
                          GroupComboBox.SelectedValue
                              = ViewModel.SelectedGroupAddress;
                      })
                 .DisposeWith(d);

        // The view model's tooltip and the error tooltip further down both write
        // GroupComboBox.ToolTip, and whichever emits last is shown.
        this.OneWayBind(
            ViewModel,
            vm => vm.ToolTip,
            v => v.GroupComboBox.ToolTip).DisposeWith(d);

        // Any change of selection drops the error border and tooltip from earlier typed text.
        GroupComboBox.Events().SelectionChanged.Subscribe(
            _ => {
                controlHandler?.ClearValidityStatus();
            }).DisposeWith(d);

        // Enter is checked only in editable mode with non-blank text.
        GroupComboBox.Events()
                     .PreviewKeyDown
                     .Where(e => GroupComboBox.IsEditable &&
                                 e.Key == Key.Enter &&
                                 e.Source is ComboBox h &&
                                 h.Text.Length > 0 &&
                                 !string.IsNullOrWhiteSpace(h.Text))
                     .Subscribe(
                          e => {
                              var selectedGroup
                                  = ((ComboBox)e.Source)
                                  .SelectedItem as Group;
                              var text
                                  = ((ComboBox)e.Source).Text;

                              // Text that still matches the selected group needs no validation.
                              // For other text, an invalid name marks the key as handled, so Enter
                              // goes no further.
                              if (selectedGroup != null &&
                                  selectedGroup.Name.Equals(text)) {
                                  controlHandler.ClearValidityStatus();
                              }
                              else {
                                  var match = controlHandler?.ValidateGroupName(ViewModel.NetworkAddress, ViewModel.ApplicationAddress, text) ?? false;
                                  if (!match) {
                                      e.Handled = true;
                                  }
                              }
                          }).DisposeWith(d);

        // When focus leaves with the drop-down closed, text that is not the selected group's name,
        // or any text with nothing selected, is sent to AddNewGroupFromName as a new group name.
        // The cast assumes every item is a Group.
        GroupComboBox.Events()
                     .PreviewLostKeyboardFocus
                     .Where(
                          e => !GroupComboBox.IsTextSearchEnabled &&
                              ((((ComboBox)e.Source).SelectedItem != null &&
                               !((Group)((ComboBox)e.Source).SelectedItem).Name
                               .Equals(((ComboBox)e.Source).Text)) ||
                              (((ComboBox)e.Source).SelectedItem == null &&
                               !string.IsNullOrEmpty(((ComboBox)e.Source).Text))))
                     .Select(e => ((ComboBox)e.Source).Text)
                     .InvokeCommand(ViewModel.AddNewGroupFromName)
                     .DisposeWith(d);

        // Validation waits until the text has not changed for 200 ms. Typing "Kit" then "Kitchen"
        // within that time validates only "Kitchen", on the dispatcher.
        this.WhenAnyValue(x => x.GroupComboBox.Text)
                     .Throttle(TimeSpan.FromMilliseconds(200))
                     .ObserveOn(mainScheduler)
                     .Subscribe(
                          async void (groupname) =>
                          {
                              var selectedItem = GroupComboBox.SelectedItem;
                              var validator = ViewModel?.ValidateGroupName;

                              // Text that shows the current selection, or the default "<Unused>"
                              // entry, clears the error state and is not validated.
                              if (selectedItem is Group group)
                              {
                                  if (IsDefaultOrPreSelection(groupname, group.Address))
                                  {
                                      controlHandler.ClearValidityStatus();
                                      return;
                                  }
                              }

                              // The command is read from the view model on each run, because
                              // deactivation sets it to null.
                              if (validator is null) { return; }
                              await validator.Execute(groupname);
                          })
                     .DisposeWith(d);

        // A valid name leaves the border transparent, and an invalid one turns it red.
        controlHandler.WhenAnyValue(x => x.IsValid)
            .ObserveOn(mainScheduler)
            .Subscribe(
                 (isValid) => GroupComboBox.BorderBrush =
                                  isValid ? Brushes.Transparent : Brushes.Red)
            .DisposeWith(d);

        // A tooltip is built for every description, but it is applied only when the description is
        // non-empty. An empty description removes the tooltip.
        controlHandler.WhenAnyValue(x => x.ErrorDescription)
            .ObserveOn(mainScheduler)
            .Subscribe(
                 desc => {
                     var tt
                         = new ToolTip {
                             Content = desc,
                         };

                     // The background follows the theme's error brush resource, so it tracks
                     // resource changes.
                     tt.SetResourceReference(
                         BackgroundProperty,
                         nameof(JaldeMex.BrandIdentity.Theme.SEErrorBrush));

                     var newTip = string.IsNullOrEmpty(desc) ? null : tt;

                     GroupComboBox.ToolTip = newTip;
                 }).DisposeWith(d);

        Log.Trace($"Exited {nameof(ViewActivated)}");
    }

    /// <summary>
    /// True when the text is the default entry paired with address 255, or equals the selected
    /// group's name. For example, ("&lt;Unused&gt;", 255) is true, and ("&lt;Unused&gt;", 3) is
    /// true only if the selected item is named "&lt;Unused&gt;".
    /// </summary>
    private bool IsDefaultOrPreSelection(string dropDownText, int selectedValue) {
        var defaultSelectedIsUnused = dropDownText == "<Unused>" && selectedValue == 255;
        if (defaultSelectedIsUnused) return true;
        // With no selected item the right side is null, so any non-null text returns false.
        return dropDownText == ((Group)GroupComboBox.SelectedItem)?.Name;
    }
}
