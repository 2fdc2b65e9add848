/*
 * Starts the WPF application. OnStartup registers the control library license, then hooks three
 * global exception sources so each one logs a fatal message through NLog. It then shows a splash
 * window and queues a background task that immediately switches back to the UI thread to build and
 * show the main window before closing the splash. The exception handlers only log; the dispatcher
 * handler leaves the exception unhandled, so it still ends the app. Dispose only sets a flag that
 * guards against repeated calls.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ActiproSoftware.Products;
using NLog;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDisposable
    {
        private bool disposed = false;
        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            logger.Fatal(ExceptionHelper.FlattenExceptionMessage(args.Exception, true));
            // Leaving Handled false lets the exception keep propagating after it is logged, so WPF
            // still shuts the application down.
            args.Handled = false;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception ex = (Exception)args.ExceptionObject;
            logger.Fatal(ExceptionHelper.FlattenExceptionMessage(ex, true));
            // IsTerminating records whether the process is about to end; this handler cannot
            // prevent that.
            logger.Fatal($"Runtime terminating = {args.IsTerminating}");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            ActiproLicenseManager.RegisterLicense("Example Licensee", "YOUR-ACTIPRO-LICENSE-KEY");
            DispatcherUnhandledException += Application_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            System.AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            base.OnStartup(e);
            
            var splash = new SplashScreenWindow();
            this.MainWindow = splash;
            splash.Show();

            // Start a task to further initialize the application.
            Task.Factory.StartNew(() =>
            {
                // Resume the initialization on the UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    // The main window is shown and made MainWindow before the splash closes, so a
                    // window stays open throughout and closing the splash does not trigger a
                    // window-based shutdown.
                    var mainWindow = new MainWindow();
                    this.MainWindow = mainWindow;
                    mainWindow.Show();
                    splash.Close();
                });
            });
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            logger.Fatal(ExceptionHelper.FlattenExceptionMessage(e.Exception, true));
            // Marking the exception observed stops it from being escalated when the faulted task
            // is finalized.
            e.SetObserved();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isdisposing)
        {
            if (this.disposed)
                return;

            if (isdisposing)
            {
            }

            this.disposed = true;
        }
    }
}
