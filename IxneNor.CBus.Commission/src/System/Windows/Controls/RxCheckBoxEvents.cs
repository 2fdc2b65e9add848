/*
 * Turns each event of one WPF CheckBox into an Rx observable of that event's argument type, with
 * one property per event. The properties cover input, focus, drag-and-drop, manipulation, layout,
 * lifecycle, binding and toggle-state events. Every property follows the same steps. Reading it
 * builds a lazy observable, subscribing attaches a handler to the wrapped CheckBox, and disposing
 * the subscription detaches that same handler. The handler forwards only the event args and drops
 * the sender. No sequence ever calls OnCompleted or OnError, so each stays live until its
 * subscription is disposed, and until then the CheckBox keeps the observer reachable through the
 * handler.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ContextMenuEventArgs = System.Windows.Controls.ContextMenuEventArgs;
using ContextMenuEventHandler = System.Windows.Controls.ContextMenuEventHandler;
using ToolTipEventArgs = System.Windows.Controls.ToolTipEventArgs;
using ToolTipEventHandler = System.Windows.Controls.ToolTipEventHandler;

// ReSharper disable once CheckNamespace
namespace System.Windows.Controls;

/// <summary>
/// Holds no subscription state of its own. One instance can serve any number of subscribers at
/// once, and each subscription is tracked only by the disposable that Subscribe returns.
/// </summary>
internal class RxCheckBoxEvents
{
    /// <summary>
    /// This is the only field. The constructor sets it once and every subscription reads it, so all
    /// observables made from one instance attach to this same control.
    /// </summary>
    private readonly CheckBox _data;

    /// <summary>
    /// Stores the control without checking it. A null argument is accepted here and fails only
    /// later, when a subscription tries to attach a handler. Nothing is attached at construction
    /// time.
    /// </summary>
    public RxCheckBoxEvents(CheckBox data) => _data = data;

    /// <summary>
    /// Expression-bodied, so each read returns a new observable, and caching the result changes
    /// nothing because no work runs until Subscribe. WPF raises DragEnter and the other drag-target
    /// events only when AllowDrop is true for the control.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter =>
    Observable.Create<DragEventArgs>(obs =>
    {
        // Each subscription gets its own handler, because the local function closes over that
        // subscriber's observer. Two subscribers therefore put two separate handlers on the event,
        // and each handler calls only its own observer.
        void onNext(object sender, DragEventArgs e) => obs.OnNext(e);

        // The handler is attached only inside Observable.Create's subscribe function. Events
        // raised before Subscribe are never delivered, and nothing is buffered or replayed.
        _data.DragEnter += onNext;

        // Removal matches the added handler because a delegate built from the same local function
        // has the same target and method, and delegate equality compares exactly those.
        // Disposable.Create runs this action at most once, even if the subscription is disposed
        // twice.
        return Disposable.Create(() => _data.DragEnter -= onNext);
    });

    /// <summary>
    /// DragLeave bubbles. A subscriber can also see a drag leaving an element inside the CheckBox,
    /// unless that element marks the args handled first.
    /// </summary>
    public IObservable<DragEventArgs> DragLeave =>
    Observable.Create<DragEventArgs>(obs =>
    {
        void onNext(object sender, DragEventArgs e) => obs.OnNext(e);

        _data.DragLeave += onNext;

        return Disposable.Create(() => _data.DragLeave -= onNext);
    });

    /// <summary>
    /// Raised repeatedly while a drag moves over the control. The args are the live routed-event
    /// object, so a subscriber that sets Effects or Handled changes what later handlers and the
    /// drag source see. That holds only while OnNext runs synchronously, before any ObserveOn moves
    /// delivery elsewhere.
    /// </summary>
    public IObservable<DragEventArgs> DragOver =>
    Observable.Create<DragEventArgs>(obs =>
    {
        // OnNext runs synchronously inside the WPF event raise, on the thread raising it. An
        // exception thrown by a subscriber therefore surfaces in the code that raised the event.
        void onNext(object sender, DragEventArgs e) => obs.OnNext(e);

        _data.DragOver += onNext;

        return Disposable.Create(() => _data.DragOver -= onNext);
    });

    /// <summary>
    /// Attached with +=, which registers the handler without handledEventsToo. If an element
    /// earlier on the route marks the args handled, this observable receives nothing for that drop,
    /// and the same rule applies to every routed event in this class.
    /// </summary>
    public IObservable<DragEventArgs> Drop =>
    Observable.Create<DragEventArgs>(obs =>
    {
        void onNext(object sender, DragEventArgs e) => obs.OnNext(e);

        _data.Drop += onNext;

        return Disposable.Create(() => _data.Drop -= onNext);
    });

    /// <summary>
    /// FocusableChanged and the other members typed with DependencyPropertyChangedEventArgs are
    /// plain CLR events, not routed ones. They have no Handled flag, and OldValue and NewValue
    /// arrive as object, boxed bools for these flags.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.FocusableChanged += onNext;

        return Disposable.Create(() => _data.FocusableChanged -= onNext);
    });

    /// <summary>
    /// Raised on the drag source, not the target, so it fires only while a drag started from this
    /// CheckBox is in progress. A subscriber can set UseDefaultCursors and Handled to change the
    /// cursor.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> GiveFeedback =>
    Observable.Create<GiveFeedbackEventArgs>(obs =>
    {
        void onNext(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);

        _data.GiveFeedback += onNext;

        return Disposable.Create(() => _data.GiveFeedback -= onNext);
    });

    /// <summary>
    /// GotFocus tracks logical focus and bubbles up from elements inside the control.
    /// GotKeyboardFocus, below, tracks keyboard focus, which can differ from logical focus across
    /// focus scopes.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus =>
    Observable.Create<RoutedEventArgs>(obs =>
    {
        void onNext(object sender, RoutedEventArgs e) => obs.OnNext(e);

        _data.GotFocus += onNext;

        return Disposable.Create(() => _data.GotFocus -= onNext);
    });

    /// <summary>
    /// The args carry OldFocus and NewFocus, so a subscriber can tell where focus came from without
    /// querying Keyboard.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus =>
    Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
    {
        void onNext(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);

        _data.GotKeyboardFocus += onNext;

        return Disposable.Create(() => _data.GotKeyboardFocus -= onNext);
    });

    /// <summary>
    /// Bubbles, so it fires when this control or an element inside it takes mouse capture.
    /// LostMouseCapture, further down, is its counterpart.
    /// </summary>
    public IObservable<MouseEventArgs> GotMouseCapture =>
    Observable.Create<MouseEventArgs>(obs =>
    {
        void onNext(object sender, MouseEventArgs e) => obs.OnNext(e);

        _data.GotMouseCapture += onNext;

        return Disposable.Create(() => _data.GotMouseCapture -= onNext);
    });

    public IObservable<StylusEventArgs> GotStylusCapture =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.GotStylusCapture += onNext;

        return Disposable.Create(() => _data.GotStylusCapture -= onNext);
    });

    public IObservable<TouchEventArgs> GotTouchCapture =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.GotTouchCapture += onNext;

        return Disposable.Create(() => _data.GotTouchCapture -= onNext);
    });

    /// <summary>
    /// Reports the effective IsEnabled value. It also changes when an ancestor is disabled, or when
    /// the command bound to this button reports that it cannot execute, not only when IsEnabled is
    /// set on the CheckBox.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsEnabledChanged += onNext;

        return Disposable.Create(() => _data.IsEnabledChanged -= onNext);
    });

    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsHitTestVisibleChanged += onNext;

        return Disposable.Create(() => _data.IsHitTestVisibleChanged -= onNext);
    });

    /// <summary>
    /// Reports keyboard focus on the CheckBox itself. IsKeyboardFocusWithinChanged, next, also
    /// changes when focus enters or leaves any descendant, so the two can disagree while a child
    /// holds focus.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsKeyboardFocusedChanged += onNext;

        return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= onNext);
    });

    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsKeyboardFocusWithinChanged += onNext;

        return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= onNext);
    });

    /// <summary>
    /// Changes when this control itself gains or loses capture. IsMouseCaptureWithinChanged, next,
    /// also counts capture held by a descendant.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsMouseCapturedChanged += onNext;

        return Disposable.Create(() => _data.IsMouseCapturedChanged -= onNext);
    });

    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsMouseCaptureWithinChanged += onNext;

        return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= onNext);
    });

    /// <summary>
    /// Changes only for the element directly under the pointer. Moving onto a child element in the
    /// CheckBox's visual tree flips this to false even though the pointer is still over the
    /// control.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsMouseDirectlyOverChanged += onNext;

        return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= onNext);
    });

    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsStylusCapturedChanged += onNext;

        return Disposable.Create(() => _data.IsStylusCapturedChanged -= onNext);
    });

    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsStylusCaptureWithinChanged += onNext;

        return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= onNext);
    });

    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsStylusDirectlyOverChanged += onNext;

        return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= onNext);
    });

    /// <summary>
    /// IsVisible reflects the whole tree. It becomes false when any ancestor is hidden or
    /// collapsed, or when the control leaves a displayed tree, not only when its own Visibility
    /// changes.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.IsVisibleChanged += onNext;

        return Disposable.Create(() => _data.IsVisibleChanged -= onNext);
    });

    /// <summary>
    /// KeyDown bubbles and reaches this handler only if no element on the route has marked it
    /// handled. PreviewKeyDown, below, is the tunneling counterpart and is raised earlier for the
    /// same key press.
    /// </summary>
    public IObservable<KeyEventArgs> KeyDown =>
    Observable.Create<KeyEventArgs>(obs =>
    {
        void onNext(object sender, KeyEventArgs e) => obs.OnNext(e);

        _data.KeyDown += onNext;

        return Disposable.Create(() => _data.KeyDown -= onNext);
    });

    public IObservable<KeyEventArgs> KeyUp =>
    Observable.Create<KeyEventArgs>(obs =>
    {
        void onNext(object sender, KeyEventArgs e) => obs.OnNext(e);

        _data.KeyUp += onNext;

        return Disposable.Create(() => _data.KeyUp -= onNext);
    });

    /// <summary>
    /// Not tied to this control's own layout. WPF raises LayoutUpdated after layout passes on the
    /// dispatcher, so it can fire very often, and its args carry nothing specific.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated =>
    Observable.Create<EventArgs>(obs =>
    {
        void onNext(object sender, EventArgs e) => obs.OnNext(e);

        _data.LayoutUpdated += onNext;

        return Disposable.Create(() => _data.LayoutUpdated -= onNext);
    });

    public IObservable<RoutedEventArgs> LostFocus =>
    Observable.Create<RoutedEventArgs>(obs =>
    {
        void onNext(object sender, RoutedEventArgs e) => obs.OnNext(e);

        _data.LostFocus += onNext;

        return Disposable.Create(() => _data.LostFocus -= onNext);
    });

    /// <summary>
    /// On a keyboard focus move, WPF raises PreviewLostKeyboardFocus, then PreviewGotKeyboardFocus,
    /// then LostKeyboardFocus, then GotKeyboardFocus.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus =>
    Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
    {
        void onNext(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);

        _data.LostKeyboardFocus += onNext;

        return Disposable.Create(() => _data.LostKeyboardFocus -= onNext);
    });

    public IObservable<MouseEventArgs> LostMouseCapture =>
    Observable.Create<MouseEventArgs>(obs =>
    {
        void onNext(object sender, MouseEventArgs e) => obs.OnNext(e);

        _data.LostMouseCapture += onNext;

        return Disposable.Create(() => _data.LostMouseCapture -= onNext);
    });

    public IObservable<StylusEventArgs> LostStylusCapture =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.LostStylusCapture += onNext;

        return Disposable.Create(() => _data.LostStylusCapture -= onNext);
    });

    public IObservable<TouchEventArgs> LostTouchCapture =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.LostTouchCapture += onNext;

        return Disposable.Create(() => _data.LostTouchCapture -= onNext);
    });

    /// <summary>
    /// All Manipulation events are raised only when IsManipulationEnabled is true on the control.
    /// This one reports overshoot when a manipulation reaches a container's boundary.
    /// </summary>
    public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback =>
    Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
    {
        void onNext(object sender, ManipulationBoundaryFeedbackEventArgs e) => obs.OnNext(e);

        _data.ManipulationBoundaryFeedback += onNext;

        return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= onNext);
    });

    public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted =>
    Observable.Create<ManipulationCompletedEventArgs>(obs =>
    {
        void onNext(object sender, ManipulationCompletedEventArgs e) => obs.OnNext(e);

        _data.ManipulationCompleted += onNext;

        return Disposable.Create(() => _data.ManipulationCompleted -= onNext);
    });

    public IObservable<ManipulationDeltaEventArgs> ManipulationDelta =>
    Observable.Create<ManipulationDeltaEventArgs>(obs =>
    {
        void onNext(object sender, ManipulationDeltaEventArgs e) => obs.OnNext(e);

        _data.ManipulationDelta += onNext;

        return Disposable.Create(() => _data.ManipulationDelta -= onNext);
    });

    /// <summary>
    /// Raised when the contacts lift and inertia begins. A subscriber can set deceleration on the
    /// args before the inertia phase runs.
    /// </summary>
    public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting =>
    Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
    {
        void onNext(object sender, ManipulationInertiaStartingEventArgs e) => obs.OnNext(e);

        _data.ManipulationInertiaStarting += onNext;

        return Disposable.Create(() => _data.ManipulationInertiaStarting -= onNext);
    });

    public IObservable<ManipulationStartedEventArgs> ManipulationStarted =>
    Observable.Create<ManipulationStartedEventArgs>(obs =>
    {
        void onNext(object sender, ManipulationStartedEventArgs e) => obs.OnNext(e);

        _data.ManipulationStarted += onNext;

        return Disposable.Create(() => _data.ManipulationStarted -= onNext);
    });

    /// <summary>
    /// The first event of a manipulation. Setting Mode or ManipulationContainer on the args
    /// configures the rest of the gesture.
    /// </summary>
    public IObservable<ManipulationStartingEventArgs> ManipulationStarting =>
    Observable.Create<ManipulationStartingEventArgs>(obs =>
    {
        void onNext(object sender, ManipulationStartingEventArgs e) => obs.OnNext(e);

        _data.ManipulationStarting += onNext;

        return Disposable.Create(() => _data.ManipulationStarting -= onNext);
    });

    /// <summary>
    /// MouseDown reports every button through ChangedButton. The left- and right-button events
    /// below come from the same input but are split by button.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDown =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.MouseDown += onNext;

        return Disposable.Create(() => _data.MouseDown -= onNext);
    });

    public IObservable<MouseEventArgs> MouseEnter =>
    Observable.Create<MouseEventArgs>(obs =>
    {
        void onNext(object sender, MouseEventArgs e) => obs.OnNext(e);

        _data.MouseEnter += onNext;

        return Disposable.Create(() => _data.MouseEnter -= onNext);
    });

    public IObservable<MouseEventArgs> MouseLeave =>
    Observable.Create<MouseEventArgs>(obs =>
    {
        void onNext(object sender, MouseEventArgs e) => obs.OnNext(e);

        _data.MouseLeave += onNext;

        return Disposable.Create(() => _data.MouseLeave -= onNext);
    });

    /// <summary>
    /// As a ButtonBase, the CheckBox handles left-button presses itself to start a click. This
    /// bubbling event usually arrives already marked handled and so is not delivered here.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.MouseLeftButtonDown += onNext;

        return Disposable.Create(() => _data.MouseLeftButtonDown -= onNext);
    });

    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.MouseLeftButtonUp += onNext;

        return Disposable.Create(() => _data.MouseLeftButtonUp -= onNext);
    });

    /// <summary>
    /// Fires for each pointer move over the control while it is hit-test visible, or for any move
    /// while it holds mouse capture.
    /// </summary>
    public IObservable<MouseEventArgs> MouseMove =>
    Observable.Create<MouseEventArgs>(obs =>
    {
        void onNext(object sender, MouseEventArgs e) => obs.OnNext(e);

        _data.MouseMove += onNext;

        return Disposable.Create(() => _data.MouseMove -= onNext);
    });

    public IObservable<MouseButtonEventArgs> MouseRightButtonDown =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.MouseRightButtonDown += onNext;

        return Disposable.Create(() => _data.MouseRightButtonDown -= onNext);
    });

    public IObservable<MouseButtonEventArgs> MouseRightButtonUp =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.MouseRightButtonUp += onNext;

        return Disposable.Create(() => _data.MouseRightButtonUp -= onNext);
    });

    public IObservable<MouseButtonEventArgs> MouseUp =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.MouseUp += onNext;

        return Disposable.Create(() => _data.MouseUp -= onNext);
    });

    /// <summary>
    /// The sign of Delta gives the wheel direction. Values from several notches accumulate only if
    /// the subscriber sums them.
    /// </summary>
    public IObservable<MouseWheelEventArgs> MouseWheel =>
    Observable.Create<MouseWheelEventArgs>(obs =>
    {
        void onNext(object sender, MouseWheelEventArgs e) => obs.OnNext(e);

        _data.MouseWheel += onNext;

        return Disposable.Create(() => _data.MouseWheel -= onNext);
    });

    /// <summary>
    /// Preview events tunnel from the root down toward the CheckBox, so they arrive before their
    /// bubbling twins are raised. Marking one handled suppresses the matching bubbling event.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter =>
    Observable.Create<DragEventArgs>(obs =>
    {
        void onNext(object sender, DragEventArgs e) => obs.OnNext(e);

        _data.PreviewDragEnter += onNext;

        return Disposable.Create(() => _data.PreviewDragEnter -= onNext);
    });

    public IObservable<DragEventArgs> PreviewDragLeave =>
    Observable.Create<DragEventArgs>(obs =>
    {
        void onNext(object sender, DragEventArgs e) => obs.OnNext(e);

        _data.PreviewDragLeave += onNext;

        return Disposable.Create(() => _data.PreviewDragLeave -= onNext);
    });

    public IObservable<DragEventArgs> PreviewDragOver =>
    Observable.Create<DragEventArgs>(obs =>
    {
        void onNext(object sender, DragEventArgs e) => obs.OnNext(e);

        _data.PreviewDragOver += onNext;

        return Disposable.Create(() => _data.PreviewDragOver -= onNext);
    });

    public IObservable<DragEventArgs> PreviewDrop =>
    Observable.Create<DragEventArgs>(obs =>
    {
        void onNext(object sender, DragEventArgs e) => obs.OnNext(e);

        _data.PreviewDrop += onNext;

        return Disposable.Create(() => _data.PreviewDrop -= onNext);
    });

    public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback =>
    Observable.Create<GiveFeedbackEventArgs>(obs =>
    {
        void onNext(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);

        _data.PreviewGiveFeedback += onNext;

        return Disposable.Create(() => _data.PreviewGiveFeedback -= onNext);
    });

    public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus =>
    Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
    {
        void onNext(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);

        _data.PreviewGotKeyboardFocus += onNext;

        return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= onNext);
    });

    /// <summary>
    /// Sees every key press routed to the focused CheckBox, including keys that the control's own
    /// handling later marks handled for KeyDown.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyDown =>
    Observable.Create<KeyEventArgs>(obs =>
    {
        void onNext(object sender, KeyEventArgs e) => obs.OnNext(e);

        _data.PreviewKeyDown += onNext;

        return Disposable.Create(() => _data.PreviewKeyDown -= onNext);
    });

    public IObservable<KeyEventArgs> PreviewKeyUp =>
    Observable.Create<KeyEventArgs>(obs =>
    {
        void onNext(object sender, KeyEventArgs e) => obs.OnNext(e);

        _data.PreviewKeyUp += onNext;

        return Disposable.Create(() => _data.PreviewKeyUp -= onNext);
    });

    /// <summary>
    /// Marking these args handled cancels the focus change, so focus stays on the CheckBox.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus =>
    Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
    {
        void onNext(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);

        _data.PreviewLostKeyboardFocus += onNext;

        return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= onNext);
    });

    /// <summary>
    /// Tunnels through every ancestor first. An ancestor that marks it handled in its own preview
    /// handler stops it before it reaches this control.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDown =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.PreviewMouseDown += onNext;

        return Disposable.Create(() => _data.PreviewMouseDown -= onNext);
    });

    /// <summary>
    /// Reaches subscribers even for presses that the click logic later marks handled, so this is
    /// the dependable place to observe a left press on this control.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.PreviewMouseLeftButtonDown += onNext;

        return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= onNext);
    });

    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.PreviewMouseLeftButtonUp += onNext;

        return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= onNext);
    });

    public IObservable<MouseEventArgs> PreviewMouseMove =>
    Observable.Create<MouseEventArgs>(obs =>
    {
        void onNext(object sender, MouseEventArgs e) => obs.OnNext(e);

        _data.PreviewMouseMove += onNext;

        return Disposable.Create(() => _data.PreviewMouseMove -= onNext);
    });

    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.PreviewMouseRightButtonDown += onNext;

        return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= onNext);
    });

    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.PreviewMouseRightButtonUp += onNext;

        return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= onNext);
    });

    public IObservable<MouseButtonEventArgs> PreviewMouseUp =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.PreviewMouseUp += onNext;

        return Disposable.Create(() => _data.PreviewMouseUp -= onNext);
    });

    public IObservable<MouseWheelEventArgs> PreviewMouseWheel =>
    Observable.Create<MouseWheelEventArgs>(obs =>
    {
        void onNext(object sender, MouseWheelEventArgs e) => obs.OnNext(e);

        _data.PreviewMouseWheel += onNext;

        return Disposable.Create(() => _data.PreviewMouseWheel -= onNext);
    });

    /// <summary>
    /// The tunneling twin of QueryContinueDrag, raised on the drag source before the bubbling
    /// event.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag =>
    Observable.Create<QueryContinueDragEventArgs>(obs =>
    {
        void onNext(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);

        _data.PreviewQueryContinueDrag += onNext;

        return Disposable.Create(() => _data.PreviewQueryContinueDrag -= onNext);
    });

    /// <summary>
    /// Stylus events come from pen and touch digitizers. WPF promotes unhandled stylus input to
    /// mouse events, so one physical tap can appear both in a Stylus observable and in a Mouse
    /// observable.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown =>
    Observable.Create<StylusButtonEventArgs>(obs =>
    {
        void onNext(object sender, StylusButtonEventArgs e) => obs.OnNext(e);

        _data.PreviewStylusButtonDown += onNext;

        return Disposable.Create(() => _data.PreviewStylusButtonDown -= onNext);
    });

    public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp =>
    Observable.Create<StylusButtonEventArgs>(obs =>
    {
        void onNext(object sender, StylusButtonEventArgs e) => obs.OnNext(e);

        _data.PreviewStylusButtonUp += onNext;

        return Disposable.Create(() => _data.PreviewStylusButtonUp -= onNext);
    });

    public IObservable<StylusDownEventArgs> PreviewStylusDown =>
    Observable.Create<StylusDownEventArgs>(obs =>
    {
        void onNext(object sender, StylusDownEventArgs e) => obs.OnNext(e);

        _data.PreviewStylusDown += onNext;

        return Disposable.Create(() => _data.PreviewStylusDown -= onNext);
    });

    public IObservable<StylusEventArgs> PreviewStylusInAirMove =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.PreviewStylusInAirMove += onNext;

        return Disposable.Create(() => _data.PreviewStylusInAirMove -= onNext);
    });

    public IObservable<StylusEventArgs> PreviewStylusInRange =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.PreviewStylusInRange += onNext;

        return Disposable.Create(() => _data.PreviewStylusInRange -= onNext);
    });

    public IObservable<StylusEventArgs> PreviewStylusMove =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.PreviewStylusMove += onNext;

        return Disposable.Create(() => _data.PreviewStylusMove -= onNext);
    });

    public IObservable<StylusEventArgs> PreviewStylusOutOfRange =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.PreviewStylusOutOfRange += onNext;

        return Disposable.Create(() => _data.PreviewStylusOutOfRange -= onNext);
    });

    /// <summary>
    /// SystemGesture on the args names the gesture the platform recognized, such as a tap or a
    /// drag.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture =>
    Observable.Create<StylusSystemGestureEventArgs>(obs =>
    {
        void onNext(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);

        _data.PreviewStylusSystemGesture += onNext;

        return Disposable.Create(() => _data.PreviewStylusSystemGesture -= onNext);
    });

    public IObservable<StylusEventArgs> PreviewStylusUp =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.PreviewStylusUp += onNext;

        return Disposable.Create(() => _data.PreviewStylusUp -= onNext);
    });

    /// <summary>
    /// Carries composed text in Text rather than key codes. Text input is routed toward the focused
    /// element, so this fires only while the CheckBox or a descendant holds keyboard focus.
    /// </summary>
    public IObservable<TextCompositionEventArgs> PreviewTextInput =>
    Observable.Create<TextCompositionEventArgs>(obs =>
    {
        void onNext(object sender, TextCompositionEventArgs e) => obs.OnNext(e);

        _data.PreviewTextInput += onNext;

        return Disposable.Create(() => _data.PreviewTextInput -= onNext);
    });

    /// <summary>
    /// Each TouchEventArgs exposes a TouchDevice whose Id tells concurrent contacts apart. A
    /// subscriber tracking several fingers has to group events by it.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchDown =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.PreviewTouchDown += onNext;

        return Disposable.Create(() => _data.PreviewTouchDown -= onNext);
    });

    public IObservable<TouchEventArgs> PreviewTouchMove =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.PreviewTouchMove += onNext;

        return Disposable.Create(() => _data.PreviewTouchMove -= onNext);
    });

    public IObservable<TouchEventArgs> PreviewTouchUp =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.PreviewTouchUp += onNext;

        return Disposable.Create(() => _data.PreviewTouchUp -= onNext);
    });

    /// <summary>
    /// Raised on the drag source during a drag started from this control. A subscriber sets Action
    /// to continue, drop or cancel, and marks the args handled.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> QueryContinueDrag =>
    Observable.Create<QueryContinueDragEventArgs>(obs =>
    {
        void onNext(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);

        _data.QueryContinueDrag += onNext;

        return Disposable.Create(() => _data.QueryContinueDrag -= onNext);
    });

    /// <summary>
    /// A subscriber changes the cursor over the control by setting Cursor and marking the args
    /// handled.
    /// </summary>
    public IObservable<QueryCursorEventArgs> QueryCursor =>
    Observable.Create<QueryCursorEventArgs>(obs =>
    {
        void onNext(object sender, QueryCursorEventArgs e) => obs.OnNext(e);

        _data.QueryCursor += onNext;

        return Disposable.Create(() => _data.QueryCursor -= onNext);
    });

    public IObservable<StylusButtonEventArgs> StylusButtonDown =>
    Observable.Create<StylusButtonEventArgs>(obs =>
    {
        void onNext(object sender, StylusButtonEventArgs e) => obs.OnNext(e);

        _data.StylusButtonDown += onNext;

        return Disposable.Create(() => _data.StylusButtonDown -= onNext);
    });

    public IObservable<StylusButtonEventArgs> StylusButtonUp =>
    Observable.Create<StylusButtonEventArgs>(obs =>
    {
        void onNext(object sender, StylusButtonEventArgs e) => obs.OnNext(e);

        _data.StylusButtonUp += onNext;

        return Disposable.Create(() => _data.StylusButtonUp -= onNext);
    });

    public IObservable<StylusDownEventArgs> StylusDown =>
    Observable.Create<StylusDownEventArgs>(obs =>
    {
        void onNext(object sender, StylusDownEventArgs e) => obs.OnNext(e);

        _data.StylusDown += onNext;

        return Disposable.Create(() => _data.StylusDown -= onNext);
    });

    public IObservable<StylusEventArgs> StylusEnter =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.StylusEnter += onNext;

        return Disposable.Create(() => _data.StylusEnter -= onNext);
    });

    public IObservable<StylusEventArgs> StylusInAirMove =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.StylusInAirMove += onNext;

        return Disposable.Create(() => _data.StylusInAirMove -= onNext);
    });

    public IObservable<StylusEventArgs> StylusInRange =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.StylusInRange += onNext;

        return Disposable.Create(() => _data.StylusInRange -= onNext);
    });

    public IObservable<StylusEventArgs> StylusLeave =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.StylusLeave += onNext;

        return Disposable.Create(() => _data.StylusLeave -= onNext);
    });

    public IObservable<StylusEventArgs> StylusMove =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.StylusMove += onNext;

        return Disposable.Create(() => _data.StylusMove -= onNext);
    });

    public IObservable<StylusEventArgs> StylusOutOfRange =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.StylusOutOfRange += onNext;

        return Disposable.Create(() => _data.StylusOutOfRange -= onNext);
    });

    public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture =>
    Observable.Create<StylusSystemGestureEventArgs>(obs =>
    {
        void onNext(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);

        _data.StylusSystemGesture += onNext;

        return Disposable.Create(() => _data.StylusSystemGesture -= onNext);
    });

    public IObservable<StylusEventArgs> StylusUp =>
    Observable.Create<StylusEventArgs>(obs =>
    {
        void onNext(object sender, StylusEventArgs e) => obs.OnNext(e);

        _data.StylusUp += onNext;

        return Disposable.Create(() => _data.StylusUp -= onNext);
    });

    /// <summary>
    /// Bubbling text input. An element that consumes the text may mark it handled earlier on the
    /// route, while PreviewTextInput is raised before that can happen.
    /// </summary>
    public IObservable<TextCompositionEventArgs> TextInput =>
    Observable.Create<TextCompositionEventArgs>(obs =>
    {
        void onNext(object sender, TextCompositionEventArgs e) => obs.OnNext(e);

        _data.TextInput += onNext;

        return Disposable.Create(() => _data.TextInput -= onNext);
    });

    public IObservable<TouchEventArgs> TouchDown =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.TouchDown += onNext;

        return Disposable.Create(() => _data.TouchDown -= onNext);
    });

    public IObservable<TouchEventArgs> TouchEnter =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.TouchEnter += onNext;

        return Disposable.Create(() => _data.TouchEnter -= onNext);
    });

    public IObservable<TouchEventArgs> TouchLeave =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.TouchLeave += onNext;

        return Disposable.Create(() => _data.TouchLeave -= onNext);
    });

    public IObservable<TouchEventArgs> TouchMove =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.TouchMove += onNext;

        return Disposable.Create(() => _data.TouchMove -= onNext);
    });

    public IObservable<TouchEventArgs> TouchUp =>
    Observable.Create<TouchEventArgs>(obs =>
    {
        void onNext(object sender, TouchEventArgs e) => obs.OnNext(e);

        _data.TouchUp += onNext;

        return Disposable.Create(() => _data.TouchUp -= onNext);
    });

    public IObservable<ContextMenuEventArgs> ContextMenuClosing =>
    Observable.Create<ContextMenuEventArgs>(obs =>
    {
        void onNext(object sender, ContextMenuEventArgs e) => obs.OnNext(e);

        _data.ContextMenuClosing += onNext;

        return Disposable.Create(() => _data.ContextMenuClosing -= onNext);
    });

    /// <summary>
    /// Marking these args handled stops the context menu from opening.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening =>
    Observable.Create<ContextMenuEventArgs>(obs =>
    {
        void onNext(object sender, ContextMenuEventArgs e) => obs.OnNext(e);

        _data.ContextMenuOpening += onNext;

        return Disposable.Create(() => _data.ContextMenuOpening -= onNext);
    });

    /// <summary>
    /// A CLR event, not a routed one. It also fires when DataContext changes through inheritance
    /// from an ancestor, and NewValue can be null.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged =>
    Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
    {
        void onNext(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);

        _data.DataContextChanged += onNext;

        return Disposable.Create(() => _data.DataContextChanged -= onNext);
    });

    /// <summary>
    /// Raised once, when initialization finishes. A subscription made afterwards never sees it,
    /// since nothing here replays past events; IsInitialized on the control tells whether it has
    /// already happened.
    /// </summary>
    public IObservable<EventArgs> Initialized =>
    Observable.Create<EventArgs>(obs =>
    {
        void onNext(object sender, EventArgs e) => obs.OnNext(e);

        _data.Initialized += onNext;

        return Disposable.Create(() => _data.Initialized -= onNext);
    });

    /// <summary>
    /// Loaded and Unloaded can each fire more than once, whenever the control is added to or
    /// removed from a loaded tree. Neither is a one-time signal.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded =>
    Observable.Create<RoutedEventArgs>(obs =>
    {
        void onNext(object sender, RoutedEventArgs e) => obs.OnNext(e);

        _data.Loaded += onNext;

        return Disposable.Create(() => _data.Loaded -= onNext);
    });

    /// <summary>
    /// Raised when BringIntoView is called on the control or a descendant. It bubbles so an
    /// enclosing ScrollViewer can scroll, and marking it handled here stops that scroll.
    /// </summary>
    public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView =>
    Observable.Create<RequestBringIntoViewEventArgs>(obs =>
    {
        void onNext(object sender, RequestBringIntoViewEventArgs e) => obs.OnNext(e);

        _data.RequestBringIntoView += onNext;

        return Disposable.Create(() => _data.RequestBringIntoView -= onNext);
    });

    /// <summary>
    /// The args hold PreviousSize, NewSize and WidthChanged and HeightChanged flags. For example, a
    /// resize from 100 by 20 to 120 by 20 gives WidthChanged true and HeightChanged false.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged =>
    Observable.Create<SizeChangedEventArgs>(obs =>
    {
        void onNext(object sender, SizeChangedEventArgs e) => obs.OnNext(e);

        _data.SizeChanged += onNext;

        return Disposable.Create(() => _data.SizeChanged -= onNext);
    });

    /// <summary>
    /// Raised only for bindings on this control that set NotifyOnSourceUpdated to true.
    /// TargetUpdated, next, likewise needs NotifyOnTargetUpdated, otherwise both observables stay
    /// silent.
    /// </summary>
    public IObservable<DataTransferEventArgs> SourceUpdated =>
    Observable.Create<DataTransferEventArgs>(obs =>
    {
        void onNext(object sender, DataTransferEventArgs e) => obs.OnNext(e);

        _data.SourceUpdated += onNext;

        return Disposable.Create(() => _data.SourceUpdated -= onNext);
    });

    public IObservable<DataTransferEventArgs> TargetUpdated =>
    Observable.Create<DataTransferEventArgs>(obs =>
    {
        void onNext(object sender, DataTransferEventArgs e) => obs.OnNext(e);

        _data.TargetUpdated += onNext;

        return Disposable.Create(() => _data.TargetUpdated -= onNext);
    });

    public IObservable<ToolTipEventArgs> ToolTipClosing =>
    Observable.Create<ToolTipEventArgs>(obs =>
    {
        void onNext(object sender, ToolTipEventArgs e) => obs.OnNext(e);

        _data.ToolTipClosing += onNext;

        return Disposable.Create(() => _data.ToolTipClosing -= onNext);
    });

    /// <summary>
    /// Fires before the tooltip shows. Marking the args handled prevents it from appearing.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening =>
    Observable.Create<ToolTipEventArgs>(obs =>
    {
        void onNext(object sender, ToolTipEventArgs e) => obs.OnNext(e);

        _data.ToolTipOpening += onNext;

        return Disposable.Create(() => _data.ToolTipOpening -= onNext);
    });

    public IObservable<RoutedEventArgs> Unloaded =>
    Observable.Create<RoutedEventArgs>(obs =>
    {
        // Unloaded does not end any subscription here. Subscriptions made through this class are
        // ended only by disposing them.
        void onNext(object sender, RoutedEventArgs e) => obs.OnNext(e);

        _data.Unloaded += onNext;

        return Disposable.Create(() => _data.Unloaded -= onNext);
    });

    /// <summary>
    /// Raised by Control for a second click in quick succession, with ClickCount 2 on the args.
    /// Each press of the pair also arrives through the mouse button observables.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDoubleClick =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.MouseDoubleClick += onNext;

        return Disposable.Create(() => _data.MouseDoubleClick -= onNext);
    });

    public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick =>
    Observable.Create<MouseButtonEventArgs>(obs =>
    {
        void onNext(object sender, MouseButtonEventArgs e) => obs.OnNext(e);

        _data.PreviewMouseDoubleClick += onNext;

        return Disposable.Create(() => _data.PreviewMouseDoubleClick -= onNext);
    });

    /// <summary>
    /// Click comes from ButtonBase and is raised for mouse, keyboard and automation invocations
    /// alike. This makes it the input-independent way to observe the control being activated.
    /// </summary>
    public IObservable<RoutedEventArgs> Click =>
    Observable.Create<RoutedEventArgs>(obs =>
    {
        void onNext(object sender, RoutedEventArgs e) => obs.OnNext(e);

        _data.Click += onNext;

        return Disposable.Create(() => _data.Click -= onNext);
    });

    /// <summary>
    /// Checked, Unchecked and Indeterminate match IsChecked becoming true, false or null. They are
    /// raised whether the change comes from a click, a binding or code.
    /// </summary>
    public IObservable<RoutedEventArgs> Checked =>
    Observable.Create<RoutedEventArgs>(obs =>
    {
        void onNext(object sender, RoutedEventArgs e) => obs.OnNext(e);

        _data.Checked += onNext;

        return Disposable.Create(() => _data.Checked -= onNext);
    });

    /// <summary>
    /// User clicks reach the null state only when IsThreeState is true, but assigning null to
    /// IsChecked in code raises this regardless.
    /// </summary>
    public IObservable<RoutedEventArgs> Indeterminate =>
    Observable.Create<RoutedEventArgs>(obs =>
    {
        void onNext(object sender, RoutedEventArgs e) => obs.OnNext(e);

        _data.Indeterminate += onNext;

        return Disposable.Create(() => _data.Indeterminate -= onNext);
    });

    /// <summary>
    /// Since the sender is dropped, a stream of the current state can be built by merging Checked,
    /// Unchecked and Indeterminate and reading IsChecked from a separately held reference to the
    /// CheckBox.
    /// </summary>
    public IObservable<RoutedEventArgs> Unchecked =>
    Observable.Create<RoutedEventArgs>(obs =>
    {
        void onNext(object sender, RoutedEventArgs e) => obs.OnNext(e);

        _data.Unchecked += onNext;

        return Disposable.Create(() => _data.Unchecked -= onNext);
    });
}
