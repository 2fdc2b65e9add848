/*
 * Lets the user pick a scene label from a combo box and edit scenes in a modal dialog. On
 * activation, the combo box's rows are bound one way and its selected index two way to the
 * BaseSceneLabelVM, and both bindings are disposed when the view deactivates. The Edit button
 * builds a CustomSceneManagerViewModel from the view model's device, network, rows, selection and
 * applications. If the dialog is confirmed, the chosen label is written back as the selection.
 */
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for SceneLabelPropertyEditorCustomControl.xaml
    /// </summary>
    public partial class SceneLabelPropertyEditorCustomControl : BaseReactiveCompositePropertyView<BaseSceneLabelVM, ValidatableDevice>

    {
        public SceneLabelPropertyEditorCustomControl()
        {
            InitializeComponent();

            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        protected void ViewActivated(CompositeDisposable d)
        {
            base.ViewActivated(d);

            this.OneWayBind(ViewModel,
                               vm => vm.SceneRowsCollection,
                               v => v.ComboBoxItem.ItemsSource).DisposeWith(d);

            // Because this binding is two way, a choice in the combo box updates
            // SelectedSceneIndex, and a change in the view model, such as after the dialog, moves
            // the combo box selection.
            this.Bind(ViewModel,
                vm => vm.SelectedSceneIndex,
                v => v.ComboBoxItem.SelectedIndex).DisposeWith(d);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sceneManagerViewModel = new CustomSceneManagerViewModel(
                    ViewModel.ParentDevice,
                    ViewModel.NetworkObservable,
                    ViewModel.SceneRowsCollection,
                    ViewModel.SelectedSceneIndex,
                    ViewModel.AvailableApplications);

                var Dialog = new NccKeyInputSceneManagerWindow {
                    ViewModel = sceneManagerViewModel,
                    Owner = Window.GetWindow(this)
                };

                var Result = Dialog.ShowDialog();
                // ShowDialog returns a nullable bool, and only true applies the result, so
                // cancelling or closing the dialog leaves the selection as it was.
                if (Result == true)
                {
                    // The label Index is one-based while SelectedIndex is zero-based, so a label
                    // with Index 3 selects combo row 2.
                    ViewModel.SelectedSceneIndex = Dialog.ViewModel.SelectedSceneLabel.Index - 1;
                    ViewModel.NotifyUpdatedSceneLabel();
                }
            }
            catch(Exception ex)
            {
                // Exceptions from building, showing or applying the dialog are logged and not
                // rethrown.
                Log.Error(ex);
            }
        }
    }
}
