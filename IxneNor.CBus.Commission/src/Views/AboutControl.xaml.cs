/*
 * Connects the about view to its view model and opens the support information dialog on request.
 * On activation it shows the product version and build type as text and binds a button to the view
 * model's support-information command. The constructor registers a handler on the shared
 * DisplaySecondaryWindow interaction. For a support-information request, that handler shows a
 * modal window owned by the main window and returns the dialog result as the interaction output.
 */
using System;
using System.Reactive.Disposables;
using NLog;
using ReactiveUI;
using System.Windows.Controls;
using IxneNor.CBus.Commission.ViewModels;
using System.Windows;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for AboutControl.xaml
    /// </summary>
    public partial class AboutControl : BaseReactiveView<AboutViewModel>
    {
        public AboutControl()
        {
            Log.Trace("Entered constructor");
            this.InitializeComponent();
            this.DataContext = ViewModel;
            // WhenActivated runs ViewActivated each time the view activates, and the disposables
            // handed to it are released on deactivation.
            this.WhenActivated(disposable => ViewActivated(disposable));

            // The handler is registered in the constructor rather than on activation, so it is not
            // tied to the activation lifetime, and the returned registration is not kept.
            Interactions.DisplaySecondaryWindow.RegisterHandler(interaction => HandleDisplaySecondaryWindow(interaction));
            Log.Trace("Exited constructor");
        }

        private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object> interaction)
        {
            Log.Trace("Entered HandleDisplaySecondaryWindow()");
            if (interaction is null)
            {
                Log.Error($"Parameter {nameof(interaction)} is null");
                return;
            }

            // Only the SupportInformation window type is handled here. For any other type no
            // output is set, so ReactiveUI treats this handler as not having handled the
            // interaction.
            if (interaction.Input.WindowType == SecondaryWindow.SupportInformation)
            {
                var viewModel = new SupportInformationViewModel(null, null);
                var dialog = new SupportInformationWindow()
                {
                    Owner = Application.Current.MainWindow,
                    ViewModel = viewModel
                };
                // ShowDialog blocks until the window closes and returns a nullable bool from its
                // DialogResult. That value becomes the interaction output.
                var result = dialog.ShowDialog();
                Log.Debug($"{nameof(result)} = {result}");
                interaction.SetOutput(result);
            }
            Log.Trace("Exited HandleDisplaySecondaryWindow()");
        }

        private void ViewActivated(Action<IDisposable> disposable)
        {
            Log.Trace("Entered ViewActivated");
            if (disposable is null)
            {
                Log.Warn($"Parameter {nameof(disposable)} is null");
            }
            disposable(this.OneWayBind(ViewModel, viewmodel => viewmodel.ProductVersion, view => view.VersionNumberText.Text));
            disposable(this.OneWayBind(ViewModel, viewmodel => viewmodel.BuildType, view => view.VersionTypeText.Text));
            disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.DisplaySupportInformation, view => view.ShowSupportInformationButton));
            Log.Trace("Exited ViewActivated");
        }
    }
}
