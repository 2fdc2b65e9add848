// Stand-in for the WPF part of System.Reactive that ReactiveUI.Wpf brings (net10.0-windows gets System.Reactive's build without it).
using System.Windows.Threading;
using ReactiveUI.Wpf;

namespace System.Reactive.Linq
{
    public static class DispatcherObservable
    {
        /// <summary>Notifies observers on the dispatcher of the thread that calls this.</summary>
        public static IObservable<T> ObserveOnDispatcher<T>(this IObservable<T> source) =>
            source.ObserveOn(new DispatcherScheduler(Dispatcher.CurrentDispatcher));
    }
}
