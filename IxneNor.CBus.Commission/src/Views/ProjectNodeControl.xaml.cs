/*
 * Shows a project node's title by binding the view model's Title to the WorkspaceTitle text on
 * each activation. The binding is handed to the activation callback so it is released on
 * deactivation.
 */
namespace IxneNor.CBus.Commission.Views;

using System;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;

public partial class ProjectNodeControl : BaseReactiveView<ProjectNodeViewModel>
{
    public ProjectNodeControl()
    {
        Log.Trace("Entered constructor (ProjectNodeControl)");

        this.InitializeComponent();

        this.WhenActivated(disposable => this.ViewActivated(disposable));

        Log.Trace("Exited constructor (ProjectNodeControl)");
    }

    private void ViewActivated(Action<IDisposable> disposable)
    {
        Log.Trace("Entered ViewActivated");

        if (disposable == null)
        {
            throw new ArgumentNullException(nameof(disposable));
        }

        // DataContext is set on activation, so XAML bindings use the same view model as the
        // ReactiveUI bindings below.
        this.DataContext = this.ViewModel;

        disposable(
            this.OneWayBind(
                viewModel: this.ViewModel!,
                vmProperty: viewModel => viewModel.Title,
                viewProperty: view => view.WorkspaceTitle.Text));

        Log.Trace("Exited ViewActivated");
    }
}
