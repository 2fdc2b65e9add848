/*
 * Turns the events of one ApplicationTileAddControl into Rx observable sequences, so callers can
 * filter, merge or throttle them with LINQ operators instead of writing event handlers. The only
 * shared state is the control held from construction; every property reads it and nothing else.
 * Each property getter returns a new cold sequence, and nothing is attached to the control until
 * that sequence is subscribed. Each subscription attaches its own handler, and disposing the
 * subscription removes that handler again. The sequences only ever call OnNext: none of them
 * completes or errors, so a subscription lasts until it is disposed.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Keeps no per-subscription state in fields, so any number of subscribers can share one
    /// instance. A subscriber only stops receiving items when it disposes its subscription.
    /// Handlers are attached with plain +=, which means a routed event that an inner element has
    /// already marked Handled is not delivered to these sequences.
    /// </summary>
    internal class RxApplicationTileAddControlEvents
    {
        /// <summary>
        /// The control whose events every property forwards; it is set once and read inside each
        /// subscribe callback, so it has to be usable whenever a subscription is made, not only
        /// when this object is built.
        /// </summary>
        readonly ApplicationTileAddControl _data;
        /// <summary>
        /// The constructor does not check data for null; a null control would only show up as an
        /// exception at the first Subscribe on any property.
        /// </summary>
        public RxApplicationTileAddControlEvents(ApplicationTileAddControl data)
        {
            _data = data;
        }
        /// <summary>
        /// Observable.Create runs this callback once per Subscribe. For example, two subscriptions
        /// to DragEnter attach two handlers, and one raise of the event then yields one item to
        /// each subscriber. Only the event args are forwarded and the sender is dropped, so a
        /// subscriber that needs the sender has to obtain it from the args, such as OriginalSource.
        /// </summary>
        public IObservable<DragEventArgs> DragEnter => Observable.Create<DragEventArgs>(obs =>
            {
                // The handler is kept in a local so that the dispose action below can remove this
                // exact delegate; a fresh lambda written there would not match the attached one,
                // and the handler would stay on the control.
                DragEventHandler handler = (s, e) => obs.OnNext(e);
                // Attaching here, inside the subscribe callback and not in the constructor, is
                // what keeps the sequence lazy: reading the property alone adds nothing to the
                // control.
                _data.DragEnter += handler;
                // Disposable.Create runs its action at most once, so disposing the subscription
                // twice does not try to remove the handler a second time.
                return Disposable.Create(() => _data.DragEnter -= handler);
            }
        );
        /// <summary>
        /// DragLeave items come in on the same per-subscription handler pattern; like the other
        /// drag-and-drop target events, the control raises them only when AllowDrop is true.
        /// </summary>
        public IObservable<DragEventArgs> DragLeave => Observable.Create<DragEventArgs>(obs =>
            {
                DragEventHandler handler = (s, e) => obs.OnNext(e);
                _data.DragLeave += handler;
                return Disposable.Create(() => _data.DragLeave -= handler);
            }
        );
        /// <summary>
        /// DragOver is raised again and again while a drag moves over the control. OnNext runs
        /// inside the event raise unless the subscriber moves delivery to another scheduler, so
        /// setting e.Effects in the subscriber still reaches the drag source in time.
        /// </summary>
        public IObservable<DragEventArgs> DragOver => Observable.Create<DragEventArgs>(obs =>
            {
                DragEventHandler handler = (s, e) => obs.OnNext(e);
                _data.DragOver += handler;
                return Disposable.Create(() => _data.DragOver -= handler);
            }
        );
        /// <summary>
        /// Drop hands over the dragged payload in e.Data. A subscriber that reads it after an
        /// ObserveOn hop runs after the raise has finished, which is too late to set e.Effects or
        /// Handled.
        /// </summary>
        public IObservable<DragEventArgs> Drop => Observable.Create<DragEventArgs>(obs =>
            {
                DragEventHandler handler = (s, e) => obs.OnNext(e);
                _data.Drop += handler;
                return Disposable.Create(() => _data.Drop -= handler);
            }
        );
        /// <summary>
        /// DependencyPropertyChangedEventArgs is a struct, so each subscriber receives a copy
        /// holding OldValue and NewValue as object, for example false and then true when Focusable
        /// is switched on.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.FocusableChanged += handler;
                return Disposable.Create(() => _data.FocusableChanged -= handler);
            }
        );
        /// <summary>
        /// GiveFeedback is raised on the drag source during a drag; a subscriber sets
        /// UseDefaultCursors to false and marks the args Handled to show its own cursor, which only
        /// takes effect while delivery stays synchronous.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> GiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs =>
            {
                GiveFeedbackEventHandler handler = (s, e) => obs.OnNext(e);
                _data.GiveFeedback += handler;
                return Disposable.Create(() => _data.GiveFeedback -= handler);
            }
        );
        /// <summary>
        /// GotFocus reports logical focus as a bubbling routed event, so it also fires when a child
        /// of the control takes focus; the forwarded args reveal which element through
        /// OriginalSource.
        /// </summary>
        public IObservable<RoutedEventArgs> GotFocus => Observable.Create<RoutedEventArgs>(obs =>
            {
                RoutedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.GotFocus += handler;
                return Disposable.Create(() => _data.GotFocus -= handler);
            }
        );
        /// <summary>
        /// KeyboardFocusChangedEventArgs carries OldFocus and NewFocus; like GotFocus, this bubbles
        /// up from children of the control.
        /// </summary>
        public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus => Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
            {
                System.Windows.Input.KeyboardFocusChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.GotKeyboardFocus += handler;
                return Disposable.Create(() => _data.GotKeyboardFocus -= handler);
            }
        );
        /// <summary>
        /// GotMouseCapture fires after the control, or an element under it, captures the mouse, as
        /// CaptureMouse does.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture => Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
            {
                System.Windows.Input.MouseEventHandler handler = (s, e) => obs.OnNext(e);
                _data.GotMouseCapture += handler;
                return Disposable.Create(() => _data.GotMouseCapture -= handler);
            }
        );
        /// <summary>
        /// GotStylusCapture follows the same pattern as GotMouseCapture, for the stylus device.
        /// </summary>
        public IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.GotStylusCapture += handler;
                return Disposable.Create(() => _data.GotStylusCapture -= handler);
            }
        );
        /// <summary>
        /// The touch members use a local function rather than a lambda. They behave the same way:
        /// one handler per subscription, attached on Subscribe and removed on dispose.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                // The local function is converted to a new delegate at += and again at -=, but
                // both delegates have the same target closure and method, so they compare equal
                // and the removal in the dispose action still finds the attached handler.
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				// Attaching happens only when a subscriber arrives, and the dispose action removes
				// it again; unsubscribing one subscriber leaves the handlers of the others in
				// place.
				_data.GotTouchCapture += handler;
                return Disposable.Create(() => _data.GotTouchCapture -= handler);
            }
        );
        /// <summary>
        /// IsEnabledChanged is a plain CLR event rather than a routed one, so the Handled filtering
        /// of routed events does not apply; NewValue true means the control became enabled.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsEnabledChanged += handler;
                return Disposable.Create(() => _data.IsEnabledChanged -= handler);
            }
        );
        /// <summary>
        /// IsHitTestVisibleChanged reports changes of the flag that decides whether the control
        /// takes part in hit testing, which mouse input depends on.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsHitTestVisibleChanged += handler;
                return Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler);
            }
        );
        /// <summary>
        /// IsKeyboardFocusedChanged tracks focus on the control itself only, while
        /// IsKeyboardFocusWithinChanged below also covers its descendants.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsKeyboardFocusedChanged += handler;
                return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler);
            }
        );
        /// <summary>
        /// IsKeyboardFocusWithinChanged flips once as focus moves into the control's subtree and
        /// once as it leaves, not on each move between children.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsKeyboardFocusWithinChanged += handler;
                return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler);
            }
        );
        /// <summary>
        /// IsMouseCapturedChanged covers capture by the control itself; IsMouseCaptureWithinChanged
        /// below also counts capture by descendants.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsMouseCapturedChanged += handler;
                return Disposable.Create(() => _data.IsMouseCapturedChanged -= handler);
            }
        );
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsMouseCaptureWithinChanged += handler;
                return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler);
            }
        );
        /// <summary>
        /// IsMouseDirectlyOverChanged fires when the control becomes or stops being the topmost
        /// element under the pointer, which can happen without the pointer leaving the control's
        /// bounds, for instance when it moves over a child.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsMouseDirectlyOverChanged += handler;
                return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler);
            }
        );
        /// <summary>
        /// The stylus capture and directly-over members below mirror the mouse ones, for stylus
        /// input.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsStylusCapturedChanged += handler;
                return Disposable.Create(() => _data.IsStylusCapturedChanged -= handler);
            }
        );
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsStylusCaptureWithinChanged += handler;
                return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler);
            }
        );
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsStylusDirectlyOverChanged += handler;
                return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler);
            }
        );
        /// <summary>
        /// IsVisibleChanged reports effective visibility, which also changes when an ancestor is
        /// hidden or the control enters or leaves the visual tree, not only when its own Visibility
        /// is set.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.IsVisibleChanged += handler;
                return Disposable.Create(() => _data.IsVisibleChanged -= handler);
            }
        );
        /// <summary>
        /// KeyDown bubbles from the focused element, so a focused child can mark it Handled first
        /// and keep it out of this sequence. e.Key and e.IsRepeat are available; a held key yields
        /// repeated items with IsRepeat true.
        /// </summary>
        public IObservable<System.Windows.Input.KeyEventArgs> KeyDown => Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
            {
                System.Windows.Input.KeyEventHandler handler = (s, e) => obs.OnNext(e);
                _data.KeyDown += handler;
                return Disposable.Create(() => _data.KeyDown -= handler);
            }
        );
        /// <summary>
        /// KeyUp yields one item when the key is released, without repeats.
        /// </summary>
        public IObservable<System.Windows.Input.KeyEventArgs> KeyUp => Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
            {
                System.Windows.Input.KeyEventHandler handler = (s, e) => obs.OnNext(e);
                _data.KeyUp += handler;
                return Disposable.Create(() => _data.KeyUp -= handler);
            }
        );
        /// <summary>
        /// LayoutUpdated is a plain EventHandler that is not routed and can fire after layout
        /// passes that do not involve this control. Subscribers receive only the EventArgs, with no
        /// detail about what changed.
        /// </summary>
        public IObservable<EventArgs> LayoutUpdated => Observable.Create<EventArgs>(obs =>
            {
                EventHandler handler = (s, e) => obs.OnNext(e);
                _data.LayoutUpdated += handler;
                return Disposable.Create(() => _data.LayoutUpdated -= handler);
            }
        );
        /// <summary>
        /// LostFocus bubbles, so it also fires when a child gives up logical focus.
        /// </summary>
        public IObservable<RoutedEventArgs> LostFocus => Observable.Create<RoutedEventArgs>(obs =>
            {
                RoutedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.LostFocus += handler;
                return Disposable.Create(() => _data.LostFocus -= handler);
            }
        );
        /// <summary>
        /// LostKeyboardFocus carries the same OldFocus and NewFocus pair as GotKeyboardFocus, seen
        /// from the element losing focus.
        /// </summary>
        public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus => Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
            {
                System.Windows.Input.KeyboardFocusChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.LostKeyboardFocus += handler;
                return Disposable.Create(() => _data.LostKeyboardFocus -= handler);
            }
        );
        /// <summary>
        /// LostMouseCapture fires on ReleaseMouseCapture and also when capture is taken away, for
        /// instance by another element capturing the mouse.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture => Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
            {
                System.Windows.Input.MouseEventHandler handler = (s, e) => obs.OnNext(e);
                _data.LostMouseCapture += handler;
                return Disposable.Create(() => _data.LostMouseCapture -= handler);
            }
        );
        public IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.LostStylusCapture += handler;
                return Disposable.Create(() => _data.LostStylusCapture -= handler);
            }
        );
        /// <summary>
        /// LostTouchCapture uses the local-function handler form; removal on dispose works as
        /// described for GotTouchCapture.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				_data.LostTouchCapture += handler;
                return Disposable.Create(() => _data.LostTouchCapture -= handler);
            }
        );
        /// <summary>
        /// The manipulation members only produce items when IsManipulationEnabled is true on the
        /// control. This one reports how far a manipulation pushed past its container's bounds.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback => Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(obs =>
            {
                EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> handler = (s, e) => obs.OnNext(e);
                _data.ManipulationBoundaryFeedback += handler;
                return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler);
            }
        );
        /// <summary>
        /// ManipulationCompleted gives the final totals and velocities of a manipulation, ending
        /// the sequence of ManipulationDelta items for that gesture but not the observable itself.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted => Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>(obs =>
            {
                EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> handler = (s, e) => obs.OnNext(e);
                _data.ManipulationCompleted += handler;
                return Disposable.Create(() => _data.ManipulationCompleted -= handler);
            }
        );
        /// <summary>
        /// ManipulationDelta is raised repeatedly while a manipulation runs; its args hold the
        /// change since the last item and the running total.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta => Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>(obs =>
            {
                EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> handler = (s, e) => obs.OnNext(e);
                _data.ManipulationDelta += handler;
                return Disposable.Create(() => _data.ManipulationDelta -= handler);
            }
        );
        /// <summary>
        /// ManipulationInertiaStarting is where inertia behaviour such as deceleration is set on
        /// the args, which only has an effect if the subscriber runs synchronously.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting => Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>(obs =>
            {
                EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> handler = (s, e) => obs.OnNext(e);
                _data.ManipulationInertiaStarting += handler;
                return Disposable.Create(() => _data.ManipulationInertiaStarting -= handler);
            }
        );
        /// <summary>
        /// ManipulationStarted follows ManipulationStarting once the manipulation actually begins.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted => Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>(obs =>
            {
                EventHandler<System.Windows.Input.ManipulationStartedEventArgs> handler = (s, e) => obs.OnNext(e);
                _data.ManipulationStarted += handler;
                return Disposable.Create(() => _data.ManipulationStarted -= handler);
            }
        );
        /// <summary>
        /// ManipulationStarting comes first in the manipulation order; subscribers can set the
        /// manipulation container or mode on the args before the gesture starts.
        /// </summary>
        public IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting => Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>(obs =>
            {
                EventHandler<System.Windows.Input.ManipulationStartingEventArgs> handler = (s, e) => obs.OnNext(e);
                _data.ManipulationStarting += handler;
                return Disposable.Create(() => _data.ManipulationStarting -= handler);
            }
        );
        /// <summary>
        /// MouseDown covers every button; e.ChangedButton tells which one, and e.ClickCount counts
        /// rapid clicks, for example 2 on the second click of a double click.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseDown += handler;
                return Disposable.Create(() => _data.MouseDown -= handler);
            }
        );
        /// <summary>
        /// MouseEnter and MouseLeave are direct events: they are raised on the control itself and
        /// do not bubble up from children.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> MouseEnter => Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
            {
                System.Windows.Input.MouseEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseEnter += handler;
                return Disposable.Create(() => _data.MouseEnter -= handler);
            }
        );
        /// <summary>
        /// MouseLeave items arrive when the pointer leaves the control's bounds, or whatever the
        /// hit testing currently counts as those bounds.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> MouseLeave => Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
            {
                System.Windows.Input.MouseEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseLeave += handler;
                return Disposable.Create(() => _data.MouseLeave -= handler);
            }
        );
        /// <summary>
        /// MouseLeftButtonDown is raised along the route of MouseDown; elements such as buttons
        /// often mark it Handled, in which case this sequence yields nothing for clicks on them.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseLeftButtonDown += handler;
                return Disposable.Create(() => _data.MouseLeftButtonDown -= handler);
            }
        );
        /// <summary>
        /// MouseLeftButtonUp pairs with the button-down member above; a click released outside the
        /// control reaches it only while the mouse is captured.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseLeftButtonUp += handler;
                return Disposable.Create(() => _data.MouseLeftButtonUp -= handler);
            }
        );
        /// <summary>
        /// MouseMove can fire many times a second. Five subscribers mean five attached handlers and
        /// five OnNext calls per move, so operators like Sample or Throttle are usually applied
        /// before the heavier work.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> MouseMove => Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
            {
                System.Windows.Input.MouseEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseMove += handler;
                return Disposable.Create(() => _data.MouseMove -= handler);
            }
        );
        /// <summary>
        /// The right-button members mirror the left-button ones, including the possibility of being
        /// marked Handled by an inner element first.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseRightButtonDown += handler;
                return Disposable.Create(() => _data.MouseRightButtonDown -= handler);
            }
        );
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseRightButtonUp += handler;
                return Disposable.Create(() => _data.MouseRightButtonUp -= handler);
            }
        );
        /// <summary>
        /// MouseUp covers every button, with e.ChangedButton naming the one released.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseUp += handler;
                return Disposable.Create(() => _data.MouseUp -= handler);
            }
        );
        /// <summary>
        /// MouseWheelEventArgs.Delta is positive when the wheel turns away from the user and
        /// negative toward them.
        /// </summary>
        public IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel => Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs =>
            {
                System.Windows.Input.MouseWheelEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseWheel += handler;
                return Disposable.Create(() => _data.MouseWheel -= handler);
            }
        );
        /// <summary>
        /// The Preview members tunnel from the root toward the target and are raised before their
        /// bubbling pair; marking one Handled also keeps the bubbling event, such as DragEnter,
        /// from reaching handlers added with +=.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragEnter => Observable.Create<DragEventArgs>(obs =>
            {
                DragEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewDragEnter += handler;
                return Disposable.Create(() => _data.PreviewDragEnter -= handler);
            }
        );
        /// <summary>
        /// PreviewDragLeave tunnels ahead of DragLeave in the same way.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragLeave => Observable.Create<DragEventArgs>(obs =>
            {
                DragEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewDragLeave += handler;
                return Disposable.Create(() => _data.PreviewDragLeave -= handler);
            }
        );
        /// <summary>
        /// PreviewDragOver repeats during the drag like DragOver, but reaches this control before
        /// any child sees the bubbling event.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragOver => Observable.Create<DragEventArgs>(obs =>
            {
                DragEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewDragOver += handler;
                return Disposable.Create(() => _data.PreviewDragOver -= handler);
            }
        );
        /// <summary>
        /// PreviewDrop lets a subscriber see or take over the drop before children receive the
        /// bubbling Drop.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDrop => Observable.Create<DragEventArgs>(obs =>
            {
                DragEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewDrop += handler;
                return Disposable.Create(() => _data.PreviewDrop -= handler);
            }
        );
        /// <summary>
        /// PreviewGiveFeedback runs on the drag source before GiveFeedback; handling it here stops
        /// the bubbling feedback event.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs =>
            {
                GiveFeedbackEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewGiveFeedback += handler;
                return Disposable.Create(() => _data.PreviewGiveFeedback -= handler);
            }
        );
        /// <summary>
        /// PreviewGotKeyboardFocus can stop a focus change: marking the args Handled while delivery
        /// is still synchronous leaves keyboard focus where it was.
        /// </summary>
        public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus => Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
            {
                System.Windows.Input.KeyboardFocusChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewGotKeyboardFocus += handler;
                return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler);
            }
        );
        /// <summary>
        /// PreviewKeyDown reaches this control before a focused child, so keys a child would
        /// consume, such as Enter in a text box, are still seen here.
        /// </summary>
        public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown => Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
            {
                System.Windows.Input.KeyEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewKeyDown += handler;
                return Disposable.Create(() => _data.PreviewKeyDown -= handler);
            }
        );
        /// <summary>
        /// PreviewKeyUp tunnels ahead of KeyUp in the same way as PreviewKeyDown.
        /// </summary>
        public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp => Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
            {
                System.Windows.Input.KeyEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewKeyUp += handler;
                return Disposable.Create(() => _data.PreviewKeyUp -= handler);
            }
        );
        /// <summary>
        /// PreviewLostKeyboardFocus can, like PreviewGotKeyboardFocus, keep focus in place if the
        /// args are marked Handled synchronously.
        /// </summary>
        public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus => Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
            {
                System.Windows.Input.KeyboardFocusChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewLostKeyboardFocus += handler;
                return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler);
            }
        );
        /// <summary>
        /// PreviewMouseDown still yields items for clicks that a child marks Handled in the
        /// bubbling phase, because the tunnel reaches this control first.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewMouseDown += handler;
                return Disposable.Create(() => _data.PreviewMouseDown -= handler);
            }
        );
        /// <summary>
        /// The preview button members below follow the same tunneling order as PreviewMouseDown.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewMouseLeftButtonDown += handler;
                return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler);
            }
        );
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewMouseLeftButtonUp += handler;
                return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler);
            }
        );
        /// <summary>
        /// PreviewMouseMove is as frequent as MouseMove and raised first; handling it would
        /// suppress MouseMove for the control and its children.
        /// </summary>
        public IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove => Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
            {
                System.Windows.Input.MouseEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewMouseMove += handler;
                return Disposable.Create(() => _data.PreviewMouseMove -= handler);
            }
        );
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewMouseRightButtonDown += handler;
                return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler);
            }
        );
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewMouseRightButtonUp += handler;
                return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler);
            }
        );
        /// <summary>
        /// PreviewMouseUp covers every button, like MouseUp.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewMouseUp += handler;
                return Disposable.Create(() => _data.PreviewMouseUp -= handler);
            }
        );
        /// <summary>
        /// PreviewMouseWheel reaches the control before an inner scrolling element can consume the
        /// wheel input.
        /// </summary>
        public IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel => Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs =>
            {
                System.Windows.Input.MouseWheelEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewMouseWheel += handler;
                return Disposable.Create(() => _data.PreviewMouseWheel -= handler);
            }
        );
        /// <summary>
        /// PreviewQueryContinueDrag is raised on the drag source during a drag; setting e.Action
        /// lets a subscriber continue, drop or cancel it.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs =>
            {
                QueryContinueDragEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewQueryContinueDrag += handler;
                return Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler);
            }
        );
        /// <summary>
        /// The stylus button members report presses of the barrel button; e.StylusButton names the
        /// button.
        /// </summary>
        public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown => Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
            {
                System.Windows.Input.StylusButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewStylusButtonDown += handler;
                return Disposable.Create(() => _data.PreviewStylusButtonDown -= handler);
            }
        );
        public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp => Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
            {
                System.Windows.Input.StylusButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewStylusButtonUp += handler;
                return Disposable.Create(() => _data.PreviewStylusButtonUp -= handler);
            }
        );
        /// <summary>
        /// StylusDownEventArgs adds TapCount on top of the usual stylus args, for example 2 for a
        /// double tap.
        /// </summary>
        public IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown => Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs =>
            {
                System.Windows.Input.StylusDownEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewStylusDown += handler;
                return Disposable.Create(() => _data.PreviewStylusDown -= handler);
            }
        );
        /// <summary>
        /// PreviewStylusInAirMove is raised while the stylus moves in detection range without
        /// touching the surface.
        /// </summary>
        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewStylusInAirMove += handler;
                return Disposable.Create(() => _data.PreviewStylusInAirMove -= handler);
            }
        );
        /// <summary>
        /// PreviewStylusInRange and PreviewStylusOutOfRange mark the stylus coming into and going
        /// out of detection range above the control.
        /// </summary>
        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewStylusInRange += handler;
                return Disposable.Create(() => _data.PreviewStylusInRange -= handler);
            }
        );
        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewStylusMove += handler;
                return Disposable.Create(() => _data.PreviewStylusMove -= handler);
            }
        );
        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewStylusOutOfRange += handler;
                return Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler);
            }
        );
        /// <summary>
        /// StylusSystemGestureEventArgs.SystemGesture names the gesture the system recognised, such
        /// as a tap or a drag.
        /// </summary>
        public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture => Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
            {
                System.Windows.Input.StylusSystemGestureEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewStylusSystemGesture += handler;
                return Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler);
            }
        );
        public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewStylusUp += handler;
                return Disposable.Create(() => _data.PreviewStylusUp -= handler);
            }
        );
        /// <summary>
        /// PreviewTextInput carries composed characters in e.Text rather than keys, so one
        /// keystroke that produces no character yields no item here.
        /// </summary>
        public IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput => Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs =>
            {
                System.Windows.Input.TextCompositionEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewTextInput += handler;
                return Disposable.Create(() => _data.PreviewTextInput -= handler);
            }
        );
        /// <summary>
        /// The preview touch members use the local-function form; e.TouchDevice identifies the
        /// finger, which lets several simultaneous touches be told apart.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				_data.PreviewTouchDown += handler;
                return Disposable.Create(() => _data.PreviewTouchDown -= handler);
            }
        );
        /// <summary>
        /// PreviewTouchMove fires for each movement of each touch, so with two fingers down items
        /// from both devices interleave in one sequence.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				_data.PreviewTouchMove += handler;
                return Disposable.Create(() => _data.PreviewTouchMove -= handler);
            }
        );
        /// <summary>
        /// PreviewTouchUp ends a touch; grouping by e.TouchDevice pairs it with the matching
        /// PreviewTouchDown.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				_data.PreviewTouchUp += handler;
                return Disposable.Create(() => _data.PreviewTouchUp -= handler);
            }
        );
        /// <summary>
        /// QueryContinueDrag is the bubbling partner of PreviewQueryContinueDrag and is also raised
        /// on the drag source.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> QueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs =>
            {
                QueryContinueDragEventHandler handler = (s, e) => obs.OnNext(e);
                _data.QueryContinueDrag += handler;
                return Disposable.Create(() => _data.QueryContinueDrag -= handler);
            }
        );
        /// <summary>
        /// QueryCursor lets a subscriber set e.Cursor and mark the args Handled to choose the
        /// pointer shape over the control.
        /// </summary>
        public IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor => Observable.Create<System.Windows.Input.QueryCursorEventArgs>(obs =>
            {
                System.Windows.Input.QueryCursorEventHandler handler = (s, e) => obs.OnNext(e);
                _data.QueryCursor += handler;
                return Disposable.Create(() => _data.QueryCursor -= handler);
            }
        );
        /// <summary>
        /// StylusButtonDown and StylusButtonUp bubble after their preview counterparts.
        /// </summary>
        public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown => Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
            {
                System.Windows.Input.StylusButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusButtonDown += handler;
                return Disposable.Create(() => _data.StylusButtonDown -= handler);
            }
        );
        public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp => Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
            {
                System.Windows.Input.StylusButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusButtonUp += handler;
                return Disposable.Create(() => _data.StylusButtonUp -= handler);
            }
        );
        /// <summary>
        /// StylusDown bubbles after PreviewStylusDown, carrying the same TapCount.
        /// </summary>
        public IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown => Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs =>
            {
                System.Windows.Input.StylusDownEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusDown += handler;
                return Disposable.Create(() => _data.StylusDown -= handler);
            }
        );
        /// <summary>
        /// StylusEnter and StylusLeave are the stylus counterparts of MouseEnter and MouseLeave.
        /// </summary>
        public IObservable<System.Windows.Input.StylusEventArgs> StylusEnter => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusEnter += handler;
                return Disposable.Create(() => _data.StylusEnter -= handler);
            }
        );
        /// <summary>
        /// StylusInAirMove bubbles after PreviewStylusInAirMove.
        /// </summary>
        public IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusInAirMove += handler;
                return Disposable.Create(() => _data.StylusInAirMove -= handler);
            }
        );
        public IObservable<System.Windows.Input.StylusEventArgs> StylusInRange => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusInRange += handler;
                return Disposable.Create(() => _data.StylusInRange -= handler);
            }
        );
        public IObservable<System.Windows.Input.StylusEventArgs> StylusLeave => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusLeave += handler;
                return Disposable.Create(() => _data.StylusLeave -= handler);
            }
        );
        /// <summary>
        /// StylusMove is raised while the stylus touches and moves, as often as MouseMove.
        /// </summary>
        public IObservable<System.Windows.Input.StylusEventArgs> StylusMove => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusMove += handler;
                return Disposable.Create(() => _data.StylusMove -= handler);
            }
        );
        public IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusOutOfRange += handler;
                return Disposable.Create(() => _data.StylusOutOfRange -= handler);
            }
        );
        /// <summary>
        /// StylusSystemGesture bubbles after its preview counterpart, with the same SystemGesture
        /// value.
        /// </summary>
        public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture => Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
            {
                System.Windows.Input.StylusSystemGestureEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusSystemGesture += handler;
                return Disposable.Create(() => _data.StylusSystemGesture -= handler);
            }
        );
        /// <summary>
        /// StylusUp closes a stylus contact started by StylusDown.
        /// </summary>
        public IObservable<System.Windows.Input.StylusEventArgs> StylusUp => Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
            {
                System.Windows.Input.StylusEventHandler handler = (s, e) => obs.OnNext(e);
                _data.StylusUp += handler;
                return Disposable.Create(() => _data.StylusUp -= handler);
            }
        );
        /// <summary>
        /// TextInput bubbles after PreviewTextInput; a child that consumes typed text, such as a
        /// text box, marks it Handled, so this sequence may yield nothing for it.
        /// </summary>
        public IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput => Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs =>
            {
                System.Windows.Input.TextCompositionEventHandler handler = (s, e) => obs.OnNext(e);
                _data.TextInput += handler;
                return Disposable.Create(() => _data.TextInput -= handler);
            }
        );
        /// <summary>
        /// TouchDown is the bubbling partner of PreviewTouchDown, attached through a local function
        /// like the other touch members.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> TouchDown => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				_data.TouchDown += handler;
                return Disposable.Create(() => _data.TouchDown -= handler);
            }
        );
        /// <summary>
        /// TouchEnter and TouchLeave mark a touch crossing the control's bounds.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> TouchEnter => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				_data.TouchEnter += handler;
                return Disposable.Create(() => _data.TouchEnter -= handler);
            }
        );
        public IObservable<System.Windows.Input.TouchEventArgs> TouchLeave => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				_data.TouchLeave += handler;
                return Disposable.Create(() => _data.TouchLeave -= handler);
            }
        );
        /// <summary>
        /// TouchMove is raised per touch device, so items from several fingers interleave.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> TouchMove => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				_data.TouchMove += handler;
                return Disposable.Create(() => _data.TouchMove -= handler);
            }
        );
        /// <summary>
        /// TouchUp is the last bubbling touch event for a given TouchDevice.
        /// </summary>
        public IObservable<System.Windows.Input.TouchEventArgs> TouchUp => Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
            {
                void handler(object s, System.Windows.Input.TouchEventArgs e)
				{
					obs.OnNext(e);
				}
				_data.TouchUp += handler;
                return Disposable.Create(() => _data.TouchUp -= handler);
            }
        );
        /// <summary>
        /// ContextMenuClosing reports the control's context menu closing.
        /// </summary>
        public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing => Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
            {
                System.Windows.Controls.ContextMenuEventHandler handler = (s, e) => obs.OnNext(e);
                _data.ContextMenuClosing += handler;
                return Disposable.Create(() => _data.ContextMenuClosing -= handler);
            }
        );
        /// <summary>
        /// ContextMenuOpening can cancel the menu: marking the args Handled while delivery is still
        /// synchronous keeps the menu from opening.
        /// </summary>
        public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening => Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
            {
                System.Windows.Controls.ContextMenuEventHandler handler = (s, e) => obs.OnNext(e);
                _data.ContextMenuOpening += handler;
                return Disposable.Create(() => _data.ContextMenuOpening -= handler);
            }
        );
        /// <summary>
        /// DataContextChanged reports the old and new data context, which also changes when an
        /// ancestor's data context changes and is inherited here.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
            {
                DependencyPropertyChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.DataContextChanged += handler;
                return Disposable.Create(() => _data.DataContextChanged -= handler);
            }
        );
        /// <summary>
        /// Initialized is not replayed: a subscription made after the control was initialized
        /// receives no item for it, and the sequence does not complete either.
        /// </summary>
        public IObservable<EventArgs> Initialized => Observable.Create<EventArgs>(obs =>
            {
                EventHandler handler = (s, e) => obs.OnNext(e);
                _data.Initialized += handler;
                return Disposable.Create(() => _data.Initialized -= handler);
            }
        );
        /// <summary>
        /// Loaded can be raised more than once, for example when the control is removed from the
        /// tree and added again, so a subscriber wanting only the first raise uses Take(1).
        /// </summary>
        public IObservable<RoutedEventArgs> Loaded => Observable.Create<RoutedEventArgs>(obs =>
            {
                RoutedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.Loaded += handler;
                return Disposable.Create(() => _data.Loaded -= handler);
            }
        );
        /// <summary>
        /// RequestBringIntoView bubbles toward an enclosing scroller; marking it Handled stops that
        /// scroller from scrolling.
        /// </summary>
        public IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView => Observable.Create<System.Windows.RequestBringIntoViewEventArgs>(obs =>
            {
                RequestBringIntoViewEventHandler handler = (s, e) => obs.OnNext(e);
                _data.RequestBringIntoView += handler;
                return Disposable.Create(() => _data.RequestBringIntoView -= handler);
            }
        );
        /// <summary>
        /// SizeChangedEventArgs gives PreviousSize and NewSize with per-axis flags; going from 100
        /// by 40 to 120 by 40 yields WidthChanged true and HeightChanged false.
        /// </summary>
        public IObservable<SizeChangedEventArgs> SizeChanged => Observable.Create<SizeChangedEventArgs>(obs =>
            {
                SizeChangedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.SizeChanged += handler;
                return Disposable.Create(() => _data.SizeChanged -= handler);
            }
        );
        /// <summary>
        /// SourceUpdated only produces items for bindings that set NotifyOnSourceUpdated; other
        /// bindings on the control never raise it.
        /// </summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated => Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
            {
                EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (s, e) => obs.OnNext(e);
                _data.SourceUpdated += handler;
                return Disposable.Create(() => _data.SourceUpdated -= handler);
            }
        );
        /// <summary>
        /// TargetUpdated likewise needs NotifyOnTargetUpdated on the binding that writes to the
        /// control.
        /// </summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated => Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
            {
                EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (s, e) => obs.OnNext(e);
                _data.TargetUpdated += handler;
                return Disposable.Create(() => _data.TargetUpdated -= handler);
            }
        );
        /// <summary>
        /// ToolTipClosing reports the control's tooltip closing.
        /// </summary>
        public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipClosing => Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs =>
            {
                System.Windows.Controls.ToolTipEventHandler handler = (s, e) => obs.OnNext(e);
                _data.ToolTipClosing += handler;
                return Disposable.Create(() => _data.ToolTipClosing -= handler);
            }
        );
        /// <summary>
        /// ToolTipOpening can suppress the tooltip if the args are marked Handled synchronously.
        /// </summary>
        public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipOpening => Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs =>
            {
                System.Windows.Controls.ToolTipEventHandler handler = (s, e) => obs.OnNext(e);
                _data.ToolTipOpening += handler;
                return Disposable.Create(() => _data.ToolTipOpening -= handler);
            }
        );
        /// <summary>
        /// Unloaded, like Loaded, may be raised several times over the control's life; it does not
        /// end this or any other sequence, so subscriptions have to be disposed separately.
        /// </summary>
        public IObservable<RoutedEventArgs> Unloaded => Observable.Create<RoutedEventArgs>(obs =>
            {
                RoutedEventHandler handler = (s, e) => obs.OnNext(e);
                _data.Unloaded += handler;
                return Disposable.Create(() => _data.Unloaded -= handler);
            }
        );
        /// <summary>
        /// MouseDoubleClick delivers the args of the second click, where ClickCount is 2; the first
        /// click has already gone through the MouseDown sequences.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.MouseDoubleClick += handler;
                return Disposable.Create(() => _data.MouseDoubleClick -= handler);
            }
        );
        /// <summary>
        /// PreviewMouseDoubleClick is raised before MouseDoubleClick with the same kind of args and
        /// is subject to the same tunneling order as the other preview members.
        /// </summary>
        public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
            {
                System.Windows.Input.MouseButtonEventHandler handler = (s, e) => obs.OnNext(e);
                _data.PreviewMouseDoubleClick += handler;
                return Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler);
            }
        );
    }
}
