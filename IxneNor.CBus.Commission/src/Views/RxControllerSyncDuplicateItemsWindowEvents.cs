/*
 * Exposes every WPF event of a ControllerSyncDuplicateItemsWindow as a Reactive Extensions
 * observable, one read-only property per event. Each property builds a cold observable with
 * Observable.Create, so nothing is attached to the window until Subscribe is called. Each
 * subscription attaches its own handler, and disposing that subscription detaches only that
 * handler. Handlers forward the event arguments and drop the sender. They only ever call OnNext,
 * so no sequence completes or errors on its own. The window passed to the constructor is the only
 * shared state, and it is read when a subscription starts.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Creating an instance attaches nothing to the window, so several instances over the same
    /// window can exist side by side without affecting each other or the window.
    /// </summary>
    internal class RxControllerSyncDuplicateItemsWindowEvents
    {
        /// <summary>
        /// This is the window that every property forwards from. It is read inside each subscribe
        /// body rather than at property access, and being readonly it cannot be swapped after
        /// construction.
        /// </summary>
        private readonly ControllerSyncDuplicateItemsWindow _data;

        /// <summary>
        /// The argument is stored without a check. A null window does not fail here; it fails
        /// later, as a NullReferenceException thrown from Subscribe when the handler is added.
        /// </summary>
        public RxControllerSyncDuplicateItemsWindowEvents(ControllerSyncDuplicateItemsWindow data)
        {
            _data = data;
        }

        /// <summary>
        /// The property is expression-bodied, so every read builds a new observable. Two reads give
        /// independent but equivalent sequences. Observable.Create defers this body until
        /// Subscribe, so two subscribers attach two handlers, and one drag entering the window then
        /// yields one OnNext on each.
        /// </summary>
        public IObservable<DragEventArgs> DragEnter => Observable.Create<DragEventArgs>(obs =>
        {
            // The handler is kept in a local because the identical delegate instance must be
            // passed to -= later. A new lambda written inside the dispose action would compare
            // unequal and leave this one attached. OnNext runs synchronously inside the event, so
            // a subscriber without ObserveOn can still set e.Effects or e.Handled before routing
            // continues.
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DragEnter += handler;
            // Disposable.Create runs the removal only on the first Dispose. Until then the window
            // holds the handler, and through it the observer, which can keep the subscriber alive
            // as long as the window lives.
            return Disposable.Create(() => _data.DragEnter -= handler);
        });

        /// <summary>
        /// DragLeave is a separate sequence from DragEnter, so pairing the two, for example by
        /// mapping each to a bool and merging them, is left to the subscriber.
        /// </summary>
        public IObservable<DragEventArgs> DragLeave => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DragLeave += handler;
            return Disposable.Create(() => _data.DragLeave -= handler);
        });

        /// <summary>
        /// DragOver is raised again for every pointer move during a drag over the window, so work
        /// in a subscriber runs at that rate. Setting e.Effects here decides the feedback the drag
        /// source receives.
        /// </summary>
        public IObservable<DragEventArgs> DragOver => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DragOver += handler;
            return Disposable.Create(() => _data.DragOver -= handler);
        });

        /// <summary>
        /// e.Data holds the dragged data object. It is meant to be read inside OnNext, while the
        /// drop is still being raised.
        /// </summary>
        public IObservable<DragEventArgs> Drop => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Drop += handler;
            return Disposable.Create(() => _data.Drop -= handler);
        });

        /// <summary>
        /// FocusableChanged is a plain CLR event on a dependency property, not a routed one, so
        /// there is no Handled flag. DependencyPropertyChangedEventArgs is a struct, so each
        /// subscriber receives its own copy of OldValue and NewValue.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.FocusableChanged += handler;
            return Disposable.Create(() => _data.FocusableChanged -= handler);
        });

        /// <summary>
        /// GiveFeedback is raised on the drag source. A subscriber shows its own cursor by setting
        /// e.UseDefaultCursors to false and e.Handled to true, which takes effect because OnNext
        /// runs inside the handler.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> GiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GiveFeedback += handler;
            return Disposable.Create(() => _data.GiveFeedback -= handler);
        });

        /// <summary>
        /// GotFocus is the bubbling logical-focus event, so it also fires when any child inside the
        /// window gains focus. e.OriginalSource names the element that did.
        /// </summary>
        public IObservable<RoutedEventArgs> GotFocus => Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GotFocus += handler;
            return Disposable.Create(() => _data.GotFocus -= handler);
        });

        /// <summary>
        /// The arguments carry OldFocus and NewFocus. This is the bubbling partner of
        /// PreviewGotKeyboardFocus, which reaches the window first.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GotKeyboardFocus += handler;
            return Disposable.Create(() => _data.GotKeyboardFocus -= handler);
        });

        /// <summary>
        /// GotMouseCapture bubbles, so capture taken by a child also shows up here. The handler's
        /// delegate type must match the event exactly, or the += does not compile.
        /// </summary>
        public IObservable<MouseEventArgs> GotMouseCapture => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GotMouseCapture += handler;
            return Disposable.Create(() => _data.GotMouseCapture -= handler);
        });

        /// <summary>
        /// This is the pen counterpart of GotMouseCapture and passes StylusEventArgs.
        /// </summary>
        public IObservable<StylusEventArgs> GotStylusCapture => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.GotStylusCapture += handler;
            return Disposable.Create(() => _data.GotStylusCapture -= handler);
        });

        /// <summary>
        /// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; instead of a dedicated
        /// delegate type, which is why the handler is declared with that type.
        /// </summary>
        public IObservable<TouchEventArgs> GotTouchCapture => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.GotTouchCapture += handler;
            return Disposable.Create(() => _data.GotTouchCapture -= handler);
        });

        /// <summary>
        /// The old and new bool values arrive boxed as object in OldValue and NewValue, so they
        /// must be cast before use.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsEnabledChanged += handler;
            return Disposable.Create(() => _data.IsEnabledChanged -= handler);
        });

        /// <summary>
        /// Like every Is...Changed sequence here, this event is not routed, so it is raised only
        /// for this window's own property, never for children.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsHitTestVisibleChanged += handler;
            return Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler);
        });

        /// <summary>
        /// This value is true only while the window itself holds keyboard focus. Focus on a child
        /// inside it is reported by IsKeyboardFocusWithinChanged instead.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsKeyboardFocusedChanged += handler;
            return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler);
        });

        /// <summary>
        /// This turns true when focus enters the window's subtree and false when it leaves it
        /// entirely. Moving focus between two children raises nothing here.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsKeyboardFocusWithinChanged += handler;
            return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler);
        });

        /// <summary>
        /// This reports capture held by the window itself. Capture by a child is reported by
        /// IsMouseCaptureWithinChanged.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsMouseCapturedChanged += handler;
            return Disposable.Create(() => _data.IsMouseCapturedChanged -= handler);
        });

        /// <summary>
        /// This changes only when capture enters or leaves the window's subtree as a whole.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsMouseCaptureWithinChanged += handler;
            return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler);
        });

        /// <summary>
        /// IsMouseDirectlyOver is true only when the window is the topmost element hit. Pointing at
        /// a child turns it false even though the pointer is still over the window.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsMouseDirectlyOverChanged += handler;
            return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler);
        });

        /// <summary>
        /// This is the pen counterpart of IsMouseCapturedChanged, for capture held by the window
        /// itself.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsStylusCapturedChanged += handler;
            return Disposable.Create(() => _data.IsStylusCapturedChanged -= handler);
        });

        /// <summary>
        /// This is the pen counterpart of IsMouseCaptureWithinChanged and covers capture anywhere
        /// in the subtree.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsStylusCaptureWithinChanged += handler;
            return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler);
        });

        /// <summary>
        /// This is the pen counterpart of IsMouseDirectlyOverChanged. A child under the pen makes
        /// it false.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsStylusDirectlyOverChanged += handler;
            return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler);
        });

        /// <summary>
        /// IsVisible is computed, so it changes when the window is shown or hidden, not only when
        /// its Visibility property is set.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.IsVisibleChanged += handler;
            return Disposable.Create(() => _data.IsVisibleChanged -= handler);
        });

        /// <summary>
        /// KeyDown bubbles from the focused element up to the window. Because += registers without
        /// handledEventsToo, keys already marked handled by a child control never reach this
        /// sequence.
        /// </summary>
        public IObservable<KeyEventArgs> KeyDown => Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.KeyDown += handler;
            return Disposable.Create(() => _data.KeyDown -= handler);
        });

        /// <summary>
        /// For a held key, KeyDown repeats with e.IsRepeat set, while KeyUp arrives once on
        /// release.
        /// </summary>
        public IObservable<KeyEventArgs> KeyUp => Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.KeyUp += handler;
            return Disposable.Create(() => _data.KeyUp -= handler);
        });

        /// <summary>
        /// LayoutUpdated is a CLR event raised after every layout pass on the UI thread, including
        /// passes caused by other elements. It can therefore fire far more often than this window's
        /// own changes.
        /// </summary>
        public IObservable<EventArgs> LayoutUpdated => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LayoutUpdated += handler;
            return Disposable.Create(() => _data.LayoutUpdated -= handler);
        });

        /// <summary>
        /// LostFocus bubbles like GotFocus, so it also fires when a child loses logical focus.
        /// </summary>
        public IObservable<RoutedEventArgs> LostFocus => Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LostFocus += handler;
            return Disposable.Create(() => _data.LostFocus -= handler);
        });

        /// <summary>
        /// This arrives as a separate sequence from GotKeyboardFocus. A combined focus stream has
        /// to be built by merging the two.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LostKeyboardFocus += handler;
            return Disposable.Create(() => _data.LostKeyboardFocus -= handler);
        });

        /// <summary>
        /// This fires on any loss of capture, whether code released it or capture was lost some
        /// other way.
        /// </summary>
        public IObservable<MouseEventArgs> LostMouseCapture => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LostMouseCapture += handler;
            return Disposable.Create(() => _data.LostMouseCapture -= handler);
        });

        /// <summary>
        /// This is the pen counterpart of LostMouseCapture.
        /// </summary>
        public IObservable<StylusEventArgs> LostStylusCapture => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LostStylusCapture += handler;
            return Disposable.Create(() => _data.LostStylusCapture -= handler);
        });

        /// <summary>
        /// This is the touch counterpart of LostMouseCapture. It uses the generic handler type like
        /// the other touch events.
        /// </summary>
        public IObservable<TouchEventArgs> LostTouchCapture => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.LostTouchCapture += handler;
            return Disposable.Create(() => _data.LostTouchCapture -= handler);
        });

        /// <summary>
        /// Manipulation events are raised only when IsManipulationEnabled is true on the window or
        /// on an element inside it. Otherwise these sequences stay silent.
        /// </summary>
        public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback => Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
        {
            EventHandler<ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationBoundaryFeedback += handler;
            return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler);
        });

        /// <summary>
        /// This ends a gesture that ManipulationStarting and ManipulationStarted began. The
        /// sequences are independent, so correlating them is up to the subscriber.
        /// </summary>
        public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted => Observable.Create<ManipulationCompletedEventArgs>(obs =>
        {
            EventHandler<ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationCompleted += handler;
            return Disposable.Create(() => _data.ManipulationCompleted -= handler);
        });

        /// <summary>
        /// This fires for each incremental change. e.DeltaManipulation holds the latest step, and
        /// e.CumulativeManipulation holds the total since the gesture started.
        /// </summary>
        public IObservable<ManipulationDeltaEventArgs> ManipulationDelta => Observable.Create<ManipulationDeltaEventArgs>(obs =>
        {
            EventHandler<ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationDelta += handler;
            return Disposable.Create(() => _data.ManipulationDelta -= handler);
        });

        /// <summary>
        /// Setting deceleration values on e inside OnNext configures the inertia phase that follows
        /// the touch release.
        /// </summary>
        public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting => Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
        {
            EventHandler<ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationInertiaStarting += handler;
            return Disposable.Create(() => _data.ManipulationInertiaStarting -= handler);
        });

        /// <summary>
        /// This arrives after ManipulationStarting, once the gesture's origin is known.
        /// </summary>
        public IObservable<ManipulationStartedEventArgs> ManipulationStarted => Observable.Create<ManipulationStartedEventArgs>(obs =>
        {
            EventHandler<ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationStarted += handler;
            return Disposable.Create(() => _data.ManipulationStarted -= handler);
        });

        /// <summary>
        /// This is the first event of a gesture. Setting e.ManipulationContainer or e.Mode here
        /// shapes the rest of it, and the setting only works synchronously.
        /// </summary>
        public IObservable<ManipulationStartingEventArgs> ManipulationStarting => Observable.Create<ManipulationStartingEventArgs>(obs =>
        {
            EventHandler<ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.ManipulationStarting += handler;
            return Disposable.Create(() => _data.ManipulationStarting -= handler);
        });

        /// <summary>
        /// MouseDown covers every button. The left- and right-button sequences are raised alongside
        /// it, so subscribing to both MouseDown and MouseLeftButtonDown gives two notifications for
        /// one left press.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseDown += handler;
            return Disposable.Create(() => _data.MouseDown -= handler);
        });

        /// <summary>
        /// MouseEnter and MouseLeave are direct events, raised for the window itself rather than
        /// bubbled up from children.
        /// </summary>
        public IObservable<MouseEventArgs> MouseEnter => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseEnter += handler;
            return Disposable.Create(() => _data.MouseEnter -= handler);
        });

        /// <summary>
        /// Merging this with MouseEnter gives a hover stream. The two sequences are independent.
        /// </summary>
        public IObservable<MouseEventArgs> MouseLeave => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseLeave += handler;
            return Disposable.Create(() => _data.MouseLeave -= handler);
        });

        /// <summary>
        /// e.ClickCount is 2 on the second press of a double click, which lets a subscriber detect
        /// double clicks without MouseDoubleClick.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseLeftButtonDown += handler;
            return Disposable.Create(() => _data.MouseLeftButtonDown -= handler);
        });

        /// <summary>
        /// This pairs with MouseLeftButtonDown. If capture moved elsewhere between press and
        /// release, the release may not reach this window.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseLeftButtonUp += handler;
            return Disposable.Create(() => _data.MouseLeftButtonUp -= handler);
        });

        /// <summary>
        /// This fires for every pointer move over the window. e.GetPosition(element) must be called
        /// inside OnNext, while the event is live, to get the position relative to an element.
        /// </summary>
        public IObservable<MouseEventArgs> MouseMove => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseMove += handler;
            return Disposable.Create(() => _data.MouseMove -= handler);
        });

        /// <summary>
        /// This is the right-button form of MouseLeftButtonDown. It is also raised alongside
        /// MouseDown.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseRightButtonDown += handler;
            return Disposable.Create(() => _data.MouseRightButtonDown -= handler);
        });

        /// <summary>
        /// This is the right-button release. The default context menu handling also listens to
        /// right-button input.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseRightButtonUp += handler;
            return Disposable.Create(() => _data.MouseRightButtonUp -= handler);
        });

        /// <summary>
        /// MouseUp covers every button. e.ChangedButton tells which one was released.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseUp += handler;
            return Disposable.Create(() => _data.MouseUp -= handler);
        });

        /// <summary>
        /// e.Delta is signed and commonly 120 per notch. For example, one notch away from the user
        /// gives 120, and two toward the user give -240.
        /// </summary>
        public IObservable<MouseWheelEventArgs> MouseWheel => Observable.Create<MouseWheelEventArgs>(obs =>
        {
            MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseWheel += handler;
            return Disposable.Create(() => _data.MouseWheel -= handler);
        });

        /// <summary>
        /// Preview events tunnel from the window down to the element under the pointer before the
        /// bubbling event rises back up. PreviewDragEnter therefore reaches the window before any
        /// child, and marking it handled suppresses the bubbling DragEnter.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragEnter => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewDragEnter += handler;
            return Disposable.Create(() => _data.PreviewDragEnter -= handler);
        });

        /// <summary>
        /// This is the tunnelling partner of DragLeave and is seen by the window before any child.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragLeave => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewDragLeave += handler;
            return Disposable.Create(() => _data.PreviewDragLeave -= handler);
        });

        /// <summary>
        /// This is the tunnelling partner of DragOver. It is raised at the same per-move rate
        /// during a drag.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragOver => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewDragOver += handler;
            return Disposable.Create(() => _data.PreviewDragOver -= handler);
        });

        /// <summary>
        /// Handling PreviewDrop on the window stops children from receiving Drop, which lets a
        /// subscriber take over drops onto controls that would otherwise consume them.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDrop => Observable.Create<DragEventArgs>(obs =>
        {
            DragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewDrop += handler;
            return Disposable.Create(() => _data.PreviewDrop -= handler);
        });

        /// <summary>
        /// This is the tunnelling partner of GiveFeedback, raised on the drag source.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs =>
        {
            GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewGiveFeedback += handler;
            return Disposable.Create(() => _data.PreviewGiveFeedback -= handler);
        });

        /// <summary>
        /// Setting e.Handled here cancels the focus change. That only works because OnNext runs
        /// synchronously inside the handler.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewGotKeyboardFocus += handler;
            return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler);
        });

        /// <summary>
        /// PreviewKeyDown reaches the window before the focused control. Keys the control would
        /// consume, such as Enter in a text box, are still seen here.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyDown => Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewKeyDown += handler;
            return Disposable.Create(() => _data.PreviewKeyDown -= handler);
        });

        /// <summary>
        /// This is the tunnelling partner of KeyUp, seen before the focused control handles the
        /// release.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyUp => Observable.Create<KeyEventArgs>(obs =>
        {
            KeyEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewKeyUp += handler;
            return Disposable.Create(() => _data.PreviewKeyUp -= handler);
        });

        /// <summary>
        /// This tunnels before LostKeyboardFocus. Marking it handled keeps focus on the current
        /// element.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewLostKeyboardFocus += handler;
            return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler);
        });

        /// <summary>
        /// This tunnels before MouseDown, so it is seen even when a child button consumes the
        /// click.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseDown += handler;
            return Disposable.Create(() => _data.PreviewMouseDown -= handler);
        });

        /// <summary>
        /// This reaches the window first even for clicks on child controls that handle left presses
        /// themselves.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonDown += handler;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler);
        });

        /// <summary>
        /// This is the tunnelling release of the left button.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseLeftButtonUp += handler;
            return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler);
        });

        /// <summary>
        /// This tunnels on every pointer move over the window and children, at the same rate as
        /// MouseMove.
        /// </summary>
        public IObservable<MouseEventArgs> PreviewMouseMove => Observable.Create<MouseEventArgs>(obs =>
        {
            MouseEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseMove += handler;
            return Disposable.Create(() => _data.PreviewMouseMove -= handler);
        });

        /// <summary>
        /// This is the tunnelling right-button press.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonDown += handler;
            return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler);
        });

        /// <summary>
        /// This is the tunnelling right-button release.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseRightButtonUp += handler;
            return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler);
        });

        /// <summary>
        /// This is the tunnelling form of MouseUp for any button.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseUp => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseUp += handler;
            return Disposable.Create(() => _data.PreviewMouseUp -= handler);
        });

        /// <summary>
        /// This tunnels before MouseWheel. Handling it stops scroll viewers inside the window from
        /// scrolling.
        /// </summary>
        public IObservable<MouseWheelEventArgs> PreviewMouseWheel => Observable.Create<MouseWheelEventArgs>(obs =>
        {
            MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseWheel += handler;
            return Disposable.Create(() => _data.PreviewMouseWheel -= handler);
        });

        /// <summary>
        /// This is raised on the drag source. Setting e.Action to DragAction.Cancel, for example
        /// when e.EscapePressed is true, stops the drag.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewQueryContinueDrag += handler;
            return Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler);
        });

        /// <summary>
        /// Stylus button events report barrel-button presses on the pen, not the pen tip touching
        /// down.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusButtonDown += handler;
            return Disposable.Create(() => _data.PreviewStylusButtonDown -= handler);
        });

        /// <summary>
        /// This is the release of a pen barrel button.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusButtonUp += handler;
            return Disposable.Create(() => _data.PreviewStylusButtonUp -= handler);
        });

        /// <summary>
        /// This tunnels when the pen tip touches down. e.Inverted indicates the eraser end.
        /// </summary>
        public IObservable<StylusDownEventArgs> PreviewStylusDown => Observable.Create<StylusDownEventArgs>(obs =>
        {
            StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusDown += handler;
            return Disposable.Create(() => _data.PreviewStylusDown -= handler);
        });

        /// <summary>
        /// This tunnels for pen movement while the pen hovers without touching.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInAirMove => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusInAirMove += handler;
            return Disposable.Create(() => _data.PreviewStylusInAirMove -= handler);
        });

        /// <summary>
        /// This is raised when the pen comes within detection range of the digitizer.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInRange => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusInRange += handler;
            return Disposable.Create(() => _data.PreviewStylusInRange -= handler);
        });

        /// <summary>
        /// This is raised for pen movement while the tip is down.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusMove => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusMove += handler;
            return Disposable.Create(() => _data.PreviewStylusMove -= handler);
        });

        /// <summary>
        /// This is raised when the pen leaves detection range.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusOutOfRange => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusOutOfRange += handler;
            return Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler);
        });

        /// <summary>
        /// e.SystemGesture names the recognized pen gesture, such as a tap or a drag.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusSystemGesture += handler;
            return Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler);
        });

        /// <summary>
        /// This tunnels when the pen tip lifts.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusUp => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewStylusUp += handler;
            return Disposable.Create(() => _data.PreviewStylusUp -= handler);
        });

        /// <summary>
        /// e.Text holds composed characters rather than key codes. Marking the event handled blocks
        /// the text from reaching the focused control.
        /// </summary>
        public IObservable<TextCompositionEventArgs> PreviewTextInput => Observable.Create<TextCompositionEventArgs>(obs =>
        {
            TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewTextInput += handler;
            return Disposable.Create(() => _data.PreviewTextInput -= handler);
        });

        /// <summary>
        /// This is the tunnelling touch-down. It uses the generic handler type like the other touch
        /// events.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchDown => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.PreviewTouchDown += handler;
            return Disposable.Create(() => _data.PreviewTouchDown -= handler);
        });

        /// <summary>
        /// This tunnels for each touch point movement.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchMove => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.PreviewTouchMove += handler;
            return Disposable.Create(() => _data.PreviewTouchMove -= handler);
        });

        /// <summary>
        /// This tunnels when a touch point lifts.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchUp => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.PreviewTouchUp += handler;
            return Disposable.Create(() => _data.PreviewTouchUp -= handler);
        });

        /// <summary>
        /// This is the bubbling partner of PreviewQueryContinueDrag, raised on the drag source.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> QueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs =>
        {
            QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.QueryContinueDrag += handler;
            return Disposable.Create(() => _data.QueryContinueDrag -= handler);
        });

        /// <summary>
        /// A subscriber can set e.Cursor and e.Handled to override the cursor shown over the
        /// window.
        /// </summary>
        public IObservable<QueryCursorEventArgs> QueryCursor => Observable.Create<QueryCursorEventArgs>(obs =>
        {
            QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.QueryCursor += handler;
            return Disposable.Create(() => _data.QueryCursor -= handler);
        });

        /// <summary>
        /// This bubbles after PreviewStylusButtonDown unless that event was handled.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusButtonDown += handler;
            return Disposable.Create(() => _data.StylusButtonDown -= handler);
        });

        /// <summary>
        /// This is the bubbling release of a pen barrel button.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusButtonUp += handler;
            return Disposable.Create(() => _data.StylusButtonUp -= handler);
        });

        /// <summary>
        /// This bubbles when the pen tip touches down.
        /// </summary>
        public IObservable<StylusDownEventArgs> StylusDown => Observable.Create<StylusDownEventArgs>(obs =>
        {
            StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusDown += handler;
            return Disposable.Create(() => _data.StylusDown -= handler);
        });

        /// <summary>
        /// Like MouseEnter, this is raised for the window itself when the pen enters its bounds.
        /// </summary>
        public IObservable<StylusEventArgs> StylusEnter => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusEnter += handler;
            return Disposable.Create(() => _data.StylusEnter -= handler);
        });

        /// <summary>
        /// This bubbles for hovering pen movement.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInAirMove => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusInAirMove += handler;
            return Disposable.Create(() => _data.StylusInAirMove -= handler);
        });

        /// <summary>
        /// This bubbles when the pen comes into range.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInRange => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusInRange += handler;
            return Disposable.Create(() => _data.StylusInRange -= handler);
        });

        /// <summary>
        /// This is raised when the pen leaves the window's bounds.
        /// </summary>
        public IObservable<StylusEventArgs> StylusLeave => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusLeave += handler;
            return Disposable.Create(() => _data.StylusLeave -= handler);
        });

        /// <summary>
        /// This bubbles for pen movement with the tip down.
        /// </summary>
        public IObservable<StylusEventArgs> StylusMove => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusMove += handler;
            return Disposable.Create(() => _data.StylusMove -= handler);
        });

        /// <summary>
        /// This bubbles when the pen goes out of range.
        /// </summary>
        public IObservable<StylusEventArgs> StylusOutOfRange => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusOutOfRange += handler;
            return Disposable.Create(() => _data.StylusOutOfRange -= handler);
        });

        /// <summary>
        /// This bubbles after PreviewStylusSystemGesture.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs =>
        {
            StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusSystemGesture += handler;
            return Disposable.Create(() => _data.StylusSystemGesture -= handler);
        });

        /// <summary>
        /// This bubbles when the pen tip lifts.
        /// </summary>
        public IObservable<StylusEventArgs> StylusUp => Observable.Create<StylusEventArgs>(obs =>
        {
            StylusEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StylusUp += handler;
            return Disposable.Create(() => _data.StylusUp -= handler);
        });

        /// <summary>
        /// A text box marks this event handled, so text typed into one does not reach this
        /// sequence. PreviewTextInput sees it first.
        /// </summary>
        public IObservable<TextCompositionEventArgs> TextInput => Observable.Create<TextCompositionEventArgs>(obs =>
        {
            TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.TextInput += handler;
            return Disposable.Create(() => _data.TextInput -= handler);
        });

        /// <summary>
        /// This is the bubbling touch-down.
        /// </summary>
        public IObservable<TouchEventArgs> TouchDown => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchDown += handler;
            return Disposable.Create(() => _data.TouchDown -= handler);
        });

        /// <summary>
        /// This is raised when a touch point enters the window's bounds.
        /// </summary>
        public IObservable<TouchEventArgs> TouchEnter => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchEnter += handler;
            return Disposable.Create(() => _data.TouchEnter -= handler);
        });

        /// <summary>
        /// This is raised when a touch point leaves the window's bounds.
        /// </summary>
        public IObservable<TouchEventArgs> TouchLeave => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchLeave += handler;
            return Disposable.Create(() => _data.TouchLeave -= handler);
        });

        /// <summary>
        /// This bubbles for touch point movement.
        /// </summary>
        public IObservable<TouchEventArgs> TouchMove => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchMove += handler;
            return Disposable.Create(() => _data.TouchMove -= handler);
        });

        /// <summary>
        /// This bubbles when a touch point lifts.
        /// </summary>
        public IObservable<TouchEventArgs> TouchUp => Observable.Create<TouchEventArgs>(obs =>
        {
            EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TouchUp += handler;
            return Disposable.Create(() => _data.TouchUp -= handler);
        });

        /// <summary>
        /// This is raised after a context menu on the window or a child closes.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuClosing => Observable.Create<ContextMenuEventArgs>(obs =>
        {
            ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ContextMenuClosing += handler;
            return Disposable.Create(() => _data.ContextMenuClosing -= handler);
        });

        /// <summary>
        /// Setting e.Handled inside OnNext stops the context menu from opening.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuOpening => Observable.Create<ContextMenuEventArgs>(obs =>
        {
            ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ContextMenuOpening += handler;
            return Disposable.Create(() => _data.ContextMenuOpening -= handler);
        });

        /// <summary>
        /// e.OldValue and e.NewValue are the previous and new data contexts, and either can be
        /// null.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
        {
            DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DataContextChanged += handler;
            return Disposable.Create(() => _data.DataContextChanged -= handler);
        });

        /// <summary>
        /// Initialized is raised once. None of these sequences replays past events, so a
        /// subscription made after it fired receives nothing.
        /// </summary>
        public IObservable<EventArgs> Initialized => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Initialized += handler;
            return Disposable.Create(() => _data.Initialized -= handler);
        });

        /// <summary>
        /// Loaded is subject to the same no-replay rule, so subscribe before the window is shown to
        /// observe it.
        /// </summary>
        public IObservable<RoutedEventArgs> Loaded => Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Loaded += handler;
            return Disposable.Create(() => _data.Loaded -= handler);
        });

        /// <summary>
        /// This is raised when an element inside the window calls BringIntoView. e.TargetObject and
        /// e.TargetRect say what to reveal.
        /// </summary>
        public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView => Observable.Create<RequestBringIntoViewEventArgs>(obs =>
        {
            RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.RequestBringIntoView += handler;
            return Disposable.Create(() => _data.RequestBringIntoView -= handler);
        });

        /// <summary>
        /// e.PreviousSize and e.NewSize describe the change. Resizing from 800x600 to 1024x600
        /// gives e.WidthChanged true and e.HeightChanged false.
        /// </summary>
        public IObservable<SizeChangedEventArgs> SizeChanged => Observable.Create<SizeChangedEventArgs>(obs =>
        {
            SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.SizeChanged += handler;
            return Disposable.Create(() => _data.SizeChanged -= handler);
        });

        /// <summary>
        /// SourceUpdated and TargetUpdated fire only for bindings that set NotifyOnSourceUpdated or
        /// NotifyOnTargetUpdated. Without those flags, these sequences stay empty.
        /// </summary>
        public IObservable<DataTransferEventArgs> SourceUpdated => Observable.Create<DataTransferEventArgs>(obs =>
        {
            EventHandler<DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.SourceUpdated += handler;
            return Disposable.Create(() => _data.SourceUpdated -= handler);
        });

        /// <summary>
        /// This is raised when a binding writes into a target property of the window or a child, if
        /// the binding asks for notification.
        /// </summary>
        public IObservable<DataTransferEventArgs> TargetUpdated => Observable.Create<DataTransferEventArgs>(obs =>
        {
            EventHandler<DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
            _data.TargetUpdated += handler;
            return Disposable.Create(() => _data.TargetUpdated -= handler);
        });

        /// <summary>
        /// This is raised when a tooltip on the window or a child closes.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipClosing => Observable.Create<ToolTipEventArgs>(obs =>
        {
            ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ToolTipClosing += handler;
            return Disposable.Create(() => _data.ToolTipClosing -= handler);
        });

        /// <summary>
        /// Setting e.Handled inside OnNext suppresses the tooltip.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipOpening => Observable.Create<ToolTipEventArgs>(obs =>
        {
            ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ToolTipOpening += handler;
            return Disposable.Create(() => _data.ToolTipOpening -= handler);
        });

        /// <summary>
        /// Unloaded does not complete these sequences. Handlers stay attached until the
        /// subscriptions are disposed.
        /// </summary>
        public IObservable<RoutedEventArgs> Unloaded => Observable.Create<RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Unloaded += handler;
            return Disposable.Create(() => _data.Unloaded -= handler);
        });

        /// <summary>
        /// MouseDoubleClick is raised on the second click. That second press still raises MouseDown
        /// with ClickCount 2 as well.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDoubleClick => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.MouseDoubleClick += handler;
            return Disposable.Create(() => _data.MouseDoubleClick -= handler);
        });

        /// <summary>
        /// This is the tunnelling form of MouseDoubleClick.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick => Observable.Create<MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.PreviewMouseDoubleClick += handler;
            return Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler);
        });

        /// <summary>
        /// This is raised each time the window becomes the foreground window. It can fire many
        /// times over the window's life.
        /// </summary>
        public IObservable<EventArgs> Activated => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Activated += handler;
            return Disposable.Create(() => _data.Activated -= handler);
        });

        /// <summary>
        /// Closing the window does not complete any sequence here. Dispose the subscriptions at
        /// this point, or end them with TakeUntil on this sequence, to release the handlers.
        /// </summary>
        public IObservable<EventArgs> Closed => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Closed += handler;
            return Disposable.Create(() => _data.Closed -= handler);
        });

        /// <summary>
        /// Setting e.Cancel to true inside OnNext keeps the window open, because the window reads
        /// Cancel as soon as the handlers return. A step such as ObserveOn or an await before
        /// setting it acts too late.
        /// </summary>
        public IObservable<System.ComponentModel.CancelEventArgs> Closing => Observable.Create<System.ComponentModel.CancelEventArgs>(obs =>
        {
            System.ComponentModel.CancelEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Closing += handler;
            return Disposable.Create(() => _data.Closing -= handler);
        });

        /// <summary>
        /// This is raised after the window's content is first rendered.
        /// </summary>
        public IObservable<EventArgs> ContentRendered => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.ContentRendered += handler;
            return Disposable.Create(() => _data.ContentRendered -= handler);
        });

        /// <summary>
        /// This is the partner of Activated, raised whenever the window loses foreground status.
        /// </summary>
        public IObservable<EventArgs> Deactivated => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.Deactivated += handler;
            return Disposable.Create(() => _data.Deactivated -= handler);
        });

        /// <summary>
        /// e.OldDpi and e.NewDpi carry scale factors. Moving from a 96 DPI monitor to a 144 DPI one
        /// changes DpiScaleX from 1.0 to 1.5.
        /// </summary>
        public IObservable<DpiChangedEventArgs> DpiChanged => Observable.Create<DpiChangedEventArgs>(obs =>
        {
            DpiChangedEventHandler handler = (sender, e) => obs.OnNext(e);
            _data.DpiChanged += handler;
            return Disposable.Create(() => _data.DpiChanged -= handler);
        });

        /// <summary>
        /// This is raised repeatedly while the user drags the window. e carries nothing, so read
        /// Left and Top from the window.
        /// </summary>
        public IObservable<EventArgs> LocationChanged => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.LocationChanged += handler;
            return Disposable.Create(() => _data.LocationChanged -= handler);
        });

        /// <summary>
        /// This is raised once the native window handle exists, before the window is shown. It is
        /// the earliest point to hook window messages through HwndSource.
        /// </summary>
        public IObservable<EventArgs> SourceInitialized => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.SourceInitialized += handler;
            return Disposable.Create(() => _data.SourceInitialized -= handler);
        });

        /// <summary>
        /// This event carries no arguments. Read WindowState on the window to see whether it became
        /// Minimized, Maximized or Normal.
        /// </summary>
        public IObservable<EventArgs> StateChanged => Observable.Create<EventArgs>(obs =>
        {
            EventHandler handler = (sender, e) => obs.OnNext(e);
            _data.StateChanged += handler;
            return Disposable.Create(() => _data.StateChanged -= handler);
        });
    }
}
