/*
 * Exposes the events of one WPF DataGrid as Rx sequences of their event arguments, so callers can
 * combine them with Rx operators instead of attaching handlers. Each property builds a new cold
 * sequence every time it is read. Nothing touches the grid until Subscribe runs: that adds one
 * handler, and disposing the subscription removes exactly that handler. The only shared state is
 * the grid passed to the constructor, and nothing is cached, so two subscriptions mean two
 * handlers that both see every raise. Each sequence forwards the arguments synchronously, drops
 * the sender, and never completes or fails on its own.
 */
using System.Reactive.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Controls;

/// <summary>
/// Internal wrapper around a single grid instance. It is declared in the System.Windows.Controls
/// namespace, so code that already imports that namespace sees it without another using. Types such
/// as RoutedEventArgs and EventArgs resolve here through the enclosing System.Windows and System
/// namespaces.
/// </summary>
internal class RxDataGridEvents {
    /// <summary>
    /// The grid that every property attaches to. It is readonly, so a subscription always removes
    /// its handler from the same grid it was added to.
    /// </summary>
    private readonly DataGrid _data;

    /// <summary>
    /// Stores the grid without checking it. A null grid is not rejected here; the failure only
    /// shows up once a sequence is subscribed and the += runs against a null reference.
    /// </summary>
    public RxDataGridEvents(DataGrid data) {
        _data = data;
    }

    /// <summary>
    /// Drop-target events such as this one are raised only while the grid's AllowDrop is true.
    /// Because OnNext runs inside the raise, a subscriber can set e.Effects before the drag source
    /// reads it back.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter =>
        Observable.Create<DragEventArgs>(obs => {
            // The lambda is kept in a local so the same delegate instance can be removed later; a
            // fresh lambda in the -= would be a different delegate and leave this one attached.
            // The sender is discarded and only e reaches the observer.
            DragEventHandler handler = (sender, e) => obs.OnNext(e);

            // Attaching happens per subscription, inside Subscribe, not when the property is read.
            // Events raised before this point are never delivered, because nothing is buffered or
            // replayed.
            _data.DragEnter += handler;

            // This disposable is the only thing that takes the handler off the grid. Rx's
            // Disposable.Create runs its action at most once, so disposing it again removes
            // nothing further.
            return System.Reactive.Disposables.Disposable.Create(() => _data.DragEnter -= handler);
        });

