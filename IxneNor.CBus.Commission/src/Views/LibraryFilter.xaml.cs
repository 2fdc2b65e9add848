/*
 * Connects the library filter view to its view model. On activation it binds the category list and
 * its selection, shows the selected category's criteria and puts the preview count text on the
 * apply button. It also wires the cancel, clear and apply commands. Refresh runs once it is
 * available, and again each time a criteria check box is checked or unchecked.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for LibraryFilter.xaml
    /// </summary>
    public partial class LibraryFilter : BaseReactiveView<LibraryFilterViewModel>
    {
        public LibraryFilter()
        {
            Log.Trace("Entered constructor");
            InitializeComponent();
            DataContext = ViewModel;

            // Bindings are made on activation rather than here, so those handed to the callback
            // are released when the view deactivates.
            this.WhenActivated(disposable => ViewActivated(disposable));
            Log.Trace("Exited constructor");
        }

        private void ViewActivated(Action<IDisposable> disposable)
        {
            Log.Trace("Entered ViewActivated");

            if (disposable is null)
            {
                throw new ArgumentNullException(nameof(disposable));
            }

            disposable(this.OneWayBind(ViewModel, viewmodel => viewmodel.CatalogCategory, 
                view => view.FilterCatalogItemsControl.ItemsSource));

            disposable(this.Bind(ViewModel, viewmodel => viewmodel.SelectedCategory,
                view => view.FilterCatalogItemsControl.SelectedItem));

            // Tracks SelectedCategory, so the criteria list swaps whenever the two-way selection
            // binding above changes it.
            disposable(this.OneWayBind(ViewModel, x => x.SelectedCategory.Items, 
                x => x.FilterCriteriaItemsControl.ItemsSource));

            disposable(this.OneWayBind(ViewModel, viewmodel => viewmodel.PreviewShowResultsCountText, 
                view => view.ApplyButton.Content));

            this.BindCommand(ViewModel, viewmodel => viewmodel.Cancel, view => view.CancelButton);
            this.BindCommand(ViewModel, viewmodel => viewmodel.Clear, view => view.ClearAllButton);
            this.BindCommand(ViewModel, viewmodel => viewmodel.Apply, view => view.ApplyButton);

            // WhenAnyValue emits the current Refresh command and any replacement, and SelectMany
            // executes each one, so Refresh runs on activation.
            disposable(this.WhenAnyValue(x => x.ViewModel.Refresh)
                .SelectMany(command => command.Execute())
                .Subscribe());
            Log.Trace("Exited ViewActivated");
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // A ReactiveUI command's Execute is cold, so Subscribe is what actually runs it.
            ViewModel.Refresh.Execute().Subscribe();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewModel.Refresh.Execute().Subscribe();
        }
    }
}
