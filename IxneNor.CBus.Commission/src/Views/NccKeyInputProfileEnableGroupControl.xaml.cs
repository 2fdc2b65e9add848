/*
 * Shows a key-input unit's profile enable group. It nests a property-editor control and adds a
 * button that opens a profile editing dialog. When the view activates, it runs the base
 * activation, then registers a handler for secondary window requests. It passes the view model's
 * model provider to the nested control before activating it, and binds the button to the view
 * model's command. Everything is registered against the same CompositeDisposable d.
 */
using ReactiveUI.Wpf;

using ReactiveUI;
using IxneNor.CBus.Core;
using System.Reactive.Disposables;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.PropertyEditor.Model;
using System.Windows;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for NccKeyInputProfileEnableGroupControl.xaml
    /// </summary>
    public partial class NccKeyInputProfileEnableGroupControl : BaseReactiveCompositePropertyView<BaseNccKeyInputUnitProfileEnableGroupVM, ValidatableDevice>
    {
        public NccKeyInputProfileEnableGroupControl()
        {
            Log.Trace("Entered NccKeyInputProfileEnableGroupControl");
            InitializeComponent();

            this.WhenActivated(this.ViewActivated);

            Log.Trace("Exited NccKeyInputProfileEnableGroupControl");
        }

        public void ViewActivated(CompositeDisposable d)
        {
            Log.Trace("Entered ViewActivated");
            base.ViewActivated(d);

            // Requests this handler does not match get no output, so other handlers can still
            // answer them.
            Interactions.DisplaySecondaryWindow.RegisterHandler(i => HandleDisplaySecondaryWindow(i)).DisposeWith(d);

            ProfileEnableGroupGroupPEControl.PropertyModelProvider = ViewModel.ModelProvider;
            ProfileEnableGroupGroupPEControl.ViewActivated(d);

            this.BindCommand(ViewModel, vm => vm.EditProfilesDialog, v => v.EditProfilesButton)
                .DisposeWith(d);

            Log.Trace("Exited ViewActivated");
        }

        private void HandleDisplaySecondaryWindow(ReactiveUI.IInteractionContext<SecondaryWindowArgs, object> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow");
            // A request matches only with the edit-profiles window type and exactly one parameter
            // of type NccKeyInputEditProfilesDialogArgs. For example, two parameters leave the
            // output unset.
            if (interaction.Input.WindowType == Core.SecondaryWindow.EditNccKeyInputUnitProfiles
                && interaction.Input.WindowParameters.Length == 1
                && interaction.Input.WindowParameters[0] is NccKeyInputEditProfilesDialogArgs editProfileArgs)
            {
                
                // Window.GetWindow returns null when this control is not hosted in a window, and
                // then the dialog has no owner.
                Window window = Window.GetWindow(this);

                var dialog = new EditNccKeyInputUnitProfilesViewModel(editProfileArgs);
                EditNccKeyInputUnitProfilesWindow editNccKeyInputUnitProfilesWindow = new EditNccKeyInputUnitProfilesWindow
                {
                    ViewModel = dialog,
                    Owner = window
                };
                // ShowDialog blocks until the dialog closes, so GetOutput below reads the dialog's
                // final state.
                editNccKeyInputUnitProfilesWindow.ShowDialog();

                interaction.SetOutput(dialog.GetOutput());
            }

            Log.Trace("Exited HandleDisplaySecondaryWindow");
        }
    }
}
