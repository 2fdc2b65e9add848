/*
 * Code-behind for a dialog that lists channels whose software and network dimming modes conflict
 * for one unit. On activation it binds the view model's texts, column headers, title, unit address
 * and dimmer name one-way to the window. It fills the grid from the conflict collection and wires
 * the Yes and No buttons to the Yes and Cancel commands. It also watches the view model's
 * DialogResult and copies it to the window, which is what ends the dialog.
 */
using NLog;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for DimmingModeConflictWindow.xaml
    /// </summary>
    public partial class DimmingModeConflictWindow : BaseReactiveWindow<DimmingModeConflictViewModel>
    {
        public DimmingModeConflictWindow()
        {
            InitializeComponent();
            // The lambda forwards the activation callback to ViewActivated, so each registration
            // there ends when the window deactivates.
            this.WhenActivated(d => ViewActivated(d));
        }

        private void ViewActivated(Action<IDisposable> d)
        {
            Log.Trace("Entered ViewActivated");
            if (d is null)
            {
                throw new ArgumentNullException(nameof(d));
            }

            // WhereNotNull skips the initial null, so only a value set by the view model reaches
            // the window. In WPF, assigning Window.DialogResult closes a window opened with
            // ShowDialog and throws if the window was not shown modally.
            d(
                this.WhenAnyValue(v => v.ViewModel.DialogResult)
                .WhereNotNull()
                .Subscribe(result => this.DialogResult = result)
                );

            // Bind Headings and Text
            d(this.OneWayBind(ViewModel, vm => vm.ConflictDescriptionText, v => v.ConflictDescription.Text));
            d(this.OneWayBind(ViewModel, vm => vm.LEtoTEDescriptionText, v => v.LEtoTEDescription.Text));
            d(this.OneWayBind(ViewModel, vm => vm.TEtoLEDescriptionText, v => v.TEtoLEDescription.Text));
            d(this.OneWayBind(ViewModel, vm => vm.ChannelColumnHeader, v => v.ChannelColumn.Header));
            d(this.OneWayBind(ViewModel, vm => vm.ChannelDimmingModeSoftwareColumnHeader, v => v.ChannelDimmingModeSoftwareColumn.Header));
            d(this.OneWayBind(ViewModel, vm => vm.ChannelDimmingModeNetworkColumnHeader, v => v.ChannelDimmingModeNetworkColumn.Header));
            d(this.OneWayBind(ViewModel, vm => vm.StatusColumnHeader, v => v.StatusColumn.Header));

            //Bind Titles
            d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.Title));

            //Bind Unit Address Number
            d(this.OneWayBind(ViewModel, vm => vm.UnitAddress, v => v.UnitAddress.Text));
            //Bind Dimmer Name
            d(this.OneWayBind(ViewModel, vm => vm.DimmerName, v => v.DimmerNameText.Text));

            // The grid shows one row per item in DimmingModesConflictCollection, and the columns
            // above take their headers from the view model.
            d(this.OneWayBind(ViewModel, vm => vm.DimmingModesConflictCollection, v => v.ConflictDataGrid.ItemsSource));

            d(this.BindCommand(ViewModel, vm => vm.Yes, v => v.YesButton));
            // The No button runs the view model's Cancel command, so both buttons hand control to
            // the view model. Neither button closes the window directly.
            d(this.BindCommand(ViewModel, vm => vm.Cancel, v => v.NoButton));

            Log.Trace("Exited ViewActivated");
        }
    }
}
