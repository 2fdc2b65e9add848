/*
 * Turns the events of one CustomLampProfileSelectionPopUpWindow into Reactive Extensions
 * observables, with one read-only property per event. Each getter builds a new cold observable
 * with Observable.Create, so nothing touches the window until someone calls Subscribe. Each
 * subscription then attaches its own handler, which passes only the event arguments to that
 * observer and drops the sender. Disposing the subscription detaches exactly that handler. The
 * streams carry only events raised while subscribed, never replay earlier ones, and never call
 * OnCompleted or OnError, so a caller can end a stream only by disposing it.
 */
namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Wraps a single window and keeps no record of its own subscriptions. Each attached handler
    /// stays on the window's event list until the disposable returned by Subscribe is disposed.
    /// Each handler closure captures its observer, so the window keeps that observer reachable for
    /// as long as the subscription stays undisposed.
    /// </summary>
    internal class RxCustomLampProfileSelectionPopUpWindowEvents
    {
        /// <summary>
        /// The window that every property attaches to. It is readonly, so one wrapper never
        /// switches windows, and the streams read it only at subscribe time, never when a property
        /// is merely read.
        /// </summary>
        private readonly CustomLampProfileSelectionPopUpWindow _data;

        /// <summary>
        /// Stores the window without checking it. A null argument is not caught here and is
        /// dereferenced only later, when some stream is first subscribed.
        /// </summary>
        public RxCustomLampProfileSelectionPopUpWindowEvents(CustomLampProfileSelectionPopUpWindow data)
        {
            _data = data;
        }

        /// <summary>
        /// Each read returns a separate observable, and each subscription adds a separate handler.
        /// For example, reading this property twice and subscribing to both attaches two handlers,
        /// so one DragEnter calls OnNext once on each observer, and disposing one subscription
        /// leaves the other in place.
        /// </summary>
        public System.IObservable<System.Windows.DragEventArgs> DragEnter
        {
            // The handler is a new delegate for each subscription, and the disposable removes that
            // same instance, so -= cannot detach another subscriber's handler. OnNext runs inside
            // the event handler, so a subscriber that sets e.Effects or e.Handled before returning
            // changes what the drag operation sees. This holds only if its chain does not first
            // move delivery to another thread or a later time.
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DragEnter -= handler); }); }
        }

        /// <summary>
        /// The handler is attached with plain +=, so it is skipped when an earlier handler on the
        /// route has already set Handled. PreviewDragLeave sees the same drag before that can
        /// happen.
        /// </summary>
        public System.IObservable<System.Windows.DragEventArgs> DragLeave
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DragLeave -= handler); }); }
        }

        /// <summary>
        /// Fires repeatedly while a drag moves across the window. Setting e.Effects synchronously
        /// inside OnNext is how the window tells the drag source which effects it accepts at the
        /// current position.
        /// </summary>
        public System.IObservable<System.Windows.DragEventArgs> DragOver
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragOver += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DragOver -= handler); }); }
        }

        /// <summary>
        /// e.Data holds the dropped payload and e.Effects the effect reported back to the drag
        /// source. Both must be used inside the synchronous OnNext to influence the result of the
        /// drag.
        /// </summary>
        public System.IObservable<System.Windows.DragEventArgs> Drop
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.Drop += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Drop -= handler); }); }
        }

        /// <summary>
        /// DependencyPropertyChangedEventArgs is a struct that carries OldValue and NewValue as
        /// objects, here boxed bools of Focusable. This is a plain CLR event, not a routed one, so
        /// it has no Handled flag and no handler can hide it from this stream.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> FocusableChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.FocusableChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.FocusableChanged -= handler); }); }
        }

        /// <summary>
        /// Raised on the drag source while a drag it started is running. To customise the cursor, a
        /// subscriber sets e.UseDefaultCursors to false, sets the cursor itself and marks
        /// e.Handled, all inside OnNext.
        /// </summary>
        public System.IObservable<System.Windows.GiveFeedbackEventArgs> GiveFeedback
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs => { System.Windows.GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); _data.GiveFeedback += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GiveFeedback -= handler); }); }
        }

        /// <summary>
        /// Logical focus entering the window or one of its descendants bubbles up here. The sender
        /// is dropped, so the element that gained focus has to be read from e.OriginalSource.
        /// </summary>
        public System.IObservable<System.Windows.RoutedEventArgs> GotFocus
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotFocus -= handler); }); }
        }

        /// <summary>
        /// e.OldFocus and e.NewFocus name the elements on each side of the keyboard focus move.
        /// This bubbling form only reports the move, while handling the preview counterpart cancels
        /// it.
        /// </summary>
        public System.IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotKeyboardFocus -= handler); }); }
        }

        /// <summary>
        /// MouseEventArgs gives the pointer position only through e.GetPosition with a chosen
        /// reference element. The element that took capture is e.OriginalSource, because the sender
        /// is not forwarded.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotMouseCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotMouseCapture -= handler); }); }
        }

        /// <summary>
        /// e.StylusDevice identifies which stylus took capture, so a subscriber handling several
        /// devices filters on it in its own chain.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotStylusCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotStylusCapture -= handler); }); }
        }

        /// <summary>
        /// Touch events are declared with the generic EventHandler&lt;TouchEventArgs&gt; rather
        /// than a dedicated delegate type. The handler type in this getter has to match that
        /// declaration, and e.TouchDevice tells one finger from another.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.GotTouchCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotTouchCapture -= handler); }); }
        }

        /// <summary>
        /// Raised only when the effective IsEnabled value actually changes, so setting the same
        /// value again produces nothing. (bool)e.NewValue gives the state after the change.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsEnabledChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsEnabledChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsEnabledChanged -= handler); }); }
        }

        /// <summary>
        /// Reports transitions of IsHitTestVisible as boxed bools in OldValue and NewValue.
        /// Repeated assignments of the same value raise nothing.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsHitTestVisibleChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler); }); }
        }

        /// <summary>
        /// True only while the window element itself holds keyboard focus. When focus moves into a
        /// child, this reports false even though focus is still inside the window.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsKeyboardFocusedChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler); }); }
        }

        /// <summary>
        /// Stays true while focus is on the window or any descendant. Moving focus between two
        /// children inside the window therefore raises nothing here, unlike
        /// IsKeyboardFocusedChanged.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsKeyboardFocusWithinChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler); }); }
        }

        /// <summary>
        /// Tracks capture held by the window element itself. Capture taken by a child shows up only
        /// in IsMouseCaptureWithinChanged.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseCapturedChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseCapturedChanged -= handler); }); }
        }

        /// <summary>
        /// True while the window or any descendant holds mouse capture. Capture passing from one
        /// descendant to another produces no event.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseCaptureWithinChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler); }); }
        }

        /// <summary>
        /// Directly over means the topmost element under the pointer. This turns false as soon as
        /// the pointer moves onto a child, even though the pointer is still inside the window.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseDirectlyOverChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler); }); }
        }

        /// <summary>
        /// Stylus counterpart of IsMouseCapturedChanged. It covers only capture held by the window
        /// element itself.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusCapturedChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusCapturedChanged -= handler); }); }
        }

        /// <summary>
        /// Includes capture held by any descendant, so capture moving between descendants raises
        /// nothing.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusCaptureWithinChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler); }); }
        }

        /// <summary>
        /// Follows the same topmost-element rule as IsMouseDirectlyOverChanged, applied to the
        /// stylus.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusDirectlyOverChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler); }); }
        }

        /// <summary>
        /// IsVisible is computed, not assigned: it depends on Visibility and on whether the window
        /// is shown. Showing and hiding the window therefore surface here as NewValue true or
        /// false.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsVisibleChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsVisibleChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsVisibleChanged -= handler); }); }
        }

        /// <summary>
        /// When Alt is involved, e.Key reads Key.System and the actual key is in e.SystemKey, so
        /// comparing e.Key alone misses Alt combinations. Keys that a focused child already marked
        /// handled never reach this plain += handler.
        /// </summary>
        public System.IObservable<System.Windows.Input.KeyEventArgs> KeyDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.KeyDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.KeyDown -= handler); }); }
        }

        /// <summary>
        /// The same Key.System rule applies as for KeyDown. Pairing this stream with KeyDown on
        /// e.Key lets a subscriber track which keys are held.
        /// </summary>
        public System.IObservable<System.Windows.Input.KeyEventArgs> KeyUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.KeyUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.KeyUp -= handler); }); }
        }

        /// <summary>
        /// Carries only EventArgs. WPF raises LayoutUpdated whenever any layout pass on the
        /// dispatcher completes, not only when this window's layout changes, so subscribers can
        /// receive many events unrelated to the window.
        /// </summary>
        public System.IObservable<System.EventArgs> LayoutUpdated
        {
            get { return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.LayoutUpdated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LayoutUpdated -= handler); }); }
        }

        /// <summary>
        /// Counterpart of GotFocus. The element losing logical focus is e.OriginalSource.
        /// </summary>
        public System.IObservable<System.Windows.RoutedEventArgs> LostFocus
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostFocus -= handler); }); }
        }

        /// <summary>
        /// e.NewFocus can be null when keyboard focus leaves the application's elements altogether,
        /// so subscribers reading it need a null check.
        /// </summary>
        public System.IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostKeyboardFocus -= handler); }); }
        }

        /// <summary>
        /// Raised both when capture is released on purpose and when the system takes it away. A
        /// drag tracked through MouseMove should therefore end here as well as on button release.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostMouseCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostMouseCapture -= handler); }); }
        }

        /// <summary>
        /// Stylus counterpart of LostMouseCapture. e.StylusDevice identifies which device lost
        /// capture.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostStylusCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostStylusCapture -= handler); }); }
        }

        /// <summary>
        /// Uses the generic EventHandler&lt;TouchEventArgs&gt;, like the other touch streams, and
        /// e.TouchDevice names the finger whose capture ended.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.LostTouchCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostTouchCapture -= handler); }); }
        }

        /// <summary>
        /// e.BoundaryFeedback holds the part of a manipulation that went past a limit. Setting
        /// e.Handled inside OnNext stops the default effect of moving the window in response.
        /// </summary>
        public System.IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationBoundaryFeedback += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler); }); }
        }

        /// <summary>
        /// e.TotalManipulation and e.FinalVelocities describe the finished gesture, including any
        /// inertia phase that ran before it ended.
        /// </summary>
        public System.IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationCompleted += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationCompleted -= handler); }); }
        }

        /// <summary>
        /// Manipulation events are raised only when IsManipulationEnabled is true on the touched
        /// element. e.DeltaManipulation holds the change since the previous event and
        /// e.CumulativeManipulation the total since the gesture started.
        /// </summary>
        public System.IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationDelta += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationDelta -= handler); }); }
        }

        /// <summary>
        /// The inertia phase is shaped by setting decelerations on e.TranslationBehavior,
        /// e.RotationBehavior or e.ExpansionBehavior, and this must happen inside the synchronous
        /// OnNext.
        /// </summary>
        public System.IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationInertiaStarting += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationInertiaStarting -= handler); }); }
        }

        /// <summary>
        /// e.ManipulationOrigin gives the starting point relative to the manipulation container
        /// chosen during ManipulationStarting.
        /// </summary>
        public System.IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationStarted += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationStarted -= handler); }); }
        }

        /// <summary>
        /// e.ManipulationContainer and e.Mode must be set here, synchronously, before the
        /// manipulation begins. Values assigned after OnNext returns come too late to take effect.
        /// </summary>
        public System.IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>(obs => { System.EventHandler<System.Windows.Input.ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationStarting += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationStarting -= handler); }); }
        }

        /// <summary>
        /// e.ChangedButton says which button went down, and e.ClickCount counts rapid clicks. For
        /// example, ClickCount 2 marks the second press of a double click.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseDown -= handler); }); }
        }

        /// <summary>
        /// MouseEnter is a direct event raised only on the element itself, so it does not bubble up
        /// from children. Moving the pointer onto a child of the window raises nothing here.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseEventArgs> MouseEnter
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseEnter -= handler); }); }
        }

        /// <summary>
        /// A direct event like MouseEnter, raised once when the pointer leaves the window element,
        /// with no bubbling from children.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseEventArgs> MouseLeave
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeave -= handler); }); }
        }

        /// <summary>
        /// Carries the same MouseButtonEventArgs as MouseDown, limited to the left button. Buttons
        /// mark this event handled, so clicks on them never reach this plain += handler;
        /// PreviewMouseLeftButtonDown still sees them.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeftButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeftButtonDown -= handler); }); }
        }

        /// <summary>
        /// Left-button release. It can arrive without a matching press on the window when the press
        /// happened elsewhere and the pointer was released over the window.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeftButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeftButtonUp -= handler); }); }
        }

        /// <summary>
        /// Fires at a high rate. Operators such as Sample or Throttle reduce the work but can move
        /// OnNext off the UI thread, after which e can no longer influence routing.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseEventArgs> MouseMove
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseMove -= handler); }); }
        }

        /// <summary>
        /// Right-button press, with the same ClickCount and ChangedButton data as MouseDown.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseRightButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseRightButtonDown -= handler); }); }
        }

        /// <summary>
        /// An unhandled right-button release is what makes WPF raise ContextMenuOpening. Marking
        /// this event handled inside OnNext suppresses that request.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseRightButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseRightButtonUp -= handler); }); }
        }

        /// <summary>
        /// Fires for any button release. e.ChangedButton tells which button was released, and
        /// e.ButtonState at that moment reads Released.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseUp -= handler); }); }
        }

        /// <summary>
        /// e.Delta is positive when the wheel turns away from the user, in steps of 120 per notch
        /// on a standard wheel. For example, Delta 240 means two notches forward and -120 one notch
        /// back.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs => { System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseWheel += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseWheel -= handler); }); }
        }

        /// <summary>
        /// Tunnels from the window toward the target before the bubbling DragEnter. Setting Handled
        /// here keeps the bubbling event from reaching handlers attached with plain +=.
        /// </summary>
        public System.IObservable<System.Windows.DragEventArgs> PreviewDragEnter
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragEnter -= handler); }); }
        }

        /// <summary>
        /// Preview form of DragLeave, raised on the way down before any child sees the event.
        /// </summary>
        public System.IObservable<System.Windows.DragEventArgs> PreviewDragLeave
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragLeave -= handler); }); }
        }

        /// <summary>
        /// Preview form of DragOver. Setting e.Effects here decides the effects before descendants
        /// get a chance to set them.
        /// </summary>
        public System.IObservable<System.Windows.DragEventArgs> PreviewDragOver
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragOver += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragOver -= handler); }); }
        }

        /// <summary>
        /// Preview form of Drop. Handling it here keeps descendants' plain Drop handlers from
        /// running.
        /// </summary>
        public System.IObservable<System.Windows.DragEventArgs> PreviewDrop
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDrop += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDrop -= handler); }); }
        }

        /// <summary>
        /// Preview form of GiveFeedback, raised on the drag source before the bubbling event.
        /// </summary>
        public System.IObservable<System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs => { System.Windows.GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewGiveFeedback += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewGiveFeedback -= handler); }); }
        }

        /// <summary>
        /// Setting e.Handled inside OnNext cancels the focus change, so focus stays where it was
        /// and GotKeyboardFocus is not raised.
        /// </summary>
        public System.IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewGotKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler); }); }
        }

        /// <summary>
        /// Tunnels from the window down before any child sees the key. It therefore catches keys a
        /// focused text box would handle in KeyDown, and setting Handled here stops the key from
        /// reaching the child at all.
        /// </summary>
        public System.IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewKeyDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewKeyDown -= handler); }); }
        }

        /// <summary>
        /// Preview form of KeyUp, with the same Key.System rule for Alt combinations.
        /// </summary>
        public System.IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewKeyUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewKeyUp -= handler); }); }
        }

        /// <summary>
        /// Setting e.Handled inside OnNext keeps keyboard focus on its current element, cancelling
        /// the move.
        /// </summary>
        public System.IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewLostKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler); }); }
        }

        /// <summary>
        /// The route order for one press is PreviewMouseDown tunnelling down, then MouseDown
        /// bubbling up. A Handled set here hides the bubbling event from every plain += handler.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseDown -= handler); }); }
        }

        /// <summary>
        /// Sees left-button presses even on controls that mark MouseLeftButtonDown handled, because
        /// it runs before them.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseLeftButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler); }); }
        }

        /// <summary>
        /// Preview form of MouseLeftButtonUp, raised on the way down before descendants see the
        /// release.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseLeftButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler); }); }
        }

        /// <summary>
        /// Preview form of MouseMove, with the same high rate. Heavy work here delays every child's
        /// input handling too.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseMove -= handler); }); }
        }

        /// <summary>
        /// Preview form of MouseRightButtonDown, raised before descendants see the press.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseRightButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler); }); }
        }

        /// <summary>
        /// Preview form of MouseRightButtonUp. Handling it here also prevents the bubbling release
        /// that would request a context menu.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseRightButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler); }); }
        }

        /// <summary>
        /// Preview form of MouseUp for every button.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseUp -= handler); }); }
        }

        /// <summary>
        /// Scrolling controls mark MouseWheel handled, but this preview stream still sees those
        /// wheel turns, with the same Delta convention.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs => { System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseWheel += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseWheel -= handler); }); }
        }

        /// <summary>
        /// Preview form of QueryContinueDrag, raised on the drag source before the bubbling event.
        /// </summary>
        public System.IObservable<System.Windows.QueryContinueDragEventArgs> PreviewQueryContinueDrag
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs => { System.Windows.QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewQueryContinueDrag += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler); }); }
        }

        /// <summary>
        /// e.StylusButton identifies which barrel button was pressed.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusButtonDown -= handler); }); }
        }

        /// <summary>
        /// Release counterpart of PreviewStylusButtonDown.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusButtonUp -= handler); }); }
        }

        /// <summary>
        /// StylusDownEventArgs adds e.TapCount, so a subscriber can tell single from repeated taps.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs => { System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusDown -= handler); }); }
        }

        /// <summary>
        /// Raised while the stylus moves within detection range without touching the surface.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusInAirMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusInAirMove -= handler); }); }
        }

        /// <summary>
        /// Raised when a stylus comes within detection range of the digitizer over the window.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusInRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusInRange -= handler); }); }
        }

        /// <summary>
        /// Movement while the stylus touches the surface, at a high rate like PreviewMouseMove.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusMove -= handler); }); }
        }

        /// <summary>
        /// Raised when the stylus leaves detection range, ending any in-air tracking.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusOutOfRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler); }); }
        }

        /// <summary>
        /// e.SystemGesture names the recognised gesture, such as a tap or a flick.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs => { System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusSystemGesture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler); }); }
        }

        /// <summary>
        /// Preview form of StylusUp, raised before descendants see the stylus lift.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusUp -= handler); }); }
        }

        /// <summary>
        /// e.Text holds the composed text. Setting Handled inside OnNext, for example when the text
        /// contains a character a field must reject, stops it from reaching the focused text
        /// control.
        /// </summary>
        public System.IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs => { System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewTextInput += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTextInput -= handler); }); }
        }

        /// <summary>
        /// Touch preview events run before the bubbling touch events and before any mouse events
        /// promoted from the same touch.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchDown -= handler); }); }
        }

        /// <summary>
        /// Preview form of TouchMove. e.GetTouchPoint gives the position relative to a chosen
        /// element.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchMove -= handler); }); }
        }

        /// <summary>
        /// Preview form of TouchUp for the finger named by e.TouchDevice.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchUp -= handler); }); }
        }

        /// <summary>
        /// The drag source decides how a drag continues by setting e.Action inside OnNext. For
        /// example, setting e.Action to Cancel when e.EscapePressed is true aborts the drag.
        /// </summary>
        public System.IObservable<System.Windows.QueryContinueDragEventArgs> QueryContinueDrag
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs => { System.Windows.QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); _data.QueryContinueDrag += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.QueryContinueDrag -= handler); }); }
        }

        /// <summary>
        /// Setting e.Cursor and marking e.Handled inside OnNext chooses the cursor shown over the
        /// window. Without Handled, elements further along the route can replace it.
        /// </summary>
        public System.IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.QueryCursorEventArgs>(obs => { System.Windows.Input.QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e); _data.QueryCursor += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.QueryCursor -= handler); }); }
        }

        /// <summary>
        /// Bubbling form of the stylus button press, skipped when a descendant already marked it
        /// handled.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusButtonDown -= handler); }); }
        }

        /// <summary>
        /// Bubbling form of the stylus button release.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusButtonUp -= handler); }); }
        }

        /// <summary>
        /// Bubbling stylus contact with e.TapCount available.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs => { System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusDown -= handler); }); }
        }

        /// <summary>
        /// Raised when the stylus enters the bounds of the window element.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> StylusEnter
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusEnter -= handler); }); }
        }

        /// <summary>
        /// Bubbling form of in-air stylus movement.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusInAirMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusInAirMove -= handler); }); }
        }

        /// <summary>
        /// Bubbling form of PreviewStylusInRange.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> StylusInRange
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusInRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusInRange -= handler); }); }
        }

        /// <summary>
        /// Raised when the stylus leaves the bounds of the window element.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> StylusLeave
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusLeave -= handler); }); }
        }

        /// <summary>
        /// Bubbling form of stylus movement while in contact with the surface.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> StylusMove
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusMove -= handler); }); }
        }

        /// <summary>
        /// Bubbling form of PreviewStylusOutOfRange.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusOutOfRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusOutOfRange -= handler); }); }
        }

        /// <summary>
        /// Bubbling form carrying e.SystemGesture.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs => { System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusSystemGesture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusSystemGesture -= handler); }); }
        }

        /// <summary>
        /// Raised when the stylus lifts off the surface.
        /// </summary>
        public System.IObservable<System.Windows.Input.StylusEventArgs> StylusUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusUp -= handler); }); }
        }

        /// <summary>
        /// Text controls usually mark TextInput handled, so typing into them rarely reaches this
        /// plain += handler. PreviewTextInput is the stream that sees that text.
        /// </summary>
        public System.IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs => { System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); _data.TextInput += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TextInput -= handler); }); }
        }

        /// <summary>
        /// If a touch event is handled, WPF does not promote that touch to mouse events. Marking
        /// e.Handled inside OnNext therefore also removes the matching MouseDown.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> TouchDown
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchDown -= handler); }); }
        }

        /// <summary>
        /// Raised when a touch moves into the bounds of the window element.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> TouchEnter
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchEnter -= handler); }); }
        }

        /// <summary>
        /// Raised when a touch moves out of the bounds of the window element.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> TouchLeave
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchLeave -= handler); }); }
        }

        /// <summary>
        /// Movement of the finger named by e.TouchDevice while it stays down.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> TouchMove
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchMove -= handler); }); }
        }

        /// <summary>
        /// Ends the touch contact. It pairs with TouchDown through e.TouchDevice.
        /// </summary>
        public System.IObservable<System.Windows.Input.TouchEventArgs> TouchUp
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchUp -= handler); }); }
        }

        /// <summary>
        /// Raised after the context menu closes; e.Source tells which element owned it.
        /// </summary>
        public System.IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs => { System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); _data.ContextMenuClosing += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ContextMenuClosing -= handler); }); }
        }

        /// <summary>
        /// Setting e.Handled inside OnNext suppresses the menu. e.CursorLeft and e.CursorTop are -1
        /// when the menu was requested from the keyboard rather than with the mouse.
        /// </summary>
        public System.IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs => { System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); _data.ContextMenuOpening += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ContextMenuOpening -= handler); }); }
        }

        /// <summary>
        /// Also raised when an inherited DataContext changes, not only when it is set on the
        /// window. e.OldValue and e.NewValue hold the previous and current contexts.
        /// </summary>
        public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> DataContextChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.DataContextChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DataContextChanged -= handler); }); }
        }

        /// <summary>
        /// Raised once, when the window finishes initialisation. A subscription made after that
        /// point never receives a value, because these streams do not replay.
        /// </summary>
        public System.IObservable<System.EventArgs> Initialized
        {
            get { return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.Initialized += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Initialized -= handler); }); }
        }

        /// <summary>
        /// Loaded can be raised more than once if the window leaves and re-enters the visual tree,
        /// so subscribers doing one-time setup usually add Take(1).
        /// </summary>
        public System.IObservable<System.Windows.RoutedEventArgs> Loaded
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.Loaded += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Loaded -= handler); }); }
        }

        /// <summary>
        /// e.TargetObject and e.TargetRect say what wants to be scrolled into view. Marking
        /// e.Handled inside OnNext stops ancestor scroll viewers from acting on it.
        /// </summary>
        public System.IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.RequestBringIntoViewEventArgs>(obs => { System.Windows.RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e); _data.RequestBringIntoView += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.RequestBringIntoView -= handler); }); }
        }

        /// <summary>
        /// e.PreviousSize and e.NewSize give both sizes. For example, going from 400x300 to 400x350
        /// sets e.HeightChanged true and e.WidthChanged false.
        /// </summary>
        public System.IObservable<System.Windows.SizeChangedEventArgs> SizeChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.SizeChangedEventArgs>(obs => { System.Windows.SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.SizeChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.SizeChanged -= handler); }); }
        }

        /// <summary>
        /// Raised only for bindings that set NotifyOnSourceUpdated, so a binding without that flag
        /// produces no values here.
        /// </summary>
        public System.IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs => { System.EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); _data.SourceUpdated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.SourceUpdated -= handler); }); }
        }

        /// <summary>
        /// Raised only for bindings that set NotifyOnTargetUpdated, after the binding writes to the
        /// target property.
        /// </summary>
        public System.IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs => { System.EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TargetUpdated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TargetUpdated -= handler); }); }
        }

        /// <summary>
        /// Raised when a tooltip on the window or one of its descendants closes.
        /// </summary>
        public System.IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipClosing
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs => { System.Windows.Controls.ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); _data.ToolTipClosing += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ToolTipClosing -= handler); }); }
        }

        /// <summary>
        /// Setting e.Handled inside OnNext prevents the tooltip from opening.
        /// </summary>
        public System.IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipOpening
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs => { System.Windows.Controls.ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); _data.ToolTipOpening += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ToolTipOpening -= handler); }); }
        }

        /// <summary>
        /// Can be raised more than once, like Loaded. It does not end any stream here, so
        /// subscriptions stay attached afterwards.
        /// </summary>
        public System.IObservable<System.Windows.RoutedEventArgs> Unloaded
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.Unloaded += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Unloaded -= handler); }); }
        }

        /// <summary>
        /// On a double click the window still receives two MouseDown events, the second with
        /// ClickCount 2. This stream adds one extra notification alongside that second press.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseDoubleClick += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseDoubleClick -= handler); }); }
        }

        /// <summary>
        /// Preview counterpart of MouseDoubleClick, raised before the bubbling notification.
        /// </summary>
        public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseDoubleClick += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler); }); }
        }

        /// <summary>
        /// Carries only EventArgs. It is raised each time the window becomes the foreground window,
        /// not just the first time.
        /// </summary>
        public System.IObservable<System.EventArgs> Activated
        {
            get { return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.Activated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Activated -= handler); }); }
        }

        /// <summary>
        /// After Closed fires the window cannot be shown again, yet none of these streams
        /// completes. A pattern such as stream.TakeUntil(events.Closed) makes a subscription end
        /// with the window.
        /// </summary>
        public System.IObservable<System.EventArgs> Closed
        {
            get { return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.Closed += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Closed -= handler); }); }
        }

        /// <summary>
        /// Setting e.Cancel to true inside the synchronous OnNext keeps the window open. A value
        /// set later, for example after an await or a scheduler hop, comes too late.
        /// </summary>
        public System.IObservable<System.ComponentModel.CancelEventArgs> Closing
        {
            get { return System.Reactive.Linq.Observable.Create<System.ComponentModel.CancelEventArgs>(obs => { System.ComponentModel.CancelEventHandler handler = (sender, e) => obs.OnNext(e); _data.Closing += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Closing -= handler); }); }
        }

        /// <summary>
        /// Raised after the window's content is first rendered. As with Initialized, a late
        /// subscription receives nothing.
        /// </summary>
        public System.IObservable<System.EventArgs> ContentRendered
        {
            get { return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.ContentRendered += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ContentRendered -= handler); }); }
        }

        /// <summary>
        /// Raised each time the window loses foreground status, mirroring Activated.
        /// </summary>
        public System.IObservable<System.EventArgs> Deactivated
        {
            get { return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.Deactivated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Deactivated -= handler); }); }
        }

        /// <summary>
        /// e.OldDpi and e.NewDpi give the scale before and after the window moves to a monitor with
        /// a different DPI setting.
        /// </summary>
        public System.IObservable<System.Windows.DpiChangedEventArgs> DpiChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.Windows.DpiChangedEventArgs>(obs => { System.Windows.DpiChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.DpiChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DpiChanged -= handler); }); }
        }

        /// <summary>
        /// Carries no position. The sender is dropped, so a subscriber reads Left and Top from its
        /// own reference to the window.
        /// </summary>
        public System.IObservable<System.EventArgs> LocationChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.LocationChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LocationChanged -= handler); }); }
        }

        /// <summary>
        /// Raised once, when the window's native handle is created. It must be subscribed before
        /// the window is shown, or the value is missed.
        /// </summary>
        public System.IObservable<System.EventArgs> SourceInitialized
        {
            get { return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.SourceInitialized += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.SourceInitialized -= handler); }); }
        }

        /// <summary>
        /// Carries no state. A subscriber reads WindowState from its own window reference to learn
        /// whether the window is now minimised, maximised or normal.
        /// </summary>
        public System.IObservable<System.EventArgs> StateChanged
        {
            get { return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs => { System.EventHandler handler = (sender, e) => obs.OnNext(e); _data.StateChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StateChanged -= handler); }); }
        }
    }
}
