/*
 * Splash window that shows the product version and build type and closes itself when the caller
 * reports it has finished. The constructor creates its own view model, and the two text bindings
 * are set up each time ReactiveUI activates the view. The progress and finish methods can be
 * called from any thread: each marshals onto the window's dispatcher before touching the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using NLog;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views {
    /// <summary>
    ///     Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow : BaseReactiveWindow<SplashScreenViewModel>, ISplashScreen {
        public SplashScreenWindow() {
            Log.Trace("Entered constructor");

            InitializeComponent();

            // The view model is created here rather than supplied by the caller, so the bindings
            // always read from this instance.
            ViewModel = new SplashScreenViewModel();
            DataContext = ViewModel;

            // Bindings are made on activation, not in the constructor, so they can be torn down
            // when the view deactivates.
            this.WhenActivated(disposable => ViewActivated(disposable));

            Log.Trace("Exited constructor");
        }

        private void ViewActivated(Action<System.IDisposable> disposable) {
            Log.Trace("Entered ViewActivated()");

            try {
                // With no disposal callback the method returns without binding anything, so both
                // text blocks keep their XAML values.
                if (disposable == null) {
                    Log.Debug($"Parameter {nameof(disposable)} is null");
                    return;
                }

                // Passing each binding to the callback ties its lifetime to the activation, so it
                // is disposed when the view deactivates.
                disposable(
                    this.OneWayBind(
                        ViewModel,
                        viewmodel => viewmodel.ProductVersion,
                        view => view.VersionNumberText.Text
                    )
                );

                disposable(
                    this.OneWayBind(
                        ViewModel,
                        viewmodel => viewmodel.BuildType,
                        view => view.VersionTypeText.Text
                    )
                );
            } finally {
                Log.Trace("Exited ViewActivated()");
            }
        }

        public void Initialise(int Current, int Max) {
            Log.Trace("Entered Initialise()");
            Dispatcher.Invoke(() => {
            });
            Log.Trace("Exited Initialise()");
        }

        public void IncProgress() {
            Log.Trace("Entered IncProgress()");
            Dispatcher.Invoke(() => {
            });
            Log.Trace("Exited IncProgress()");
        }

        public void DecProgress() {
            Log.Trace("Entered DecProgress()");
            Dispatcher.Invoke(() => {
            });
            Log.Trace("Exited DecProgress()");
        }

        public void Finished() {
            Log.Trace("Entered Finished()");

            // WPF windows may only be closed on their owning thread. CheckAccess is true when the
            // caller is already on it, so Close runs directly; otherwise Invoke runs it there and
            // blocks until it is done.
            if (Dispatcher.CheckAccess()) {
                Close();
            } else {
                Dispatcher.Invoke(() => {
                    Close();
                });
            }
            Log.Trace("Exited Finished()");
        }

        /// <summary>
        /// Supplies the NLog logger, named after this class, that this window uses.
        /// </summary>
        public override Logger GetClassLogger() {
            return LogManager.GetCurrentClassLogger();
        }
    }
}
