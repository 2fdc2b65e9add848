/*
 * Binds an editable application ComboBox and its Add and Edit buttons to the view model, and
 * checks typed application names as they are entered. On each activation it builds a control
 * handler from the view model's services. It fills the view model's four application commands only
 * if they are empty, and those commands run the handler's add, dialog and edit operations. A
 * subject that follows whether the drop-down is open switches text search and editability. The
 * handler's IsValid and ErrorDescription drive a red border and an error tooltip. On deactivation
 * the handler reference and the four commands are cleared, so the next activation rebuilds them
 * around a new handler.
 */
using DynamicData.Binding;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using Application = IxneNor.CBus.Models.Application;

namespace IxneNor.CBus.Commission.Views
{
    public partial class ObservableApplicationPropertyEditorCustomControl :
        BaseReactiveCompositePropertyView<BaseApplicationVM, ValidatableDevice>
    {
        public ObservableApplicationPropertyEditorCustomControl()
        {
            Log.Trace("Entered ObservableApplicationPropertyEditorCustomControl");
            InitializeComponent();
            // ViewActivated runs on every activation, and everything added to its
            // CompositeDisposable is torn down when the view deactivates.
            this.WhenActivated(ViewActivated);
            Log.Trace("Exited ObservableApplicationPropertyEditorCustomControl");
        }

        protected void ViewActivated(CompositeDisposable d)
        {
            Log.Trace("Entered ViewActivated");
            // The base class's activation setup receives the same disposable, so its subscriptions
            // end with this view's subscriptions.
            base.ViewActivated(d);
            ObservableApplicationPropertyEditorControlHandler controlHandler;
            (INetworkService networkService, IDialogService dialogService, ISchedulerService schedulerService) =
                ViewModel.ApplicationControlHandlerServices;
            // The command lambdas and subscriptions below all capture this handler variable, so
            // setting it to null on deactivation affects every closure that uses it.
            controlHandler  = new ObservableApplicationPropertyEditorControlHandler(ViewModel.OnlyLightingRangeApplicationSupported, networkService, dialogService);
            
            // The ??= keeps a command the view model already holds. Because deactivation resets
            // all four commands to null, each activation builds them again around the current
            // handler. Validation returns false once the handler is gone.
            ViewModel.ValidateApplicationName ??= ReactiveCommand.Create(
                (string applicationName ) =>
                {
                    return controlHandler?.ValidateApplicationAdd(ViewModel.NetworkAddress, applicationName) ?? false;
                }).DisposeWith(d);

            ViewModel.AddNewApplicationFromName ??= ReactiveCommand.CreateFromTask(
                async (string applicationName) =>
                {
                    // ExecuteAdd gives a nullable address, and a null result leaves the selection
                    // and the text unchanged.
                    var createdAddress = await controlHandler.ExecuteAdd(
                        ViewModel.NetworkAddress,
                        ViewModel.SelectedApplicationAddress,
                        applicationName);

                    if (createdAddress is { } address)
                    {
                        // A new address is passed to the view model, and the two-way binding then
                        // selects it in the ComboBox. If the address equals the current selection,
                        // the selection does not change, so the text is set back to that item's
                        // name. If no item matches, the text is set to null.
                        if (address != ViewModel.SelectedApplicationAddress)
                        {
                            Log.Trace($"{nameof(ViewModel.AddNewApplicationFromName)} created {address}");
                            ViewModel.SelectedApplicationAddress = address;
                        }
                        else
                        {
                            var appName = ViewModel.ApplicationItemsSource.FirstOrDefault(x => x.Address.Equals(ViewModel.SelectedApplicationAddress))?.Name;
                            ApplicationComboBox.Text = appName;
                        }
                    }
                    return Unit.Default;
                }).DisposeWith(d);
        
            ViewModel.AddNewApplicationDialog ??= ReactiveCommand.Create(
                (Unit _) =>
                {
                    // The window that hosts this control becomes the owner of the dialog.
                    Window window = Window.GetWindow(this);
                    var createdAddress = controlHandler.ExecuteShowAddDialog(window, ViewModel.NetworkAddress);
                    if (createdAddress is { } address)
                    {
                        if (address != ViewModel.SelectedApplicationAddress)
                        {
                            Log.Trace($"AddNewApplicationDialog created {address}");
                            ViewModel.SelectedApplicationAddress = address;
                        }
                        else
                        {
                            var appName = ViewModel.ApplicationItemsSource.FirstOrDefault(x => x.Address.Equals(ViewModel.SelectedApplicationAddress))?.Name;
                            ApplicationComboBox.Text = appName;
                        }
                    }
                    return Unit.Default;
                }
            ).DisposeWith(d);
            
            ViewModel.EditApplicationFromAddressDialog ??= ReactiveCommand.Create(
                (int applicationAddressToEdit) =>
                {
                    Window window = Window.GetWindow(this);
                    // The edit dialog reports only whether it saved a change. Setting the same
                    // address again reselects the edited application.
                    var edited = controlHandler.ExecuteShowEditDialog(window, ViewModel.NetworkAddress, applicationAddressToEdit);
                    if (edited)
                    {
                        Log.Trace($"{nameof(ViewModel.EditApplicationFromAddressDialog)} edited {applicationAddressToEdit}");
                        ViewModel.SelectedApplicationAddress = applicationAddressToEdit;
                    }
                    return Unit.Default;
                }
            ).DisposeWith(d);
            
            // When the view deactivates, nulling the handler turns the ?. calls into no-ops.
            // Clearing the commands lets the ??= assignments create fresh ones.
            Disposable.Create(() =>
            {
                controlHandler = null;
                
                if(ViewModel is {} vm)
                {
                    vm.ValidateApplicationName = null;
                    vm.AddNewApplicationFromName = null;
                    vm.AddNewApplicationDialog = null;
                    vm.EditApplicationFromAddressDialog = null;
                }
            }).DisposeWith(d);

            // This handles the pre-opening state of the ComboBox, so that the editable text does no disappear.
            // the clearing of the boxes seleciton happens when the drop down is opened for some reason
            // What we want to do is not allow the text to be cleared until after the drop down has opened and closed
            var dropDownVisible = new BehaviorSubject<bool>(false).DisposeWith(d);
            // The subject is true while the drop-down is open and false after it closes. It starts
            // false, so a closed drop-down is assumed at activation.
            ApplicationComboBox.Events().DropDownOpened.Subscribe(_ => dropDownVisible.OnNext(true)).DisposeWith(d);
            ApplicationComboBox.Events().DropDownClosed.Subscribe(_ => dropDownVisible.OnNext(false)).DisposeWith(d);

            // Text search is on only while the list is open.
            dropDownVisible.ObserveOn(schedulerService.Dispatcher)
                .BindTo(this, x => x.ApplicationComboBox.IsTextSearchEnabled)
                .DisposeWith(d);
            
            // Editability is the inverse of the drop-down state. When the list closes, Do first
            // sets the text back to the selected item's name if the two differ, and only then
            // makes the box editable again, so the typed text shows the real selection.
            dropDownVisible.ObserveOn(schedulerService.Dispatcher)
                .Select(x => !x)
                .Do(x =>
                {
                    if (!x) return;
                    if (ApplicationComboBox.SelectedItem != null && ApplicationComboBox.SelectedItem is Application selected)
                    {
                        if(ApplicationComboBox.Text == selected.Name)
                            return;
                        
                        ApplicationComboBox.Text = selected.Name;
                    }
                })
                .BindTo(this, x => x.ApplicationComboBox.IsEditable)
                .DisposeWith(d);

            this
                .OneWayBind(ViewModel, vm => vm.EditButtonIsEnabled, v => v.EditButton.IsEnabled)
                .DisposeWith(d);
            this
                .OneWayBind(ViewModel, vm => vm.EditButtonIsVisible, v => v.EditButton.Visibility)
                .DisposeWith(d);
            // The Edit button passes the current SelectedApplicationAddress to the edit command as
            // its parameter.
            this
                .BindCommand(ViewModel, vm => vm.EditApplicationFromAddressDialog, v => v.EditButton, vm=>vm.SelectedApplicationAddress)
                .DisposeWith(d);

            this
                .BindCommand(ViewModel, vm => vm.AddNewApplicationDialog, v => v.AddButton)
                .DisposeWith(d);
            this
                .OneWayBind(ViewModel, vm => vm.AddButtonIsVisible, v => v.AddButton.Visibility)
                .DisposeWith(d);

            this
                .OneWayBind(ViewModel, vm => vm.ApplicationItemsSource, v => v.ApplicationComboBox.ItemsSource)
                .DisposeWith(d);
            
            // Only selection changes that add an item are sent to the view model. A change that
            // only clears the selection does not wipe SelectedApplicationAddress.
            var selectedApplicationChanged = ApplicationComboBox.Events().SelectionChanged.Where(x => x.AddedItems.Count > 0);
                
            this
                .Bind(ViewModel, vm => vm.SelectedApplicationAddress, v => v.ApplicationComboBox.SelectedValue, selectedApplicationChanged)
                .DisposeWith(d);
            
            // When the items collection changes, the selected value is applied again from the view
            // model, because the ComboBox may drop its selection when its items change.
            ViewModel
                .ApplicationItemsSource
                .ObserveCollectionChanges()
                .ObserveOn(schedulerService.Dispatcher)
                .Subscribe(_ => ApplicationComboBox.SelectedValue = ViewModel.SelectedApplicationAddress)
                .DisposeWith(d);

            // This binding and the ErrorDescription subscription further down both set
            // ApplicationComboBox.ToolTip, so whichever fires last decides what is shown.
            this
                .OneWayBind(ViewModel, vm => vm.ToolTip, v => v.ApplicationComboBox.ToolTip)
                .DisposeWith(d);

            ApplicationComboBox
                .Events()
                .SelectionChanged
                .Subscribe(a =>
                {
                    // Any change of selection clears the red error state.
                    controlHandler?.ClearValidityStatus();
                })
                .DisposeWith(d);

            // Pressing Enter in the editable combo box validates the typed name and swallows the key when it is invalid
            ApplicationComboBox
                .Events()
                .PreviewKeyDown
                .Where(e =>
                {
                    // Enter is handled here only while the box is editable, the text is not blank
                    // and the Add button is visible. Every other key passes through untouched.
                    if (ApplicationComboBox.IsEditable && e.Key == Key.Enter)
                    {
                        if (e.Source is ComboBox cb && cb.Text.Length > 0 && !String.IsNullOrWhiteSpace(cb.Text))
                            return ViewModel.AddButtonIsVisible;
                        else
                            return false;
                    }
                    else
                        return false;
                })
                .Subscribe(e =>
                {
                 
                    var selected = (e.Source as ComboBox)?.SelectedItem as Application;
                    var text = (e.Source as ComboBox)?.Text;
                    // If the text still equals the selected item's name, nothing new is being
                    // added, so the error state is cleared and Enter goes through.
                    if(selected is {} s && s.Name.Equals(text))
                    {
                        controlHandler?.ClearValidityStatus();
                        return;
                    }

                    // An invalid name marks Enter as handled, which swallows the key. A missing
                    // handler counts as invalid.
                    var isValid = controlHandler?.ValidateApplicationAdd(ViewModel.NetworkAddress, text) ?? false;
                    if (!isValid)
                        e.Handled = true;
                }).DisposeWith(d);

            
            // If the combo box is editable, the defualt behaviour of the combo box when it loses focus is to revert to
            // its previous selected item. To stop that behaviour, we mimic what already expected behaviour happens when the
            // Enter key is pressed by explicitly invoking the Add command that controls associated with this control invoke when
            // The Add button is clicked on the UI. The command invocation only occurs if different from the selected item
            ApplicationComboBox
                .Events()
                .PreviewLostKeyboardFocus
                .Where(e =>
                {
                    // With the drop-down closed, this passes either when the typed text differs
                    // from the selected item's name, or when nothing is selected and some text is
                    // typed.
                    return !ApplicationComboBox.IsTextSearchEnabled &&
                           (((ComboBox)e.Source).SelectedItem != null &&
                           ((Application)((ComboBox)e.Source).SelectedItem).Name.Equals(((ComboBox)e.Source).Text) == false ||
                           ((ComboBox)e.Source).SelectedItem == null && string.IsNullOrEmpty(((ComboBox)e.Source).Text) == false);
                })
                .Select(e => ((ComboBox)e.Source).Text)
                .InvokeCommand(ViewModel.AddNewApplicationFromName)
                .DisposeWith(d);

            
            
            // Throttle waits for a 200 ms pause in typing, so typing a whole name quickly triggers
            // one validation rather than one per keystroke. Throttle emits on a timer scheduler,
            // so results are moved back to the dispatcher before they touch the controls.
            this.WhenAnyValue(x => x.ApplicationComboBox.Text)
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(schedulerService.Dispatcher)
                .Subscribe(appname =>
                {
                    if(ApplicationComboBox.SelectedItem is Application selected)
                    {
                        // Text that matches the selected item, or the special "<Unused>" entry, is
                        // not treated as a new name. Any other text is validated as a name to add.
                        if (IsDefaultOrPreSelection(appname, selected.Address))
                        {
                            controlHandler.ClearValidityStatus();
                        }
                        else
                        {
                            controlHandler.ValidateApplicationAdd(ViewModel.NetworkAddress, appname);
                        }
                    }
                    else
                    {
                        // With no selected application, any text is validated as a new application
                        // name.
                        controlHandler.ValidateApplicationAdd(ViewModel.NetworkAddress, appname);
                    }
                }).DisposeWith(d);
            controlHandler
                .WhenAnyValue(x=>x.IsValid)
                .ObserveOn(schedulerService.Dispatcher)
                .Subscribe((isValid) =>
                    {
                        // A transparent border means valid and a red border means invalid.
                        ApplicationComboBox.BorderBrush = isValid ? Brushes.Transparent : Brushes.Red;
                    }).DisposeWith(d);

            controlHandler.WhenAnyValue(x => x.ErrorDescription)
                .ObserveOn(schedulerService.Dispatcher)
                .Subscribe((desc) =>
                {
                    var tooltip = new ToolTip
                    {
                        Content = desc,
                    };
                    // The tooltip background comes from the "SEErrorBrush" resource. An empty or
                    // null description removes the tooltip completely.
                    tooltip.SetResourceReference(BackgroundProperty, "SEErrorBrush");
                    ApplicationComboBox.ToolTip = String.IsNullOrEmpty(desc) ? null : tooltip;
                }).DisposeWith(d);
            Log.Trace("Exited ViewActivated");
        }
        /// <summary>
        /// Returns true for the text "&lt;Unused&gt;" together with the value 255, or when the text
        /// equals the selected item's name. The caller must make sure SelectedItem is an
        /// Application, because it is cast without a check.
        /// </summary>
        bool IsDefaultOrPreSelection(string dropDownText, int selectedValue)
        {
            bool unused = dropDownText == "<Unused>" && selectedValue == 255;
            if (unused) return true;
            return dropDownText == ((Application)ApplicationComboBox.SelectedItem).Name;

        }
    }
}
