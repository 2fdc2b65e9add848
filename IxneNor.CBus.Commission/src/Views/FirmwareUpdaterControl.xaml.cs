/*
 * Drives a WPF firmware-update screen by binding a device list, a refresh progress bar, upgrade
 * and refresh buttons, a device-count caption and two notice panels to the view model. Visibility
 * updates for the notice panels are moved onto the dispatcher scheduler resolved from the Splat
 * locator. When the view activates it starts a device refresh unless the view model reports it is
 * busy. While busy, left clicks on the device list are swallowed.
 */
namespace IxneNor.CBus.Commission.Views {
    using System;
    using System.Reactive.Linq;
    using System.Reactive.Disposables;

    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;

    using ReactiveUI;
    using Splat;
    using DynamicData;

    using ReactiveMarbles.ObservableEvents;

    using IxneNor.CBus.Commission.ViewModels;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Services;

    public partial class FirmwareUpdaterControl : BaseReactiveView<FirmwareUpdaterViewModel> {

        /// <summary>
        /// Its Dispatcher scheduler is used so visibility changes pushed by view-model observables
        /// run on the UI thread.
        /// </summary>
        private readonly ISchedulerService schedulerservice;

        public FirmwareUpdaterControl() {

            InitializeComponent();

            this.schedulerservice = Splat.Locator.Current.GetService < ISchedulerService > ();

            // Bind our DataContext

            this.DataContext = this.ViewModel;

            // Bind our ViewModel to our UI

            this.OneWayBind(this.ViewModel,
                            viewModel => viewModel.Devices,
                            view => view.DevicesListView.ItemsSource);

            // The list and the progress bar toggle in opposite directions. Hidden keeps the list's
            // layout space, so the bar shows in its place while refreshing.
            this.OneWayBind(this.ViewModel,
                            viewModel => viewModel.IsRefreshing,
                            view => view.DevicesListView.Visibility,
                            (refresh) => refresh ? Visibility.Hidden : Visibility.Visible );

            this.OneWayBind(this.ViewModel,
                            viewModel => viewModel.IsRefreshing,
                            view => view.RefreshProgressBar.Visibility,
                            (refresh) => refresh ? Visibility.Visible : Visibility.Hidden );

            this.BindCommand(this.ViewModel, viewModel => viewModel.UpgradeDevices, view => view.UpgradeFirmwareButton);
            this.BindCommand(this.ViewModel, viewModel => viewModel.RefreshDevices, view => view.RefreshButton);

            // Only a count of exactly 1 picks the single caption. Any other value, including 0,
            // uses the multiple caption, with the count formatted into it.
            this.WhenAnyValue(x => x.ViewModel.DeviceCount).Subscribe(count => this.DeviceCountTextBlock.Text = String.Format(count.Equals(1) ? Firmware.Caption_DeviceCount_Single : Firmware.Caption_DeviceCount_Multiple, count));
            // Collapsed, unlike Hidden above, frees the panel's space when there is nothing to
            // show.
            this.WhenAnyValue(x => (x).ViewModel.InfoChannelBank).ObserveOn(scheduler: this.schedulerservice.Dispatcher).Subscribe(canshow => {
                this.ChannelPowerBorder.Visibility = canshow ? Visibility.Visible : Visibility.Collapsed;
            });

            this.WhenAnyValue(x => (x).ViewModel.HaveNonNormalOperatingModesConnected).ObserveOn(scheduler: this.schedulerservice.Dispatcher).Subscribe(havenonnormal => {
                this.NonNormalOperatingModesBorder.Visibility = havenonnormal ? Visibility.Visible : Visibility.Collapsed;
            });

            this.WhenAnyValue(x => (x).ViewModel.HaveNonNormalOperatingModesConnected).ObserveOn(scheduler: this.schedulerservice.Dispatcher).Subscribe(havenonnormal => {
                this.NonNormalOperatingModesBorder.Visibility = havenonnormal ? Visibility.Visible : Visibility.Collapsed;
            });

            // The preview event tunnels down before the list handles the click, so marking it
            // handled stops selection changes.
            this.DevicesListView.Events().PreviewMouseLeftButtonDown.Subscribe(args => this.HandleMouseButtonDown(args));

            this.WhenActivated(disposables => {

                // ReactiveCommand.Execute is cold, so the empty Subscribe is what actually runs
                // the refresh.
                if (this.ViewModel != null && ! this.ViewModel.IsBusy) {
                    this.ViewModel.RefreshDevices.Execute().Subscribe();
                }
            });
        }

        void HandleMouseButtonDown(MouseButtonEventArgs e) {
            // Set to false when idle, so normal click handling proceeds.
            e.Handled = this.ViewModel.IsBusy;
        }
    }
}
