/*
 * Turns the events of one PropertyGrid into Rx observable sequences, so callers can filter,
 * throttle and combine UI input with LINQ operators instead of writing handlers by hand. Every
 * property follows the same pattern. Observable.Create returns a cold sequence that attaches a
 * fresh handler to the grid event when subscribed, and detaches that same handler when the
 * subscription is disposed. The handler forwards only the event arguments and discards the sender.
 * No sequence ever calls OnCompleted or OnError, so a subscription lasts until its disposable is
 * disposed, and it sees only events raised while it is attached.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// The class holds no state besides the grid, so two instances built over the same grid give fully
/// independent streams over the same events.
/// </summary>
internal class RxPropertyGridEvents
{
    /// <summary>
    /// This is the grid that every stream hooks. The lambdas capture this instance, so the wrapper
    /// keeps the grid reachable for as long as any stream object built from it is reachable.
    /// </summary>
    private readonly PropertyGrid _data;

    /// <summary>
    /// There is no null check: a null grid is stored as given, and the failure shows up only as a
    /// NullReferenceException when a stream is first subscribed, not here.
    /// </summary>
    public RxPropertyGridEvents(PropertyGrid data)
    {
        _data = data;
    }

    /// <summary>
    /// Each read of this property builds a new observable, and nothing touches the grid until
    /// Subscribe is called. Two subscriptions attach two separate handlers. DragEnter is a bubbling
    /// routed event, and the += wrapper does not deliver instances that are already marked Handled.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter =>
            Observable.Create<DragEventArgs>(obs =>
            {
                // The local function closes over this subscription's observer, so every Subscribe
                // creates a distinct delegate instance. That identity is what lets the matching -=
                // remove exactly this subscriber's handler and no other.
                void dragenter(object sender, DragEventArgs e) => obs.OnNext(e);
                // Attaching happens synchronously inside Subscribe, so events raised before this
                // point are lost and never replayed. OnNext also runs synchronously on the thread
                // raising the event, so an exception thrown by a subscriber propagates back into
                // the code that raised it.
                _data.DragEnter += dragenter;
                // Disposing the subscription runs this delegate and detaches the handler. Because
                // the sequence never completes, a subscription that is never disposed leaves the
                // handler on the grid, which keeps the observer and anything it captures alive for
                // the grid's lifetime.
                return Disposable.Create(() => _data.DragEnter -= dragenter);
            });

    /// <summary>
    /// Because the event bubbles, it can also arrive when the pointer moves between descendants of
    /// the grid, not only when a drag leaves the grid itself. Counting enters against leaves is
    /// therefore unreliable.
    /// </summary>
    public IObservable<DragEventArgs> DragLeave =>
            Observable.Create<DragEventArgs>(obs =>
            {
                void dragleave(object sender, DragEventArgs e) => obs.OnNext(e);
                _data.DragLeave += dragleave;
                return Disposable.Create(() => _data.DragLeave -= dragleave);
            });

    /// <summary>
    /// Raised repeatedly while a drag moves over the grid. Since OnNext is synchronous, a
    /// subscriber that sets e.Effects or e.Handled before any scheduling operator changes what the
    /// drag source sees; after ObserveOn, the event has already returned.
    /// </summary>
    public IObservable<DragEventArgs> DragOver =>
            Observable.Create<DragEventArgs>(obs =>
            {
                void dragover(object sender, DragEventArgs e) => obs.OnNext(e);
                _data.DragOver += dragover;
                return Disposable.Create(() => _data.DragOver -= dragover);
            });

    /// <summary>
    /// Delivers the args whose Data holds the dropped payload. A subscriber may set Effects
    /// synchronously to report the outcome to the drag source.
    /// </summary>
    public IObservable<DragEventArgs> Drop =>
            Observable.Create<DragEventArgs>(obs =>
            {
                void drop(object sender, DragEventArgs e) => obs.OnNext(e);
                _data.Drop += drop;
                return Disposable.Create(() => _data.Drop -= drop);
            });

    /// <summary>
    /// This is a plain CLR event, not a routed one. DependencyPropertyChangedEventArgs is a struct
    /// with no Handled flag, carrying OldValue and NewValue as object; for example, turning
    /// Focusable off gives true then false.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void focusablechanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.FocusableChanged += focusablechanged;
                return Disposable.Create(() => _data.FocusableChanged -= focusablechanged);
            });

    /// <summary>
    /// Raised on the drag source, not on the target, while a DoDragDrop started inside the grid
    /// runs. Setting UseDefaultCursors to false and marking the args handled synchronously lets a
    /// subscriber supply its own cursor.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> GiveFeedback =>
            Observable.Create<GiveFeedbackEventArgs>(obs =>
            {
                void givefeedback(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);
                _data.GiveFeedback += givefeedback;
                return Disposable.Create(() => _data.GiveFeedback -= givefeedback);
            });

    /// <summary>
    /// GotFocus bubbles, so it fires when the grid or any descendant gains logical focus. With the
    /// sender dropped, e.OriginalSource is the way to tell which element it was.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus =>
            Observable.Create<RoutedEventArgs>(obs =>
            {
                void gotfocus(object sender, RoutedEventArgs e) => obs.OnNext(e);
                _data.GotFocus += gotfocus;
                return Disposable.Create(() => _data.GotFocus -= gotfocus);
            });

    /// <summary>
    /// Bubbles from descendants. The args carry OldFocus and NewFocus, and either may be null when
    /// focus comes from, or goes to, no element.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus =>
            Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
            {
                void gotkeyboardfocus(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                _data.GotKeyboardFocus += gotkeyboardfocus;
                return Disposable.Create(() => _data.GotKeyboardFocus -= gotkeyboardfocus);
            });

    /// <summary>
    /// Fires when the grid or a descendant takes mouse capture. Because it bubbles, OriginalSource
    /// identifies the element that captured.
    /// </summary>
    public IObservable<MouseEventArgs> GotMouseCapture =>
            Observable.Create<MouseEventArgs>(obs =>
            {
                void gotmousecapture(object sender, MouseEventArgs e) => obs.OnNext(e);
                _data.GotMouseCapture += gotmousecapture;
                return Disposable.Create(() => _data.GotMouseCapture -= gotmousecapture);
            });

    /// <summary>
    /// Stylus counterpart of GotMouseCapture; e.StylusDevice identifies which stylus was captured.
    /// </summary>
    public IObservable<StylusEventArgs> GotStylusCapture =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void gotstyluscapture(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.GotStylusCapture += gotstyluscapture;
                return Disposable.Create(() => _data.GotStylusCapture -= gotstyluscapture);
            });

    /// <summary>
    /// Raised once per touch device, so with two fingers captured a subscriber sees two events,
    /// each with its own e.TouchDevice.
    /// </summary>
    public IObservable<TouchEventArgs> GotTouchCapture =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void gottouchcapture(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.GotTouchCapture += gottouchcapture;
                return Disposable.Create(() => _data.GotTouchCapture -= gottouchcapture);
            });

    /// <summary>
    /// Reports the effective IsEnabled, which also turns false when an ancestor is disabled. A
    /// false value can therefore arrive without anything setting the grid's own property.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void isenabledchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsEnabledChanged += isenabledchanged;
                return Disposable.Create(() => _data.IsEnabledChanged -= isenabledchanged);
            });

    /// <summary>
    /// OldValue and NewValue arrive as boxed booleans. With no Handled flag, one subscriber cannot
    /// keep the change from other listeners.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void ishittestvisiblechanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsHitTestVisibleChanged += ishittestvisiblechanged;
                return Disposable.Create(() => _data.IsHitTestVisibleChanged -= ishittestvisiblechanged);
            });

    /// <summary>
    /// True only while the grid element itself holds keyboard focus. Focus on an element inside the
    /// grid does not raise this; IsKeyboardFocusWithinChanged covers that case.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void iskeyboardfocusedchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsKeyboardFocusedChanged += iskeyboardfocusedchanged;
                return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= iskeyboardfocusedchanged);
            });

    /// <summary>
    /// Changes only when focus crosses the grid's boundary. Moving focus between two children
    /// raises nothing, while moving from inside to outside yields NewValue false.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void iskeyboardfocuswithinchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsKeyboardFocusWithinChanged += iskeyboardfocuswithinchanged;
                return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= iskeyboardfocuswithinchanged);
            });

    /// <summary>
    /// Tracks capture held by the grid element itself. IsMouseCaptureWithinChanged below also
    /// counts capture held by descendants.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void ismousecapturedchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsMouseCapturedChanged += ismousecapturedchanged;
                return Disposable.Create(() => _data.IsMouseCapturedChanged -= ismousecapturedchanged);
            });

    /// <summary>
    /// Flips when mouse capture enters or leaves the grid's subtree as a whole, whichever element
    /// inside holds it.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void ismousecapturewithinchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsMouseCaptureWithinChanged += ismousecapturewithinchanged;
                return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= ismousecapturewithinchanged);
            });

    /// <summary>
    /// True only while the grid element itself is the topmost hit-test result. Hovering over any
    /// child makes it false, so it can toggle often as the pointer crosses the grid.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void ismousedirectlyoverchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsMouseDirectlyOverChanged += ismousedirectlyoverchanged;
                return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= ismousedirectlyoverchanged);
            });

    /// <summary>
    /// Stylus counterpart of IsMouseCapturedChanged; it covers only capture held by the grid
    /// element itself.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void isstyluscapturedchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsStylusCapturedChanged += isstyluscapturedchanged;
                return Disposable.Create(() => _data.IsStylusCapturedChanged -= isstyluscapturedchanged);
            });

    /// <summary>
    /// Stylus counterpart of IsMouseCaptureWithinChanged; it covers capture held anywhere in the
    /// grid's subtree.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void isstyluscapturewithinchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsStylusCaptureWithinChanged += isstyluscapturewithinchanged;
                return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= isstyluscapturewithinchanged);
            });

    /// <summary>
    /// Stylus counterpart of IsMouseDirectlyOverChanged; it becomes false whenever a child, not the
    /// grid, is under the stylus.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void isstylusdirectlyoverchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsStylusDirectlyOverChanged += isstylusdirectlyoverchanged;
                return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= isstylusdirectlyoverchanged);
            });

    /// <summary>
    /// IsVisible depends on the Visibility of the grid and of all its ancestors, and on being in a
    /// rendered tree. Collapsing a parent or removing the grid from its window also yields NewValue
    /// false.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void isvisiblechanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.IsVisibleChanged += isvisiblechanged;
                return Disposable.Create(() => _data.IsVisibleChanged -= isvisiblechanged);
            });

    /// <summary>
    /// Bubbling key event. Keys already handled by a focused child are not delivered, because the
    /// += wrapper skips handled events; PreviewKeyDown is the stream that still sees them.
    /// </summary>
    public IObservable<KeyEventArgs> KeyDown =>
            Observable.Create<KeyEventArgs>(obs =>
            {
                void keydown(object sender, KeyEventArgs e) => obs.OnNext(e);
                _data.KeyDown += keydown;
                return Disposable.Create(() => _data.KeyDown -= keydown);
            });

    /// <summary>
    /// e.Key is Key.System when Alt is involved, with the real key in e.SystemKey. A filter on
    /// e.Key alone misses Alt combinations.
    /// </summary>
    public IObservable<KeyEventArgs> KeyUp =>
            Observable.Create<KeyEventArgs>(obs =>
            {
                void keyup(object sender, KeyEventArgs e) => obs.OnNext(e);
                _data.KeyUp += keyup;
                return Disposable.Create(() => _data.KeyUp -= keyup);
            });

    /// <summary>
    /// Raised after every layout pass of the dispatcher, not only when the grid's own layout
    /// changes, and with a null sender. The stream can fire very often, which suits Throttle or
    /// Sample.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated =>
            Observable.Create<EventArgs>(obs =>
            {
                void layoutupdated(object sender, EventArgs e) => obs.OnNext(e);
                _data.LayoutUpdated += layoutupdated;
                return Disposable.Create(() => _data.LayoutUpdated -= layoutupdated);
            });

    /// <summary>
    /// Bubbles from descendants, so moving logical focus between two children of the grid raises it
    /// even though focus stays inside the grid.
    /// </summary>
    public IObservable<RoutedEventArgs> LostFocus =>
            Observable.Create<RoutedEventArgs>(obs =>
            {
                void lostfocus(object sender, RoutedEventArgs e) => obs.OnNext(e);
                _data.LostFocus += lostfocus;
                return Disposable.Create(() => _data.LostFocus -= lostfocus);
            });

    /// <summary>
    /// e.NewFocus shows where focus went. Comparing it against the grid's subtree tells an internal
    /// move apart from leaving the grid.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus =>
            Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
            {
                void lostkeyboardfocus(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                _data.LostKeyboardFocus += lostkeyboardfocus;
                return Disposable.Create(() => _data.LostKeyboardFocus -= lostkeyboardfocus);
            });

    /// <summary>
    /// Also fires when the system takes capture away, for example when another window is activated,
    /// not only on an explicit release.
    /// </summary>
    public IObservable<MouseEventArgs> LostMouseCapture =>
            Observable.Create<MouseEventArgs>(obs =>
            {
                void lostmousecapture(object sender, MouseEventArgs e) => obs.OnNext(e);
                _data.LostMouseCapture += lostmousecapture;
                return Disposable.Create(() => _data.LostMouseCapture -= lostmousecapture);
            });

    /// <summary>
    /// Stylus counterpart of LostMouseCapture; it bubbles, so OriginalSource names the element that
    /// lost capture.
    /// </summary>
    public IObservable<StylusEventArgs> LostStylusCapture =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void loststyluscapture(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.LostStylusCapture += loststyluscapture;
                return Disposable.Create(() => _data.LostStylusCapture -= loststyluscapture);
            });

    /// <summary>
    /// Arrives separately for each touch device whose capture ends, so multi-touch input can yield
    /// several events in a row.
    /// </summary>
    public IObservable<TouchEventArgs> LostTouchCapture =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void losttouchcapture(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.LostTouchCapture += losttouchcapture;
                return Disposable.Create(() => _data.LostTouchCapture -= losttouchcapture);
            });

    /// <summary>
    /// Raised when a manipulation pushes content past a boundary. e.BoundaryFeedback describes the
    /// overshoot, which a subscriber may use to move the window.
    /// </summary>
    public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback =>
            Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
            {
                void manipulationboundaryfeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) => obs.OnNext(e);
                _data.ManipulationBoundaryFeedback += manipulationboundaryfeedback;
                return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= manipulationboundaryfeedback);
            });

    /// <summary>
    /// Ends a manipulation. TotalManipulation holds the cumulative translation, scale and rotation
    /// since ManipulationStarted.
    /// </summary>
    public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted =>
            Observable.Create<ManipulationCompletedEventArgs>(obs =>
            {
                void manipulationcompleted(object sender, ManipulationCompletedEventArgs e) => obs.OnNext(e);
                _data.ManipulationCompleted += manipulationcompleted;
                return Disposable.Create(() => _data.ManipulationCompleted -= manipulationcompleted);
            });

    /// <summary>
    /// Fires for each incremental change. DeltaManipulation is the step since the last event and
    /// CumulativeManipulation the sum so far; for example, X deltas of 5 and 3 give a cumulative X
    /// translation of 8.
    /// </summary>
    public IObservable<ManipulationDeltaEventArgs> ManipulationDelta =>
            Observable.Create<ManipulationDeltaEventArgs>(obs =>
            {
                void manipulationdelta(object sender, ManipulationDeltaEventArgs e) => obs.OnNext(e);
                _data.ManipulationDelta += manipulationdelta;
                return Disposable.Create(() => _data.ManipulationDelta -= manipulationdelta);
            });

    /// <summary>
    /// Raised when contact ends while still moving. A subscriber can set the deceleration
    /// behaviours on the args synchronously, before the event returns, to shape the inertia phase.
    /// </summary>
    public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting =>
            Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
            {
                void manipulationinertiastarting(object sender, ManipulationInertiaStartingEventArgs e) => obs.OnNext(e);
                _data.ManipulationInertiaStarting += manipulationinertiastarting;
                return Disposable.Create(() => _data.ManipulationInertiaStarting -= manipulationinertiastarting);
            });

    /// <summary>
    /// Carries ManipulationOrigin, the point where the manipulation began, relative to the
    /// manipulation container.
    /// </summary>
    public IObservable<ManipulationStartedEventArgs> ManipulationStarted =>
            Observable.Create<ManipulationStartedEventArgs>(obs =>
            {
                void manipulationstarted(object sender, ManipulationStartedEventArgs e) => obs.OnNext(e);
                _data.ManipulationStarted += manipulationstarted;
                return Disposable.Create(() => _data.ManipulationStarted -= manipulationstarted);
            });

    /// <summary>
    /// First event of a manipulation. It is raised only for elements with IsManipulationEnabled
    /// set; without that, none of the manipulation streams emit.
    /// </summary>
    public IObservable<ManipulationStartingEventArgs> ManipulationStarting =>
            Observable.Create<ManipulationStartingEventArgs>(obs =>
            {
                void manipulationstarting(object sender, ManipulationStartingEventArgs e) => obs.OnNext(e);
                _data.ManipulationStarting += manipulationstarting;
                return Disposable.Create(() => _data.ManipulationStarting -= manipulationstarting);
            });

    /// <summary>
    /// Carries ChangedButton and ClickCount, for example ClickCount 2 on the second press of a
    /// double click. Presses already handled by child controls are skipped.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDown =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void mousedown(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.MouseDown += mousedown;
                return Disposable.Create(() => _data.MouseDown -= mousedown);
            });

    /// <summary>
    /// A direct event on the grid alone. Entering child elements inside the grid does not raise it
    /// again.
    /// </summary>
    public IObservable<MouseEventArgs> MouseEnter =>
            Observable.Create<MouseEventArgs>(obs =>
            {
                void mouseenter(object sender, MouseEventArgs e) => obs.OnNext(e);
                _data.MouseEnter += mouseenter;
                return Disposable.Create(() => _data.MouseEnter -= mouseenter);
            });

    /// <summary>
    /// Paired with MouseEnter, this gives a hover flag: MouseEnter.Select(_ =&gt;
    /// true).Merge(MouseLeave.Select(_ =&gt; false)). Both are direct events raised only for the
    /// grid.
    /// </summary>
    public IObservable<MouseEventArgs> MouseLeave =>
            Observable.Create<MouseEventArgs>(obs =>
            {
                void mouseleave(object sender, MouseEventArgs e) => obs.OnNext(e);
                _data.MouseLeave += mouseleave;
                return Disposable.Create(() => _data.MouseLeave -= mouseleave);
            });

    /// <summary>
    /// Only left-button presses, so e.ChangedButton is always Left here and filtering on it is
    /// redundant.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void mouselefttonedown(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.MouseLeftButtonDown += mouselefttonedown;
                return Disposable.Create(() => _data.MouseLeftButtonDown -= mouselefttonedown);
            });

    /// <summary>
    /// Without mouse capture, a press inside the grid and a release outside it give only the down
    /// event. Down/up pairing is not guaranteed.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void mouselefttonup(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.MouseLeftButtonUp += mouselefttonup;
                return Disposable.Create(() => _data.MouseLeftButtonUp -= mouselefttonup);
            });

    /// <summary>
    /// Fires on every pointer movement over the grid, or anywhere while it holds capture. The args
    /// carry no fixed point, so e.GetPosition(element) supplies coordinates relative to the element
    /// passed.
    /// </summary>
    public IObservable<MouseEventArgs> MouseMove =>
            Observable.Create<MouseEventArgs>(obs =>
            {
                void mousemove(object sender, MouseEventArgs e) => obs.OnNext(e);
                _data.MouseMove += mousemove;
                return Disposable.Create(() => _data.MouseMove -= mousemove);
            });

    /// <summary>
    /// Right-button presses. If the grid has a context menu, it opens after the release, and that
    /// is reported by ContextMenuOpening rather than here.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseRightButtonDown =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void mouserighttonedown(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.MouseRightButtonDown += mouserighttonedown;
                return Disposable.Create(() => _data.MouseRightButtonDown -= mouserighttonedown);
            });

    /// <summary>
    /// ChangedButton is always Right. As with the other button streams, releases handled by
    /// children are skipped.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseRightButtonUp =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void mouserighttonup(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.MouseRightButtonUp += mouserighttonup;
                return Disposable.Create(() => _data.MouseRightButtonUp -= mouserighttonup);
            });

    /// <summary>
    /// Any button release; e.ChangedButton says which, for example Middle for a wheel click.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseUp =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void mouseup(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.MouseUp += mouseup;
                return Disposable.Create(() => _data.MouseUp -= mouseup);
            });

    /// <summary>
    /// e.Delta is signed and positive when the wheel turns away from the user. A standard notch
    /// gives 120, so a Delta of -240 means two notches toward the user.
    /// </summary>
    public IObservable<MouseWheelEventArgs> MouseWheel =>
            Observable.Create<MouseWheelEventArgs>(obs =>
            {
                void mousewheel(object sender, MouseWheelEventArgs e) => obs.OnNext(e);
                _data.MouseWheel += mousewheel;
                return Disposable.Create(() => _data.MouseWheel -= mousewheel);
            });

    /// <summary>
    /// Tunnelling counterpart of DragEnter. It reaches the grid before any descendant sees the
    /// drag, so a subscriber can inspect or claim it first.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter =>
            Observable.Create<DragEventArgs>(obs =>
            {
                void previewdragenter(object sender, DragEventArgs e) => obs.OnNext(e);
                _data.PreviewDragEnter += previewdragenter;
                return Disposable.Create(() => _data.PreviewDragEnter -= previewdragenter);
            });

    /// <summary>
    /// Tunnels before DragLeave, and shares its args object, so marking it handled also hides the
    /// bubbling event from ordinary handlers.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragLeave =>
            Observable.Create<DragEventArgs>(obs =>
            {
                void previewdragleave(object sender, DragEventArgs e) => obs.OnNext(e);
                _data.PreviewDragLeave += previewdragleave;
                return Disposable.Create(() => _data.PreviewDragLeave -= previewdragleave);
            });

    /// <summary>
    /// Setting e.Effects and e.Handled here synchronously keeps the bubbling DragOver from reaching
    /// handlers that would accept the drop.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragOver =>
            Observable.Create<DragEventArgs>(obs =>
            {
                void previewdragover(object sender, DragEventArgs e) => obs.OnNext(e);
                _data.PreviewDragOver += previewdragover;
                return Disposable.Create(() => _data.PreviewDragOver -= previewdragover);
            });

    /// <summary>
    /// Arrives before children see the drop. Handling it synchronously means no ordinary Drop
    /// handler in the grid receives it.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDrop =>
            Observable.Create<DragEventArgs>(obs =>
            {
                void previewdrop(object sender, DragEventArgs e) => obs.OnNext(e);
                _data.PreviewDrop += previewdrop;
                return Disposable.Create(() => _data.PreviewDrop -= previewdrop);
            });

    /// <summary>
    /// Tunnelling form of GiveFeedback, raised on the drag source before its descendants' bubbling
    /// handlers.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback =>
            Observable.Create<GiveFeedbackEventArgs>(obs =>
            {
                void previewgivefeedback(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);
                _data.PreviewGiveFeedback += previewgivefeedback;
                return Disposable.Create(() => _data.PreviewGiveFeedback -= previewgivefeedback);
            });

    /// <summary>
    /// Tunnels before focus moves. Setting e.Handled synchronously cancels the focus change, which
    /// keeps focus from reaching a child.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus =>
            Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
            {
                void previewgotkeyboardfocus(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                _data.PreviewGotKeyboardFocus += previewgotkeyboardfocus;
                return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= previewgotkeyboardfocus);
            });

    /// <summary>
    /// Arrives before any child handles the key, so it sees keys such as Enter or Tab that focused
    /// children consume. Marking it handled here hides the key from those children.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyDown =>
            Observable.Create<KeyEventArgs>(obs =>
            {
                void previewkeydown(object sender, KeyEventArgs e) => obs.OnNext(e);
                _data.PreviewKeyDown += previewkeydown;
                return Disposable.Create(() => _data.PreviewKeyDown -= previewkeydown);
            });

    /// <summary>
    /// Tunnelling form of KeyUp. The same Key.System rule applies, with the real key in
    /// e.SystemKey.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyUp =>
            Observable.Create<KeyEventArgs>(obs =>
            {
                void previewkeyup(object sender, KeyEventArgs e) => obs.OnNext(e);
                _data.PreviewKeyUp += previewkeyup;
                return Disposable.Create(() => _data.PreviewKeyUp -= previewkeyup);
            });

    /// <summary>
    /// Handling it synchronously keeps keyboard focus where it is, for example to hold focus on an
    /// element whose input is incomplete.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus =>
            Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
            {
                void previewlostkeyboardfocus(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                _data.PreviewLostKeyboardFocus += previewlostkeyboardfocus;
                return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= previewlostkeyboardfocus);
            });

    /// <summary>
    /// Tunnels from the root down to the click target, so the grid sees presses on its children
    /// before they do, including presses those children later mark handled.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDown =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void previewmousedown(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.PreviewMouseDown += previewmousedown;
                return Disposable.Create(() => _data.PreviewMouseDown -= previewmousedown);
            });

    /// <summary>
    /// Left-button tunnelling press. e.ClickCount still counts rapid presses, so it can detect
    /// double clicks early.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void previewmouselefttonedown(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.PreviewMouseLeftButtonDown += previewmouselefttonedown;
                return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= previewmouselefttonedown);
            });

    /// <summary>
    /// Tunnelling left release. It arrives even when a child later handles the bubbling
    /// MouseLeftButtonUp.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void previewmouselefttonup(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.PreviewMouseLeftButtonUp += previewmouselefttonup;
                return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= previewmouselefttonup);
            });

    /// <summary>
    /// Tunnelling move at the same high rate as MouseMove. It reports movement over children that
    /// handle their own mouse input.
    /// </summary>
    public IObservable<MouseEventArgs> PreviewMouseMove =>
            Observable.Create<MouseEventArgs>(obs =>
            {
                void previewmousemove(object sender, MouseEventArgs e) => obs.OnNext(e);
                _data.PreviewMouseMove += previewmousemove;
                return Disposable.Create(() => _data.PreviewMouseMove -= previewmousemove);
            });

    /// <summary>
    /// Tunnelling right press, delivered before children can consume it.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void previewmouserighttonedown(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.PreviewMouseRightButtonDown += previewmouserighttonedown;
                return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= previewmouserighttonedown);
            });

    /// <summary>
    /// Tunnelling right release, delivered ahead of any context menu logic in the children.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void previewmouserighttonup(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.PreviewMouseRightButtonUp += previewmouserighttonup;
                return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= previewmouserighttonup);
            });

    /// <summary>
    /// Tunnelling release for any button, with e.ChangedButton identifying it.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseUp =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void previewmouseup(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.PreviewMouseUp += previewmouseup;
                return Disposable.Create(() => _data.PreviewMouseUp -= previewmouseup);
            });

    /// <summary>
    /// Scroll viewers inside typically mark the bubbling MouseWheel handled, so this tunnelling
    /// stream is where wheel input over scrolled content still shows up.
    /// </summary>
    public IObservable<MouseWheelEventArgs> PreviewMouseWheel =>
            Observable.Create<MouseWheelEventArgs>(obs =>
            {
                void previewmousewheel(object sender, MouseWheelEventArgs e) => obs.OnNext(e);
                _data.PreviewMouseWheel += previewmousewheel;
                return Disposable.Create(() => _data.PreviewMouseWheel -= previewmousewheel);
            });

    /// <summary>
    /// Raised repeatedly on the drag source. Setting e.Action synchronously ends the drag, for
    /// example DragAction.Cancel when e.EscapePressed is true.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag =>
            Observable.Create<QueryContinueDragEventArgs>(obs =>
            {
                void previewquerycontinuedrag(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);
                _data.PreviewQueryContinueDrag += previewquerycontinuedrag;
                return Disposable.Create(() => _data.PreviewQueryContinueDrag -= previewquerycontinuedrag);
            });

    /// <summary>
    /// Tunnelling stylus button press; e.StylusButton names the barrel button involved.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown =>
            Observable.Create<StylusButtonEventArgs>(obs =>
            {
                void previewstylusbuttondown(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
                _data.PreviewStylusButtonDown += previewstylusbuttondown;
                return Disposable.Create(() => _data.PreviewStylusButtonDown -= previewstylusbuttondown);
            });

    /// <summary>
    /// Tunnelling stylus button release, paired with PreviewStylusButtonDown by e.StylusButton.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp =>
            Observable.Create<StylusButtonEventArgs>(obs =>
            {
                void previewstylusbuttonup(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
                _data.PreviewStylusButtonUp += previewstylusbuttonup;
                return Disposable.Create(() => _data.PreviewStylusButtonUp -= previewstylusbuttonup);
            });

    /// <summary>
    /// Tunnelling pen-down; e.TapCount counts rapid taps, with 2 for a double tap.
    /// </summary>
    public IObservable<StylusDownEventArgs> PreviewStylusDown =>
            Observable.Create<StylusDownEventArgs>(obs =>
            {
                void previewstylusdown(object sender, StylusDownEventArgs e) => obs.OnNext(e);
                _data.PreviewStylusDown += previewstylusdown;
                return Disposable.Create(() => _data.PreviewStylusDown -= previewstylusdown);
            });

    /// <summary>
    /// Tunnelling movement of a stylus hovering above the screen without touching it.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusInAirMove =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void previewstylusinairmove(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.PreviewStylusInAirMove += previewstylusinairmove;
                return Disposable.Create(() => _data.PreviewStylusInAirMove -= previewstylusinairmove);
            });

    /// <summary>
    /// Tunnelling notice that a stylus came within detection range of the digitizer.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusInRange =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void previewstylusinrange(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.PreviewStylusInRange += previewstylusinrange;
                return Disposable.Create(() => _data.PreviewStylusInRange -= previewstylusinrange);
            });

    /// <summary>
    /// Tunnelling movement of a stylus in contact with the screen; it can fire at a high rate.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusMove =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void previewstylusmove(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.PreviewStylusMove += previewstylusmove;
                return Disposable.Create(() => _data.PreviewStylusMove -= previewstylusmove);
            });

    /// <summary>
    /// Tunnelling notice that a stylus left detection range.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusOutOfRange =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void previewstylusoutofrange(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.PreviewStylusOutOfRange += previewstylusoutofrange;
                return Disposable.Create(() => _data.PreviewStylusOutOfRange -= previewstylusoutofrange);
            });

    /// <summary>
    /// e.SystemGesture names the recognised gesture, such as Tap or Drag.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture =>
            Observable.Create<StylusSystemGestureEventArgs>(obs =>
            {
                void previewstylussystemgesture(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);
                _data.PreviewStylusSystemGesture += previewstylussystemgesture;
                return Disposable.Create(() => _data.PreviewStylusSystemGesture -= previewstylussystemgesture);
            });

    /// <summary>
    /// Tunnelling pen-up, ending the contact started by PreviewStylusDown.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusUp =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void previewstylusup(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.PreviewStylusUp += previewstylusup;
                return Disposable.Create(() => _data.PreviewStylusUp -= previewstylusup);
            });

    /// <summary>
    /// The composed text is in e.Text, which may hold more than one character, for example from an
    /// input method. Handling it keeps the text out of a focused text box inside the grid.
    /// </summary>
    public IObservable<TextCompositionEventArgs> PreviewTextInput =>
            Observable.Create<TextCompositionEventArgs>(obs =>
            {
                void previewtextinput(object sender, TextCompositionEventArgs e) => obs.OnNext(e);
                _data.PreviewTextInput += previewtextinput;
                return Disposable.Create(() => _data.PreviewTextInput -= previewtextinput);
            });

    /// <summary>
    /// Tunnelling touch-down; each finger gives its own event with a distinct e.TouchDevice.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchDown =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void previewtouchdown(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.PreviewTouchDown += previewtouchdown;
                return Disposable.Create(() => _data.PreviewTouchDown -= previewtouchdown);
            });

    /// <summary>
    /// Tunnelling touch movement. Multi-touch events interleave, so group by e.TouchDevice to
    /// follow one finger.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchMove =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void previewtouchmove(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.PreviewTouchMove += previewtouchmove;
                return Disposable.Create(() => _data.PreviewTouchMove -= previewtouchmove);
            });

    /// <summary>
    /// Tunnelling touch-up, ending one finger's contact.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchUp =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void previewtouchup(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.PreviewTouchUp += previewtouchup;
                return Disposable.Create(() => _data.PreviewTouchUp -= previewtouchup);
            });

    /// <summary>
    /// Bubbling counterpart of PreviewQueryContinueDrag. It is not seen if the tunnelling form was
    /// marked handled.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> QueryContinueDrag =>
            Observable.Create<QueryContinueDragEventArgs>(obs =>
            {
                void querycontinuedrag(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);
                _data.QueryContinueDrag += querycontinuedrag;
                return Disposable.Create(() => _data.QueryContinueDrag -= querycontinuedrag);
            });

    /// <summary>
    /// Lets a subscriber choose the cursor by setting e.Cursor and e.Handled synchronously. It is
    /// raised often as the pointer moves.
    /// </summary>
    public IObservable<QueryCursorEventArgs> QueryCursor =>
            Observable.Create<QueryCursorEventArgs>(obs =>
            {
                void querycursor(object sender, QueryCursorEventArgs e) => obs.OnNext(e);
                _data.QueryCursor += querycursor;
                return Disposable.Create(() => _data.QueryCursor -= querycursor);
            });

    /// <summary>
    /// Bubbling stylus button press; e.StylusButton identifies the button.
    /// </summary>
    public IObservable<StylusButtonEventArgs> StylusButtonDown =>
            Observable.Create<StylusButtonEventArgs>(obs =>
            {
                void stylusbuttondown(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
                _data.StylusButtonDown += stylusbuttondown;
                return Disposable.Create(() => _data.StylusButtonDown -= stylusbuttondown);
            });

    /// <summary>
    /// Bubbling stylus button release.
    /// </summary>
    public IObservable<StylusButtonEventArgs> StylusButtonUp =>
            Observable.Create<StylusButtonEventArgs>(obs =>
            {
                void stylusbuttonup(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
                _data.StylusButtonUp += stylusbuttonup;
                return Disposable.Create(() => _data.StylusButtonUp -= stylusbuttonup);
            });

    /// <summary>
    /// Bubbling pen-down with e.TapCount, skipped when a child already handled it.
    /// </summary>
    public IObservable<StylusDownEventArgs> StylusDown =>
            Observable.Create<StylusDownEventArgs>(obs =>
            {
                void stylusdown(object sender, StylusDownEventArgs e) => obs.OnNext(e);
                _data.StylusDown += stylusdown;
                return Disposable.Create(() => _data.StylusDown -= stylusdown);
            });

    /// <summary>
    /// Raised when the stylus moves over the grid's bounds; it is the stylus counterpart of
    /// MouseEnter.
    /// </summary>
    public IObservable<StylusEventArgs> StylusEnter =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void stylusenter(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.StylusEnter += stylusenter;
                return Disposable.Create(() => _data.StylusEnter -= stylusenter);
            });

    /// <summary>
    /// Bubbling hover movement of a stylus not in contact.
    /// </summary>
    public IObservable<StylusEventArgs> StylusInAirMove =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void stylusinairmove(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.StylusInAirMove += stylusinairmove;
                return Disposable.Create(() => _data.StylusInAirMove -= stylusinairmove);
            });

    /// <summary>
    /// Bubbling notice that a stylus entered detection range over the grid.
    /// </summary>
    public IObservable<StylusEventArgs> StylusInRange =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void stylusinrange(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.StylusInRange += stylusinrange;
                return Disposable.Create(() => _data.StylusInRange -= stylusinrange);
            });

    /// <summary>
    /// Stylus counterpart of MouseLeave, raised when the stylus leaves the grid's bounds.
    /// </summary>
    public IObservable<StylusEventArgs> StylusLeave =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void stylusleave(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.StylusLeave += stylusleave;
                return Disposable.Create(() => _data.StylusLeave -= stylusleave);
            });

    /// <summary>
    /// Bubbling stylus movement while in contact.
    /// </summary>
    public IObservable<StylusEventArgs> StylusMove =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void stylusmove(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.StylusMove += stylusmove;
                return Disposable.Create(() => _data.StylusMove -= stylusmove);
            });

    /// <summary>
    /// Bubbling notice that a stylus left detection range.
    /// </summary>
    public IObservable<StylusEventArgs> StylusOutOfRange =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void stylusoutofrange(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.StylusOutOfRange += stylusoutofrange;
                return Disposable.Create(() => _data.StylusOutOfRange -= stylusoutofrange);
            });

    /// <summary>
    /// Bubbling system gesture. It is absent when a child or a preview subscriber already handled
    /// it.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture =>
            Observable.Create<StylusSystemGestureEventArgs>(obs =>
            {
                void stylussystemgesture(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);
                _data.StylusSystemGesture += stylussystemgesture;
                return Disposable.Create(() => _data.StylusSystemGesture -= stylussystemgesture);
            });

    /// <summary>
    /// Bubbling pen-up.
    /// </summary>
    public IObservable<StylusEventArgs> StylusUp =>
            Observable.Create<StylusEventArgs>(obs =>
            {
                void stylusup(object sender, StylusEventArgs e) => obs.OnNext(e);
                _data.StylusUp += stylusup;
                return Disposable.Create(() => _data.StylusUp -= stylusup);
            });

    /// <summary>
    /// Text boxes inside the grid mark TextInput handled, so this bubbling stream usually stays
    /// silent while typing into them; PreviewTextInput sees the text first.
    /// </summary>
    public IObservable<TextCompositionEventArgs> TextInput =>
            Observable.Create<TextCompositionEventArgs>(obs =>
            {
                void textinput(object sender, TextCompositionEventArgs e) => obs.OnNext(e);
                _data.TextInput += textinput;
                return Disposable.Create(() => _data.TextInput -= textinput);
            });

    /// <summary>
    /// Bubbling touch-down, skipped if a child handled it.
    /// </summary>
    public IObservable<TouchEventArgs> TouchDown =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void touchdown(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.TouchDown += touchdown;
                return Disposable.Create(() => _data.TouchDown -= touchdown);
            });

    /// <summary>
    /// Raised when a touch moves into the grid's bounds; it is the touch counterpart of MouseEnter.
    /// </summary>
    public IObservable<TouchEventArgs> TouchEnter =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void touchenter(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.TouchEnter += touchenter;
                return Disposable.Create(() => _data.TouchEnter -= touchenter);
            });

    /// <summary>
    /// Raised when a touch moves out of the grid's bounds.
    /// </summary>
    public IObservable<TouchEventArgs> TouchLeave =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void touchleave(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.TouchLeave += touchleave;
                return Disposable.Create(() => _data.TouchLeave -= touchleave);
            });

    /// <summary>
    /// Bubbling touch movement, one event per device per update.
    /// </summary>
    public IObservable<TouchEventArgs> TouchMove =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void touchmove(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.TouchMove += touchmove;
                return Disposable.Create(() => _data.TouchMove -= touchmove);
            });

    /// <summary>
    /// Bubbling touch-up for one device.
    /// </summary>
    public IObservable<TouchEventArgs> TouchUp =>
            Observable.Create<TouchEventArgs>(obs =>
            {
                void touchup(object sender, TouchEventArgs e) => obs.OnNext(e);
                _data.TouchUp += touchup;
                return Disposable.Create(() => _data.TouchUp -= touchup);
            });

    /// <summary>
    /// Raised as the grid's context menu closes. It bubbles from descendants that own their own
    /// menus.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuClosing =>
            Observable.Create<ContextMenuEventArgs>(obs =>
            {
                void contextmenuclosing(object sender, ContextMenuEventArgs e) => obs.OnNext(e);
                _data.ContextMenuClosing += contextmenuclosing;
                return Disposable.Create(() => _data.ContextMenuClosing -= contextmenuclosing);
            });

    /// <summary>
    /// Setting e.Handled synchronously suppresses the menu. e.CursorLeft and e.CursorTop give the
    /// position, and both are -1 when the menu is opened from the keyboard.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening =>
            Observable.Create<ContextMenuEventArgs>(obs =>
            {
                void contextmenuopening(object sender, ContextMenuEventArgs e) => obs.OnNext(e);
                _data.ContextMenuOpening += contextmenuopening;
                return Disposable.Create(() => _data.ContextMenuOpening -= contextmenuopening);
            });

    /// <summary>
    /// A CLR event. Because DataContext is inherited, it also fires when an ancestor's DataContext
    /// changes and the grid has no local value.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                void datacontextchanged(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                _data.DataContextChanged += datacontextchanged;
                return Disposable.Create(() => _data.DataContextChanged -= datacontextchanged);
            });

    /// <summary>
    /// Raised once in an element's life, so subscribing after the grid is initialized yields a
    /// stream that never emits. Check IsInitialized first.
    /// </summary>
    public IObservable<EventArgs> Initialized =>
            Observable.Create<EventArgs>(obs =>
            {
                void initialized(object sender, EventArgs e) => obs.OnNext(e);
                _data.Initialized += initialized;
                return Disposable.Create(() => _data.Initialized -= initialized);
            });

    /// <summary>
    /// Can fire more than once if the grid is removed from and added back to a tree; Take(1) keeps
    /// only the first.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded =>
            Observable.Create<RoutedEventArgs>(obs =>
            {
                void loaded(object sender, RoutedEventArgs e) => obs.OnNext(e);
                _data.Loaded += loaded;
                return Disposable.Create(() => _data.Loaded -= loaded);
            });

    /// <summary>
    /// Bubbles from descendants asking to be scrolled into view. Handling it synchronously stops
    /// enclosing scroll viewers from scrolling.
    /// </summary>
    public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView =>
            Observable.Create<RequestBringIntoViewEventArgs>(obs =>
            {
                void requestbringintoview(object sender, RequestBringIntoViewEventArgs e) => obs.OnNext(e);
                _data.RequestBringIntoView += requestbringintoview;
                return Disposable.Create(() => _data.RequestBringIntoView -= requestbringintoview);
            });

    /// <summary>
    /// The args give PreviousSize, NewSize, WidthChanged and HeightChanged. For example, 300x200 to
    /// 300x250 gives HeightChanged true and WidthChanged false.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged =>
            Observable.Create<SizeChangedEventArgs>(obs =>
            {
                void sizechanged(object sender, SizeChangedEventArgs e) => obs.OnNext(e);
                _data.SizeChanged += sizechanged;
                return Disposable.Create(() => _data.SizeChanged -= sizechanged);
            });

    /// <summary>
    /// Raised only for bindings with NotifyOnSourceUpdated set, and it bubbles from bound elements
    /// inside the grid. e.Property names the target property whose value was written back.
    /// </summary>
    public IObservable<DataTransferEventArgs> SourceUpdated =>
            Observable.Create<DataTransferEventArgs>(obs =>
            {
                void sourceupdated(object sender, DataTransferEventArgs e) => obs.OnNext(e);
                _data.SourceUpdated += sourceupdated;
                return Disposable.Create(() => _data.SourceUpdated -= sourceupdated);
            });

    /// <summary>
    /// Raised only for bindings with NotifyOnTargetUpdated set, after the binding writes a new
    /// value into its target property.
    /// </summary>
    public IObservable<DataTransferEventArgs> TargetUpdated =>
            Observable.Create<DataTransferEventArgs>(obs =>
            {
                void targetupdated(object sender, DataTransferEventArgs e) => obs.OnNext(e);
                _data.TargetUpdated += targetupdated;
                return Disposable.Create(() => _data.TargetUpdated -= targetupdated);
            });

    /// <summary>
    /// Raised as a tooltip of the grid, or of a descendant, closes.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipClosing =>
            Observable.Create<ToolTipEventArgs>(obs =>
            {
                void tooltipclosing(object sender, ToolTipEventArgs e) => obs.OnNext(e);
                _data.ToolTipClosing += tooltipclosing;
                return Disposable.Create(() => _data.ToolTipClosing -= tooltipclosing);
            });

    /// <summary>
    /// Handling it synchronously cancels showing the tooltip. This lets a subscriber decide per
    /// element whether a tip appears.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening =>
            Observable.Create<ToolTipEventArgs>(obs =>
            {
                void tooltipopening(object sender, ToolTipEventArgs e) => obs.OnNext(e);
                _data.ToolTipOpening += tooltipopening;
                return Disposable.Create(() => _data.ToolTipOpening -= tooltipopening);
            });

    /// <summary>
    /// Like Loaded, it can repeat when the grid moves between trees. Disposing subscriptions here
    /// is common, since Unloaded may come before the grid is dropped.
    /// </summary>
    public IObservable<RoutedEventArgs> Unloaded =>
            Observable.Create<RoutedEventArgs>(obs =>
            {
                void unloaded(object sender, RoutedEventArgs e) => obs.OnNext(e);
                _data.Unloaded += unloaded;
                return Disposable.Create(() => _data.Unloaded -= unloaded);
            });

    /// <summary>
    /// Raised by Control from a press with ClickCount 2. The second press of the pair is still
    /// delivered on MouseDown too.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDoubleClick =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void mousedoubleclick(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.MouseDoubleClick += mousedoubleclick;
                return Disposable.Create(() => _data.MouseDoubleClick -= mousedoubleclick);
            });

    /// <summary>
    /// Tunnelling form of MouseDoubleClick, delivered before children see the second click.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick =>
            Observable.Create<MouseButtonEventArgs>(obs =>
            {
                void previewmousedoubleclick(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
                _data.PreviewMouseDoubleClick += previewmousedoubleclick;
                return Disposable.Create(() => _data.PreviewMouseDoubleClick -= previewmousedoubleclick);
            });

    /// <summary>
    /// The args arrive unchanged from the grid. As with every stream here, subscribers see only
    /// instances raised while attached.
    /// </summary>
    public IObservable<RoutedEventArgs> FilterApplied =>
            Observable.Create<RoutedEventArgs>(obs =>
            {
                void filterapplied(object sender, RoutedEventArgs e) => obs.OnNext(e);
                _data.FilterApplied += filterapplied;
                return Disposable.Create(() => _data.FilterApplied -= filterapplied);
            });

    /// <summary>
    /// A routed args type, so e.Source and e.OriginalSource replace the discarded sender.
    /// </summary>
    public IObservable<RoutedEventArgs> IsRootItemVisibleChanged =>
            Observable.Create<RoutedEventArgs>(obs =>
            {
                void isrootitemvisiblechanged(object sender, RoutedEventArgs e) => obs.OnNext(e);
                _data.IsRootItemVisibleChanged += isrootitemvisiblechanged;
                return Disposable.Create(() => _data.IsRootItemVisibleChanged -= isrootitemvisiblechanged);
            });

    /// <summary>
    /// ItemCollapsed and ItemCollapsing share TreeListBoxItemExpansionEventArgs but are separate
    /// streams; seeing both in one sequence needs an operator such as Merge.
    /// </summary>
    public IObservable<TreeListBoxItemExpansionEventArgs> ItemCollapsed =>
            Observable.Create<TreeListBoxItemExpansionEventArgs>(obs =>
            {
                void itemcollapsed(object sender, TreeListBoxItemExpansionEventArgs e) => obs.OnNext(e);
                _data.ItemCollapsed += itemcollapsed;
                return Disposable.Create(() => _data.ItemCollapsed -= itemcollapsed);
            });

    /// <summary>
    /// Delivery is synchronous, so anything a subscriber sets on these args is visible to the grid
    /// when the event returns. After a scheduler hop, such changes come too late.
    /// </summary>
    public IObservable<TreeListBoxItemExpansionEventArgs> ItemCollapsing =>
            Observable.Create<TreeListBoxItemExpansionEventArgs>(obs =>
            {
                void itemcollapsing(object sender, TreeListBoxItemExpansionEventArgs e) => obs.OnNext(e);
                _data.ItemCollapsing += itemcollapsing;
                return Disposable.Create(() => _data.ItemCollapsing -= itemcollapsing);
            });

    /// <summary>
    /// Same synchronous rule: changes made to the args in OnNext reach the grid, while ones made
    /// later do not.
    /// </summary>
    public IObservable<TreeListBoxItemEventArgs> ItemDefaultActionExecuting =>
            Observable.Create<TreeListBoxItemEventArgs>(obs =>
            {
                void itemdefactionexec(object sender, TreeListBoxItemEventArgs e) => obs.OnNext(e);
                _data.ItemDefaultActionExecuting += itemdefactionexec;
                return Disposable.Create(() => _data.ItemDefaultActionExecuting -= itemdefactionexec);
            });

    /// <summary>
    /// Forwards TreeListBoxItemExpansionEventArgs exactly as raised, with no filtering by item.
    /// </summary>
    public IObservable<TreeListBoxItemExpansionEventArgs> ItemExpanded =>
            Observable.Create<TreeListBoxItemExpansionEventArgs>(obs =>
            {
                void itemexpanded(object sender, TreeListBoxItemExpansionEventArgs e) => obs.OnNext(e);
                _data.ItemExpanded += itemexpanded;
                return Disposable.Create(() => _data.ItemExpanded -= itemexpanded);
            });

    /// <summary>
    /// Synchronous delivery lets a subscriber act on the args before the grid continues with the
    /// expansion it reports.
    /// </summary>
    public IObservable<TreeListBoxItemExpansionEventArgs> ItemExpanding =>
            Observable.Create<TreeListBoxItemExpansionEventArgs>(obs =>
            {
                void itemexpanding(object sender, TreeListBoxItemExpansionEventArgs e) => obs.OnNext(e);
                _data.ItemExpanding += itemexpanding;
                return Disposable.Create(() => _data.ItemExpanding -= itemexpanding);
            });

    /// <summary>
    /// Args of type TreeListBoxItemMenuEventArgs pass through unchanged. Whatever a subscriber sets
    /// on them must be set inside OnNext to take effect.
    /// </summary>
    public IObservable<TreeListBoxItemMenuEventArgs> ItemMenuRequested =>
            Observable.Create<TreeListBoxItemMenuEventArgs>(obs =>
            {
                void itemmenureq(object sender, TreeListBoxItemMenuEventArgs e) => obs.OnNext(e);
                _data.ItemMenuRequested += itemmenureq;
                return Disposable.Create(() => _data.ItemMenuRequested -= itemmenureq);
            });

    /// <summary>
    /// As with the other item events, the subscriber's work runs inline on the raising thread. Slow
    /// subscribers delay the grid until OnNext returns.
    /// </summary>
    public IObservable<TreeListBoxItemEventArgs> ItemSelecting =>
            Observable.Create<TreeListBoxItemEventArgs>(obs =>
            {
                void itemselecting(object sender, TreeListBoxItemEventArgs e) => obs.OnNext(e);
                _data.ItemSelecting += itemselecting;
                return Disposable.Create(() => _data.ItemSelecting -= itemselecting);
            });

    /// <summary>
    /// A routed args type; the stream emits each time the grid raises the event, with no
    /// deduplication.
    /// </summary>
    public IObservable<RoutedEventArgs> RootItemChanged =>
            Observable.Create<RoutedEventArgs>(obs =>
            {
                void rootitemchanged(object sender, RoutedEventArgs e) => obs.OnNext(e);
                _data.RootItemChanged += rootitemchanged;
                return Disposable.Create(() => _data.RootItemChanged -= rootitemchanged);
            });

    /// <summary>
    /// SelectionChangedEventArgs lists AddedItems and RemovedItems. Either may be empty, for
    /// example when only removals occurred.
    /// </summary>
    public IObservable<SelectionChangedEventArgs> SelectionChanged =>
            Observable.Create<SelectionChangedEventArgs>(obs =>
            {
                void selectionchanged(object sender, SelectionChangedEventArgs e) => obs.OnNext(e);
                _data.SelectionChanged += selectionchanged;
                return Disposable.Create(() => _data.SelectionChanged -= selectionchanged);
            });

    /// <summary>
    /// TreeListViewColumnMenuEventArgs is forwarded as is, and any change to it must be made
    /// synchronously in OnNext.
    /// </summary>
    public IObservable<TreeListViewColumnMenuEventArgs> ColumnHeaderMenuRequested =>
            Observable.Create<TreeListViewColumnMenuEventArgs>(obs =>
            {
                void colheadermenureq(object sender, TreeListViewColumnMenuEventArgs e) => obs.OnNext(e);
                _data.ColumnHeaderMenuRequested += colheadermenureq;
                return Disposable.Create(() => _data.ColumnHeaderMenuRequested -= colheadermenureq);
            });

    /// <summary>
    /// Args identify the column through TreeListViewColumnEventArgs; the discarded sender is always
    /// the grid anyway.
    /// </summary>
    public IObservable<TreeListViewColumnEventArgs> ColumnHeaderTapped =>
            Observable.Create<TreeListViewColumnEventArgs>(obs =>
            {
                void colheadertapped(object sender, TreeListViewColumnEventArgs e) => obs.OnNext(e);
                _data.ColumnHeaderTapped += colheadertapped;
                return Disposable.Create(() => _data.ColumnHeaderTapped -= colheadertapped);
            });

    /// <summary>
    /// Shares TreeListViewColumnEventArgs with the other column streams, so Merge can combine them
    /// into one column-change feed.
    /// </summary>
    public IObservable<TreeListViewColumnEventArgs> ColumnIsVisibleChanged =>
            Observable.Create<TreeListViewColumnEventArgs>(obs =>
            {
                void colisvisiblechanged(object sender, TreeListViewColumnEventArgs e) => obs.OnNext(e);
                _data.ColumnIsVisibleChanged += colisvisiblechanged;
                return Disposable.Create(() => _data.ColumnIsVisibleChanged -= colisvisiblechanged);
            });

    /// <summary>
    /// Emits once for each time the grid raises the event, with the args unchanged.
    /// </summary>
    public IObservable<TreeListViewColumnEventArgs> ColumnReordered =>
            Observable.Create<TreeListViewColumnEventArgs>(obs =>
            {
                void colreordered(object sender, TreeListViewColumnEventArgs e) => obs.OnNext(e);
                _data.ColumnReordered += colreordered;
                return Disposable.Create(() => _data.ColumnReordered -= colreordered);
            });

    /// <summary>
    /// A routed args type carrying no column; subscribers must query the grid for the new widths.
    /// </summary>
    public IObservable<RoutedEventArgs> ColumnsResized =>
            Observable.Create<RoutedEventArgs>(obs =>
            {
                void colsresized(object sender, RoutedEventArgs e) => obs.OnNext(e);
                _data.ColumnsResized += colsresized;
                return Disposable.Create(() => _data.ColumnsResized -= colsresized);
            });

    /// <summary>
    /// ChildPropertyAdded, ChildPropertyAdding, ChildPropertyRemoved and ChildPropertyRemoving
    /// share PropertyModelChildChangeEventArgs. Each stream needs its own subscription and
    /// disposal.
    /// </summary>
    public IObservable<PropertyModelChildChangeEventArgs> ChildPropertyAdded =>
            Observable.Create<PropertyModelChildChangeEventArgs>(obs =>
            {
                void childpropertyadded(object sender, PropertyModelChildChangeEventArgs e) => obs.OnNext(e);
                _data.ChildPropertyAdded += childpropertyadded;
                return Disposable.Create(() => _data.ChildPropertyAdded -= childpropertyadded);
            });

    /// <summary>
    /// Delivered synchronously, so any value a subscriber writes to the args is visible to the grid
    /// once the event returns.
    /// </summary>
    public IObservable<PropertyModelChildChangeEventArgs> ChildPropertyAdding =>
            Observable.Create<PropertyModelChildChangeEventArgs>(obs =>
            {
                void childpropertyadding(object sender, PropertyModelChildChangeEventArgs e) => obs.OnNext(e);
                _data.ChildPropertyAdding += childpropertyadding;
                return Disposable.Create(() => _data.ChildPropertyAdding -= childpropertyadding);
            });

    /// <summary>
    /// Forwards the args of a completed removal unchanged; nothing here buffers or replays earlier
    /// removals.
    /// </summary>
    public IObservable<PropertyModelChildChangeEventArgs> ChildPropertyRemoved =>
            Observable.Create<PropertyModelChildChangeEventArgs>(obs =>
            {
                void childpropertyremoved(object sender, PropertyModelChildChangeEventArgs e) => obs.OnNext(e);
                _data.ChildPropertyRemoved += childpropertyremoved;
                return Disposable.Create(() => _data.ChildPropertyRemoved -= childpropertyremoved);
            });

    /// <summary>
    /// As with ChildPropertyAdding, only changes made inside OnNext can reach the grid.
    /// </summary>
    public IObservable<PropertyModelChildChangeEventArgs> ChildPropertyRemoving =>
            Observable.Create<PropertyModelChildChangeEventArgs>(obs =>
            {
                void childpropertyremoving(object sender, PropertyModelChildChangeEventArgs e) => obs.OnNext(e);
                _data.ChildPropertyRemoving += childpropertyremoving;
                return Disposable.Create(() => _data.ChildPropertyRemoving -= childpropertyremoving);
            });

    /// <summary>
    /// PropertyModelValueChangeEventArgs pass straight through, one emission per raised event.
    /// </summary>
    public IObservable<PropertyModelValueChangeEventArgs> PropertyValueChanged =>
            Observable.Create<PropertyModelValueChangeEventArgs>(obs =>
            {
                void propertyvaluechanged(object sender, PropertyModelValueChangeEventArgs e) => obs.OnNext(e);
                _data.PropertyValueChanged += propertyvaluechanged;
                return Disposable.Create(() => _data.PropertyValueChanged -= propertyvaluechanged);
            });

    /// <summary>
    /// Subscribers run before the grid continues, so setting anything on the args must happen
    /// synchronously and not after ObserveOn.
    /// </summary>
    public IObservable<PropertyModelValueChangeEventArgs> PropertyValueChanging =>
            Observable.Create<PropertyModelValueChangeEventArgs>(obs =>
            {
                void propertyvaluechanging(object sender, PropertyModelValueChangeEventArgs e) => obs.OnNext(e);
                _data.PropertyValueChanging += propertyvaluechanging;
                return Disposable.Create(() => _data.PropertyValueChanging -= propertyvaluechanging);
            });
}
