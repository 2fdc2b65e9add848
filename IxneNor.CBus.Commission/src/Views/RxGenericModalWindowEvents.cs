/*
 * Turns each event of a GenericModalWindow into an IObservable, so callers can filter, combine and
 * dispose window events with Rx operators instead of attaching handlers by hand. Every property
 * getter builds a fresh Observable.Create sequence over the same wrapped window. Nothing is
 * attached until Subscribe is called, and each subscription attaches its own handler to the window
 * event. That handler passes only the event args to OnNext and drops the sender, and disposing the
 * subscription detaches exactly that handler. No sequence ever completes or errors on its own, so
 * a subscription lasts until its disposable is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Adds Reactive Extension event wrappers for the Window's events
    /// </summary>
    class RxGenericModalWindowEvents
    {
        /// <summary>
        /// The window whose events every property below attaches to. It is the only state this
        /// class holds, set once and shared by all subscriptions.
        /// </summary>
        private readonly GenericModalWindow _data;
        /// <summary>
        /// There is no null check: a null window is accepted here and only fails, with a
        /// NullReferenceException, when some stream is first subscribed, because that is the first
        /// point _data is dereferenced.
        /// </summary>
        public RxGenericModalWindowEvents(GenericModalWindow data){
            this._data = data;
        }

        /// <summary>
        /// Pattern shared by every property here. Reading the getter attaches nothing and returns a
        /// new cold observable each time. So two reads, each subscribed once, put two handlers on
        /// DragEnter, and one drag entering then yields two OnNext calls, one per subscriber. Drag
        /// events only reach the window when AllowDrop is true on it or on an element under the
        /// pointer.
        /// </summary>
        public IObservable<DragEventArgs> DragEnter
        {
            get
            {
                // The lambda runs once per Subscribe call, with that subscriber's observer. A
                // second subscriber runs it again and gets a separate handler.
                return Observable.Create<DragEventArgs>(obs =>
                {
                    // Only e is forwarded, so a subscriber that needs the element involved reads
                    // it from the args (Source or OriginalSource) rather than the sender. OnNext
                    // runs inside the handler call, so changes to e, such as Effects or Handled,
                    // take effect before WPF continues routing, as long as no operator moves
                    // delivery to another thread or to a later time.
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    // From here the window event holds the handler, and through it the observer
                    // and anything the observer captures, until the disposable below is disposed.
                    // An undisposed subscription keeps those objects reachable for as long as the
                    // window is.
                    _data.DragEnter += handler;
                    // Removing this same delegate instance is what detaches it; a newly written
                    // lambda would not match. Rx runs a Disposable.Create action at most once, so
                    // disposing the subscription twice removes the handler only once.
                    return Disposable.Create(() => _data.DragEnter -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbles from whichever element the drag leaves. Moving between two children inside the
        /// window can therefore produce a DragLeave from one and a DragEnter from the other while
        /// the drag never leaves the window.
        /// </summary>
        public IObservable<DragEventArgs> DragLeave
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.DragLeave += handler;
                    return Disposable.Create(() => _data.DragLeave -= handler);
                });
            }
        }

        /// <summary>
        /// Fires repeatedly while the pointer moves over the window during a drag, so subscribers
        /// do work on every tick. Setting e.Effects here tells the drag source which drop effect to
        /// show, and that only works while delivery stays synchronous.
        /// </summary>
        public IObservable<DragEventArgs> DragOver
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.DragOver += handler;
                    return Disposable.Create(() => _data.DragOver -= handler);
                });
            }
        }

        /// <summary>
        /// Emits once per completed drop on the window or a descendant. e.Data holds the dragged
        /// payload, and e.GetPosition gives the point relative to an element the subscriber
        /// chooses.
        /// </summary>
        public IObservable<DragEventArgs> Drop
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Drop += handler;
                    return Disposable.Create(() => _data.Drop -= handler);
                });
            }
        }

        /// <summary>
        /// Emits when the window's Focusable property changes. OldValue and NewValue arrive as
        /// boxed booleans, so a subscriber casts them, e.g. (bool)e.NewValue. This is a plain CLR
        /// event, not a routed one, so there is no Handled flag.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.FocusableChanged += handler;
                    return Disposable.Create(() => _data.FocusableChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Raised on the drag source, not the drop target, so it only emits when a drag starts from
        /// this window. Setting e.UseDefaultCursors to false and marking e.Handled lets a
        /// subscriber show its own cursor.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> GiveFeedback
        {
            get
            {
                return Observable.Create<GiveFeedbackEventArgs>(obs =>
                {
                    GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GiveFeedback += handler;
                    return Disposable.Create(() => _data.GiveFeedback -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbles up from whichever descendant gains logical focus, so one subscription on the
        /// window sees focus moving among all its controls. e.OriginalSource names the element that
        /// received it.
        /// </summary>
        public IObservable<RoutedEventArgs> GotFocus
        {
            get
            {
                return Observable.Create<RoutedEventArgs>(obs =>
                {
                    RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GotFocus += handler;
                    return Disposable.Create(() => _data.GotFocus -= handler);
                });
            }
        }

        /// <summary>
        /// e.OldFocus and e.NewFocus give both ends of the keyboard focus move. OldFocus can be
        /// null, for example when focus arrives from outside the window.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus
        {
            get
            {
                return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
                {
                    KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GotKeyboardFocus += handler;
                    return Disposable.Create(() => _data.GotKeyboardFocus -= handler);
                });
            }
        }

        /// <summary>
        /// Emits when the window or a descendant captures the mouse, for example during a drag
        /// started with Mouse.Capture. LostMouseCapture is its counterpart.
        /// </summary>
        public IObservable<MouseEventArgs> GotMouseCapture
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GotMouseCapture += handler;
                    return Disposable.Create(() => _data.GotMouseCapture -= handler);
                });
            }
        }

        /// <summary>
        /// Stylus counterpart of GotMouseCapture. StylusEventArgs exposes the StylusDevice that was
        /// captured.
        /// </summary>
        public IObservable<StylusEventArgs> GotStylusCapture
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.GotStylusCapture += handler;
                    return Disposable.Create(() => _data.GotStylusCapture -= handler);
                });
            }
        }

        /// <summary>
        /// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; delegate rather than a
        /// dedicated handler type, which is why the local handler is declared that way. Each touch
        /// contact captures separately, and e.TouchDevice tells them apart.
        /// </summary>
        public IObservable<TouchEventArgs> GotTouchCapture
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.GotTouchCapture += handler;
                    return Disposable.Create(() => _data.GotTouchCapture -= handler);
                });
            }
        }

        /// <summary>
        /// NewValue is the boxed new enabled state. A disabled window also stops most input streams
        /// here from emitting, because disabled elements do not receive mouse or keyboard input,
        /// yet those streams do not complete.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsEnabledChanged += handler;
                    return Disposable.Create(() => _data.IsEnabledChanged -= handler);
                });
            }
        }

        /// <summary>
        /// When IsHitTestVisible becomes false, mouse, stylus and touch events stop reaching the
        /// window, so streams such as MouseDown go quiet without completing. This stream is how a
        /// subscriber can observe that switch.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsHitTestVisibleChanged += handler;
                    return Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler);
                });
            }
        }

        /// <summary>
        /// True only while the window element itself holds keyboard focus. When focus moves to a
        /// child control this flips to false even though focus stays inside the window;
        /// IsKeyboardFocusWithinChanged covers that case.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsKeyboardFocusedChanged += handler;
                    return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Stays true while focus is on the window or any descendant, so it changes only when focus
        /// enters or leaves the window's tree as a whole. Tabbing between two child textboxes
        /// produces no value.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsKeyboardFocusWithinChanged += handler;
                    return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Reports mouse capture held by the window element itself. Capture taken by a child
        /// control is reported by IsMouseCaptureWithinChanged instead.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsMouseCapturedChanged += handler;
                    return Disposable.Create(() => _data.IsMouseCapturedChanged -= handler);
                });
            }
        }

        /// <summary>
        /// True while the window or any descendant holds mouse capture. NewValue and OldValue are
        /// boxed booleans.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsMouseCaptureWithinChanged += handler;
                    return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Directly over means the window is the topmost hit-tested element under the pointer.
        /// Moving onto a child control turns this false although the pointer is still inside the
        /// window.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsMouseDirectlyOverChanged += handler;
                    return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Stylus version of IsMouseCapturedChanged. It reports capture held by the window element
        /// itself, not by its descendants.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsStylusCapturedChanged += handler;
                    return Disposable.Create(() => _data.IsStylusCapturedChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Covers stylus capture held anywhere in the window's element tree. Its values arrive as
        /// boxed booleans in the args.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsStylusCaptureWithinChanged += handler;
                    return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Flips when the window starts or stops being the topmost element under the stylus, so
        /// moving onto a child yields false.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsStylusDirectlyOverChanged += handler;
                    return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Follows the computed IsVisible value, which depends on Visibility and on the window
        /// being shown: hiding the window emits false and showing it emits true. This is not a
        /// routed event, so there is no Handled flag.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.IsVisibleChanged += handler;
                    return Disposable.Create(() => _data.IsVisibleChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbles from the focused element. Controls that consume a key, such as a TextBox with
        /// typing keys, mark it handled, and it never arrives here; PreviewKeyDown sees such keys
        /// first. When Alt is held, e.Key is Key.System and the real key is in e.SystemKey.
        /// </summary>
        public IObservable<KeyEventArgs> KeyDown
        {
            get
            {
                return Observable.Create<KeyEventArgs>(obs =>
                {
                    KeyEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.KeyDown += handler;
                    return Disposable.Create(() => _data.KeyDown -= handler);
                });
            }
        }

        /// <summary>
        /// Holding a key produces repeated KeyDown values with e.IsRepeat true but a single KeyUp,
        /// so counts of downs and ups from the two streams do not match.
        /// </summary>
        public IObservable<KeyEventArgs> KeyUp
        {
            get
            {
                return Observable.Create<KeyEventArgs>(obs =>
                {
                    KeyEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.KeyUp += handler;
                    return Disposable.Create(() => _data.KeyUp -= handler);
                });
            }
        }

        /// <summary>
        /// WPF raises LayoutUpdated after any layout pass on the dispatcher, not only one that
        /// touched this window, so this stream can be busy. Changing layout inside a subscriber
        /// triggers another pass and another value.
        /// </summary>
        public IObservable<EventArgs> LayoutUpdated
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LayoutUpdated += handler;
                    return Disposable.Create(() => _data.LayoutUpdated -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbles from the descendant losing logical focus, and e.OriginalSource is that element.
        /// Logical focus is tracked per focus scope, so switching to another window need not raise
        /// it.
        /// </summary>
        public IObservable<RoutedEventArgs> LostFocus
        {
            get
            {
                return Observable.Create<RoutedEventArgs>(obs =>
                {
                    RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LostFocus += handler;
                    return Disposable.Create(() => _data.LostFocus -= handler);
                });
            }
        }

        /// <summary>
        /// One keyboard focus move inside the window yields the preview pair first, then
        /// LostKeyboardFocus, then GotKeyboardFocus, with OldFocus and NewFocus naming the same two
        /// elements throughout.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus
        {
            get
            {
                return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
                {
                    KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LostKeyboardFocus += handler;
                    return Disposable.Create(() => _data.LostKeyboardFocus -= handler);
                });
            }
        }

        /// <summary>
        /// Emits when capture is released explicitly or taken away, for example when another
        /// application takes focus mid-drag. A drag that relies on capture should treat a value
        /// here as the end of the gesture.
        /// </summary>
        public IObservable<MouseEventArgs> LostMouseCapture
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LostMouseCapture += handler;
                    return Disposable.Create(() => _data.LostMouseCapture -= handler);
                });
            }
        }

        /// <summary>
        /// Stylus counterpart of LostMouseCapture. The StylusDevice in the args identifies which
        /// pen lost capture.
        /// </summary>
        public IObservable<StylusEventArgs> LostStylusCapture
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LostStylusCapture += handler;
                    return Disposable.Create(() => _data.LostStylusCapture -= handler);
                });
            }
        }

        /// <summary>
        /// Emits once per touch device, so with two fingers down a subscriber may see two values;
        /// e.TouchDevice.Id distinguishes them.
        /// </summary>
        public IObservable<TouchEventArgs> LostTouchCapture
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.LostTouchCapture += handler;
                    return Disposable.Create(() => _data.LostTouchCapture -= handler);
                });
            }
        }

        /// <summary>
        /// Manipulation events only fire when IsManipulationEnabled is true on the window or an
        /// element inside it. This one reports e.BoundaryFeedback, the part of a manipulation that
        /// went past its container's edge. Marking it handled stops the window's default bounce
        /// feedback.
        /// </summary>
        public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
        {
            get
            {
                return Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
                {
                    EventHandler<ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationBoundaryFeedback += handler;
                    return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler);
                });
            }
        }

        /// <summary>
        /// Ends one manipulation, after inertia if inertia ran. e.TotalManipulation holds the
        /// cumulative translation, scale and rotation, and e.FinalVelocities holds the speed at the
        /// end.
        /// </summary>
        public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted
        {
            get
            {
                return Observable.Create<ManipulationCompletedEventArgs>(obs =>
                {
                    EventHandler<ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationCompleted += handler;
                    return Disposable.Create(() => _data.ManipulationCompleted -= handler);
                });
            }
        }

        /// <summary>
        /// Emits many times per gesture. e.DeltaManipulation is the change since the previous value
        /// and e.CumulativeManipulation is the total since ManipulationStarted, so a subscriber
        /// applying deltas must not also apply the cumulative total.
        /// </summary>
        public IObservable<ManipulationDeltaEventArgs> ManipulationDelta
        {
            get
            {
                return Observable.Create<ManipulationDeltaEventArgs>(obs =>
                {
                    EventHandler<ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationDelta += handler;
                    return Disposable.Create(() => _data.ManipulationDelta -= handler);
                });
            }
        }

        /// <summary>
        /// Emits once when fingers lift with velocity. A subscriber sets deceleration on
        /// e.TranslationBehavior and related behaviours here, and must do so synchronously because
        /// WPF reads them when the handler returns.
        /// </summary>
        public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
        {
            get
            {
                return Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
                {
                    EventHandler<ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationInertiaStarting += handler;
                    return Disposable.Create(() => _data.ManipulationInertiaStarting -= handler);
                });
            }
        }

        /// <summary>
        /// Emits when movement begins after ManipulationStarting. e.ManipulationOrigin is the start
        /// point relative to the manipulation container.
        /// </summary>
        public IObservable<ManipulationStartedEventArgs> ManipulationStarted
        {
            get
            {
                return Observable.Create<ManipulationStartedEventArgs>(obs =>
                {
                    EventHandler<ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationStarted += handler;
                    return Disposable.Create(() => _data.ManipulationStarted -= handler);
                });
            }
        }

        /// <summary>
        /// First event of a manipulation. Setting e.ManipulationContainer or e.Mode here decides
        /// the coordinate space and the allowed kinds of movement for every later manipulation
        /// value, so those changes must happen in a synchronous OnNext.
        /// </summary>
        public IObservable<ManipulationStartingEventArgs> ManipulationStarting
        {
            get
            {
                return Observable.Create<ManipulationStartingEventArgs>(obs =>
                {
                    EventHandler<ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.ManipulationStarting += handler;
                    return Disposable.Create(() => _data.ManipulationStarting -= handler);
                });
            }
        }

        /// <summary>
        /// Covers every mouse button. e.ChangedButton says which one and e.ClickCount counts rapid
        /// clicks, so a double click arrives as two values, the second with ClickCount 2. Controls
        /// that handle the press, such as buttons, stop it from bubbling here.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseDown += handler;
                    return Disposable.Create(() => _data.MouseDown -= handler);
                });
            }
        }

        /// <summary>
        /// A direct event raised on the window itself when the pointer enters its area. It does not
        /// bubble, so moving between children inside the window emits nothing here.
        /// </summary>
        public IObservable<MouseEventArgs> MouseEnter
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseEnter += handler;
                    return Disposable.Create(() => _data.MouseEnter -= handler);
                });
            }
        }

        /// <summary>
        /// Counterpart of MouseEnter, also raised only on the window itself, when the pointer
        /// leaves its bounds.
        /// </summary>
        public IObservable<MouseEventArgs> MouseLeave
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseLeave += handler;
                    return Disposable.Create(() => _data.MouseLeave -= handler);
                });
            }
        }

        /// <summary>
        /// Left-button form of MouseDown, so it follows the same handling: a press that a child
        /// control marks handled does not reach this stream either.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseLeftButtonDown += handler;
                    return Disposable.Create(() => _data.MouseLeftButtonDown -= handler);
                });
            }
        }

        /// <summary>
        /// A release can arrive without a matching press on this stream, for example when the press
        /// started outside the window or over a control that handled it. Click logic built from
        /// down and up should not assume pairs.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseLeftButtonUp += handler;
                    return Disposable.Create(() => _data.MouseLeftButtonUp -= handler);
                });
            }
        }

        /// <summary>
        /// Fires for every pointer movement over the window, often dozens of times a second, so
        /// subscribers usually sample or throttle it. e.GetPosition(element) converts the point
        /// into that element's coordinates.
        /// </summary>
        public IObservable<MouseEventArgs> MouseMove
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseMove += handler;
                    return Disposable.Create(() => _data.MouseMove -= handler);
                });
            }
        }

        /// <summary>
        /// Right-button form of MouseDown. e.ClickCount still counts rapid presses, e.g. 2 for a
        /// right-button double click.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseRightButtonDown += handler;
                    return Disposable.Create(() => _data.MouseRightButtonDown -= handler);
                });
            }
        }

        /// <summary>
        /// Like MouseLeftButtonUp, it can emit without a preceding MouseRightButtonDown value if
        /// the press was handled below the window.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseRightButtonUp += handler;
                    return Disposable.Create(() => _data.MouseRightButtonUp -= handler);
                });
            }
        }

        /// <summary>
        /// Release of any button. e.ChangedButton tells which button, and e.ButtonState is
        /// Released.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseUp += handler;
                    return Disposable.Create(() => _data.MouseUp -= handler);
                });
            }
        }

        /// <summary>
        /// e.Delta is signed and positive when the wheel rolls away from the user. A standard wheel
        /// reports 120 per notch, so two notches in one event give 240, and scrolling three lines
        /// per notch gives 240 / 120 * 3 = 6 lines. High-resolution wheels report smaller steps,
        /// which integer division by 120 would drop.
        /// </summary>
        public IObservable<MouseWheelEventArgs> MouseWheel
        {
            get
            {
                return Observable.Create<MouseWheelEventArgs>(obs =>
                {
                    MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseWheel += handler;
                    return Disposable.Create(() => _data.MouseWheel -= handler);
                });
            }
        }

        /// <summary>
        /// Preview events tunnel from the window down toward the target before the matching
        /// bubbling event travels back up, so the window sees this first. Marking e.Handled here
        /// stops descendants' ordinary DragEnter handlers from running.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragEnter
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewDragEnter += handler;
                    return Disposable.Create(() => _data.PreviewDragEnter -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnelling form of DragLeave. The window sees it before the element being left does.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragLeave
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewDragLeave += handler;
                    return Disposable.Create(() => _data.PreviewDragLeave -= handler);
                });
            }
        }

        /// <summary>
        /// Lets the window decide e.Effects for the whole tree before any child sees DragOver, e.g.
        /// to refuse drops everywhere. This works only while the subscriber runs inside the handler
        /// call.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragOver
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewDragOver += handler;
                    return Disposable.Create(() => _data.PreviewDragOver -= handler);
                });
            }
        }

        /// <summary>
        /// Reaches the window before the drop target. Handling it here means the target's ordinary
        /// Drop handlers are not called, and the Drop stream above does not emit either.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDrop
        {
            get
            {
                return Observable.Create<DragEventArgs>(obs =>
                {
                    DragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewDrop += handler;
                    return Disposable.Create(() => _data.PreviewDrop -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnelling counterpart of GiveFeedback. It is raised on the drag source, so it too only
        /// emits for drags started in this window.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback
        {
            get
            {
                return Observable.Create<GiveFeedbackEventArgs>(obs =>
                {
                    GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewGiveFeedback += handler;
                    return Disposable.Create(() => _data.PreviewGiveFeedback -= handler);
                });
            }
        }

        /// <summary>
        /// Runs before focus actually moves. Setting e.Handled to true here cancels the keyboard
        /// focus change, so a subscriber can veto focus moving to a given e.NewFocus.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
        {
            get
            {
                return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
                {
                    KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewGotKeyboardFocus += handler;
                    return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnels from the window to the focused element, so it sees keys before any control can
        /// consume them. Marking e.Handled here suppresses both the control's handling and the
        /// bubbling KeyDown.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyDown
        {
            get
            {
                return Observable.Create<KeyEventArgs>(obs =>
                {
                    KeyEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewKeyDown += handler;
                    return Disposable.Create(() => _data.PreviewKeyDown -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnelling key release. As on the other keyboard streams, e.Key reports Key.System when
        /// Alt is involved, with the real key in e.SystemKey.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyUp
        {
            get
            {
                return Observable.Create<KeyEventArgs>(obs =>
                {
                    KeyEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewKeyUp += handler;
                    return Disposable.Create(() => _data.PreviewKeyUp -= handler);
                });
            }
        }

        /// <summary>
        /// Raised before focus leaves its element. Handling it cancels the move, so focus stays on
        /// e.OldFocus.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
        {
            get
            {
                return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
                {
                    KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewLostKeyboardFocus += handler;
                    return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler);
                });
            }
        }

        /// <summary>
        /// Sees every button press in the window before any child does, even presses a button
        /// control will later consume. That makes it the place to watch clicks the bubbling
        /// MouseDown misses.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseDown += handler;
                    return Disposable.Create(() => _data.PreviewMouseDown -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnelling left-button press. Handling it here stops the child under the pointer from
        /// receiving the press; for example, a Button would not start its click.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseLeftButtonDown += handler;
                    return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnelling left-button release. e.GetPosition gives where the release happened, which
        /// may be outside the pressed element if the pointer moved.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseLeftButtonUp += handler;
                    return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnelling move, as frequent as MouseMove but delivered first, even over controls that
        /// handle movement themselves.
        /// </summary>
        public IObservable<MouseEventArgs> PreviewMouseMove
        {
            get
            {
                return Observable.Create<MouseEventArgs>(obs =>
                {
                    MouseEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseMove += handler;
                    return Disposable.Create(() => _data.PreviewMouseMove -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnelling right-button press, seen by the window before the element under the pointer.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseRightButtonDown += handler;
                    return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnelling right-button release, reaching the window before any descendant reacts to it.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseRightButtonUp += handler;
                    return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler);
                });
            }
        }

        /// <summary>
        /// Tunnelling release of any button. e.ChangedButton identifies which one.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseUp
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseUp += handler;
                    return Disposable.Create(() => _data.PreviewMouseUp -= handler);
                });
            }
        }

        /// <summary>
        /// Reaches the window before inner scroll viewers, which normally handle MouseWheel and
        /// stop it bubbling, so wheel input over a list is often visible only here. e.Delta uses
        /// the same 120-per-notch scale as MouseWheel.
        /// </summary>
        public IObservable<MouseWheelEventArgs> PreviewMouseWheel
        {
            get
            {
                return Observable.Create<MouseWheelEventArgs>(obs =>
                {
                    MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseWheel += handler;
                    return Disposable.Create(() => _data.PreviewMouseWheel -= handler);
                });
            }
        }

        /// <summary>
        /// Raised repeatedly on the drag source while a drag is in progress. e.KeyStates reports
        /// the keys and buttons held, and setting e.Action to DragAction.Cancel ends the drag, e.g.
        /// when e.EscapePressed is true.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag
        {
            get
            {
                return Observable.Create<QueryContinueDragEventArgs>(obs =>
                {
                    QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewQueryContinueDrag += handler;
                    return Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler);
                });
            }
        }

        /// <summary>
        /// Reports a press of a barrel button on the pen, not of the pen tip. e.StylusButton tells
        /// which button.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown
        {
            get
            {
                return Observable.Create<StylusButtonEventArgs>(obs =>
                {
                    StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusButtonDown += handler;
                    return Disposable.Create(() => _data.PreviewStylusButtonDown -= handler);
                });
            }
        }

        /// <summary>
        /// Release of a pen barrel button, tunnelling from the window.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp
        {
            get
            {
                return Observable.Create<StylusButtonEventArgs>(obs =>
                {
                    StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusButtonUp += handler;
                    return Disposable.Create(() => _data.PreviewStylusButtonUp -= handler);
                });
            }
        }

        /// <summary>
        /// The pen tip touches the surface. StylusDownEventArgs adds e.TapCount, so a double tap
        /// arrives with TapCount 2.
        /// </summary>
        public IObservable<StylusDownEventArgs> PreviewStylusDown
        {
            get
            {
                return Observable.Create<StylusDownEventArgs>(obs =>
                {
                    StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusDown += handler;
                    return Disposable.Create(() => _data.PreviewStylusDown -= handler);
                });
            }
        }

        /// <summary>
        /// The pen moves while hovering above the surface without touching it. Only pens that
        /// report hover movement produce it.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInAirMove
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusInAirMove += handler;
                    return Disposable.Create(() => _data.PreviewStylusInAirMove -= handler);
                });
            }
        }

        /// <summary>
        /// The pen has come within detection range of the digitizer over the window.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInRange
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusInRange += handler;
                    return Disposable.Create(() => _data.PreviewStylusInRange -= handler);
                });
            }
        }

        /// <summary>
        /// The pen moves while touching the surface. e.GetStylusPoints returns the points sampled
        /// since the previous event, often several per value.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusMove
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusMove += handler;
                    return Disposable.Create(() => _data.PreviewStylusMove -= handler);
                });
            }
        }

        /// <summary>
        /// The pen has moved beyond detection range, which ends its run of in-air moves.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusOutOfRange
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusOutOfRange += handler;
                    return Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler);
                });
            }
        }

        /// <summary>
        /// Reports a recognised system gesture such as a tap, drag or hold in e.SystemGesture. It
        /// is raised in addition to the raw stylus down, move and up values.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture
        {
            get
            {
                return Observable.Create<StylusSystemGestureEventArgs>(obs =>
                {
                    StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusSystemGesture += handler;
                    return Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler);
                });
            }
        }

        /// <summary>
        /// The pen tip lifts from the surface. This stream tunnels, so it comes before StylusUp.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusUp
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewStylusUp += handler;
                    return Disposable.Create(() => _data.PreviewStylusUp -= handler);
                });
            }
        }

        /// <summary>
        /// Carries the composed text in e.Text, which can hold more than one character or come from
        /// IME composition, unlike KeyDown's single Key. Controls such as TextBox handle TextInput,
        /// so this preview stream is where the window reliably sees typed text.
        /// </summary>
        public IObservable<TextCompositionEventArgs> PreviewTextInput
        {
            get
            {
                return Observable.Create<TextCompositionEventArgs>(obs =>
                {
                    TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewTextInput += handler;
                    return Disposable.Create(() => _data.PreviewTextInput -= handler);
                });
            }
        }

        /// <summary>
        /// A finger touches the window. Each finger is a separate TouchDevice, so a two-finger tap
        /// yields two values with different e.TouchDevice.Id.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchDown
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewTouchDown += handler;
                    return Disposable.Create(() => _data.PreviewTouchDown -= handler);
                });
            }
        }

        /// <summary>
        /// Emits for each finger on each move. e.GetTouchPoint(element) gives that finger's
        /// position relative to the chosen element.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchMove
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewTouchMove += handler;
                    return Disposable.Create(() => _data.PreviewTouchMove -= handler);
                });
            }
        }

        /// <summary>
        /// A finger lifts. Matching it with PreviewTouchDown by TouchDevice.Id is how a subscriber
        /// tracks each finger.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchUp
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewTouchUp += handler;
                    return Disposable.Create(() => _data.PreviewTouchUp -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling counterpart of PreviewQueryContinueDrag, also raised on the drag source. If the
        /// preview was handled, this stream does not emit.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> QueryContinueDrag
        {
            get
            {
                return Observable.Create<QueryContinueDragEventArgs>(obs =>
                {
                    QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.QueryContinueDrag += handler;
                    return Disposable.Create(() => _data.QueryContinueDrag -= handler);
                });
            }
        }

        /// <summary>
        /// Asks which cursor to show. Setting e.Cursor and marking e.Handled in the subscriber
        /// overrides the cursor for the element under the pointer, but only when done
        /// synchronously.
        /// </summary>
        public IObservable<QueryCursorEventArgs> QueryCursor
        {
            get
            {
                return Observable.Create<QueryCursorEventArgs>(obs =>
                {
                    QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.QueryCursor += handler;
                    return Disposable.Create(() => _data.QueryCursor -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling barrel-button press, after PreviewStylusButtonDown.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonDown
        {
            get
            {
                return Observable.Create<StylusButtonEventArgs>(obs =>
                {
                    StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusButtonDown += handler;
                    return Disposable.Create(() => _data.StylusButtonDown -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling barrel-button release, after PreviewStylusButtonUp.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonUp
        {
            get
            {
                return Observable.Create<StylusButtonEventArgs>(obs =>
                {
                    StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusButtonUp += handler;
                    return Disposable.Create(() => _data.StylusButtonUp -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling pen-down with e.TapCount. WPF also promotes stylus input to mouse events, so a
        /// subscriber to both this and MouseDown can see one tap twice.
        /// </summary>
        public IObservable<StylusDownEventArgs> StylusDown
        {
            get
            {
                return Observable.Create<StylusDownEventArgs>(obs =>
                {
                    StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusDown += handler;
                    return Disposable.Create(() => _data.StylusDown -= handler);
                });
            }
        }

        /// <summary>
        /// A direct event like MouseEnter: raised when the pen enters the window's bounds, not as
        /// it moves between children.
        /// </summary>
        public IObservable<StylusEventArgs> StylusEnter
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusEnter += handler;
                    return Disposable.Create(() => _data.StylusEnter -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling hover movement of the pen over the window.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInAirMove
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusInAirMove += handler;
                    return Disposable.Create(() => _data.StylusInAirMove -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling notice that a pen came within range.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInRange
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusInRange += handler;
                    return Disposable.Create(() => _data.StylusInRange -= handler);
                });
            }
        }

        /// <summary>
        /// Counterpart of StylusEnter, raised on the window itself when the pen leaves its bounds.
        /// </summary>
        public IObservable<StylusEventArgs> StylusLeave
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusLeave += handler;
                    return Disposable.Create(() => _data.StylusLeave -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling pen movement while in contact. As with the preview form, one value can carry
        /// several stylus points.
        /// </summary>
        public IObservable<StylusEventArgs> StylusMove
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusMove += handler;
                    return Disposable.Create(() => _data.StylusMove -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling notice that the pen left detection range.
        /// </summary>
        public IObservable<StylusEventArgs> StylusOutOfRange
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusOutOfRange += handler;
                    return Disposable.Create(() => _data.StylusOutOfRange -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling system gesture. e.SystemGesture names the gesture.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture
        {
            get
            {
                return Observable.Create<StylusSystemGestureEventArgs>(obs =>
                {
                    StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusSystemGesture += handler;
                    return Disposable.Create(() => _data.StylusSystemGesture -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling pen-up, after PreviewStylusUp.
        /// </summary>
        public IObservable<StylusEventArgs> StylusUp
        {
            get
            {
                return Observable.Create<StylusEventArgs>(obs =>
                {
                    StylusEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StylusUp += handler;
                    return Disposable.Create(() => _data.StylusUp -= handler);
                });
            }
        }

        /// <summary>
        /// Often silent, because text controls consume text input; only text typed where no control
        /// handles it reaches the window. PreviewTextInput sees it first.
        /// </summary>
        public IObservable<TextCompositionEventArgs> TextInput
        {
            get
            {
                return Observable.Create<TextCompositionEventArgs>(obs =>
                {
                    TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.TextInput += handler;
                    return Disposable.Create(() => _data.TextInput -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling touch press, one per finger. WPF promotes unhandled touch to mouse input, so
        /// the same contact may also show up on MouseDown.
        /// </summary>
        public IObservable<TouchEventArgs> TouchDown
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchDown += handler;
                    return Disposable.Create(() => _data.TouchDown -= handler);
                });
            }
        }

        /// <summary>
        /// Raised when a touch contact moves into the window's bounds or goes down inside them,
        /// with one value per finger.
        /// </summary>
        public IObservable<TouchEventArgs> TouchEnter
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchEnter += handler;
                    return Disposable.Create(() => _data.TouchEnter -= handler);
                });
            }
        }

        /// <summary>
        /// Counterpart of TouchEnter, with one value per finger, matched to it through
        /// e.TouchDevice.Id.
        /// </summary>
        public IObservable<TouchEventArgs> TouchLeave
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchLeave += handler;
                    return Disposable.Create(() => _data.TouchLeave -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling move for each finger. With several fingers down it can be as frequent as
        /// MouseMove.
        /// </summary>
        public IObservable<TouchEventArgs> TouchMove
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchMove += handler;
                    return Disposable.Create(() => _data.TouchMove -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbling finger lift, one value per contact, after PreviewTouchUp.
        /// </summary>
        public IObservable<TouchEventArgs> TouchUp
        {
            get
            {
                return Observable.Create<TouchEventArgs>(obs =>
                {
                    EventHandler<TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TouchUp += handler;
                    return Disposable.Create(() => _data.TouchUp -= handler);
                });
            }
        }

        /// <summary>
        /// Emits as a context menu owned by the window or a descendant closes. It bubbles, with
        /// e.Source giving the owning element.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuClosing
        {
            get
            {
                return Observable.Create<ContextMenuEventArgs>(obs =>
                {
                    ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ContextMenuClosing += handler;
                    return Disposable.Create(() => _data.ContextMenuClosing -= handler);
                });
            }
        }

        /// <summary>
        /// Emits before a context menu opens, and marking e.Handled true in the subscriber stops it
        /// from opening. e.CursorLeft and e.CursorTop give where it was requested; both are -1 when
        /// it is opened from the keyboard.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuOpening
        {
            get
            {
                return Observable.Create<ContextMenuEventArgs>(obs =>
                {
                    ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ContextMenuOpening += handler;
                    return Disposable.Create(() => _data.ContextMenuOpening -= handler);
                });
            }
        }

        /// <summary>
        /// Emits when the window's DataContext is replaced; OldValue and NewValue are the previous
        /// and new objects, or null. Setting the same object again produces no value, because the
        /// property does not change.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged
        {
            get
            {
                return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
                {
                    DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.DataContextChanged += handler;
                    return Disposable.Create(() => _data.DataContextChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Raised once, when the window finishes initializing. These sequences do not replay, so a
        /// subscription made after that point never sees a value.
        /// </summary>
        public IObservable<EventArgs> Initialized
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Initialized += handler;
                    return Disposable.Create(() => _data.Initialized -= handler);
                });
            }
        }

        /// <summary>
        /// Emits when the window is laid out and ready. Subscribe before the window is shown, or
        /// the first Loaded is missed, since nothing here stores past values.
        /// </summary>
        public IObservable<RoutedEventArgs> Loaded
        {
            get
            {
                return Observable.Create<RoutedEventArgs>(obs =>
                {
                    RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Loaded += handler;
                    return Disposable.Create(() => _data.Loaded -= handler);
                });
            }
        }

        /// <summary>
        /// Bubbles when a descendant asks to be scrolled into view, for example on focus.
        /// e.TargetObject and e.TargetRect say what to show and which area, and handling the event
        /// stops outer scroll viewers from scrolling.
        /// </summary>
        public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView
        {
            get
            {
                return Observable.Create<RequestBringIntoViewEventArgs>(obs =>
                {
                    RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.RequestBringIntoView += handler;
                    return Disposable.Create(() => _data.RequestBringIntoView -= handler);
                });
            }
        }

        /// <summary>
        /// e.PreviousSize and e.NewSize hold the rendered sizes, with WidthChanged and
        /// HeightChanged flags. Resizing from 400x300 to 500x300 gives WidthChanged true and
        /// HeightChanged false.
        /// </summary>
        public IObservable<SizeChangedEventArgs> SizeChanged
        {
            get
            {
                return Observable.Create<SizeChangedEventArgs>(obs =>
                {
                    SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.SizeChanged += handler;
                    return Disposable.Create(() => _data.SizeChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Fires only for bindings with NotifyOnSourceUpdated set to true, after a target value is
        /// written back to its source. It bubbles from the bound element.
        /// </summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated
        {
            get
            {
                return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
                {
                    EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.SourceUpdated += handler;
                    return Disposable.Create(() => _data.SourceUpdated -= handler);
                });
            }
        }

        /// <summary>
        /// Requires NotifyOnTargetUpdated on the binding. It emits after a source value is
        /// transferred to a bound property in the window's tree.
        /// </summary>
        public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated
        {
            get
            {
                return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
                {
                    EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
                    _data.TargetUpdated += handler;
                    return Disposable.Create(() => _data.TargetUpdated -= handler);
                });
            }
        }

        /// <summary>
        /// Emits as a tooltip on the window or a descendant closes.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipClosing
        {
            get
            {
                return Observable.Create<ToolTipEventArgs>(obs =>
                {
                    ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ToolTipClosing += handler;
                    return Disposable.Create(() => _data.ToolTipClosing -= handler);
                });
            }
        }

        /// <summary>
        /// Emits before a tooltip shows. Handling it cancels the tooltip, and a subscriber can also
        /// change the element's ToolTip content here.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipOpening
        {
            get
            {
                return Observable.Create<ToolTipEventArgs>(obs =>
                {
                    ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ToolTipOpening += handler;
                    return Disposable.Create(() => _data.ToolTipOpening -= handler);
                });
            }
        }

        /// <summary>
        /// Raised when the window leaves the element tree. It does not dispose any subscription, so
        /// handlers stay attached until the caller disposes them.
        /// </summary>
        public IObservable<RoutedEventArgs> Unloaded
        {
            get
            {
                return Observable.Create<RoutedEventArgs>(obs =>
                {
                    RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Unloaded += handler;
                    return Disposable.Create(() => _data.Unloaded -= handler);
                });
            }
        }

        /// <summary>
        /// Emitted for the second press of a double click. A subscriber that also watches MouseDown
        /// sees both the ClickCount 2 press and this value.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDoubleClick
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.MouseDoubleClick += handler;
                    return Disposable.Create(() => _data.MouseDoubleClick -= handler);
                });
            }
        }

        /// <summary>
        /// Preview form of MouseDoubleClick. e.ChangedButton tells which button was double clicked.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick
        {
            get
            {
                return Observable.Create<MouseButtonEventArgs>(obs =>
                {
                    MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.PreviewMouseDoubleClick += handler;
                    return Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler);
                });
            }
        }

        /// <summary>
        /// Emits each time the window becomes the active window, not only the first time. The args
        /// carry no data.
        /// </summary>
        public IObservable<EventArgs> Activated
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Activated += handler;
                    return Disposable.Create(() => _data.Activated -= handler);
                });
            }
        }

        /// <summary>
        /// The window's last event; after it the window cannot be shown again. No stream here
        /// completes, so callers who want other streams to end at close must compose that
        /// themselves, for example with TakeUntil on this stream.
        /// </summary>
        public IObservable<EventArgs> Closed
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Closed += handler;
                    return Disposable.Create(() => _data.Closed -= handler);
                });
            }
        }

        /// <summary>
        /// Raised before the window closes, and setting e.Cancel to true in OnNext keeps it open,
        /// which only works while the subscriber runs synchronously. With several subscribers, one
        /// setting Cancel holds unless a later one resets it.
        /// </summary>
        public IObservable<System.ComponentModel.CancelEventArgs> Closing
        {
            get
            {
                return Observable.Create<System.ComponentModel.CancelEventArgs>(obs =>
                {
                    System.ComponentModel.CancelEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Closing += handler;
                    return Disposable.Create(() => _data.Closing -= handler);
                });
            }
        }

        /// <summary>
        /// Raised after the window's content is first rendered. It does not fire again on later
        /// redraws, and a late subscriber misses it.
        /// </summary>
        public IObservable<EventArgs> ContentRendered
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.ContentRendered += handler;
                    return Disposable.Create(() => _data.ContentRendered -= handler);
                });
            }
        }

        /// <summary>
        /// Emits whenever another window becomes active, including dialogs this window opens.
        /// </summary>
        public IObservable<EventArgs> Deactivated
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.Deactivated += handler;
                    return Disposable.Create(() => _data.Deactivated -= handler);
                });
            }
        }

        /// <summary>
        /// e.OldDpi and e.NewDpi give the DPI scale. For example, moving from a 96 DPI to a 144 DPI
        /// monitor changes PixelsPerDip from 1.0 to 1.5.
        /// </summary>
        public IObservable<DpiChangedEventArgs> DpiChanged
        {
            get
            {
                return Observable.Create<DpiChangedEventArgs>(obs =>
                {
                    DpiChangedEventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.DpiChanged += handler;
                    return Disposable.Create(() => _data.DpiChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Emits as the window moves. The args are plain EventArgs, so Left and Top are read from
        /// the window, and dragging the title bar produces a value for each step.
        /// </summary>
        public IObservable<EventArgs> LocationChanged
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.LocationChanged += handler;
                    return Disposable.Create(() => _data.LocationChanged -= handler);
                });
            }
        }

        /// <summary>
        /// Raised once the window's Win32 handle exists and before the window is shown, so it is
        /// the first point where handle-based setup can run. Subscribe before Show.
        /// </summary>
        public IObservable<EventArgs> SourceInitialized
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.SourceInitialized += handler;
                    return Disposable.Create(() => _data.SourceInitialized -= handler);
                });
            }
        }

        /// <summary>
        /// Emits when WindowState changes among Normal, Minimized and Maximized. The args carry no
        /// state, so the subscriber reads WindowState from the window.
        /// </summary>
        public IObservable<EventArgs> StateChanged
        {
            get
            {
                return Observable.Create<EventArgs>(obs =>
                {
                    EventHandler handler = (sender, e) => obs.OnNext(e);
                    _data.StateChanged += handler;
                    return Disposable.Create(() => _data.StateChanged -= handler);
                });
            }
        }


    }
}
