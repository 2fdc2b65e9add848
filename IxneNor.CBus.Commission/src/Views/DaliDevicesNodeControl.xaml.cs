/*
 * Code-behind for the DALI devices node view. Each time the view is activated it points its
 * DataContext at the current view model and one-way binds the view model's Title to the
 * WorkspaceTitle text block. The binding is handed to the activation callback, so it is disposed
 * when the view deactivates and rebuilt on the next activation.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using IxneNor.CBus.Commission.ViewModels;
using ReactiveUI;
using NLog;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for DaliDevicesNodeControl.xaml
    /// </summary>
    public partial class DaliDevicesNodeControl : BaseReactiveView<DaliDevicesViewModel>
    {
        /// <summary>
        /// DaliDevicesNodeControl constructor
        /// </summary>
        public DaliDevicesNodeControl()
        {
            Log.Trace("Entered constructor (DaliDevicesNodeControl)");
            InitializeComponent();
            // ViewActivated runs on every activation rather than once, so bindings follow the
            // lifetime of the view being shown.
            this.WhenActivated(ViewActivated);
            Log.Trace("Exited constructor (DaliDevicesNodeControl)");
        }

        private void ViewActivated(Action<IDisposable> disposable)
        {
            Log.Trace("Entered ViewActivated");
            if (disposable is null)
            {
                throw new ArgumentNullException(nameof(disposable));
            }

            // Setting DataContext lets any plain XAML bindings in the control resolve against the
            // same view model that the ReactiveUI bindings use.
            this.DataContext = ViewModel;

            disposable(
                this.OneWayBind(ViewModel,
                                vm => vm.Title,
                                v => v.WorkspaceTitle.Text)
            );
            Log.Trace("Exited ViewActivated");
        }
    }
}
