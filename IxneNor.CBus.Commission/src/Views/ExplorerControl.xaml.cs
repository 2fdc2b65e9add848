/*
 * Code-behind for a WPF explorer tree view whose state lives in an ExplorerViewModel. Each time
 * the view is activated it binds the node list, search text and selection to the view model, and
 * wires the Add and Delete commands to three menu items each. It also makes a right-click focus
 * the tree node under the pointer, shows the add-network dialog when the view model asks for it,
 * and runs the Refresh command. All subscriptions are handed to the activation callback, so they
 * end when the view deactivates.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Commission.ViewModels;
using NLog;
using System.Reactive;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Threading;

namespace IxneNor.CBus.Commission.Views;

public partial class ExplorerControl : BaseReactiveView<ViewModels.Projects.ExplorerViewModel>
{

    /// <summary>
    /// Default constructor
    /// </summary>
    public ExplorerControl()
    {
        Log.Trace("Entered constructor (ExplorerControl)");
        InitializeComponent();
        // ReactiveUI calls ViewActivated on every activation and disposes what it registered on
        // deactivation.
        this.WhenActivated(disposable => ViewActivated(disposable));
        Log.Trace("Exited constructor (ExplorerControl)");
    }

    private void ViewActivated(Action<IDisposable> disposable)
    {
        Log.Trace("Entered ViewActivated");
        if (disposable == null)
        {
            throw new ArgumentNullException(nameof(disposable));
        }

        // Plain XAML bindings resolve against the same view model as the ReactiveUI bindings.
        DataContext = ViewModel;

        disposable(this.OneWayBind(ViewModel, viewmodel => viewmodel.Nodes, view => view.ExplorerControlTreeView.ItemsSource));
        disposable(this.Bind(ViewModel, viewmodel => viewmodel.SearchText, view => view.SearchTextBox.Text));
        // The hard cast requires every tree item to be a BaseExplorerNodeModel; a null selection
        // passes through as null.
        disposable(this.WhenAnyValue(x => x.ExplorerControlTreeView.SelectedItem).Subscribe(x => ViewModel.SelectedNode = (ViewModels.Projects.BaseExplorerNodeModel)x));
        // Binding one command to several menu items keeps their enabled state in step with its
        // CanExecute.
        disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Add, view => view.AddMenuItem));
        disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Add, view => view.OptionAddMenuItem));
        disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Add, view => view.TreeAddMenuItem));
        disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Delete, view => view.DeleteMenuItem));
        disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Delete, view => view.OptionDeleteMenuItem));
        disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Delete, view => view.TreeDeleteMenuItem));
        // Wrapping the event in an observable lets disposal detach the handler when the view
        // deactivates.
        disposable(Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(rce => ExplorerControlTreeView.PreviewMouseRightButtonDown += rce, rce => ExplorerControlTreeView.PreviewMouseRightButtonDown -= rce).Subscribe(args => ExplorerControlTreeViewPreviewMouseRightButtonDown(args.EventArgs)));

        disposable(Interactions.DisplaySecondaryWindow.RegisterHandler(interaction => HandleDisplaySecondaryWindow(interaction)));

        // Refresh runs once with its first value and again whenever the view model swaps in a new
        // command instance.
        disposable(this.WhenAnyValue(x => x.ViewModel!.Refresh).SelectMany(x => x.Execute()).Subscribe());

        Log.Trace("Exited ViewActivated");
    }

    private void ExplorerControlTreeViewPreviewMouseRightButtonDown(MouseButtonEventArgs eventArgs)
    {
        Log.Trace("Entered ExplorerControlTreeViewPreviewMouseRightButtonDown");
        // Acts only on a plain right-click, not while the left button is also held.
        if (eventArgs.RightButton == MouseButtonState.Pressed && eventArgs.LeftButton == MouseButtonState.Released)
        {
            TreeViewItem? treeViewItem = GetTreeViewItemParent(eventArgs.OriginalSource);
            if (treeViewItem != null)
            {
                // Marks the event handled and focuses the item, which in WPF also selects it, so
                // SelectedNode follows the right-clicked node.
                eventArgs.Handled = true;
                treeViewItem?.Focus();
            }
        }
        Log.Trace($"Exited {nameof(ExplorerControlTreeViewPreviewMouseRightButtonDown)}");
    }

    private static TreeViewItem? GetTreeViewItemParent(object child)
    {
        DependencyObject? parent;
        // Starts at the parent of the clicked element and walks up until it meets a TreeViewItem,
        // a null parent or a non-DependencyObject. A click on text inside an item's template
        // returns that item.
        while ((child != null) && ((parent = child as DependencyObject) != null))
        {
            child = VisualTreeHelper.GetParent(parent);
            if (child is TreeViewItem targetFrameworkElement)
            {
                return targetFrameworkElement;
            }
        }

        return null;
    }

    private void HandleDisplaySecondaryWindow(IInteractionContext<SecondaryWindowArgs, object?> interaction)
    {
        Log.Trace("Entered HandleDisplaySecondaryWindow()");
        // Only AddNetwork is handled; other window types get no output here.
        if (interaction.Input.WindowType == SecondaryWindow.AddNetwork)
        {
            var popup = new NewNetworkWindow
            {
                ViewModel = new ViewModels.NewNetworkViewModel(),
                Owner = Window.GetWindow(this)
            };

            // Blocks until the dialog closes and yields true, false or null.
            bool? result = popup.ShowDialog();

            // pass the result (if any) back to the ViewModel
            interaction.SetOutput(result);
        }
        Log.Trace("Exited HandleDisplaySecondaryWindow()");
    }

    /// <summary>
    /// Expands every generated container and returns how many it expanded. For two roots with three
    /// children each, it returns 2 + 6 = 8. UpdateLayout creates the child containers before the
    /// recursion looks them up.
    /// </summary>
    private int ExpandAllNodes(TreeView tree, ItemsControl parent)
    {
        int count = 0;
        foreach (object item in parent.Items)
        {
            DependencyObject? container = parent.ItemContainerGenerator.ContainerFromItem(item);
            if (container is TreeViewItem treeViewItem)
            {
                treeViewItem.IsExpanded = true;
                ++count;
            }
        }

        // Update the layout to ensure the template application is finished
        tree.UpdateLayout();

        // Next, for every item that we currently have, check to see if it too has sub-nodes that need expanding.
        foreach (object o in parent.Items)
        {
            DependencyObject? container = parent.ItemContainerGenerator.ContainerFromItem(o);
            if (container is ItemsControl subparent)
            {
                count += ExpandAllNodes(tree, subparent);
            }
        }

        return count;
    }

}
