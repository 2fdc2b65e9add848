/*
 * Exposes each CLR and routed event of one ControllerSyncConflictResolveWindow as an IObservable
 * of that event's argument type, so callers can compose the window's input and lifecycle events
 * with Rx operators instead of attaching handlers by hand. Each property getter returns a cold
 * observable built with Observable.Create. Nothing is attached to the window until Subscribe,
 * every subscription attaches its own handler, and disposing that subscription detaches it again.
 * The window reference given to the constructor is the only state, and every property shares it.
 * The handlers forward only the event arguments and never complete or fault the sequence, so a
 * stream ends only when its subscription is disposed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.Views
{
    #region Events
    /// <summary>
    /// Wraps a single window instance. The class keeps no subscriptions of its own, so it needs no
    /// disposal, and every attachment it makes belongs to the subscription that caused it. The
    /// streams are cold and replay nothing, so an event raised before a caller subscribes is lost
    /// to that caller. This matters most for one-shot events such as Initialized, SourceInitialized
    /// and ContentRendered.
    /// </summary>
    class RxControllerSyncConflictResolveWindowEvents
    {
        /// <summary>
        /// The window that every property attaches to. It is set once in the constructor and never
        /// reassigned, so all observables from one instance target the same window. Subscription
        /// lambdas reach the window through this field at Subscribe time.
        /// </summary>
        readonly ControllerSyncConflictResolveWindow _data;
        
        /// <summary>
        /// Stores the window as given. The argument must be non-null: it is not checked here, so a
        /// null shows up only when a property's observable is first subscribed and the += runs
        /// against it.
        /// </summary>
        public RxControllerSyncConflictResolveWindowEvents(ControllerSyncConflictResolveWindow data)
        {
            _data = data;
        }

        /// <summary>
        /// Streams the window's bubbling DragEnter event. WPF raises drag events only over elements
        /// whose AllowDrop is true. Because the event bubbles, it also arrives when a drag enters a
        /// child element, and e.OriginalSource tells which element that was.
        /// </summary>
        public IObservable<DragEventArgs> DragEnter
        { 
            // The getter builds a new observable on every read, but reading the property attaches
            // nothing; only Subscribe runs the lambda below. Storing the result and subscribing to
            // it several times behaves the same as reading the property once per subscription.
            get => 
                Observable.Create<DragEventArgs>
                    (obs => 
                        {
                            // A local function gives each subscription its own delegate bound to
                            // its own observer, so the matching -= removes exactly this handler
                            // and leaves any others attached. The sender is dropped, so a
                            // subscriber that needs the window must keep its own reference. OnNext
                            // runs synchronously on the thread that raises the event. As a result,
                            // writes a subscriber makes to e, such as Effects or Handled, are
                            // visible to WPF when the handler returns, unless the subscriber first
                            // moves its work to another scheduler.
                            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
                            // The handler is attached inside Subscribe, so it is live by the time
                            // Subscribe returns. Two subscriptions mean two attached handlers, and
                            // each observer then receives every event once.
                            _data.DragEnter += Handler;
                            // Subscribe hands back this disposable, and disposing it detaches the
                            // handler. Disposable.Create runs its action at most once, so a second
                            // Dispose does nothing. Until disposal, the window holds the handler
                            // and, through it, the observer, which keeps the observer alive for as
                            // long as the window is.
                            return Disposable.Create(() => _data.DragEnter -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Streams DragLeave, which bubbles up when a drag leaves the window or one of its
        /// children. Pairing it with DragEnter lets a subscriber track whether a drag is currently
        /// over a given target.
        /// </summary>
        public IObservable<DragEventArgs> DragLeave
        { 
            get => 
                Observable.Create<DragEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
                            _data.DragLeave += Handler;
                            return Disposable.Create(() => _data.DragLeave -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Fires repeatedly while a drag moves over the window. Subscribers usually set e.Effects
        /// here to show whether a drop would be accepted; the value reaches WPF only because the
        /// handler runs synchronously.
        /// </summary>
        public IObservable<DragEventArgs> DragOver
        { 
            get => 
                Observable.Create<DragEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
                            _data.DragOver += Handler;
                            return Disposable.Create(() => _data.DragOver -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Carries the dropped payload in e.Data. The value a subscriber sets in e.Effects is what
        /// the drag source receives as the result of the operation.
        /// </summary>
        public IObservable<DragEventArgs> Drop
        { 
            get => 
                Observable.Create<DragEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
                            _data.Drop += Handler;
                            return Disposable.Create(() => _data.Drop -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A plain CLR event, not a routed one, so it reports changes to this window's own
        /// Focusable property only. DependencyPropertyChangedEventArgs is a struct, so each
        /// observer receives a copy whose OldValue and NewValue are boxed and must be cast to bool.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.FocusableChanged += Handler;
                            return Disposable.Create(() => _data.FocusableChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised on the drag source rather than the target, so it fires only while a drag that
        /// started from this window or a child is in progress. Setting e.UseDefaultCursors to false
        /// together with Handled lets a subscriber show its own cursor.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> GiveFeedback
        { 
            get => 
                Observable.Create<GiveFeedbackEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);
                            _data.GiveFeedback += Handler;
                            return Disposable.Create(() => _data.GiveFeedback -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Reports logical focus, which bubbles up from the element that received it. Every focused
        /// child under the window routes through here, so filter on e.OriginalSource when only one
        /// control matters.
        /// </summary>
        public IObservable<RoutedEventArgs> GotFocus
        { 
            get => 
                Observable.Create<RoutedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e);
                            _data.GotFocus += Handler;
                            return Disposable.Create(() => _data.GotFocus -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Keyboard focus is separate from logical focus and follows key input. e.OldFocus and
        /// e.NewFocus name the elements on each side of the move.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus
        { 
            get => 
                Observable.Create<KeyboardFocusChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                            _data.GotKeyboardFocus += Handler;
                            return Disposable.Create(() => _data.GotKeyboardFocus -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Fires when the window or a descendant captures the mouse, for example when a button
        /// starts a press. The args do not name the capturing element, so read Mouse.Captured if it
        /// is needed.
        /// </summary>
        public IObservable<MouseEventArgs> GotMouseCapture
        { 
            get => 
                Observable.Create<MouseEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
                            _data.GotMouseCapture += Handler;
                            return Disposable.Create(() => _data.GotMouseCapture -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The stylus counterpart of GotMouseCapture, bubbling from whichever element captured the
        /// pen; e.StylusDevice identifies the pen.
        /// </summary>
        public IObservable<StylusEventArgs> GotStylusCapture
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.GotStylusCapture += Handler;
                            return Disposable.Create(() => _data.GotStylusCapture -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised once per touch device, so with several fingers down a subscriber can see several
        /// captures; e.TouchDevice tells them apart.
        /// </summary>
        public IObservable<TouchEventArgs> GotTouchCapture
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.GotTouchCapture += Handler;
                            return Disposable.Create(() => _data.GotTouchCapture -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A CLR event for this window's own IsEnabled property. NewValue is a boxed bool, so
        /// disabling the window arrives as OldValue true and NewValue false.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsEnabledChanged += Handler;
                            return Disposable.Create(() => _data.IsEnabledChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Reports changes to the window's own IsHitTestVisible. While it is false the window
        /// receives no mouse hits, so the mouse streams here go quiet without completing.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsHitTestVisibleChanged += Handler;
                            return Disposable.Create(() => _data.IsHitTestVisibleChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// True only while the window element itself holds keyboard focus. When focus moves into a
        /// child text box this turns false even though the window is still active, which is how it
        /// differs from IsKeyboardFocusWithinChanged.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsKeyboardFocusedChanged += Handler;
                            return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// True while focus is on the window or any descendant. Moving focus between two children
        /// raises nothing here; only entering or leaving the whole tree does.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsKeyboardFocusWithinChanged += Handler;
                            return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tracks mouse capture by the window element itself. Capture held by a child raises
        /// IsMouseCaptureWithinChanged instead.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsMouseCapturedChanged += Handler;
                            return Disposable.Create(() => _data.IsMouseCapturedChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Turns true when the window or any descendant holds mouse capture, and false when capture
        /// leaves the tree. Capture passing from one child to another changes nothing here.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsMouseCaptureWithinChanged += Handler;
                            return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// True only while the pointer is over the window itself and not over a child. Moving from
        /// the window's background onto a button flips it to false even though the pointer is still
        /// inside the window.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsMouseDirectlyOverChanged += Handler;
                            return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The stylus version of IsMouseCapturedChanged, limited to capture by this window element.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsStylusCapturedChanged += Handler;
                            return Disposable.Create(() => _data.IsStylusCapturedChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Turns true when the stylus is captured by the window or any element inside it, and false
        /// when that capture leaves the tree.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsStylusCaptureWithinChanged += Handler;
                            return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Follows the pen tip over the window element alone, flipping to false when the pen moves
        /// onto a child.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsStylusDirectlyOverChanged += Handler;
                            return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// IsVisible is read-only and computed by WPF, so this event is how a subscriber learns
        /// that the window has been shown or hidden, including through Show and Hide. NewValue is a
        /// boxed bool.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.IsVisibleChanged += Handler;
                            return Disposable.Create(() => _data.IsVisibleChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbles up from the focused element, so keys typed into a child reach the window only if
        /// that child did not set Handled. Text boxes handle many keys themselves; PreviewKeyDown
        /// sees those keys first. When Alt is held, e.Key is Key.System and the real key is in
        /// e.SystemKey.
        /// </summary>
        public IObservable<KeyEventArgs> KeyDown
        { 
            get => 
                Observable.Create<KeyEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, KeyEventArgs e) => obs.OnNext(e);
                            _data.KeyDown += Handler;
                            return Disposable.Create(() => _data.KeyDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling key release. With auto-repeat, a held key produces several KeyDown events with
        /// e.IsRepeat true but only a single KeyUp.
        /// </summary>
        public IObservable<KeyEventArgs> KeyUp
        { 
            get => 
                Observable.Create<KeyEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, KeyEventArgs e) => obs.OnNext(e);
                            _data.KeyUp += Handler;
                            return Disposable.Create(() => _data.KeyUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A CLR event raised after any layout pass on the dispatcher, not only passes that touched
        /// this window. Its EventArgs carries nothing, and it can fire very often, so subscribers
        /// commonly throttle or sample it.
        /// </summary>
        public IObservable<EventArgs> LayoutUpdated
        { 
            get => 
                Observable.Create<EventArgs>
                    (obs => 
                        {
                            void Handler(object sender, EventArgs e) => obs.OnNext(e);
                            _data.LayoutUpdated += Handler;
                            return Disposable.Create(() => _data.LayoutUpdated -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The bubbling counterpart of GotFocus; e.OriginalSource is the element that gave up
        /// logical focus.
        /// </summary>
        public IObservable<RoutedEventArgs> LostFocus
        { 
            get => 
                Observable.Create<RoutedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e);
                            _data.LostFocus += Handler;
                            return Disposable.Create(() => _data.LostFocus -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised on the element losing keyboard focus and bubbles up to here. e.NewFocus shows
        /// where focus went, which may be outside the window.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus
        { 
            get => 
                Observable.Create<KeyboardFocusChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                            _data.LostKeyboardFocus += Handler;
                            return Disposable.Create(() => _data.LostKeyboardFocus -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised when capture ends, whether code released it or another element took it. A drag
        /// gesture built from MouseDown and MouseMove can therefore end on this stream as well as
        /// on MouseUp.
        /// </summary>
        public IObservable<MouseEventArgs> LostMouseCapture
        { 
            get => 
                Observable.Create<MouseEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
                            _data.LostMouseCapture += Handler;
                            return Disposable.Create(() => _data.LostMouseCapture -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbles up from the element that lost stylus capture.
        /// </summary>
        public IObservable<StylusEventArgs> LostStylusCapture
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.LostStylusCapture += Handler;
                            return Disposable.Create(() => _data.LostStylusCapture -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// One event for each touch device that loses capture, typically as each finger lifts.
        /// </summary>
        public IObservable<TouchEventArgs> LostTouchCapture
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.LostTouchCapture += Handler;
                            return Disposable.Create(() => _data.LostTouchCapture -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Manipulation events come only from elements whose IsManipulationEnabled is set. This one
        /// reports e.BoundaryFeedback: the part of a manipulation left over after the content hit
        /// its limit, which a subscriber can apply to the window as a bounce.
        /// </summary>
        public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
        { 
            get => 
                Observable.Create<ManipulationBoundaryFeedbackEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ManipulationBoundaryFeedbackEventArgs e) => obs.OnNext(e);
                            _data.ManipulationBoundaryFeedback += Handler;
                            return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The last event of a manipulation, raised after any inertia. e.TotalManipulation holds
        /// the overall translation, scale and rotation.
        /// </summary>
        public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted
        { 
            get => 
                Observable.Create<ManipulationCompletedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ManipulationCompletedEventArgs e) => obs.OnNext(e);
                            _data.ManipulationCompleted += Handler;
                            return Disposable.Create(() => _data.ManipulationCompleted -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised repeatedly during a manipulation. e.DeltaManipulation is the change since the
        /// previous event and e.CumulativeManipulation is the total since the start. For example,
        /// moves of 10 and then 15 pixels give deltas of 10 and 15 and cumulative values of 10 and
        /// then 25.
        /// </summary>
        public IObservable<ManipulationDeltaEventArgs> ManipulationDelta
        { 
            get => 
                Observable.Create<ManipulationDeltaEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ManipulationDeltaEventArgs e) => obs.OnNext(e);
                            _data.ManipulationDelta += Handler;
                            return Disposable.Create(() => _data.ManipulationDelta -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised when fingers lift while still moving. A subscriber sets deceleration values on e
        /// here, and they take effect because OnNext returns before WPF reads them.
        /// </summary>
        public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
        { 
            get => 
                Observable.Create<ManipulationInertiaStartingEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ManipulationInertiaStartingEventArgs e) => obs.OnNext(e);
                            _data.ManipulationInertiaStarting += Handler;
                            return Disposable.Create(() => _data.ManipulationInertiaStarting -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// e.ManipulationOrigin gives the starting point in the manipulation container's
        /// coordinates.
        /// </summary>
        public IObservable<ManipulationStartedEventArgs> ManipulationStarted
        { 
            get => 
                Observable.Create<ManipulationStartedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ManipulationStartedEventArgs e) => obs.OnNext(e);
                            _data.ManipulationStarted += Handler;
                            return Disposable.Create(() => _data.ManipulationStarted -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The first manipulation event. Subscribers can set e.ManipulationContainer and e.Mode
        /// here to choose the coordinate frame and the kinds of motion allowed, or call e.Cancel to
        /// drop the manipulation.
        /// </summary>
        public IObservable<ManipulationStartingEventArgs> ManipulationStarting
        { 
            get => 
                Observable.Create<ManipulationStartingEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ManipulationStartingEventArgs e) => obs.OnNext(e);
                            _data.ManipulationStarting += Handler;
                            return Disposable.Create(() => _data.ManipulationStarting -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling press of any button. e.ChangedButton tells which button, and e.ClickCount
        /// counts rapid presses, so the second press of a double click arrives with ClickCount 2.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDown
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.MouseDown += Handler;
                            return Disposable.Create(() => _data.MouseDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A direct routed event raised on the window itself rather than bubbled from children, so
        /// moving onto a child button does not raise it again.
        /// </summary>
        public IObservable<MouseEventArgs> MouseEnter
        { 
            get => 
                Observable.Create<MouseEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
                            _data.MouseEnter += Handler;
                            return Disposable.Create(() => _data.MouseEnter -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A direct event raised when the pointer leaves the window's bounds. Moving onto a child
        /// does not count as leaving.
        /// </summary>
        public IObservable<MouseEventArgs> MouseLeave
        { 
            get => 
                Observable.Create<MouseEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
                            _data.MouseLeave += Handler;
                            return Disposable.Create(() => _data.MouseLeave -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The left-button form of MouseDown. When a child such as a Button marks the press
        /// handled, it usually does not reach the window, whereas PreviewMouseLeftButtonDown still
        /// does.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.MouseLeftButtonDown += Handler;
                            return Disposable.Create(() => _data.MouseLeftButtonDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Left-button release. Buttons mark it handled when they complete a click, so clicks on
        /// buttons do not show up here.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.MouseLeftButtonUp += Handler;
                            return Disposable.Create(() => _data.MouseLeftButtonUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Fires for each pointer move over the window, and while the window holds capture, often
        /// many times a second. The args carry no position of their own, so call
        /// e.GetPosition(element) to get coordinates.
        /// </summary>
        public IObservable<MouseEventArgs> MouseMove
        { 
            get => 
                Observable.Create<MouseEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
                            _data.MouseMove += Handler;
                            return Disposable.Create(() => _data.MouseMove -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Right-button press, with the same arguments as MouseDown and ChangedButton set to Right.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonDown
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.MouseRightButtonDown += Handler;
                            return Disposable.Create(() => _data.MouseRightButtonDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Right-button release, bubbling from the element under the pointer.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonUp
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.MouseRightButtonUp += Handler;
                            return Disposable.Create(() => _data.MouseRightButtonUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling release of any button; e.ChangedButton names which one.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseUp
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.MouseUp += Handler;
                            return Disposable.Create(() => _data.MouseUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// e.Delta is positive when the wheel turns away from the user. A standard mouse reports
        /// 120 per notch, so a Delta of 240 means two notches. Scroll viewers inside the window
        /// mark the event handled, so only wheel input they did not consume reaches here.
        /// </summary>
        public IObservable<MouseWheelEventArgs> MouseWheel
        { 
            get => 
                Observable.Create<MouseWheelEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseWheelEventArgs e) => obs.OnNext(e);
                            _data.MouseWheel += Handler;
                            return Disposable.Create(() => _data.MouseWheel -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The tunnelling form of DragEnter. It travels from the window down to the target, so the
        /// window sees it before any child does, and setting Handled stops ordinary handlers from
        /// receiving the bubbling DragEnter.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragEnter
        { 
            get => 
                Observable.Create<DragEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
                            _data.PreviewDragEnter += Handler;
                            return Disposable.Create(() => _data.PreviewDragEnter -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnels ahead of DragLeave, so window subscribers see every leave inside the tree first.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragLeave
        { 
            get => 
                Observable.Create<DragEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
                            _data.PreviewDragLeave += Handler;
                            return Disposable.Create(() => _data.PreviewDragLeave -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The tunnelling form of DragOver. Text boxes handle DragOver themselves, so setting
        /// e.Effects and Handled here is how to override them for the whole window.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragOver
        { 
            get => 
                Observable.Create<DragEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
                            _data.PreviewDragOver += Handler;
                            return Disposable.Create(() => _data.PreviewDragOver -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Runs before any child's Drop. Marking it handled keeps children from receiving the drop
        /// through their normal handlers.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDrop
        { 
            get => 
                Observable.Create<DragEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
                            _data.PreviewDrop += Handler;
                            return Disposable.Create(() => _data.PreviewDrop -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnelling drag feedback on the drag source, seen before GiveFeedback.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback
        { 
            get => 
                Observable.Create<GiveFeedbackEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);
                            _data.PreviewGiveFeedback += Handler;
                            return Disposable.Create(() => _data.PreviewGiveFeedback -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised before focus actually moves. Setting Handled here cancels the focus change, which
        /// lets a subscriber keep focus on the current element.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
        { 
            get => 
                Observable.Create<KeyboardFocusChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                            _data.PreviewGotKeyboardFocus += Handler;
                            return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Sees every key before the focused control does, including keys a text box would consume.
        /// Setting Handled stops the key from reaching the controls' KeyDown handling, which makes
        /// this a common place for window-wide shortcuts.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyDown
        { 
            get => 
                Observable.Create<KeyEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, KeyEventArgs e) => obs.OnNext(e);
                            _data.PreviewKeyDown += Handler;
                            return Disposable.Create(() => _data.PreviewKeyDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnelling key release, seen ahead of KeyUp.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyUp
        { 
            get => 
                Observable.Create<KeyEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, KeyEventArgs e) => obs.OnNext(e);
                            _data.PreviewKeyUp += Handler;
                            return Disposable.Create(() => _data.PreviewKeyUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Like PreviewGotKeyboardFocus, it is raised before focus leaves. Setting Handled cancels
        /// the move, so the element keeps focus.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
        { 
            get => 
                Observable.Create<KeyboardFocusChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                            _data.PreviewLostKeyboardFocus += Handler;
                            return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnels from the window down to the pressed element, so it reports presses even on
        /// controls that handle MouseDown. e.OriginalSource is the element under the pointer.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDown
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.PreviewMouseDown += Handler;
                            return Disposable.Create(() => _data.PreviewMouseDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Catches left presses on buttons and other controls that hide the bubbling form. Marking
        /// it handled here stops the control from running its own click.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.PreviewMouseLeftButtonDown += Handler;
                            return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnelling left release, seen even when the target control will handle the bubbling
        /// release.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.PreviewMouseLeftButtonUp += Handler;
                            return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Every pointer move, seen before children see it and just as frequent as MouseMove.
        /// </summary>
        public IObservable<MouseEventArgs> PreviewMouseMove
        { 
            get => 
                Observable.Create<MouseEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
                            _data.PreviewMouseMove += Handler;
                            return Disposable.Create(() => _data.PreviewMouseMove -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnelling right-button press, seen before the controls under the pointer.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.PreviewMouseRightButtonDown += Handler;
                            return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnelling right-button release, seen before the element under the pointer.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.PreviewMouseRightButtonUp += Handler;
                            return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnelling release of any button; e.ChangedButton names which one.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseUp
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.PreviewMouseUp += Handler;
                            return Disposable.Create(() => _data.PreviewMouseUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Reaches the window before scroll viewers consume the wheel, so it reports every notch.
        /// Setting Handled here stops the inner scrolling.
        /// </summary>
        public IObservable<MouseWheelEventArgs> PreviewMouseWheel
        { 
            get => 
                Observable.Create<MouseWheelEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseWheelEventArgs e) => obs.OnNext(e);
                            _data.PreviewMouseWheel += Handler;
                            return Disposable.Create(() => _data.PreviewMouseWheel -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Polled on the drag source during a drag. A subscriber can check e.EscapePressed and
        /// e.KeyStates and set e.Action to cancel or finish the drop.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag
        { 
            get => 
                Observable.Create<QueryContinueDragEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);
                            _data.PreviewQueryContinueDrag += Handler;
                            return Disposable.Create(() => _data.PreviewQueryContinueDrag -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnelling press of a button on the pen barrel; e.StylusButton names the button.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown
        { 
            get => 
                Observable.Create<StylusButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
                            _data.PreviewStylusButtonDown += Handler;
                            return Disposable.Create(() => _data.PreviewStylusButtonDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnelling release of a pen button.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp
        { 
            get => 
                Observable.Create<StylusButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
                            _data.PreviewStylusButtonUp += Handler;
                            return Disposable.Create(() => _data.PreviewStylusButtonUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The pen tip touching down. StylusDownEventArgs adds e.TapCount to count repeated taps.
        /// </summary>
        public IObservable<StylusDownEventArgs> PreviewStylusDown
        { 
            get => 
                Observable.Create<StylusDownEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusDownEventArgs e) => obs.OnNext(e);
                            _data.PreviewStylusDown += Handler;
                            return Disposable.Create(() => _data.PreviewStylusDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The pen moving within range without touching the screen, seen before children.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInAirMove
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.PreviewStylusInAirMove += Handler;
                            return Disposable.Create(() => _data.PreviewStylusInAirMove -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The pen coming within detection range over the window.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInRange
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.PreviewStylusInRange += Handler;
                            return Disposable.Create(() => _data.PreviewStylusInRange -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The pen moving while touching the screen; e.GetStylusPoints returns the sampled points
        /// since the previous event.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusMove
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.PreviewStylusMove += Handler;
                            return Disposable.Create(() => _data.PreviewStylusMove -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The pen leaving detection range.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusOutOfRange
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.PreviewStylusOutOfRange += Handler;
                            return Disposable.Create(() => _data.PreviewStylusOutOfRange -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Reports gestures the platform recognised, such as a tap or a drag, in e.SystemGesture.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture
        { 
            get => 
                Observable.Create<StylusSystemGestureEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);
                            _data.PreviewStylusSystemGesture += Handler;
                            return Disposable.Create(() => _data.PreviewStylusSystemGesture -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The pen lifting, in tunnelling form ahead of StylusUp.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusUp
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.PreviewStylusUp += Handler;
                            return Disposable.Create(() => _data.PreviewStylusUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Delivers composed text in e.Text before a text box inserts it. Setting Handled blocks
        /// the insertion, which is the usual way to restrict the characters a field accepts. Under
        /// an input method, one entry can produce a string longer than one character.
        /// </summary>
        public IObservable<TextCompositionEventArgs> PreviewTextInput
        { 
            get => 
                Observable.Create<TextCompositionEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TextCompositionEventArgs e) => obs.OnNext(e);
                            _data.PreviewTextInput += Handler;
                            return Disposable.Create(() => _data.PreviewTextInput -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Each finger has its own sequence, identified by e.TouchDevice.Id; e.GetTouchPoint gives
        /// the finger's position relative to a chosen element.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchDown
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.PreviewTouchDown += Handler;
                            return Disposable.Create(() => _data.PreviewTouchDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Per-finger moves, tunnelling ahead of TouchMove.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchMove
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.PreviewTouchMove += Handler;
                            return Disposable.Create(() => _data.PreviewTouchMove -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A finger lifting, seen before TouchUp.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchUp
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.PreviewTouchUp += Handler;
                            return Disposable.Create(() => _data.PreviewTouchUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The bubbling form of PreviewQueryContinueDrag, raised on the drag source.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> QueryContinueDrag
        { 
            get => 
                Observable.Create<QueryContinueDragEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);
                            _data.QueryContinueDrag += Handler;
                            return Disposable.Create(() => _data.QueryContinueDrag -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised when WPF asks which cursor to show. Setting e.Cursor together with Handled
        /// overrides the cursor for the window.
        /// </summary>
        public IObservable<QueryCursorEventArgs> QueryCursor
        { 
            get => 
                Observable.Create<QueryCursorEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, QueryCursorEventArgs e) => obs.OnNext(e);
                            _data.QueryCursor += Handler;
                            return Disposable.Create(() => _data.QueryCursor -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling press of a pen button.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonDown
        { 
            get => 
                Observable.Create<StylusButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
                            _data.StylusButtonDown += Handler;
                            return Disposable.Create(() => _data.StylusButtonDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling release of a pen button.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonUp
        { 
            get => 
                Observable.Create<StylusButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
                            _data.StylusButtonUp += Handler;
                            return Disposable.Create(() => _data.StylusButtonUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling pen-down, which also carries TapCount.
        /// </summary>
        public IObservable<StylusDownEventArgs> StylusDown
        { 
            get => 
                Observable.Create<StylusDownEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusDownEventArgs e) => obs.OnNext(e);
                            _data.StylusDown += Handler;
                            return Disposable.Create(() => _data.StylusDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A direct event on the window when the pen enters its bounds, like MouseEnter.
        /// </summary>
        public IObservable<StylusEventArgs> StylusEnter
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.StylusEnter += Handler;
                            return Disposable.Create(() => _data.StylusEnter -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling hover movement of the pen.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInAirMove
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.StylusInAirMove += Handler;
                            return Disposable.Create(() => _data.StylusInAirMove -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling notice that the pen has come into range.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInRange
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.StylusInRange += Handler;
                            return Disposable.Create(() => _data.StylusInRange -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A direct event raised as the pen leaves the window's bounds.
        /// </summary>
        public IObservable<StylusEventArgs> StylusLeave
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.StylusLeave += Handler;
                            return Disposable.Create(() => _data.StylusLeave -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling pen movement while touching the screen.
        /// </summary>
        public IObservable<StylusEventArgs> StylusMove
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.StylusMove += Handler;
                            return Disposable.Create(() => _data.StylusMove -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling notice that the pen has left range.
        /// </summary>
        public IObservable<StylusEventArgs> StylusOutOfRange
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.StylusOutOfRange += Handler;
                            return Disposable.Create(() => _data.StylusOutOfRange -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling form of the recognised-gesture event.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture
        { 
            get => 
                Observable.Create<StylusSystemGestureEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);
                            _data.StylusSystemGesture += Handler;
                            return Disposable.Create(() => _data.StylusSystemGesture -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling pen lift.
        /// </summary>
        public IObservable<StylusEventArgs> StylusUp
        { 
            get => 
                Observable.Create<StylusEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
                            _data.StylusUp += Handler;
                            return Disposable.Create(() => _data.StylusUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling text input. Text boxes mark it handled, so this mostly reports text typed while
        /// focus is on elements that do not consume it.
        /// </summary>
        public IObservable<TextCompositionEventArgs> TextInput
        { 
            get => 
                Observable.Create<TextCompositionEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TextCompositionEventArgs e) => obs.OnNext(e);
                            _data.TextInput += Handler;
                            return Disposable.Create(() => _data.TextInput -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling finger-down, one event per touch device.
        /// </summary>
        public IObservable<TouchEventArgs> TouchDown
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.TouchDown += Handler;
                            return Disposable.Create(() => _data.TouchDown -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A direct event raised when a finger enters the window's bounds.
        /// </summary>
        public IObservable<TouchEventArgs> TouchEnter
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.TouchEnter += Handler;
                            return Disposable.Create(() => _data.TouchEnter -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A direct event raised when a finger leaves the window's bounds.
        /// </summary>
        public IObservable<TouchEventArgs> TouchLeave
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.TouchLeave += Handler;
                            return Disposable.Create(() => _data.TouchLeave -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling finger movement; as with TouchDown, each finger reports separately.
        /// </summary>
        public IObservable<TouchEventArgs> TouchMove
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.TouchMove += Handler;
                            return Disposable.Create(() => _data.TouchMove -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbling finger lift.
        /// </summary>
        public IObservable<TouchEventArgs> TouchUp
        { 
            get => 
                Observable.Create<TouchEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
                            _data.TouchUp += Handler;
                            return Disposable.Create(() => _data.TouchUp -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbles up from the element whose context menu just closed.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuClosing
        { 
            get => 
                Observable.Create<ContextMenuEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ContextMenuEventArgs e) => obs.OnNext(e);
                            _data.ContextMenuClosing += Handler;
                            return Disposable.Create(() => _data.ContextMenuClosing -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised before a context menu appears. Setting Handled stops the menu from opening.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuOpening
        { 
            get => 
                Observable.Create<ContextMenuEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ContextMenuEventArgs e) => obs.OnNext(e);
                            _data.ContextMenuOpening += Handler;
                            return Disposable.Create(() => _data.ContextMenuOpening -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// A CLR event raised when the window's DataContext changes. When the value is first
        /// assigned from null, OldValue is null.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged
        { 
            get => 
                Observable.Create<DependencyPropertyChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                            _data.DataContextChanged += Handler;
                            return Disposable.Create(() => _data.DataContextChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised once the window finishes initialising, commonly during InitializeComponent. A
        /// subscription made afterwards never sees it, so also check IsInitialized.
        /// </summary>
        public IObservable<EventArgs> Initialized
        { 
            get => 
                Observable.Create<EventArgs>
                    (obs => 
                        {
                            void Handler(object sender, EventArgs e) => obs.OnNext(e);
                            _data.Initialized += Handler;
                            return Disposable.Create(() => _data.Initialized -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised when the window has been laid out and is ready to render. It is a direct routed
        /// event, so a child's Loaded does not bubble up to here.
        /// </summary>
        public IObservable<RoutedEventArgs> Loaded
        { 
            get => 
                Observable.Create<RoutedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e);
                            _data.Loaded += Handler;
                            return Disposable.Create(() => _data.Loaded -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbles up from an element asking to be scrolled into view, such as one receiving focus.
        /// e.TargetRect is in that element's coordinates; an empty rectangle means the whole
        /// element.
        /// </summary>
        public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView
        { 
            get => 
                Observable.Create<RequestBringIntoViewEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, RequestBringIntoViewEventArgs e) => obs.OnNext(e);
                            _data.RequestBringIntoView += Handler;
                            return Disposable.Create(() => _data.RequestBringIntoView -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// e.PreviousSize and e.NewSize come with flags for each dimension. For example, going from
        /// 800×600 to 1024×600 gives WidthChanged true and HeightChanged false.
        /// </summary>
        public IObservable<SizeChangedEventArgs> SizeChanged
        { 
            get => 
                Observable.Create<SizeChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, SizeChangedEventArgs e) => obs.OnNext(e);
                            _data.SizeChanged += Handler;
                            return Disposable.Create(() => _data.SizeChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised only for bindings with NotifyOnSourceUpdated set, after a value flows from an
        /// element under the window back to its source. e.Property names the bound property.
        /// </summary>
        public IObservable<DataTransferEventArgs> SourceUpdated
        { 
            get => 
                Observable.Create<DataTransferEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DataTransferEventArgs e) => obs.OnNext(e);
                            _data.SourceUpdated += Handler;
                            return Disposable.Create(() => _data.SourceUpdated -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The same as SourceUpdated but for values flowing from the source to the target; it needs
        /// NotifyOnTargetUpdated to be set.
        /// </summary>
        public IObservable<DataTransferEventArgs> TargetUpdated
        { 
            get => 
                Observable.Create<DataTransferEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DataTransferEventArgs e) => obs.OnNext(e);
                            _data.TargetUpdated += Handler;
                            return Disposable.Create(() => _data.TargetUpdated -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Bubbles up when a tooltip on the window or a child closes.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipClosing
        { 
            get => 
                Observable.Create<ToolTipEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ToolTipEventArgs e) => obs.OnNext(e);
                            _data.ToolTipClosing += Handler;
                            return Disposable.Create(() => _data.ToolTipClosing -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised before a tooltip appears. Setting Handled prevents it from showing, which allows
        /// its content to be filled in on demand.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipOpening
        { 
            get => 
                Observable.Create<ToolTipEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, ToolTipEventArgs e) => obs.OnNext(e);
                            _data.ToolTipOpening += Handler;
                            return Disposable.Create(() => _data.ToolTipOpening -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised when the window leaves the element tree; a direct event like Loaded.
        /// </summary>
        public IObservable<RoutedEventArgs> Unloaded
        { 
            get => 
                Observable.Create<RoutedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e);
                            _data.Unloaded += Handler;
                            return Disposable.Create(() => _data.Unloaded -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised on the second click of a double click. The same press also arrives on MouseDown
        /// with ClickCount 2, so a subscriber to both streams sees it twice.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDoubleClick
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.MouseDoubleClick += Handler;
                            return Disposable.Create(() => _data.MouseDoubleClick -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Tunnelling form of MouseDoubleClick, seen before the bubbling form.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick
        { 
            get => 
                Observable.Create<MouseButtonEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                            _data.PreviewMouseDoubleClick += Handler;
                            return Disposable.Create(() => _data.PreviewMouseDoubleClick -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised when the window becomes the active window; the args carry nothing.
        /// </summary>
        public IObservable<EventArgs> Activated
        { 
            get => 
                Observable.Create<EventArgs>
                    (obs => 
                        {
                            void Handler(object sender, EventArgs e) => obs.OnNext(e);
                            _data.Activated += Handler;
                            return Disposable.Create(() => _data.Activated -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The last lifecycle event, after which the window cannot be shown again, so subscribers
        /// often dispose their other subscriptions here. Any subscription that is not disposed
        /// keeps its handler attached to the closed window.
        /// </summary>
        public IObservable<EventArgs> Closed
        { 
            get => 
                Observable.Create<EventArgs>
                    (obs => 
                        {
                            void Handler(object sender, EventArgs e) => obs.OnNext(e);
                            _data.Closed += Handler;
                            return Disposable.Create(() => _data.Closed -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// The only stream here whose arguments can veto an action. Setting e.Cancel to true in a
        /// subscriber keeps the window open, and this works because OnNext runs inside the handler
        /// before WPF checks Cancel. Moving the work to another scheduler first loses that effect.
        /// </summary>
        public IObservable<CancelEventArgs> Closing
        { 
            get => 
                Observable.Create<CancelEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, CancelEventArgs e) => obs.OnNext(e);
                            _data.Closing += Handler;
                            return Disposable.Create(() => _data.Closing -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised once, after the window's content is first rendered; a subscriber that subscribes
        /// later misses it.
        /// </summary>
        public IObservable<EventArgs> ContentRendered
        { 
            get => 
                Observable.Create<EventArgs>
                    (obs => 
                        {
                            void Handler(object sender, EventArgs e) => obs.OnNext(e);
                            _data.ContentRendered += Handler;
                            return Disposable.Create(() => _data.ContentRendered -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised when the window stops being the active window; the args carry nothing.
        /// </summary>
        public IObservable<EventArgs> Deactivated
        { 
            get => 
                Observable.Create<EventArgs>
                    (obs => 
                        {
                            void Handler(object sender, EventArgs e) => obs.OnNext(e);
                            _data.Deactivated += Handler;
                            return Disposable.Create(() => _data.Deactivated -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// e.OldDpi and e.NewDpi carry scale factors. For example, moving from a 96 DPI monitor to
        /// a 144 DPI monitor changes DpiScaleX from 1.0 to 1.5.
        /// </summary>
        public IObservable<DpiChangedEventArgs> DpiChanged
        { 
            get => 
                Observable.Create<DpiChangedEventArgs>
                    (obs => 
                        {
                            void Handler(object sender, DpiChangedEventArgs e) => obs.OnNext(e);
                            _data.DpiChanged += Handler;
                            return Disposable.Create(() => _data.DpiChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Reports moves of the window. The args are empty and the sender is dropped, so read Left
        /// and Top from a reference the subscriber keeps.
        /// </summary>
        public IObservable<EventArgs> LocationChanged
        { 
            get => 
                Observable.Create<EventArgs>
                    (obs => 
                        {
                            void Handler(object sender, EventArgs e) => obs.OnNext(e);
                            _data.LocationChanged += Handler;
                            return Disposable.Create(() => _data.LocationChanged -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Raised once the native window handle exists; subscribe before Show to see it.
        /// </summary>
        public IObservable<EventArgs> SourceInitialized
        { 
            get => 
                Observable.Create<EventArgs>
                    (obs => 
                        {
                            void Handler(object sender, EventArgs e) => obs.OnNext(e);
                            _data.SourceInitialized += Handler;
                            return Disposable.Create(() => _data.SourceInitialized -= Handler);
                        }
                    ); 
        }
        
        /// <summary>
        /// Reports minimise, maximise and restore. The args carry nothing, so read WindowState from
        /// the subscriber's own reference to the window.
        /// </summary>
        public IObservable<EventArgs> StateChanged
        { 
            get => 
                Observable.Create<EventArgs>
                    (obs => 
                        {
                            void Handler(object sender, EventArgs e) => obs.OnNext(e);
                            _data.StateChanged += Handler;
                            return Disposable.Create(() => _data.StateChanged -= Handler);
                        }
                    ); 
        }
    }
    #endregion
}
