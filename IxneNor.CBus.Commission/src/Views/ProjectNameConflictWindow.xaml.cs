/*
 * Resolves a name conflict for an imported project. The imported and existing names are bound both
 * ways to text boxes, and the view model's name errors become tooltips on an error marker and a
 * warning marker. Two validity flags pick which marker shows and the colour of the name border.
 * Replace, Rename and Cancel are bound to buttons, and the window closes after any of them
 * produces a result.
 */
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Media;

namespace IxneNor.CBus.Commission.Views
{
    public partial class ProjectNameConflictWindow : BaseReactiveWindow<ProjectNameConflictViewModel>
    {
        public ProjectNameConflictWindow()
        {
            InitializeComponent();

            DataContext = ViewModel;

            this.WhenActivated(ViewActivated);
        }

        private void ViewActivated(Action<IDisposable> disposables)
        {
            Log.Trace("Entered ViewActivated()");
            disposables(
                this.Bind(
                    ViewModel,
                    viewmodel => viewmodel.Name,
                    view => view.ImportedProjectNameTextBox.Text));

            disposables(
                this.Bind(
                    ViewModel,
                    viewmodel => viewmodel.ExistingProjectName,
                    view => view.ExistingProjectNameTextBox.Text));

            // Both markers carry the same error text as tooltip, so whichever one is visible
            // explains the problem.
            disposables(
                this.OneWayBind(
                    ViewModel,
                    viewmodel => viewmodel.NameErrors,
                    view => view.NewNameErrorTextBlock.ToolTip));

            disposables(
                this.OneWayBind(
                    ViewModel,
                    viewmodel => viewmodel.NameErrors,
                    view => view.NewNameWarningTextBlock.ToolTip));

            // Item1 is IsNameValid and Item2 is IsNameNotUnique. A non-unique name is checked
            // first, so it shows the warning and an orange border even when the name is otherwise
            // valid.
            disposables(ViewModel.WhenAnyValue(x => x.IsNameValid, x => x.IsNameNotUnique)
                    .Subscribe(collection =>
                    {
                        if (collection.Item2)
                        {
                            NewNameWarningTextBlock.Visibility = Visibility.Visible;
                            NewNameErrorTextBlock.Visibility = Visibility.Hidden;
                            BrdProjectName.BorderBrush = Brushes.Orange;
                        }
                        else if (collection.Item1)
                        {
                            NewNameWarningTextBlock.Visibility = Visibility.Hidden;
                            NewNameErrorTextBlock.Visibility = Visibility.Hidden;
                            BrdProjectName.BorderBrush = Brushes.LightGreen;
                        } 
                        else
                        {
                            NewNameWarningTextBlock.Visibility = Visibility.Hidden;
                            NewNameErrorTextBlock.Visibility = Visibility.Visible;
                            BrdProjectName.BorderBrush = Brushes.Red;
                        }
                    })
                );

            disposables(this.BindCommand(ViewModel, vm => vm.Replace, v => v.ReplaceButton));

            disposables(this.BindCommand(ViewModel, vm => vm.Rename, v => v.RenameButton));

            disposables(this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton));

            // Places the caret in the imported name box so a new name can be typed at once.
            ImportedProjectNameTextBox.Focus();

            // A command's observable emits after each execution, so the window closes once
            // Replace, Rename or Cancel has run.
            ViewModel.Replace.Subscribe(_ => Close());

            ViewModel.Rename.Subscribe(_ => Close());

            ViewModel.Cancel.Subscribe(_ => Close());

            Log.Trace("Exited ViewActivated()");
        }
    }
}