    /// <summary>
    /// The drag route bubbles, so when a drag moves from one cell to another, the cell's leave
    /// event also arrives here even though the pointer is still over the grid.
    /// </summary>
    public IObservable<DragEventArgs> DragLeave =>
        Observable.Create<DragEventArgs>(obs => {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.DragLeave += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.DragLeave -= handler);
        });

    /// <summary>
    /// Fires many times during a single drag. Whatever e.Effects holds when the raise finishes
    /// decides the feedback the drag source shows.
    /// </summary>
    public IObservable<DragEventArgs> DragOver =>
        Observable.Create<DragEventArgs>(obs => {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.DragOver += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.DragOver -= handler);
        });

    /// <summary>
    /// e.Data holds the dragged payload. Setting e.Handled in the observer stops later handlers on
    /// the bubbling route, which works only because the call is synchronous.
    /// </summary>
    public IObservable<DragEventArgs> Drop =>
        Observable.Create<DragEventArgs>(obs => {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.Drop += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.Drop -= handler);
        });

    /// <summary>
    /// A plain CLR event, not a routed one, so it reflects only the grid's own Focusable property
    /// and never a child's. OldValue and NewValue arrive as boxed bools.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.FocusableChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.FocusableChanged -= handler);
        });

    /// <summary>
    /// Raised on the drag source, so it only fires during a drag that started from this grid.
    /// Setting UseDefaultCursors to false plus Handled lets a subscriber supply its own cursor.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> GiveFeedback =>
        Observable.Create<GiveFeedbackEventArgs>(obs => {
            GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.GiveFeedback += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.GiveFeedback -= handler);
        });

    /// <summary>
    /// Bubbles from whichever descendant gains logical focus, so clicking into a cell editor fires
    /// this on the grid as well. e.OriginalSource tells which element it was.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus =>
        Observable.Create<RoutedEventArgs>(obs => {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.GotFocus += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.GotFocus -= handler);
        });

    /// <summary>
    /// Bubbles for every keyboard focus move inside the grid. Tabbing from one cell to another
    /// fires it again even though focus never left the grid.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs => {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.GotKeyboardFocus += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.GotKeyboardFocus -= handler);
        });

    /// <summary>
    /// Bubbles when the grid or any descendant takes mouse capture. e.OriginalSource names the
    /// element that captured.
    /// </summary>
    public IObservable<MouseEventArgs> GotMouseCapture =>
        Observable.Create<MouseEventArgs>(obs => {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.GotMouseCapture += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.GotMouseCapture -= handler);
        });

    /// <summary>
    /// Stylus counterpart of the mouse capture stream above; it bubbles from descendants in the
    /// same way.
    /// </summary>
    public IObservable<StylusEventArgs> GotStylusCapture =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.GotStylusCapture += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.GotStylusCapture -= handler);
        });

    /// <summary>
    /// Touch events are declared with the generic EventHandler&lt;TouchEventArgs&gt; rather than a
    /// dedicated delegate, which is why the handler type differs here. e.TouchDevice identifies the
    /// contact.
    /// </summary>
    public IObservable<TouchEventArgs> GotTouchCapture =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.GotTouchCapture += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.GotTouchCapture -= handler);
        });

    /// <summary>
    /// Follows the effective IsEnabled value, which a disabled ancestor also forces to false, so it
    /// can fire without the grid's own property being set. NewValue false means the grid stopped
    /// accepting input.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsEnabledChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsEnabledChanged -= handler);
        });

    /// <summary>
    /// While NewValue is false, hit testing skips the grid, so the mouse-driven streams in this
    /// class stop receiving input aimed at it until the value returns to true.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsHitTestVisibleChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler);
        });

    /// <summary>
    /// True only when the grid element itself holds keyboard focus. While a cell or an editor
    /// inside holds it, the value stays false.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsKeyboardFocusedChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler);
        });

    /// <summary>
    /// Fires once when focus enters the grid's subtree and once when it leaves; moves between cells
    /// produce nothing. Example: tabbing into cell A gives true, tabbing on to cell B gives no
    /// event, clicking outside gives false.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsKeyboardFocusWithinChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler);
        });

    /// <summary>
    /// Tracks capture held by the grid element itself, not by its descendants.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsMouseCapturedChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseCapturedChanged -= handler);
        });

    /// <summary>
    /// True while the grid or any descendant holds mouse capture, so capture moving between
    /// children inside the grid does not flip it.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsMouseCaptureWithinChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler);
        });

    /// <summary>
    /// True only when the grid itself is the topmost element under the pointer. Moving from the
    /// grid's own area onto a cell flips it to false even though the pointer is still inside the
    /// grid.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsMouseDirectlyOverChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler);
        });

    /// <summary>
    /// Stylus counterpart of IsMouseCapturedChanged; it covers only the grid element itself.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsStylusCapturedChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusCapturedChanged -= handler);
        });

    /// <summary>
    /// Stylus counterpart of IsMouseCaptureWithinChanged; it covers the grid and all its
    /// descendants.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsStylusCaptureWithinChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler);
        });

    /// <summary>
    /// Stylus counterpart of IsMouseDirectlyOverChanged; a child under the pen makes it false.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs>
        IsStylusDirectlyOverChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsStylusDirectlyOverChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler);
        });

    /// <summary>
    /// IsVisible combines the grid's own Visibility, its ancestors' visibility, and whether it is
    /// in a displayed tree. Collapsing a parent or removing the grid from its window therefore also
    /// fires this.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.IsVisibleChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.IsVisibleChanged -= handler);
        });

    /// <summary>
    /// += registers without handledEventsToo, so a key reaches this stream only if nothing earlier
    /// on the route marked it handled. That includes the grid's own class handling, which runs
    /// before instance handlers; PreviewKeyDown sees such keys first.
    /// </summary>
    public IObservable<KeyEventArgs> KeyDown =>
        Observable.Create<KeyEventArgs>(obs => {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.KeyDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.KeyDown -= handler);
        });

    /// <summary>
    /// When the system intercepts a key, for example in Alt combinations, e.Key is Key.System and
    /// the real key is in e.SystemKey.
    /// </summary>
    public IObservable<KeyEventArgs> KeyUp =>
        Observable.Create<KeyEventArgs>(obs => {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.KeyUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.KeyUp -= handler);
        });

    /// <summary>
    /// Not routed and not tied to this grid's own layout. WPF raises it after layout passes, so it
    /// can fire when nothing about the grid changed, and the arguments carry no data.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated =>
        Observable.Create<EventArgs>(obs => {
            // The delegate type in each property must match the event's declared type exactly or
            // += does not compile; LayoutUpdated uses the non-generic EventHandler.
            EventHandler handler = (sender, e) => obs.OnNext(e);

            _data.LayoutUpdated += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.LayoutUpdated -= handler);
        });

    /// <summary>
    /// Bubbling counterpart of GotFocus; e.OriginalSource is the descendant that lost logical
    /// focus.
    /// </summary>
    public IObservable<RoutedEventArgs> LostFocus =>
        Observable.Create<RoutedEventArgs>(obs => {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.LostFocus += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.LostFocus -= handler);
        });

    /// <summary>
    /// e.OldFocus and e.NewFocus name both ends of the move, so a subscriber can test whether
    /// NewFocus is still inside the grid.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs => {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.LostKeyboardFocus += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.LostKeyboardFocus -= handler);
        });

    /// <summary>
    /// Raised however capture ends, so a subscriber that ends a drag here covers both a normal
    /// release and capture being taken away.
    /// </summary>
    public IObservable<MouseEventArgs> LostMouseCapture =>
        Observable.Create<MouseEventArgs>(obs => {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.LostMouseCapture += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.LostMouseCapture -= handler);
        });

    /// <summary>
    /// Stylus counterpart of LostMouseCapture, bubbling from descendants.
    /// </summary>
    public IObservable<StylusEventArgs> LostStylusCapture =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.LostStylusCapture += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.LostStylusCapture -= handler);
        });

    /// <summary>
    /// Touch counterpart; e.TouchDevice identifies which contact lost capture.
    /// </summary>
    public IObservable<TouchEventArgs> LostTouchCapture =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.LostTouchCapture += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.LostTouchCapture -= handler);
        });

    /// <summary>
    /// Raised when a manipulation runs past a boundary. Leaving it unhandled lets the window apply
    /// its default boundary bounce, and e.BoundaryFeedback holds the overshoot.
    /// </summary>
    public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback =>
        Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs => {
            EventHandler<ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.ManipulationBoundaryFeedback += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler);
        });

    /// <summary>
    /// Last event of a manipulation, after any inertia phase. e.TotalManipulation is the sum of all
    /// transforms since Started.
    /// </summary>
    public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted =>
        Observable.Create<ManipulationCompletedEventArgs>(obs => {
            EventHandler<ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.ManipulationCompleted += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationCompleted -= handler);
        });

    /// <summary>
    /// Fires repeatedly during both direct contact and inertia. DeltaManipulation is the change
    /// since the previous event and CumulativeManipulation the running total; for example,
    /// translations of 10, 5 and -3 give cumulative values of 10, 15 and 12.
    /// </summary>
    public IObservable<ManipulationDeltaEventArgs> ManipulationDelta =>
        Observable.Create<ManipulationDeltaEventArgs>(obs => {
            EventHandler<ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.ManipulationDelta += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationDelta -= handler);
        });

    /// <summary>
    /// Raised when contact ends with velocity. Deceleration values set here decide how long the
    /// following inertia deltas keep arriving.
    /// </summary>
    public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting =>
        Observable.Create<ManipulationInertiaStartingEventArgs>(obs => {
            EventHandler<ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.ManipulationInertiaStarting += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationInertiaStarting -= handler);
        });

    /// <summary>
    /// Marks the moment contact becomes a manipulation; e.ManipulationOrigin is the starting point.
    /// </summary>
    public IObservable<ManipulationStartedEventArgs> ManipulationStarted =>
        Observable.Create<ManipulationStartedEventArgs>(obs => {
            EventHandler<ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.ManipulationStarted += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationStarted -= handler);
        });

    /// <summary>
    /// No manipulation stream emits unless the grid's IsManipulationEnabled is true. This event
    /// comes first, and e.ManipulationContainer and e.Mode set in the observer take effect because
    /// OnNext runs inside the raise.
    /// </summary>
    public IObservable<ManipulationStartingEventArgs> ManipulationStarting =>
        Observable.Create<ManipulationStartingEventArgs>(obs => {
            EventHandler<ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.ManipulationStarting += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationStarting -= handler);
        });

    /// <summary>
    /// Bubbles for any button; e.ChangedButton says which one. e.ClickCount counts rapid presses,
    /// so a double press arrives as two events with ClickCount 1 and then 2.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDown =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseDown -= handler);
        });

    /// <summary>
    /// A direct event raised on the grid itself, not bubbled from cells, so moving between cells
    /// produces nothing here.
    /// </summary>
    public IObservable<MouseEventArgs> MouseEnter =>
        Observable.Create<MouseEventArgs>(obs => {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseEnter += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseEnter -= handler);
        });

    /// <summary>
    /// Direct like MouseEnter; fires only when the pointer leaves the grid's whole area.
    /// </summary>
    public IObservable<MouseEventArgs> MouseLeave =>
        Observable.Create<MouseEventArgs>(obs => {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseLeave += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeave -= handler);
        });

    /// <summary>
    /// Direct event that carries only left-button presses, reported with the same
    /// MouseButtonEventArgs as MouseDown.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseLeftButtonDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeftButtonDown -= handler);
        });

    /// <summary>
    /// Left-button release. It arrives on whichever element is under the pointer or holds capture,
    /// so it can miss the grid after a press elsewhere.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseLeftButtonUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeftButtonUp -= handler);
        });

    /// <summary>
    /// Fires for every pointer move over the grid, or anywhere while it holds capture.
    /// e.GetPosition takes the element whose coordinates are wanted.
    /// </summary>
    public IObservable<MouseEventArgs> MouseMove =>
        Observable.Create<MouseEventArgs>(obs => {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseMove += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseMove -= handler);
        });

    /// <summary>
    /// Right-button press, direct like its left-button counterpart.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseRightButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseRightButtonDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseRightButtonDown -= handler);
        });

    /// <summary>
    /// Right-button release. It comes before ContextMenuOpening for a mouse-opened menu.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseRightButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseRightButtonUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseRightButtonUp -= handler);
        });

    /// <summary>
    /// Bubbling release for any button; e.ChangedButton says which one.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseUp =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseUp -= handler);
        });

    /// <summary>
    /// e.Delta is signed: positive when the wheel turns away from the user, and a typical notch
    /// gives 120 or -120. A scroll viewer inside the grid's template may mark the event handled
    /// first, in which case only PreviewMouseWheel sees it.
    /// </summary>
    public IObservable<MouseWheelEventArgs> MouseWheel =>
        Observable.Create<MouseWheelEventArgs>(obs => {
            MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseWheel += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseWheel -= handler);
        });

    /// <summary>
    /// Preview events tunnel, so they reach the grid before any cell or editor underneath and see
    /// input that a child later handles. Setting e.Handled here hides the matching bubbling event
    /// from handlers added without handledEventsToo.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter =>
        Observable.Create<DragEventArgs>(obs => {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewDragEnter += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragEnter -= handler);
        });

    /// <summary>
    /// Tunnelling version of DragLeave; it also fires as a drag moves between cells inside the
    /// grid.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragLeave =>
        Observable.Create<DragEventArgs>(obs => {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewDragLeave += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragLeave -= handler);
        });

    /// <summary>
    /// Runs before any child's DragOver, so e.Effects set here can still be overwritten by a child
    /// later in the bubble.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragOver =>
        Observable.Create<DragEventArgs>(obs => {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewDragOver += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragOver -= handler);
        });

    /// <summary>
    /// Tunnelling drop; marking it handled here keeps cells from receiving Drop.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDrop =>
        Observable.Create<DragEventArgs>(obs => {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewDrop += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDrop -= handler);
        });

    /// <summary>
    /// Tunnelling version of GiveFeedback, raised only on a drag source.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback =>
        Observable.Create<GiveFeedbackEventArgs>(obs => {
            GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewGiveFeedback += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewGiveFeedback -= handler);
        });

    /// <summary>
    /// Marking this handled stops the focus change before it happens, which keeps focus from
    /// entering the target element.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs => {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewGotKeyboardFocus += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler);
        });

    /// <summary>
    /// Sees keys such as Enter, Tab and the arrow keys before the grid's navigation handling.
    /// Marking them handled here suppresses that navigation.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyDown =>
        Observable.Create<KeyEventArgs>(obs => {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewKeyDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewKeyDown -= handler);
        });

    /// <summary>
    /// Tunnelling key release, seen before any cell editor.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyUp =>
        Observable.Create<KeyEventArgs>(obs => {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewKeyUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewKeyUp -= handler);
        });

    /// <summary>
    /// Marking it handled keeps focus where it is; e.NewFocus shows where it was about to go.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs => {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewLostKeyboardFocus += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler);
        });

    /// <summary>
    /// Tunnelling press for any button, raised before MouseDown on the target.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDown =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewMouseDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseDown -= handler);
        });

    /// <summary>
    /// Arrives before the grid's bubbling handling of the press, so any selection change caused by
    /// this click has not happened yet when it runs.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewMouseLeftButtonDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler);
        });

    /// <summary>
    /// Tunnelling left-button release, raised before MouseLeftButtonUp.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewMouseLeftButtonUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler);
        });

    /// <summary>
    /// Fires for every move, even over children that handle MouseMove themselves.
    /// </summary>
    public IObservable<MouseEventArgs> PreviewMouseMove =>
        Observable.Create<MouseEventArgs>(obs => {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewMouseMove += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseMove -= handler);
        });

    /// <summary>
    /// Tunnelling right-button press.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewMouseRightButtonDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler);
        });

    /// <summary>
    /// Tunnelling right-button release.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewMouseRightButtonUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler);
        });

    /// <summary>
    /// Tunnelling release for any button.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseUp =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewMouseUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseUp -= handler);
        });

    /// <summary>
    /// Reaches the grid before its inner scroll viewer can consume the wheel, so it sees turns that
    /// MouseWheel may miss.
    /// </summary>
    public IObservable<MouseWheelEventArgs> PreviewMouseWheel =>
        Observable.Create<MouseWheelEventArgs>(obs => {
            MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewMouseWheel += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseWheel -= handler);
        });

    /// <summary>
    /// Raised repeatedly on the drag source during a drag it started. e.EscapePressed and
    /// e.KeyStates report input, and setting e.Action with Handled can cancel or finish the drag.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag =>
        Observable.Create<QueryContinueDragEventArgs>(obs => {
            QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewQueryContinueDrag += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler);
        });

    /// <summary>
    /// Tunnelling stylus button press; e.StylusButton identifies the barrel button.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown =>
        Observable.Create<StylusButtonEventArgs>(obs => {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewStylusButtonDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusButtonDown -= handler);
        });

    /// <summary>
    /// Tunnelling stylus button release.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp =>
        Observable.Create<StylusButtonEventArgs>(obs => {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewStylusButtonUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusButtonUp -= handler);
        });

    /// <summary>
    /// e.TapCount counts quick taps, comparable to ClickCount for the mouse.
    /// </summary>
    public IObservable<StylusDownEventArgs> PreviewStylusDown =>
        Observable.Create<StylusDownEventArgs>(obs => {
            StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewStylusDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusDown -= handler);
        });

    /// <summary>
    /// Pen moving while hovering, without touching the surface.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusInAirMove =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewStylusInAirMove += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusInAirMove -= handler);
        });

    /// <summary>
    /// Pen has come close enough for the digitizer to detect it.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusInRange =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewStylusInRange += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusInRange -= handler);
        });

    /// <summary>
    /// Pen moving while in contact with the surface.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusMove =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewStylusMove += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusMove -= handler);
        });

    /// <summary>
    /// Pen has moved beyond the digitizer's detection range.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusOutOfRange =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewStylusOutOfRange += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler);
        });

    /// <summary>
    /// e.SystemGesture names the recognized gesture, such as a tap or a hold.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture =>
        Observable.Create<StylusSystemGestureEventArgs>(obs => {
            StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewStylusSystemGesture += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler);
        });

    /// <summary>
    /// Tunnelling pen lift, raised before StylusUp.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusUp =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewStylusUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusUp -= handler);
        });

    /// <summary>
    /// Carries composed text, not keys; e.Text can hold more than one character when an input
    /// method composes it. It reaches the grid before a cell's text editor, which is the point
    /// where characters can be rejected.
    /// </summary>
    public IObservable<TextCompositionEventArgs> PreviewTextInput =>
        Observable.Create<TextCompositionEventArgs>(obs => {
            TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewTextInput += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTextInput -= handler);
        });

    /// <summary>
    /// Tunnelling touch contact; e.TouchDevice.Id tells fingers apart.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchDown =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.PreviewTouchDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchDown -= handler);
        });

    /// <summary>
    /// Tunnelling touch move for one contact.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchMove =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.PreviewTouchMove += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchMove -= handler);
        });

    /// <summary>
    /// Tunnelling touch lift for one contact.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchUp =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.PreviewTouchUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchUp -= handler);
        });

    /// <summary>
    /// Bubbling version of PreviewQueryContinueDrag, raised only while this grid is the drag
    /// source.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> QueryContinueDrag =>
        Observable.Create<QueryContinueDragEventArgs>(obs => {
            QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.QueryContinueDrag += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.QueryContinueDrag -= handler);
        });

    /// <summary>
    /// Raised when WPF asks which cursor to show over the grid. Setting e.Cursor and Handled
    /// overrides the Cursor property for that query.
    /// </summary>
    public IObservable<QueryCursorEventArgs> QueryCursor =>
        Observable.Create<QueryCursorEventArgs>(obs => {
            QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.QueryCursor += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.QueryCursor -= handler);
        });

    /// <summary>
    /// Pen barrel button pressed, bubbling from the element under the pen.
    /// </summary>
    public IObservable<StylusButtonEventArgs> StylusButtonDown =>
        Observable.Create<StylusButtonEventArgs>(obs => {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusButtonDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusButtonDown -= handler);
        });

    /// <summary>
    /// Pen barrel button released.
    /// </summary>
    public IObservable<StylusButtonEventArgs> StylusButtonUp =>
        Observable.Create<StylusButtonEventArgs>(obs => {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusButtonUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusButtonUp -= handler);
        });

    /// <summary>
    /// Stylus input that no handler marks handled is promoted to mouse input, so one pen tap can
    /// appear here and again later on the MouseDown streams.
    /// </summary>
    public IObservable<StylusDownEventArgs> StylusDown =>
        Observable.Create<StylusDownEventArgs>(obs => {
            StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusDown -= handler);
        });

    /// <summary>
    /// Direct event, like MouseEnter; moving between cells produces nothing.
    /// </summary>
    public IObservable<StylusEventArgs> StylusEnter =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusEnter += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusEnter -= handler);
        });

    /// <summary>
    /// Bubbling hover move without contact.
    /// </summary>
    public IObservable<StylusEventArgs> StylusInAirMove =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusInAirMove += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusInAirMove -= handler);
        });

    /// <summary>
    /// Bubbling counterpart of PreviewStylusInRange.
    /// </summary>
    public IObservable<StylusEventArgs> StylusInRange =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusInRange += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusInRange -= handler);
        });

    /// <summary>
    /// Direct event raised when the pen leaves the grid's area.
    /// </summary>
    public IObservable<StylusEventArgs> StylusLeave =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusLeave += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusLeave -= handler);
        });

    /// <summary>
    /// Bubbling contact move.
    /// </summary>
    public IObservable<StylusEventArgs> StylusMove =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusMove += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusMove -= handler);
        });

    /// <summary>
    /// Bubbling counterpart of PreviewStylusOutOfRange.
    /// </summary>
    public IObservable<StylusEventArgs> StylusOutOfRange =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusOutOfRange += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusOutOfRange -= handler);
        });

    /// <summary>
    /// Bubbling gesture recognition; e.SystemGesture holds the gesture.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture =>
        Observable.Create<StylusSystemGestureEventArgs>(obs => {
            StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusSystemGesture += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusSystemGesture -= handler);
        });

    /// <summary>
    /// Bubbling pen lift.
    /// </summary>
    public IObservable<StylusEventArgs> StylusUp =>
        Observable.Create<StylusEventArgs>(obs => {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.StylusUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.StylusUp -= handler);
        });

    /// <summary>
    /// A cell's text editor usually marks this handled, so typed text inside an editor rarely
    /// reaches here; PreviewTextInput tunnels first and sees it.
    /// </summary>
    public IObservable<TextCompositionEventArgs> TextInput =>
        Observable.Create<TextCompositionEventArgs>(obs => {
            TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.TextInput += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.TextInput -= handler);
        });

    /// <summary>
    /// Unhandled touch is also promoted to mouse input, so a single tap can appear both here and on
    /// MouseDown.
    /// </summary>
    public IObservable<TouchEventArgs> TouchDown =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.TouchDown += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.TouchDown -= handler);
        });

    /// <summary>
    /// Raised when a contact moves into the grid's area.
    /// </summary>
    public IObservable<TouchEventArgs> TouchEnter =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.TouchEnter += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.TouchEnter -= handler);
        });

    /// <summary>
    /// Raised when a contact moves out of the grid's area.
    /// </summary>
    public IObservable<TouchEventArgs> TouchLeave =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.TouchLeave += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.TouchLeave -= handler);
        });

    /// <summary>
    /// Fires for each move of each active contact.
    /// </summary>
    public IObservable<TouchEventArgs> TouchMove =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.TouchMove += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.TouchMove -= handler);
        });

    /// <summary>
    /// Raised when a contact lifts.
    /// </summary>
    public IObservable<TouchEventArgs> TouchUp =>
        Observable.Create<TouchEventArgs>(obs => {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.TouchUp += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.TouchUp -= handler);
        });

    /// <summary>
    /// Raised when the grid's context menu closes.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuClosing =>
        Observable.Create<ContextMenuEventArgs>(obs => {
            ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.ContextMenuClosing += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ContextMenuClosing -= handler);
        });

    /// <summary>
    /// Raised before the menu opens; marking it handled prevents the menu from opening.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening =>
        Observable.Create<ContextMenuEventArgs>(obs => {
            ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.ContextMenuOpening += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ContextMenuOpening -= handler);
        });

    /// <summary>
    /// Not routed. Fires when the grid's inherited or local DataContext changes, and OldValue or
    /// NewValue can be null.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.DataContextChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.DataContextChanged -= handler);
        });

    /// <summary>
    /// WPF raises this once per element at the end of initialization. A subscription made after
    /// that point never emits, because nothing is replayed.
    /// </summary>
    public IObservable<EventArgs> Initialized =>
        Observable.Create<EventArgs>(obs => {
            EventHandler handler = (sender, e) => obs.OnNext(e);

            _data.Initialized += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.Initialized -= handler);
        });

    /// <summary>
    /// Can fire more than once in a grid's lifetime, for example when the grid is removed from a
    /// visual tree and added again, so one-time setup has to guard against repeats.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded =>
        Observable.Create<RoutedEventArgs>(obs => {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.Loaded += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.Loaded -= handler);
        });

    /// <summary>
    /// Bubbles from descendants that call BringIntoView; e.TargetObject and e.TargetRect say what
    /// is to be shown.
    /// </summary>
    public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView =>
        Observable.Create<RequestBringIntoViewEventArgs>(obs => {
            RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.RequestBringIntoView += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.RequestBringIntoView -= handler);
        });

    /// <summary>
    /// e.WidthChanged and e.HeightChanged are set independently. Going from 300×200 to 400×200
    /// gives WidthChanged true, HeightChanged false, PreviousSize 300×200 and NewSize 400×200.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged =>
        Observable.Create<SizeChangedEventArgs>(obs => {
            SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.SizeChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.SizeChanged -= handler);
        });

    /// <summary>
    /// Raised only for bindings inside the grid that set NotifyOnSourceUpdated to true; other
    /// bindings update their source without anything reaching this stream.
    /// </summary>
    public IObservable<DataTransferEventArgs> SourceUpdated =>
        Observable.Create<DataTransferEventArgs>(obs => {
            EventHandler<DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.SourceUpdated += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.SourceUpdated -= handler);
        });

    /// <summary>
    /// Raised only for bindings that set NotifyOnTargetUpdated to true.
    /// </summary>
    public IObservable<DataTransferEventArgs> TargetUpdated =>
        Observable.Create<DataTransferEventArgs>(obs => {
            EventHandler<DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);

            _data.TargetUpdated += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.TargetUpdated -= handler);
        });

    /// <summary>
    /// Paired with ToolTipOpening below; fires when a shown tooltip closes.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipClosing =>
        Observable.Create<ToolTipEventArgs>(obs => {
            ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.ToolTipClosing += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ToolTipClosing -= handler);
        });

    /// <summary>
    /// Raised only when the grid has a ToolTip set; marking it handled keeps the tooltip from
    /// showing.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening =>
        Observable.Create<ToolTipEventArgs>(obs => {
            ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.ToolTipOpening += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ToolTipOpening -= handler);
        });

    /// <summary>
    /// Like Loaded, it can fire several times if the grid leaves and re-enters a tree.
    /// </summary>
    public IObservable<RoutedEventArgs> Unloaded =>
        Observable.Create<RoutedEventArgs>(obs => {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.Unloaded += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.Unloaded -= handler);
        });


    /// <summary>
    /// The grid raises this itself when a double press reaches it, whichever cell was hit.
    /// e.ChangedButton tells which button was used.
    /// </summary>
    public IObservable<MouseButtonEventArgs>
        MouseDoubleClick =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.MouseDoubleClick += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.MouseDoubleClick -= handler);
        });


    /// <summary>
    /// Tunnelling form, raised by the grid for a double press before MouseDoubleClick.
    /// </summary>
    public IObservable<MouseButtonEventArgs>
        PreviewMouseDoubleClick =>
        Observable.Create<MouseButtonEventArgs>(obs => {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.PreviewMouseDoubleClick += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler);
        });


    /// <summary>
    /// SelectionChanged is a bubbling routed event, so a ComboBox or ListBox inside a cell template
    /// also raises it here; checking e.OriginalSource against the grid tells the two apart.
    /// e.AddedItems and e.RemovedItems list the change.
    /// </summary>
    public IObservable<SelectionChangedEventArgs>
        SelectionChanged =>
        Observable.Create<SelectionChangedEventArgs>(obs => {
            SelectionChangedEventHandler handler = (sender, e) => obs.OnNext(e);

            _data.SelectionChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.SelectionChanged -= handler);
        });


    /// <summary>
    /// Raised when the user starts a new row from the placeholder. Assigning e.NewItem supplies the
    /// object instead of letting the grid construct one.
    /// </summary>
    public IObservable<AddingNewItemEventArgs>
        AddingNewItem =>
        Observable.Create<AddingNewItemEventArgs>(obs => {
            EventHandler<AddingNewItemEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.AddingNewItem += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.AddingNewItem -= handler);
        });


    /// <summary>
    /// Fires once after all AutoGeneratingColumn events of a generation pass, and again each time
    /// the columns are regenerated.
    /// </summary>
    public IObservable<EventArgs>
        AutoGeneratedColumns =>
        Observable.Create<EventArgs>(obs => {
            EventHandler handler = (sender, e) => obs.OnNext(e);

            _data.AutoGeneratedColumns += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.AutoGeneratedColumns -= handler);
        });


    public IObservable<DataGridAutoGeneratingColumnEventArgs>
        AutoGeneratingColumn =>
        Observable.Create<DataGridAutoGeneratingColumnEventArgs>(obs => {
            EventHandler<DataGridAutoGeneratingColumnEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.AutoGeneratingColumn += handler;

            return System.Reactive
                .Disposables.Disposable.Create(() => _data.AutoGeneratingColumn -= handler);
        });


    /// <summary>
    /// First step of a cell edit, before any editor exists; setting e.Cancel keeps the cell out of
    /// edit mode for this attempt. It is followed by PreparingCellForEdit, and later by
    /// CellEditEnding and RowEditEnding.
    /// </summary>
    public IObservable<DataGridBeginningEditEventArgs>
        BeginningEdit =>
        Observable.Create<DataGridBeginningEditEventArgs>(obs => {
            EventHandler<DataGridBeginningEditEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.BeginningEdit += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.BeginningEdit -= handler);
        });


    /// <summary>
    /// e.EditAction is Commit or Cancel. The bound value has not been written yet when this fires,
    /// so the row item still shows the old value, while e.EditingElement holds the editor.
    /// </summary>
    public IObservable<DataGridCellEditEndingEventArgs>
        CellEditEnding =>
        Observable.Create<DataGridCellEditEndingEventArgs>(obs => {
            EventHandler<DataGridCellEditEndingEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.CellEditEnding += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.CellEditEnding -= handler);
        });


    /// <summary>
    /// Reports changes to DisplayIndex, the on-screen order; reordering by drag changes
    /// DisplayIndex and leaves the column's position in Columns unchanged.
    /// </summary>
    public IObservable<DataGridColumnEventArgs>
        ColumnDisplayIndexChanged =>
        Observable.Create<DataGridColumnEventArgs>(obs => {
            EventHandler<DataGridColumnEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.ColumnDisplayIndexChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ColumnDisplayIndexChanged -= handler);
        });


    /// <summary>
    /// The Primitives namespace is not imported, so the thumb drag argument types are fully
    /// qualified. e.Canceled says whether the header drag ended normally.
    /// </summary>
    public IObservable<System.Windows.Controls.Primitives.DragCompletedEventArgs>
        ColumnHeaderDragCompleted =>
        Observable.Create<System.Windows.Controls.Primitives.DragCompletedEventArgs>(obs => {
            EventHandler<System.Windows.Controls.Primitives.DragCompletedEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.ColumnHeaderDragCompleted += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ColumnHeaderDragCompleted -= handler);
        });


    /// <summary>
    /// Fires repeatedly while a column header is dragged; e.HorizontalChange holds the horizontal
    /// movement.
    /// </summary>
    public IObservable<System.Windows.Controls.Primitives.DragDeltaEventArgs>
        ColumnHeaderDragDelta =>
        Observable.Create<System.Windows.Controls.Primitives.DragDeltaEventArgs>(obs => {
            EventHandler<System.Windows.Controls.Primitives.DragDeltaEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.ColumnHeaderDragDelta += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ColumnHeaderDragDelta -= handler);
        });


    /// <summary>
    /// e.HorizontalOffset and e.VerticalOffset give the point where the header drag began.
    /// </summary>
    public IObservable<System.Windows.Controls.Primitives.DragStartedEventArgs>
        ColumnHeaderDragStarted =>
        Observable.Create<System.Windows.Controls.Primitives.DragStartedEventArgs>(obs => {
            EventHandler<System.Windows.Controls.Primitives.DragStartedEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.ColumnHeaderDragStarted += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ColumnHeaderDragStarted -= handler);
        });


    /// <summary>
    /// Raised after a column has been moved to its new place.
    /// </summary>
    public IObservable<DataGridColumnEventArgs>
        ColumnReordered =>
        Observable.Create<DataGridColumnEventArgs>(obs => {
            EventHandler<DataGridColumnEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.ColumnReordered += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ColumnReordered -= handler);
        });


    /// <summary>
    /// Raised before the move; setting e.Cancel keeps the column in place.
    /// </summary>
    public IObservable<DataGridColumnReorderingEventArgs>
        ColumnReordering =>
        Observable.Create<DataGridColumnReorderingEventArgs>(obs => {
            EventHandler<DataGridColumnReorderingEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.ColumnReordering += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.ColumnReordering -= handler);
        });


    /// <summary>
    /// Raised once per copied row. e.ClipboardRowContent can be edited before the text is built,
    /// and e.IsColumnHeadersRow marks the header row.
    /// </summary>
    public IObservable<DataGridRowClipboardEventArgs>
        CopyingRowClipboardContent =>
        Observable.Create<DataGridRowClipboardEventArgs>(obs => {
            EventHandler<DataGridRowClipboardEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.CopyingRowClipboardContent += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.CopyingRowClipboardContent -= handler);
        });


    /// <summary>
    /// Carries no data. The new cell has to be read from the grid's CurrentCell, which needs a grid
    /// reference from elsewhere because the sender is dropped.
    /// </summary>
    public IObservable<EventArgs>
        CurrentCellChanged =>
        Observable.Create<EventArgs>(obs => {
            EventHandler<EventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.CurrentCellChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.CurrentCellChanged -= handler);
        });


    /// <summary>
    /// Follows AddingNewItem once the new object exists. e.NewItem is that object, so default
    /// values can be filled in before the row shows it.
    /// </summary>
    public IObservable<InitializingNewItemEventArgs>
        InitializingNewItem =>
        Observable.Create<InitializingNewItemEventArgs>(obs => {
            InitializingNewItemEventHandler handler =
                (sender, e) => obs.OnNext(e);

            _data.InitializingNewItem += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.InitializingNewItem -= handler);
        });


    /// <summary>
    /// With row virtualization, row containers are reused, so the same DataGridRow can arrive here
    /// for different items; e.Row.Item shows the item it now holds.
    /// </summary>
    public IObservable<DataGridRowEventArgs>
        LoadingRow =>
        Observable.Create<DataGridRowEventArgs>(obs => {
            EventHandler<DataGridRowEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.LoadingRow += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.LoadingRow -= handler);
        });


    /// <summary>
    /// e.DetailsElement is the details content for e.Row, which is available here to be filled in.
    /// </summary>
    public IObservable<DataGridRowDetailsEventArgs>
        LoadingRowDetails =>
        Observable.Create<DataGridRowDetailsEventArgs>(obs => {
            EventHandler<DataGridRowDetailsEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.LoadingRowDetails += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.LoadingRowDetails -= handler);
        });


    /// <summary>
    /// Fires after the editing element is created and before the user types. e.EditingElement is
    /// that element, so focus or selection inside it can be set here.
    /// </summary>
    public IObservable<DataGridPreparingCellForEditEventArgs>
        PreparingCellForEdit =>
        Observable.Create<DataGridPreparingCellForEditEventArgs>(obs => {
            EventHandler<DataGridPreparingCellForEditEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.PreparingCellForEdit += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.PreparingCellForEdit -= handler);
        });


    /// <summary>
    /// Raised when a row's details area is shown or hidden.
    /// </summary>
    public IObservable<DataGridRowDetailsEventArgs>
        RowDetailsVisibilityChanged =>
        Observable.Create<DataGridRowDetailsEventArgs>(obs => {
            EventHandler<DataGridRowDetailsEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.RowDetailsVisibilityChanged += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.RowDetailsVisibilityChanged -= handler);
        });


    /// <summary>
    /// Raised when a row edit is committed or cancelled, after its cells' CellEditEnding; setting
    /// e.Cancel keeps the row in edit mode.
    /// </summary>
    public IObservable<DataGridRowEditEndingEventArgs>
        RowEditEnding =>
        Observable.Create<DataGridRowEditEndingEventArgs>(obs => {
            EventHandler<DataGridRowEditEndingEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.RowEditEnding += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.RowEditEnding -= handler);
        });


    /// <summary>
    /// Reports cell-level changes in e.AddedCells and e.RemovedCells. Selecting a full row of four
    /// columns adds four cells.
    /// </summary>
    public IObservable<SelectedCellsChangedEventArgs>
        SelectedCellsChanged =>
        Observable.Create<SelectedCellsChangedEventArgs>(obs => {
            SelectedCellsChangedEventHandler handler =
                (sender, e) => obs.OnNext(e);

            _data.SelectedCellsChanged += handler;

            return System.Reactive.Disposables.Disposable
                .Create(() => _data.SelectedCellsChanged -= handler);
        });


    /// <summary>
    /// Raised on a header click before the grid sorts. Setting e.Handled to true skips the built-in
    /// sort and leaves e.Column.SortDirection for the subscriber to set.
    /// </summary>
    public IObservable<DataGridSortingEventArgs>
        Sorting =>
        Observable.Create<DataGridSortingEventArgs>(obs => {
            DataGridSortingEventHandler handler =
                (sender, e) => obs.OnNext(e);

            _data.Sorting += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.Sorting -= handler);
        });


    /// <summary>
    /// Raised when a row container leaves use; with virtualization, the same container can come
    /// back through LoadingRow for another item.
    /// </summary>
    public IObservable<DataGridRowEventArgs>
        UnloadingRow =>
        Observable.Create<DataGridRowEventArgs>(obs => {
            EventHandler<DataGridRowEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.UnloadingRow += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.UnloadingRow -= handler);
        });


    /// <summary>
    /// Counterpart of LoadingRowDetails, raised when a row's details content leaves use.
    /// </summary>
    public IObservable<DataGridRowDetailsEventArgs>
        UnloadingRowDetails =>
        Observable.Create<DataGridRowDetailsEventArgs>(obs => {
            EventHandler<DataGridRowDetailsEventArgs> handler =
                (sender, e) => obs.OnNext(e);

            _data.UnloadingRowDetails += handler;

            return System.Reactive.Disposables.Disposable.Create(() => _data.UnloadingRowDetails -= handler);
        });
}
