/*
 * Shows the C-Bus settings as toggle switches and one drop-down, kept in step with the view model
 * through ReactiveUI bindings. The constructor loads the XAML, sets the data context and defers
 * all bindings to activation. Each setting pairs a two-way binding on its Current value with
 * one-way bindings on IsModified. IsModified shows a changed marker and bolds that setting's
 * label, so the user can see which values differ from what was loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for CBusSettingsControl.xaml
    /// </summary>
    public partial class CBusSettingsControl : BaseReactiveView<CBusSettingsViewModel>
    {
        public CBusSettingsControl()
            : base()
        {
            Log.Trace("Entered constructor (CBusSettingsControl)");

            InitializeComponent();

            // Assigned after InitializeComponent so that any XAML bindings resolve against the
            // same view model object that the reactive bindings below use.
            DataContext = ViewModel;

            // Bindings are made in the activation callback rather than here, so they attach only
            // once the view is activated. The disposable action is passed through to
            // ViewActivated.
            this.WhenActivated((Action<IDisposable> disposable) => ViewActivated(disposable));

            Log.Trace("Exited constructor (CBusSettingsControl)");
        }

        private void ViewActivated(Action<IDisposable> disposable)
        {
            // Every setting repeats one three-binding pattern. Editing the control writes Current,
            // and a change to IsModified flips both the marker's visibility and the label's
            // weight.
            this.Bind(ViewModel, vm => vm.LiveLevels.Current, view => view.LiveLevelsToggleSwitch.IsChecked);
            // Hidden rather than Collapsed keeps the marker's layout space, so rows don't shift
            // when a value becomes modified.
            this.OneWayBind(ViewModel, vm => vm.LiveLevels.IsModified, view => view.LiveLevelChangedTextBlock.Visibility, x => x ? Visibility.Visible : Visibility.Hidden);
            this.OneWayBind(ViewModel, vm => vm.LiveLevels.IsModified, view => view.LiveLevelTextBlock.FontWeight, x => x ? FontWeights.DemiBold : FontWeights.Normal);

            this.Bind(ViewModel, vm => vm.ApplicationLog.Current, view => view.ApplicationLogToggleSwitch.IsChecked);
            this.OneWayBind(ViewModel, vm => vm.ApplicationLog.IsModified, view => view.ApplicationLogChangedTextBlock.Visibility, x => x ? Visibility.Visible : Visibility.Hidden);
            this.OneWayBind(ViewModel, vm => vm.ApplicationLog.IsModified, view => view.ApplicationLogTextBlock.FontWeight, x => x ? FontWeights.DemiBold : FontWeights.Normal);

            this.Bind(ViewModel, vm => vm.AllowUserDefinedApplication.Current, view => view.UdApplicationToggleSwitch.IsChecked);
            this.OneWayBind(ViewModel, vm => vm.AllowUserDefinedApplication.IsModified, view => view.UdApplicationChangedTextBlock.Visibility, x => x ? Visibility.Visible : Visibility.Hidden);
            this.OneWayBind(ViewModel, vm => vm.AllowUserDefinedApplication.IsModified, view => view.UdApplicationTextBlock.FontWeight, x => x ? FontWeights.DemiBold : FontWeights.Normal);

            this.Bind(ViewModel, vm => vm.AllowULegacyApplication.Current, view => view.LegacyApplicationToggleSwitch.IsChecked);
            this.OneWayBind(ViewModel, vm => vm.AllowULegacyApplication.IsModified, view => view.LegacyApplicationChangedTextBlock.Visibility, x => x ? Visibility.Visible : Visibility.Hidden);
            this.OneWayBind(ViewModel, vm => vm.AllowULegacyApplication.IsModified, view => view.LegacyApplicationTextBlock.FontWeight, x => x ? FontWeights.DemiBold : FontWeights.Normal);

            // The enum value becomes a SelectedIndex through ToInt and comes back through
            // ParseEnum, so the order of the ComboBox items must agree with those conversions.
            this.Bind(ViewModel, viewmodel => viewmodel.TagDisplayFormat.Current, view => view.TagDisplayComboBox.SelectedIndex, x => x.ToInt(), x => x.ParseEnum<CBus.Services.TagDisplayFormat>());
            this.OneWayBind(ViewModel, vm => vm.TagDisplayFormat.IsModified, view => view.TagDisplayChangedTextBlock.Visibility, x => x ? Visibility.Visible : Visibility.Hidden);
            this.OneWayBind(ViewModel, vm => vm.TagDisplayFormat.IsModified, view => view.TagDisplayTextBlock.FontWeight, x => x ? FontWeights.DemiBold : FontWeights.Normal);
        }
    }
}
