/*
 * Each property returns a fresh Observable.Create on every read, so nothing is attached to the
 * service until Subscribe is called. Each subscriber gets its own handler, and values arrive on
 * the thread that raises the event. The streams never complete or fail; they end only when the
 * subscription is disposed.
 */
using System;
using IxneNor.CBus.CGate.CommandApi;

namespace IxneNor.CBus.Commission.Interfaces
{
    /// <summary>
    /// Exposes each event of an <see cref="ICGateService" /> as an observable, in the way of the
    /// other Rx*Events wrappers: a handler is attached per subscription and detached on dispose.
    /// </summary>
    internal class RxICGateServiceEvents
    {
        /// <summary>
        /// The wrapped service; every subscription adds a handler to it and removes it again on
        /// dispose.
        /// </summary>
        private readonly ICGateService _data;

        public RxICGateServiceEvents(ICGateService data)
        {
            _data = data;
        }

        public IObservable<string> ApplicationLogRecieved
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<string>((obs) =>
                {
                    // Forwards the event argument, here the log line, and drops the sender.
                    EventHandler<string> h = (sender, e) => obs.OnNext(e);
                    _data.ApplicationLogRecieved += h;
                    return System.Reactive.Disposables.Disposable.Create(() => _data.ApplicationLogRecieved -= h);
                });
            }
        }

        public IObservable<EventInterfaceMessage> EventInterfaceMessageReceived
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<EventInterfaceMessage>((obs) =>
                {
                    EventHandler<EventInterfaceMessage> h = (sender, e) => obs.OnNext(e);
                    _data.EventInterfaceMessageReceived += h;
                    return System.Reactive.Disposables.Disposable.Create(() => _data.EventInterfaceMessageReceived -= h);
                });
            }
        }

        public IObservable<EventArgs> CGateConnectionDisrupted
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<EventArgs>((obs) =>
                {
                    // The disruption event carries plain EventArgs, so subscribers learn only that
                    // it happened.
                    EventHandler h = (sender, e) => obs.OnNext(e);
                    _data.CGateConnectionDisrupted += h;
                    return System.Reactive.Disposables.Disposable.Create(() => _data.CGateConnectionDisrupted -= h);
                });
            }
        }
    }
}
