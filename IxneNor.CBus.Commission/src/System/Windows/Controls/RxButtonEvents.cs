/*
 * Exposes the events of one WPF Button as Rx observable sequences, one read-only property per
 * event, so callers can combine them with LINQ operators instead of writing handlers by hand. Each
 * property getter calls Observable.Create afresh, and nothing touches the button until a caller
 * subscribes. Every subscription then attaches its own handler delegate and gets back a disposable
 * that detaches exactly that delegate. Handlers pass on only the event arguments, drop the sender,
 * and call OnNext synchronously on the thread that raised the event. No sequence here ever calls
 * OnCompleted or OnError, so each runs until its subscription is disposed.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;

namespace System.Windows.Controls;

/// <summary>
/// Holds no state beyond the wrapped button, and constructing it attaches nothing, so an instance
/// nobody subscribes to leaves the button untouched. It is internal and declared in the framework's
/// own namespace, so code in this assembly that imports System.Windows.Controls sees it without
/// another using directive.
/// </summary>
internal class RxButtonEvents
{
    /// <summary>
    /// Set once by the constructor and read in every subscribe and unsubscribe lambda. Those
    /// lambdas capture this instance, so an attached handler keeps this wrapper and its observer
    /// reachable for as long as the button holds the handler.
    /// </summary>
    private readonly Button _data;

    /// <summary>
    /// There is no null check, so a null button is stored as is. It only surfaces as a
    /// NullReferenceException when the first subscription tries to attach a handler, which happens
    /// inside Subscribe rather than here.
    /// </summary>
    public RxButtonEvents(Button data)
    {
        _data = data;
    }

    /// <summary>
    /// Reading the property only builds a sequence. Two reads give two independent sequences, and
    /// subscribing to each attaches two separate handlers to the button.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter =>
        Observable.Create<DragEventArgs>(obs =>
        {
            // The delegate is created inside the subscribe lambda, so each subscription gets a
            // distinct delegate. Removing one therefore cannot remove another, even though all of
            // them forward in the same way.
            DragEventHandler h = (sender, e) => obs.OnNext(e);
            // Attaching with += registers the handler only for events not yet marked handled. A
            // routed event that an earlier handler marks handled never reaches this observer.
            _data.DragEnter += h;
            // Disposable.Create runs its action at most once, so disposing a subscription twice
            // removes h only once. Example: two subscribers to DragEnter attach two handlers, and
            // one drag entering the button calls OnNext once on each. After the first is disposed
            // one handler remains, and the second observer keeps receiving events.
            return Disposable.Create(() => _data.DragEnter -= h);
        });

    public IObservable<DragEventArgs> DragLeave =>
        Observable.Create<DragEventArgs>(obs =>
        {
            // The sender is discarded. For a handler attached directly to the button the sender is
            // that same button, so an observer that needs it can use the instance it gave the
            // constructor.
            DragEventHandler h = (sender, e) => obs.OnNext(e);
            _data.DragLeave += h;
            // Removal names the same captured h that was added, which is the only way -= can find
            // this subscription's handler among the others attached to the event.
            return Disposable.Create(() => _data.DragLeave -= h);
        });

    public IObservable<DragEventArgs> DragOver =>
        Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler h = (sender, e) => obs.OnNext(e);
            _data.DragOver += h;
            return Disposable.Create(() => _data.DragOver -= h);
        });

    /// <summary>
    /// DragEventArgs carries the dropped data. Because OnNext runs before the handler returns, an
    /// observer can read e.Data and set e.Effects or e.Handled in time for drag-and-drop to see the
    /// change. An operator that changes thread or delays delivery, such as ObserveOn, reads the
    /// arguments after the handler has returned, which is too late to influence the drop.
    /// </summary>
    public IObservable<DragEventArgs> Drop =>
        Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler h = (sender, e) => obs.OnNext(e);
            _data.Drop += h;
            return Disposable.Create(() => _data.Drop -= h);
        });

    /// <summary>
    /// DependencyPropertyChangedEventArgs is a value type, so each OnNext hands the observer a copy
    /// holding OldValue and NewValue. These property-changed events are plain CLR events, not
    /// routed ones, so there is no Handled flag to set.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.FocusableChanged += h;
            return Disposable.Create(() => _data.FocusableChanged -= h);
        });

    /// <summary>
    /// Raised on the drag source while a drag starts from this button. An observer can set
    /// UseDefaultCursors and Handled during OnNext to change the cursor that is shown.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> GiveFeedback =>
        Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            GiveFeedbackEventHandler h = (sender, e) => obs.OnNext(e);
            _data.GiveFeedback += h;
            return Disposable.Create(() => _data.GiveFeedback -= h);
        });

    /// <summary>
    /// Logical focus. GotKeyboardFocus below is the keyboard counterpart and carries the old and
    /// new focused elements in its arguments.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus =>
        Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.GotFocus += h;
            return Disposable.Create(() => _data.GotFocus -= h);
        });

    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.GotKeyboardFocus += h;
            return Disposable.Create(() => _data.GotKeyboardFocus -= h);
        });

    public IObservable<MouseEventArgs> GotMouseCapture =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler h = (sender, e) => obs.OnNext(e);
            _data.GotMouseCapture += h;
            return Disposable.Create(() => _data.GotMouseCapture -= h);
        });

    public IObservable<StylusEventArgs> GotStylusCapture =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.GotStylusCapture += h;
            return Disposable.Create(() => _data.GotStylusCapture -= h);
        });

    /// <summary>
    /// WPF defines no dedicated delegate type for touch events, so the handler is the generic
    /// EventHandler&lt;TouchEventArgs&gt;. Attaching and removing work the same as for the other
    /// events.
    /// </summary>
    public IObservable<TouchEventArgs> GotTouchCapture =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            // The touch arguments give the TouchDevice, which lets an observer tell apart captures
            // made by different fingers.
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.GotTouchCapture += h;
            return Disposable.Create(() => _data.GotTouchCapture -= h);
        });

    /// <summary>
    /// NewValue and OldValue arrive boxed as object, so an observer casts them to bool. The event
    /// fires on each change of IsEnabled, not on input.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsEnabledChanged += h;
            return Disposable.Create(() => _data.IsEnabledChanged -= h);
        });

    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsHitTestVisibleChanged += h;
            return Disposable.Create(() => _data.IsHitTestVisibleChanged -= h);
        });

    /// <summary>
    /// Dependency properties raise change notifications only when the value actually changes.
    /// Setting the property to the value it already has puts nothing on this stream.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsKeyboardFocusedChanged += h;
            return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= h);
        });

    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsKeyboardFocusWithinChanged += h;
            return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= h);
        });

    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsMouseCapturedChanged += h;
            return Disposable.Create(() => _data.IsMouseCapturedChanged -= h);
        });

    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsMouseCaptureWithinChanged += h;
            return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= h);
        });

    /// <summary>
    /// Unlike MouseEnter and MouseLeave, directly over is false while the pointer is over a child
    /// element such as the button's content. This stream can therefore toggle while the pointer
    /// stays inside the button.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsMouseDirectlyOverChanged += h;
            return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= h);
        });

    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsStylusCapturedChanged += h;
            return Disposable.Create(() => _data.IsStylusCapturedChanged -= h);
        });

    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsStylusCaptureWithinChanged += h;
            return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= h);
        });

    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsStylusDirectlyOverChanged += h;
            return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= h);
        });

    /// <summary>
    /// IsVisible also depends on the ancestors. This stream fires when a parent is hidden or the
    /// button leaves the visual tree, not only when the button's own Visibility changes.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.IsVisibleChanged += h;
            return Disposable.Create(() => _data.IsVisibleChanged -= h);
        });

    /// <summary>
    /// Keyboard events route from the element with keyboard focus, so this stream sees keys only
    /// while focus is on the button or inside it. KeyEventArgs.Key and Handled can be read and set
    /// synchronously.
    /// </summary>
    public IObservable<KeyEventArgs> KeyDown =>
        Observable.Create<KeyEventArgs>(obs =>
        {
            // KeyDown and KeyUp share the KeyEventHandler delegate, so the two properties differ
            // only in which event h is attached to.
            KeyEventHandler h = (sender, e) => obs.OnNext(e);
            _data.KeyDown += h;
            return Disposable.Create(() => _data.KeyDown -= h);
        });

    public IObservable<KeyEventArgs> KeyUp =>
        Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler h = (sender, e) => obs.OnNext(e);
            _data.KeyUp += h;
            return Disposable.Create(() => _data.KeyUp -= h);
        });

    /// <summary>
    /// LayoutUpdated is a plain CLR event using EventHandler, hence EventArgs rather than a routed
    /// argument type. WPF raises it after layout passes on the dispatcher, not only those that
    /// change this button, so it can fire often.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated =>
        Observable.Create<EventArgs>(obs =>
        {
            EventHandler h = (sender, e) => obs.OnNext(e);
            _data.LayoutUpdated += h;
            return Disposable.Create(() => _data.LayoutUpdated -= h);
        });

    public IObservable<RoutedEventArgs> LostFocus =>
        Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.LostFocus += h;
            return Disposable.Create(() => _data.LostFocus -= h);
        });

    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.LostKeyboardFocus += h;
            return Disposable.Create(() => _data.LostKeyboardFocus -= h);
        });

    public IObservable<MouseEventArgs> LostMouseCapture =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler h = (sender, e) => obs.OnNext(e);
            _data.LostMouseCapture += h;
            return Disposable.Create(() => _data.LostMouseCapture -= h);
        });

    public IObservable<StylusEventArgs> LostStylusCapture =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.LostStylusCapture += h;
            return Disposable.Create(() => _data.LostStylusCapture -= h);
        });

    /// <summary>
    /// The pairing of LostTouchCapture with GotTouchCapture lets an observer track how long a touch
    /// device holds capture on the button.
    /// </summary>
    public IObservable<TouchEventArgs> LostTouchCapture =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.LostTouchCapture += h;
            return Disposable.Create(() => _data.LostTouchCapture -= h);
        });

    /// <summary>
    /// Raised when a manipulation pushes content past its limits. Setting e.Handled during OnNext
    /// suppresses the default boundary feedback for that step.
    /// </summary>
    public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback =>
        Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
        {
            // Manipulation events use generic EventHandler delegates, like the touch events,
            // rather than named delegate types.
            EventHandler<ManipulationBoundaryFeedbackEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.ManipulationBoundaryFeedback += h;
            return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= h);
        });

    public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted =>
        Observable.Create<ManipulationCompletedEventArgs>(obs =>
        {
            EventHandler<ManipulationCompletedEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.ManipulationCompleted += h;
            return Disposable.Create(() => _data.ManipulationCompleted -= h);
        });

    /// <summary>
    /// Each value carries DeltaManipulation for the latest step and CumulativeManipulation for the
    /// total. An observer that needs the running total can read CumulativeManipulation instead of
    /// summing deltas with Scan.
    /// </summary>
    public IObservable<ManipulationDeltaEventArgs> ManipulationDelta =>
        Observable.Create<ManipulationDeltaEventArgs>(obs =>
        {
            EventHandler<ManipulationDeltaEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.ManipulationDelta += h;
            return Disposable.Create(() => _data.ManipulationDelta -= h);
        });

    public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting =>
        Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
        {
            EventHandler<ManipulationInertiaStartingEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.ManipulationInertiaStarting += h;
            return Disposable.Create(() => _data.ManipulationInertiaStarting -= h);
        });

    public IObservable<ManipulationStartedEventArgs> ManipulationStarted =>
        Observable.Create<ManipulationStartedEventArgs>(obs =>
        {
            EventHandler<ManipulationStartedEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.ManipulationStarted += h;
            return Disposable.Create(() => _data.ManipulationStarted -= h);
        });

    /// <summary>
    /// The manipulation streams only produce values when the button's IsManipulationEnabled is
    /// true. The usual order is ManipulationStarting, ManipulationStarted, a series of
    /// ManipulationDelta values, optionally ManipulationInertiaStarting, then
    /// ManipulationCompleted.
    /// </summary>
    public IObservable<ManipulationStartingEventArgs> ManipulationStarting =>
        Observable.Create<ManipulationStartingEventArgs>(obs =>
        {
            EventHandler<ManipulationStartingEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.ManipulationStarting += h;
            return Disposable.Create(() => _data.ManipulationStarting -= h);
        });

    /// <summary>
    /// Covers any mouse button. MouseButtonEventArgs.ChangedButton says which button was pressed,
    /// and ClickCount says which press in a series it was.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseDown += h;
            return Disposable.Create(() => _data.MouseDown -= h);
        });

    public IObservable<MouseEventArgs> MouseEnter =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseEnter += h;
            return Disposable.Create(() => _data.MouseEnter -= h);
        });

    public IObservable<MouseEventArgs> MouseLeave =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseLeave += h;
            return Disposable.Create(() => _data.MouseLeave -= h);
        });

    /// <summary>
    /// The button's own click handling marks the left-button press handled, and handlers added with
    /// += skip handled events. So on an ordinary click this stream can stay silent.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseLeftButtonDown += h;
            return Disposable.Create(() => _data.MouseLeftButtonDown -= h);
        });

    /// <summary>
    /// The left-button release can likewise be marked handled by the button's click handling, with
    /// the same effect on this stream.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseLeftButtonUp += h;
            return Disposable.Create(() => _data.MouseLeftButtonUp -= h);
        });

    /// <summary>
    /// Raised on every reported mouse move over the button, all on the UI thread, so observers that
    /// do heavy work here slow input handling down.
    /// </summary>
    public IObservable<MouseEventArgs> MouseMove =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseMove += h;
            return Disposable.Create(() => _data.MouseMove -= h);
        });

    public IObservable<MouseButtonEventArgs> MouseRightButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseRightButtonDown += h;
            return Disposable.Create(() => _data.MouseRightButtonDown -= h);
        });

    public IObservable<MouseButtonEventArgs> MouseRightButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseRightButtonUp += h;
            return Disposable.Create(() => _data.MouseRightButtonUp -= h);
        });

    public IObservable<MouseButtonEventArgs> MouseUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseUp += h;
            return Disposable.Create(() => _data.MouseUp -= h);
        });

    public IObservable<MouseWheelEventArgs> MouseWheel =>
        Observable.Create<MouseWheelEventArgs>(obs =>
        {
            // MouseWheelEventArgs.Delta is signed: a positive value means the wheel moved away
            // from the user and a negative value means it moved toward them.
            MouseWheelEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseWheel += h;
            return Disposable.Create(() => _data.MouseWheel -= h);
        });

    /// <summary>
    /// Preview events tunnel from the root down to the button and are raised before their bubbling
    /// counterparts. A subscriber here sees each drag entry before a DragEnter subscriber does, and
    /// marking it handled here keeps DragEnter from reaching += handlers.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter =>
        Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewDragEnter += h;
            return Disposable.Create(() => _data.PreviewDragEnter -= h);
        });

    public IObservable<DragEventArgs> PreviewDragLeave =>
        Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewDragLeave += h;
            return Disposable.Create(() => _data.PreviewDragLeave -= h);
        });

    public IObservable<DragEventArgs> PreviewDragOver =>
        Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewDragOver += h;
            return Disposable.Create(() => _data.PreviewDragOver -= h);
        });

    /// <summary>
    /// As with Drop, setting Effects or Handled must happen synchronously inside OnNext to take
    /// effect.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDrop =>
        Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewDrop += h;
            return Disposable.Create(() => _data.PreviewDrop -= h);
        });

    public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback =>
        Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            GiveFeedbackEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewGiveFeedback += h;
            return Disposable.Create(() => _data.PreviewGiveFeedback -= h);
        });

    public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewGotKeyboardFocus += h;
            return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= h);
        });

    /// <summary>
    /// Raised before KeyDown for the same key press. Setting e.Handled here keeps the bubbling
    /// KeyDown stream from receiving that press.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyDown =>
        Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewKeyDown += h;
            return Disposable.Create(() => _data.PreviewKeyDown -= h);
        });

    public IObservable<KeyEventArgs> PreviewKeyUp =>
        Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewKeyUp += h;
            return Disposable.Create(() => _data.PreviewKeyUp -= h);
        });

    public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewLostKeyboardFocus += h;
            return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= h);
        });

    public IObservable<MouseButtonEventArgs> PreviewMouseDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseDown += h;
            return Disposable.Create(() => _data.PreviewMouseDown -= h);
        });

    /// <summary>
    /// Raised before the button's click handling marks the press handled, so, unlike
    /// MouseLeftButtonDown, this stream sees ordinary left clicks.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonDown += h;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= h);
        });

    /// <summary>
    /// Raised before the release can be marked handled, for the same reason as the press above.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonUp += h;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= h);
        });

    public IObservable<MouseEventArgs> PreviewMouseMove =>
        Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseMove += h;
            return Disposable.Create(() => _data.PreviewMouseMove -= h);
        });

    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonDown += h;
            return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= h);
        });

    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonUp += h;
            return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= h);
        });

    public IObservable<MouseButtonEventArgs> PreviewMouseUp =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseUp += h;
            return Disposable.Create(() => _data.PreviewMouseUp -= h);
        });

    public IObservable<MouseWheelEventArgs> PreviewMouseWheel =>
        Observable.Create<MouseWheelEventArgs>(obs =>
        {
            MouseWheelEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseWheel += h;
            return Disposable.Create(() => _data.PreviewMouseWheel -= h);
        });

    /// <summary>
    /// Raised on the drag source. Setting e.Action to Continue, Drop or Cancel during OnNext
    /// decides whether the drag goes on, so the decision has to be made synchronously.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag =>
        Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            QueryContinueDragEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewQueryContinueDrag += h;
            return Disposable.Create(() => _data.PreviewQueryContinueDrag -= h);
        });

    public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown =>
        Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusButtonDown += h;
            return Disposable.Create(() => _data.PreviewStylusButtonDown -= h);
        });

    public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp =>
        Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusButtonUp += h;
            return Disposable.Create(() => _data.PreviewStylusButtonUp -= h);
        });

    /// <summary>
    /// StylusDownEventArgs adds TapCount to the ordinary stylus arguments, so an observer can tell
    /// a single tap from repeated taps.
    /// </summary>
    public IObservable<StylusDownEventArgs> PreviewStylusDown =>
        Observable.Create<StylusDownEventArgs>(obs =>
        {
            StylusDownEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusDown += h;
            return Disposable.Create(() => _data.PreviewStylusDown -= h);
        });

    public IObservable<StylusEventArgs> PreviewStylusInAirMove =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusInAirMove += h;
            return Disposable.Create(() => _data.PreviewStylusInAirMove -= h);
        });

    public IObservable<StylusEventArgs> PreviewStylusInRange =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusInRange += h;
            return Disposable.Create(() => _data.PreviewStylusInRange -= h);
        });

    public IObservable<StylusEventArgs> PreviewStylusMove =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusMove += h;
            return Disposable.Create(() => _data.PreviewStylusMove -= h);
        });

    public IObservable<StylusEventArgs> PreviewStylusOutOfRange =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusOutOfRange += h;
            return Disposable.Create(() => _data.PreviewStylusOutOfRange -= h);
        });

    /// <summary>
    /// StylusSystemGestureEventArgs.SystemGesture names the recognised gesture, such as a tap or a
    /// hold, rather than raw pen movement.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture =>
        Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            StylusSystemGestureEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusSystemGesture += h;
            return Disposable.Create(() => _data.PreviewStylusSystemGesture -= h);
        });

    public IObservable<StylusEventArgs> PreviewStylusUp =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusUp += h;
            return Disposable.Create(() => _data.PreviewStylusUp -= h);
        });

    /// <summary>
    /// Carries composed text, not keys. e.Text can hold more than one character when an input
    /// method composes it, and the value arrives before TextInput does.
    /// </summary>
    public IObservable<TextCompositionEventArgs> PreviewTextInput =>
        Observable.Create<TextCompositionEventArgs>(obs =>
        {
            TextCompositionEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewTextInput += h;
            return Disposable.Create(() => _data.PreviewTextInput -= h);
        });

    public IObservable<TouchEventArgs> PreviewTouchDown =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            // The preview touch streams tunnel like the other preview events, so marking one
            // handled here keeps the matching bubbling touch stream silent for that touch.
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.PreviewTouchDown += h;
            return Disposable.Create(() => _data.PreviewTouchDown -= h);
        });

    public IObservable<TouchEventArgs> PreviewTouchMove =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.PreviewTouchMove += h;
            return Disposable.Create(() => _data.PreviewTouchMove -= h);
        });

    public IObservable<TouchEventArgs> PreviewTouchUp =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.PreviewTouchUp += h;
            return Disposable.Create(() => _data.PreviewTouchUp -= h);
        });

    /// <summary>
    /// The bubbling counterpart of PreviewQueryContinueDrag. It receives nothing if the preview was
    /// marked handled.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> QueryContinueDrag =>
        Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            QueryContinueDragEventHandler h = (sender, e) => obs.OnNext(e);
            _data.QueryContinueDrag += h;
            return Disposable.Create(() => _data.QueryContinueDrag -= h);
        });

    /// <summary>
    /// An observer picks the cursor by setting e.Cursor and e.Handled during OnNext. An observer
    /// that runs later on another thread is too late to change it.
    /// </summary>
    public IObservable<QueryCursorEventArgs> QueryCursor =>
        Observable.Create<QueryCursorEventArgs>(obs =>
        {
            QueryCursorEventHandler h = (sender, e) => obs.OnNext(e);
            _data.QueryCursor += h;
            return Disposable.Create(() => _data.QueryCursor -= h);
        });

    public IObservable<StylusButtonEventArgs> StylusButtonDown =>
        Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusButtonDown += h;
            return Disposable.Create(() => _data.StylusButtonDown -= h);
        });

    public IObservable<StylusButtonEventArgs> StylusButtonUp =>
        Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusButtonUp += h;
            return Disposable.Create(() => _data.StylusButtonUp -= h);
        });

    public IObservable<StylusDownEventArgs> StylusDown =>
        Observable.Create<StylusDownEventArgs>(obs =>
        {
            StylusDownEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusDown += h;
            return Disposable.Create(() => _data.StylusDown -= h);
        });

    /// <summary>
    /// StylusEnter and StylusLeave bound the time the pen is over the button, much as MouseEnter
    /// and MouseLeave do for the mouse.
    /// </summary>
    public IObservable<StylusEventArgs> StylusEnter =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusEnter += h;
            return Disposable.Create(() => _data.StylusEnter -= h);
        });

    public IObservable<StylusEventArgs> StylusInAirMove =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusInAirMove += h;
            return Disposable.Create(() => _data.StylusInAirMove -= h);
        });

    public IObservable<StylusEventArgs> StylusInRange =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusInRange += h;
            return Disposable.Create(() => _data.StylusInRange -= h);
        });

    public IObservable<StylusEventArgs> StylusLeave =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusLeave += h;
            return Disposable.Create(() => _data.StylusLeave -= h);
        });

    public IObservable<StylusEventArgs> StylusMove =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusMove += h;
            return Disposable.Create(() => _data.StylusMove -= h);
        });

    public IObservable<StylusEventArgs> StylusOutOfRange =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusOutOfRange += h;
            return Disposable.Create(() => _data.StylusOutOfRange -= h);
        });

    public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture =>
        Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            StylusSystemGestureEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusSystemGesture += h;
            return Disposable.Create(() => _data.StylusSystemGesture -= h);
        });

    public IObservable<StylusEventArgs> StylusUp =>
        Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler h = (sender, e) => obs.OnNext(e);
            _data.StylusUp += h;
            return Disposable.Create(() => _data.StylusUp -= h);
        });

    public IObservable<TextCompositionEventArgs> TextInput =>
        Observable.Create<TextCompositionEventArgs>(obs =>
        {
            TextCompositionEventHandler h = (sender, e) => obs.OnNext(e);
            _data.TextInput += h;
            return Disposable.Create(() => _data.TextInput -= h);
        });

    /// <summary>
    /// WPF promotes unhandled touch input to mouse events, so one finger press can show up on both
    /// this stream and MouseDown.
    /// </summary>
    public IObservable<TouchEventArgs> TouchDown =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.TouchDown += h;
            return Disposable.Create(() => _data.TouchDown -= h);
        });

    public IObservable<TouchEventArgs> TouchEnter =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.TouchEnter += h;
            return Disposable.Create(() => _data.TouchEnter -= h);
        });

    public IObservable<TouchEventArgs> TouchLeave =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.TouchLeave += h;
            return Disposable.Create(() => _data.TouchLeave -= h);
        });

    public IObservable<TouchEventArgs> TouchMove =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.TouchMove += h;
            return Disposable.Create(() => _data.TouchMove -= h);
        });

    public IObservable<TouchEventArgs> TouchUp =>
        Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.TouchUp += h;
            return Disposable.Create(() => _data.TouchUp -= h);
        });

    /// <summary>
    /// ContextMenuClosing and ContextMenuOpening share ContextMenuEventArgs and
    /// ContextMenuEventHandler.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuClosing =>
        Observable.Create<ContextMenuEventArgs>(obs =>
        {
            ContextMenuEventHandler h = (sender, e) => obs.OnNext(e);
            _data.ContextMenuClosing += h;
            return Disposable.Create(() => _data.ContextMenuClosing -= h);
        });

    /// <summary>
    /// Setting e.Handled during OnNext keeps the context menu from opening, so any such decision
    /// has to be made synchronously.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening =>
        Observable.Create<ContextMenuEventArgs>(obs =>
        {
            ContextMenuEventHandler h = (sender, e) => obs.OnNext(e);
            _data.ContextMenuOpening += h;
            return Disposable.Create(() => _data.ContextMenuOpening -= h);
        });

    /// <summary>
    /// Fires when the button's own DataContext changes or when it inherits a new one from an
    /// ancestor. NewValue is null when the context is cleared.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.DataContextChanged += h;
            return Disposable.Create(() => _data.DataContextChanged -= h);
        });

    /// <summary>
    /// Initialization completes once per element. A subscription made after that attaches a handler
    /// that is never called, and because no completion is ever signalled the sequence simply stays
    /// empty.
    /// </summary>
    public IObservable<EventArgs> Initialized =>
        Observable.Create<EventArgs>(obs =>
        {
            EventHandler h = (sender, e) => obs.OnNext(e);
            _data.Initialized += h;
            return Disposable.Create(() => _data.Initialized -= h);
        });

    /// <summary>
    /// Unlike Initialized, Loaded can repeat each time the button rejoins a loaded tree. A
    /// subscriber that wants only the first can apply Take(1), which also disposes the subscription
    /// and removes the handler.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded =>
        Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.Loaded += h;
            return Disposable.Create(() => _data.Loaded -= h);
        });

    public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView =>
        Observable.Create<RequestBringIntoViewEventArgs>(obs =>
        {
            RequestBringIntoViewEventHandler h = (sender, e) => obs.OnNext(e);
            _data.RequestBringIntoView += h;
            return Disposable.Create(() => _data.RequestBringIntoView -= h);
        });

    /// <summary>
    /// SizeChangedEventArgs gives PreviousSize, NewSize, WidthChanged and HeightChanged. Example: a
    /// resize from 80 by 24 to 100 by 24 delivers WidthChanged true and HeightChanged false.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged =>
        Observable.Create<SizeChangedEventArgs>(obs =>
        {
            SizeChangedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.SizeChanged += h;
            return Disposable.Create(() => _data.SizeChanged -= h);
        });

    /// <summary>
    /// Data resolves to System.Windows.Data because this code sits in System.Windows.Controls and
    /// C# searches the enclosing namespaces. These events are raised only for bindings that set
    /// NotifyOnSourceUpdated, or NotifyOnTargetUpdated for TargetUpdated.
    /// </summary>
    public IObservable<Data.DataTransferEventArgs> SourceUpdated =>
        Observable.Create<Data.DataTransferEventArgs>(obs =>
        {
            EventHandler<Data.DataTransferEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.SourceUpdated += h;
            return Disposable.Create(() => _data.SourceUpdated -= h);
        });

    public IObservable<Data.DataTransferEventArgs> TargetUpdated =>
        Observable.Create<Data.DataTransferEventArgs>(obs =>
        {
            EventHandler<Data.DataTransferEventArgs> h = (sender, e) => obs.OnNext(e);
            _data.TargetUpdated += h;
            return Disposable.Create(() => _data.TargetUpdated -= h);
        });

    public IObservable<ToolTipEventArgs> ToolTipClosing =>
        Observable.Create<ToolTipEventArgs>(obs =>
        {
            ToolTipEventHandler h = (sender, e) => obs.OnNext(e);
            _data.ToolTipClosing += h;
            return Disposable.Create(() => _data.ToolTipClosing -= h);
        });

    /// <summary>
    /// Setting e.Handled during OnNext keeps the tooltip from showing, which again only works from
    /// a synchronous observer.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening =>
        Observable.Create<ToolTipEventArgs>(obs =>
        {
            ToolTipEventHandler h = (sender, e) => obs.OnNext(e);
            _data.ToolTipOpening += h;
            return Disposable.Create(() => _data.ToolTipOpening -= h);
        });

    /// <summary>
    /// Combining other streams with TakeUntil on this one disposes their subscriptions when the
    /// button leaves the tree. That removes their handlers and releases the observers the button
    /// would otherwise keep reachable.
    /// </summary>
    public IObservable<RoutedEventArgs> Unloaded =>
        Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.Unloaded += h;
            return Disposable.Create(() => _data.Unloaded -= h);
        });

    /// <summary>
    /// Raised when a mouse button is pressed twice in quick succession. The individual presses
    /// still arrive on the MouseDown streams.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDoubleClick =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.MouseDoubleClick += h;
            return Disposable.Create(() => _data.MouseDoubleClick -= h);
        });

    public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick =>
        Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseDoubleClick += h;
            return Disposable.Create(() => _data.PreviewMouseDoubleClick -= h);
        });

    /// <summary>
    /// The button's own routed event, raised after a press and release over the button or by
    /// keyboard activation. Example: two subscriptions and one click give one OnNext on each, and
    /// both receive the same RoutedEventArgs instance, so a Handled flag set by the first is
    /// visible to the second.
    /// </summary>
    public IObservable<RoutedEventArgs> Click =>
        Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler h = (sender, e) => obs.OnNext(e);
            _data.Click += h;
            // As with every property here, disposing the subscription is the only way this
            // sequence ends. Until then the button keeps the handler, and through it the observer,
            // alive.
            return Disposable.Create(() => _data.Click -= h);
        });
}
