/*
 * Groups five Rx schedulers behind one interface, so callers obtain them from a service instance
 * rather than from static scheduler properties.
 */
using System.Reactive.Concurrency;

namespace IxneNor.CBus.Services
{
    public interface ISchedulerService
    {
        IScheduler CurrentThread { get; }
        IScheduler Dispatcher { get; }
        IScheduler Immediate { get; }
        IScheduler NewThread { get; }
        IScheduler ThreadPool { get; }
    }
}
