/*
 * Turns each event of one wrapped object into an IObservable, so callers can compose input, focus,
 * layout and lifecycle notifications with Rx operators instead of attaching handlers directly.
 * Every property follows one pattern. Observable.Create runs its lambda once per Subscribe call
 * and attaches a fresh handler that passes the event argument to that observer's OnNext. It
 * returns a disposable whose Dispose detaches exactly that handler. The only shared state is the
 * wrapped object in _data; subscriptions never share handlers, never complete and never replay. A
 * subscription must therefore exist before an event is raised for it to be seen, and disposing it
 * is the only way to detach.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Holds no per-event state: each getter builds a new observable on every access, and nothing
    /// touches the wrapped object until something subscribes, so reading a property without
    /// subscribing has no effect. Only the event argument is emitted; the sender of every event is
    /// dropped.
    /// </summary>
    class RxControllerSyncStatusUpdateWindowEvents
    {
        /// <summary>
        /// Read at subscribe time to attach and again at dispose time to detach; being readonly,
        /// both reach the same object. Every handler attached through this class keeps its observer
        /// reachable from this object until the subscription is disposed.
        /// </summary>
        readonly ControllerSyncStatusUpdateWindow _data;
        /// <summary>
        /// Stores the reference without checking it; a null argument is accepted here and surfaces
        /// only as an exception when the first subscription runs its += against _data.
        /// </summary>
        public RxControllerSyncStatusUpdateWindowEvents(ControllerSyncStatusUpdateWindow data) {
            _data = data;
        }

        /// <summary>
        /// Subscribing runs the lambda below. With three subscribers, three separate handlers are
        /// attached, one DragEnter raises OnNext three times, and disposing one subscription leaves
        /// the other two attached.
        /// </summary>
        public IObservable<DragEventArgs> DragEnter => Observable.Create<DragEventArgs>(obs =>
        {
            // OnNext runs synchronously inside the event handler, on the thread raising the event.
            // A subscriber that sets e.Effects or e.Handled therefore changes the argument before
            // routing continues; after ObserveOn or a time-based operator the change lands too
            // late.
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DragEnter += handler;
            // Removes the same delegate instance that was added; because handler is local to this
            // subscription, disposing it cannot detach another subscriber's handler.
            return Disposable.Create(() => _data.DragEnter -= handler);
        });

        /// <summary>
        /// Pairs with DragEnter; a drag that crosses the object once yields one emission on each,
        /// with DragOver emissions between them.
        /// </summary>
        public IObservable<DragEventArgs> DragLeave => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DragLeave += handler;
            return Disposable.Create(() => _data.DragLeave -= handler);
        });

        /// <summary>
        /// Repeats while the pointer moves over the target, and the drop effect shown is read from
        /// e.Effects after handlers return, so a subscriber deciding the effect must set it inside
        /// OnNext rather than in a throttled or rescheduled pipeline.
        /// </summary>
        public IObservable<DragEventArgs> DragOver => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DragOver += handler;
            return Disposable.Create(() => _data.DragOver -= handler);
        });

        /// <summary>
        /// Emits once per drop on the object; a Where on e.Data.GetDataPresent with the wanted
        /// format filters out drops that carry other data before the payload is read.
        /// </summary>
        public IObservable<DragEventArgs> Drop => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Drop += handler;
            return Disposable.Create(() => _data.Drop -= handler);
        });

        /// <summary>
        /// DependencyPropertyChangedEventArgs carries OldValue and NewValue as object, so
        /// subscribers cast them; here both are boxed bools, e.g. turning focusability off yields
        /// OldValue true and NewValue false.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.FocusableChanged += handler;
            return Disposable.Create(() => _data.FocusableChanged -= handler);
        });

        /// <summary>
        /// Setting e.UseDefaultCursors to false and e.Handled to true inside OnNext lets a
        /// subscriber supply its own drag cursor; the drag source reads the argument as soon as
        /// handlers return, so this works only synchronously.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> GiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GiveFeedback += handler;
            return Disposable.Create(() => _data.GiveFeedback -= handler);
        });

        /// <summary>
        /// Reports logical focus reaching the object or an element inside it, as a bubbling routed
        /// event; e.OriginalSource tells which descendant received it, since the sender is not
        /// forwarded.
        /// </summary>
        public IObservable<RoutedEventArgs> GotFocus => Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GotFocus += handler;
            return Disposable.Create(() => _data.GotFocus -= handler);
        });

        /// <summary>
        /// e.OldFocus and e.NewFocus give both ends of the keyboard focus move, which is how a
        /// subscriber learns the previous element because the sender is dropped.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GotKeyboardFocus += handler;
            return Disposable.Create(() => _data.GotKeyboardFocus -= handler);
        });

        /// <summary>
        /// Pairs with LostMouseCapture; a capture taken by Mouse.Capture on an element and later
        /// released yields one emission on each.
        /// </summary>
        public IObservable<MouseEventArgs> GotMouseCapture => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GotMouseCapture += handler;
            return Disposable.Create(() => _data.GotMouseCapture -= handler);
        });

        /// <summary>
        /// The stylus capture streams mirror the mouse capture ones for stylus devices;
        /// e.StylusDevice identifies which device took capture.
        /// </summary>
        public IObservable<StylusEventArgs> GotStylusCapture => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GotStylusCapture += handler;
            return Disposable.Create(() => _data.GotStylusCapture -= handler);
        });

        public IObservable<TouchEventArgs> GotTouchCapture => Observable.Create<TouchEventArgs>(obs =>
        {
            // WPF declares the touch events with EventHandler<TouchEventArgs> rather than a
            // dedicated delegate, and the handler variable must have the event's exact delegate
            // type for += and -= to compile.
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.GotTouchCapture += handler;
            return Disposable.Create(() => _data.GotTouchCapture -= handler);
        });

        /// <summary>
        /// Emits when the effective enabled state changes, which can follow from a parent being
        /// disabled as well as from the object's own setting; (bool)e.NewValue gives the new state.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsEnabledChanged += handler;
            return Disposable.Create(() => _data.IsEnabledChanged -= handler);
        });

        public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsHitTestVisibleChanged += handler;
            return Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler);
        });

        /// <summary>
        /// True only when the object itself holds keyboard focus, while
        /// IsKeyboardFocusWithinChanged below also counts any descendant; moving focus between two
        /// children keeps focus-within true, so that stream emits nothing for the move.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsKeyboardFocusedChanged += handler;
            return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler);
        });

        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsKeyboardFocusWithinChanged += handler;
            return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler);
        });

        /// <summary>
        /// Tracks capture by the object itself, whereas IsMouseCaptureWithinChanged below also
        /// turns true when a descendant captures the mouse.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsMouseCapturedChanged += handler;
            return Disposable.Create(() => _data.IsMouseCapturedChanged -= handler);
        });

        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsMouseCaptureWithinChanged += handler;
            return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler);
        });

        /// <summary>
        /// True only while the object is the topmost element under the pointer; moving onto a child
        /// flips it to false even though the pointer is still inside the object's bounds.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsMouseDirectlyOverChanged += handler;
            return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler);
        });

        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsStylusCapturedChanged += handler;
            return Disposable.Create(() => _data.IsStylusCapturedChanged -= handler);
        });

        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsStylusCaptureWithinChanged += handler;
            return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler);
        });

        public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsStylusDirectlyOverChanged += handler;
            return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler);
        });

        /// <summary>
        /// IsVisible depends on the object being in a displayed visual tree, so this stream can
        /// emit on show or hide as well as on a Visibility change; (bool)e.NewValue gives the new
        /// state.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsVisibleChanged += handler;
            return Disposable.Create(() => _data.IsVisibleChanged -= handler);
        });

        /// <summary>
        /// Holding a key produces repeated emissions with e.IsRepeat true after the first, so
        /// Where(e =&gt; !e.IsRepeat) gives one value per press. Because += registers without
        /// handledEventsToo, keys already marked handled, including on PreviewKeyDown, never reach
        /// this stream.
        /// </summary>
        public IObservable<KeyEventArgs> KeyDown => Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.KeyDown += handler;
            return Disposable.Create(() => _data.KeyDown -= handler);
        });

        /// <summary>
        /// Emits once per release with no repeat, so pairing KeyDown filtered on !e.IsRepeat with
        /// KeyUp on the same e.Key brackets how long a key was held.
        /// </summary>
        public IObservable<KeyEventArgs> KeyUp => Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.KeyUp += handler;
            return Disposable.Create(() => _data.KeyUp -= handler);
        });

        /// <summary>
        /// The argument is a plain EventArgs with no data, so each emission is only a signal.
        /// Layout passes can happen often, so subscribers usually throttle this stream or take a
        /// single value.
        /// </summary>
        public IObservable<EventArgs> LayoutUpdated => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LayoutUpdated += handler;
            return Disposable.Create(() => _data.LayoutUpdated -= handler);
        });

        /// <summary>
        /// Counterpart of GotFocus for logical focus leaving; e.OriginalSource names the element
        /// that lost it.
        /// </summary>
        public IObservable<RoutedEventArgs> LostFocus => Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LostFocus += handler;
            return Disposable.Create(() => _data.LostFocus -= handler);
        });

        /// <summary>
        /// e.NewFocus shows where keyboard focus went, letting a subscriber tell a move to another
        /// element inside the object from a move away from it.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LostKeyboardFocus += handler;
            return Disposable.Create(() => _data.LostKeyboardFocus -= handler);
        });

        /// <summary>
        /// Emits on explicit release and also when capture is taken by another element, so a drag
        /// pipeline that ends on this stream stops in both cases.
        /// </summary>
        public IObservable<MouseEventArgs> LostMouseCapture => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LostMouseCapture += handler;
            return Disposable.Create(() => _data.LostMouseCapture -= handler);
        });

        public IObservable<StylusEventArgs> LostStylusCapture => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LostStylusCapture += handler;
            return Disposable.Create(() => _data.LostStylusCapture -= handler);
        });

        /// <summary>
        /// Counterpart of GotTouchCapture; e.TouchDevice identifies which touch point was released
        /// from capture.
        /// </summary>
        public IObservable<TouchEventArgs> LostTouchCapture => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.LostTouchCapture += handler;
            return Disposable.Create(() => _data.LostTouchCapture -= handler);
        });

        /// <summary>
        /// Emitted when a manipulation moves past a boundary; setting e.Handled inside OnNext stops
        /// the default boundary feedback from being applied.
        /// </summary>
        public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback => Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
        {
            EventHandler<ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationBoundaryFeedback += handler;
            return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler);
        });

        /// <summary>
        /// Ends a manipulation; e.TotalManipulation sums all deltas since it started, and
        /// e.FinalVelocities gives the speed at release.
        /// </summary>
        public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted => Observable.Create<ManipulationCompletedEventArgs>(obs =>
        {
            EventHandler<ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationCompleted += handler;
            return Disposable.Create(() => _data.ManipulationCompleted -= handler);
        });

        /// <summary>
        /// e.DeltaManipulation holds only the change since the previous emission, while
        /// e.CumulativeManipulation holds the running total; a 10 pixel right, 5 pixel down step
        /// reports Translation (10, 5) in the delta.
        /// </summary>
        public IObservable<ManipulationDeltaEventArgs> ManipulationDelta => Observable.Create<ManipulationDeltaEventArgs>(obs =>
        {
            EventHandler<ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationDelta += handler;
            return Disposable.Create(() => _data.ManipulationDelta -= handler);
        });

        /// <summary>
        /// Settings such as e.TranslationBehavior must be assigned inside OnNext to shape the
        /// inertia that follows the release.
        /// </summary>
        public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting => Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
        {
            EventHandler<ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationInertiaStarting += handler;
            return Disposable.Create(() => _data.ManipulationInertiaStarting -= handler);
        });

        public IObservable<ManipulationStartedEventArgs> ManipulationStarted => Observable.Create<ManipulationStartedEventArgs>(obs =>
        {
            EventHandler<ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationStarted += handler;
            return Disposable.Create(() => _data.ManipulationStarted -= handler);
        });

        /// <summary>
        /// Manipulation events are only raised when IsManipulationEnabled is true on the touched
        /// element, so these streams stay silent otherwise; e.ManipulationContainer and e.Mode must
        /// be set synchronously to affect the manipulation that follows.
        /// </summary>
        public IObservable<ManipulationStartingEventArgs> ManipulationStarting => Observable.Create<ManipulationStartingEventArgs>(obs =>
        {
            EventHandler<ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationStarting += handler;
            return Disposable.Create(() => _data.ManipulationStarting -= handler);
        });

        /// <summary>
        /// MouseDown and MouseUp cover every button, and the left and right button streams below
        /// are raised alongside them, so a subscriber merging MouseDown with MouseLeftButtonDown
        /// sees one left click twice.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseDown += handler;
            return Disposable.Create(() => _data.MouseDown -= handler);
        });

        /// <summary>
        /// A direct event: it is raised for the element the pointer enters and does not bubble, so
        /// entering a child does not emit here again.
        /// </summary>
        public IObservable<MouseEventArgs> MouseEnter => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseEnter += handler;
            return Disposable.Create(() => _data.MouseEnter -= handler);
        });

        public IObservable<MouseEventArgs> MouseLeave => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseLeave += handler;
            return Disposable.Create(() => _data.MouseLeave -= handler);
        });

        /// <summary>
        /// e.ClickCount counts rapid clicks, e.g. a triple click emits three times with ClickCount
        /// 1, 2 and 3.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseLeftButtonDown += handler;
            return Disposable.Create(() => _data.MouseLeftButtonDown -= handler);
        });

        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseLeftButtonUp += handler;
            return Disposable.Create(() => _data.MouseLeftButtonUp -= handler);
        });

        /// <summary>
        /// Can emit many times per second; e.GetPosition with an element converts the pointer to
        /// that element's coordinates, e.g. relative to the object for hit tests of its own
        /// content.
        /// </summary>
        public IObservable<MouseEventArgs> MouseMove => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseMove += handler;
            return Disposable.Create(() => _data.MouseMove -= handler);
        });

        /// <summary>
        /// Right button counterpart of MouseLeftButtonDown; setting e.Handled here does not stop
        /// ContextMenuOpening, which is requested separately.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseRightButtonDown += handler;
            return Disposable.Create(() => _data.MouseRightButtonDown -= handler);
        });

        public IObservable<MouseButtonEventArgs> MouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseRightButtonUp += handler;
            return Disposable.Create(() => _data.MouseRightButtonUp -= handler);
        });

        public IObservable<MouseButtonEventArgs> MouseUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseUp += handler;
            return Disposable.Create(() => _data.MouseUp -= handler);
        });

        /// <summary>
        /// e.Delta is positive when the wheel turns away from the user and negative toward them; a
        /// standard notch reports 120, so summing emissions of 120, 120 and -120 gives 120, one
        /// notch net away.
        /// </summary>
        public IObservable<MouseWheelEventArgs> MouseWheel => Observable.Create<MouseWheelEventArgs>(obs =>
        {
            MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseWheel += handler;
            return Disposable.Create(() => _data.MouseWheel -= handler);
        });

        /// <summary>
        /// Preview streams see the tunnelling pass before their bubbling counterparts and share one
        /// argument object with them, so setting e.Handled here keeps DragEnter subscribers
        /// attached through += from seeing it.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragEnter => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewDragEnter += handler;
            return Disposable.Create(() => _data.PreviewDragEnter -= handler);
        });

        public IObservable<DragEventArgs> PreviewDragLeave => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewDragLeave += handler;
            return Disposable.Create(() => _data.PreviewDragLeave -= handler);
        });

        public IObservable<DragEventArgs> PreviewDragOver => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewDragOver += handler;
            return Disposable.Create(() => _data.PreviewDragOver -= handler);
        });

        /// <summary>
        /// Runs before Drop with the same e.Data, so a subscriber can inspect or reject the payload
        /// before any element's Drop handling.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDrop => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewDrop += handler;
            return Disposable.Create(() => _data.PreviewDrop -= handler);
        });

        public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewGiveFeedback += handler;
            return Disposable.Create(() => _data.PreviewGiveFeedback -= handler);
        });

        public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewGotKeyboardFocus += handler;
            return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler);
        });

        /// <summary>
        /// A subscriber that sets e.Handled in OnNext suppresses KeyDown for every += handler along
        /// the route, which lets a shortcut stream consume a key before child controls act on it.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyDown => Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewKeyDown += handler;
            return Disposable.Create(() => _data.PreviewKeyDown -= handler);
        });

        public IObservable<KeyEventArgs> PreviewKeyUp => Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewKeyUp += handler;
            return Disposable.Create(() => _data.PreviewKeyUp -= handler);
        });

        public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewLostKeyboardFocus += handler;
            return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler);
        });

        public IObservable<MouseButtonEventArgs> PreviewMouseDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseDown += handler;
            return Disposable.Create(() => _data.PreviewMouseDown -= handler);
        });

        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonDown += handler;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler);
        });

        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonUp += handler;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler);
        });

        public IObservable<MouseEventArgs> PreviewMouseMove => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseMove += handler;
            return Disposable.Create(() => _data.PreviewMouseMove -= handler);
        });

        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonDown += handler;
            return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler);
        });

        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonUp += handler;
            return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler);
        });

        public IObservable<MouseButtonEventArgs> PreviewMouseUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseUp += handler;
            return Disposable.Create(() => _data.PreviewMouseUp -= handler);
        });

        /// <summary>
        /// Handling a wheel event here, before it reaches inner scrolling elements, keeps them from
        /// scrolling on that notch.
        /// </summary>
        public IObservable<MouseWheelEventArgs> PreviewMouseWheel => Observable.Create<MouseWheelEventArgs>(obs =>
        {
            MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseWheel += handler;
            return Disposable.Create(() => _data.PreviewMouseWheel -= handler);
        });

        /// <summary>
        /// Raised repeatedly during a drag started from the object; e.EscapePressed and e.KeyStates
        /// describe input, and setting e.Action to DragAction.Cancel inside OnNext ends the drag.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewQueryContinueDrag += handler;
            return Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler);
        });

        public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusButtonDown += handler;
            return Disposable.Create(() => _data.PreviewStylusButtonDown -= handler);
        });

        public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusButtonUp += handler;
            return Disposable.Create(() => _data.PreviewStylusButtonUp -= handler);
        });

        public IObservable<StylusDownEventArgs> PreviewStylusDown => Observable.Create<StylusDownEventArgs>(obs =>
        {
            StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusDown += handler;
            return Disposable.Create(() => _data.PreviewStylusDown -= handler);
        });

        public IObservable<StylusEventArgs> PreviewStylusInAirMove => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusInAirMove += handler;
            return Disposable.Create(() => _data.PreviewStylusInAirMove -= handler);
        });

        public IObservable<StylusEventArgs> PreviewStylusInRange => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusInRange += handler;
            return Disposable.Create(() => _data.PreviewStylusInRange -= handler);
        });

        public IObservable<StylusEventArgs> PreviewStylusMove => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusMove += handler;
            return Disposable.Create(() => _data.PreviewStylusMove -= handler);
        });

        public IObservable<StylusEventArgs> PreviewStylusOutOfRange => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusOutOfRange += handler;
            return Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler);
        });

        /// <summary>
        /// e.SystemGesture names the recognised gesture, such as Tap or Drag, reported alongside
        /// the raw stylus down, move and up streams.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusSystemGesture += handler;
            return Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler);
        });

        public IObservable<StylusEventArgs> PreviewStylusUp => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusUp += handler;
            return Disposable.Create(() => _data.PreviewStylusUp -= handler);
        });

        /// <summary>
        /// Carries composed text in e.Text rather than key codes, so one emission can hold a
        /// character produced by several keys or an input method; text boxes commonly handle
        /// TextInput themselves, leaving this preview stream as the one that still sees typing into
        /// them.
        /// </summary>
        public IObservable<TextCompositionEventArgs> PreviewTextInput => Observable.Create<TextCompositionEventArgs>(obs =>
        {
            TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewTextInput += handler;
            return Disposable.Create(() => _data.PreviewTextInput -= handler);
        });

        /// <summary>
        /// Each touch point raises its own events; e.TouchDevice.Id distinguishes fingers, so
        /// GroupBy on that id splits two simultaneous touches into two inner streams.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchDown => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.PreviewTouchDown += handler;
            return Disposable.Create(() => _data.PreviewTouchDown -= handler);
        });

        public IObservable<TouchEventArgs> PreviewTouchMove => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.PreviewTouchMove += handler;
            return Disposable.Create(() => _data.PreviewTouchMove -= handler);
        });

        public IObservable<TouchEventArgs> PreviewTouchUp => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.PreviewTouchUp += handler;
            return Disposable.Create(() => _data.PreviewTouchUp -= handler);
        });

        public IObservable<QueryContinueDragEventArgs> QueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.QueryContinueDrag += handler;
            return Disposable.Create(() => _data.QueryContinueDrag -= handler);
        });

        /// <summary>
        /// Setting e.Cursor and e.Handled inside OnNext chooses the pointer shown over the object;
        /// the value is read when handlers return, so the assignment cannot be deferred.
        /// </summary>
        public IObservable<QueryCursorEventArgs> QueryCursor => Observable.Create<QueryCursorEventArgs>(obs =>
        {
            QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.QueryCursor += handler;
            return Disposable.Create(() => _data.QueryCursor -= handler);
        });

        /// <summary>
        /// e.StylusButton names which stylus button changed, and StylusButtonUp below reports its
        /// release.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusButtonDown += handler;
            return Disposable.Create(() => _data.StylusButtonDown -= handler);
        });

        public IObservable<StylusButtonEventArgs> StylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusButtonUp += handler;
            return Disposable.Create(() => _data.StylusButtonUp -= handler);
        });

        /// <summary>
        /// e.GetStylusPoints returns the sampled points for the contact, including pressure,
        /// relative to a chosen element.
        /// </summary>
        public IObservable<StylusDownEventArgs> StylusDown => Observable.Create<StylusDownEventArgs>(obs =>
        {
            StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusDown += handler;
            return Disposable.Create(() => _data.StylusDown -= handler);
        });

        public IObservable<StylusEventArgs> StylusEnter => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusEnter += handler;
            return Disposable.Create(() => _data.StylusEnter -= handler);
        });

        public IObservable<StylusEventArgs> StylusInAirMove => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusInAirMove += handler;
            return Disposable.Create(() => _data.StylusInAirMove -= handler);
        });

        public IObservable<StylusEventArgs> StylusInRange => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusInRange += handler;
            return Disposable.Create(() => _data.StylusInRange -= handler);
        });

        public IObservable<StylusEventArgs> StylusLeave => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusLeave += handler;
            return Disposable.Create(() => _data.StylusLeave -= handler);
        });

        public IObservable<StylusEventArgs> StylusMove => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusMove += handler;
            return Disposable.Create(() => _data.StylusMove -= handler);
        });

        public IObservable<StylusEventArgs> StylusOutOfRange => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusOutOfRange += handler;
            return Disposable.Create(() => _data.StylusOutOfRange -= handler);
        });

        public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusSystemGesture += handler;
            return Disposable.Create(() => _data.StylusSystemGesture -= handler);
        });

        public IObservable<StylusEventArgs> StylusUp => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusUp += handler;
            return Disposable.Create(() => _data.StylusUp -= handler);
        });

        public IObservable<TextCompositionEventArgs> TextInput => Observable.Create<TextCompositionEventArgs>(obs =>
        {
            TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.TextInput += handler;
            return Disposable.Create(() => _data.TextInput -= handler);
        });

        /// <summary>
        /// Unhandled touch is promoted to mouse events, so a subscriber to both TouchDown and
        /// MouseDown can see one tap twice.
        /// </summary>
        public IObservable<TouchEventArgs> TouchDown => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchDown += handler;
            return Disposable.Create(() => _data.TouchDown -= handler);
        });

        public IObservable<TouchEventArgs> TouchEnter => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchEnter += handler;
            return Disposable.Create(() => _data.TouchEnter -= handler);
        });

        public IObservable<TouchEventArgs> TouchLeave => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchLeave += handler;
            return Disposable.Create(() => _data.TouchLeave -= handler);
        });

        public IObservable<TouchEventArgs> TouchMove => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchMove += handler;
            return Disposable.Create(() => _data.TouchMove -= handler);
        });

        /// <summary>
        /// e.GetTouchPoint with an element gives the last position of that finger in the element's
        /// coordinates.
        /// </summary>
        public IObservable<TouchEventArgs> TouchUp => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchUp += handler;
            return Disposable.Create(() => _data.TouchUp -= handler);
        });

        /// <summary>
        /// e.CursorLeft and e.CursorTop give where the menu was requested; on ContextMenuOpening,
        /// setting e.Handled inside OnNext stops the menu from opening.
        /// </summary>
        public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing => Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
        {
            System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ContextMenuClosing += handler;
            return Disposable.Create(() => _data.ContextMenuClosing -= handler);
        });

        public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening => Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
        {
            System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ContextMenuOpening += handler;
            return Disposable.Create(() => _data.ContextMenuOpening -= handler);
        });

        /// <summary>
        /// NewValue is the new data context and can be null when it is cleared; OldValue lets a
        /// subscriber detach from the previous context before attaching to the new one.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DataContextChanged += handler;
            return Disposable.Create(() => _data.DataContextChanged -= handler);
        });

        /// <summary>
        /// Raised once, when initialisation ends; Observable.Create does not replay, so a
        /// subscription made after that point emits nothing and, as no stream here completes, also
        /// never ends.
        /// </summary>
        public IObservable<EventArgs> Initialized => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Initialized += handler;
            return Disposable.Create(() => _data.Initialized -= handler);
        });

        /// <summary>
        /// A subscriber that only wants the first load adds Take(1), which also disposes the
        /// handler after that emission, since the stream itself never completes.
        /// </summary>
        public IObservable<RoutedEventArgs> Loaded => Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Loaded += handler;
            return Disposable.Create(() => _data.Loaded -= handler);
        });

        /// <summary>
        /// Setting e.Handled inside OnNext stops enclosing scroll containers from bringing the
        /// target into view; e.TargetObject and e.TargetRect name what asked to be shown.
        /// </summary>
        public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView => Observable.Create<RequestBringIntoViewEventArgs>(obs =>
        {
            RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.RequestBringIntoView += handler;
            return Disposable.Create(() => _data.RequestBringIntoView -= handler);
        });

        /// <summary>
        /// e.PreviousSize and e.NewSize give both sizes; resizing from 800x600 to 1024x600 reports
        /// WidthChanged true and HeightChanged false.
        /// </summary>
        public IObservable<SizeChangedEventArgs> SizeChanged => Observable.Create<SizeChangedEventArgs>(obs =>
        {
            SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.SizeChanged += handler;
            return Disposable.Create(() => _data.SizeChanged -= handler);
        });

        /// <summary>
        /// Only raised for bindings that set NotifyOnSourceUpdated, and TargetUpdated below only
        /// for NotifyOnTargetUpdated; without those flags both streams stay empty. e.Property names
        /// the dependency property involved.
        /// </summary>
        public IObservable<DataTransferEventArgs> SourceUpdated => Observable.Create<DataTransferEventArgs>(obs =>
        {
            EventHandler<DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.SourceUpdated += handler;
            return Disposable.Create(() => _data.SourceUpdated -= handler);
        });

        public IObservable<DataTransferEventArgs> TargetUpdated => Observable.Create<DataTransferEventArgs>(obs =>
        {
            EventHandler<DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TargetUpdated += handler;
            return Disposable.Create(() => _data.TargetUpdated -= handler);
        });

        /// <summary>
        /// Setting e.Handled inside OnNext on ToolTipOpening cancels showing the tooltip, which
        /// lets a subscriber suppress it conditionally; this stream reports the matching close.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipClosing => Observable.Create<ToolTipEventArgs>(obs =>
        {
            ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ToolTipClosing += handler;
            return Disposable.Create(() => _data.ToolTipClosing -= handler);
        });

        public IObservable<ToolTipEventArgs> ToolTipOpening => Observable.Create<ToolTipEventArgs>(obs =>
        {
            ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ToolTipOpening += handler;
            return Disposable.Create(() => _data.ToolTipOpening -= handler);
        });

        /// <summary>
        /// Signals removal but ends no stream here; subscriptions stay attached until disposed, so
        /// teardown disposes them in response to this or to Closed.
        /// </summary>
        public IObservable<RoutedEventArgs> Unloaded => Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Unloaded += handler;
            return Disposable.Create(() => _data.Unloaded -= handler);
        });

        /// <summary>
        /// Raised on the second click of a double click; MouseDown also sees that click with
        /// e.ClickCount 2, so filtering MouseDown on that count gives the same moment.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDoubleClick => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseDoubleClick += handler;
            return Disposable.Create(() => _data.MouseDoubleClick -= handler);
        });

        public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseDoubleClick += handler;
            return Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler);
        });

        /// <summary>
        /// Activated and Deactivated carry plain EventArgs and alternate with activation; switching
        /// to another application and back yields Deactivated then Activated.
        /// </summary>
        public IObservable<EventArgs> Activated => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Activated += handler;
            return Disposable.Create(() => _data.Activated -= handler);
        });

        /// <summary>
        /// Emits after the close, yet this observable still does not complete;
        /// MouseMove.TakeUntil(Closed), for example, completes and detaches its handler when this
        /// fires.
        /// </summary>
        public IObservable<EventArgs> Closed => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Closed += handler;
            return Disposable.Create(() => _data.Closed -= handler);
        });

        /// <summary>
        /// Setting e.Cancel to true inside OnNext keeps the object open; the close proceeds as soon
        /// as handlers return, so a decision made after Throttle, ObserveOn or an awaited check
        /// cannot veto it.
        /// </summary>
        public IObservable<System.ComponentModel.CancelEventArgs> Closing => Observable.Create<System.ComponentModel.CancelEventArgs>(obs =>
        {
            System.ComponentModel.CancelEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Closing += handler;
            return Disposable.Create(() => _data.Closing -= handler);
        });

        /// <summary>
        /// Raised once after the first render and not replayed, so the subscription has to be made
        /// before the object is shown.
        /// </summary>
        public IObservable<EventArgs> ContentRendered => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ContentRendered += handler;
            return Disposable.Create(() => _data.ContentRendered -= handler);
        });

        public IObservable<EventArgs> Deactivated => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Deactivated += handler;
            return Disposable.Create(() => _data.Deactivated -= handler);
        });

        /// <summary>
        /// e.OldDpi and e.NewDpi give the scale before and after; moving from a 100% to a 150%
        /// display reports DpiScaleX 1.0 then 1.5.
        /// </summary>
        public IObservable<DpiChangedEventArgs> DpiChanged => Observable.Create<DpiChangedEventArgs>(obs =>
        {
            DpiChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DpiChanged += handler;
            return Disposable.Create(() => _data.DpiChanged -= handler);
        });

        /// <summary>
        /// Plain EventArgs with no coordinates, so the position is read from the object after the
        /// emission; dragging emits many times, and Throttle or Sample keeps the work per drag
        /// bounded.
        /// </summary>
        public IObservable<EventArgs> LocationChanged => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LocationChanged += handler;
            return Disposable.Create(() => _data.LocationChanged -= handler);
        });

        /// <summary>
        /// Raised once when the native window handle exists, before the first display; a
        /// subscription that needs the handle must be made before that point, since nothing is
        /// replayed.
        /// </summary>
        public IObservable<EventArgs> SourceInitialized => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.SourceInitialized += handler;
            return Disposable.Create(() => _data.SourceInitialized -= handler);
        });

        /// <summary>
        /// Plain EventArgs; the new state, such as minimised or maximised, is read from the object
        /// itself after the emission.
        /// </summary>
        public IObservable<EventArgs> StateChanged => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StateChanged += handler;
            // As with every property, this -= runs only when the subscription is disposed; a
            // subscriber that never disposes keeps its handler attached for as long as the object
            // raises the event.
            return Disposable.Create(() => _data.StateChanged -= handler);
        });
    }
}
