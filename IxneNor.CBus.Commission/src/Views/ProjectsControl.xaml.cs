/*
 * Lists projects with search, sorting, paging and conversion progress, binding each control to
 * ProjectsViewModel whenever the view is activated. Every binding goes to the activation callback
 * so it is undone on deactivation. The constructor also registers a handler on the shared
 * DisplaySecondaryWindow interaction. View models ask for a dialog by window type, and the handler
 * opens the matching modal window, owned by the main window, and returns a project name as the
 * output. The Delete and Enter keys on the list run the Delete command of each selected project or
 * the Open command of the selected one.
 */
namespace IxneNor.CBus.Commission.Views;

using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;

public partial class ProjectsControl : BaseReactiveView<ProjectsViewModel>
{
    public ProjectsControl()
    {
        Log.Trace("Entered constructor");

        this.InitializeComponent();

        //
        // Ensure that DataContext is set so that WPF Behaviours work correctly
        //
        this.DataContext = this.ViewModel;

        this.WhenActivated(disposable => this.ViewActivated(disposable));

        // The registration returned here is not kept, so this code never removes the handler and
        // it is not tied to activation.
        Interactions.DisplaySecondaryWindow.RegisterHandler(interaction => this.HandleDisplaySecondaryWindow(interaction));

        Log.Trace("Exited constructor");
    }

