/*
 * Turns a delay into an awaitable Task by running a one-shot Rx timer on the supplied scheduler,
 * so that scheduler, not the wall clock, decides when the Task completes.
 */
using System;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace IxneNor.CBus.Core.Classes
{
    public static class TaskUtilities
    {
        public static Task Delay(TimeSpan timeSpan, System.Reactive.Concurrency.IScheduler scheduler) => System.Reactive.Linq.Observable.Timer(timeSpan, scheduler).ToTask();

        public static Task Delay(int millisecondsDelay, System.Reactive.Concurrency.IScheduler scheduler) => System.Reactive.Linq.Observable.Timer(TimeSpan.FromMilliseconds(millisecondsDelay), scheduler).ToTask();
    }
}
