/*
 * Shows how many scenes a key input device uses and opens a scene manager dialog from a button.
 * The scene count text is bound one-way from the nested scene view model during activation. The
 * click handler builds a custom scene manager view model from that same scene view model's device,
 * network, scene rows, selected index and applications, then shows it modally. When the dialog
 * reports success, the scene label is refreshed.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    public partial class NccKeyInputDeviceSceneControl : BaseReactiveCompositePropertyView<BaseSceneSummaryVM, ValidatableDevice>
    {
        public NccKeyInputDeviceSceneControl()
        {
            InitializeComponent();

            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        protected void ViewActivated(CompositeDisposable d)
        {
            base.ViewActivated(d);

            // Binding through ViewModel.SceneVM means the text follows SceneUsed on whichever
            // scene view model is current.
            this.OneWayBind(
                ViewModel,
                vm => vm.SceneVM.SceneUsed,
                v => v.DeviceScenesUsedTextBlock.Text).DisposeWith(d);
        }

        /// <summary>
        /// Opens the scene manager as a modal dialog owned by this control's window and blocks
        /// until it closes.
        /// </summary>
        private void DeviceSceneManagerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewModel = ViewModel.SceneVM;
                NccKeyInputSceneManagerWindow deviceSceneManagerWindow = new NccKeyInputSceneManagerWindow();
                // The dialog's view model gets the scene view model's own rows collection and
                // selected index, so edits in the dialog work on the same scene data the summary
                // reports.
                CustomSceneManagerViewModel deviceSceneManagerVM = new CustomSceneManagerViewModel(viewModel.ParentDevice,
                    viewModel.NetworkObservable, viewModel.SceneRowsCollection, viewModel.SelectedSceneIndex, viewModel.AvailableApplications);
                deviceSceneManagerWindow.ViewModel = deviceSceneManagerVM;
                deviceSceneManagerWindow.Owner = Window.GetWindow(this);
                bool? result = deviceSceneManagerWindow.ShowDialog();

                // ShowDialog returns a nullable bool, and only an explicit true refreshes the
                // label; false or null, as when the window is just closed, leaves it unchanged.
                if (result == true)
                {
                    viewModel.NotifyUpdatedSceneLabel();
                }
            }

            catch (Exception exception)
            {
                // Any exception while building or showing the dialog is logged and not rethrown,
                // so a failure does not escape the click handler.
                Log.Error(exception);
            }
        }
    }
}
