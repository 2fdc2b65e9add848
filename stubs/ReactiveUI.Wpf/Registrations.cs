// Stand-in for ReactiveUI.Wpf: the WPF services ReactiveUI looks up (activation, dependency property changes, UI scheduler).
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ReactiveUI.Wpf
{
    /// <summary>Found and run by ReactiveUI when it initialises (as "ReactiveUI.Wpf.Registrations").</summary>
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            // Where WPF is absent (the plain .NET runtime of the tests) there is nothing to register.
            if (Type.GetType("System.Windows.DependencyObject, WindowsBase") != null)
            {
                RegisterWpf(registerFunction);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void RegisterWpf(Action<Func<object>, Type> registerFunction)
        {
            // Only three services are registered in this stub, whereas ReactiveUI.Wpf's own
            // Registrations also registers others, such as its AutoDataTemplateBindingHook.
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
            registerFunction(() => new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));
            RxApp.MainThreadScheduler = new DispatcherScheduler(Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher);
        }
    }

    /// <summary>A view is active while it is loaded.</summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (view is not FrameworkElement element)
            {
                return Observable.Return(false);
            }

            return Observable.Create<bool>(observer =>
            {
                RoutedEventHandler loaded = (_, _) => observer.OnNext(true);
                RoutedEventHandler unloaded = (_, _) => observer.OnNext(false);
                element.Loaded += loaded;
                element.Unloaded += unloaded;
                observer.OnNext(element.IsLoaded);
                return Disposable.Create(() =>
                {
                    element.Loaded -= loaded;
                    element.Unloaded -= unloaded;
                });
            }).DistinctUntilChanged();
        }
    }

    /// <summary>Observes a WPF dependency property by its "NameProperty" field.</summary>
    public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
            !beforeChanged && typeof(DependencyObject).IsAssignableFrom(type) && FindProperty(type, propertyName) != null ? 4 : 0;

        public IObservable<IObservedChange<object, object?>> GetNotificationForProperty(
            object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var type = sender.GetType();
            var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(FindProperty(type, propertyName), type);
            return Observable.Create<IObservedChange<object, object?>>(observer =>
            {
                EventHandler handler = (_, _) => observer.OnNext(new ObservedChange<object, object?>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, handler));
            });
        }

        private static DependencyProperty? FindProperty(Type type, string propertyName) =>
            type.GetField(propertyName + "Property", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)
                ?.GetValue(null) as DependencyProperty;
    }

    /// <summary>Binds a bool to a Visibility (true: Visible, false: Collapsed) and back.</summary>
    public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType) =>
            (fromType == typeof(bool) && toType == typeof(Visibility)) || (fromType == typeof(Visibility) && toType == typeof(bool)) ? 10 : 0;

        /// <summary>
        /// This stub ignores the conversion hint, so any value that is not true gives Collapsed.
        /// ReactiveUI's converter instead reads a BooleanToVisibilityHint that can invert the
        /// result or use Hidden.
        /// </summary>
        public bool TryConvert(object? from, Type toType, object? conversionHint, out object? result)
        {
            result = toType == typeof(Visibility)
                ? (from is true ? Visibility.Visible : Visibility.Collapsed)
                : from is Visibility.Visible;
            return true;
        }
    }

    /// <summary>Runs work on a WPF dispatcher.</summary>
    public class DispatcherScheduler : LocalScheduler
    {
        private readonly Dispatcher dispatcher;

        public DispatcherScheduler(Dispatcher dispatcher) => this.dispatcher = dispatcher;

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var work = new SingleAssignmentDisposable();
            Action run = () =>
            {
                if (!work.IsDisposed)
                {
                    work.Disposable = action(this, state);
                }
            };
            if (dueTime <= TimeSpan.Zero)
            {
                dispatcher.BeginInvoke(run);
                return work;
            }

            var timer = new Timer(_ => dispatcher.BeginInvoke(run), null, dueTime, Timeout.InfiniteTimeSpan);
            return new CompositeDisposable(timer, work);
        }
    }
}
