/*
 * Window that lists support properties grouped by category, with copy and close buttons bound to
 * view model commands. When the view model sets a non-null DialogResult, that value is copied to
 * the window's DialogResult.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using ReactiveUI;
using IxneNor.CBus.Commission.Converters;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views {
    /// <summary>
    ///     Interaction logic for SupportInformationWindow.xaml
    /// </summary>
    public partial class SupportInformationWindow : BaseReactiveWindow<SupportInformationViewModel> {
        public SupportInformationWindow() {
            Log.Trace("Entered constructor");
            InitializeComponent();

            DataContext = ViewModel;

            this.WhenActivated(
                d => ViewActivated(d)
            );

            // WhereNotNull skips the initial unset state, so only an explicit result from the view
            // model is applied to the window.
            this.WhenAnyValue(x => x.ViewModel.DialogResult)
                .WhereNotNull()
                .Subscribe(result => DialogResult = result);

            Log.Trace("Exited constructor");
        }

        private void ViewActivated(Action<System.IDisposable> disposables) {
            Log.Trace("Entered ViewActivated()");

            disposables(
                this.OneWayBind(
                    ViewModel,
                    vm => vm.Information,
                    v => v.SupportPropertiesListView.ItemsSource
                )
            );

            // This must follow the ItemsSource binding above, because the default view is looked
            // up for whatever collection that binding has just assigned.
            var view = (CollectionView)CollectionViewSource.GetDefaultView(SupportPropertiesListView.ItemsSource);
            var converter = new SupportCategoryDescriptionConverter();
            // Items are grouped by their Category property, and the converter turns each category
            // value into the group's description.
            var groupDescription = new PropertyGroupDescription("Category", converter);
            
            view.GroupDescriptions.Add(groupDescription);

            disposables(
                this.BindCommand(
                    ViewModel,
                    vm => vm.Copy,
                    v => v.CopyButton
                )
            );

            disposables(
                this.BindCommand(
                    ViewModel,
                    vm => vm.Close,
                    v => v.CloseButton
                )
            );

            // Focus moves to the list so it takes keyboard input as soon as the window activates.
            SupportPropertiesListView.Focus();
            
            Log.Trace("Exited ViewActivated()");
        }
    }
}
