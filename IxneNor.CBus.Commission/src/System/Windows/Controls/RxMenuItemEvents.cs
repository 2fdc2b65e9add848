/*
 * Exposes each event of one WPF MenuItem as an IObservable, so callers can compose the item's
 * input, focus, layout, drag-and-drop and menu events with Reactive Extensions operators instead
 * of attaching handlers by hand. Every property builds a cold observable with Observable.Create,
 * so nothing is attached to the item when the property is read. Each subscription adds its own
 * handler to the wrapped item, forwards every event argument to that subscriber, and removes
 * exactly that handler when the subscription is disposed. The sequences never signal completion or
 * error on their own, so the subscriber's disposal is the only thing that ends one.
 */
namespace System.Windows.Controls
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    /// <summary>
    /// The rx menu item events.
    /// </summary>
    internal class RxMenuItemEvents
    {
        /// <summary>
        /// The single MenuItem whose events every property below wraps; it is set once in the
        /// constructor and read again on every subscription, so all streams from one instance
        /// observe the same item.
        /// </summary>
        private readonly MenuItem _data;
       
        /// <summary>
        /// Initializes a new instance of the <see cref="RxMenuItemEvents"/> class.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        public RxMenuItemEvents(MenuItem data)
        {
            // The item is stored without a null check and first dereferenced inside a subscribe
            // callback, so a null item only fails when a stream is subscribed, not when this
            // object is built.
            this._data = data;
        }
       
        /// <summary>Gets DragEnter.</summary>
        public IObservable<DragEventArgs> DragEnter => Observable.Create<DragEventArgs>(obs =>
        {
            // A fresh local handler is created per subscription and closes over that subscriber's
            // observer; the sender is dropped, and because OnNext runs inside the event call, a
            // subscriber sees the arguments while the event is still being raised.
            void Fn(object sender, DragEventArgs e) => obs.OnNext(e);
            // Attaching happens here, at subscribe time, not when the property is read; two
            // subscriptions therefore add two handlers, and each DragEnter raise reaches both
            // observers once.
            _data.DragEnter += Fn;
            // Removal finds the right handler because both conversions of the local function share
            // the same closure object and method, so delegate equality holds; the disposable runs
            // this removal only once even if disposed repeatedly.
            return Disposable.Create(() => _data.DragEnter -= Fn);
        });

        /// <summary>Gets DragLeave.</summary>
        public IObservable<DragEventArgs> DragLeave => Observable.Create<DragEventArgs>(obs =>
        {
            // Same per-subscription handler pattern as DragEnter; DragLeave arguments reach the
            // subscriber while the drag is still in progress, so reading e.Data here is possible.
            void Fn(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.DragLeave += Fn;
            return Disposable.Create(() => _data.DragLeave -= Fn);
        });

        /// <summary>Gets DragOver.</summary>
        public IObservable<DragEventArgs> DragOver => Observable.Create<DragEventArgs>(obs =>
        {
            // DragOver fires repeatedly while a drag moves over the item; since the handler runs
            // synchronously, a subscriber that sets e.Effects and e.Handled influences the drag
            // feedback for that pass.
            void Fn(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.DragOver += Fn;
            return Disposable.Create(() => _data.DragOver -= Fn);
        });

        /// <summary>Gets Drop.</summary>
        public IObservable<DragEventArgs> Drop => Observable.Create<DragEventArgs>(obs =>
        {
            // Drop carries the dropped payload in e.Data; subscribing twice would attach two
            // handlers and deliver the same drop to both subscribers.
            void Fn(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.Drop += Fn;
            return Disposable.Create(() => _data.Drop -= Fn);
        });

        /// <summary>Gets FocusableChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // The argument's OldValue and NewValue hold the previous and new Focusable values;
            // this is a plain property-change event, so there is no Handled flag to set.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.FocusableChanged += Fn;
            return Disposable.Create(() => _data.FocusableChanged -= Fn);
        });

        /// <summary>Gets GiveFeedback.</summary>
        public IObservable<GiveFeedbackEventArgs> GiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            // GiveFeedback arguments are writable: a subscriber can set e.UseDefaultCursors or
            // mark the event handled, and this takes effect because OnNext returns before the
            // event finishes.
            void Fn(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);
            _data.GiveFeedback += Fn;
            return Disposable.Create(() => _data.GiveFeedback -= Fn);
        });

        /// <summary>Gets GotFocus.</summary>
        public IObservable<RoutedEventArgs> GotFocus => Observable.Create<RoutedEventArgs>(obs =>
        {
            // GotFocus is a bubbling routed event, so this stream also reports focus arriving at
            // elements inside the item; e.OriginalSource tells which element it was.
            void Fn(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.GotFocus += Fn;
            return Disposable.Create(() => _data.GotFocus -= Fn);
        });

        /// <summary>Gets GotKeyboardFocus.</summary>
        public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            // KeyboardFocusChangedEventArgs exposes OldFocus and NewFocus, which lets a subscriber
            // tell where keyboard focus came from without the dropped sender.
            void Fn(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
            _data.GotKeyboardFocus += Fn;
            return Disposable.Create(() => _data.GotKeyboardFocus -= Fn);
        });

        /// <summary>Gets GotMouseCapture.</summary>
        public IObservable<MouseEventArgs> GotMouseCapture => Observable.Create<MouseEventArgs>(obs =>
        {
            // Fires when this item, or an element inside it, gains mouse capture; the handler only
            // forwards the arguments and changes nothing on the item.
            void Fn(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.GotMouseCapture += Fn;
            return Disposable.Create(() => _data.GotMouseCapture -= Fn);
        });

        /// <summary>Gets GotStylusCapture.</summary>
        public IObservable<StylusEventArgs> GotStylusCapture => Observable.Create<StylusEventArgs>(obs =>
        {
            // Stylus capture arguments are passed through unchanged; like every stream here, only
            // disposing the subscription detaches the handler.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.GotStylusCapture += Fn;
            return Disposable.Create(() => _data.GotStylusCapture -= Fn);
        });

        /// <summary>Gets GotTouchCapture.</summary>
        public IObservable<TouchEventArgs> GotTouchCapture => Observable.Create<TouchEventArgs>(obs =>
        {
            // Touch capture arguments carry the TouchDevice that captured the item, available to
            // the subscriber as e.TouchDevice.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.GotTouchCapture += Fn;
            return Disposable.Create(() => _data.GotTouchCapture -= Fn);
        });

        /// <summary>Gets IsEnabledChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // OldValue and NewValue are booleans describing the change of IsEnabled; the event
            // fires only on an actual change, not when the value is set to what it already was.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsEnabledChanged += Fn;
            return Disposable.Create(() => _data.IsEnabledChanged -= Fn);
        });

        /// <summary>Gets IsHitTestVisibleChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Reports changes of IsHitTestVisible through the same old/new value pair; no routing
            // is involved, so only this item's own changes arrive.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsHitTestVisibleChanged += Fn;
            return Disposable.Create(() => _data.IsHitTestVisibleChanged -= Fn);
        });

        /// <summary>Gets IsKeyboardFocusedChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Reports when the item itself gains or loses keyboard focus, as opposed to the within
            // variant below that also counts descendants.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsKeyboardFocusedChanged += Fn;
            return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= Fn);
        });

        /// <summary>Gets IsKeyboardFocusWithinChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // True in NewValue means keyboard focus is on the item or any element inside it, so
            // moving focus between two children does not raise this.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsKeyboardFocusWithinChanged += Fn;
            return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= Fn);
        });

        /// <summary>Gets IsMouseCapturedChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Fires on changes of IsMouseCaptured for this item only; the subscriber reads the new
            // state from e.NewValue.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsMouseCapturedChanged += Fn;
            return Disposable.Create(() => _data.IsMouseCapturedChanged -= Fn);
        });

        /// <summary>Gets IsMouseCaptureWithinChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Counts capture held by the item or any descendant, so capture moving between two
            // children inside the item produces no notification.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsMouseCaptureWithinChanged += Fn;
            return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= Fn);
        });

        /// <summary>Gets IsMouseDirectlyOverChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Directly-over excludes descendants, so moving the pointer from the item onto one of
            // its children flips this to false.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsMouseDirectlyOverChanged += Fn;
            return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= Fn);
        });

        /// <summary>Gets IsStylusCapturedChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Mirrors the mouse capture change stream for the stylus; arguments are forwarded as
            // received.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsStylusCapturedChanged += Fn;
            return Disposable.Create(() => _data.IsStylusCapturedChanged -= Fn);
        });

        /// <summary>Gets IsStylusCaptureWithinChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Stylus capture within the item or its descendants; same old/new value reading as the
            // mouse variant.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsStylusCaptureWithinChanged += Fn;
            return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= Fn);
        });

        /// <summary>Gets IsStylusDirectlyOverChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Stylus directly over the item itself, ignoring descendants.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsStylusDirectlyOverChanged += Fn;
            return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= Fn);
        });

        /// <summary>Gets IsVisibleChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Fires when IsVisible changes, which also happens when an ancestor such as the
            // containing menu popup is shown or hidden.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.IsVisibleChanged += Fn;
            return Disposable.Create(() => _data.IsVisibleChanged -= Fn);
        });

        /// <summary>Gets KeyDown.</summary>
        public IObservable<KeyEventArgs> KeyDown => Observable.Create<KeyEventArgs>(obs =>
        {
            // KeyDown bubbles, so a subscriber can read e.Key and set e.Handled to stop later
            // handlers that were not registered for handled events.
            void Fn(object sender, KeyEventArgs e) => obs.OnNext(e);
            _data.KeyDown += Fn;
            return Disposable.Create(() => _data.KeyDown -= Fn);
        });

        /// <summary>Gets KeyUp.</summary>
        public IObservable<KeyEventArgs> KeyUp => Observable.Create<KeyEventArgs>(obs =>
        {
            // KeyUp arguments are forwarded unchanged; setting e.Handled in a subscriber affects
            // later handlers on the route.
            void Fn(object sender, KeyEventArgs e) => obs.OnNext(e);
            _data.KeyUp += Fn;
            return Disposable.Create(() => _data.KeyUp -= Fn);
        });

        /// <summary>Gets LayoutUpdated.</summary>
        public IObservable<EventArgs> LayoutUpdated => Observable.Create<EventArgs>(obs =>
        {
            // LayoutUpdated is a plain CLR event raised after layout passes in general, not only
            // those that change this item, so subscribers can expect frequent notifications with
            // empty EventArgs.
            void Fn(object sender, EventArgs e) => obs.OnNext(e);
            _data.LayoutUpdated += Fn;
            return Disposable.Create(() => _data.LayoutUpdated -= Fn);
        });

        /// <summary>Gets LostFocus.</summary>
        public IObservable<RoutedEventArgs> LostFocus => Observable.Create<RoutedEventArgs>(obs =>
        {
            // LostFocus bubbles like GotFocus; e.OriginalSource identifies which element inside
            // the item lost logical focus.
            void Fn(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.LostFocus += Fn;
            return Disposable.Create(() => _data.LostFocus -= Fn);
        });

        /// <summary>Gets LostKeyboardFocus.</summary>
        public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            // NewFocus in the arguments names the element that receives keyboard focus next, and
            // may be null.
            void Fn(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
            _data.LostKeyboardFocus += Fn;
            return Disposable.Create(() => _data.LostKeyboardFocus -= Fn);
        });

        /// <summary>Gets LostMouseCapture.</summary>
        public IObservable<MouseEventArgs> LostMouseCapture => Observable.Create<MouseEventArgs>(obs =>
        {
            // Arrives when the item or an element inside it loses mouse capture.
            void Fn(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.LostMouseCapture += Fn;
            return Disposable.Create(() => _data.LostMouseCapture -= Fn);
        });

        /// <summary>Gets LostStylusCapture.</summary>
        public IObservable<StylusEventArgs> LostStylusCapture => Observable.Create<StylusEventArgs>(obs =>
        {
            // Stylus counterpart of losing capture; arguments pass straight through.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.LostStylusCapture += Fn;
            return Disposable.Create(() => _data.LostStylusCapture -= Fn);
        });

        /// <summary>Gets LostTouchCapture.</summary>
        public IObservable<TouchEventArgs> LostTouchCapture => Observable.Create<TouchEventArgs>(obs =>
        {
            // Touch counterpart of losing capture; e.TouchDevice identifies the released device.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.LostTouchCapture += Fn;
            return Disposable.Create(() => _data.LostTouchCapture -= Fn);
        });

        /// <summary>Gets ManipulationBoundaryFeedback.</summary>
        public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback => Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
        {
            // Raised during a manipulation that runs past the element's bounds; a subscriber can
            // mark it handled to suppress the default window boundary feedback.
            void Fn(object sender, ManipulationBoundaryFeedbackEventArgs e) => obs.OnNext(e);
            _data.ManipulationBoundaryFeedback += Fn;
            return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= Fn);
        });

        /// <summary>Gets ManipulationCompleted.</summary>
        public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted => Observable.Create<ManipulationCompletedEventArgs>(obs =>
        {
            // Marks the end of a manipulation; the arguments carry its final velocities and total
            // change.
            void Fn(object sender, ManipulationCompletedEventArgs e) => obs.OnNext(e);
            _data.ManipulationCompleted += Fn;
            return Disposable.Create(() => _data.ManipulationCompleted -= Fn);
        });

        /// <summary>Gets ManipulationDelta.</summary>
        public IObservable<ManipulationDeltaEventArgs> ManipulationDelta => Observable.Create<ManipulationDeltaEventArgs>(obs =>
        {
            // Fires for each step of a manipulation, so it can arrive many times per gesture;
            // subscribers that do heavy work should throttle or sample.
            void Fn(object sender, ManipulationDeltaEventArgs e) => obs.OnNext(e);
            _data.ManipulationDelta += Fn;
            return Disposable.Create(() => _data.ManipulationDelta -= Fn);
        });

        /// <summary>Gets ManipulationInertiaStarting.</summary>
        public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting => Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
        {
            // Subscribers can configure inertia behaviour through the writable members of the
            // arguments before inertia begins.
            void Fn(object sender, ManipulationInertiaStartingEventArgs e) => obs.OnNext(e);
            _data.ManipulationInertiaStarting += Fn;
            return Disposable.Create(() => _data.ManipulationInertiaStarting -= Fn);
        });

        /// <summary>Gets ManipulationStarted.</summary>
        public IObservable<ManipulationStartedEventArgs> ManipulationStarted => Observable.Create<ManipulationStartedEventArgs>(obs =>
        {
            // Reports the origin of a manipulation once it has started.
            void Fn(object sender, ManipulationStartedEventArgs e) => obs.OnNext(e);
            _data.ManipulationStarted += Fn;
            return Disposable.Create(() => _data.ManipulationStarted -= Fn);
        });

        /// <summary>Gets ManipulationStarting.</summary>
        public IObservable<ManipulationStartingEventArgs> ManipulationStarting => Observable.Create<ManipulationStartingEventArgs>(obs =>
        {
            // Raised before a manipulation starts; a subscriber can set e.ManipulationContainer or
            // the allowed modes here, because the change is seen before the event returns.
            void Fn(object sender, ManipulationStartingEventArgs e) => obs.OnNext(e);
            _data.ManipulationStarting += Fn;
            return Disposable.Create(() => _data.ManipulationStarting -= Fn);
        });

        /// <summary>Gets MouseDown.</summary>
        public IObservable<MouseButtonEventArgs> MouseDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Generic bubbling button-down; e.ChangedButton says which button was pressed, unlike
            // the left and right specific streams below.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseDown += Fn;
            return Disposable.Create(() => _data.MouseDown -= Fn);
        });

        /// <summary>Gets MouseEnter.</summary>
        public IObservable<MouseEventArgs> MouseEnter => Observable.Create<MouseEventArgs>(obs =>
        {
            // MouseEnter is a direct event, raised on this item only and not bubbled from
            // children.
            void Fn(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.MouseEnter += Fn;
            return Disposable.Create(() => _data.MouseEnter -= Fn);
        });

        /// <summary>Gets MouseLeave.</summary>
        public IObservable<MouseEventArgs> MouseLeave => Observable.Create<MouseEventArgs>(obs =>
        {
            // Direct event like MouseEnter; fires once when the pointer leaves the item's bounds.
            void Fn(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.MouseLeave += Fn;
            return Disposable.Create(() => _data.MouseLeave -= Fn);
        });

        /// <summary>Gets MouseLeftButtonDown.</summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Left button only; useful when the generic MouseDown stream would also need filtering
            // by e.ChangedButton.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseLeftButtonDown += Fn;
            return Disposable.Create(() => _data.MouseLeftButtonDown -= Fn);
        });

        /// <summary>Gets MouseLeftButtonUp.</summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Left button release on the item; forwarded with the same arguments the event
            // carries.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseLeftButtonUp += Fn;
            return Disposable.Create(() => _data.MouseLeftButtonUp -= Fn);
        });

        /// <summary>Gets MouseMove.</summary>
        public IObservable<MouseEventArgs> MouseMove => Observable.Create<MouseEventArgs>(obs =>
        {
            // Fires on every pointer movement over the item, so this stream can be very busy;
            // e.GetPosition gives coordinates relative to a chosen element.
            void Fn(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.MouseMove += Fn;
            return Disposable.Create(() => _data.MouseMove -= Fn);
        });

        /// <summary>Gets MouseRightButtonDown.</summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Right button press on the item.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseRightButtonDown += Fn;
            return Disposable.Create(() => _data.MouseRightButtonDown -= Fn);
        });

        /// <summary>Gets MouseRightButtonUp.</summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Right button release on the item.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseRightButtonUp += Fn;
            return Disposable.Create(() => _data.MouseRightButtonUp -= Fn);
        });

        /// <summary>Gets MouseUp.</summary>
        public IObservable<MouseButtonEventArgs> MouseUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Generic button-up bubbling from the item and its children.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseUp += Fn;
            return Disposable.Create(() => _data.MouseUp -= Fn);
        });

        /// <summary>Gets MouseWheel.</summary>
        public IObservable<MouseWheelEventArgs> MouseWheel => Observable.Create<MouseWheelEventArgs>(obs =>
        {
            // e.Delta is positive for wheel movement away from the user and negative toward the
            // user; a subscriber can set e.Handled to stop scrolling by ancestors.
            void Fn(object sender, MouseWheelEventArgs e) => obs.OnNext(e);
            _data.MouseWheel += Fn;
            return Disposable.Create(() => _data.MouseWheel -= Fn);
        });

        /// <summary>Gets PreviewDragEnter.</summary>
        public IObservable<DragEventArgs> PreviewDragEnter => Observable.Create<DragEventArgs>(obs =>
        {
            // Preview events tunnel from the root down to the target, so this stream sees the drag
            // before DragEnter handlers do; setting e.Handled here stops the bubbling event for
            // ordinary handlers.
            void Fn(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.PreviewDragEnter += Fn;
            return Disposable.Create(() => _data.PreviewDragEnter -= Fn);
        });

        /// <summary>Gets PreviewDragLeave.</summary>
        public IObservable<DragEventArgs> PreviewDragLeave => Observable.Create<DragEventArgs>(obs =>
        {
            // Tunnelling version of DragLeave.
            void Fn(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.PreviewDragLeave += Fn;
            return Disposable.Create(() => _data.PreviewDragLeave -= Fn);
        });

        /// <summary>Gets PreviewDragOver.</summary>
        public IObservable<DragEventArgs> PreviewDragOver => Observable.Create<DragEventArgs>(obs =>
        {
            // Tunnelling version of DragOver; setting e.Effects here sets the result that later
            // handlers see.
            void Fn(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.PreviewDragOver += Fn;
            return Disposable.Create(() => _data.PreviewDragOver -= Fn);
        });

        /// <summary>Gets PreviewDrop.</summary>
        public IObservable<DragEventArgs> PreviewDrop => Observable.Create<DragEventArgs>(obs =>
        {
            // Tunnelling version of Drop; marking it handled keeps ordinary Drop handlers from
            // running.
            void Fn(object sender, DragEventArgs e) => obs.OnNext(e);
            _data.PreviewDrop += Fn;
            return Disposable.Create(() => _data.PreviewDrop -= Fn);
        });

        /// <summary>Gets PreviewGiveFeedback.</summary>
        public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            // Tunnelling version of GiveFeedback with the same writable cursor settings.
            void Fn(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e);
            _data.PreviewGiveFeedback += Fn;
            return Disposable.Create(() => _data.PreviewGiveFeedback -= Fn);
        });

        /// <summary>Gets PreviewGotKeyboardFocus.</summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            // Arrives before keyboard focus actually moves; a subscriber that sets e.Handled
            // cancels the focus change.
            void Fn(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
            _data.PreviewGotKeyboardFocus += Fn;
            return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= Fn);
        });

        /// <summary>Gets PreviewKeyDown.</summary>
        public IObservable<KeyEventArgs> PreviewKeyDown => Observable.Create<KeyEventArgs>(obs =>
        {
            // Tunnelling key press, seen before KeyDown; handling it here suppresses the KeyDown
            // stream's handler, which was attached without handledEventsToo.
            void Fn(object sender, KeyEventArgs e) => obs.OnNext(e);
            _data.PreviewKeyDown += Fn;
            return Disposable.Create(() => _data.PreviewKeyDown -= Fn);
        });

        /// <summary>Gets PreviewKeyUp.</summary>
        public IObservable<KeyEventArgs> PreviewKeyUp => Observable.Create<KeyEventArgs>(obs =>
        {
            // Tunnelling key release, raised ahead of KeyUp.
            void Fn(object sender, KeyEventArgs e) => obs.OnNext(e);
            _data.PreviewKeyUp += Fn;
            return Disposable.Create(() => _data.PreviewKeyUp -= Fn);
        });

        /// <summary>Gets PreviewLostKeyboardFocus.</summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            // Raised before keyboard focus leaves; handling it keeps focus where it is.
            void Fn(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
            _data.PreviewLostKeyboardFocus += Fn;
            return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= Fn);
        });

        /// <summary>Gets PreviewMouseDoubleClick.</summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // This handler is attached through an explicit this reference, which behaves the same
            // as the other properties; the event comes from the Control base class.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            this._data.PreviewMouseDoubleClick += Fn;
            return Disposable.Create(() => this._data.PreviewMouseDoubleClick -= Fn);
        });

        /// <summary>Gets PreviewMouseDown.</summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Tunnelling generic button press, raised ahead of MouseDown.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseDown += Fn;
            return Disposable.Create(() => _data.PreviewMouseDown -= Fn);
        });

        /// <summary>Gets PreviewMouseLeftButtonDown.</summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Tunnelling left-button press; handling it prevents the item's own left-click
            // processing seen by ordinary handlers.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonDown += Fn;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= Fn);
        });

        /// <summary>Gets PreviewMouseLeftButtonUp.</summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Tunnelling left-button release.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonUp += Fn;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= Fn);
        });

        /// <summary>Gets PreviewMouseMove.</summary>
        public IObservable<MouseEventArgs> PreviewMouseMove => Observable.Create<MouseEventArgs>(obs =>
        {
            // Tunnelling pointer move, raised before MouseMove for every movement.
            void Fn(object sender, MouseEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseMove += Fn;
            return Disposable.Create(() => _data.PreviewMouseMove -= Fn);
        });

        /// <summary>Gets PreviewMouseRightButtonDown.</summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Tunnelling right-button press.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonDown += Fn;
            return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= Fn);
        });

        /// <summary>Gets PreviewMouseRightButtonUp.</summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Tunnelling right-button release.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonUp += Fn;
            return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= Fn);
        });

        /// <summary>Gets PreviewMouseUp.</summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Tunnelling generic button release.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseUp += Fn;
            return Disposable.Create(() => _data.PreviewMouseUp -= Fn);
        });

        /// <summary>Gets PreviewMouseWheel.</summary>
        public IObservable<MouseWheelEventArgs> PreviewMouseWheel => Observable.Create<MouseWheelEventArgs>(obs =>
        {
            // Tunnelling wheel event; e.Delta has the same sign convention as MouseWheel.
            void Fn(object sender, MouseWheelEventArgs e) => obs.OnNext(e);
            _data.PreviewMouseWheel += Fn;
            return Disposable.Create(() => _data.PreviewMouseWheel -= Fn);
        });

        /// <summary>Gets PreviewQueryContinueDrag.</summary>
        public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            // Tunnelling QueryContinueDrag; a subscriber can set e.Action to continue, drop or
            // cancel the drag.
            void Fn(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);
            _data.PreviewQueryContinueDrag += Fn;
            return Disposable.Create(() => _data.PreviewQueryContinueDrag -= Fn);
        });

        /// <summary>Gets PreviewStylusButtonDown.</summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            // Tunnelling stylus button press; e.StylusButton identifies the barrel or tip button.
            void Fn(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusButtonDown += Fn;
            return Disposable.Create(() => _data.PreviewStylusButtonDown -= Fn);
        });

        /// <summary>Gets PreviewStylusButtonUp.</summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            // Tunnelling stylus button release.
            void Fn(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusButtonUp += Fn;
            return Disposable.Create(() => _data.PreviewStylusButtonUp -= Fn);
        });

        /// <summary>Gets PreviewStylusDown.</summary>
        public IObservable<StylusDownEventArgs> PreviewStylusDown => Observable.Create<StylusDownEventArgs>(obs =>
        {
            // Tunnelling stylus touch-down; StylusDownEventArgs adds e.TapCount.
            void Fn(object sender, StylusDownEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusDown += Fn;
            return Disposable.Create(() => _data.PreviewStylusDown -= Fn);
        });

        /// <summary>Gets PreviewStylusInAirMove.</summary>
        public IObservable<StylusEventArgs> PreviewStylusInAirMove => Observable.Create<StylusEventArgs>(obs =>
        {
            // Tunnelling stylus move while the pen hovers without touching.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusInAirMove += Fn;
            return Disposable.Create(() => _data.PreviewStylusInAirMove -= Fn);
        });

        /// <summary>Gets PreviewStylusInRange.</summary>
        public IObservable<StylusEventArgs> PreviewStylusInRange => Observable.Create<StylusEventArgs>(obs =>
        {
            // Tunnelling notification that a stylus came within detection range.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusInRange += Fn;
            return Disposable.Create(() => _data.PreviewStylusInRange -= Fn);
        });

        /// <summary>Gets PreviewStylusMove.</summary>
        public IObservable<StylusEventArgs> PreviewStylusMove => Observable.Create<StylusEventArgs>(obs =>
        {
            // Tunnelling stylus move while touching the surface.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusMove += Fn;
            return Disposable.Create(() => _data.PreviewStylusMove -= Fn);
        });

        /// <summary>Gets PreviewStylusOutOfRange.</summary>
        public IObservable<StylusEventArgs> PreviewStylusOutOfRange => Observable.Create<StylusEventArgs>(obs =>
        {
            // Tunnelling notification that a stylus left detection range.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusOutOfRange += Fn;
            return Disposable.Create(() => _data.PreviewStylusOutOfRange -= Fn);
        });

        /// <summary>Gets PreviewStylusSystemGesture.</summary>
        public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            // Tunnelling gesture recognition; e.SystemGesture names the recognised gesture.
            void Fn(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusSystemGesture += Fn;
            return Disposable.Create(() => _data.PreviewStylusSystemGesture -= Fn);
        });

        /// <summary>Gets PreviewStylusUp.</summary>
        public IObservable<StylusEventArgs> PreviewStylusUp => Observable.Create<StylusEventArgs>(obs =>
        {
            // Tunnelling stylus lift.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.PreviewStylusUp += Fn;
            return Disposable.Create(() => _data.PreviewStylusUp -= Fn);
        });

        /// <summary>Gets PreviewTextInput.</summary>
        public IObservable<TextCompositionEventArgs> PreviewTextInput => Observable.Create<TextCompositionEventArgs>(obs =>
        {
            // Tunnelling text input; e.Text holds the composed characters, and handling it here
            // keeps TextInput handlers from receiving them.
            void Fn(object sender, TextCompositionEventArgs e) => obs.OnNext(e);
            _data.PreviewTextInput += Fn;
            return Disposable.Create(() => _data.PreviewTextInput -= Fn);
        });

        /// <summary>Gets PreviewTouchDown.</summary>
        public IObservable<TouchEventArgs> PreviewTouchDown => Observable.Create<TouchEventArgs>(obs =>
        {
            // Tunnelling touch-down; e.TouchDevice identifies the finger or contact.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.PreviewTouchDown += Fn;
            return Disposable.Create(() => _data.PreviewTouchDown -= Fn);
        });

        /// <summary>Gets PreviewTouchMove.</summary>
        public IObservable<TouchEventArgs> PreviewTouchMove => Observable.Create<TouchEventArgs>(obs =>
        {
            // Tunnelling touch move, raised for each contact movement.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.PreviewTouchMove += Fn;
            return Disposable.Create(() => _data.PreviewTouchMove -= Fn);
        });

        /// <summary>Gets PreviewTouchUp.</summary>
        public IObservable<TouchEventArgs> PreviewTouchUp => Observable.Create<TouchEventArgs>(obs =>
        {
            // Tunnelling touch lift.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.PreviewTouchUp += Fn;
            return Disposable.Create(() => _data.PreviewTouchUp -= Fn);
        });

        /// <summary>Gets QueryContinueDrag.</summary>
        public IObservable<QueryContinueDragEventArgs> QueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            // Bubbling QueryContinueDrag raised on the drag source; e.KeyStates and
            // e.EscapePressed let a subscriber decide e.Action.
            void Fn(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e);
            _data.QueryContinueDrag += Fn;
            return Disposable.Create(() => _data.QueryContinueDrag -= Fn);
        });

        /// <summary>Gets QueryCursor.</summary>
        public IObservable<QueryCursorEventArgs> QueryCursor => Observable.Create<QueryCursorEventArgs>(obs =>
        {
            // A subscriber can set e.Cursor and mark the event handled to choose the pointer shown
            // over the item.
            void Fn(object sender, QueryCursorEventArgs e) => obs.OnNext(e);
            _data.QueryCursor += Fn;
            return Disposable.Create(() => _data.QueryCursor -= Fn);
        });

        /// <summary>Gets StylusButtonDown.</summary>
        public IObservable<StylusButtonEventArgs> StylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            // Attached through an explicit this reference like PreviewMouseDoubleClick; the
            // behaviour matches every other property.
            void Fn(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
            this._data.StylusButtonDown += Fn;
            return Disposable.Create(() => this._data.StylusButtonDown -= Fn);
        });

        /// <summary>Gets StylusButtonUp.</summary>
        public IObservable<StylusButtonEventArgs> StylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            // Bubbling stylus button release.
            void Fn(object sender, StylusButtonEventArgs e) => obs.OnNext(e);
            _data.StylusButtonUp += Fn;
            return Disposable.Create(() => _data.StylusButtonUp -= Fn);
        });

        /// <summary>Gets StylusDown.</summary>
        public IObservable<StylusDownEventArgs> StylusDown => Observable.Create<StylusDownEventArgs>(obs =>
        {
            // Bubbling stylus touch-down, raised after PreviewStylusDown.
            void Fn(object sender, StylusDownEventArgs e) => obs.OnNext(e);
            _data.StylusDown += Fn;
            return Disposable.Create(() => _data.StylusDown -= Fn);
        });

        /// <summary>Gets StylusEnter.</summary>
        public IObservable<StylusEventArgs> StylusEnter => Observable.Create<StylusEventArgs>(obs =>
        {
            // Stylus entering the item's bounds.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusEnter += Fn;
            return Disposable.Create(() => _data.StylusEnter -= Fn);
        });

        /// <summary>Gets StylusInAirMove.</summary>
        public IObservable<StylusEventArgs> StylusInAirMove => Observable.Create<StylusEventArgs>(obs =>
        {
            // Bubbling hover move of the stylus.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusInAirMove += Fn;
            return Disposable.Create(() => _data.StylusInAirMove -= Fn);
        });

        /// <summary>Gets StylusInRange.</summary>
        public IObservable<StylusEventArgs> StylusInRange => Observable.Create<StylusEventArgs>(obs =>
        {
            // Bubbling in-range notification of the stylus.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusInRange += Fn;
            return Disposable.Create(() => _data.StylusInRange -= Fn);
        });

        /// <summary>Gets StylusLeave.</summary>
        public IObservable<StylusEventArgs> StylusLeave => Observable.Create<StylusEventArgs>(obs =>
        {
            // Stylus leaving the item's bounds.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusLeave += Fn;
            return Disposable.Create(() => _data.StylusLeave -= Fn);
        });

        /// <summary>Gets StylusMove.</summary>
        public IObservable<StylusEventArgs> StylusMove => Observable.Create<StylusEventArgs>(obs =>
        {
            // Bubbling stylus move while touching.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusMove += Fn;
            return Disposable.Create(() => _data.StylusMove -= Fn);
        });

        /// <summary>Gets StylusOutOfRange.</summary>
        public IObservable<StylusEventArgs> StylusOutOfRange => Observable.Create<StylusEventArgs>(obs =>
        {
            // Bubbling out-of-range notification of the stylus.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusOutOfRange += Fn;
            return Disposable.Create(() => _data.StylusOutOfRange -= Fn);
        });

        /// <summary>Gets StylusSystemGesture.</summary>
        public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            // Bubbling gesture recognition, raised after the preview version.
            void Fn(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e);
            _data.StylusSystemGesture += Fn;
            return Disposable.Create(() => _data.StylusSystemGesture -= Fn);
        });

        /// <summary>Gets StylusUp.</summary>
        public IObservable<StylusEventArgs> StylusUp => Observable.Create<StylusEventArgs>(obs =>
        {
            // Bubbling stylus lift.
            void Fn(object sender, StylusEventArgs e) => obs.OnNext(e);
            _data.StylusUp += Fn;
            return Disposable.Create(() => _data.StylusUp -= Fn);
        });

        /// <summary>Gets TextInput.</summary>
        public IObservable<TextCompositionEventArgs> TextInput => Observable.Create<TextCompositionEventArgs>(obs =>
        {
            // Bubbling text input; receives nothing for characters a preview subscriber already
            // marked handled.
            void Fn(object sender, TextCompositionEventArgs e) => obs.OnNext(e);
            _data.TextInput += Fn;
            return Disposable.Create(() => _data.TextInput -= Fn);
        });

        /// <summary>Gets TouchDown.</summary>
        public IObservable<TouchEventArgs> TouchDown => Observable.Create<TouchEventArgs>(obs =>
        {
            // Bubbling touch-down.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchDown += Fn;
            return Disposable.Create(() => _data.TouchDown -= Fn);
        });

        /// <summary>Gets TouchEnter.</summary>
        public IObservable<TouchEventArgs> TouchEnter => Observable.Create<TouchEventArgs>(obs =>
        {
            // Touch contact entering the item's bounds.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchEnter += Fn;
            return Disposable.Create(() => _data.TouchEnter -= Fn);
        });

        /// <summary>Gets TouchLeave.</summary>
        public IObservable<TouchEventArgs> TouchLeave => Observable.Create<TouchEventArgs>(obs =>
        {
            // Touch contact leaving the item's bounds.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchLeave += Fn;
            return Disposable.Create(() => _data.TouchLeave -= Fn);
        });

        /// <summary>Gets TouchMove.</summary>
        public IObservable<TouchEventArgs> TouchMove => Observable.Create<TouchEventArgs>(obs =>
        {
            // Bubbling touch move.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchMove += Fn;
            return Disposable.Create(() => _data.TouchMove -= Fn);
        });

        /// <summary>Gets TouchUp.</summary>
        public IObservable<TouchEventArgs> TouchUp => Observable.Create<TouchEventArgs>(obs =>
        {
            // Bubbling touch lift.
            void Fn(object sender, TouchEventArgs e) => obs.OnNext(e);
            _data.TouchUp += Fn;
            return Disposable.Create(() => _data.TouchUp -= Fn);
        });

        /// <summary>Gets ContextMenuClosing.</summary>
        public IObservable<ContextMenuEventArgs> ContextMenuClosing => Observable.Create<ContextMenuEventArgs>(obs =>
        {
            // Raised when a context menu of this item closes; the arguments carry the cursor
            // position.
            void Fn(object sender, ContextMenuEventArgs e) => obs.OnNext(e);
            _data.ContextMenuClosing += Fn;
            return Disposable.Create(() => _data.ContextMenuClosing -= Fn);
        });

        /// <summary>Gets ContextMenuOpening.</summary>
        public IObservable<ContextMenuEventArgs> ContextMenuOpening => Observable.Create<ContextMenuEventArgs>(obs =>
        {
            // Raised before a context menu opens; marking the event handled keeps the menu from
            // opening, since the subscriber runs before the event completes.
            void Fn(object sender, ContextMenuEventArgs e) => obs.OnNext(e);
            _data.ContextMenuOpening += Fn;
            return Disposable.Create(() => _data.ContextMenuOpening -= Fn);
        });

        /// <summary>Gets DataContextChanged.</summary>
        public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            // Reports a change of the inherited DataContext, including changes caused by an
            // ancestor, with old and new context in the arguments.
            void Fn(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
            _data.DataContextChanged += Fn;
            return Disposable.Create(() => _data.DataContextChanged -= Fn);
        });

        /// <summary>Gets Initialized.</summary>
        public IObservable<EventArgs> Initialized => Observable.Create<EventArgs>(obs =>
        {
            // Initialized carries empty EventArgs and is usually raised once, so subscribing after
            // it has already fired yields nothing, because the stream does not replay past events.
            void Fn(object sender, EventArgs e) => obs.OnNext(e);
            _data.Initialized += Fn;
            return Disposable.Create(() => _data.Initialized -= Fn);
        });

        /// <summary>Gets Loaded.</summary>
        public IObservable<RoutedEventArgs> Loaded => Observable.Create<RoutedEventArgs>(obs =>
        {
            // Loaded can fire more than once if the item is removed and re-added to the visual
            // tree, for example each time its containing menu is rebuilt.
            void Fn(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.Loaded += Fn;
            return Disposable.Create(() => _data.Loaded -= Fn);
        });

        /// <summary>Gets RequestBringIntoView.</summary>
        public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView => Observable.Create<RequestBringIntoViewEventArgs>(obs =>
        {
            // A subscriber can handle this to stop ancestors from scrolling the item into view;
            // e.TargetRect names the requested area.
            void Fn(object sender, RequestBringIntoViewEventArgs e) => obs.OnNext(e);
            _data.RequestBringIntoView += Fn;
            return Disposable.Create(() => _data.RequestBringIntoView -= Fn);
        });

        /// <summary>Gets SizeChanged.</summary>
        public IObservable<SizeChangedEventArgs> SizeChanged => Observable.Create<SizeChangedEventArgs>(obs =>
        {
            // SizeChangedEventArgs gives PreviousSize and NewSize, so a subscriber can compute the
            // change without keeping its own state.
            void Fn(object sender, SizeChangedEventArgs e) => obs.OnNext(e);
            _data.SizeChanged += Fn;
            return Disposable.Create(() => _data.SizeChanged -= Fn);
        });

        /// <summary>Gets SourceUpdated.</summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated => Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
        {
            // Raised when a binding writes a value back to its source, and only for bindings that
            // set NotifyOnSourceUpdated.
            void Fn(object sender, System.Windows.Data.DataTransferEventArgs e) => obs.OnNext(e);
            _data.SourceUpdated += Fn;
            return Disposable.Create(() => _data.SourceUpdated -= Fn);
        });

        /// <summary>Gets TargetUpdated.</summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated => Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
        {
            // Raised when a binding updates its target, and only for bindings that set
            // NotifyOnTargetUpdated.
            void Fn(object sender, System.Windows.Data.DataTransferEventArgs e) => obs.OnNext(e);
            _data.TargetUpdated += Fn;
            return Disposable.Create(() => _data.TargetUpdated -= Fn);
        });

        /// <summary>Gets ToolTipClosing.</summary>
        public IObservable<ToolTipEventArgs> ToolTipClosing => Observable.Create<ToolTipEventArgs>(obs =>
        {
            // Raised as the item's tooltip closes.
            void Fn(object sender, ToolTipEventArgs e) => obs.OnNext(e);
            _data.ToolTipClosing += Fn;
            return Disposable.Create(() => _data.ToolTipClosing -= Fn);
        });

        /// <summary>Gets ToolTipOpening.</summary>
        public IObservable<ToolTipEventArgs> ToolTipOpening => Observable.Create<ToolTipEventArgs>(obs =>
        {
            // Raised before the tooltip opens; handling it in a subscriber stops the tooltip from
            // showing.
            void Fn(object sender, ToolTipEventArgs e) => obs.OnNext(e);
            _data.ToolTipOpening += Fn;
            return Disposable.Create(() => _data.ToolTipOpening -= Fn);
        });

        /// <summary>Gets Unloaded.</summary>
        public IObservable<RoutedEventArgs> Unloaded => Observable.Create<RoutedEventArgs>(obs =>
        {
            // Unloaded, like Loaded, can repeat; subscriptions stay attached across unload and
            // reload until disposed.
            void Fn(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.Unloaded += Fn;
            return Disposable.Create(() => _data.Unloaded -= Fn);
        });

        /// <summary>Gets MouseDoubleClick.</summary>
        public IObservable<MouseButtonEventArgs> MouseDoubleClick => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            // Double click comes from the Control base class and carries the usual button
            // arguments.
            void Fn(object sender, MouseButtonEventArgs e) => obs.OnNext(e);
            _data.MouseDoubleClick += Fn;
            return Disposable.Create(() => _data.MouseDoubleClick -= Fn);
        });

        /// <summary>Gets Checked.</summary>
        public IObservable<RoutedEventArgs> Checked => Observable.Create<RoutedEventArgs>(obs =>
        {
            // Raised when IsChecked changes to true; it is routed, so e.Source tells which item
            // was checked.
            void Fn(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.Checked += Fn;
            return Disposable.Create(() => _data.Checked -= Fn);
        });

        /// <summary>Gets Click.</summary>
        public IObservable<RoutedEventArgs> Click => Observable.Create<RoutedEventArgs>(obs =>
        {
            // Click bubbles, so a parent item's stream also receives clicks on its submenu items;
            // e.OriginalSource says which item was clicked.
            void Fn(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.Click += Fn;
            return Disposable.Create(() => _data.Click -= Fn);
        });

        /// <summary>Gets SubmenuClosed.</summary>
        public IObservable<RoutedEventArgs> SubmenuClosed => Observable.Create<RoutedEventArgs>(obs =>
        {
            // Raised when the item's submenu closes; as a bubbling event it also reports nested
            // submenus closing.
            void Fn(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.SubmenuClosed += Fn;
            return Disposable.Create(() => _data.SubmenuClosed -= Fn);
        });

        /// <summary>Gets SubmenuOpened.</summary>
        public IObservable<RoutedEventArgs> SubmenuOpened => Observable.Create<RoutedEventArgs>(obs =>
        {
            // Raised when the submenu opens; a subscriber can fill or update child items here
            // before they are shown.
            void Fn(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.SubmenuOpened += Fn;
            return Disposable.Create(() => _data.SubmenuOpened -= Fn);
        });

        /// <summary>Gets Unchecked.</summary>
        public IObservable<RoutedEventArgs> Unchecked => Observable.Create<RoutedEventArgs>(obs =>
        {
            // Raised when IsChecked changes to false, paired with the Checked stream above.
            void Fn(object sender, RoutedEventArgs e) => obs.OnNext(e);
            _data.Unchecked += Fn;
            return Disposable.Create(() => _data.Unchecked -= Fn);
        });
    }
}
