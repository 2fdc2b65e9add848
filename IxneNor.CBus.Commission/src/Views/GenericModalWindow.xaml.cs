/*
 * Drives a modal status window through one-way bindings to GenericModalWindowVM: title, caption,
 * message, status icon, busy overlay and OK button. The bindings are created on each activation
 * and registered through the supplied callback, so they are released when the window deactivates.
 * OperationCompleted decides whether the icon and button are shown and whether the button is
 * enabled. It also decides whether a close request is cancelled, so the window stays open until
 * the view model reports completion.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using Brush = System.Windows.Media.Brush;
using Button = System.Windows.Controls.Button;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for GenericModalWindow.xaml
    /// </summary>
    public partial class GenericModalWindow : BaseReactiveWindow<GenericModalWindowVM>
    {
        #region Construction/Destruction

        public GenericModalWindow()
        {
            InitializeComponent();

            // The callback passed in registers each subscription, so every binding below lasts
            // only for this activation.
            this.WhenActivated(disposables => ViewActivated(disposables));
        }

        #endregion


        #region Methods

        /// <summary>
        /// DataContext takes the ViewModel that is current at activation; a later ViewModel change
        /// is not copied to it here.
        /// </summary>
        public void ViewActivated(Action<IDisposable> d)
        {
            // Bind Xaml materials to View Model
            this.DataContext = ViewModel;

            // front Brushes
            var SEGreenBrush = this.FindResource("SELifeGreenBrush") as Brush;
            // Both brushes are resolved once per activation and captured by the icon colour
            // selector below; FindResource throws if a key is absent.
            var SERedBrush   = this.FindResource("SERedBrush")      as Brush;


            d(this.OneWayBind(ViewModel,
                              vm => vm.WindowTitle,
                              v => v.Title));

            #region Status Icon

            d(this.OneWayBind(ViewModel,
                              vm => vm.IconName,
                              v => v.IconTextBlock.Text));
            d(this.OneWayBind(ViewModel,
                              vm => vm.OperationCompleted,
                              v => v.IconTextBlock.Visibility,
                              x => x
                                  ? Visibility.Visible
                                  : Visibility.Collapsed));
            // Foreground follows OperationSuccess even while the icon is collapsed, so the colour
            // is already correct when completion makes it visible.
            d(this.OneWayBind(ViewModel,
                              vm => vm.OperationSuccess,
                              v => v.IconTextBlock.Foreground,
                              x => x
                                  ? SEGreenBrush
                                  : SERedBrush));

            #endregion


            d(this.OneWayBind(ViewModel,
                              vm => vm.WindowCaption,
                              v => v.CaptionTextBlock.Text));

            d(this.OneWayBind(ViewModel,
                              vm => vm.Message,
                              v => v.MessageTextBlock.Text));

            // The busy overlay follows SpinnerDisplay alone, independent of OperationCompleted.
            d(this.OneWayBind(ViewModel,
                              vm => vm.SpinnerDisplay,
                              v => v.BusyOverlay.Visibility,
                              x => x
                                  ? Visibility.Visible
                                  : Visibility.Collapsed));

            #region Buttons

            d(this.OneWayBind(ViewModel,
                              vm => vm.ButtonText,
                              v => v.OkButton.Content));
            // Controls whether button visible
            d(this.OneWayBind(ViewModel,
                              vm => vm.OperationCompleted,
                              v => v.OkButton.Visibility,
                              x => x
                                  ? Visibility.Visible
                                  : Visibility.Collapsed));
            // Controls whether buttons are enabled/disabled
            d(this.OneWayBind(ViewModel,
                              vm => vm.OperationCompleted,
                              v => v.OkButton.IsEnabled));

            #endregion

            // Wire up Window Closing event to prevent closing when not completed
            d(this.Events()
                  .Closing
                  .Subscribe(args => window_Closing(args)));
        }

        #endregion


        #region Handlers

        /// <summary>
        /// Runs on every close attempt, including the title-bar button and Alt+F4. Cancel is false
        /// once OperationCompleted is true and true otherwise, so closing does nothing while the
        /// operation runs.
        /// </summary>
        private void window_Closing(CancelEventArgs args)
        {
            // Check if the Operation has completed
            if (ViewModel.OperationCompleted)
            {
                // Completed so allow window to close
                args.Cancel = false;
            }
            else
            {
                // Not completed so cancel the window close.
                args.Cancel = true;
            }
        }

        #endregion
    }
}
