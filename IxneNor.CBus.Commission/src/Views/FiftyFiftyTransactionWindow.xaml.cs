/*
 * Shows a ReactiveUI-backed WPF window that lists project devices and network devices in two tree
 * list views, with column titles, optional process information and Yes, No and Cancel buttons. The
 * constructor loads the XAML, attaches a fixed root node to each tree and registers activation. On
 * each activation, ViewActivated binds view-model values and commands to the controls and passes
 * every subscription to the activation callback, so they are disposed when the view deactivates.
 * The window sets its own DialogResult once the view model reports a non-null one.
 */
using IxneNor.CBus.Commission.ViewModels;
using System;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>Interaction logic for FiftyFiftyTransactionWindow.xaml.</summary>
    public partial class FiftyFiftyTransactionWindow : BaseReactiveWindow<FiftyFiftyTransactionViewModel>
    {
        /// <summary>Initializes a new instance of the FiftyFiftyTransactionWindow class.</summary>
        public FiftyFiftyTransactionWindow()
        {
            InitializeComponent();

            // Field initializers have already created the root nodes, so each tree gets a fixed
            // root whose Children the later bindings replace.
            ProjectTreeListView.RootItem = ProjectRootNode;
            NetworkTreeListView.RootItem = NetworkRootNode;

            // Each activation reruns ViewActivated, so bindings are rebuilt after a deactivation
            // rather than piling up.
            this.WhenActivated((System.Action<System.IDisposable> disposables) => ViewActivated(disposables));
        }

        public DaliFiftyReconcileProjectDeviceRowModel ProjectRootNode = new DaliFiftyReconcileProjectDeviceRowModel();
        public DaliFiftyReconcileNetworkDeviceRowModel NetworkRootNode = new DaliFiftyReconcileNetworkDeviceRowModel();

        public void ViewActivated(Action<IDisposable> d)
        {
            Log.Trace("Entered ViewActivated");

            d(
                this.OneWayBind(
                    ViewModel,
                    vm => vm.ProjectDevices,
                    v => v.ProjectRootNode.Children));

            d(
                this.OneWayBind(
                    ViewModel,
                    vm => vm.NetworkDevices,
                    v => v.NetworkRootNode.Children));

            d(this.OneWayBind(
                ViewModel,
                vm => vm.ReconcileColumnTitle,
                v => v.ReconcileDeviceTitleTextBlock.Text));

            d(this.OneWayBind(
                ViewModel,
                vm => vm.ProjectColumnTitle,
                v => v.ProjectDevicesTitleTextBlock.Text));

            d(this.OneWayBind(
                ViewModel,
                vm => vm.LineColumnTitle,
                v => v.LineDevicesTitleTextBlock.Text));

            d(this.OneWayBind(
                ViewModel,
                vm => vm.ProcessInfo,
                v => v.ProcessInformationTextBlock.Text));

            d(this.OneWayBind(
                ViewModel,
                vm => vm.ProcessInfoTitle,
                v => v.ProcessInformationTitleTextBlock.Text));

            // A null or empty ProcessInfo collapses the text block, so it takes no layout space
            // instead of showing blank.
            d(this.OneWayBind(
                ViewModel,
                vm => vm.ProcessInfo,
                v => v.ProcessInformationTextBlock.Visibility,
                c => string.IsNullOrEmpty(c) ? Visibility.Collapsed : Visibility.Visible));

            d(this.OneWayBind(
                ViewModel,
                vm => vm.ProcessInfoTitle,
                v => v.ProcessInformationTitleTextBlock.Visibility,
                c => string.IsNullOrEmpty(c) ? Visibility.Collapsed : Visibility.Visible));

            // Each button's Command is set to the view-model command, so the button's enabled
            // state follows that command's CanExecute.
            d(this.BindCommand(
                ViewModel,
                vm => vm.YesCommand,
                v => v.YesButton));

            d(this.BindCommand(
                ViewModel,
                vm => vm.NoCommand,
                v => v.NoButton));

            d(this.BindCommand(
                ViewModel,
                vm => vm.CancelCommand,
                v => v.CancelButton));

            // WhereNotNull skips null results, so DialogResult is set only once the view model
            // reports true or false.
            d(this.WhenAnyValue(v => v.ViewModel.DialogResult).WhereNotNull().Subscribe(result => DialogResult = result));

            Log.Trace("Entered ViewActivated");
        }
    }
}