    /// <summary>
    /// The input's WindowType picks the dialog, WindowParameters carries its arguments, and the
    /// output is a name. For NewProject and RenameProject, a dialog that is cancelled or closed
    /// yields string.Empty, so callers can read an empty output as no name.
    /// </summary>
    private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object> interaction)
    {            
        Log.Trace("Entered HandleDisplaySecondaryWindow()");

        // A null interaction is only logged: nothing is thrown and no output is set.
        if (interaction == null)
        {
            Log.Error("Parameter interaction is null");
        }
        else
        {
            if (interaction.Input.WindowType == SecondaryWindow.NewProject)
            {
                NewProjectViewModel viewmodel = new();

                NewProjectWindow window = new()
                {
                    Owner = Application.Current.MainWindow,
                    ViewModel = viewmodel
                };

                // ShowDialog blocks until the window closes and returns a nullable bool, so only
                // an explicit true counts as confirmation.
                var result = window.ShowDialog();
                Log.Debug($"{nameof(result)} = {result}");

                if (result == true)
                {
                    interaction.SetOutput(viewmodel.Name);
                }
                else
                {
                    interaction.SetOutput(string.Empty);
                }
            }
            else if (interaction.Input.WindowType == SecondaryWindow.RenameProject)
            {
                // The current name is the first window parameter. The as cast leaves CurrentName
                // null if that element is not a string.
                RenameProjectViewModel viewmodel = new()
                {
                    CurrentName = interaction.Input.WindowParameters[0] as string
                };

                RenameProjectWindow window = new()
                {
                    Owner = Application.Current.MainWindow,
                    ViewModel = viewmodel
                };

                var result = window.ShowDialog();
                Log.Debug($"{nameof(result)} = {result}");

                if (result == true)
                {
                    interaction.SetOutput(viewmodel.Name);
                }
                else
                {
                    interaction.SetOutput(string.Empty);
                }
            }
            else if (interaction.Input.WindowType == SecondaryWindow.ProjectNameConflict)
            {
                ProjectNameConflictViewModel viewmodel = new("")
                {
                    Name = interaction.Input.WindowParameters[0] as string,
                    ExistingProjectName = interaction.Input.WindowParameters[0] as string
                };

                ProjectNameConflictWindow window = new()
                {
                    Owner = Application.Current.MainWindow,
                    ViewModel = viewmodel
                };

                var result = window.ShowDialog();

                // Here the dialog result is ignored, and the view model's Name is returned however
                // the window was closed.
                interaction.SetOutput(viewmodel.Name);
            }

            Log.Trace("Exited HandleDisplaySecondaryWindow()");
        }
    }

    private void ViewActivated(Action<IDisposable> disposable)
    {
        Log.Trace("Entered ViewActivated");

        if (disposable == null)
        {
            throw new ArgumentNullException(nameof(disposable));
        }

        // This is a two-way binding: typing in SearchTextBox updates SearchText, and changes from
        // the view model show in the box.
        disposable(this.Bind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.SearchText,
            viewProperty: view => view.SearchTextBox.Text));

        disposable(this.OneWayBind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.Projects,
            viewProperty: view => view.ProjectsListView.ItemsSource));

        disposable(this.Bind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.SelectedProject,
            viewProperty: view => view.ProjectsListView.SelectedItem));

        // There is no selector, so ReactiveUI's bool-to-Visibility conversion applies: true shows
        // the no-results text and false collapses it.
        disposable(this.OneWayBind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.NoMatches,
            viewProperty: view => view.NoResultsTextBlock.Visibility));

        // The list uses the inverse, with Hidden rather than Collapsed, so it keeps its layout
        // space while the no-results text shows.
        disposable(this.OneWayBind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.NoMatches,
            viewProperty: view => view.ProjectsListView.Visibility,
            selector: (value) => value == false ? Visibility.Visible : Visibility.Hidden));

        disposable(
            this.BindCommand(
                viewModel: ViewModel,
                propertyName: viewmodel => viewmodel.Create,
                controlName: view => view.CreateProjectButton));

        disposable(
            this.BindCommand(
                viewModel: ViewModel,
                propertyName: viewmodel => viewmodel.Import,
                controlName: view => view.ImportProjectButton));

        disposable(this.OneWayBind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.SortParameters.SortItems,
            viewProperty: view => view.SortMenuItem.ItemsSource));

        // The bar and the text both show while a conversion runs, and collapse otherwise.
        disposable(this.OneWayBind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.ProjectConversionInProgress,
            viewProperty: view => view.ConversionInProgressBar.Visibility,
            selector: (value) => value == true ? Visibility.Visible : Visibility.Collapsed));

        disposable(this.OneWayBind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.ProjectConversionInProgress,
            viewProperty: view => view.ConversionInProgressTextBlock.Visibility,
            selector: (value) => value == true ? Visibility.Visible : Visibility.Collapsed));

        disposable(
            this.BindCommand(
                viewModel: ViewModel,
                propertyName: viewmodel => viewmodel.PageParameters.FirstPage,
                controlName: view => view.FirstPageButton));

        disposable(
            this.BindCommand(
                viewModel: ViewModel,
                propertyName: viewmodel => viewmodel.PageParameters.PreviousPage,
                controlName: view => view.PreviousPageButton));

        disposable(
            this.BindCommand(
                viewModel: ViewModel,
                propertyName: viewmodel => viewmodel.PageParameters.NextPage,
                controlName: view => view.NextPageButton));

        disposable(
            this.BindCommand(
                viewModel: ViewModel,
                propertyName: viewmodel => viewmodel.PageParameters.LastPage,
                controlName: view => view.LastPageButton));

        // This follows the page box, so a PageCount of 4 reads "/ 4".
        disposable(this.OneWayBind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.PageParameters.PageCount,
            viewProperty: view => view.TotalPagesTextBlock.Text,
            selector: (value) => $"/ {value}"));

        // With a TotalCount of 12, the header reads the localized projects word followed by "
        // (12)".
        disposable(this.WhenAnyValue(x => x.ViewModel.PageParameters.TotalCount)
                       .Subscribe(count => ProjectsTextBlock.Text = $"{CBus.Language.Common.Projects} ({count})"));

        // The page choices are rebuilt whenever PageCount changes: a count of 3 gives "1", "2",
        // "3", and a count of 0 gives an empty list.
        disposable(this.WhenAnyValue(x => x.ViewModel.PageParameters.PageCount).Select(count => Enumerable.Range(1, count).Select(c => c.ToString())).BindTo(this, x => x.PageComboBox.ItemsSource));

        // The combo holds strings, so CurrentPage is shown as text and parsed back with
        // Convert.ToInt32 when a page is picked. Choosing "2" sets CurrentPage to 2.
        disposable(this.Bind(
            viewModel: ViewModel,
            vmProperty: viewmodel => viewmodel.PageParameters.CurrentPage,
            viewProperty: view => view.PageComboBox.SelectedValue,
            vmToViewConverter: vmvalue => vmvalue.ToString(),
            viewToVmConverter: viewvalue => Convert.ToInt32(viewvalue)));

        // Going through SelectedItems runs Delete for every item in a multi-selection, and items
        // that are not ProjectViewModel are skipped. Subscribing to Execute is what starts each
        // command.
        disposable(
            this.ProjectsListView.Events().KeyDown.Select(x => x.Key)
                .Where(x => x == System.Windows.Input.Key.Delete)
                .Do(x =>
                {
                    foreach (object selectedItem in this.ProjectsListView.SelectedItems)
                    {
                        if (selectedItem is ProjectViewModel project)
                        {
                            project.Delete.Execute().Subscribe();
                        }
                    }
                })
                .Subscribe());

        disposable(
            this.ProjectsListView.Events().KeyDown.Select(x => x.Key)
            .Where(x => x == System.Windows.Input.Key.Enter)
            .Do(x =>
            {
                if (this.ProjectsListView.SelectedItem is ProjectViewModel project)
                {
                    // Enter acts only on the single SelectedItem. Its subscription is passed to
                    // the activation callback, so it is released on deactivation.
                    disposable(project.Open.Execute().Subscribe());
                }
            })
            .Subscribe());

        Log.Trace("Exited ViewActivated");
    }
}
