/*
 * Turns the routed and property-change events of one WPF TextBox into Rx observable sequences, one
 * read-only property per event. Each getter wraps a single event in Observable.Create: subscribing
 * attaches a fresh handler to the stored TextBox, each raise pushes the event-args object to the
 * observer, and disposing the subscription detaches that same handler. The sender argument is
 * dropped, so subscribers that need the control use the TextBox they built the wrapper from. The
 * only state shared across properties is the wrapped control, and the sequences never complete or
 * fail on their own, so disposal is what ends them.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls;

/// <summary>
/// Thin adapter around a single TextBox; it holds no subscriptions itself and keeps nothing apart
/// from the control, so it can be created cheaply and discarded while the subscriptions it handed
/// out stay alive through the handlers attached to the control.
/// </summary>
internal class RxTextBoxEvents
{
    /// <summary>
    /// The control every observable in this class attaches to; set once in the constructor and
    /// never reassigned, so all sequences from one instance share the same source.
    /// </summary>
    readonly TextBox _data;
    /// <summary>
    /// Null is not rejected here; the field is only dereferenced inside a subscribe lambda, so a
    /// null control goes unnoticed until the first Subscribe on one of the properties runs.
    /// </summary>
    public RxTextBoxEvents(TextBox data)
    {
        // Stored by reference: events raised on this exact TextBox instance are the ones observed,
        // including later raises after the control's properties change.
        _data = data;
    }
    /// <summary>
    /// Pattern shared by every property below: the getter returns a new cold observable on each
    /// read and attaches nothing until Subscribe. The handler is kept in a local so the identical
    /// delegate instance can be passed to -=, because a second lambda would not match and would
    /// leave the original attached. Two subscriptions mean two handlers and two OnNext calls per
    /// raise. While a subscription lives, the control's event list holds the handler and through it
    /// the observer.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter { get => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragEnter += handler; return Disposable.Create(() => _data.DragEnter -= handler); }); }
    /// <summary>
    /// DragLeave carries the same DragEventArgs type as DragEnter; pairing the two streams with Rx
    /// operators is how enter/leave state would be derived, since nothing here tracks whether a
    /// drag is currently over the control.
    /// </summary>
    public IObservable<DragEventArgs> DragLeave { get => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragLeave += handler; return Disposable.Create(() => _data.DragLeave -= handler); }); }
    /// <summary>
    /// DragOver is raised repeatedly while the pointer moves during a drag, so an observer here
    /// runs many times per drag; any Effects value it sets on the shared args object is what WPF
    /// reads back after the handlers finish.
    /// </summary>
    public IObservable<DragEventArgs> DragOver { get => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragOver += handler; return Disposable.Create(() => _data.DragOver -= handler); }); }
    /// <summary>
    /// TextBox processes text drag and drop on its own, so the bubbling DragOver and Drop routes
    /// can arrive already handled, and a handler attached with += does not see handled routed
    /// events; the Preview streams further down run before that processing.
    /// </summary>
    public IObservable<DragEventArgs> Drop { get => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.Drop += handler; return Disposable.Create(() => _data.Drop -= handler); }); }
    /// <summary>
    /// FocusableChanged is a plain CLR event, not a routed one, so its
    /// DependencyPropertyChangedEventArgs has no Handled flag; OldValue and NewValue carry the
    /// boxed booleans before and after the change.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.FocusableChanged += handler; return Disposable.Create(() => _data.FocusableChanged -= handler); }); }
    /// <summary>
    /// GiveFeedback lets the drag source adjust the cursor; because the observer receives the live
    /// args object, setting UseDefaultCursors or Handled inside OnNext takes effect for the ongoing
    /// drag.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> GiveFeedback { get => Observable.Create<GiveFeedbackEventArgs>(obs => { GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); _data.GiveFeedback += handler; return Disposable.Create(() => _data.GiveFeedback -= handler); }); }
    /// <summary>
    /// GotFocus reports logical focus, which can change without keyboard focus moving;
    /// GotKeyboardFocus on the next line is the stream for the caret actually arriving in the
    /// control.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus { get => Observable.Create<RoutedEventArgs>(obs => { RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotFocus += handler; return Disposable.Create(() => _data.GotFocus -= handler); }); }
    /// <summary>
    /// KeyboardFocusChangedEventArgs exposes OldFocus and NewFocus, so a subscriber can tell where
    /// focus came from without querying Keyboard separately.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus { get => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotKeyboardFocus += handler; return Disposable.Create(() => _data.GotKeyboardFocus -= handler); }); }
    /// <summary>
    /// Mouse capture events fire when Mouse.Capture targets this element, for example during a text
    /// selection drag, and pair with LostMouseCapture further down.
    /// </summary>
    public IObservable<MouseEventArgs> GotMouseCapture { get => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotMouseCapture += handler; return Disposable.Create(() => _data.GotMouseCapture -= handler); }); }
    public IObservable<StylusEventArgs> GotStylusCapture { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotStylusCapture += handler; return Disposable.Create(() => _data.GotStylusCapture -= handler); }); }
    /// <summary>
    /// Touch events use the generic EventHandler of TouchEventArgs instead of a dedicated delegate
    /// type, which is why the handler local is typed differently here than for mouse or stylus
    /// events.
    /// </summary>
    public IObservable<TouchEventArgs> GotTouchCapture { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.GotTouchCapture += handler; return Disposable.Create(() => _data.GotTouchCapture -= handler); }); }
    /// <summary>
    /// IsEnabledChanged and the other IsXxxChanged streams come from CLR events raised on
    /// dependency property changes; they deliver only changes, so a subscriber that needs the
    /// current value must read it from the control first.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsEnabledChanged += handler; return Disposable.Create(() => _data.IsEnabledChanged -= handler); }); }
    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsHitTestVisibleChanged += handler; return Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler); }); }
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsKeyboardFocusedChanged += handler; return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler); }); }
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsKeyboardFocusWithinChanged += handler; return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler); }); }
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseCapturedChanged += handler; return Disposable.Create(() => _data.IsMouseCapturedChanged -= handler); }); }
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseCaptureWithinChanged += handler; return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler); }); }
    /// <summary>
    /// IsMouseDirectlyOverChanged tracks whether this element itself is the topmost hit, so it can
    /// toggle while the pointer stays inside the box but moves over elements from the control's
    /// template.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseDirectlyOverChanged += handler; return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler); }); }
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusCapturedChanged += handler; return Disposable.Create(() => _data.IsStylusCapturedChanged -= handler); }); }
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusCaptureWithinChanged += handler; return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler); }); }
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusDirectlyOverChanged += handler; return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler); }); }
    /// <summary>
    /// IsVisibleChanged reflects the computed visibility, which also changes when an ancestor is
    /// hidden or the control leaves the visual tree, not only when its own Visibility property is
    /// set.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsVisibleChanged += handler; return Disposable.Create(() => _data.IsVisibleChanged -= handler); }); }
    /// <summary>
    /// KeyDown is the bubbling key event; keys the TextBox consumes for editing or caret movement
    /// can be marked handled before this handler would run, so those keystrokes may never reach
    /// this stream.
    /// </summary>
    public IObservable<KeyEventArgs> KeyDown { get => Observable.Create<KeyEventArgs>(obs => { KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.KeyDown += handler; return Disposable.Create(() => _data.KeyDown -= handler); }); }
    public IObservable<KeyEventArgs> KeyUp { get => Observable.Create<KeyEventArgs>(obs => { KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.KeyUp += handler; return Disposable.Create(() => _data.KeyUp -= handler); }); }
    /// <summary>
    /// LayoutUpdated is a plain EventHandler event with empty EventArgs and is raised after layout
    /// passes in general, not only ones that touched this TextBox, so it can fire often and carries
    /// no detail about what changed.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated { get => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => obs.OnNext(e); _data.LayoutUpdated += handler; return Disposable.Create(() => _data.LayoutUpdated -= handler); }); }
    /// <summary>
    /// LostFocus is routed and carries plain RoutedEventArgs, so the control that received focus
    /// next is not reported here; LostKeyboardFocus below exposes NewFocus for that.
    /// </summary>
    public IObservable<RoutedEventArgs> LostFocus { get => Observable.Create<RoutedEventArgs>(obs => { RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostFocus += handler; return Disposable.Create(() => _data.LostFocus -= handler); }); }
    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus { get => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostKeyboardFocus += handler; return Disposable.Create(() => _data.LostKeyboardFocus -= handler); }); }
    public IObservable<MouseEventArgs> LostMouseCapture { get => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostMouseCapture += handler; return Disposable.Create(() => _data.LostMouseCapture -= handler); }); }
    public IObservable<StylusEventArgs> LostStylusCapture { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostStylusCapture += handler; return Disposable.Create(() => _data.LostStylusCapture -= handler); }); }
    public IObservable<TouchEventArgs> LostTouchCapture { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.LostTouchCapture += handler; return Disposable.Create(() => _data.LostTouchCapture -= handler); }); }
    /// <summary>
    /// Manipulation events are raised only when IsManipulationEnabled is true on the element;
    /// BoundaryFeedback reports overshoot while an inertial manipulation hits a boundary.
    /// </summary>
    public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback { get => Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs => { EventHandler<ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationBoundaryFeedback += handler; return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler); }); }
    public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted { get => Observable.Create<ManipulationCompletedEventArgs>(obs => { EventHandler<ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationCompleted += handler; return Disposable.Create(() => _data.ManipulationCompleted -= handler); }); }
    /// <summary>
    /// ManipulationDelta fires continuously during a touch manipulation with the incremental and
    /// cumulative transforms, so a subscriber doing heavy work per item will run on every touch
    /// update.
    /// </summary>
    public IObservable<ManipulationDeltaEventArgs> ManipulationDelta { get => Observable.Create<ManipulationDeltaEventArgs>(obs => { EventHandler<ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationDelta += handler; return Disposable.Create(() => _data.ManipulationDelta -= handler); }); }
    public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting { get => Observable.Create<ManipulationInertiaStartingEventArgs>(obs => { EventHandler<ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationInertiaStarting += handler; return Disposable.Create(() => _data.ManipulationInertiaStarting -= handler); }); }
    public IObservable<ManipulationStartedEventArgs> ManipulationStarted { get => Observable.Create<ManipulationStartedEventArgs>(obs => { EventHandler<ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationStarted += handler; return Disposable.Create(() => _data.ManipulationStarted -= handler); }); }
    public IObservable<ManipulationStartingEventArgs> ManipulationStarting { get => Observable.Create<ManipulationStartingEventArgs>(obs => { EventHandler<ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationStarting += handler; return Disposable.Create(() => _data.ManipulationStarting -= handler); }); }
    /// <summary>
    /// MouseDown covers every button; the left and right button streams below are the same input
    /// split by button.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDown { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseDown += handler; return Disposable.Create(() => _data.MouseDown -= handler); }); }
    public IObservable<MouseEventArgs> MouseEnter { get => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseEnter += handler; return Disposable.Create(() => _data.MouseEnter -= handler); }); }
    public IObservable<MouseEventArgs> MouseLeave { get => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeave += handler; return Disposable.Create(() => _data.MouseLeave -= handler); }); }
    /// <summary>
    /// TextBox handles left-button presses itself to place the caret and start selection, so this
    /// bubbling stream can stay silent for ordinary clicks; PreviewMouseLeftButtonDown further down
    /// still sees them.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeftButtonDown += handler; return Disposable.Create(() => _data.MouseLeftButtonDown -= handler); }); }
    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeftButtonUp += handler; return Disposable.Create(() => _data.MouseLeftButtonUp -= handler); }); }
    /// <summary>
    /// MouseMove is raised on every pointer move over the control, making this a high-rate stream;
    /// Rx sampling or throttling operators would sit downstream of it, since no rate limiting
    /// happens here.
    /// </summary>
    public IObservable<MouseEventArgs> MouseMove { get => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseMove += handler; return Disposable.Create(() => _data.MouseMove -= handler); }); }
    public IObservable<MouseButtonEventArgs> MouseRightButtonDown { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseRightButtonDown += handler; return Disposable.Create(() => _data.MouseRightButtonDown -= handler); }); }
    public IObservable<MouseButtonEventArgs> MouseRightButtonUp { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseRightButtonUp += handler; return Disposable.Create(() => _data.MouseRightButtonUp -= handler); }); }
    public IObservable<MouseButtonEventArgs> MouseUp { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseUp += handler; return Disposable.Create(() => _data.MouseUp -= handler); }); }
    /// <summary>
    /// MouseWheelEventArgs.Delta is positive for wheel movement away from the user and negative
    /// toward; the TextBox may handle wheel input for scrolling before this bubbling handler would
    /// run.
    /// </summary>
    public IObservable<MouseWheelEventArgs> MouseWheel { get => Observable.Create<MouseWheelEventArgs>(obs => { MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseWheel += handler; return Disposable.Create(() => _data.MouseWheel -= handler); }); }
    /// <summary>
    /// Preview drag events tunnel from the root toward the control and run before the bubbling
    /// DragEnter, DragLeave, DragOver and Drop above, so they see drag input even when the TextBox
    /// later handles it.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter { get => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragEnter += handler; return Disposable.Create(() => _data.PreviewDragEnter -= handler); }); }
    public IObservable<DragEventArgs> PreviewDragLeave { get => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragLeave += handler; return Disposable.Create(() => _data.PreviewDragLeave -= handler); }); }
    /// <summary>
    /// Setting Effects and Handled on the args inside this observer's OnNext is what stops the
    /// bubbling DragOver processing from overriding the chosen drop effect.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragOver { get => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragOver += handler; return Disposable.Create(() => _data.PreviewDragOver -= handler); }); }
    public IObservable<DragEventArgs> PreviewDrop { get => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDrop += handler; return Disposable.Create(() => _data.PreviewDrop -= handler); }); }
    public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback { get => Observable.Create<GiveFeedbackEventArgs>(obs => { GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewGiveFeedback += handler; return Disposable.Create(() => _data.PreviewGiveFeedback -= handler); }); }
    public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus { get => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewGotKeyboardFocus += handler; return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler); }); }
    /// <summary>
    /// PreviewKeyDown runs before the TextBox edits its text, so an observer that sets Handled here
    /// blocks the key from reaching the control's own editing logic.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyDown { get => Observable.Create<KeyEventArgs>(obs => { KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewKeyDown += handler; return Disposable.Create(() => _data.PreviewKeyDown -= handler); }); }
    public IObservable<KeyEventArgs> PreviewKeyUp { get => Observable.Create<KeyEventArgs>(obs => { KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewKeyUp += handler; return Disposable.Create(() => _data.PreviewKeyUp -= handler); }); }
    public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus { get => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewLostKeyboardFocus += handler; return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler); }); }
    public IObservable<MouseButtonEventArgs> PreviewMouseDown { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseDown += handler; return Disposable.Create(() => _data.PreviewMouseDown -= handler); }); }
    /// <summary>
    /// Fires before the TextBox places the caret; marking it handled in OnNext suppresses the
    /// default click behaviour for that press.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseLeftButtonDown += handler; return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler); }); }
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseLeftButtonUp += handler; return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler); }); }
    public IObservable<MouseEventArgs> PreviewMouseMove { get => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseMove += handler; return Disposable.Create(() => _data.PreviewMouseMove -= handler); }); }
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseRightButtonDown += handler; return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler); }); }
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseRightButtonUp += handler; return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler); }); }
    public IObservable<MouseButtonEventArgs> PreviewMouseUp { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseUp += handler; return Disposable.Create(() => _data.PreviewMouseUp -= handler); }); }
    public IObservable<MouseWheelEventArgs> PreviewMouseWheel { get => Observable.Create<MouseWheelEventArgs>(obs => { MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseWheel += handler; return Disposable.Create(() => _data.PreviewMouseWheel -= handler); }); }
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag { get => Observable.Create<QueryContinueDragEventArgs>(obs => { QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewQueryContinueDrag += handler; return Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler); }); }
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown { get => Observable.Create<StylusButtonEventArgs>(obs => { StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusButtonDown += handler; return Disposable.Create(() => _data.PreviewStylusButtonDown -= handler); }); }
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp { get => Observable.Create<StylusButtonEventArgs>(obs => { StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusButtonUp += handler; return Disposable.Create(() => _data.PreviewStylusButtonUp -= handler); }); }
    /// <summary>
    /// StylusDownEventArgs adds TapCount over plain StylusEventArgs; stylus input that is not
    /// handled is also promoted to mouse events, so the same press can appear on the mouse streams
    /// afterwards.
    /// </summary>
    public IObservable<StylusDownEventArgs> PreviewStylusDown { get => Observable.Create<StylusDownEventArgs>(obs => { StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusDown += handler; return Disposable.Create(() => _data.PreviewStylusDown -= handler); }); }
    public IObservable<StylusEventArgs> PreviewStylusInAirMove { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusInAirMove += handler; return Disposable.Create(() => _data.PreviewStylusInAirMove -= handler); }); }
    public IObservable<StylusEventArgs> PreviewStylusInRange { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusInRange += handler; return Disposable.Create(() => _data.PreviewStylusInRange -= handler); }); }
    public IObservable<StylusEventArgs> PreviewStylusMove { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusMove += handler; return Disposable.Create(() => _data.PreviewStylusMove -= handler); }); }
    public IObservable<StylusEventArgs> PreviewStylusOutOfRange { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusOutOfRange += handler; return Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler); }); }
    public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture { get => Observable.Create<StylusSystemGestureEventArgs>(obs => { StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusSystemGesture += handler; return Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler); }); }
    public IObservable<StylusEventArgs> PreviewStylusUp { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusUp += handler; return Disposable.Create(() => _data.PreviewStylusUp -= handler); }); }
    /// <summary>
    /// PreviewTextInput delivers composed text before the TextBox inserts it; setting Handled in
    /// OnNext rejects the input, which is the usual way to filter characters.
    /// </summary>
    public IObservable<TextCompositionEventArgs> PreviewTextInput { get => Observable.Create<TextCompositionEventArgs>(obs => { TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewTextInput += handler; return Disposable.Create(() => _data.PreviewTextInput -= handler); }); }
    /// <summary>
    /// Preview touch events tunnel ahead of TouchDown, TouchMove and TouchUp below, and unhandled
    /// touch input can later be promoted to stylus and mouse events.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchDown { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchDown += handler; return Disposable.Create(() => _data.PreviewTouchDown -= handler); }); }
    public IObservable<TouchEventArgs> PreviewTouchMove { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchMove += handler; return Disposable.Create(() => _data.PreviewTouchMove -= handler); }); }
    public IObservable<TouchEventArgs> PreviewTouchUp { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchUp += handler; return Disposable.Create(() => _data.PreviewTouchUp -= handler); }); }
    /// <summary>
    /// Bubbling counterpart of PreviewQueryContinueDrag; it is raised on the drag source, so it
    /// only fires while this TextBox is the element a drag started from.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> QueryContinueDrag { get => Observable.Create<QueryContinueDragEventArgs>(obs => { QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); _data.QueryContinueDrag += handler; return Disposable.Create(() => _data.QueryContinueDrag -= handler); }); }
    /// <summary>
    /// QueryCursor asks which cursor to show over the control; an observer can assign Cursor and
    /// set Handled on the live args to replace the text I-beam.
    /// </summary>
    public IObservable<QueryCursorEventArgs> QueryCursor { get => Observable.Create<QueryCursorEventArgs>(obs => { QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e); _data.QueryCursor += handler; return Disposable.Create(() => _data.QueryCursor -= handler); }); }
    public IObservable<StylusButtonEventArgs> StylusButtonDown { get => Observable.Create<StylusButtonEventArgs>(obs => { StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusButtonDown += handler; return Disposable.Create(() => _data.StylusButtonDown -= handler); }); }
    public IObservable<StylusButtonEventArgs> StylusButtonUp { get => Observable.Create<StylusButtonEventArgs>(obs => { StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusButtonUp += handler; return Disposable.Create(() => _data.StylusButtonUp -= handler); }); }
    public IObservable<StylusDownEventArgs> StylusDown { get => Observable.Create<StylusDownEventArgs>(obs => { StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusDown += handler; return Disposable.Create(() => _data.StylusDown -= handler); }); }
    public IObservable<StylusEventArgs> StylusEnter { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusEnter += handler; return Disposable.Create(() => _data.StylusEnter -= handler); }); }
    public IObservable<StylusEventArgs> StylusInAirMove { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusInAirMove += handler; return Disposable.Create(() => _data.StylusInAirMove -= handler); }); }
    public IObservable<StylusEventArgs> StylusInRange { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusInRange += handler; return Disposable.Create(() => _data.StylusInRange -= handler); }); }
    public IObservable<StylusEventArgs> StylusLeave { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusLeave += handler; return Disposable.Create(() => _data.StylusLeave -= handler); }); }
    public IObservable<StylusEventArgs> StylusMove { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusMove += handler; return Disposable.Create(() => _data.StylusMove -= handler); }); }
    public IObservable<StylusEventArgs> StylusOutOfRange { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusOutOfRange += handler; return Disposable.Create(() => _data.StylusOutOfRange -= handler); }); }
    public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture { get => Observable.Create<StylusSystemGestureEventArgs>(obs => { StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusSystemGesture += handler; return Disposable.Create(() => _data.StylusSystemGesture -= handler); }); }
    public IObservable<StylusEventArgs> StylusUp { get => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusUp += handler; return Disposable.Create(() => _data.StylusUp -= handler); }); }
    public IObservable<TextCompositionEventArgs> TextInput { get => Observable.Create<TextCompositionEventArgs>(obs => { TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); _data.TextInput += handler; return Disposable.Create(() => _data.TextInput -= handler); }); }
    /// <summary>
    /// Touch streams deliver TouchEventArgs whose TouchDevice identifies the finger, so several
    /// concurrent touches interleave in one sequence and can be grouped by device.
    /// </summary>
    public IObservable<TouchEventArgs> TouchDown { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchDown += handler; return Disposable.Create(() => _data.TouchDown -= handler); }); }
    public IObservable<TouchEventArgs> TouchEnter { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchEnter += handler; return Disposable.Create(() => _data.TouchEnter -= handler); }); }
    public IObservable<TouchEventArgs> TouchLeave { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchLeave += handler; return Disposable.Create(() => _data.TouchLeave -= handler); }); }
    public IObservable<TouchEventArgs> TouchMove { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchMove += handler; return Disposable.Create(() => _data.TouchMove -= handler); }); }
    public IObservable<TouchEventArgs> TouchUp { get => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchUp += handler; return Disposable.Create(() => _data.TouchUp -= handler); }); }
    /// <summary>
    /// ContextMenuClosing reports the menu shutting; ContextMenuEventArgs carries the cursor
    /// position at which the menu was requested.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuClosing { get => Observable.Create<ContextMenuEventArgs>(obs => { ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); _data.ContextMenuClosing += handler; return Disposable.Create(() => _data.ContextMenuClosing -= handler); }); }
    /// <summary>
    /// Setting Handled in this observer's OnNext prevents the context menu from opening, because
    /// WPF checks the flag after the routed event completes.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening { get => Observable.Create<ContextMenuEventArgs>(obs => { ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); _data.ContextMenuOpening += handler; return Disposable.Create(() => _data.ContextMenuOpening -= handler); }); }
    /// <summary>
    /// DataContextChanged delivers old and new data contexts as boxed objects; changes inherited
    /// from an ancestor also raise it.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged { get => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.DataContextChanged += handler; return Disposable.Create(() => _data.DataContextChanged -= handler); }); }
    /// <summary>
    /// Initialized fires once in the control's lifetime and there is no replay, so subscribing
    /// after initialization yields no item from this stream.
    /// </summary>
    public IObservable<EventArgs> Initialized { get => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => obs.OnNext(e); _data.Initialized += handler; return Disposable.Create(() => _data.Initialized -= handler); }); }
    /// <summary>
    /// Loaded is raised when the control joins a presentation tree and may fire again if it is
    /// removed and re-added; earlier raises are not replayed to late subscribers.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded { get => Observable.Create<RoutedEventArgs>(obs => { RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.Loaded += handler; return Disposable.Create(() => _data.Loaded -= handler); }); }
    /// <summary>
    /// RequestBringIntoView bubbles to scrolling ancestors; marking it handled in OnNext keeps them
    /// from scrolling the control into view.
    /// </summary>
    public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView { get => Observable.Create<RequestBringIntoViewEventArgs>(obs => { RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e); _data.RequestBringIntoView += handler; return Disposable.Create(() => _data.RequestBringIntoView -= handler); }); }
    /// <summary>
    /// SizeChangedEventArgs carries PreviousSize and NewSize plus flags for which dimension
    /// changed, so a subscriber can compare sizes without storing the last value itself.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged { get => Observable.Create<SizeChangedEventArgs>(obs => { SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.SizeChanged += handler; return Disposable.Create(() => _data.SizeChanged -= handler); }); }
    /// <summary>
    /// Data here resolves to System.Windows.Data through the enclosing namespace; SourceUpdated
    /// fires only for bindings whose NotifyOnSourceUpdated is true, after a value is pushed from
    /// the control to the bound source.
    /// </summary>
    public IObservable<Data.DataTransferEventArgs> SourceUpdated { get => Observable.Create<Data.DataTransferEventArgs>(obs => { EventHandler<Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); _data.SourceUpdated += handler; return Disposable.Create(() => _data.SourceUpdated -= handler); }); }
    /// <summary>
    /// TargetUpdated is the reverse direction: raised after a binding writes into the control, and
    /// only when NotifyOnTargetUpdated is set on that binding.
    /// </summary>
    public IObservable<Data.DataTransferEventArgs> TargetUpdated { get => Observable.Create<Data.DataTransferEventArgs>(obs => { EventHandler<Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TargetUpdated += handler; return Disposable.Create(() => _data.TargetUpdated -= handler); }); }
    /// <summary>
    /// ToolTipClosing and ToolTipOpening carry ToolTipEventArgs, which is routed and has a Handled
    /// flag.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipClosing { get => Observable.Create<ToolTipEventArgs>(obs => { ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); _data.ToolTipClosing += handler; return Disposable.Create(() => _data.ToolTipClosing -= handler); }); }
    /// <summary>
    /// Marking this event handled in OnNext prevents the tooltip from being shown, because the
    /// service checks the flag after the handlers run.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening { get => Observable.Create<ToolTipEventArgs>(obs => { ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); _data.ToolTipOpening += handler; return Disposable.Create(() => _data.ToolTipOpening -= handler); }); }
    /// <summary>
    /// Unloaded does not complete any sequence: subscriptions attached through this wrapper stay
    /// attached after unloading and must be disposed explicitly to release the observers.
    /// </summary>
    public IObservable<RoutedEventArgs> Unloaded { get => Observable.Create<RoutedEventArgs>(obs => { RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.Unloaded += handler; return Disposable.Create(() => _data.Unloaded -= handler); }); }
    /// <summary>
    /// MouseDoubleClick comes from Control and is raised separately from the MouseDown sequence, so
    /// a double click also appears as individual presses on the button streams.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDoubleClick { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseDoubleClick += handler; return Disposable.Create(() => _data.MouseDoubleClick -= handler); }); }
    public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick { get => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseDoubleClick += handler; return Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler); }); }
    /// <summary>
    /// SelectionChanged carries only RoutedEventArgs, so subscribers read SelectionStart,
    /// SelectionLength or CaretIndex from the control itself to learn the new selection.
    /// </summary>
    public IObservable<RoutedEventArgs> SelectionChanged { get => Observable.Create<RoutedEventArgs>(obs => { RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.SelectionChanged += handler; return Disposable.Create(() => _data.SelectionChanged -= handler); }); }
    /// <summary>
    /// TextChangedEventArgs.Changes lists the offsets and lengths added or removed; it fires for
    /// programmatic assignments to Text as well as typing, so an observer reacting by setting Text
    /// can trigger itself again.
    /// </summary>
    public IObservable<TextChangedEventArgs> TextChanged { get => Observable.Create<TextChangedEventArgs>(obs => { TextChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.TextChanged += handler; return Disposable.Create(() => _data.TextChanged -= handler); }); }
}
