/*
 * Turns the routed, dependency-property and window events of one
 * CustomLampProfileAndDimmingCurveWindow into Rx observables, so callers can compose them with
 * LINQ-style operators instead of attaching handlers by hand. Every property follows the same
 * shape: Observable.Create attaches a fresh handler to the matching event on the wrapped window
 * when someone subscribes, and the returned Disposable detaches that same handler on dispose.
 * Nothing is attached until Subscribe is called, and each subscription owns its own handler. The
 * handler forwards only the event args and drops the sender. No sequence ever calls OnCompleted or
 * OnError, so subscribers end their interest only by disposing.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Holds no state besides the wrapped window. A property getter builds a new cold observable on
    /// every access and caches nothing. Two reads of KeyDown therefore give two independent
    /// observables. A caller that wants every subscription to end when the window goes away has to
    /// arrange that itself, for example by disposing on Closed.
    /// </summary>
    internal class RxCustomLampProfileAndDimmingCurveWindowEvents
    {
        /// <summary>
        /// The window whose events are bridged. It is set only by the constructor and read inside
        /// every subscribe and dispose lambda below, so all observables from one instance share
        /// this single target.
        /// </summary>
        CustomLampProfileAndDimmingCurveWindow _data;
        /// <summary>
        /// Stores the window without any check. A null argument is accepted here and only surfaces
        /// as a NullReferenceException on the first Subscribe, when a handler is added to _data.
        /// </summary>
        public RxCustomLampProfileAndDimmingCurveWindowEvents(CustomLampProfileAndDimmingCurveWindow data)
        {
            _data = data;
        }
        /// <summary>
        /// The handler is kept in a local so that the dispose lambda removes the very delegate
        /// instance that was added. A new lambda written inside Disposable.Create would not match
        /// and would stay attached. With two subscribers, two handlers are attached and each drag
        /// entry calls OnNext once per observer. Disposing the first subscription leaves the second
        /// still receiving. WPF raises drag events on a target only while its AllowDrop is true.
        /// </summary>
        public IObservable<DragEventArgs> DragEnter => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.DragEnter += handler; return Disposable.Create(() => _data.DragEnter -= handler); });
        /// <summary>
        /// Each subscription stays attached until it is disposed, because nothing here completes
        /// the sequence, even after the drag ends.
        /// </summary>
        public IObservable<DragEventArgs> DragLeave => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.DragLeave += handler; return Disposable.Create(() => _data.DragLeave -= handler); });
        public IObservable<DragEventArgs> DragOver => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.DragOver += handler; return Disposable.Create(() => _data.DragOver -= handler); });
        /// <summary>
        /// OnNext runs synchronously inside the WPF handler. A subscriber that sets e.Effects or
        /// e.Handled before any thread-hopping operator changes what the drag source sees. Changes
        /// made after an ObserveOn arrive too late.
        /// </summary>
        public IObservable<DragEventArgs> Drop => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.Drop += handler; return Disposable.Create(() => _data.Drop -= handler); });
        /// <summary>
        /// DependencyPropertyChangedEventArgs carries only the boxed OldValue and NewValue. Setting
        /// Focusable from true to false yields OldValue true and NewValue false. The dropped sender
        /// is always _data here, so no information is lost.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.FocusableChanged += handler; return Disposable.Create(() => _data.FocusableChanged -= handler); });
        /// <summary>
        /// This fires on the drag source. A subscriber can set e.UseDefaultCursors and e.Handled to
        /// draw its own cursor, but only while still inside the synchronous OnNext call.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> GiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs => { GiveFeedbackEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.GiveFeedback += handler; return Disposable.Create(() => _data.GiveFeedback -= handler); });
        /// <summary>
        /// GotFocus bubbles, so it also fires when a descendant control gains logical focus.
        /// e.OriginalSource, not the window, identifies which element got it.
        /// </summary>
        public IObservable<RoutedEventArgs> GotFocus => Observable.Create<RoutedEventArgs>(obs => { RoutedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.GotFocus += handler; return Disposable.Create(() => _data.GotFocus -= handler); });
        /// <summary>
        /// KeyboardFocusChangedEventArgs exposes OldFocus and NewFocus. Like GotFocus, it bubbles
        /// up from child elements of the window.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { KeyboardFocusChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.GotKeyboardFocus += handler; return Disposable.Create(() => _data.GotKeyboardFocus -= handler); });
        public IObservable<MouseEventArgs> GotMouseCapture => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.GotMouseCapture += handler; return Disposable.Create(() => _data.GotMouseCapture -= handler); });
        public IObservable<StylusEventArgs> GotStylusCapture => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.GotStylusCapture += handler; return Disposable.Create(() => _data.GotStylusCapture -= handler); });
        /// <summary>
        /// Touch events use the generic EventHandler&lt;TouchEventArgs&gt;, not a dedicated
        /// delegate type. The local's declared type has to match the event's delegate type exactly
        /// for += and -= to compile.
        /// </summary>
        public IObservable<TouchEventArgs> GotTouchCapture => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.GotTouchCapture += handler; return Disposable.Create(() => _data.GotTouchCapture -= handler); });
        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsEnabledChanged += handler; return Disposable.Create(() => _data.IsEnabledChanged -= handler); });
        public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsHitTestVisibleChanged += handler; return Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler); });
        /// <summary>
        /// IsKeyboardFocusedChanged reports focus on the window element itself.
        /// IsKeyboardFocusWithinChanged on the next line also flips when focus moves onto or off
        /// any descendant.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsKeyboardFocusedChanged += handler; return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler); });
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsKeyboardFocusWithinChanged += handler; return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler); });
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsMouseCapturedChanged += handler; return Disposable.Create(() => _data.IsMouseCapturedChanged -= handler); });
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsMouseCaptureWithinChanged += handler; return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler); });
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsMouseDirectlyOverChanged += handler; return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler); });
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsStylusCapturedChanged += handler; return Disposable.Create(() => _data.IsStylusCapturedChanged -= handler); });
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsStylusCaptureWithinChanged += handler; return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler); });
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsStylusDirectlyOverChanged += handler; return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler); });
        /// <summary>
        /// This flips when the window is shown or hidden, and also when an ancestor's visibility
        /// changes. NewValue is a boxed bool.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.IsVisibleChanged += handler; return Disposable.Create(() => _data.IsVisibleChanged -= handler); });
        /// <summary>
        /// When Alt is involved, e.Key reports Key.System and the real key is in e.SystemKey.
        /// Setting e.Handled in the subscriber stops further bubbling, provided it is done
        /// synchronously.
        /// </summary>
        public IObservable<KeyEventArgs> KeyDown => Observable.Create<KeyEventArgs>(obs => { KeyEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.KeyDown += handler; return Disposable.Create(() => _data.KeyDown -= handler); });
        public IObservable<KeyEventArgs> KeyUp => Observable.Create<KeyEventArgs>(obs => { KeyEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.KeyUp += handler; return Disposable.Create(() => _data.KeyUp -= handler); });
        /// <summary>
        /// LayoutUpdated is not routed and is raised after any layout pass in the dispatcher, not
        /// only passes that touch this window. It can therefore fire very often. The plain
        /// EventArgs carries nothing, so subscribers use it only as a signal.
        /// </summary>
        public IObservable<EventArgs> LayoutUpdated => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.LayoutUpdated += handler; return Disposable.Create(() => _data.LayoutUpdated -= handler); });
        /// <summary>
        /// LostFocus bubbles as well, so e.OriginalSource identifies the child that lost logical
        /// focus.
        /// </summary>
        public IObservable<RoutedEventArgs> LostFocus => Observable.Create<RoutedEventArgs>(obs => { RoutedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.LostFocus += handler; return Disposable.Create(() => _data.LostFocus -= handler); });
        public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { KeyboardFocusChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.LostKeyboardFocus += handler; return Disposable.Create(() => _data.LostKeyboardFocus -= handler); });
        public IObservable<MouseEventArgs> LostMouseCapture => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.LostMouseCapture += handler; return Disposable.Create(() => _data.LostMouseCapture -= handler); });
        public IObservable<StylusEventArgs> LostStylusCapture => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.LostStylusCapture += handler; return Disposable.Create(() => _data.LostStylusCapture -= handler); });
        public IObservable<TouchEventArgs> LostTouchCapture => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.LostTouchCapture += handler; return Disposable.Create(() => _data.LostTouchCapture -= handler); });
        /// <summary>
        /// WPF raises the manipulation events only when IsManipulationEnabled is true on the
        /// element being touched. With the default false, this and the following manipulation
        /// observables stay silent.
        /// </summary>
        public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback => Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs => { EventHandler<ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.ManipulationBoundaryFeedback += handler; return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler); });
        public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted => Observable.Create<ManipulationCompletedEventArgs>(obs => { EventHandler<ManipulationCompletedEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.ManipulationCompleted += handler; return Disposable.Create(() => _data.ManipulationCompleted -= handler); });
        public IObservable<ManipulationDeltaEventArgs> ManipulationDelta => Observable.Create<ManipulationDeltaEventArgs>(obs => { EventHandler<ManipulationDeltaEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.ManipulationDelta += handler; return Disposable.Create(() => _data.ManipulationDelta -= handler); });
        /// <summary>
        /// The args let a subscriber set deceleration for the inertia phase. It must do so inside
        /// OnNext, before the handler returns to WPF.
        /// </summary>
        public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting => Observable.Create<ManipulationInertiaStartingEventArgs>(obs => { EventHandler<ManipulationInertiaStartingEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.ManipulationInertiaStarting += handler; return Disposable.Create(() => _data.ManipulationInertiaStarting -= handler); });
        public IObservable<ManipulationStartedEventArgs> ManipulationStarted => Observable.Create<ManipulationStartedEventArgs>(obs => { EventHandler<ManipulationStartedEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.ManipulationStarted += handler; return Disposable.Create(() => _data.ManipulationStarted -= handler); });
        /// <summary>
        /// This is the point where a subscriber sets e.ManipulationContainer or e.Mode. Values set
        /// later in the chain, off the synchronous path, are not seen by WPF.
        /// </summary>
        public IObservable<ManipulationStartingEventArgs> ManipulationStarting => Observable.Create<ManipulationStartingEventArgs>(obs => { EventHandler<ManipulationStartingEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.ManipulationStarting += handler; return Disposable.Create(() => _data.ManipulationStarting -= handler); });
        public IObservable<MouseButtonEventArgs> MouseDown => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseDown += handler; return Disposable.Create(() => _data.MouseDown -= handler); });
        public IObservable<MouseEventArgs> MouseEnter => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseEnter += handler; return Disposable.Create(() => _data.MouseEnter -= handler); });
        public IObservable<MouseEventArgs> MouseLeave => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseLeave += handler; return Disposable.Create(() => _data.MouseLeave -= handler); });
        /// <summary>
        /// MouseLeftButtonDown is a direct event derived from MouseDown for one button. A single
        /// left press therefore reaches both this observable and MouseDown.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseLeftButtonDown += handler; return Disposable.Create(() => _data.MouseLeftButtonDown -= handler); });
        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseLeftButtonUp += handler; return Disposable.Create(() => _data.MouseLeftButtonUp -= handler); });
        /// <summary>
        /// MouseMove fires once per pointer movement, so every operator chained after it runs at
        /// that rate. e.GetPosition reads the device's current position, so it should be called
        /// inside OnNext rather than after a delaying operator.
        /// </summary>
        public IObservable<MouseEventArgs> MouseMove => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseMove += handler; return Disposable.Create(() => _data.MouseMove -= handler); });
        public IObservable<MouseButtonEventArgs> MouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseRightButtonDown += handler; return Disposable.Create(() => _data.MouseRightButtonDown -= handler); });
        public IObservable<MouseButtonEventArgs> MouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseRightButtonUp += handler; return Disposable.Create(() => _data.MouseRightButtonUp -= handler); });
        public IObservable<MouseButtonEventArgs> MouseUp => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseUp += handler; return Disposable.Create(() => _data.MouseUp -= handler); });
        /// <summary>
        /// e.Delta is signed. One notch of a standard wheel gives 120 away from the user and -120
        /// toward the user, so dividing by 120 counts notches.
        /// </summary>
        public IObservable<MouseWheelEventArgs> MouseWheel => Observable.Create<MouseWheelEventArgs>(obs => { MouseWheelEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseWheel += handler; return Disposable.Create(() => _data.MouseWheel -= handler); });
        /// <summary>
        /// The Preview drag events tunnel from the window down to the target before the bubbling
        /// DragEnter/DragOver/Drop pair. Both share one args object, so Handled set here suppresses
        /// the bubbling event.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragEnter => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewDragEnter += handler; return Disposable.Create(() => _data.PreviewDragEnter -= handler); });
        public IObservable<DragEventArgs> PreviewDragLeave => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewDragLeave += handler; return Disposable.Create(() => _data.PreviewDragLeave -= handler); });
        public IObservable<DragEventArgs> PreviewDragOver => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewDragOver += handler; return Disposable.Create(() => _data.PreviewDragOver -= handler); });
        public IObservable<DragEventArgs> PreviewDrop => Observable.Create<DragEventArgs>(obs => { DragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewDrop += handler; return Disposable.Create(() => _data.PreviewDrop -= handler); });
        public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs => { GiveFeedbackEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewGiveFeedback += handler; return Disposable.Create(() => _data.PreviewGiveFeedback -= handler); });
        public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { KeyboardFocusChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewGotKeyboardFocus += handler; return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler); });
        /// <summary>
        /// PreviewKeyDown reaches the window before the focused child control sees KeyDown. Marking
        /// e.Handled here keeps the key from the control entirely, which makes it the place for
        /// window-wide shortcuts.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyDown => Observable.Create<KeyEventArgs>(obs => { KeyEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewKeyDown += handler; return Disposable.Create(() => _data.PreviewKeyDown -= handler); });
        public IObservable<KeyEventArgs> PreviewKeyUp => Observable.Create<KeyEventArgs>(obs => { KeyEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewKeyUp += handler; return Disposable.Create(() => _data.PreviewKeyUp -= handler); });
        public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { KeyboardFocusChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewLostKeyboardFocus += handler; return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler); });
        public IObservable<MouseButtonEventArgs> PreviewMouseDown => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewMouseDown += handler; return Disposable.Create(() => _data.PreviewMouseDown -= handler); });
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewMouseLeftButtonDown += handler; return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler); });
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewMouseLeftButtonUp += handler; return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler); });
        public IObservable<MouseEventArgs> PreviewMouseMove => Observable.Create<MouseEventArgs>(obs => { MouseEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewMouseMove += handler; return Disposable.Create(() => _data.PreviewMouseMove -= handler); });
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewMouseRightButtonDown += handler; return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler); });
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewMouseRightButtonUp += handler; return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler); });
        public IObservable<MouseButtonEventArgs> PreviewMouseUp => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewMouseUp += handler; return Disposable.Create(() => _data.PreviewMouseUp -= handler); });
        public IObservable<MouseWheelEventArgs> PreviewMouseWheel => Observable.Create<MouseWheelEventArgs>(obs => { MouseWheelEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewMouseWheel += handler; return Disposable.Create(() => _data.PreviewMouseWheel -= handler); });
        /// <summary>
        /// Raised on the drag source while the user drags. Setting e.Action to Cancel or Drop in
        /// OnNext ends the drag accordingly.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs => { QueryContinueDragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewQueryContinueDrag += handler; return Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler); });
        /// <summary>
        /// The stylus observables surface pen input separately. WPF may also promote the same pen
        /// contact to mouse events, so subscribing to both stylus and mouse streams can see one
        /// contact twice.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs => { StylusButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewStylusButtonDown += handler; return Disposable.Create(() => _data.PreviewStylusButtonDown -= handler); });
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs => { StylusButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewStylusButtonUp += handler; return Disposable.Create(() => _data.PreviewStylusButtonUp -= handler); });
        public IObservable<StylusDownEventArgs> PreviewStylusDown => Observable.Create<StylusDownEventArgs>(obs => { StylusDownEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewStylusDown += handler; return Disposable.Create(() => _data.PreviewStylusDown -= handler); });
        public IObservable<StylusEventArgs> PreviewStylusInAirMove => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewStylusInAirMove += handler; return Disposable.Create(() => _data.PreviewStylusInAirMove -= handler); });
        public IObservable<StylusEventArgs> PreviewStylusInRange => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewStylusInRange += handler; return Disposable.Create(() => _data.PreviewStylusInRange -= handler); });
        public IObservable<StylusEventArgs> PreviewStylusMove => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewStylusMove += handler; return Disposable.Create(() => _data.PreviewStylusMove -= handler); });
        public IObservable<StylusEventArgs> PreviewStylusOutOfRange => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewStylusOutOfRange += handler; return Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler); });
        /// <summary>
        /// e.SystemGesture names the recognised gesture, such as Tap or Drag, in the Preview and
        /// bubbling variants alike.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs => { StylusSystemGestureEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewStylusSystemGesture += handler; return Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler); });
        public IObservable<StylusEventArgs> PreviewStylusUp => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewStylusUp += handler; return Disposable.Create(() => _data.PreviewStylusUp -= handler); });
        /// <summary>
        /// e.Text holds the composed characters, so keys such as Backspace or arrows never appear
        /// here. Setting e.Handled rejects the input before a text control inserts it.
        /// </summary>
        public IObservable<TextCompositionEventArgs> PreviewTextInput => Observable.Create<TextCompositionEventArgs>(obs => { TextCompositionEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewTextInput += handler; return Disposable.Create(() => _data.PreviewTextInput -= handler); });
        public IObservable<TouchEventArgs> PreviewTouchDown => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewTouchDown += handler; return Disposable.Create(() => _data.PreviewTouchDown -= handler); });
        public IObservable<TouchEventArgs> PreviewTouchMove => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewTouchMove += handler; return Disposable.Create(() => _data.PreviewTouchMove -= handler); });
        public IObservable<TouchEventArgs> PreviewTouchUp => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewTouchUp += handler; return Disposable.Create(() => _data.PreviewTouchUp -= handler); });
        public IObservable<QueryContinueDragEventArgs> QueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs => { QueryContinueDragEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.QueryContinueDrag += handler; return Disposable.Create(() => _data.QueryContinueDrag -= handler); });
        /// <summary>
        /// A subscriber sets e.Cursor and marks e.Handled to override the cursor shown over the
        /// window.
        /// </summary>
        public IObservable<QueryCursorEventArgs> QueryCursor => Observable.Create<QueryCursorEventArgs>(obs => { QueryCursorEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.QueryCursor += handler; return Disposable.Create(() => _data.QueryCursor -= handler); });
        public IObservable<StylusButtonEventArgs> StylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs => { StylusButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusButtonDown += handler; return Disposable.Create(() => _data.StylusButtonDown -= handler); });
        public IObservable<StylusButtonEventArgs> StylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs => { StylusButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusButtonUp += handler; return Disposable.Create(() => _data.StylusButtonUp -= handler); });
        public IObservable<StylusDownEventArgs> StylusDown => Observable.Create<StylusDownEventArgs>(obs => { StylusDownEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusDown += handler; return Disposable.Create(() => _data.StylusDown -= handler); });
        public IObservable<StylusEventArgs> StylusEnter => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusEnter += handler; return Disposable.Create(() => _data.StylusEnter -= handler); });
        public IObservable<StylusEventArgs> StylusInAirMove => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusInAirMove += handler; return Disposable.Create(() => _data.StylusInAirMove -= handler); });
        public IObservable<StylusEventArgs> StylusInRange => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusInRange += handler; return Disposable.Create(() => _data.StylusInRange -= handler); });
        public IObservable<StylusEventArgs> StylusLeave => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusLeave += handler; return Disposable.Create(() => _data.StylusLeave -= handler); });
        public IObservable<StylusEventArgs> StylusMove => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusMove += handler; return Disposable.Create(() => _data.StylusMove -= handler); });
        public IObservable<StylusEventArgs> StylusOutOfRange => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusOutOfRange += handler; return Disposable.Create(() => _data.StylusOutOfRange -= handler); });
        public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs => { StylusSystemGestureEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusSystemGesture += handler; return Disposable.Create(() => _data.StylusSystemGesture -= handler); });
        public IObservable<StylusEventArgs> StylusUp => Observable.Create<StylusEventArgs>(obs => { StylusEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StylusUp += handler; return Disposable.Create(() => _data.StylusUp -= handler); });
        /// <summary>
        /// Text controls such as TextBox mark TextInput handled themselves, so the bubbling event
        /// often never reaches the window. PreviewTextInput above still sees that input.
        /// </summary>
        public IObservable<TextCompositionEventArgs> TextInput => Observable.Create<TextCompositionEventArgs>(obs => { TextCompositionEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.TextInput += handler; return Disposable.Create(() => _data.TextInput -= handler); });
        /// <summary>
        /// Touch contacts can also be promoted to mouse events, so a consumer of both TouchDown and
        /// MouseDown may count one tap twice.
        /// </summary>
        public IObservable<TouchEventArgs> TouchDown => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.TouchDown += handler; return Disposable.Create(() => _data.TouchDown -= handler); });
        public IObservable<TouchEventArgs> TouchEnter => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.TouchEnter += handler; return Disposable.Create(() => _data.TouchEnter -= handler); });
        public IObservable<TouchEventArgs> TouchLeave => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.TouchLeave += handler; return Disposable.Create(() => _data.TouchLeave -= handler); });
        public IObservable<TouchEventArgs> TouchMove => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.TouchMove += handler; return Disposable.Create(() => _data.TouchMove -= handler); });
        public IObservable<TouchEventArgs> TouchUp => Observable.Create<TouchEventArgs>(obs => { EventHandler<TouchEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.TouchUp += handler; return Disposable.Create(() => _data.TouchUp -= handler); });
        /// <summary>
        /// Opening can be cancelled by setting e.Handled in OnNext. Closing reports after the menu
        /// is dismissed.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuClosing => Observable.Create<ContextMenuEventArgs>(obs => { ContextMenuEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.ContextMenuClosing += handler; return Disposable.Create(() => _data.ContextMenuClosing -= handler); });
        public IObservable<ContextMenuEventArgs> ContextMenuOpening => Observable.Create<ContextMenuEventArgs>(obs => { ContextMenuEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.ContextMenuOpening += handler; return Disposable.Create(() => _data.ContextMenuOpening -= handler); });
        /// <summary>
        /// Assigning a new DataContext gives OldValue as the previous object and NewValue as the
        /// new one. Either can be null, for example on first assignment.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { DependencyPropertyChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.DataContextChanged += handler; return Disposable.Create(() => _data.DataContextChanged -= handler); });
        /// <summary>
        /// Initialized is raised once per window. A subscription made after it has fired gets
        /// nothing, because these observables do not replay past events.
        /// </summary>
        public IObservable<EventArgs> Initialized => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.Initialized += handler; return Disposable.Create(() => _data.Initialized -= handler); });
        /// <summary>
        /// For a window, Loaded is raised once layout has run and the window is about to render.
        /// Like Initialized, there is no replay for late subscribers.
        /// </summary>
        public IObservable<RoutedEventArgs> Loaded => Observable.Create<RoutedEventArgs>(obs => { RoutedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.Loaded += handler; return Disposable.Create(() => _data.Loaded -= handler); });
        public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView => Observable.Create<RequestBringIntoViewEventArgs>(obs => { RequestBringIntoViewEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.RequestBringIntoView += handler; return Disposable.Create(() => _data.RequestBringIntoView -= handler); });
        /// <summary>
        /// Resizing from 800x600 to 1024x600 gives PreviousSize 800x600, NewSize 1024x600,
        /// WidthChanged true and HeightChanged false.
        /// </summary>
        public IObservable<SizeChangedEventArgs> SizeChanged => Observable.Create<SizeChangedEventArgs>(obs => { SizeChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.SizeChanged += handler; return Disposable.Create(() => _data.SizeChanged -= handler); });
        /// <summary>
        /// WPF raises SourceUpdated only for bindings with NotifyOnSourceUpdated set, and
        /// TargetUpdated only for bindings with NotifyOnTargetUpdated set. Without that, these two
        /// observables stay silent.
        /// </summary>
        public IObservable<DataTransferEventArgs> SourceUpdated => Observable.Create<DataTransferEventArgs>(obs => { EventHandler<DataTransferEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.SourceUpdated += handler; return Disposable.Create(() => _data.SourceUpdated -= handler); });
        public IObservable<DataTransferEventArgs> TargetUpdated => Observable.Create<DataTransferEventArgs>(obs => { EventHandler<DataTransferEventArgs> handler = (sender, e) => { obs.OnNext(e); }; _data.TargetUpdated += handler; return Disposable.Create(() => _data.TargetUpdated -= handler); });
        /// <summary>
        /// Setting e.Handled in ToolTipOpening suppresses the tooltip. ToolTipClosing reports its
        /// dismissal.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipClosing => Observable.Create<ToolTipEventArgs>(obs => { ToolTipEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.ToolTipClosing += handler; return Disposable.Create(() => _data.ToolTipClosing -= handler); });
        public IObservable<ToolTipEventArgs> ToolTipOpening => Observable.Create<ToolTipEventArgs>(obs => { ToolTipEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.ToolTipOpening += handler; return Disposable.Create(() => _data.ToolTipOpening -= handler); });
        /// <summary>
        /// Unloaded does not dispose any subscription. Handlers attached through this class stay on
        /// the window until each subscriber disposes.
        /// </summary>
        public IObservable<RoutedEventArgs> Unloaded => Observable.Create<RoutedEventArgs>(obs => { RoutedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.Unloaded += handler; return Disposable.Create(() => _data.Unloaded -= handler); });
        /// <summary>
        /// A double click also raises MouseDown twice, with e.ClickCount 1 then 2, alongside one
        /// MouseDoubleClick. Filtering MouseDown on ClickCount avoids handling the same gesture
        /// twice.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDoubleClick => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.MouseDoubleClick += handler; return Disposable.Create(() => _data.MouseDoubleClick -= handler); });
        public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick => Observable.Create<MouseButtonEventArgs>(obs => { MouseButtonEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.PreviewMouseDoubleClick += handler; return Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler); });
        /// <summary>
        /// Activated and Deactivated alternate as the window gains and loses foreground status. The
        /// plain EventArgs carries no data.
        /// </summary>
        public IObservable<EventArgs> Activated => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.Activated += handler; return Disposable.Create(() => _data.Activated -= handler); });
        /// <summary>
        /// Closed is the last window event. Because no observable here completes on its own, Closed
        /// is a natural signal for ending other subscriptions, for example with TakeUntil. An
        /// exception thrown inside any OnNext propagates back into WPF's event raising.
        /// </summary>
        public IObservable<EventArgs> Closed => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.Closed += handler; return Disposable.Create(() => _data.Closed -= handler); });
        /// <summary>
        /// e.Cancel set to true inside OnNext keeps the window open. It must be set synchronously,
        /// since WPF reads it as soon as the handler returns.
        /// </summary>
        public IObservable<CancelEventArgs> Closing => Observable.Create<CancelEventArgs>(obs => { CancelEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.Closing += handler; return Disposable.Create(() => _data.Closing -= handler); });
        /// <summary>
        /// Raised after the window's content has first been rendered, once per window and without
        /// replay.
        /// </summary>
        public IObservable<EventArgs> ContentRendered => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.ContentRendered += handler; return Disposable.Create(() => _data.ContentRendered -= handler); });
        public IObservable<EventArgs> Deactivated => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.Deactivated += handler; return Disposable.Create(() => _data.Deactivated -= handler); });
        /// <summary>
        /// e.OldDpi and e.NewDpi describe the change. Moving from a 96 DPI to a 144 DPI monitor
        /// gives a scale factor of 1.0 before and 1.5 after.
        /// </summary>
        public IObservable<DpiChangedEventArgs> DpiChanged => Observable.Create<DpiChangedEventArgs>(obs => { DpiChangedEventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.DpiChanged += handler; return Disposable.Create(() => _data.DpiChanged -= handler); });
        /// <summary>
        /// The args are empty, so subscribers read the window's Left and Top themselves to learn
        /// the new position.
        /// </summary>
        public IObservable<EventArgs> LocationChanged => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.LocationChanged += handler; return Disposable.Create(() => _data.LocationChanged -= handler); });
        /// <summary>
        /// SourceInitialized fires once the native window handle exists, before the window is
        /// shown. Handle-based setup belongs here, and subscriptions made later miss it.
        /// </summary>
        public IObservable<EventArgs> SourceInitialized => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.SourceInitialized += handler; return Disposable.Create(() => _data.SourceInitialized -= handler); });
        /// <summary>
        /// The args do not carry the new state. Subscribers read the window's WindowState inside
        /// OnNext to see whether it is now minimised, maximised or normal.
        /// </summary>
        public IObservable<EventArgs> StateChanged => Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => { obs.OnNext(e); }; _data.StateChanged += handler; return Disposable.Create(() => _data.StateChanged -= handler); });
    }
}
