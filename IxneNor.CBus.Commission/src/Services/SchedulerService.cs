using System.Reactive.Concurrency;
using System.Threading;
using ReactiveUI;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Implements <see cref="ISchedulerService" /> with the Rx schedulers. Dispatcher runs work on
    /// the thread that created the service (the UI thread, as MainWindow.RegisterServices is run
    /// there); without a synchronisation context it falls back to ReactiveUI's main thread
    /// scheduler.
    /// </summary>
    public class SchedulerService : ISchedulerService
    {
        public SchedulerService()
        {
            this.Dispatcher = SynchronizationContext.Current is { } context
                ? new SynchronizationContextScheduler(context)
                : RxApp.MainThreadScheduler;
        }

        public IScheduler CurrentThread => Scheduler.CurrentThread;

        public IScheduler Dispatcher { get; }

        public IScheduler Immediate => Scheduler.Immediate;

        public IScheduler NewThread => NewThreadScheduler.Default;

        public IScheduler ThreadPool => TaskPoolScheduler.Default;
    }
}
