/*
 * Exposes the events of a CommandConnection as Rx observables. Each property builds a new
 * observable with Observable.Create, and nothing attaches to the connection until someone
 * subscribes. Every subscription attaches its own handler, which forwards the event args to OnNext
 * and drops the sender; disposing the subscription detaches that handler. The sequences never
 * complete or fail on their own, and values arrive on whatever thread raises the event.
 */
using System;

namespace IxneNor.CBus.CGate.CommandApi
{
    internal class RxCommandConnectionEvents
    {
        /// <summary>
        /// While a subscription is live, the connection holds its handler and, through it, the
        /// observer, so undisposed subscriptions keep observers reachable for as long as the
        /// connection lives.
        /// </summary>
        private readonly CommandConnection _data;

        public RxCommandConnectionEvents(CommandConnection data)
        {
            _data = data;
        }

        public IObservable<System.ComponentModel.PropertyChangingEventArgs> PropertyChanging
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<System.ComponentModel.PropertyChangingEventArgs>((obs) =>
                {
                    // The handler is kept in a local so the dispose action removes this same
                    // delegate instance; unsubscribing a fresh lambda would leave this one
                    // attached.
                    System.ComponentModel.PropertyChangingEventHandler h=(sender,e)=>obs.OnNext(e);
                    _data.PropertyChanging += h;
                    return System.Reactive.Disposables.Disposable.Create(()=> _data.PropertyChanging -= h);
                });
            }
        }

        public IObservable<System.ComponentModel.PropertyChangedEventArgs> PropertyChanged
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<System.ComponentModel.PropertyChangedEventArgs>((obs) =>
                {
                    System.ComponentModel.PropertyChangedEventHandler h=(sender,e)=>obs.OnNext(e);
                    _data.PropertyChanged += h;
                    return System.Reactive.Disposables.Disposable.Create(()=> _data.PropertyChanged -= h);
                });
            }
        }

        public IObservable<CGateCommandCompletedEventArgs> CommandCompleted
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<CGateCommandCompletedEventArgs>((obs) =>
                {
                    CommandCompletedEventHandler h=(sender,e)=>obs.OnNext(e);
                    _data.CommandCompleted += h;
                    return System.Reactive.Disposables.Disposable.Create(()=> _data.CommandCompleted -= h);
                });
            }
        }

        public IObservable<CGateCommandProgressEventArgs> CommandProgress
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<CGateCommandProgressEventArgs>((obs) =>
                {
                    CommandProgressEventHandler h=(sender,e)=>obs.OnNext(e);
                    _data.CommandProgress += h;
                    return System.Reactive.Disposables.Disposable.Create(()=> _data.CommandProgress -= h);
                });
            }
        }

        /// <summary>
        /// Two subscriptions mean two separate handlers, so each subscriber receives every
        /// disruption once.
        /// </summary>
        public IObservable<System.EventArgs> CGateConnectionDisrupted
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<System.EventArgs>((obs) =>
                {
                    System.EventHandler h=(sender,e)=>obs.OnNext(e);
                    _data.CGateConnectionDisrupted += h;
                    return System.Reactive.Disposables.Disposable.Create(()=> _data.CGateConnectionDisrupted -= h);
                });
            }
        }
    }
}
