/*
 * Turns the events of one WPF ListView into Rx observable streams, so callers can filter, combine
 * and dispose of UI input with LINQ operators instead of attaching handlers by hand. The
 * constructor stores the ListView, and the field holding it is the only state. Every property
 * getter builds a fresh cold observable with Observable.Create. Nothing is attached until
 * Subscribe is called; then one handler is added for that subscriber alone, and disposing the
 * subscription removes exactly that handler. Only the event arguments are pushed, never the
 * sender, and no stream completes or errors on its own, so a subscription lasts until it is
 * disposed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace System.Windows.Controls
{
	/// <summary>
	/// Provides the reactive extensions for the <see cref="ListView"/> class.
	/// </summary>
	class RxListViewEvents
	{
		/// <summary>
		/// The wrapped control. It is read afresh by every subscription, so all streams from one
		/// instance watch the same ListView.
		/// </summary>
		private readonly ListView _data;

		/// <summary>
		/// Nothing is attached here and null is not checked. With a null ListView the failure only
		/// surfaces when a stream is subscribed, because the event access runs inside the subscribe
		/// delegate.
		/// </summary>
		public RxListViewEvents(ListView data)
		{
			this._data = data;
		}

		/// <summary>
		/// Target-side drag stream. It fires when a drag enters the ListView or, since DragEnter
		/// bubbles, any descendant. WPF raises drop-target events here only when AllowDrop is true.
		/// </summary>
		public IObservable<DragEventArgs> DragEnter
		{
			get
			{
				// Observable.Create defers the body below to Subscribe time. Reading this property
				// twice yields two independent observables, and subscribing the same one twice
				// attaches two handlers, so each event then reaches both subscribers once.
				return Observable.Create<DragEventArgs>(obs => {
					// The handler is held in a local so the disposal lambda can use the same
					// delegate instance; -= matches by delegate identity, and a newly written
					// lambda there would remove nothing and leave this handler attached. OnNext
					// runs synchronously on the thread that raised the event, normally the
					// dispatcher thread, so a subscriber that sets e.Effects or e.Handled changes
					// what later handlers and WPF see.
					DragEventHandler eh = (sender, e) => obs.OnNext(e);
					// From here the ListView's handler list holds the handler, and through it the
					// observer. An undisposed subscription keeps its subscriber reachable for as
					// long as the control is.
					_data.DragEnter += eh;
					// Disposal removes only this subscriber's handler and leaves other
					// subscriptions attached. Since OnCompleted is never called, only an explicit
					// Dispose or an operator such as Take or TakeUntil ends this stream.
					return Disposable.Create(() => _data.DragEnter -= eh);
				});
			}
		}

		/// <summary>
		/// Because drag events bubble, moving between two child items can put a leave and an enter
		/// on these streams even while the pointer stays inside the ListView.
		/// </summary>
		public IObservable<DragEventArgs> DragLeave
		{
			get
			{
				return Observable.Create<DragEventArgs>(obs => {
					DragEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.DragLeave += eh;
					return Disposable.Create(() => _data.DragLeave -= eh);
				});
			}
		}

		/// <summary>
		/// Raised repeatedly while the pointer moves over the target. The e.Effects value a
		/// subscriber sets, for example DragDropEffects.Copy, decides the feedback the drag source
		/// gets, so it is usually set on every event rather than once.
		/// </summary>
		public IObservable<DragEventArgs> DragOver
		{
			get
			{
				return Observable.Create<DragEventArgs>(obs => {
					DragEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.DragOver += eh;
					return Disposable.Create(() => _data.DragOver -= eh);
				});
			}
		}

		/// <summary>
		/// Delivers the drop itself. e.Data holds the dragged payload, read with GetDataPresent and
		/// GetData.
		/// </summary>
		public IObservable<DragEventArgs> Drop
		{
			get
			{
				return Observable.Create<DragEventArgs>(obs => {
					DragEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.Drop += eh;
					return Disposable.Create(() => _data.Drop -= eh);
				});
			}
		}

		/// <summary>
		/// A plain dependency-property change notification, not a routed event. It fires only for
		/// this ListView's own Focusable, with OldValue and NewValue boxed as bool. With the sender
		/// dropped, the args alone do not say which element changed.
		/// </summary>
		public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.FocusableChanged += eh;
					return Disposable.Create(() => _data.FocusableChanged -= eh);
				});
			}
		}

		/// <summary>
		/// Source-side drag stream, raised only while a drag started from this ListView is running.
		/// Setting e.UseDefaultCursors to false and e.Handled to true lets a subscriber draw its
		/// own cursor.
		/// </summary>
		public IObservable<GiveFeedbackEventArgs> GiveFeedback
		{
			get
			{
				return Observable.Create<GiveFeedbackEventArgs>(obs => {
					GiveFeedbackEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.GiveFeedback += eh;
					return Disposable.Create(() => _data.GiveFeedback -= eh);
				});
			}
		}

		/// <summary>
		/// Logical focus, which bubbles from whichever descendant received it. e.OriginalSource
		/// tells a focused item apart from the ListView itself.
		/// </summary>
		public IObservable<RoutedEventArgs> GotFocus
		{
			get
			{
				return Observable.Create<RoutedEventArgs>(obs => {
					RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.GotFocus += eh;
					return Disposable.Create(() => _data.GotFocus -= eh);
				});
			}
		}

		/// <summary>
		/// e.OldFocus and e.NewFocus name both ends of the move, and either can be a descendant of
		/// this ListView since the event bubbles.
		/// </summary>
		public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus
		{
			get
			{
				return Observable.Create<KeyboardFocusChangedEventArgs>(obs => {
					KeyboardFocusChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.GotKeyboardFocus += eh;
					return Disposable.Create(() => _data.GotKeyboardFocus -= eh);
				});
			}
		}

		/// <summary>
		/// Fires when this element or, through bubbling, a descendant takes mouse capture.
		/// </summary>
		public IObservable<MouseEventArgs> GotMouseCapture
		{
			get
			{
				return Observable.Create<MouseEventArgs>(obs => {
					MouseEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.GotMouseCapture += eh;
					return Disposable.Create(() => _data.GotMouseCapture -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> GotStylusCapture
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.GotStylusCapture += eh;
					return Disposable.Create(() => _data.GotStylusCapture -= eh);
				});
			}
		}

		/// <summary>
		/// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; delegate rather than a
		/// dedicated delegate type. The local's type must match the event for += and -= to compile.
		/// </summary>
		public IObservable<TouchEventArgs> GotTouchCapture
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.GotTouchCapture += eh;
					return Disposable.Create(() => _data.GotTouchCapture -= eh);
				});
			}
		}

		/// <summary>
		/// IsEnabled on a child follows its ancestors, so disabling a parent also fires this
		/// stream, for example with OldValue true and NewValue false.
		/// </summary>
		public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsEnabledChanged += eh;
					return Disposable.Create(() => _data.IsEnabledChanged -= eh);
				});
			}
		}

		/// <summary>
		/// IsHitTestVisible likewise follows ancestors. While it is false, no mouse, stylus or
		/// touch input reaches the streams below.
		/// </summary>
		public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsHitTestVisibleChanged += eh;
					return Disposable.Create(() => _data.IsHitTestVisibleChanged -= eh);
				});
			}
		}

		/// <summary>
		/// True only while the ListView element itself holds keyboard focus. A focused item sets
		/// IsKeyboardFocusWithin instead, which is reported by the next stream.
		/// </summary>
		public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsKeyboardFocusedChanged += eh;
					return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= eh);
				});
			}
		}

		public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsKeyboardFocusWithinChanged += eh;
					return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= eh);
				});
			}
		}

		/// <summary>
		/// Captured covers this element alone, while CaptureWithin also covers descendants.
		/// Together they tell a capture taken by an item from one taken by the list.
		/// </summary>
		public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsMouseCapturedChanged += eh;
					return Disposable.Create(() => _data.IsMouseCapturedChanged -= eh);
				});
			}
		}

		public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsMouseCaptureWithinChanged += eh;
					return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= eh);
				});
			}
		}

		/// <summary>
		/// Unlike MouseEnter, this turns false as soon as the pointer moves onto a child element,
		/// because only the innermost hit element counts as directly over.
		/// </summary>
		public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsMouseDirectlyOverChanged += eh;
					return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= eh);
				});
			}
		}

		/// <summary>
		/// Stylus counterparts of the mouse capture and directly-over streams above, with the same
		/// split between this element and its descendants.
		/// </summary>
		public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsStylusCapturedChanged += eh;
					return Disposable.Create(() => _data.IsStylusCapturedChanged -= eh);
				});
			}
		}

		public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsStylusCaptureWithinChanged += eh;
					return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= eh);
				});
			}
		}

		public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsStylusDirectlyOverChanged += eh;
					return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= eh);
				});
			}
		}

		/// <summary>
		/// IsVisible depends on ancestors and on being in a shown visual tree, not only on
		/// Visibility. Collapsing a parent also pushes NewValue false here.
		/// </summary>
		public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.IsVisibleChanged += eh;
					return Disposable.Create(() => _data.IsVisibleChanged -= eh);
				});
			}
		}

		/// <summary>
		/// Key events bubble from the focused element, so keys pressed while an item has focus
		/// arrive here too, unless something below marked them handled. e.Key and e.IsRepeat tell a
		/// held key apart from a fresh press.
		/// </summary>
		public IObservable<KeyEventArgs> KeyDown
		{
			get
			{
				return Observable.Create<KeyEventArgs>(obs => {
					KeyEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.KeyDown += eh;
					return Disposable.Create(() => _data.KeyDown -= eh);
				});
			}
		}

		public IObservable<KeyEventArgs> KeyUp
		{
			get
			{
				return Observable.Create<KeyEventArgs>(obs => {
					KeyEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.KeyUp += eh;
					return Disposable.Create(() => _data.KeyUp -= eh);
				});
			}
		}

		/// <summary>
		/// WPF does not tie LayoutUpdated to this control. It is raised after any layout pass on
		/// the dispatcher, so this stream can fire for changes elsewhere in the window. Its args
		/// are plain EventArgs with nothing to filter by.
		/// </summary>
		public IObservable<EventArgs> LayoutUpdated
		{
			get
			{
				return Observable.Create<EventArgs>(obs => {
					EventHandler eh = (sender, e) => obs.OnNext(e);
					_data.LayoutUpdated += eh;
					return Disposable.Create(() => _data.LayoutUpdated -= eh);
				});
			}
		}

		public IObservable<RoutedEventArgs> LostFocus
		{
			get
			{
				return Observable.Create<RoutedEventArgs>(obs => {
					RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.LostFocus += eh;
					return Disposable.Create(() => _data.LostFocus -= eh);
				});
			}
		}

		/// <summary>
		/// Mirrors GotKeyboardFocus. When focus moves between two items of the list, a lost and a
		/// got event both bubble to this ListView.
		/// </summary>
		public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus
		{
			get
			{
				return Observable.Create<KeyboardFocusChangedEventArgs>(obs => {
					KeyboardFocusChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.LostKeyboardFocus += eh;
					return Disposable.Create(() => _data.LostKeyboardFocus -= eh);
				});
			}
		}

		/// <summary>
		/// Raised whenever capture ends for this element or a descendant, including when another
		/// element takes capture, not only on an explicit release.
		/// </summary>
		public IObservable<MouseEventArgs> LostMouseCapture
		{
			get
			{
				return Observable.Create<MouseEventArgs>(obs => {
					MouseEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.LostMouseCapture += eh;
					return Disposable.Create(() => _data.LostMouseCapture -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> LostStylusCapture
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.LostStylusCapture += eh;
					return Disposable.Create(() => _data.LostStylusCapture -= eh);
				});
			}
		}

		public IObservable<TouchEventArgs> LostTouchCapture
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.LostTouchCapture += eh;
					return Disposable.Create(() => _data.LostTouchCapture -= eh);
				});
			}
		}

		/// <summary>
		/// Manipulation streams produce values only when IsManipulationEnabled is true on the
		/// element touched. WPF raises them in the order Starting, Started, a run of Delta,
		/// InertiaStarting, Completed, and BoundaryFeedback when a delta reports that it hit an
		/// edge.
		/// </summary>
		public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
		{
			get
			{
				return Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs => {
					EventHandler<ManipulationBoundaryFeedbackEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.ManipulationBoundaryFeedback += eh;
					return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= eh);
				});
			}
		}

		public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted
		{
			get
			{
				return Observable.Create<ManipulationCompletedEventArgs>(obs => {
					EventHandler<ManipulationCompletedEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.ManipulationCompleted += eh;
					return Disposable.Create(() => _data.ManipulationCompleted -= eh);
				});
			}
		}

		/// <summary>
		/// e.DeltaManipulation holds the change since the previous Delta, while
		/// e.CumulativeManipulation holds the total since Started. Two deltas of 10 and 15 pixels
		/// of translation give a cumulative 25.
		/// </summary>
		public IObservable<ManipulationDeltaEventArgs> ManipulationDelta
		{
			get
			{
				return Observable.Create<ManipulationDeltaEventArgs>(obs => {
					EventHandler<ManipulationDeltaEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.ManipulationDelta += eh;
					return Disposable.Create(() => _data.ManipulationDelta -= eh);
				});
			}
		}

		/// <summary>
		/// Setting deceleration values on e.TranslationBehavior here controls how long inertia
		/// keeps producing Delta events after the contact lifts.
		/// </summary>
		public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
		{
			get
			{
				return Observable.Create<ManipulationInertiaStartingEventArgs>(obs => {
					EventHandler<ManipulationInertiaStartingEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.ManipulationInertiaStarting += eh;
					return Disposable.Create(() => _data.ManipulationInertiaStarting -= eh);
				});
			}
		}

		public IObservable<ManipulationStartedEventArgs> ManipulationStarted
		{
			get
			{
				return Observable.Create<ManipulationStartedEventArgs>(obs => {
					EventHandler<ManipulationStartedEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.ManipulationStarted += eh;
					return Disposable.Create(() => _data.ManipulationStarted -= eh);
				});
			}
		}

		/// <summary>
		/// The earliest manipulation event. e.ManipulationContainer and e.Mode can be set here, for
		/// example to limit the gesture to translation.
		/// </summary>
		public IObservable<ManipulationStartingEventArgs> ManipulationStarting
		{
			get
			{
				return Observable.Create<ManipulationStartingEventArgs>(obs => {
					EventHandler<ManipulationStartingEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.ManipulationStarting += eh;
					return Disposable.Create(() => _data.ManipulationStarting -= eh);
				});
			}
		}

		/// <summary>
		/// MouseDown covers every button. e.ChangedButton tells which one, and e.ClickCount is 2 on
		/// the second press of a double click.
		/// </summary>
		public IObservable<MouseButtonEventArgs> MouseDown
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseDown += eh;
					return Disposable.Create(() => _data.MouseDown -= eh);
				});
			}
		}

		/// <summary>
		/// MouseEnter and MouseLeave are direct events on this element only, so moving between
		/// items does not raise them again, unlike IsMouseDirectlyOverChanged.
		/// </summary>
		public IObservable<MouseEventArgs> MouseEnter
		{
			get
			{
				return Observable.Create<MouseEventArgs>(obs => {
					MouseEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseEnter += eh;
					return Disposable.Create(() => _data.MouseEnter -= eh);
				});
			}
		}

		public IObservable<MouseEventArgs> MouseLeave
		{
			get
			{
				return Observable.Create<MouseEventArgs>(obs => {
					MouseEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseLeave += eh;
					return Disposable.Create(() => _data.MouseLeave -= eh);
				});
			}
		}

		/// <summary>
		/// Handlers added with += are skipped for input an inner element already marked handled. A
		/// click an item consumes may therefore never arrive here, and the Preview streams are the
		/// ones that see every press.
		/// </summary>
		public IObservable<MouseButtonEventArgs> MouseLeftButtonDown
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseLeftButtonDown += eh;
					return Disposable.Create(() => _data.MouseLeftButtonDown -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> MouseLeftButtonUp
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseLeftButtonUp += eh;
					return Disposable.Create(() => _data.MouseLeftButtonUp -= eh);
				});
			}
		}

		/// <summary>
		/// Fires for every pointer movement over the list or its items, often many times a second.
		/// Throttle or Sample keeps downstream work bounded.
		/// </summary>
		public IObservable<MouseEventArgs> MouseMove
		{
			get
			{
				return Observable.Create<MouseEventArgs>(obs => {
					MouseEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseMove += eh;
					return Disposable.Create(() => _data.MouseMove -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> MouseRightButtonDown
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseRightButtonDown += eh;
					return Disposable.Create(() => _data.MouseRightButtonDown -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> MouseRightButtonUp
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseRightButtonUp += eh;
					return Disposable.Create(() => _data.MouseRightButtonUp -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> MouseUp
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseUp += eh;
					return Disposable.Create(() => _data.MouseUp -= eh);
				});
			}
		}

		/// <summary>
		/// e.Delta is signed: positive when the wheel turns away from the user, and one notch of a
		/// standard wheel reports 120, so -240 means two notches toward the user. The inner
		/// ScrollViewer marks wheel events it scrolls on as handled, so this bubbling stream can
		/// miss them.
		/// </summary>
		public IObservable<MouseWheelEventArgs> MouseWheel
		{
			get
			{
				return Observable.Create<MouseWheelEventArgs>(obs => {
					MouseWheelEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseWheel += eh;
					return Disposable.Create(() => _data.MouseWheel -= eh);
				});
			}
		}

		/// <summary>
		/// Preview streams tunnel from the window down to the target before the matching bubbling
		/// stream above. A subscriber that sets e.Handled here stops the bubbling counterpart,
		/// including this class's own stream, from firing for that input.
		/// </summary>
		public IObservable<DragEventArgs> PreviewDragEnter
		{
			get
			{
				return Observable.Create<DragEventArgs>(obs => {
					DragEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewDragEnter += eh;
					return Disposable.Create(() => _data.PreviewDragEnter -= eh);
				});
			}
		}

		public IObservable<DragEventArgs> PreviewDragLeave
		{
			get
			{
				return Observable.Create<DragEventArgs>(obs => {
					DragEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewDragLeave += eh;
					return Disposable.Create(() => _data.PreviewDragLeave -= eh);
				});
			}
		}

		public IObservable<DragEventArgs> PreviewDragOver
		{
			get
			{
				return Observable.Create<DragEventArgs>(obs => {
					DragEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewDragOver += eh;
					return Disposable.Create(() => _data.PreviewDragOver -= eh);
				});
			}
		}

		public IObservable<DragEventArgs> PreviewDrop
		{
			get
			{
				return Observable.Create<DragEventArgs>(obs => {
					DragEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewDrop += eh;
					return Disposable.Create(() => _data.PreviewDrop -= eh);
				});
			}
		}

		public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback
		{
			get
			{
				return Observable.Create<GiveFeedbackEventArgs>(obs => {
					GiveFeedbackEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewGiveFeedback += eh;
					return Disposable.Create(() => _data.PreviewGiveFeedback -= eh);
				});
			}
		}

		/// <summary>
		/// Setting e.Handled to true here cancels the focus move, so a subscriber can keep focus
		/// from entering the list or one of its items.
		/// </summary>
		public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
		{
			get
			{
				return Observable.Create<KeyboardFocusChangedEventArgs>(obs => {
					KeyboardFocusChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewGotKeyboardFocus += eh;
					return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= eh);
				});
			}
		}

		/// <summary>
		/// Sees keys before the focused item and the list do, including navigation keys they may
		/// consume and so never pass on to KeyDown.
		/// </summary>
		public IObservable<KeyEventArgs> PreviewKeyDown
		{
			get
			{
				return Observable.Create<KeyEventArgs>(obs => {
					KeyEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewKeyDown += eh;
					return Disposable.Create(() => _data.PreviewKeyDown -= eh);
				});
			}
		}

		public IObservable<KeyEventArgs> PreviewKeyUp
		{
			get
			{
				return Observable.Create<KeyEventArgs>(obs => {
					KeyEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewKeyUp += eh;
					return Disposable.Create(() => _data.PreviewKeyUp -= eh);
				});
			}
		}

		public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
		{
			get
			{
				return Observable.Create<KeyboardFocusChangedEventArgs>(obs => {
					KeyboardFocusChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewLostKeyboardFocus += eh;
					return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> PreviewMouseDown
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewMouseDown += eh;
					return Disposable.Create(() => _data.PreviewMouseDown -= eh);
				});
			}
		}

		/// <summary>
		/// Arrives before items or the list handle the press, so it still fires when they mark the
		/// bubbling left-button event handled.
		/// </summary>
		public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewMouseLeftButtonDown += eh;
					return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewMouseLeftButtonUp += eh;
					return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= eh);
				});
			}
		}

		public IObservable<MouseEventArgs> PreviewMouseMove
		{
			get
			{
				return Observable.Create<MouseEventArgs>(obs => {
					MouseEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewMouseMove += eh;
					return Disposable.Create(() => _data.PreviewMouseMove -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewMouseRightButtonDown += eh;
					return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewMouseRightButtonUp += eh;
					return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> PreviewMouseUp
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewMouseUp += eh;
					return Disposable.Create(() => _data.PreviewMouseUp -= eh);
				});
			}
		}

		/// <summary>
		/// Carries the same Delta the bubbling stream would. Handling it here stops the inner
		/// ScrollViewer from scrolling for that notch.
		/// </summary>
		public IObservable<MouseWheelEventArgs> PreviewMouseWheel
		{
			get
			{
				return Observable.Create<MouseWheelEventArgs>(obs => {
					MouseWheelEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewMouseWheel += eh;
					return Disposable.Create(() => _data.PreviewMouseWheel -= eh);
				});
			}
		}

		/// <summary>
		/// Source-side. From e.EscapePressed and e.KeyStates a subscriber can set e.Action to
		/// Cancel or Drop; leaving it at Continue keeps the drag going.
		/// </summary>
		public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag
		{
			get
			{
				return Observable.Create<QueryContinueDragEventArgs>(obs => {
					QueryContinueDragEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewQueryContinueDrag += eh;
					return Disposable.Create(() => _data.PreviewQueryContinueDrag -= eh);
				});
			}
		}

		public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown
		{
			get
			{
				return Observable.Create<StylusButtonEventArgs>(obs => {
					StylusButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewStylusButtonDown += eh;
					return Disposable.Create(() => _data.PreviewStylusButtonDown -= eh);
				});
			}
		}

		public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp
		{
			get
			{
				return Observable.Create<StylusButtonEventArgs>(obs => {
					StylusButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewStylusButtonUp += eh;
					return Disposable.Create(() => _data.PreviewStylusButtonUp -= eh);
				});
			}
		}

		/// <summary>
		/// StylusDownEventArgs adds e.TapCount, so the second down of a double tap arrives with 2.
		/// </summary>
		public IObservable<StylusDownEventArgs> PreviewStylusDown
		{
			get
			{
				return Observable.Create<StylusDownEventArgs>(obs => {
					StylusDownEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewStylusDown += eh;
					return Disposable.Create(() => _data.PreviewStylusDown -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> PreviewStylusInAirMove
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewStylusInAirMove += eh;
					return Disposable.Create(() => _data.PreviewStylusInAirMove -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> PreviewStylusInRange
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewStylusInRange += eh;
					return Disposable.Create(() => _data.PreviewStylusInRange -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> PreviewStylusMove
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewStylusMove += eh;
					return Disposable.Create(() => _data.PreviewStylusMove -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> PreviewStylusOutOfRange
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewStylusOutOfRange += eh;
					return Disposable.Create(() => _data.PreviewStylusOutOfRange -= eh);
				});
			}
		}

		/// <summary>
		/// e.SystemGesture reports gestures the platform recognised, such as a tap or a flick, on
		/// top of the raw stylus events.
		/// </summary>
		public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture
		{
			get
			{
				return Observable.Create<StylusSystemGestureEventArgs>(obs => {
					StylusSystemGestureEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewStylusSystemGesture += eh;
					return Disposable.Create(() => _data.PreviewStylusSystemGesture -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> PreviewStylusUp
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewStylusUp += eh;
					return Disposable.Create(() => _data.PreviewStylusUp -= eh);
				});
			}
		}

		/// <summary>
		/// Carries composed text in e.Text rather than keys, so one keystroke may give several
		/// characters, and an input method may give none until composition ends. The preview
		/// version is seen before the list or an item can consume the text.
		/// </summary>
		public IObservable<TextCompositionEventArgs> PreviewTextInput
		{
			get
			{
				return Observable.Create<TextCompositionEventArgs>(obs => {
					TextCompositionEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewTextInput += eh;
					return Disposable.Create(() => _data.PreviewTextInput -= eh);
				});
			}
		}

		/// <summary>
		/// Each contact has its own e.TouchDevice. Two fingers on the list give two interleaved
		/// down, move and up sequences, told apart by e.TouchDevice.Id.
		/// </summary>
		public IObservable<TouchEventArgs> PreviewTouchDown
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.PreviewTouchDown += eh;
					return Disposable.Create(() => _data.PreviewTouchDown -= eh);
				});
			}
		}

		public IObservable<TouchEventArgs> PreviewTouchMove
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.PreviewTouchMove += eh;
					return Disposable.Create(() => _data.PreviewTouchMove -= eh);
				});
			}
		}

		public IObservable<TouchEventArgs> PreviewTouchUp
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.PreviewTouchUp += eh;
					return Disposable.Create(() => _data.PreviewTouchUp -= eh);
				});
			}
		}

		/// <summary>
		/// Bubbling counterpart of PreviewQueryContinueDrag, reached only if no tunnelling
		/// subscriber handled the query.
		/// </summary>
		public IObservable<QueryContinueDragEventArgs> QueryContinueDrag
		{
			get
			{
				return Observable.Create<QueryContinueDragEventArgs>(obs => {
					QueryContinueDragEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.QueryContinueDrag += eh;
					return Disposable.Create(() => _data.QueryContinueDrag -= eh);
				});
			}
		}

		/// <summary>
		/// Raised when WPF asks which cursor to show over the list. Assigning e.Cursor and setting
		/// e.Handled to true overrides the cursor for that query.
		/// </summary>
		public IObservable<QueryCursorEventArgs> QueryCursor
		{
			get
			{
				return Observable.Create<QueryCursorEventArgs>(obs => {
					QueryCursorEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.QueryCursor += eh;
					return Disposable.Create(() => _data.QueryCursor -= eh);
				});
			}
		}

		public IObservable<StylusButtonEventArgs> StylusButtonDown
		{
			get
			{
				return Observable.Create<StylusButtonEventArgs>(obs => {
					StylusButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusButtonDown += eh;
					return Disposable.Create(() => _data.StylusButtonDown -= eh);
				});
			}
		}

		public IObservable<StylusButtonEventArgs> StylusButtonUp
		{
			get
			{
				return Observable.Create<StylusButtonEventArgs>(obs => {
					StylusButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusButtonUp += eh;
					return Disposable.Create(() => _data.StylusButtonUp -= eh);
				});
			}
		}

		public IObservable<StylusDownEventArgs> StylusDown
		{
			get
			{
				return Observable.Create<StylusDownEventArgs>(obs => {
					StylusDownEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusDown += eh;
					return Disposable.Create(() => _data.StylusDown -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> StylusEnter
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusEnter += eh;
					return Disposable.Create(() => _data.StylusEnter -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> StylusInAirMove
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusInAirMove += eh;
					return Disposable.Create(() => _data.StylusInAirMove -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> StylusInRange
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusInRange += eh;
					return Disposable.Create(() => _data.StylusInRange -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> StylusLeave
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusLeave += eh;
					return Disposable.Create(() => _data.StylusLeave -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> StylusMove
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusMove += eh;
					return Disposable.Create(() => _data.StylusMove -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> StylusOutOfRange
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusOutOfRange += eh;
					return Disposable.Create(() => _data.StylusOutOfRange -= eh);
				});
			}
		}

		public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture
		{
			get
			{
				return Observable.Create<StylusSystemGestureEventArgs>(obs => {
					StylusSystemGestureEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusSystemGesture += eh;
					return Disposable.Create(() => _data.StylusSystemGesture -= eh);
				});
			}
		}

		public IObservable<StylusEventArgs> StylusUp
		{
			get
			{
				return Observable.Create<StylusEventArgs>(obs => {
					StylusEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.StylusUp += eh;
					return Disposable.Create(() => _data.StylusUp -= eh);
				});
			}
		}

		/// <summary>
		/// Bubbling text stream. Text that any element below marks handled never arrives here.
		/// </summary>
		public IObservable<TextCompositionEventArgs> TextInput
		{
			get
			{
				return Observable.Create<TextCompositionEventArgs>(obs => {
					TextCompositionEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.TextInput += eh;
					return Disposable.Create(() => _data.TextInput -= eh);
				});
			}
		}

		public IObservable<TouchEventArgs> TouchDown
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.TouchDown += eh;
					return Disposable.Create(() => _data.TouchDown -= eh);
				});
			}
		}

		public IObservable<TouchEventArgs> TouchEnter
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.TouchEnter += eh;
					return Disposable.Create(() => _data.TouchEnter -= eh);
				});
			}
		}

		public IObservable<TouchEventArgs> TouchLeave
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.TouchLeave += eh;
					return Disposable.Create(() => _data.TouchLeave -= eh);
				});
			}
		}

		public IObservable<TouchEventArgs> TouchMove
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.TouchMove += eh;
					return Disposable.Create(() => _data.TouchMove -= eh);
				});
			}
		}

		public IObservable<TouchEventArgs> TouchUp
		{
			get
			{
				return Observable.Create<TouchEventArgs>(obs => {
					EventHandler<TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.TouchUp += eh;
					return Disposable.Create(() => _data.TouchUp -= eh);
				});
			}
		}

		/// <summary>
		/// Raised after a context menu closes, and it bubbles from descendants that have menus of
		/// their own.
		/// </summary>
		public IObservable<ContextMenuEventArgs> ContextMenuClosing
		{
			get
			{
				return Observable.Create<ContextMenuEventArgs>(obs => {
					ContextMenuEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.ContextMenuClosing += eh;
					return Disposable.Create(() => _data.ContextMenuClosing -= eh);
				});
			}
		}


		/// <summary>
		/// Raised before a context menu opens, bubbling from the element clicked. Setting e.Handled
		/// to true suppresses the menu.
		/// </summary>
		public IObservable<ContextMenuEventArgs> ContextMenuOpening
		{
			get
			{
				return Observable.Create<ContextMenuEventArgs>(obs => {
					ContextMenuEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.ContextMenuOpening += eh;
					return Disposable.Create(() => _data.ContextMenuOpening -= eh);
				});
			}
		}

		/// <summary>
		/// DataContext is inherited, so a change on a parent fires this stream too. OldValue and
		/// NewValue hold the previous and current objects, and either may be null.
		/// </summary>
		public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged
		{
			get
			{
				return Observable.Create<DependencyPropertyChangedEventArgs>(obs => {
					DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.DataContextChanged += eh;
					return Disposable.Create(() => _data.DataContextChanged -= eh);
				});
			}
		}

		/// <summary>
		/// Initialized fires once. Observable.Create does not replay past events, so a subscription
		/// made after the control has initialized receives nothing; IsInitialized tells whether
		/// that point has passed.
		/// </summary>
		public IObservable<EventArgs> Initialized
		{
			get
			{
				return Observable.Create<EventArgs>(obs => {
					EventHandler eh = (sender, e) => obs.OnNext(e);
					_data.Initialized += eh;
					return Disposable.Create(() => _data.Initialized -= eh);
				});
			}
		}

		/// <summary>
		/// Loaded and Unloaded can each fire more than once in the control's life, for example when
		/// it is removed from a visual tree and added back, so subscribers must not assume a single
		/// pair.
		/// </summary>
		public IObservable<RoutedEventArgs> Loaded
		{
			get
			{
				return Observable.Create<RoutedEventArgs>(obs => {
					RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.Loaded += eh;
					return Disposable.Create(() => _data.Loaded -= eh);
				});
			}
		}

		/// <summary>
		/// Bubbles when an item or other descendant calls BringIntoView. e.TargetRect gives the
		/// area requested.
		/// </summary>
		public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView
		{
			get
			{
				return Observable.Create<RequestBringIntoViewEventArgs>(obs => {
					RequestBringIntoViewEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.RequestBringIntoView += eh;
					return Disposable.Create(() => _data.RequestBringIntoView -= eh);
				});
			}
		}

		/// <summary>
		/// e.PreviousSize and e.NewSize hold both sizes. A change from 200 to 300 wide with the
		/// height fixed at 100 gives WidthChanged true and HeightChanged false.
		/// </summary>
		public IObservable<SizeChangedEventArgs> SizeChanged
		{
			get
			{
				return Observable.Create<SizeChangedEventArgs>(obs => {
					SizeChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.SizeChanged += eh;
					return Disposable.Create(() => _data.SizeChanged -= eh);
				});
			}
		}

		/// <summary>
		/// Binding update streams fire only for bindings that set NotifyOnSourceUpdated or
		/// NotifyOnTargetUpdated to true. They bubble, so e.TargetObject and e.Property identify
		/// which binding moved data.
		/// </summary>
		public IObservable<DataTransferEventArgs> SourceUpdated
		{
			get
			{
				return Observable.Create<DataTransferEventArgs>(obs => {
					EventHandler<DataTransferEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.SourceUpdated += eh;
					return Disposable.Create(() => _data.SourceUpdated -= eh);
				});
			}
		}

		public IObservable<DataTransferEventArgs> TargetUpdated
		{
			get
			{
				return Observable.Create<DataTransferEventArgs>(obs => {
					EventHandler<DataTransferEventArgs> eh = (sender, e) => obs.OnNext(e);
					_data.TargetUpdated += eh;
					return Disposable.Create(() => _data.TargetUpdated -= eh);
				});
			}
		}

		/// <summary>
		/// Tooltip events bubble from descendants that have tooltips of their own.
		/// </summary>
		public IObservable<ToolTipEventArgs> ToolTipClosing
		{
			get
			{
				return Observable.Create<ToolTipEventArgs>(obs => {
					ToolTipEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.ToolTipClosing += eh;
					return Disposable.Create(() => _data.ToolTipClosing -= eh);
				});
			}
		}

		/// <summary>
		/// Setting e.Handled to true here suppresses the tooltip about to open.
		/// </summary>
		public IObservable<ToolTipEventArgs> ToolTipOpening
		{
			get
			{
				return Observable.Create<ToolTipEventArgs>(obs => {
					ToolTipEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.ToolTipOpening += eh;
					return Disposable.Create(() => _data.ToolTipOpening -= eh);
				});
			}
		}

		/// <summary>
		/// Unloaded can serve as the TakeUntil trigger that ends the other subscriptions from this
		/// class when the control leaves the tree, since nothing ends them otherwise.
		/// </summary>
		public IObservable<RoutedEventArgs> Unloaded
		{
			get
			{
				return Observable.Create<RoutedEventArgs>(obs => {
					RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.Unloaded += eh;
					return Disposable.Create(() => _data.Unloaded -= eh);
				});
			}
		}

		/// <summary>
		/// Control raises this on each control the click routes through, so double clicks on items
		/// reach this stream too; e.ClickCount is 2 and e.OriginalSource points into the item.
		/// </summary>
		public IObservable<MouseButtonEventArgs> MouseDoubleClick
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.MouseDoubleClick += eh;
					return Disposable.Create(() => _data.MouseDoubleClick -= eh);
				});
			}
		}

		public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick
		{
			get
			{
				return Observable.Create<MouseButtonEventArgs>(obs => {
					MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.PreviewMouseDoubleClick += eh;
					return Disposable.Create(() => _data.PreviewMouseDoubleClick -= eh);
				});
			}
		}

		/// <summary>
		/// SelectionChanged bubbles, so a nested selector inside an item template, such as a
		/// ComboBox, also feeds this stream; comparing e.OriginalSource with the ListView keeps
		/// only the list's own changes. e.AddedItems and e.RemovedItems hold the change: selecting
		/// B after A in single selection gives AddedItems [B] and RemovedItems [A].
		/// </summary>
		public IObservable<SelectionChangedEventArgs> SelectionChanged
		{
			get
			{
				return Observable.Create<SelectionChangedEventArgs>(obs => {
					SelectionChangedEventHandler eh = (sender, e) => obs.OnNext(e);
					_data.SelectionChanged += eh;
					return Disposable.Create(() => _data.SelectionChanged -= eh);
				});
			}
		}
	}
}
