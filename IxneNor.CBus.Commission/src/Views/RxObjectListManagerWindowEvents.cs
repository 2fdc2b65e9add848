/*
 * Exposes each event of the ObjectListManagerWindow it is given as an IObservable of that event's
 * argument type, so Rx operators can compose the window's input, focus, drag-and-drop, layout and
 * lifecycle notifications. Every property getter builds a fresh cold observable with
 * Observable.Create, and nothing touches the window until something subscribes. Each subscription
 * attaches its own handler, which forwards the event arguments to the observer and drops the
 * sender. Disposing the subscription detaches exactly that handler. The window reference is the
 * only state the streams share. No stream ever completes or errors on its own, so a subscriber
 * receives values until it disposes its subscription.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;


// ReSharper disable once CheckNamespace
namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Wraps one window instance and holds no subscriptions itself. Discarding the wrapper
    /// therefore detaches nothing: each subscription's disposal action still references the
    /// wrapper, and only disposing that subscription removes its handler.
    /// </summary>
    internal class RxObjectListManagerWindowEvents
    {
        /// <summary>
        /// Every += and -= below targets this field. Because it is readonly, a subscription and its
        /// later disposal always address the same window, so a handler is removed from the same
        /// object it was added to.
        /// </summary>
        readonly ObjectListManagerWindow _data;
        /// <summary>
        /// Only stores the reference. No handler is attached here, so creating the wrapper has no
        /// effect on the window until a property's observable is subscribed.
        /// </summary>
        public RxObjectListManagerWindowEvents(ObjectListManagerWindow data)
        {
			_data = data;
        }

        /// <summary>
        /// Each subscriber receives one value for every drag that enters the window, or enters an
        /// element inside it when that element has not already handled DragEnter. The dragged
        /// payload is in e.Data.
        /// </summary>
        public IObservable<System.Windows.DragEventArgs> DragEnter
        {
			// The handler is kept in a local so that the disposal lambda passes the identical
			// delegate to -=. Writing a new lambda there would match nothing and leave the handler
			// attached. Disposable.Create runs its action at most once, so disposing twice removes
			// the handler only once.
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DragEnter -= handler); }); }
        }

        /// <summary>
        /// The getter returns a new observable on every call. Two subscriptions, whether to one
        /// returned instance or to two, add two separate handlers, and each of them sees every
        /// DragLeave raised while it is attached.
        /// </summary>
        public IObservable<System.Windows.DragEventArgs> DragLeave
        {
			// Observable.Create runs this lambda on every Subscribe call and attaches the handler
			// before Subscribe returns. Any DragLeave raised after that point reaches the
			// observer; nothing raised before it is replayed.
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DragLeave -= handler); }); }
        }

        /// <summary>
        /// WPF raises DragOver repeatedly while the pointer moves over the window during a drag.
        /// Operators such as Throttle change how often observers see a value, not how often WPF
        /// raises the event.
        /// </summary>
        public IObservable<System.Windows.DragEventArgs> DragOver
        {
			// OnNext runs synchronously inside the WPF event raise. An observer that sets
			// e.Effects or e.Handled here therefore changes the drag's outcome. After an ObserveOn
			// hop to another scheduler, the same assignment would happen after the event had
			// already returned.
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragOver += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DragOver -= handler); }); }
        }

        /// <summary>
        /// e.GetPosition(element) gives the drop point in that element's coordinates. The e.Effects
        /// value set by an observer is what the drag source is told the drop did.
        /// </summary>
        public IObservable<System.Windows.DragEventArgs> Drop
        {
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.Drop += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Drop -= handler); }); }
        }

        /// <summary>
        /// DependencyPropertyChangedEventArgs is a struct, so each observer receives its own copy
        /// with OldValue and NewValue, for example false and true when Focusable is switched on.
        /// These args have no Handled flag.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> FocusableChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.FocusableChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.FocusableChanged -= handler); }); }
        }

        /// <summary>
        /// Raised on the drag source repeatedly during a drag started from this window. An observer
        /// can set e.UseDefaultCursors to false, set e.Handled to true and set its own cursor.
        /// </summary>
        public IObservable<System.Windows.GiveFeedbackEventArgs> GiveFeedback
        {
			get { return Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs => { System.Windows.GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); _data.GiveFeedback += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GiveFeedback -= handler); }); }
        }

        /// <summary>
        /// Attaching with += registers the handler for unhandled routed events only. If an element
        /// inside the window marks GotFocus handled, this stream does not see that event.
        /// </summary>
        public IObservable<System.Windows.RoutedEventArgs> GotFocus
        {
			get { return Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotFocus -= handler); }); }
        }

        /// <summary>
        /// GotKeyboardFocus bubbles, so values arrive when keyboard focus moves onto any element
        /// inside the window, not only the window itself. e.OldFocus and e.NewFocus name the two
        /// elements involved.
        /// </summary>
        public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus
        {
			get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotKeyboardFocus -= handler); }); }
        }

        /// <summary>
        /// Emits when the window or an element in it captures the mouse, for example after a
        /// CaptureMouse call. While capture lasts, later mouse events go to that element even when
        /// the pointer is outside its bounds.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture
        {
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotMouseCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotMouseCapture -= handler); }); }
        }

        /// <summary>
        /// The stylus counterpart of GotMouseCapture: it emits when an element in the window
        /// captures the stylus.
        /// </summary>
        public IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotStylusCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotStylusCapture -= handler); }); }
        }

        /// <summary>
        /// Emits when an element in the window captures a touch device. Later events from that
        /// finger then go to the capturing element.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture
        {
			// Touch events are declared with EventHandler<TouchEventArgs> rather than a dedicated
			// delegate type, so the local handler uses that generic type; a delegate of another
			// type would not compile against the event.
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.GotTouchCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotTouchCapture -= handler); }); }
        }

        /// <summary>
        /// NewValue is a boxed bool. IsEnabled also follows the parent's value, so this stream
        /// emits when the window becomes disabled for either reason.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsEnabledChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsEnabledChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsEnabledChanged -= handler); }); }
        }

        /// <summary>
        /// Emits OldValue and NewValue of IsHitTestVisible. While the property is false the window
        /// takes no mouse input, so the mouse streams below stay silent.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsHitTestVisibleChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler); }); }
        }

        /// <summary>
        /// Tracks keyboard focus on the window element itself only. When focus moves to a child
        /// control, this property turns false even though focus is still inside the window.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsKeyboardFocusedChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler); }); }
        }

        /// <summary>
        /// Example: moving focus from one text box to another inside the window produces no value,
        /// because the property stays true. Switching to another application flips it to false.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsKeyboardFocusWithinChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler); }); }
        }

        /// <summary>
        /// Emits when the window element itself gains or loses mouse capture. Capture held by a
        /// child is reported by IsMouseCaptureWithinChanged instead.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseCapturedChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseCapturedChanged -= handler); }); }
        }

        /// <summary>
        /// True while the window or any descendant holds mouse capture, so a child capturing and
        /// then releasing the mouse produces one true value and one false value.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseCaptureWithinChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler); }); }
        }

        /// <summary>
        /// Follows the pointer over the window's own surface only. Moving onto a child drawn over
        /// it turns the value false even though the pointer is still inside the window.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseDirectlyOverChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler); }); }
        }

        /// <summary>
        /// The stylus versions of the capture and directly-over properties follow the same rules as
        /// their mouse counterparts above, with their own stylus capture state.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusCapturedChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusCapturedChanged -= handler); }); }
        }

        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusCaptureWithinChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler); }); }
        }

        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusDirectlyOverChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler); }); }
        }

        /// <summary>
        /// IsVisible also reflects whether the window is shown at all: for example, NewValue is
        /// true after Show and false after Hide or once the window is minimized.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsVisibleChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsVisibleChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsVisibleChanged -= handler); }); }
        }

        /// <summary>
        /// e.Key names the key pressed. For combinations with Alt it is Key.System, and the actual
        /// key is in e.SystemKey.
        /// </summary>
        public IObservable<System.Windows.Input.KeyEventArgs> KeyDown
        {
			get { return Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.KeyDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.KeyDown -= handler); }); }
        }

        /// <summary>
        /// When a key auto-repeats, several KeyDown values arrive with e.IsRepeat true, but only
        /// one KeyUp arrives at release.
        /// </summary>
        public IObservable<System.Windows.Input.KeyEventArgs> KeyUp
        {
			get { return Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.KeyUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.KeyUp -= handler); }); }
        }

        /// <summary>
        /// LayoutUpdated is a plain CLR event, not a routed one. WPF raises it after layout passes
        /// anywhere in the tree, so it can fire often and for changes unrelated to this window.
        /// </summary>
        public IObservable<System.EventArgs> LayoutUpdated
        {
			// Events typed with EventArgs use the non-generic EventHandler delegate. Their values
			// carry no data, so each one only signals that the event happened.
			get { return Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.LayoutUpdated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LayoutUpdated -= handler); }); }
        }

        /// <summary>
        /// Reports loss of logical focus within the window's focus scope. This can differ from
        /// keyboard focus, which LostKeyboardFocus tracks.
        /// </summary>
        public IObservable<System.Windows.RoutedEventArgs> LostFocus
        {
			get { return Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostFocus -= handler); }); }
        }

        /// <summary>
        /// e.NewFocus is the element receiving keyboard focus, or null when focus leaves the
        /// window's elements entirely.
        /// </summary>
        public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus
        {
			get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostKeyboardFocus -= handler); }); }
        }

        /// <summary>
        /// Emits when capture ends, whether through ReleaseMouseCapture or because another window
        /// took the mouse. Paired with GotMouseCapture, it brackets a captured drag gesture.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture
        {
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostMouseCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostMouseCapture -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostStylusCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostStylusCapture -= handler); }); }
        }

        /// <summary>
        /// Emits when a touch device releases capture, for example when the finger lifts after a
        /// captured gesture.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture
        {
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.LostTouchCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostTouchCapture -= handler); }); }
        }

        /// <summary>
        /// Raised when a manipulation pushes content past its limits. e.BoundaryFeedback describes
        /// the overshoot, and the observer can use it to move the window in response.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
        {
			get { return Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationBoundaryFeedback += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler); }); }
        }

        /// <summary>
        /// The manipulation streams stay silent unless IsManipulationEnabled is true on the window
        /// or an element inside it. ManipulationCompleted emits once per gesture, with
        /// e.TotalManipulation describing the whole gesture.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted
        {
			get { return Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationCompleted += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationCompleted -= handler); }); }
        }

        /// <summary>
        /// e.DeltaManipulation holds the change since the previous value. For example, spreading
        /// two fingers apart yields a Scale above 1 and a Translation near zero.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta
        {
			get { return Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationDelta += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationDelta -= handler); }); }
        }

        /// <summary>
        /// An observer can set deceleration values on e.TranslationBehavior or e.RotationBehavior
        /// here. This works only because OnNext runs before the event returns and before inertia
        /// starts.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
        {
			get { return Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationInertiaStarting += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationInertiaStarting -= handler); }); }
        }

        /// <summary>
        /// e.ManipulationOrigin gives the starting point of the gesture.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted
        {
			get { return Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationStarted += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationStarted -= handler); }); }
        }

        /// <summary>
        /// The first manipulation event of a gesture. An observer can set e.ManipulationContainer
        /// or e.Mode here to restrict the manipulation, for example to translation only.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting
        {
			get { return Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationStarting += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationStarting -= handler); }); }
        }

        /// <summary>
        /// Bubbles for any mouse button, and e.ChangedButton says which one. The left-button and
        /// right-button streams below each report only one button.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseDown -= handler); }); }
        }

        /// <summary>
        /// MouseEnter and MouseLeave are direct events: they are raised on the window alone when
        /// the pointer crosses its boundary, not bubbled up from children.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> MouseEnter
        {
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseEnter -= handler); }); }
        }

        public IObservable<System.Windows.Input.MouseEventArgs> MouseLeave
        {
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeave -= handler); }); }
        }

        /// <summary>
        /// e.ClickCount counts rapid presses: it is 1 on a single click and 2 on the second press
        /// of a double click, so filtering on ClickCount == 2 picks out double clicks.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeftButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeftButtonDown -= handler); }); }
        }

        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeftButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeftButtonUp -= handler); }); }
        }

        /// <summary>
        /// Emits for every pointer movement over the window. e.GetPosition(element) converts the
        /// point into that element's coordinates, and e.LeftButton tells whether a drag is in
        /// progress.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> MouseMove
        {
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseMove -= handler); }); }
        }

        /// <summary>
        /// Direct events like this one are raised for the window element itself, so clicks on
        /// children arrive here through the window's own class handling of MouseDown.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseRightButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseRightButtonDown -= handler); }); }
        }

        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseRightButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseRightButtonUp -= handler); }); }
        }

        /// <summary>
        /// Pairs with MouseDown. If another element captured the mouse in between, the release is
        /// routed to that element instead.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseUp -= handler); }); }
        }

        /// <summary>
        /// e.Delta is positive when the wheel turns away from the user and negative when it turns
        /// toward the user. One notch on a standard wheel gives 120 or -120, so Delta / 120 counts
        /// notches.
        /// </summary>
        public IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel
        {
			get { return Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs => { System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseWheel += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseWheel -= handler); }); }
        }

        /// <summary>
        /// Preview events tunnel from the window down toward the source element before their
        /// bubbling counterparts rise back up. This stream sees a drag before any child does, and
        /// setting e.Handled here hides DragEnter from ordinary handlers.
        /// </summary>
        public IObservable<System.Windows.DragEventArgs> PreviewDragEnter
        {
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragEnter -= handler); }); }
        }

        public IObservable<System.Windows.DragEventArgs> PreviewDragLeave
        {
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragLeave -= handler); }); }
        }

        public IObservable<System.Windows.DragEventArgs> PreviewDragOver
        {
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragOver += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragOver -= handler); }); }
        }

        /// <summary>
        /// A tunneling Drop. Handling it here keeps child elements from receiving the drop at all.
        /// </summary>
        public IObservable<System.Windows.DragEventArgs> PreviewDrop
        {
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDrop += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDrop -= handler); }); }
        }

        /// <summary>
        /// Runs before GiveFeedback on the drag source, so cursor choices made here win over
        /// handlers of the bubbling event.
        /// </summary>
        public IObservable<System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback
        {
			get { return Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs => { System.Windows.GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewGiveFeedback += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewGiveFeedback -= handler); }); }
        }

        /// <summary>
        /// Setting e.Handled to true in an observer of this stream cancels the focus change, and
        /// keyboard focus stays where it was.
        /// </summary>
        public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
        {
			get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewGotKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler); }); }
        }

        /// <summary>
        /// Children such as text boxes often consume keys in their KeyDown handling. This tunneling
        /// stream sees every key first, and setting e.Handled here stops the key from reaching
        /// them.
        /// </summary>
        public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown
        {
			get { return Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewKeyDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewKeyDown -= handler); }); }
        }

        public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp
        {
			get { return Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewKeyUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewKeyUp -= handler); }); }
        }

        /// <summary>
        /// Handling this event keeps keyboard focus on its current element, because the focus move
        /// is abandoned.
        /// </summary>
        public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
        {
			get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewLostKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler); }); }
        }

        /// <summary>
        /// Tunnels before any child processes the press. This is where clicks appear that buttons
        /// later mark handled in their bubbling MouseDown.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseDown -= handler); }); }
        }

        /// <summary>
        /// A left-button-only tunneling variant. Handling it also suppresses the bubbling
        /// MouseLeftButtonDown and MouseDown for other handlers.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseLeftButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler); }); }
        }

        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseLeftButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler); }); }
        }

        /// <summary>
        /// Emits before any child sees the movement. It fires as often as MouseMove, so heavy work
        /// in OnNext delays input handling for the whole window.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove
        {
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseMove -= handler); }); }
        }

        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseRightButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler); }); }
        }

        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseRightButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler); }); }
        }

        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseUp -= handler); }); }
        }

        /// <summary>
        /// Handling the wheel here stops inner scroll viewers from scrolling, since they react to
        /// the bubbling MouseWheel.
        /// </summary>
        public IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel
        {
			get { return Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs => { System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseWheel += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseWheel -= handler); }); }
        }

        /// <summary>
        /// Raised repeatedly during a drag started from this window. Setting e.Action to
        /// DragAction.Cancel or DragAction.Drop ends the operation; the synchronous OnNext call is
        /// what lets that assignment take effect.
        /// </summary>
        public IObservable<System.Windows.QueryContinueDragEventArgs> PreviewQueryContinueDrag
        {
			get { return Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs => { System.Windows.QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewQueryContinueDrag += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler); }); }
        }

        /// <summary>
        /// The stylus button events report e.StylusButton, which names the pen button that changed.
        /// </summary>
        public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown
        {
			get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusButtonDown -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp
        {
			get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusButtonUp -= handler); }); }
        }

        /// <summary>
        /// e.TapCount counts rapid taps, much as ClickCount does for the mouse.
        /// </summary>
        public IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown
        {
			get { return Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs => { System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusDown -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusInAirMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusInAirMove -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusInRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusInRange -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusMove -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusOutOfRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler); }); }
        }

        /// <summary>
        /// e.SystemGesture names the recognized gesture, such as Tap, RightTap or Drag.
        /// </summary>
        public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture
        {
			get { return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs => { System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusSystemGesture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusUp -= handler); }); }
        }

        /// <summary>
        /// e.Text holds composed characters rather than keys; for example, Shift+A yields "A".
        /// Setting e.Handled keeps the text out of the focused control.
        /// </summary>
        public IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput
        {
			get { return Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs => { System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewTextInput += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTextInput -= handler); }); }
        }

        /// <summary>
        /// Each finger has its own e.TouchDevice.Id, so grouping values by that id separates
        /// simultaneous contacts. e.GetTouchPoint(element).Position gives the contact point.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown
        {
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchDown -= handler); }); }
        }

        public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove
        {
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchMove -= handler); }); }
        }

        public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp
        {
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchUp -= handler); }); }
        }

        /// <summary>
        /// e.EscapePressed and e.KeyStates let an observer end the drag, for example by setting
        /// e.Action to DragAction.Cancel when EscapePressed is true.
        /// </summary>
        public IObservable<System.Windows.QueryContinueDragEventArgs> QueryContinueDrag
        {
			get { return Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs => { System.Windows.QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); _data.QueryContinueDrag += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.QueryContinueDrag -= handler); }); }
        }

        /// <summary>
        /// An observer can set e.Cursor and mark the event handled to choose the cursor over the
        /// window. Without Handled, elements further along the route may replace the choice.
        /// </summary>
        public IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor
        {
			get { return Observable.Create<System.Windows.Input.QueryCursorEventArgs>(obs => { System.Windows.Input.QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e); _data.QueryCursor += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.QueryCursor -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown
        {
			get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusButtonDown -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp
        {
			get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusButtonUp -= handler); }); }
        }

        /// <summary>
        /// The bubbling pen-down counterpart of PreviewStylusDown; values arrive only if no element
        /// handled the tunneling event.
        /// </summary>
        public IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown
        {
			get { return Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs => { System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusDown -= handler); }); }
        }

        /// <summary>
        /// StylusEnter and StylusLeave are direct events tied to the window's own boundary, like
        /// MouseEnter and MouseLeave.
        /// </summary>
        public IObservable<System.Windows.Input.StylusEventArgs> StylusEnter
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusEnter -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusInAirMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusInAirMove -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> StylusInRange
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusInRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusInRange -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> StylusLeave
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusLeave -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> StylusMove
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusMove -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusOutOfRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusOutOfRange -= handler); }); }
        }

        /// <summary>
        /// Gestures recognized here can also be promoted to mouse events, so one pen tap may
        /// produce values on this stream and on the mouse streams.
        /// </summary>
        public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture
        {
			get { return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs => { System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusSystemGesture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusSystemGesture -= handler); }); }
        }

        public IObservable<System.Windows.Input.StylusEventArgs> StylusUp
        {
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusUp -= handler); }); }
        }

        /// <summary>
        /// Text controls usually handle TextInput themselves, so this bubbling stream may see
        /// little of what is typed into them; PreviewTextInput sees it first.
        /// </summary>
        public IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput
        {
			get { return Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs => { System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); _data.TextInput += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TextInput -= handler); }); }
        }

        /// <summary>
        /// Touch input that no handler marks handled is promoted to mouse input, so one tap can
        /// produce values both here and in MouseDown.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> TouchDown
        {
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchDown -= handler); }); }
        }

        /// <summary>
        /// TouchEnter and TouchLeave fire when a contact moves over or off the window's bounds,
        /// once per touch device.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> TouchEnter
        {
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchEnter -= handler); }); }
        }

        public IObservable<System.Windows.Input.TouchEventArgs> TouchLeave
        {
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchLeave -= handler); }); }
        }

        public IObservable<System.Windows.Input.TouchEventArgs> TouchMove
        {
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchMove -= handler); }); }
        }

        /// <summary>
        /// Emits when a finger lifts. Its e.TouchDevice matches the TouchDown that started the
        /// contact, so the two streams can be joined on it.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> TouchUp
        {
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchUp -= handler); }); }
        }

        /// <summary>
        /// Emits after a context menu owned by the window or one of its elements closes.
        /// </summary>
        public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing
        {
			get { return Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs => { System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); _data.ContextMenuClosing += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ContextMenuClosing -= handler); }); }
        }

        /// <summary>
        /// Setting e.Handled to true in an observer keeps the context menu from opening.
        /// e.CursorLeft and e.CursorTop give the opening point.
        /// </summary>
        public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening
        {
			get { return Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs => { System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); _data.ContextMenuOpening += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ContextMenuOpening -= handler); }); }
        }

        /// <summary>
        /// NewValue is the new DataContext, for example a view model assigned after construction.
        /// Because nothing is replayed, a subscription made after that assignment does not receive
        /// it.
        /// </summary>
        public IObservable<System.Windows.DependencyPropertyChangedEventArgs> DataContextChanged
        {
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.DataContextChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DataContextChanged -= handler); }); }
        }

        /// <summary>
        /// Raised once per element, when initialization completes, often during construction. A
        /// subscription made afterwards never receives a value.
        /// </summary>
        public IObservable<System.EventArgs> Initialized
        {
			get { return Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.Initialized += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Initialized -= handler); }); }
        }

        /// <summary>
        /// Loaded can be raised again when the element re-enters a loaded tree, so subscribers
        /// expecting a single value should limit the stream with Take(1).
        /// </summary>
        public IObservable<System.Windows.RoutedEventArgs> Loaded
        {
			get { return Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.Loaded += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Loaded -= handler); }); }
        }

        /// <summary>
        /// Raised when BringIntoView is called on an element inside. Setting e.Handled stops an
        /// enclosing ScrollViewer from scrolling to it.
        /// </summary>
        public IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView
        {
			get { return Observable.Create<System.Windows.RequestBringIntoViewEventArgs>(obs => { System.Windows.RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e); _data.RequestBringIntoView += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.RequestBringIntoView -= handler); }); }
        }

        /// <summary>
        /// e.PreviousSize and e.NewSize compare the old and new sizes. For example, going from
        /// 800x600 to 1024x600 sets WidthChanged to true and HeightChanged to false.
        /// </summary>
        public IObservable<System.Windows.SizeChangedEventArgs> SizeChanged
        {
			get { return Observable.Create<System.Windows.SizeChangedEventArgs>(obs => { System.Windows.SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.SizeChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.SizeChanged -= handler); }); }
        }

        /// <summary>
        /// Raised only for bindings on the window's elements that set NotifyOnSourceUpdated; every
        /// other binding leaves this stream silent.
        /// </summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated
        {
			get { return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs => { System.EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); _data.SourceUpdated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.SourceUpdated -= handler); }); }
        }

        /// <summary>
        /// The target-side counterpart: only bindings with NotifyOnTargetUpdated raise it.
        /// </summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated
        {
			get { return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs => { System.EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TargetUpdated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TargetUpdated -= handler); }); }
        }

        public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipClosing
        {
			get { return Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs => { System.Windows.Controls.ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); _data.ToolTipClosing += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ToolTipClosing -= handler); }); }
        }

        /// <summary>
        /// Setting e.Handled to true in an observer keeps the tooltip from showing. e.Source is the
        /// element that owns the tooltip.
        /// </summary>
        public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipOpening
        {
			get { return Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs => { System.Windows.Controls.ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); _data.ToolTipOpening += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ToolTipOpening -= handler); }); }
        }

        /// <summary>
        /// Emits when the window leaves its tree. Subscriptions are not disposed by this, so their
        /// handlers stay attached.
        /// </summary>
        public IObservable<System.Windows.RoutedEventArgs> Unloaded
        {
			get { return Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.Unloaded += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Unloaded -= handler); }); }
        }

        /// <summary>
        /// Declared on Control. The second press of a double click is also reported with ClickCount
        /// 2 on MouseDown and MouseLeftButtonDown, so both streams fire for one double click.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseDoubleClick += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseDoubleClick -= handler); }); }
        }

        /// <summary>
        /// The tunneling form of MouseDoubleClick, raised on the window before its bubbling
        /// counterpart.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick
        {
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseDoubleClick += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler); }); }
        }

        /// <summary>
        /// Emits each time the window becomes the foreground window. Deactivated below emits when
        /// it stops being so.
        /// </summary>
        public IObservable<System.EventArgs> Activated
        {
			get { return Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.Activated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Activated -= handler); }); }
        }

        /// <summary>
        /// The stream does not complete when the window closes; each subscription stays attached to
        /// the closed window until it is disposed.
        /// </summary>
        public IObservable<System.EventArgs> Closed
        {
			get { return Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.Closed += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Closed -= handler); }); }
        }

        /// <summary>
        /// Setting e.Cancel to true inside OnNext keeps the window open. The window reads the flag
        /// after every handler has run, so a value set later from another scheduler arrives too
        /// late to matter.
        /// </summary>
        public IObservable<System.ComponentModel.CancelEventArgs> Closing
        {
			get { return Observable.Create<System.ComponentModel.CancelEventArgs>(obs => { System.ComponentModel.CancelEventHandler handler = (sender, e) => obs.OnNext(e); _data.Closing += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Closing -= handler); }); }
        }

        /// <summary>
        /// Raised after the window's content has first rendered. The empty EventArgs only marks the
        /// moment.
        /// </summary>
        public IObservable<System.EventArgs> ContentRendered
        {
			get { return Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.ContentRendered += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ContentRendered -= handler); }); }
        }

        public IObservable<System.EventArgs> Deactivated
        {
			get { return Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.Deactivated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Deactivated -= handler); }); }
        }

        /// <summary>
        /// e.OldDpi and e.NewDpi give scale factors; for example, moving from a 100% monitor to a
        /// 150% monitor changes DpiScaleX from 1.0 to 1.5.
        /// </summary>
        public IObservable<System.Windows.DpiChangedEventArgs> DpiChanged
        {
			get { return Observable.Create<System.Windows.DpiChangedEventArgs>(obs => { System.Windows.DpiChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.DpiChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DpiChanged -= handler); }); }
        }

        /// <summary>
        /// The args carry no position. Observers read the window's Left and Top when a value
        /// arrives, for example to remember where it was placed.
        /// </summary>
        public IObservable<System.EventArgs> LocationChanged
        {
			get { return Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.LocationChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LocationChanged -= handler); }); }
        }

        /// <summary>
        /// Raised once the window's native handle exists, the first point at which the handle can
        /// be obtained. A subscription made afterwards misses it.
        /// </summary>
        public IObservable<System.EventArgs> SourceInitialized
        {
			get { return Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.SourceInitialized += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.SourceInitialized -= handler); }); }
        }

        /// <summary>
        /// The args carry no state, so observers read WindowState when a value arrives; it is
        /// Minimized after the user minimizes the window.
        /// </summary>
        public IObservable<System.EventArgs> StateChanged
        {
			// While a subscription is active, the window's event list references the handler and,
			// through it, the observer. The observer stays reachable for as long as the window
			// does, until the subscription is disposed.
			get { return Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.StateChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StateChanged -= handler); }); }
        }
    }
}
