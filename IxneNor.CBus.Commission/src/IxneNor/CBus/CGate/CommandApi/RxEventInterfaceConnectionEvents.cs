/*
 * Wraps the events of an EventInterfaceConnection as Rx observables. A subscription attaches a
 * handler that forwards each event's args to OnNext, and disposing it removes that same handler,
 * so nothing is attached to the connection before a subscription or after its disposal.
 */
using System;

namespace IxneNor.CBus.CGate.CommandApi
{
    internal class RxEventInterfaceConnectionEvents
    {
        /// <summary>
        /// Each live subscription leaves a handler on this connection, which keeps its observer
        /// reachable until the subscription is disposed.
        /// </summary>
        private readonly EventInterfaceConnection _data;

        public RxEventInterfaceConnectionEvents(EventInterfaceConnection data)
        {
            _data = data;
        }

        public IObservable<System.ComponentModel.PropertyChangingEventArgs> PropertyChanging
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<System.ComponentModel.PropertyChangingEventArgs>((obs) =>
                {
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

        public IObservable<EventInterfaceMessage> MessageReceived
        {
            get
            {
                return System.Reactive.Linq.Observable.Create<EventInterfaceMessage>((obs) =>
                {
                    // The event is EventHandler<EventInterfaceMessage>, so each emitted value is
                    // the message object itself rather than a wrapper.
                    System.EventHandler<EventInterfaceMessage> h=(sender,e)=>obs.OnNext(e);
                    _data.MessageReceived += h;
                    return System.Reactive.Disposables.Disposable.Create(()=> _data.MessageReceived -= h);
                });
            }
        }
    }
}
