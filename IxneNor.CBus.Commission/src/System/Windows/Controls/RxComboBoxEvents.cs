/*
 * Turns the routed and plain CLR events of one WPF ComboBox into Rx observable sequences, with one
 * read-only property per event. Each property builds a cold observable with Observable.Create, so
 * nothing is attached to the control until Subscribe is called. Each subscription attaches its own
 * handler and detaches it when the returned disposable is disposed. Handlers pass on only the
 * event arguments, drop the sender, and call OnNext synchronously on whatever thread raises the
 * event. No sequence completes or errors on its own, so a subscription lasts until it is disposed,
 * and every property reads the one control passed to the constructor.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls;

/// <summary>
/// The class keeps no per-subscription state. Every property getter builds a fresh observable, so
/// reading a property twice and subscribing to each result attaches two independent handlers to the
/// control. Being internal, the class is visible only inside this assembly.
/// </summary>
internal class RxComboBoxEvents
{
    /// <summary>
    /// This is the single control whose events every property wraps. Because it is readonly, all
    /// observables from one instance target the same ComboBox. The field is dereferenced when
    /// Subscribe runs, not when a property is read.
    /// </summary>
    private readonly ComboBox _data;

    /// <summary>
    /// The control is stored without a check. A null argument constructs without error, and the
    /// failure appears later as a NullReferenceException on the first Subscribe, when the += in the
    /// subscribe callback dereferences the field.
    /// </summary>
    public RxComboBoxEvents(ComboBox data)
    {
        _data = data;
    }

    /// <summary>
    /// WPF raises drop-target events such as this one only while AllowDrop is true on the control,
    /// so with the default value of false this stream stays silent. Reading the property costs only
    /// an allocation; the handler work starts at Subscribe.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter =>
        Observable.Create<DragEventArgs>(obs =>
        {
            // A local function that captures obs is used so that the same method and closure can
            // be named in both the += and the -= below. A new closure object is created for each
            // Subscribe call, so two subscriptions produce two distinct handlers even when they
            // come from the same observer.
            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
            // Suppose three observers subscribe. The control then holds three handlers, and each
            // DragEnter calls OnNext three times, once per observer, in the order the handlers
            // were attached.
            _data.DragEnter += Handler;
            // Removal works even though the method group is converted to a new delegate, because
            // delegates compare equal by target and method. The target is this subscription's
            // closure, so only this subscription's handler is removed and the others stay
            // attached. Until disposal, the control's handler list keeps the observer reachable.
            return Disposable.Create(() => _data.DragEnter -= Handler);
        });
    /// <summary>
    /// DragLeave is routed and bubbles, so a drag that moves across child elements inside the
    /// control can produce extra leave and enter pairs from those children, not just one pair for
    /// the control's outer edge.
    /// </summary>
    public IObservable<DragEventArgs> DragLeave =>
        Observable.Create<DragEventArgs>(obs =>
        {
            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.DragLeave += Handler;
            return Disposable.Create(() => _data.DragLeave -= Handler);
        });
    /// <summary>
    /// This event is raised repeatedly while the pointer moves during a drag. Because OnNext runs
    /// inside the routed handler, a subscriber that sets e.Effects and e.Handled changes the
    /// feedback the drag source receives for that step.
    /// </summary>
    public IObservable<DragEventArgs> DragOver =>
        Observable.Create<DragEventArgs>(obs =>
        {
            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.DragOver += Handler;
            return Disposable.Create(() => _data.DragOver -= Handler);
        });
    /// <summary>
    /// e.Data holds the dropped payload. A Handled flag set by a subscriber takes effect before
    /// later handlers on the route run, because delivery is synchronous.
    /// </summary>
    public IObservable<DragEventArgs> Drop =>
        Observable.Create<DragEventArgs>(obs =>
        {
            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.Drop += Handler;
            return Disposable.Create(() => _data.Drop -= Handler);
        });
    /// <summary>
    /// Property-changed events like this one are plain CLR events, not routed events. They have no
    /// Handled flag and no tunnelling, and e.OldValue and e.NewValue arrive typed as object,
    /// holding bool values here.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.FocusableChanged += Handler;
            return Disposable.Create(() => _data.FocusableChanged -= Handler);
        });
    /// <summary>
    /// This event is raised on the drag source, not the target, while a drag started from this
    /// control is in progress. A subscriber replaces the cursor by setting e.UseDefaultCursors to
    /// false and e.Handled to true.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> GiveFeedback =>
        Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            void Handler(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);
            _data.GiveFeedback += Handler;
            return Disposable.Create(() => _data.GiveFeedback -= Handler);
        });
    /// <summary>
    /// GotFocus is routed and bubbling, so it also fires when a child element in the control's
    /// template receives logical focus. Compare e.OriginalSource with the control to tell the two
    /// cases apart.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus =>
        Observable.Create<RoutedEventArgs>(obs =>
        {
            void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.GotFocus += Handler;
            return Disposable.Create(() => _data.GotFocus -= Handler);
        });
    /// <summary>
    /// The arguments carry both e.OldFocus and e.NewFocus. Like GotFocus, this event bubbles from
    /// children, so NewFocus may be an element inside the control rather than the control itself.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
            _data.GotKeyboardFocus += Handler;
            return Disposable.Create(() => _data.GotKeyboardFocus -= Handler);
        });
    /// <summary>
    /// This fires when this control or a descendant captures the mouse, and it bubbles from that
    /// descendant. LostMouseCapture below marks the end of the same capture.
    /// </summary>
    public IObservable<MouseEventArgs> GotMouseCapture =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.GotMouseCapture += Handler;
            return Disposable.Create(() => _data.GotMouseCapture -= Handler);
        });
    /// <summary>
    /// The stylus capture pair mirrors the mouse capture pair. When stylus input is promoted to
    /// mouse input, both pairs can fire for one gesture.
    /// </summary>
    public IObservable<StylusEventArgs> GotStylusCapture =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.GotStylusCapture += Handler;
            return Disposable.Create(() => _data.GotStylusCapture -= Handler);
        });
    /// <summary>
    /// e.TouchDevice identifies which device was captured. With two fingers captured, two separate
    /// items arrive, one per device.
    /// </summary>
    public IObservable<TouchEventArgs> GotTouchCapture =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.GotTouchCapture += Handler;
            return Disposable.Create(() => _data.GotTouchCapture -= Handler);
        });
    /// <summary>
    /// e.NewValue is the effective IsEnabled value, which also turns false when an ancestor is
    /// disabled. An item can therefore arrive without the control's own IsEnabled ever being set.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsEnabledChanged += Handler;
            return Disposable.Create(() => _data.IsEnabledChanged -= Handler);
        });
    /// <summary>
    /// Like IsEnabledChanged, this reports the effective value, which an ancestor can force to
    /// false.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsHitTestVisibleChanged += Handler;
            return Disposable.Create(() => _data.IsHitTestVisibleChanged -= Handler);
        });
    /// <summary>
    /// The value is true only while this exact element holds keyboard focus. When focus moves to a
    /// child inside the control, this stream reports false while IsKeyboardFocusWithinChanged stays
    /// true.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsKeyboardFocusedChanged += Handler;
            return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= Handler);
        });
    /// <summary>
    /// The value stays true while focus moves between children of the control, so moving focus from
    /// one child to another raises nothing here.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsKeyboardFocusWithinChanged += Handler;
            return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= Handler);
        });
    /// <summary>
    /// This is true only when the control itself holds mouse capture. Capture held by a descendant
    /// shows up only in IsMouseCaptureWithinChanged.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsMouseCapturedChanged += Handler;
            return Disposable.Create(() => _data.IsMouseCapturedChanged -= Handler);
        });
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsMouseCaptureWithinChanged += Handler;
            return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= Handler);
        });
    /// <summary>
    /// The value is true only when the control is the topmost element under the pointer. Over a
    /// child of the template it is false even though the pointer is inside the control, so this
    /// stream toggles as the pointer crosses children.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsMouseDirectlyOverChanged += Handler;
            return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= Handler);
        });
    /// <summary>
    /// The three stylus state streams follow the same split as the mouse ones above: captured on
    /// this element, captured within its subtree, and directly over this element.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsStylusCapturedChanged += Handler;
            return Disposable.Create(() => _data.IsStylusCapturedChanged -= Handler);
        });
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsStylusCaptureWithinChanged += Handler;
            return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= Handler);
        });
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsStylusDirectlyOverChanged += Handler;
            return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= Handler);
        });
    /// <summary>
    /// IsVisible depends on Visibility and on whether the control is part of a rendered tree.
    /// Collapsing or removing an ancestor can therefore raise this event without touching the
    /// control's own Visibility.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsVisibleChanged += Handler;
            return Disposable.Create(() => _data.IsVisibleChanged -= Handler);
        });
    /// <summary>
    /// This is a bubbling key event. When the control or a child marks a key as handled on the way
    /// up, this handler is not called, because += registers without handledEventsToo.
    /// PreviewKeyDown runs earlier and still sees such keys.
    /// </summary>
    public IObservable<KeyEventArgs> KeyDown =>
        Observable.Create<KeyEventArgs>(obs =>
        {
            void Handler(object sender, KeyEventArgs e) => obs.OnNext(e);
            _data.KeyDown += Handler;
            return Disposable.Create(() => _data.KeyDown -= Handler);
        });
    /// <summary>
    /// e.Key reports the released key. For Alt combinations it is Key.System, and the real key is
    /// in e.SystemKey.
    /// </summary>
    public IObservable<KeyEventArgs> KeyUp =>
        Observable.Create<KeyEventArgs>(obs =>
        {
            void Handler(object sender, KeyEventArgs e) => obs.OnNext(e);
            _data.KeyUp += Handler;
            return Disposable.Create(() => _data.KeyUp -= Handler);
        });
    /// <summary>
    /// LayoutUpdated is not a routed event and is not tied to this control's own layout. WPF raises
    /// it after layout passes anywhere on the dispatcher, so the stream can be busy while the
    /// ComboBox itself is unchanged, and the arguments carry no data.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated =>
        Observable.Create<EventArgs>(obs =>
        {
            void Handler(object sender, EventArgs e) => obs.OnNext(e);
            _data.LayoutUpdated += Handler;
            return Disposable.Create(() => _data.LayoutUpdated -= Handler);
        });
    /// <summary>
    /// This is the routed counterpart of GotFocus and also bubbles from children. When focus moves
    /// between two children, one LostFocus and one GotFocus arrive, each seen by the matching
    /// stream.
    /// </summary>
    public IObservable<RoutedEventArgs> LostFocus =>
        Observable.Create<RoutedEventArgs>(obs =>
        {
            void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.LostFocus += Handler;
            return Disposable.Create(() => _data.LostFocus -= Handler);
        });
    /// <summary>
    /// e.NewFocus is where focus went, and it may still be inside the control. Compare it against
    /// the control to detect focus actually leaving.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
            _data.LostKeyboardFocus += Handler;
            return Disposable.Create(() => _data.LostKeyboardFocus -= Handler);
        });
    /// <summary>
    /// This arrives when capture held by the control or a descendant ends, either because the
    /// holder released it or because another element took it.
    /// </summary>
    public IObservable<MouseEventArgs> LostMouseCapture =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.LostMouseCapture += Handler;
            return Disposable.Create(() => _data.LostMouseCapture -= Handler);
        });
    public IObservable<StylusEventArgs> LostStylusCapture =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.LostStylusCapture += Handler;
            return Disposable.Create(() => _data.LostStylusCapture -= Handler);
        });
    /// <summary>
    /// Touch capture is tracked per device, so releasing one finger's capture raises one item here
    /// while another finger can keep its own capture.
    /// </summary>
    public IObservable<TouchEventArgs> LostTouchCapture =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.LostTouchCapture += Handler;
            return Disposable.Create(() => _data.LostTouchCapture -= Handler);
        });
    /// <summary>
    /// WPF raises manipulation events only while IsManipulationEnabled is true on the element. This
    /// one reports movement carried past the manipulation container's boundary.
    /// </summary>
    public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback =>
        Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
        {
            void Handler(object sender, ManipulationBoundaryFeedbackEventArgs e) => obs.OnNext(e);
            _data.ManipulationBoundaryFeedback += Handler;
            return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= Handler);
        });
    /// <summary>
    /// This ends a manipulation sequence that begins with ManipulationStarting and
    /// ManipulationStarted. When inertia is used, it arrives after the inertia phase finishes.
    /// </summary>
    public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted =>
        Observable.Create<ManipulationCompletedEventArgs>(obs =>
        {
            void Handler(object sender, ManipulationCompletedEventArgs e) => obs.OnNext(e);
            _data.ManipulationCompleted += Handler;
            return Disposable.Create(() => _data.ManipulationCompleted -= Handler);
        });
    /// <summary>
    /// This fires many times per gesture, carrying the incremental e.DeltaManipulation and the
    /// running e.CumulativeManipulation. Sample or throttle downstream if per-item work is
    /// expensive.
    /// </summary>
    public IObservable<ManipulationDeltaEventArgs> ManipulationDelta =>
        Observable.Create<ManipulationDeltaEventArgs>(obs =>
        {
            void Handler(object sender, ManipulationDeltaEventArgs e) => obs.OnNext(e);
            _data.ManipulationDelta += Handler;
            return Disposable.Create(() => _data.ManipulationDelta -= Handler);
        });
    /// <summary>
    /// This arrives when contacts lift with velocity. Deceleration settings on the arguments must
    /// be set synchronously in OnNext, because inertia begins once the handlers return.
    /// </summary>
    public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting =>
        Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
        {
            void Handler(object sender, ManipulationInertiaStartingEventArgs e) => obs.OnNext(e);
            _data.ManipulationInertiaStarting += Handler;
            return Disposable.Create(() => _data.ManipulationInertiaStarting -= Handler);
        });
    public IObservable<ManipulationStartedEventArgs> ManipulationStarted =>
        Observable.Create<ManipulationStartedEventArgs>(obs =>
        {
            void Handler(object sender, ManipulationStartedEventArgs e) => obs.OnNext(e);
            _data.ManipulationStarted += Handler;
            return Disposable.Create(() => _data.ManipulationStarted -= Handler);
        });
    /// <summary>
    /// This is the first event of a manipulation sequence. e.ManipulationContainer and e.Mode can
    /// be set here to shape the gesture before ManipulationStarted follows.
    /// </summary>
    public IObservable<ManipulationStartingEventArgs> ManipulationStarting =>
        Observable.Create<ManipulationStartingEventArgs>(obs =>
        {
            void Handler(object sender, ManipulationStartingEventArgs e) => obs.OnNext(e);
            _data.ManipulationStarting += Handler;
            return Disposable.Create(() => _data.ManipulationStarting -= Handler);
        });
    /// <summary>
    /// This is raised for any mouse button, and e.ChangedButton says which one. WPF raises the
    /// button-specific events below on each element as MouseDown passes it.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseDown += Handler;
            return Disposable.Create(() => _data.MouseDown -= Handler);
        });
    /// <summary>
    /// MouseEnter is a direct event, not a bubbling one. It fires when the pointer enters the
    /// control's bounds, so moving across several children still yields one enter and one leave.
    /// </summary>
    public IObservable<MouseEventArgs> MouseEnter =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.MouseEnter += Handler;
            return Disposable.Create(() => _data.MouseEnter -= Handler);
        });
    public IObservable<MouseEventArgs> MouseLeave =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.MouseLeave += Handler;
            return Disposable.Create(() => _data.MouseLeave -= Handler);
        });
    /// <summary>
    /// If an inner element marks the underlying MouseDown as handled, this stream misses the press.
    /// PreviewMouseLeftButtonDown is the tunnelling alternative that runs first.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseLeftButtonDown += Handler;
            return Disposable.Create(() => _data.MouseLeftButtonDown -= Handler);
        });
    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseLeftButtonUp += Handler;
            return Disposable.Create(() => _data.MouseLeftButtonUp -= Handler);
        });
    /// <summary>
    /// MouseMove is raised on every pointer move over the control or its children, so it can fire
    /// very often. e.GetPosition given the control returns coordinates relative to it.
    /// </summary>
    public IObservable<MouseEventArgs> MouseMove =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.MouseMove += Handler;
            return Disposable.Create(() => _data.MouseMove -= Handler);
        });
    /// <summary>
    /// Right-button events come from the same MouseDown and MouseUp routing as the left-button
    /// pair, with e.ChangedButton set to Right.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseRightButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseRightButtonDown += Handler;
            return Disposable.Create(() => _data.MouseRightButtonDown -= Handler);
        });
    public IObservable<MouseButtonEventArgs> MouseRightButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseRightButtonUp += Handler;
            return Disposable.Create(() => _data.MouseRightButtonUp -= Handler);
        });
    public IObservable<MouseButtonEventArgs> MouseUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseUp += Handler;
            return Disposable.Create(() => _data.MouseUp -= Handler);
        });
    /// <summary>
    /// e.Delta is signed, and one standard wheel notch is 120. A value of -240 means two notches
    /// rolled toward the user.
    /// </summary>
    public IObservable<MouseWheelEventArgs> MouseWheel =>
        Observable.Create<MouseWheelEventArgs>(obs =>
        {
            void Handler(object sender, MouseWheelEventArgs e) => obs.OnNext(e);
            _data.MouseWheel += Handler;
            return Disposable.Create(() => _data.MouseWheel -= Handler);
        });
    /// <summary>
    /// Preview events tunnel from the root down to the element under the pointer before the
    /// bubbling event rises. This one therefore fires on the control before DragEnter does for the
    /// same drag step.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter =>
        Observable.Create<DragEventArgs>(obs =>
        {
            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.PreviewDragEnter += Handler;
            return Disposable.Create(() => _data.PreviewDragEnter -= Handler);
        });
    public IObservable<DragEventArgs> PreviewDragLeave =>
        Observable.Create<DragEventArgs>(obs =>
        {
            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.PreviewDragLeave += Handler;
            return Disposable.Create(() => _data.PreviewDragLeave -= Handler);
        });
    public IObservable<DragEventArgs> PreviewDragOver =>
        Observable.Create<DragEventArgs>(obs =>
        {
            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.PreviewDragOver += Handler;
            return Disposable.Create(() => _data.PreviewDragOver -= Handler);
        });
    /// <summary>
    /// When a subscriber sets e.Handled here, the bubbling Drop no longer reaches handlers attached
    /// with +=, and that includes the Drop stream above.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDrop =>
        Observable.Create<DragEventArgs>(obs =>
        {
            void Handler(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.PreviewDrop += Handler;
            return Disposable.Create(() => _data.PreviewDrop -= Handler);
        });
    public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback =>
        Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            void Handler(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);
            _data.PreviewGiveFeedback += Handler;
            return Disposable.Create(() => _data.PreviewGiveFeedback -= Handler);
        });
    /// <summary>
    /// This runs before focus actually moves. Setting e.Handled cancels the focus change, so a
    /// subscriber can keep focus where it is.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
            _data.PreviewGotKeyboardFocus += Handler;
            return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= Handler);
        });
    /// <summary>
    /// This is the usual place to intercept arrows, Enter and similar keys before the control's own
    /// KeyDown handling. Marking e.Handled here suppresses the KeyDown stream for that press.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyDown =>
        Observable.Create<KeyEventArgs>(obs =>
        {
            void Handler(object sender, KeyEventArgs e) => obs.OnNext(e);
            _data.PreviewKeyDown += Handler;
            return Disposable.Create(() => _data.PreviewKeyDown -= Handler);
        });
    public IObservable<KeyEventArgs> PreviewKeyUp =>
        Observable.Create<KeyEventArgs>(obs =>
        {
            void Handler(object sender, KeyEventArgs e) => obs.OnNext(e);
            _data.PreviewKeyUp += Handler;
            return Disposable.Create(() => _data.PreviewKeyUp -= Handler);
        });
    /// <summary>
    /// Handling this event cancels focus leaving its current element. It is the counterpart of
    /// PreviewGotKeyboardFocus.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
            _data.PreviewLostKeyboardFocus += Handler;
            return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= Handler);
        });
    /// <summary>
    /// The tunnelling mouse events reach the control before any child under the pointer sees the
    /// bubbling versions. This lets a subscriber observe or stop presses that a template part would
    /// otherwise consume.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseDown += Handler;
            return Disposable.Create(() => _data.PreviewMouseDown -= Handler);
        });
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonDown += Handler;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= Handler);
        });
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonUp += Handler;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= Handler);
        });
    public IObservable<MouseEventArgs> PreviewMouseMove =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            void Handler(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseMove += Handler;
            return Disposable.Create(() => _data.PreviewMouseMove -= Handler);
        });
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonDown += Handler;
            return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= Handler);
        });
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonUp += Handler;
            return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= Handler);
        });
    public IObservable<MouseButtonEventArgs> PreviewMouseUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseUp += Handler;
            return Disposable.Create(() => _data.PreviewMouseUp -= Handler);
        });
    /// <summary>
    /// This tunnels ahead of any element's wheel handling. Handling it here keeps elements further
    /// along the route, and the MouseWheel stream, from acting on it.
    /// </summary>
    public IObservable<MouseWheelEventArgs> PreviewMouseWheel =>
        Observable.Create<MouseWheelEventArgs>(obs =>
        {
            void Handler(object sender, MouseWheelEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseWheel += Handler;
            return Disposable.Create(() => _data.PreviewMouseWheel -= Handler);
        });
    /// <summary>
    /// This is raised on the drag source during a drag when keyboard or mouse button state changes.
    /// Setting e.Action to DragAction.Cancel aborts the drag.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag =>
        Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            void Handler(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);
            _data.PreviewQueryContinueDrag += Handler;
            return Disposable.Create(() => _data.PreviewQueryContinueDrag -= Handler);
        });
    /// <summary>
    /// Stylus button events report the barrel button in e.StylusButton, separately from the tip
    /// contact that the StylusDown events report.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown =>
        Observable.Create<StylusButtonEventArgs>(obs =>
        {
            void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusButtonDown += Handler;
            return Disposable.Create(() => _data.PreviewStylusButtonDown -= Handler);
        });
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp =>
        Observable.Create<StylusButtonEventArgs>(obs =>
        {
            void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusButtonUp += Handler;
            return Disposable.Create(() => _data.PreviewStylusButtonUp -= Handler);
        });
    /// <summary>
    /// StylusDownEventArgs adds e.TapCount, which is 2 for the second tap of a double tap.
    /// </summary>
    public IObservable<StylusDownEventArgs> PreviewStylusDown =>
        Observable.Create<StylusDownEventArgs>(obs =>
        {
            void Handler(object sender, StylusDownEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusDown += Handler;
            return Disposable.Create(() => _data.PreviewStylusDown -= Handler);
        });
    /// <summary>
    /// In-air moves arrive while the pen hovers within range without touching. They stop between
    /// PreviewStylusOutOfRange and the next PreviewStylusInRange.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusInAirMove =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusInAirMove += Handler;
            return Disposable.Create(() => _data.PreviewStylusInAirMove -= Handler);
        });
    public IObservable<StylusEventArgs> PreviewStylusInRange =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusInRange += Handler;
            return Disposable.Create(() => _data.PreviewStylusInRange -= Handler);
        });
    public IObservable<StylusEventArgs> PreviewStylusMove =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusMove += Handler;
            return Disposable.Create(() => _data.PreviewStylusMove -= Handler);
        });
    public IObservable<StylusEventArgs> PreviewStylusOutOfRange =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusOutOfRange += Handler;
            return Disposable.Create(() => _data.PreviewStylusOutOfRange -= Handler);
        });
    /// <summary>
    /// e.SystemGesture names the gesture that was recognized, such as Tap or Drag, after the
    /// platform has classified the raw stylus input.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture =>
        Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            void Handler(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusSystemGesture += Handler;
            return Disposable.Create(() => _data.PreviewStylusSystemGesture -= Handler);
        });
    public IObservable<StylusEventArgs> PreviewStylusUp =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusUp += Handler;
            return Disposable.Create(() => _data.PreviewStylusUp -= Handler);
        });
    /// <summary>
    /// For an input method, e.Text can hold more than one character per item. This tunnelling
    /// version is the dependable hook when an inner text element handles the bubbling TextInput.
    /// </summary>
    public IObservable<TextCompositionEventArgs> PreviewTextInput =>
        Observable.Create<TextCompositionEventArgs>(obs =>
        {
            void Handler(object sender, TextCompositionEventArgs e) => obs.OnNext(e);
            _data.PreviewTextInput += Handler;
            return Disposable.Create(() => _data.PreviewTextInput -= Handler);
        });
    /// <summary>
    /// Tunnelling touch events run before their bubbling counterparts for the same device. Each
    /// finger has its own e.TouchDevice, so two fingers interleave their down, move and up items in
    /// one stream.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchDown =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.PreviewTouchDown += Handler;
            return Disposable.Create(() => _data.PreviewTouchDown -= Handler);
        });
    public IObservable<TouchEventArgs> PreviewTouchMove =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.PreviewTouchMove += Handler;
            return Disposable.Create(() => _data.PreviewTouchMove -= Handler);
        });
    public IObservable<TouchEventArgs> PreviewTouchUp =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.PreviewTouchUp += Handler;
            return Disposable.Create(() => _data.PreviewTouchUp -= Handler);
        });
    /// <summary>
    /// This is the bubbling counterpart of PreviewQueryContinueDrag. A query that a subscriber
    /// there marked as handled does not reach this stream.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> QueryContinueDrag =>
        Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            void Handler(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);
            _data.QueryContinueDrag += Handler;
            return Disposable.Create(() => _data.QueryContinueDrag -= Handler);
        });
    /// <summary>
    /// This is raised when WPF asks which cursor to show over the control. A subscriber sets
    /// e.Cursor and e.Handled together; an unhandled event falls through to the default cursor
    /// logic.
    /// </summary>
    public IObservable<QueryCursorEventArgs> QueryCursor =>
        Observable.Create<QueryCursorEventArgs>(obs =>
        {
            void Handler(object sender, QueryCursorEventArgs e) => obs.OnNext(e);
            _data.QueryCursor += Handler;
            return Disposable.Create(() => _data.QueryCursor -= Handler);
        });
    public IObservable<StylusButtonEventArgs> StylusButtonDown =>
        Observable.Create<StylusButtonEventArgs>(obs =>
        {
            void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
            _data.StylusButtonDown += Handler;
            return Disposable.Create(() => _data.StylusButtonDown -= Handler);
        });
    public IObservable<StylusButtonEventArgs> StylusButtonUp =>
        Observable.Create<StylusButtonEventArgs>(obs =>
        {
            void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
            _data.StylusButtonUp += Handler;
            return Disposable.Create(() => _data.StylusButtonUp -= Handler);
        });
    public IObservable<StylusDownEventArgs> StylusDown =>
        Observable.Create<StylusDownEventArgs>(obs =>
        {
            void Handler(object sender, StylusDownEventArgs e) => obs.OnNext(e);
            _data.StylusDown += Handler;
            return Disposable.Create(() => _data.StylusDown -= Handler);
        });
    /// <summary>
    /// StylusEnter and StylusLeave are direct events like MouseEnter and MouseLeave, raised once
    /// per crossing of the control's bounds.
    /// </summary>
    public IObservable<StylusEventArgs> StylusEnter =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusEnter += Handler;
            return Disposable.Create(() => _data.StylusEnter -= Handler);
        });
    public IObservable<StylusEventArgs> StylusInAirMove =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusInAirMove += Handler;
            return Disposable.Create(() => _data.StylusInAirMove -= Handler);
        });
    public IObservable<StylusEventArgs> StylusInRange =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusInRange += Handler;
            return Disposable.Create(() => _data.StylusInRange -= Handler);
        });
    public IObservable<StylusEventArgs> StylusLeave =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusLeave += Handler;
            return Disposable.Create(() => _data.StylusLeave -= Handler);
        });
    public IObservable<StylusEventArgs> StylusMove =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusMove += Handler;
            return Disposable.Create(() => _data.StylusMove -= Handler);
        });
    public IObservable<StylusEventArgs> StylusOutOfRange =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusOutOfRange += Handler;
            return Disposable.Create(() => _data.StylusOutOfRange -= Handler);
        });
    public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture =>
        Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            void Handler(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);
            _data.StylusSystemGesture += Handler;
            return Disposable.Create(() => _data.StylusSystemGesture -= Handler);
        });
    public IObservable<StylusEventArgs> StylusUp =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            void Handler(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusUp += Handler;
            return Disposable.Create(() => _data.StylusUp -= Handler);
        });
    /// <summary>
    /// An inner element that marks text input as handled stops this bubbling stream from receiving
    /// it, while PreviewTextInput still does.
    /// </summary>
    public IObservable<TextCompositionEventArgs> TextInput =>
        Observable.Create<TextCompositionEventArgs>(obs =>
        {
            void Handler(object sender, TextCompositionEventArgs e) => obs.OnNext(e);
            _data.TextInput += Handler;
            return Disposable.Create(() => _data.TextInput -= Handler);
        });
    /// <summary>
    /// When a touch is not handled, WPF promotes it to mouse input. The same finger can then
    /// produce both TouchDown here and MouseDown above.
    /// </summary>
    public IObservable<TouchEventArgs> TouchDown =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchDown += Handler;
            return Disposable.Create(() => _data.TouchDown -= Handler);
        });
    /// <summary>
    /// TouchEnter and TouchLeave are raised per device as each contact crosses the control's
    /// bounds.
    /// </summary>
    public IObservable<TouchEventArgs> TouchEnter =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchEnter += Handler;
            return Disposable.Create(() => _data.TouchEnter -= Handler);
        });
    public IObservable<TouchEventArgs> TouchLeave =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchLeave += Handler;
            return Disposable.Create(() => _data.TouchLeave -= Handler);
        });
    public IObservable<TouchEventArgs> TouchMove =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchMove += Handler;
            return Disposable.Create(() => _data.TouchMove -= Handler);
        });
    public IObservable<TouchEventArgs> TouchUp =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            void Handler(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchUp += Handler;
            return Disposable.Create(() => _data.TouchUp -= Handler);
        });
    /// <summary>
    /// This fires as the control's context menu closes, and it pairs with ContextMenuOpening below.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuClosing =>
        Observable.Create<ContextMenuEventArgs>(obs =>
        {
            void Handler(object sender, ContextMenuEventArgs e) => obs.OnNext(e);
            _data.ContextMenuClosing += Handler;
            return Disposable.Create(() => _data.ContextMenuClosing -= Handler);
        });
    /// <summary>
    /// This is raised before the context menu opens. A subscriber that sets e.Handled prevents it
    /// from opening, which works only because OnNext runs before WPF continues.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening =>
        Observable.Create<ContextMenuEventArgs>(obs =>
        {
            void Handler(object sender, ContextMenuEventArgs e) => obs.OnNext(e);
            _data.ContextMenuOpening += Handler;
            return Disposable.Create(() => _data.ContextMenuOpening -= Handler);
        });
    /// <summary>
    /// This fires when DataContext changes either directly or through inheritance from a parent, so
    /// re-parenting the control can raise it. e.OldValue may be null on the first assignment.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.DataContextChanged += Handler;
            return Disposable.Create(() => _data.DataContextChanged -= Handler);
        });
    /// <summary>
    /// Initialized is raised once per control. Nothing replays, so a subscription made after that
    /// point never receives an item; check the control's IsInitialized when subscribing late.
    /// </summary>
    public IObservable<EventArgs> Initialized =>
        Observable.Create<EventArgs>(obs =>
        {
            void Handler(object sender, EventArgs e) => obs.OnNext(e);
            _data.Initialized += Handler;
            return Disposable.Create(() => _data.Initialized -= Handler);
        });
    /// <summary>
    /// Loaded can fire more than once, each time the control joins a loaded tree. A subscription
    /// made after loading sees only later loads, so check the control's IsLoaded for the current
    /// state.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded =>
        Observable.Create<RoutedEventArgs>(obs =>
        {
            void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.Loaded += Handler;
            return Disposable.Create(() => _data.Loaded -= Handler);
        });
    /// <summary>
    /// This is raised when the control or a child calls BringIntoView, and it bubbles to an
    /// enclosing ScrollViewer. That viewer scrolls unless a handler, including a subscriber here,
    /// sets e.Handled first.
    /// </summary>
    public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView =>
        Observable.Create<RequestBringIntoViewEventArgs>(obs =>
        {
            void Handler(object sender, RequestBringIntoViewEventArgs e) => obs.OnNext(e);
            _data.RequestBringIntoView += Handler;
            return Disposable.Create(() => _data.RequestBringIntoView -= Handler);
        });
    /// <summary>
    /// This arrives after layout with e.PreviousSize and e.NewSize. For example, going from 100×20
    /// to 120×20 gives WidthChanged true and HeightChanged false, so subscribers can filter on one
    /// dimension.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged =>
        Observable.Create<SizeChangedEventArgs>(obs =>
        {
            void Handler(object sender, SizeChangedEventArgs e) => obs.OnNext(e);
            _data.SizeChanged += Handler;
            return Disposable.Create(() => _data.SizeChanged -= Handler);
        });
    /// <summary>
    /// Data.DataTransferEventArgs resolves to System.Windows.Data only because this file's
    /// namespace is System.Windows.Controls. The event fires only for bindings on the control that
    /// have NotifyOnSourceUpdated set.
    /// </summary>
    public IObservable<Data.DataTransferEventArgs> SourceUpdated =>
        Observable.Create<Data.DataTransferEventArgs>(obs =>
        {
            void Handler(object sender, Data.DataTransferEventArgs e) => obs.OnNext(e);
            _data.SourceUpdated += Handler;
            return Disposable.Create(() => _data.SourceUpdated -= Handler);
        });
    /// <summary>
    /// This fires only for bindings that have NotifyOnTargetUpdated set, and e.Property names the
    /// dependency property that received the new value.
    /// </summary>
    public IObservable<Data.DataTransferEventArgs> TargetUpdated =>
        Observable.Create<Data.DataTransferEventArgs>(obs =>
        {
            void Handler(object sender, Data.DataTransferEventArgs e) => obs.OnNext(e);
            _data.TargetUpdated += Handler;
            return Disposable.Create(() => _data.TargetUpdated -= Handler);
        });
    /// <summary>
    /// Tooltip events are raised only while the control's ToolTip property holds a value.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipClosing =>
        Observable.Create<ToolTipEventArgs>(obs =>
        {
            void Handler(object sender, ToolTipEventArgs e) => obs.OnNext(e);
            _data.ToolTipClosing += Handler;
            return Disposable.Create(() => _data.ToolTipClosing -= Handler);
        });
    /// <summary>
    /// Setting e.Handled in a subscriber keeps the tooltip from showing. This can be used to fill
    /// its content on demand before letting a later opening proceed.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening =>
        Observable.Create<ToolTipEventArgs>(obs =>
        {
            void Handler(object sender, ToolTipEventArgs e) => obs.OnNext(e);
            _data.ToolTipOpening += Handler;
            return Disposable.Create(() => _data.ToolTipOpening -= Handler);
        });
    /// <summary>
    /// Unloaded can repeat, just like Loaded. It is a natural end signal for other streams from
    /// this class, for example TakeUntil(Unloaded), which disposes their subscriptions and removes
    /// handlers that would otherwise keep observers alive.
    /// </summary>
    public IObservable<RoutedEventArgs> Unloaded =>
        Observable.Create<RoutedEventArgs>(obs =>
        {
            void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.Unloaded += Handler;
            return Disposable.Create(() => _data.Unloaded -= Handler);
        });
    /// <summary>
    /// MouseDoubleClick comes from Control, not UIElement. WPF raises it for a mouse press whose
    /// ClickCount is 2.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDoubleClick =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseDoubleClick += Handler;
            return Disposable.Create(() => _data.MouseDoubleClick -= Handler);
        });
    public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseDoubleClick += Handler;
            return Disposable.Create(() => _data.PreviewMouseDoubleClick -= Handler);
        });
    /// <summary>
    /// Controls.SelectionChangedEventArgs resolves through the file's namespace. Selecting a first
    /// item gives one entry in e.AddedItems and none in e.RemovedItems, while clearing the
    /// selection gives the reverse. The event is routed, so a selector inside an item template may
    /// bubble its own changes here; compare e.OriginalSource with the control.
    /// </summary>
    public IObservable<Controls.SelectionChangedEventArgs> SelectionChanged =>
        Observable.Create<Controls.SelectionChangedEventArgs>(obs =>
        {
            void Handler(object sender, Controls.SelectionChangedEventArgs e) => obs.OnNext(e);
            _data.SelectionChanged += Handler;
            return Disposable.Create(() => _data.SelectionChanged -= Handler);
        });
    /// <summary>
    /// DropDownClosed and DropDownOpened are plain CLR events with empty EventArgs. They carry no
    /// state, so read the control's IsDropDownOpen or SelectedItem when that is needed.
    /// </summary>
    public IObservable<EventArgs> DropDownClosed =>
        Observable.Create<EventArgs>(obs =>
        {
            void Handler(object sender, EventArgs e) => obs.OnNext(e);
            _data.DropDownClosed += Handler;
            return Disposable.Create(() => _data.DropDownClosed -= Handler);
        });
    /// <summary>
    /// Merging this stream with DropDownClosed, each mapped to true or false, gives a stream of
    /// open states. That merged stream lacks the state at subscribe time, because nothing replays.
    /// </summary>
    public IObservable<EventArgs> DropDownOpened =>
        Observable.Create<EventArgs>(obs =>
        {
            void Handler(object sender, EventArgs e) => obs.OnNext(e);
            _data.DropDownOpened += Handler;
            return Disposable.Create(() => _data.DropDownOpened -= Handler);
        });
}
