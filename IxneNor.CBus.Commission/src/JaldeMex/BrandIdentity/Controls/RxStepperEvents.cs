/*
 * Exposes each listed event of a wrapped Stepper as an IObservable, so callers can use Reactive
 * Extensions operators instead of attaching handlers by hand. Every property getter builds a new
 * cold observable with Observable.Create. Subscribing attaches one handler to the matching Stepper
 * event, and disposing the subscription detaches that same handler. The handler forwards the event
 * args unchanged to the subscriber and does not pass the sender. No sequence here ever calls
 * OnCompleted or OnError, so a subscription ends only when it is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Disposables;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Has internal access by default and keeps no state apart from the wrapped control. It has no
    /// members other than the constructor and the per-event properties, and no property caches
    /// anything, so two reads of the same property give two separate observables.
    /// </summary>
    class RxStepperEvents
    {
        /// <summary>
        /// Every subscription adds handlers to this instance's events. Until a subscription is
        /// disposed, the Stepper's delegate list keeps a reference to the handler, and through it
        /// to the subscriber's observer.
        /// </summary>
        readonly Stepper _data;
        
        /// <summary>
        /// Stores the reference without checking it. If null is passed, construction still
        /// succeeds, and the NullReferenceException comes later, when some property's observable is
        /// subscribed and tries to add its handler.
        /// </summary>
        public RxStepperEvents(Stepper data)
        {
            _data = data;
        }
		
        /// <summary>
        /// DragEnter is the pattern that every later property repeats, with only the event name,
        /// args type and delegate type changed. Reading the property attaches nothing; a handler
        /// exists only while a subscription is live.
        /// </summary>
        public IObservable<DragEventArgs> DragEnter
        {
            get
            {
                // The lambda runs once per Subscribe call. Three subscriptions therefore put three
                // handlers on DragEnter, each feeding its own observer, and disposing one
                // subscription leaves the other two attached.
                return Observable.Create<DragEventArgs>(obs =>
                {
                    // The handler is kept in a local so that the lambda given to Disposable.Create
                    // removes this exact delegate instance. A fresh lambda written in the remove
                    // expression would not be equal to the one that was added, and the handler
                    // would stay attached. OnNext runs synchronously on the thread that raises the
                    // event. A subscriber can therefore change e, for example set Handled, before
                    // the rest of the route sees it, and an exception it throws surfaces in the
                    // control's event raising.
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    // Attaching happens during Subscribe itself. Events raised before any
                    // subscription are not buffered or replayed.
                    _data.DragEnter += handler;
                    // Disposing the returned object runs the removal. A second dispose removes
                    // nothing more, because Disposable.Create runs its action only once.
                    return Disposable.Create(() => _data.DragEnter -= handler);
                });
            }
        }
        /// <summary>
        /// Same shape as DragEnter, for the DragLeave event. The DragEventArgs instance is the one
        /// the control raised, so changing Effects or Handled in a subscriber changes what later
        /// handlers on the route see.
        /// </summary>
        public IObservable<DragEventArgs> DragLeave
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.DragLeave += handler;
                    return Disposable.Create(() => _data.DragLeave -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps DragOver. This event can fire many times while a drag hovers, and each firing
        /// becomes one OnNext, so subscribers that do heavy work may want to throttle or sample the
        /// stream.
        /// </summary>
        public IObservable<DragEventArgs> DragOver
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.DragOver += handler;
                    return Disposable.Create(() => _data.DragOver -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps Drop. Each drop gives one OnNext carrying the same DragEventArgs, whose Data holds
        /// the dragged payload for the subscriber to read.
        /// </summary>
        public IObservable<DragEventArgs> Drop
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Drop += handler;
                    return Disposable.Create(() => _data.Drop -= handler);
                });
            }
        }
        /// <summary>
        /// FocusableChanged is a dependency-property change event rather than a routed one. Its
        /// args struct carries OldValue and NewValue but has no Handled flag or Source, and the
        /// sender is dropped, so the values are all a subscriber gets.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.FocusableChanged += handler;
                    return Disposable.Create(() => _data.FocusableChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps GiveFeedback. Subscribers can set UseDefaultCursors and Handled on the shared
        /// args, and because they run inside the handler, the change takes effect before the drag
        /// operation continues.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> GiveFeedback
        {
            get
            {
                return Observable.Create<GiveFeedbackEventArgs>(obs =>
                {
                    GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GiveFeedback += handler;
                    return Disposable.Create(() => _data.GiveFeedback -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps the routed GotFocus event. Since the sender is not forwarded, a subscriber that
        /// needs the element that actually received focus reads e.OriginalSource.
        /// </summary>
        public IObservable<RoutedEventArgs> GotFocus
        {
            get
            {
                return Observable.Create<RoutedEventArgs>(obs =>
                {
                    RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GotFocus += handler;
                    return Disposable.Create(() => _data.GotFocus -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps GotKeyboardFocus. The KeyboardFocusChangedEventArgs carry OldFocus and NewFocus,
        /// which stand in for the sender that this wrapper discards.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus
        {
            get
            {
                return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
                {
                    KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GotKeyboardFocus += handler;
                    return Disposable.Create(() => _data.GotKeyboardFocus -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps GotMouseCapture with the MouseEventHandler delegate. The handler local must use
        /// exactly the event's delegate type for both += and -= to compile.
        /// </summary>
        public IObservable<MouseEventArgs> GotMouseCapture
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GotMouseCapture += handler;
                    return Disposable.Create(() => _data.GotMouseCapture -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps GotStylusCapture. This follows the same subscribe and dispose pairing as
        /// DragEnter, using StylusEventHandler.
        /// </summary>
        public IObservable<StylusEventArgs> GotStylusCapture
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GotStylusCapture += handler;
                    return Disposable.Create(() => _data.GotStylusCapture -= handler);
                });
            }
        }
        /// <summary>
        /// The touch events are declared with the generic EventHandler&lt;TouchEventArgs&gt;, so
        /// the handler uses that type rather than a dedicated touch delegate.
        /// </summary>
        public IObservable<TouchEventArgs> GotTouchCapture
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.GotTouchCapture += handler;
                    return Disposable.Create(() => _data.GotTouchCapture -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsEnabledChanged. As with FocusableChanged, the args are a struct copied into
        /// OnNext, so writing to them would not affect the control; read OldValue and NewValue
        /// only.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsEnabledChanged += handler;
                    return Disposable.Create(() => _data.IsEnabledChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsHitTestVisibleChanged. There is no Handled flag, and every subscriber is
        /// notified independently of the others.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsHitTestVisibleChanged += handler;
                    return Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsKeyboardFocusedChanged, a property-change notification. It pairs with
        /// GotKeyboardFocus and LostKeyboardFocus but arrives as OldValue/NewValue rather than as
        /// routed focus args.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsKeyboardFocusedChanged += handler;
                    return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsKeyboardFocusWithinChanged. Subscribers see a notification each time the boxed
        /// boolean NewValue differs from OldValue, as reported by the control.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsKeyboardFocusWithinChanged += handler;
                    return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsMouseCapturedChanged. The sequence stays open after the capture ends; only
        /// disposing the subscription removes the handler.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsMouseCapturedChanged += handler;
                    return Disposable.Create(() => _data.IsMouseCapturedChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsMouseCaptureWithinChanged. This uses the same
        /// DependencyPropertyChangedEventHandler shape as the other Is…Changed properties.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsMouseCaptureWithinChanged += handler;
                    return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsMouseDirectlyOverChanged. It can fire frequently as the pointer moves across
        /// child elements, and each change is one OnNext.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsMouseDirectlyOverChanged += handler;
                    return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsStylusCapturedChanged, following the same add and remove pairing as the other
        /// dependency-property change wrappers.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsStylusCapturedChanged += handler;
                    return Disposable.Create(() => _data.IsStylusCapturedChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsStylusCaptureWithinChanged. The handler is local to each subscription, so
        /// concurrent subscribers never share a delegate.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsStylusCaptureWithinChanged += handler;
                    return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsStylusDirectlyOverChanged. Nothing is emitted at subscribe time, so a subscriber
        /// wanting the current state must read the control's property separately.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsStylusDirectlyOverChanged += handler;
                    return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps IsVisibleChanged. As with every property here, nothing is emitted at subscribe
        /// time, so a subscriber that needs the current value must read it from the control itself.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsVisibleChanged += handler;
                    return Disposable.Create(() => _data.IsVisibleChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps the bubbling KeyDown event. A subscriber that sets e.Handled stops ordinary
        /// handlers further up the route from receiving it, because the args object is shared.
        /// </summary>
        public IObservable<KeyEventArgs> KeyDown
        {
            get
            {
                return Observable.Create<KeyEventArgs>(obs =>
                {
                    KeyEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.KeyDown += handler;
                    return Disposable.Create(() => _data.KeyDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps KeyUp. The Key and modifier information in KeyEventArgs is the only input context
        /// the subscriber gets, since the sender is dropped.
        /// </summary>
        public IObservable<KeyEventArgs> KeyUp
        {
            get
            {
                return Observable.Create<KeyEventArgs>(obs =>
                {
                    KeyEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.KeyUp += handler;
                    return Disposable.Create(() => _data.KeyUp -= handler);
                });
            }
        }
        /// <summary>
        /// LayoutUpdated uses the plain EventHandler delegate, so the observable's element type is
        /// the base EventArgs, and the args carry no event-specific data.
        /// </summary>
        public IObservable<EventArgs> LayoutUpdated
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LayoutUpdated += handler;
                    return Disposable.Create(() => _data.LayoutUpdated -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps the routed LostFocus event, the counterpart of GotFocus. Its subscription lifetime
        /// is independent of any GotFocus subscription.
        /// </summary>
        public IObservable<RoutedEventArgs> LostFocus
        {
            get
            {
                return Observable.Create<RoutedEventArgs>(obs =>
                {
                    RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LostFocus += handler;
                    return Disposable.Create(() => _data.LostFocus -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps LostKeyboardFocus. OldFocus and NewFocus in the args tell where keyboard focus
        /// went.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus
        {
            get
            {
                return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
                {
                    KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LostKeyboardFocus += handler;
                    return Disposable.Create(() => _data.LostKeyboardFocus -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps LostMouseCapture, pairing with GotMouseCapture. Each needs its own subscription
        /// and its own dispose.
        /// </summary>
        public IObservable<MouseEventArgs> LostMouseCapture
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LostMouseCapture += handler;
                    return Disposable.Create(() => _data.LostMouseCapture -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps LostStylusCapture using StylusEventHandler, following the shared pattern.
        /// </summary>
        public IObservable<StylusEventArgs> LostStylusCapture
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LostStylusCapture += handler;
                    return Disposable.Create(() => _data.LostStylusCapture -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps LostTouchCapture. Like every touch event here, it uses
        /// EventHandler&lt;TouchEventArgs&gt;.
        /// </summary>
        public IObservable<TouchEventArgs> LostTouchCapture
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.LostTouchCapture += handler;
                    return Disposable.Create(() => _data.LostTouchCapture -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps ManipulationBoundaryFeedback. The subscriber receives the live args and can mark
        /// them Handled before the event continues to route.
        /// </summary>
        public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
        {
            get
            {
                return Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
                {
                    EventHandler<ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationBoundaryFeedback += handler;
                    return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps ManipulationCompleted. A manipulation ends with this event, but the observable
        /// does not complete; it keeps waiting for later manipulations.
        /// </summary>
        public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted
        {
            get
            {
                return Observable.Create<ManipulationCompletedEventArgs>(obs =>
                {
                    EventHandler<ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationCompleted += handler;
                    return Disposable.Create(() => _data.ManipulationCompleted -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps ManipulationDelta. Each incremental change is one OnNext carrying that step's
        /// delta, so summing the values gives the running total.
        /// </summary>
        public IObservable<ManipulationDeltaEventArgs> ManipulationDelta
        {
            get
            {
                return Observable.Create<ManipulationDeltaEventArgs>(obs =>
                {
                    EventHandler<ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationDelta += handler;
                    return Disposable.Create(() => _data.ManipulationDelta -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps ManipulationInertiaStarting. Subscribers run synchronously inside the handler, so
        /// inertia settings they write to the args are applied before the event returns.
        /// </summary>
        public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
        {
            get
            {
                return Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
                {
                    EventHandler<ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationInertiaStarting += handler;
                    return Disposable.Create(() => _data.ManipulationInertiaStarting -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps ManipulationStarted, following the same subscribe, add and remove pairing.
        /// </summary>
        public IObservable<ManipulationStartedEventArgs> ManipulationStarted
        {
            get
            {
                return Observable.Create<ManipulationStartedEventArgs>(obs =>
                {
                    EventHandler<ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationStarted += handler;
                    return Disposable.Create(() => _data.ManipulationStarted -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps ManipulationStarting. Because OnNext is synchronous, changes a subscriber makes to
        /// the args, such as the manipulation container or mode, take effect before the event
        /// returns.
        /// </summary>
        public IObservable<ManipulationStartingEventArgs> ManipulationStarting
        {
            get
            {
                return Observable.Create<ManipulationStartingEventArgs>(obs =>
                {
                    EventHandler<ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationStarting += handler;
                    return Disposable.Create(() => _data.ManipulationStarting -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps the bubbling MouseDown event. MouseButtonEventArgs carries ChangedButton and
        /// ClickCount, so one subscription can tell buttons and multi-clicks apart.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseDown += handler;
                    return Disposable.Create(() => _data.MouseDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps MouseEnter, which is a direct event in WPF. It is not raised for child elements
        /// bubbling up, only for the Stepper itself.
        /// </summary>
        public IObservable<MouseEventArgs> MouseEnter
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseEnter += handler;
                    return Disposable.Create(() => _data.MouseEnter -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps MouseLeave, the counterpart of MouseEnter. Combining the two streams is a common
        /// way to track hover state.
        /// </summary>
        public IObservable<MouseEventArgs> MouseLeave
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseLeave += handler;
                    return Disposable.Create(() => _data.MouseLeave -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps MouseLeftButtonDown. If an earlier handler on the route has already marked the
        /// event handled, this handler does not run, because it is attached with += rather than
        /// with handledEventsToo.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseLeftButtonDown += handler;
                    return Disposable.Create(() => _data.MouseLeftButtonDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps MouseLeftButtonUp, with the same handled-event caveat as MouseLeftButtonDown.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseLeftButtonUp += handler;
                    return Disposable.Create(() => _data.MouseLeftButtonUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps MouseMove. It fires for every pointer movement over the control, one OnNext each
        /// time, so operators like Sample or Throttle keep subscriber work bounded.
        /// </summary>
        public IObservable<MouseEventArgs> MouseMove
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseMove += handler;
                    return Disposable.Create(() => _data.MouseMove -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps MouseRightButtonDown. Its handler is separate from the left-button and generic
        /// MouseDown handlers.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseRightButtonDown += handler;
                    return Disposable.Create(() => _data.MouseRightButtonDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps MouseRightButtonUp, following the same pattern as the other button events.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseRightButtonUp += handler;
                    return Disposable.Create(() => _data.MouseRightButtonUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps the generic MouseUp event, which covers every button; read e.ChangedButton to tell
        /// which one.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseUp += handler;
                    return Disposable.Create(() => _data.MouseUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps MouseWheel. The Delta in MouseWheelEventArgs is signed, so positive and negative
        /// values indicate the two scroll directions.
        /// </summary>
        public IObservable<MouseWheelEventArgs> MouseWheel
        {
            get
            {
                return Observable.Create<MouseWheelEventArgs>(obs =>
                {
                    MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseWheel += handler;
                    return Disposable.Create(() => _data.MouseWheel -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps the tunneling PreviewDragEnter. It is raised before DragEnter, so a subscriber
        /// here can set Handled and keep ordinary DragEnter handlers from running.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragEnter
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewDragEnter += handler;
                    return Disposable.Create(() => _data.PreviewDragEnter -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewDragLeave, the tunneling counterpart of DragLeave.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragLeave
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewDragLeave += handler;
                    return Disposable.Create(() => _data.PreviewDragLeave -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewDragOver. Setting Effects here runs before any bubbling DragOver handler
        /// gets a chance to.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragOver
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewDragOver += handler;
                    return Disposable.Create(() => _data.PreviewDragOver -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewDrop. Handling the event here stops ordinary Drop handlers, including
        /// subscribers of the Drop property, from being invoked.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDrop
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewDrop += handler;
                    return Disposable.Create(() => _data.PreviewDrop -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewGiveFeedback, the tunneling form of GiveFeedback.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback
        {
            get
            {
                return Observable.Create<GiveFeedbackEventArgs>(obs =>
                {
                    GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewGiveFeedback += handler;
                    return Disposable.Create(() => _data.PreviewGiveFeedback -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewGotKeyboardFocus. Setting Handled on these args in a subscriber cancels the
        /// focus change before it happens.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
        {
            get
            {
                return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
                {
                    KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewGotKeyboardFocus += handler;
                    return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewKeyDown. Subscribers see keys before KeyDown does, which lets them
        /// intercept keys the Stepper would otherwise consume.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyDown
        {
            get
            {
                return Observable.Create<KeyEventArgs>(obs =>
                {
                    KeyEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewKeyDown += handler;
                    return Disposable.Create(() => _data.PreviewKeyDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewKeyUp, the tunneling form of KeyUp.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyUp
        {
            get
            {
                return Observable.Create<KeyEventArgs>(obs =>
                {
                    KeyEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewKeyUp += handler;
                    return Disposable.Create(() => _data.PreviewKeyUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewLostKeyboardFocus. As with the Got variant, marking it handled can keep
        /// focus from leaving.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
        {
            get
            {
                return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
                {
                    KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewLostKeyboardFocus += handler;
                    return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewMouseDown, which is raised before MouseDown for any button.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseDown += handler;
                    return Disposable.Create(() => _data.PreviewMouseDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewMouseLeftButtonDown, a tunneling event. It still reaches subscribers when
        /// inner handling would suppress the bubbling MouseLeftButtonDown.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseLeftButtonDown += handler;
                    return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewMouseLeftButtonUp, following the same pattern.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseLeftButtonUp += handler;
                    return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewMouseMove. It has the same per-movement frequency as MouseMove but arrives
        /// earlier in the route.
        /// </summary>
        public IObservable<MouseEventArgs> PreviewMouseMove
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseMove += handler;
                    return Disposable.Create(() => _data.PreviewMouseMove -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewMouseRightButtonDown, the tunneling counterpart of MouseRightButtonDown.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseRightButtonDown += handler;
                    return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewMouseRightButtonUp, the tunneling counterpart of MouseRightButtonUp.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseRightButtonUp += handler;
                    return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewMouseUp, which is raised for every button before MouseUp.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseUp += handler;
                    return Disposable.Create(() => _data.PreviewMouseUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewMouseWheel. A subscriber that marks it handled stops MouseWheel handlers
        /// from scrolling.
        /// </summary>
        public IObservable<MouseWheelEventArgs> PreviewMouseWheel
        {
            get
            {
                return Observable.Create<MouseWheelEventArgs>(obs =>
                {
                    MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseWheel += handler;
                    return Disposable.Create(() => _data.PreviewMouseWheel -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewQueryContinueDrag. Subscribers can set Action on the args to continue, drop
        /// or cancel the drag before QueryContinueDrag runs.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag
        {
            get
            {
                return Observable.Create<QueryContinueDragEventArgs>(obs =>
                {
                    QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewQueryContinueDrag += handler;
                    return Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewStylusButtonDown. StylusButtonEventArgs identifies which barrel button
        /// changed.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown
        {
            get
            {
                return Observable.Create<StylusButtonEventArgs>(obs =>
                {
                    StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusButtonDown += handler;
                    return Disposable.Create(() => _data.PreviewStylusButtonDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewStylusButtonUp, the release counterpart of PreviewStylusButtonDown.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp
        {
            get
            {
                return Observable.Create<StylusButtonEventArgs>(obs =>
                {
                    StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusButtonUp += handler;
                    return Disposable.Create(() => _data.PreviewStylusButtonUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewStylusDown. This is the only stylus event here that uses
        /// StylusDownEventArgs, which adds the tap count.
        /// </summary>
        public IObservable<StylusDownEventArgs> PreviewStylusDown
        {
            get
            {
                return Observable.Create<StylusDownEventArgs>(obs =>
                {
                    StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusDown += handler;
                    return Disposable.Create(() => _data.PreviewStylusDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewStylusInAirMove. Like the other move events, it can emit at a high rate.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInAirMove
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusInAirMove += handler;
                    return Disposable.Create(() => _data.PreviewStylusInAirMove -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewStylusInRange, following the shared pattern with StylusEventHandler.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInRange
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusInRange += handler;
                    return Disposable.Create(() => _data.PreviewStylusInRange -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewStylusMove, the tunneling form of StylusMove.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusMove
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusMove += handler;
                    return Disposable.Create(() => _data.PreviewStylusMove -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewStylusOutOfRange, the counterpart of PreviewStylusInRange.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusOutOfRange
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusOutOfRange += handler;
                    return Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewStylusSystemGesture. The args carry the recognised SystemGesture value.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture
        {
            get
            {
                return Observable.Create<StylusSystemGestureEventArgs>(obs =>
                {
                    StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusSystemGesture += handler;
                    return Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewStylusUp, the tunneling counterpart of StylusUp.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusUp
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusUp += handler;
                    return Disposable.Create(() => _data.PreviewStylusUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewTextInput. Subscribers see the composed Text before TextInput fires, and
        /// marking it handled keeps the text from reaching the control's input handling.
        /// </summary>
        public IObservable<TextCompositionEventArgs> PreviewTextInput
        {
            get
            {
                return Observable.Create<TextCompositionEventArgs>(obs =>
                {
                    TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewTextInput += handler;
                    return Disposable.Create(() => _data.PreviewTextInput -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewTouchDown. TouchEventArgs identifies the touch device, so concurrent
        /// fingers can be told apart within one stream.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchDown
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewTouchDown += handler;
                    return Disposable.Create(() => _data.PreviewTouchDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewTouchMove, with EventHandler&lt;TouchEventArgs&gt; as the handler type.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchMove
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewTouchMove += handler;
                    return Disposable.Create(() => _data.PreviewTouchMove -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewTouchUp, which ends a touch sequence. The observable itself stays open.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchUp
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewTouchUp += handler;
                    return Disposable.Create(() => _data.PreviewTouchUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps QueryContinueDrag, the bubbling counterpart of PreviewQueryContinueDrag. A
        /// subscriber can still set Action here if no preview handler has handled the event.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> QueryContinueDrag
        {
            get
            {
                return Observable.Create<QueryContinueDragEventArgs>(obs =>
                {
                    QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.QueryContinueDrag += handler;
                    return Disposable.Create(() => _data.QueryContinueDrag -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps QueryCursor. A subscriber sets Cursor and Handled on the shared args to change the
        /// pointer shown over the Stepper.
        /// </summary>
        public IObservable<QueryCursorEventArgs> QueryCursor
        {
            get
            {
                return Observable.Create<QueryCursorEventArgs>(obs =>
                {
                    QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.QueryCursor += handler;
                    return Disposable.Create(() => _data.QueryCursor -= handler);
                });
            }
        }
        /// <summary>
        /// ValueChange is the Stepper's own event; it is not one of the standard element events,
        /// and it is declared with RoutedEventHandler. Its args are therefore plain
        /// RoutedEventArgs, and a subscriber must read the new value from the control rather than
        /// from the notification.
        /// </summary>
        public IObservable<RoutedEventArgs> ValueChange
        {
            get
            {
                return Observable.Create<RoutedEventArgs>(obs =>
                {
                    RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ValueChange += handler;
                    return Disposable.Create(() => _data.ValueChange -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusButtonDown, the bubbling form of PreviewStylusButtonDown.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonDown
        {
            get
            {
                return Observable.Create<StylusButtonEventArgs>(obs =>
                {
                    StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusButtonDown += handler;
                    return Disposable.Create(() => _data.StylusButtonDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusButtonUp, the bubbling form of PreviewStylusButtonUp.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonUp
        {
            get
            {
                return Observable.Create<StylusButtonEventArgs>(obs =>
                {
                    StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusButtonUp += handler;
                    return Disposable.Create(() => _data.StylusButtonUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusDown. This uses StylusDownEventHandler, matching the declared delegate type,
        /// so the add and remove both compile.
        /// </summary>
        public IObservable<StylusDownEventArgs> StylusDown
        {
            get
            {
                return Observable.Create<StylusDownEventArgs>(obs =>
                {
                    StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusDown += handler;
                    return Disposable.Create(() => _data.StylusDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusEnter, which pairs with StylusLeave for hover tracking.
        /// </summary>
        public IObservable<StylusEventArgs> StylusEnter
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusEnter += handler;
                    return Disposable.Create(() => _data.StylusEnter -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusInAirMove, the bubbling counterpart of PreviewStylusInAirMove.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInAirMove
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusInAirMove += handler;
                    return Disposable.Create(() => _data.StylusInAirMove -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusInRange, following the shared pattern.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInRange
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusInRange += handler;
                    return Disposable.Create(() => _data.StylusInRange -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusLeave, the counterpart of StylusEnter.
        /// </summary>
        public IObservable<StylusEventArgs> StylusLeave
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusLeave += handler;
                    return Disposable.Create(() => _data.StylusLeave -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusMove, one OnNext per reported movement.
        /// </summary>
        public IObservable<StylusEventArgs> StylusMove
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusMove += handler;
                    return Disposable.Create(() => _data.StylusMove -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusOutOfRange, the counterpart of StylusInRange.
        /// </summary>
        public IObservable<StylusEventArgs> StylusOutOfRange
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusOutOfRange += handler;
                    return Disposable.Create(() => _data.StylusOutOfRange -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusSystemGesture, the bubbling form of PreviewStylusSystemGesture.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture
        {
            get
            {
                return Observable.Create<StylusSystemGestureEventArgs>(obs =>
                {
                    StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusSystemGesture += handler;
                    return Disposable.Create(() => _data.StylusSystemGesture -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps StylusUp, the release counterpart of StylusDown.
        /// </summary>
        public IObservable<StylusEventArgs> StylusUp
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusUp += handler;
                    return Disposable.Create(() => _data.StylusUp -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps TextInput. If a preview subscriber or the control has already handled the text,
        /// this handler is not invoked.
        /// </summary>
        public IObservable<TextCompositionEventArgs> TextInput
        {
            get
            {
                return Observable.Create<TextCompositionEventArgs>(obs =>
                {
                    TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.TextInput += handler;
                    return Disposable.Create(() => _data.TextInput -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps TouchDown. Each finger that goes down produces its own OnNext.
        /// </summary>
        public IObservable<TouchEventArgs> TouchDown
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchDown += handler;
                    return Disposable.Create(() => _data.TouchDown -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps TouchEnter, which pairs with TouchLeave.
        /// </summary>
        public IObservable<TouchEventArgs> TouchEnter
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchEnter += handler;
                    return Disposable.Create(() => _data.TouchEnter -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps TouchLeave, the counterpart of TouchEnter.
        /// </summary>
        public IObservable<TouchEventArgs> TouchLeave
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchLeave += handler;
                    return Disposable.Create(() => _data.TouchLeave -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps TouchMove. It can fire rapidly with several touch devices, and each event is one
        /// OnNext.
        /// </summary>
        public IObservable<TouchEventArgs> TouchMove
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchMove += handler;
                    return Disposable.Create(() => _data.TouchMove -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps TouchUp, the bubbling form of PreviewTouchUp.
        /// </summary>
        public IObservable<TouchEventArgs> TouchUp
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchUp += handler;
                    return Disposable.Create(() => _data.TouchUp -= handler);
                });
            }
        }
		
        /// <summary>
        /// Wraps ContextMenuClosing. ContextMenuEventArgs carries the cursor position, which stands
        /// in for the dropped sender.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuClosing
        {
            get
            {
                return Observable.Create<ContextMenuEventArgs>(obs =>
                {
                    ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ContextMenuClosing += handler;
                    return Disposable.Create(() => _data.ContextMenuClosing -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps ContextMenuOpening. A subscriber that sets Handled on the shared args suppresses
        /// the menu, because it runs before the event returns.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuOpening
        {
            get
            {
                return Observable.Create<ContextMenuEventArgs>(obs =>
                {
                    ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ContextMenuOpening += handler;
                    return Disposable.Create(() => _data.ContextMenuOpening -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps DataContextChanged. OldValue and NewValue are the previous and new data context
        /// objects, either of which may be null.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.DataContextChanged += handler;
                    return Disposable.Create(() => _data.DataContextChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Initialized uses the plain EventHandler delegate and is raised once in a control's life.
        /// A subscription made after it has fired never receives anything, and the stream never
        /// completes.
        /// </summary>
        public IObservable<EventArgs> Initialized
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Initialized += handler;
                    return Disposable.Create(() => _data.Initialized -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps Loaded, which WPF can raise more than once if the control is removed from and
        /// re-added to a tree, so each occurrence is an OnNext.
        /// </summary>
        public IObservable<RoutedEventArgs> Loaded
        {
            get
            {
                return Observable.Create<RoutedEventArgs>(obs =>
                {
                    RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Loaded += handler;
                    return Disposable.Create(() => _data.Loaded -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps RequestBringIntoView. A subscriber can mark it handled to keep ancestors from
        /// scrolling the Stepper into view.
        /// </summary>
        public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView
        {
            get
            {
                return Observable.Create<RequestBringIntoViewEventArgs>(obs =>
                {
                    RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.RequestBringIntoView += handler;
                    return Disposable.Create(() => _data.RequestBringIntoView -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps SizeChanged. The args carry both PreviousSize and NewSize, so the change can be
        /// computed without the sender.
        /// </summary>
        public IObservable<SizeChangedEventArgs> SizeChanged
        {
            get
            {
                return Observable.Create<SizeChangedEventArgs>(obs =>
                {
                    SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.SizeChanged += handler;
                    return Disposable.Create(() => _data.SizeChanged -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps SourceUpdated. The args type is written with its full namespace because no using
        /// directive imports System.Windows.Data.
        /// </summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated
        {
            get
            {
                return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
                {
                    EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.SourceUpdated += handler;
                    return Disposable.Create(() => _data.SourceUpdated -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps TargetUpdated, which uses the same fully qualified DataTransferEventArgs as
        /// SourceUpdated.
        /// </summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated
        {
            get
            {
                return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
                {
                    EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TargetUpdated += handler;
                    return Disposable.Create(() => _data.TargetUpdated -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps ToolTipClosing, which pairs with ToolTipOpening.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipClosing
        {
            get
            {
                return Observable.Create<ToolTipEventArgs>(obs =>
                {
                    ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ToolTipClosing += handler;
                    return Disposable.Create(() => _data.ToolTipClosing -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps ToolTipOpening. Setting Handled on the shared args in a subscriber suppresses the
        /// tooltip.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipOpening
        {
            get
            {
                return Observable.Create<ToolTipEventArgs>(obs =>
                {
                    ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ToolTipOpening += handler;
                    return Disposable.Create(() => _data.ToolTipOpening -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps Unloaded. Disposing a subscription made here does not happen automatically on
        /// unload; the subscriber must dispose it for the handler to detach.
        /// </summary>
        public IObservable<RoutedEventArgs> Unloaded
        {
            get
            {
                return Observable.Create<RoutedEventArgs>(obs =>
                {
                    RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Unloaded += handler;
                    return Disposable.Create(() => _data.Unloaded -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps MouseDoubleClick. Its handler is independent of MouseDown, so both streams fire
        /// for the same click, and ClickCount tells them apart.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDoubleClick
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseDoubleClick += handler;
                    return Disposable.Create(() => _data.MouseDoubleClick -= handler);
                });
            }
        }
        /// <summary>
        /// Wraps PreviewMouseDoubleClick, the earlier-raised counterpart of MouseDoubleClick. It is
        /// the last wrapper and follows the same add, forward and remove pattern as every property
        /// above.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseDoubleClick += handler;
                    return Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler);
                });
            }
        }
    }
}
