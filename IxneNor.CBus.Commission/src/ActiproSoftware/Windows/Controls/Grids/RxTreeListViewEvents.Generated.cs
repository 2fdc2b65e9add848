#pragma warning disable 0169, 0108, 1591

using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Grids
{
/// <summary>
/// All properties below have one shape and differ only in the event name, the args type and the
/// delegate type. To add an event, copy a property and change all of these consistently, including
/// the event named in the removal action. If the += and -= lines name different events, the handler
/// stays attached after disposal. The class is internal, so only this assembly can create these
/// wrappers.
/// </summary>
internal class RxTreeListViewEvents
{
	
	/// <summary>
	/// The control whose events are exposed. It is dereferenced only when a subscription attaches
	/// or detaches, never at construction or when a property is read.
	/// </summary>
	private readonly TreeListView _data;
	/// <summary>
	/// Stores the control without validation. A null argument is accepted here and only fails once
	/// something subscribes, because that is the first place _data is used.
	/// </summary>
	public RxTreeListViewEvents(TreeListView data) {
		_data = data;
	}
	
	/// <summary>
	/// Emits the DragEventArgs of each DragEnter raised on the control. Reading the property
	/// attaches nothing; attaching waits until Subscribe is called.
	/// </summary>
	public IObservable<System.Windows.DragEventArgs> DragEnter
	{
		get {
			// Observable.Create runs this lambda once per Subscribe call. Two subscribers
			// therefore attach two separate handlers, and each raised event reaches both. Nothing
			// here calls OnCompleted or OnError, so the sequence ends only when its subscription
			// is disposed.
			return Observable.Create<System.Windows.DragEventArgs>(obs =>
			{
				// The handler drops sender and forwards only the args. It is kept in a local so
				// the removal action can pass this exact delegate instance; a fresh lambda given
				// to -= would match nothing and leave the handler attached.
				System.Windows.DragEventHandler eh = (sender, e) => obs.OnNext(e);
				// Attaching happens during Subscribe, so events raised before that are not seen
				// and none are replayed. OnNext runs synchronously inside the event raise, on the
				// raising thread, because Observable.Create adds no scheduling.
				_data.DragEnter += eh;
				// Rx runs this action when the subscription is disposed. Until then the control's
				// handler list holds eh, and eh holds the observer, so whatever the observer
				// captures stays alive as long as the control does.
				return () => _data.DragEnter -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Emits once each time a drag leaves the control. Each value is delivered synchronously,
	/// before the control continues its own handling of the event.
	/// </summary>
	public IObservable<System.Windows.DragEventArgs> DragLeave
	{
		get {
			return Observable.Create<System.Windows.DragEventArgs>(obs =>
			{
				System.Windows.DragEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.DragLeave += eh;
				return () => _data.DragLeave -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// DragOver is raised repeatedly while a drag moves over the control, so this sequence can be
	/// busy. The handler does no work beyond OnNext, so any filtering has to be applied by the
	/// subscriber.
	/// </summary>
	public IObservable<System.Windows.DragEventArgs> DragOver
	{
		get {
			return Observable.Create<System.Windows.DragEventArgs>(obs =>
			{
				System.Windows.DragEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.DragOver += eh;
				return () => _data.DragOver -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// The DragEventArgs passed on is the object the control raised, not a copy. An observer that
	/// sets Effects or Handled therefore writes to the instance that later handlers on the route
	/// read.
	/// </summary>
	public IObservable<System.Windows.DragEventArgs> Drop
	{
		get {
			return Observable.Create<System.Windows.DragEventArgs>(obs =>
			{
				System.Windows.DragEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.Drop += eh;
				return () => _data.Drop -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// DependencyPropertyChangedEventArgs is a struct, so each OnNext receives a copy carrying
	/// OldValue and NewValue. Because sender is dropped, an observer that needs the control must
	/// capture it itself.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> FocusableChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.FocusableChanged += eh;
				return () => _data.FocusableChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// GiveFeedback is raised on the drag source, not the drop target. This sequence therefore
	/// produces values only while the wrapped control is itself the source of a drag operation.
	/// </summary>
	public IObservable<System.Windows.GiveFeedbackEventArgs> GiveFeedback
	{
		get {
			return Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs =>
			{
				System.Windows.GiveFeedbackEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.GiveFeedback += eh;
				return () => _data.GiveFeedback -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// GotFocus is a bubbling routed event, so values also arrive when a descendant inside the
	/// control gains logical focus. e.OriginalSource tells the control apart from its children.
	/// </summary>
	public IObservable<System.Windows.RoutedEventArgs> GotFocus
	{
		get {
			return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
			{
				System.Windows.RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.GotFocus += eh;
				return () => _data.GotFocus -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// KeyboardFocusChangedEventArgs carries OldFocus and NewFocus. With sender dropped, these are
	/// how an observer learns which elements took part in the change.
	/// </summary>
	public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus
	{
		get {
			return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
			{
				System.Windows.Input.KeyboardFocusChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.GotKeyboardFocus += eh;
				return () => _data.GotKeyboardFocus -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbles, so it also fires when a descendant takes mouse capture. LostMouseCapture marks the
	/// matching end of capture.
	/// </summary>
	public IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture
	{
		get {
			return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
			{
				System.Windows.Input.MouseEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.GotMouseCapture += eh;
				return () => _data.GotMouseCapture -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// The stylus counterpart of GotMouseCapture. The args expose the StylusDevice involved.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.GotStylusCapture += eh;
				return () => _data.GotStylusCapture -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Touch events are declared with the generic EventHandler&lt;TouchEventArgs&gt; rather than a
	/// dedicated delegate type, which is why eh is typed that way here.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.GotTouchCapture += eh;
				return () => _data.GotTouchCapture -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Reports changes to the effective IsEnabled value. That value can change because a parent was
	/// disabled as well as through the control's own property. NewValue is a boxed bool.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsEnabledChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsEnabledChanged += eh;
				return () => _data.IsEnabledChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// NewValue is a boxed bool. While it is false, hit testing skips the control, so the
	/// pointer-driven sequences in this class stop producing values for it.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsHitTestVisibleChanged += eh;
				return () => _data.IsHitTestVisibleChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Changes only when the control itself gains or loses keyboard focus, not when a descendant
	/// does.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsKeyboardFocusedChanged += eh;
				return () => _data.IsKeyboardFocusedChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Also changes when focus enters or leaves any descendant. Moving focus between two children
	/// inside the control raises nothing here, because the value stays true throughout.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsKeyboardFocusWithinChanged += eh;
				return () => _data.IsKeyboardFocusWithinChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// True only while the control itself holds mouse capture, not when a child does.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsMouseCapturedChanged += eh;
				return () => _data.IsMouseCapturedChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Like IsMouseCapturedChanged, but the value also counts capture held by any descendant.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsMouseCaptureWithinChanged += eh;
				return () => _data.IsMouseCaptureWithinChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Directly over means the control itself, not a child, is the topmost element under the
	/// pointer. Moving onto a child emits a change to false even though the pointer is still inside
	/// the control.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsMouseDirectlyOverChanged += eh;
				return () => _data.IsMouseDirectlyOverChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Stylus analogue of IsMouseCapturedChanged, limited to the control itself.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsStylusCapturedChanged += eh;
				return () => _data.IsStylusCapturedChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Stylus analogue of IsMouseCaptureWithinChanged, which also counts descendants.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsStylusCaptureWithinChanged += eh;
				return () => _data.IsStylusCaptureWithinChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Stylus analogue of IsMouseDirectlyOverChanged.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsStylusDirectlyOverChanged += eh;
				return () => _data.IsStylusDirectlyOverChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// IsVisible reflects computed visibility, including ancestors and whether the control is in a
	/// displayed tree. Collapsing a parent therefore produces a value here even though the
	/// control's own Visibility is unchanged.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsVisibleChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsVisibleChanged += eh;
				return () => _data.IsVisibleChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// KeyDown bubbles up from the focused descendant. Marking e.Handled on the forwarded args
	/// stops it from reaching ordinary handlers further up the route.
	/// </summary>
	public IObservable<System.Windows.Input.KeyEventArgs> KeyDown
	{
		get {
			return Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
			{
				System.Windows.Input.KeyEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.KeyDown += eh;
				return () => _data.KeyDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Holding a key repeats KeyDown with e.IsRepeat set to true, but releasing it yields a single
	/// KeyUp.
	/// </summary>
	public IObservable<System.Windows.Input.KeyEventArgs> KeyUp
	{
		get {
			return Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
			{
				System.Windows.Input.KeyEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.KeyUp += eh;
				return () => _data.KeyUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// A plain CLR event with empty EventArgs. WPF raises it after layout passes in general, not
	/// only when this control's layout changes, so values can arrive far more often than the
	/// control itself changes.
	/// </summary>
	public IObservable<System.EventArgs> LayoutUpdated
	{
		get {
			return Observable.Create<System.EventArgs>(obs =>
			{
				System.EventHandler eh = (sender, e) => obs.OnNext(e);
				_data.LayoutUpdated += eh;
				return () => _data.LayoutUpdated -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling counterpart of GotFocus. e.OriginalSource names the element that lost logical
	/// focus, which may be a descendant.
	/// </summary>
	public IObservable<System.Windows.RoutedEventArgs> LostFocus
	{
		get {
			return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
			{
				System.Windows.RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.LostFocus += eh;
				return () => _data.LostFocus -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// An observer can compare NewFocus with the control to ignore focus moves that stay inside it.
	/// </summary>
	public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus
	{
		get {
			return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
			{
				System.Windows.Input.KeyboardFocusChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.LostKeyboardFocus += eh;
				return () => _data.LostKeyboardFocus -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Ends the span that GotMouseCapture began. Because of bubbling, it also reports a descendant
	/// losing capture.
	/// </summary>
	public IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture
	{
		get {
			return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
			{
				System.Windows.Input.MouseEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.LostMouseCapture += eh;
				return () => _data.LostMouseCapture -= eh;
			});
		}
	}
	
	
	public IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.LostStylusCapture += eh;
				return () => _data.LostStylusCapture -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Uses the generic touch delegate, like GotTouchCapture.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.LostTouchCapture += eh;
				return () => _data.LostTouchCapture -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised when a manipulation runs past its container's bounds. Setting Handled in an observer
	/// keeps the window's default boundary feedback from running.
	/// </summary>
	public IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
	{
		get {
			return Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ManipulationBoundaryFeedback += eh;
				return () => _data.ManipulationBoundaryFeedback -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Marks the end of a manipulation, including any inertia phase. TotalManipulation carries the
	/// overall change.
	/// </summary>
	public IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted
	{
		get {
			return Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ManipulationCompleted += eh;
				return () => _data.ManipulationCompleted -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised repeatedly during a manipulation. DeltaManipulation is the change since the previous
	/// value; CumulativeManipulation is the change since the manipulation started.
	/// </summary>
	public IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta
	{
		get {
			return Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ManipulationDelta += eh;
				return () => _data.ManipulationDelta -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised when contacts lift while still moving. Because the args object is shared,
	/// deceleration settings an observer writes to it are the ones the manipulation then uses.
	/// </summary>
	public IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
	{
		get {
			return Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ManipulationInertiaStarting += eh;
				return () => _data.ManipulationInertiaStarting -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Follows ManipulationStarting once the manipulation has actually begun; ManipulationOrigin
	/// gives its starting point.
	/// </summary>
	public IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted
	{
		get {
			return Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.ManipulationStartedEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ManipulationStarted += eh;
				return () => _data.ManipulationStarted -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// None of the manipulation sequences produce values unless IsManipulationEnabled is true on
	/// the element. This event comes first, and its args let an observer set ManipulationContainer
	/// and Mode before the manipulation begins.
	/// </summary>
	public IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting
	{
		get {
			return Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.ManipulationStartingEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ManipulationStarting += eh;
				return () => _data.ManipulationStarting -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbles for every mouse button. e.ChangedButton and e.ClickCount tell which button was
	/// pressed and how many clicks occurred, so logic for one button needs a filter.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseDown += eh;
				return () => _data.MouseDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// A direct event raised only on the element the pointer enters. Moving between children inside
	/// the control does not repeat it.
	/// </summary>
	public IObservable<System.Windows.Input.MouseEventArgs> MouseEnter
	{
		get {
			return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
			{
				System.Windows.Input.MouseEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseEnter += eh;
				return () => _data.MouseEnter -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Pairs with MouseEnter and is also a direct event, so leaving a child for the control's own
	/// area emits nothing here.
	/// </summary>
	public IObservable<System.Windows.Input.MouseEventArgs> MouseLeave
	{
		get {
			return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
			{
				System.Windows.Input.MouseEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseLeave += eh;
				return () => _data.MouseLeave -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// WPF derives this from MouseDown for the left button, so a left press shows up both here and
	/// in MouseDown.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseLeftButtonDown += eh;
				return () => _data.MouseLeftButtonDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Left-button form derived from MouseUp.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseLeftButtonUp += eh;
				return () => _data.MouseLeftButtonUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised for each pointer move over the control or its children, and while the mouse is
	/// captured, which makes it the busiest mouse sequence here.
	/// </summary>
	public IObservable<System.Windows.Input.MouseEventArgs> MouseMove
	{
		get {
			return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
			{
				System.Windows.Input.MouseEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseMove += eh;
				return () => _data.MouseMove -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Right-button form derived from MouseDown.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseRightButtonDown += eh;
				return () => _data.MouseRightButtonDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Right-button form derived from MouseUp.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseRightButtonUp += eh;
				return () => _data.MouseRightButtonUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling release for any button; e.ChangedButton identifies which one.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseUp += eh;
				return () => _data.MouseUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// e.Delta is positive when the wheel turns away from the user and negative when it turns
	/// toward the user.
	/// </summary>
	public IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel
	{
		get {
			return Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs =>
			{
				System.Windows.Input.MouseWheelEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseWheel += eh;
				return () => _data.MouseWheel -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling form, raised from the root down to the target before DragEnter. An observer here
	/// sees the drag before descendants can mark the bubbling event handled.
	/// </summary>
	public IObservable<System.Windows.DragEventArgs> PreviewDragEnter
	{
		get {
			return Observable.Create<System.Windows.DragEventArgs>(obs =>
			{
				System.Windows.DragEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewDragEnter += eh;
				return () => _data.PreviewDragEnter -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling form, raised before DragLeave.
	/// </summary>
	public IObservable<System.Windows.DragEventArgs> PreviewDragLeave
	{
		get {
			return Observable.Create<System.Windows.DragEventArgs>(obs =>
			{
				System.Windows.DragEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewDragLeave += eh;
				return () => _data.PreviewDragLeave -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling form of DragOver, with the same high rate while a drag moves across the control.
	/// </summary>
	public IObservable<System.Windows.DragEventArgs> PreviewDragOver
	{
		get {
			return Observable.Create<System.Windows.DragEventArgs>(obs =>
			{
				System.Windows.DragEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewDragOver += eh;
				return () => _data.PreviewDragOver -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling form, raised before Drop. Handling it here keeps the drop from reaching the
	/// bubbling Drop handlers.
	/// </summary>
	public IObservable<System.Windows.DragEventArgs> PreviewDrop
	{
		get {
			return Observable.Create<System.Windows.DragEventArgs>(obs =>
			{
				System.Windows.DragEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewDrop += eh;
				return () => _data.PreviewDrop -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling form of GiveFeedback. It is likewise raised only on the drag source.
	/// </summary>
	public IObservable<System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback
	{
		get {
			return Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs =>
			{
				System.Windows.GiveFeedbackEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewGiveFeedback += eh;
				return () => _data.PreviewGiveFeedback -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Marking Handled on this tunneling event stops the focus change, because keyboard focus moves
	/// only if the preview is left unhandled.
	/// </summary>
	public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
	{
		get {
			return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
			{
				System.Windows.Input.KeyboardFocusChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewGotKeyboardFocus += eh;
				return () => _data.PreviewGotKeyboardFocus -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Arrives before KeyDown and before descendants process the key. It therefore shows keys, such
	/// as navigation keys, that child controls may consume during the bubbling stage.
	/// </summary>
	public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown
	{
		get {
			return Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
			{
				System.Windows.Input.KeyEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewKeyDown += eh;
				return () => _data.PreviewKeyDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling form of KeyUp.
	/// </summary>
	public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp
	{
		get {
			return Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
			{
				System.Windows.Input.KeyEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewKeyUp += eh;
				return () => _data.PreviewKeyUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Handling it keeps focus on its current element, in the same way as PreviewGotKeyboardFocus.
	/// </summary>
	public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
	{
		get {
			return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
			{
				System.Windows.Input.KeyboardFocusChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewLostKeyboardFocus += eh;
				return () => _data.PreviewLostKeyboardFocus -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling press for any button. It reaches the control before any child under the pointer
	/// sees the press.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseDown += eh;
				return () => _data.PreviewMouseDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Left-button tunneling form, derived from PreviewMouseDown.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseLeftButtonDown += eh;
				return () => _data.PreviewMouseLeftButtonDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Left-button tunneling release.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseLeftButtonUp += eh;
				return () => _data.PreviewMouseLeftButtonUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling form of MouseMove, at the same high rate.
	/// </summary>
	public IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove
	{
		get {
			return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
			{
				System.Windows.Input.MouseEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseMove += eh;
				return () => _data.PreviewMouseMove -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Right-button tunneling press.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseRightButtonDown += eh;
				return () => _data.PreviewMouseRightButtonDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Right-button tunneling release.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseRightButtonUp += eh;
				return () => _data.PreviewMouseRightButtonUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling release for any button.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseUp += eh;
				return () => _data.PreviewMouseUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling wheel event. Handling it here stops scrollable children from scrolling.
	/// </summary>
	public IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel
	{
		get {
			return Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs =>
			{
				System.Windows.Input.MouseWheelEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseWheel += eh;
				return () => _data.PreviewMouseWheel -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling form of QueryContinueDrag, raised on the drag source.
	/// </summary>
	public IObservable<System.Windows.QueryContinueDragEventArgs> PreviewQueryContinueDrag
	{
		get {
			return Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs =>
			{
				System.Windows.QueryContinueDragEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewQueryContinueDrag += eh;
				return () => _data.PreviewQueryContinueDrag -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling press of a stylus barrel button; StylusButton identifies which button.
	/// </summary>
	public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown
	{
		get {
			return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
			{
				System.Windows.Input.StylusButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusButtonDown += eh;
				return () => _data.PreviewStylusButtonDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling release of a stylus barrel button.
	/// </summary>
	public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp
	{
		get {
			return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
			{
				System.Windows.Input.StylusButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusButtonUp += eh;
				return () => _data.PreviewStylusButtonUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// StylusDownEventArgs adds TapCount to the usual stylus data.
	/// </summary>
	public IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown
	{
		get {
			return Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs =>
			{
				System.Windows.Input.StylusDownEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusDown += eh;
				return () => _data.PreviewStylusDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised while the stylus moves in range without touching the surface.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusInAirMove += eh;
				return () => _data.PreviewStylusInAirMove -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised when a stylus comes within detection range above the control.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusInRange += eh;
				return () => _data.PreviewStylusInRange -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling move of a stylus in contact with the surface.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusMove += eh;
				return () => _data.PreviewStylusMove -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised when the stylus moves out of detection range.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusOutOfRange += eh;
				return () => _data.PreviewStylusOutOfRange -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// SystemGesture names the gesture recognized from stylus input, such as Tap or Drag.
	/// </summary>
	public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture
	{
		get {
			return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
			{
				System.Windows.Input.StylusSystemGestureEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusSystemGesture += eh;
				return () => _data.PreviewStylusSystemGesture -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling lift of a stylus from the surface.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusUp += eh;
				return () => _data.PreviewStylusUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// e.Text holds the composed characters. Handling the event here keeps them from descendants.
	/// </summary>
	public IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput
	{
		get {
			return Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs =>
			{
				System.Windows.Input.TextCompositionEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewTextInput += eh;
				return () => _data.PreviewTextInput -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// TouchDevice.Id on each args object distinguishes simultaneous fingers, so observers tracking
	/// several contacts should group by it.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.PreviewTouchDown += eh;
				return () => _data.PreviewTouchDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling touch move, raised repeatedly per contact.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.PreviewTouchMove += eh;
				return () => _data.PreviewTouchMove -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling touch lift.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.PreviewTouchUp += eh;
				return () => _data.PreviewTouchUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised on the drag source. Setting e.Action chooses whether to continue, drop or cancel, and
	/// EscapePressed and KeyStates report the input that led to it.
	/// </summary>
	public IObservable<System.Windows.QueryContinueDragEventArgs> QueryContinueDrag
	{
		get {
			return Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs =>
			{
				System.Windows.QueryContinueDragEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.QueryContinueDrag += eh;
				return () => _data.QueryContinueDrag -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Setting e.Cursor and marking the event handled chooses the pointer shown over the control.
	/// </summary>
	public IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor
	{
		get {
			return Observable.Create<System.Windows.Input.QueryCursorEventArgs>(obs =>
			{
				System.Windows.Input.QueryCursorEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.QueryCursor += eh;
				return () => _data.QueryCursor -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling press of a stylus button.
	/// </summary>
	public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown
	{
		get {
			return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
			{
				System.Windows.Input.StylusButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusButtonDown += eh;
				return () => _data.StylusButtonDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling release of a stylus button.
	/// </summary>
	public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp
	{
		get {
			return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
			{
				System.Windows.Input.StylusButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusButtonUp += eh;
				return () => _data.StylusButtonUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling counterpart of PreviewStylusDown; TapCount is available here too.
	/// </summary>
	public IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown
	{
		get {
			return Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs =>
			{
				System.Windows.Input.StylusDownEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusDown += eh;
				return () => _data.StylusDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised when the stylus enters the control's bounds.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> StylusEnter
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusEnter += eh;
				return () => _data.StylusEnter -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling in-air move.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusInAirMove += eh;
				return () => _data.StylusInAirMove -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling form of PreviewStylusInRange.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> StylusInRange
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusInRange += eh;
				return () => _data.StylusInRange -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised when the stylus leaves the control's bounds.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> StylusLeave
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusLeave += eh;
				return () => _data.StylusLeave -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling move while the stylus touches the surface.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> StylusMove
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusMove += eh;
				return () => _data.StylusMove -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling form of PreviewStylusOutOfRange.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusOutOfRange += eh;
				return () => _data.StylusOutOfRange -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling form of PreviewStylusSystemGesture.
	/// </summary>
	public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture
	{
		get {
			return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
			{
				System.Windows.Input.StylusSystemGestureEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusSystemGesture += eh;
				return () => _data.StylusSystemGesture -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling lift of the stylus.
	/// </summary>
	public IObservable<System.Windows.Input.StylusEventArgs> StylusUp
	{
		get {
			return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
			{
				System.Windows.Input.StylusEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.StylusUp += eh;
				return () => _data.StylusUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// The handler is attached with += rather than AddHandler with handledEventsToo. Text already
	/// marked handled by a descendant therefore never reaches this sequence, while PreviewTextInput
	/// would still show it.
	/// </summary>
	public IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput
	{
		get {
			return Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs =>
			{
				System.Windows.Input.TextCompositionEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.TextInput += eh;
				return () => _data.TextInput -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Touch that is left unhandled is promoted by WPF to mouse input, so one tap can appear both
	/// here and in MouseDown.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> TouchDown
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.TouchDown += eh;
				return () => _data.TouchDown -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised when a contact moves into the control's bounds.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> TouchEnter
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.TouchEnter += eh;
				return () => _data.TouchEnter -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised when a contact moves out of the control's bounds.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> TouchLeave
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.TouchLeave += eh;
				return () => _data.TouchLeave -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling touch move, raised repeatedly per contact.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> TouchMove
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.TouchMove += eh;
				return () => _data.TouchMove -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Bubbling touch lift; it ends the contact that TouchDown began.
	/// </summary>
	public IObservable<System.Windows.Input.TouchEventArgs> TouchUp
	{
		get {
			return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Input.TouchEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.TouchUp += eh;
				return () => _data.TouchUp -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised as a context menu opened for the control or a descendant closes.
	/// </summary>
	public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing
	{
		get {
			return Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
			{
				System.Windows.Controls.ContextMenuEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.ContextMenuClosing += eh;
				return () => _data.ContextMenuClosing -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Setting Handled in an observer suppresses the default context menu for this opening.
	/// </summary>
	public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening
	{
		get {
			return Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
			{
				System.Windows.Controls.ContextMenuEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.ContextMenuOpening += eh;
				return () => _data.ContextMenuOpening -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// DataContext is inherited, so a change on an ancestor that flows down also produces a value
	/// here. NewValue may be null.
	/// </summary>
	public IObservable<System.Windows.DependencyPropertyChangedEventArgs> DataContextChanged
	{
		get {
			return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
			{
				System.Windows.DependencyPropertyChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.DataContextChanged += eh;
				return () => _data.DataContextChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Because nothing is replayed, subscribing after the control has already been initialized
	/// yields no value at all.
	/// </summary>
	public IObservable<System.EventArgs> Initialized
	{
		get {
			return Observable.Create<System.EventArgs>(obs =>
			{
				System.EventHandler eh = (sender, e) => obs.OnNext(e);
				_data.Initialized += eh;
				return () => _data.Initialized -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Loaded can be raised more than once, for example when the control is removed from the tree
	/// and added again. Observers that expect a single value should limit the sequence themselves.
	/// </summary>
	public IObservable<System.Windows.RoutedEventArgs> Loaded
	{
		get {
			return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
			{
				System.Windows.RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.Loaded += eh;
				return () => _data.Loaded -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// TargetObject and TargetRect describe what a descendant asked to have scrolled into view.
	/// Handling the event stops ancestors from scrolling.
	/// </summary>
	public IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView
	{
		get {
			return Observable.Create<System.Windows.RequestBringIntoViewEventArgs>(obs =>
			{
				System.Windows.RequestBringIntoViewEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.RequestBringIntoView += eh;
				return () => _data.RequestBringIntoView -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Each value compares PreviousSize with NewSize. For example, a change from 200×100 to 200×150
	/// yields HeightChanged true and WidthChanged false.
	/// </summary>
	public IObservable<System.Windows.SizeChangedEventArgs> SizeChanged
	{
		get {
			return Observable.Create<System.Windows.SizeChangedEventArgs>(obs =>
			{
				System.Windows.SizeChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.SizeChanged += eh;
				return () => _data.SizeChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised only for bindings that set NotifyOnSourceUpdated, after a target value was written
	/// back to its source.
	/// </summary>
	public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated
	{
		get {
			return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Data.DataTransferEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.SourceUpdated += eh;
				return () => _data.SourceUpdated -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised only for bindings that set NotifyOnTargetUpdated, after a source value reached the
	/// target.
	/// </summary>
	public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated
	{
		get {
			return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
			{
				System.EventHandler<System.Windows.Data.DataTransferEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.TargetUpdated += eh;
				return () => _data.TargetUpdated -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised as a tooltip shown for the control or a descendant closes.
	/// </summary>
	public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipClosing
	{
		get {
			return Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs =>
			{
				System.Windows.Controls.ToolTipEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.ToolTipClosing += eh;
				return () => _data.ToolTipClosing -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Raised only when a tooltip is set. Handling it keeps that tooltip from showing.
	/// </summary>
	public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipOpening
	{
		get {
			return Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs =>
			{
				System.Windows.Controls.ToolTipEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.ToolTipOpening += eh;
				return () => _data.ToolTipOpening -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Like Loaded, this can be raised more than once over the control's lifetime.
	/// </summary>
	public IObservable<System.Windows.RoutedEventArgs> Unloaded
	{
		get {
			return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
			{
				System.Windows.RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.Unloaded += eh;
				return () => _data.Unloaded -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// The second press of a double click also reaches MouseDown with ClickCount 2. An observer
	/// merging both sequences therefore sees that press twice.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.MouseDoubleClick += eh;
				return () => _data.MouseDoubleClick -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Tunneling form of MouseDoubleClick, raised before it.
	/// </summary>
	public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick
	{
		get {
			return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
			{
				System.Windows.Input.MouseButtonEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseDoubleClick += eh;
				return () => _data.PreviewMouseDoubleClick -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// The args type is plain RoutedEventArgs, so a value carries no payload beyond Source and
	/// routing state. Any further detail has to be read from the control.
	/// </summary>
	public IObservable<System.Windows.RoutedEventArgs> FilterApplied
	{
		get {
			return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
			{
				System.Windows.RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.FilterApplied += eh;
				return () => _data.FilterApplied -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Unlike the framework change events above, this uses RoutedEventArgs, so neither the old nor
	/// the new value is included.
	/// </summary>
	public IObservable<System.Windows.RoutedEventArgs> IsRootItemVisibleChanged
	{
		get {
			return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
			{
				System.Windows.RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.IsRootItemVisibleChanged += eh;
				return () => _data.IsRootItemVisibleChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// ItemCollapsed, ItemCollapsing, ItemExpanded and ItemExpanding share one args type. Once
	/// several of these sequences are merged, a value's type alone no longer tells which event
	/// produced it.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs> ItemCollapsed
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ItemCollapsed += eh;
				return () => _data.ItemCollapsed -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Same args type as ItemCollapsed; it is raised under its own event name.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs> ItemCollapsing
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ItemCollapsing += eh;
				return () => _data.ItemCollapsing -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Shares TreeListBoxItemEventArgs with ItemSelecting, so merged streams need a tag to tell
	/// them apart.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemEventArgs> ItemDefaultActionExecuting
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ItemDefaultActionExecuting += eh;
				return () => _data.ItemDefaultActionExecuting -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Forwards the same args type as the other three expansion sequences.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs> ItemExpanded
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ItemExpanded += eh;
				return () => _data.ItemExpanded -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Forwards the same args type as the other three expansion sequences.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs> ItemExpanding
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemExpansionEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ItemExpanding += eh;
				return () => _data.ItemExpanding -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// The only sequence here using TreeListBoxItemMenuEventArgs.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemMenuEventArgs> ItemMenuRequested
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemMenuEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemMenuEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ItemMenuRequested += eh;
				return () => _data.ItemMenuRequested -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Shares its args type with ItemDefaultActionExecuting.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemEventArgs> ItemSelecting
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ItemSelecting += eh;
				return () => _data.ItemSelecting -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Carries plain RoutedEventArgs, so the new root must be read from the control.
	/// </summary>
	public IObservable<System.Windows.RoutedEventArgs> RootItemChanged
	{
		get {
			return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
			{
				System.Windows.RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.RootItemChanged += eh;
				return () => _data.RootItemChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// SelectionChanged bubbles, so a selector nested inside the control also produces values here.
	/// Comparing e.OriginalSource with the control filters those out; AddedItems and RemovedItems
	/// give the delta.
	/// </summary>
	public IObservable<System.Windows.Controls.SelectionChangedEventArgs> SelectionChanged
	{
		get {
			return Observable.Create<System.Windows.Controls.SelectionChangedEventArgs>(obs =>
			{
				System.Windows.Controls.SelectionChangedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.SelectionChanged += eh;
				return () => _data.SelectionChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// The only sequence here typed with TreeListViewColumnMenuEventArgs.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnMenuEventArgs> ColumnHeaderMenuRequested
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnMenuEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnMenuEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ColumnHeaderMenuRequested += eh;
				return () => _data.ColumnHeaderMenuRequested -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Shares TreeListViewColumnEventArgs with ColumnIsVisibleChanged and ColumnReordered.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs> ColumnHeaderTapped
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ColumnHeaderTapped += eh;
				return () => _data.ColumnHeaderTapped -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Uses the same column args type as ColumnHeaderTapped.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs> ColumnIsVisibleChanged
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ColumnIsVisibleChanged += eh;
				return () => _data.ColumnIsVisibleChanged -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Uses the same column args type as ColumnHeaderTapped.
	/// </summary>
	public IObservable<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs> ColumnReordered
	{
		get {
			return Observable.Create<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs>(obs =>
			{
				System.EventHandler<global::ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs> eh = (sender, e) => obs.OnNext(e);
				_data.ColumnReordered += eh;
				return () => _data.ColumnReordered -= eh;
			});
		}
	}
	
	
	/// <summary>
	/// Unlike the per-column events above, this forwards only RoutedEventArgs, so it names no
	/// single column.
	/// </summary>
	public IObservable<System.Windows.RoutedEventArgs> ColumnsResized
	{
		get {
			return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
			{
				System.Windows.RoutedEventHandler eh = (sender, e) => obs.OnNext(e);
				_data.ColumnsResized += eh;
				return () => _data.ColumnsResized -= eh;
			});
		}
	}
}
}
