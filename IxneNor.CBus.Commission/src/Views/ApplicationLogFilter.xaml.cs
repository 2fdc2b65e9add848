/*
 * Drives the log filter panel. The application, group and device combo boxes get their item lists
 * from the view model and two-way bind their selections to it. The apply button runs ApplyCommand.
 * Reset selects the first entry in each combo box.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for ApplicationLogFilter.xaml.
/// </summary>
public partial class ApplicationLogFilter
{
    public ApplicationLogFilter()
    {
        InitializeComponent();
        this.DataContext = ViewModel;
        this.WhenActivated(d => ViewActivated(d));
    }

    private void ViewActivated(Action<IDisposable> d)
    {
        d(this.OneWayBind(ViewModel, vm => vm.ApplicationCollection, v => v.ApplicationComboBox.ItemsSource));
        d(this.OneWayBind(ViewModel, vm => vm.GroupCollection, v => v.GroupComboBox.ItemsSource));
        d(this.OneWayBind(ViewModel, vm => vm.DeviceCollection, v => v.DeviceComboBox.ItemsSource));

        d(this.Bind(ViewModel, vm => vm.SelectedApplication, v => v.ApplicationComboBox.SelectedItem));
        d(this.Bind(ViewModel, vm => vm.SelectedGroup, v => v.GroupComboBox.SelectedItem));
        d(this.Bind(ViewModel, vm => vm.SelectedDevice, v => v.DeviceComboBox.SelectedItem));

        d(this.BindCommand(ViewModel, vm => vm.ApplyCommand, v => v.ApplyButton));

        // Reset only changes the selections. Through the two-way bindings these reach the view
        // model's selected properties, but the filter is not applied until ApplyCommand runs.
        d(ResetButton.Events().Click.Do(_ =>
        {
            ApplicationComboBox.SelectedIndex = 0;
            GroupComboBox.SelectedIndex = 0;
            DeviceComboBox.SelectedIndex = 0;
        }).Subscribe());
    }
}
