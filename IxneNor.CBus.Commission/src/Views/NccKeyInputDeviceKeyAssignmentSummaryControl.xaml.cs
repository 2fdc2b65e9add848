/*
 * Shows a device's key assignment summary with a button bound to the view model's command for the
 * key assignment overview. While the control is active, it handles requests on the shared
 * secondary window interaction. When a request asks for the NCC key input overview and carries the
 * right argument, it builds that overview window's view model and opens the window as a modal
 * dialog owned by this control's window. The command and the handler are both disposed when the
 * view deactivates.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// A control that represents the key assignment overview for a device.
    /// </summary>
    public partial class NccKeyInputDeviceKeyAssignmentSummaryControl : BaseReactiveCompositePropertyView<BaseKeyAssignmentSummaryVM, BaseDevice>
    {
        public NccKeyInputDeviceKeyAssignmentSummaryControl()
        {
            Log.Trace("Entered NccKeyInputDeviceKeyAssignmentSummaryControl");
            InitializeComponent();

            // The handler and command binding are attached per activation, not in the constructor,
            // so they are detached again when the view deactivates.
            this.WhenActivated(ViewActivated);
            Log.Trace("Exited NccKeyInputDeviceKeyAssignmentSummaryControl");
        }

        private void ViewActivated(CompositeDisposable d)
        {
            Log.Trace("Entered ViewActivated");
            base.ViewActivated(d);
            // The handler is registered on a shared interaction only while this view is active, so
            // a closed or inactive summary control no longer receives secondary window requests.
            Interactions.DisplaySecondaryWindow.RegisterHandler(i => HandleDisplaySecondaryWindow(i)).DisposeWith(d);
            // Clicking the button runs the view model command, and the command's ability to
            // execute sets whether the button is enabled.
            this.BindCommand(ViewModel, vm => vm.ManageKeyAssignmentOverviewWindow, v => v.KeyAssignmentsOverviewButton).DisposeWith(d);
            Log.Trace("Exited ViewActivated");
        }

        private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object?> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow");
            // A request is handled only if it names the overview window and has exactly one
            // parameter of the overview argument type; anything else leaves the output unset, so
            // another registered handler can take it.
            if (interaction.Input.WindowType == SecondaryWindow.NccKeyInputKeyAssignmentOverview &&
                interaction.Input.WindowParameters.Length == 1 &&
                interaction.Input.WindowParameters[0] is NccKeyInputKeyAssignmentOverviewWindowArgs nccKeyInputKeyAssignmentOverviewViewArgs)
            {
                var Owner = Window.GetWindow(this);
                var keyAssignmentOverviewVM = new NccKeyInputKeyAssignmentOverviewViewModel(nccKeyInputKeyAssignmentOverviewViewArgs);

                var windowView = new NccKeyInputKeyAssignmentOverviewWindow
                {
                    ViewModel = keyAssignmentOverviewVM,
                    Owner = Owner
                };
                // ShowDialog blocks until the overview window closes, so the output below is set
                // only after the user dismisses it.
                windowView.ShowDialog();

                // Setting a null output marks the interaction as handled and lets the awaiting
                // caller continue, since the dialog returns no result.
                interaction.SetOutput(null);
            }
            Log.Trace("Exited HandleDisplaySecondaryWindow");
        }
    }
}
