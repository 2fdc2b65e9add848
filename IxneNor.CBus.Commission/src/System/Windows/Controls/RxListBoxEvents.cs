/*
 * Wraps a single ListBox so that each of its events can be consumed as an Rx observable instead of
 * through += handlers. The constructor stores the ListBox once, and every property shares it; each
 * getter builds a fresh, cold observable with Observable.Create, so nothing is attached to the
 * control until Subscribe is called. Each subscription adds its own delegate, which forwards only
 * the event args to the observer and drops the sender, and returns a disposable that removes
 * exactly that delegate. No stream ever completes or errors by itself, so callers must dispose
 * their subscriptions to detach from the ListBox.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;

namespace System.Windows.Controls;

/// <summary>
///     Exposes routed events as <see cref="IObservable{T}"/> streams.
/// </summary>
[SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling")]
internal class RxListBoxEvents
{
	/// <summary>
	/// The ListBox that every stream attaches to. It is readonly, so all observables from one
	/// instance target the same control for that instance's whole life, and the instance keeps no
	/// other state, including no record of live subscriptions.
	/// </summary>
	private readonly ListBox _data;

	/// <summary>
	/// Initializes a new instance of the <see cref="RxListBoxEvents"/> class.
	/// </summary>
	public RxListBoxEvents(ListBox data)
	{
		// No null check is made, so a null ListBox is stored as is and fails only later, when a
		// stream is subscribed and its handler is attached.
		_data = data;
	}

	/// <summary>
	/// Shows the pattern every property below repeats. Reading the getter twice yields two
	/// independent observables, and subscribing twice attaches two handlers, so each drag-enter is
	/// pushed once per live subscription.
	/// </summary>
	public IObservable<DragEventArgs> DragEnter
	{
		get
		{
			// Observable.Create defers this body until Subscribe, so merely reading DragEnter
			// leaves the ListBox's event untouched.
			return Observable.Create<DragEventArgs>(
			obs =>
			{
				// The handler is kept in a local so the identical delegate can be passed to -= on
				// dispose. OnNext runs synchronously inside the event raise, on the raising
				// thread, with the same args object the ListBox itself sees.
				DragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				// Attaching with += on a routed event registers for unhandled occurrences only, so
				// an occurrence that an earlier handler has already marked Handled is not
				// forwarded to the observer.
				_data.DragEnter += eventHandler;
				// Disposable.Create runs its action at most once, so disposing a subscription
				// repeatedly removes the handler a single time. Until disposal, the ListBox's
				// event holds the delegate and, through its closure, the observer.
				return Disposable.Create(() => _data.DragEnter -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Mirrors DragEnter for the pointer leaving during a drag. A subscriber that never disposes
	/// keeps receiving these for as long as the ListBox lives.
	/// </summary>
	public IObservable<DragEventArgs> DragLeave
	{
		get
		{
			return Observable.Create<DragEventArgs>(
			obs =>
			{
				DragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.DragLeave += eventHandler;
				return Disposable.Create(() => _data.DragLeave -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Raised repeatedly while a drag moves over the list. Because observers run inside the raise,
	/// setting e.Effects or e.Handled in OnNext changes what the drag source is told.
	/// </summary>
	public IObservable<DragEventArgs> DragOver
	{
		get
		{
			return Observable.Create<DragEventArgs>(
			obs =>
			{
				DragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.DragOver += eventHandler;
				return Disposable.Create(() => _data.DragOver -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Any scheduling operator placed after this stream hands on the same DragEventArgs after the
	/// drop has already returned, so edits to e.Effects made there no longer reach the drag.
	/// </summary>
	public IObservable<DragEventArgs> Drop
	{
		get
		{
			return Observable.Create<DragEventArgs>(
			obs =>
			{
				DragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.Drop += eventHandler;
				return Disposable.Create(() => _data.Drop -= eventHandler);
			});
		}
	}

	/// <summary>
	/// DependencyPropertyChangedEventArgs is a struct, so each observer receives its own copy.
	/// OldValue and NewValue arrive as boxed bools, for example OldValue true and NewValue false
	/// when the list is made unfocusable.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.FocusableChanged += eventHandler;
				return Disposable.Create(() => _data.FocusableChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Raised on the drag source during a drag it started. An observer can set e.UseDefaultCursors
	/// to false and e.Handled to true inside OnNext to supply its own cursor.
	/// </summary>
	public IObservable<GiveFeedbackEventArgs> GiveFeedback
	{
		get
		{
			return Observable.Create<GiveFeedbackEventArgs>(
			obs =>
			{
				GiveFeedbackEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.GiveFeedback += eventHandler;
				return Disposable.Create(() => _data.GiveFeedback -= eventHandler);
			});
		}
	}

	/// <summary>
	/// GotFocus bubbles, so focus moving onto any item or other descendant also arrives here.
	/// Because the sender is dropped, e.OriginalSource is the only way to tell which element took
	/// focus.
	/// </summary>
	public IObservable<RoutedEventArgs> GotFocus
	{
		get
		{
			return Observable.Create<RoutedEventArgs>(
			obs =>
			{
				RoutedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.GotFocus += eventHandler;
				return Disposable.Create(() => _data.GotFocus -= eventHandler);
			});
		}
	}

	/// <summary>
	/// KeyboardFocusChangedEventArgs carries OldFocus and NewFocus, so an observer can see where
	/// keyboard focus came from, not only that the list or a descendant gained it.
	/// </summary>
	public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus
	{
		get
		{
			return Observable.Create<KeyboardFocusChangedEventArgs>(
			obs =>
			{
				KeyboardFocusChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.GotKeyboardFocus += eventHandler;
				return Disposable.Create(() => _data.GotKeyboardFocus -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Fires when the mouse is captured by the list or, because the event bubbles, by a descendant.
	/// It pairs with LostMouseCapture to bracket a capture.
	/// </summary>
	public IObservable<MouseEventArgs> GotMouseCapture
	{
		get
		{
			return Observable.Create<MouseEventArgs>(
			obs =>
			{
				MouseEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.GotMouseCapture += eventHandler;
				return Disposable.Create(() => _data.GotMouseCapture -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus counterpart of GotMouseCapture; the StylusEventArgs expose the capturing stylus
	/// device.
	/// </summary>
	public IObservable<StylusEventArgs> GotStylusCapture
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.GotStylusCapture += eventHandler;
				return Disposable.Create(() => _data.GotStylusCapture -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; rather than a dedicated
	/// delegate type, which is why the handler declaration differs here. e.TouchDevice identifies
	/// which contact captured.
	/// </summary>
	public IObservable<TouchEventArgs> GotTouchCapture
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.GotTouchCapture += eventHandler;
				return Disposable.Create(() => _data.GotTouchCapture -= eventHandler);
			});
		}
	}

	/// <summary>
	/// A property-change notification rather than a routed event, so the Handled filter noted on
	/// DragEnter does not apply. Every change of the list's effective IsEnabled is forwarded,
	/// including a change inherited from a parent.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsEnabledChanged += eventHandler;
				return Disposable.Create(() => _data.IsEnabledChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// NewValue false means the list stops taking part in hit testing, after which pointer-driven
	/// streams such as MouseMove go quiet for it.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsHitTestVisibleChanged += eventHandler;
				return Disposable.Create(() => _data.IsHitTestVisibleChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tracks focus on the ListBox element itself only. Focus landing on an item leaves this value
	/// unchanged, unlike IsKeyboardFocusWithinChanged below.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsKeyboardFocusedChanged += eventHandler;
				return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Becomes true when focus enters the list or any descendant and false when focus leaves the
	/// whole subtree, so moving between items produces no notification.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsKeyboardFocusWithinChanged += eventHandler;
				return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Reports capture held by the list itself; capture taken by a child is reported through
	/// IsMouseCaptureWithinChanged instead.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsMouseCapturedChanged += eventHandler;
				return Disposable.Create(() => _data.IsMouseCapturedChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Covers capture anywhere in the list's subtree, so a single true/false pair brackets a
	/// capture even if it passes between children.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsMouseCaptureWithinChanged += eventHandler;
				return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// True only while the list element itself, not one of its children, is the topmost element
	/// under the mouse, so hovering an item turns it back to false.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsMouseDirectlyOverChanged += eventHandler;
				return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus equivalent of IsMouseCapturedChanged, limited to capture held by the list element
	/// itself.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsStylusCapturedChanged += eventHandler;
				return Disposable.Create(() => _data.IsStylusCapturedChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus equivalent of IsMouseCaptureWithinChanged, covering capture anywhere in the list's
	/// subtree.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsStylusCaptureWithinChanged += eventHandler;
				return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus equivalent of IsMouseDirectlyOverChanged; a stylus over a child counts as not
	/// directly over.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsStylusDirectlyOverChanged += eventHandler;
				return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// IsVisible can become false because an ancestor is hidden or collapsed, or because the list
	/// leaves a displayed tree, so this can fire while the list's own Visibility is unchanged.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.IsVisibleChanged += eventHandler;
				return Disposable.Create(() => _data.IsVisibleChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Keys that the ListBox handles itself, such as navigation keys, may already be marked Handled
	/// before a += handler runs. Such keys can therefore be missing here and appear only on
	/// PreviewKeyDown.
	/// </summary>
	public IObservable<KeyEventArgs> KeyDown
	{
		get
		{
			return Observable.Create<KeyEventArgs>(
			obs =>
			{
				KeyEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.KeyDown += eventHandler;
				return Disposable.Create(() => _data.KeyDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// e.Key gives the released key. As with KeyDown, occurrences already marked Handled are not
	/// delivered.
	/// </summary>
	public IObservable<KeyEventArgs> KeyUp
	{
		get
		{
			return Observable.Create<KeyEventArgs>(
			obs =>
			{
				KeyEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.KeyUp += eventHandler;
				return Disposable.Create(() => _data.KeyUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// A plain CLR event with bare EventArgs. It can fire on every layout pass, so any heavy work
	/// done in OnNext runs that often.
	/// </summary>
	public IObservable<EventArgs> LayoutUpdated
	{
		get
		{
			return Observable.Create<EventArgs>(
			obs =>
			{
				EventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.LayoutUpdated += eventHandler;
				return Disposable.Create(() => _data.LayoutUpdated -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbles like GotFocus, so focus leaving any descendant also arrives here, and GotFocus and
	/// LostFocus from different descendants can interleave.
	/// </summary>
	public IObservable<RoutedEventArgs> LostFocus
	{
		get
		{
			return Observable.Create<RoutedEventArgs>(
			obs =>
			{
				RoutedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.LostFocus += eventHandler;
				return Disposable.Create(() => _data.LostFocus -= eventHandler);
			});
		}
	}

	/// <summary>
	/// e.NewFocus tells where keyboard focus went, and that target may still be inside the list.
	/// </summary>
	public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus
	{
		get
		{
			return Observable.Create<KeyboardFocusChangedEventArgs>(
			obs =>
			{
				KeyboardFocusChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.LostKeyboardFocus += eventHandler;
				return Disposable.Create(() => _data.LostKeyboardFocus -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Raised whenever capture ends for the list or a descendant, whether released in code or taken
	/// away, so observers should not assume a button-up came first.
	/// </summary>
	public IObservable<MouseEventArgs> LostMouseCapture
	{
		get
		{
			return Observable.Create<MouseEventArgs>(
			obs =>
			{
				MouseEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.LostMouseCapture += eventHandler;
				return Disposable.Create(() => _data.LostMouseCapture -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Ends the bracket opened by GotStylusCapture.
	/// </summary>
	public IObservable<StylusEventArgs> LostStylusCapture
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.LostStylusCapture += eventHandler;
				return Disposable.Create(() => _data.LostStylusCapture -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Ends the bracket opened by GotTouchCapture for the contact named in e.TouchDevice.
	/// </summary>
	public IObservable<TouchEventArgs> LostTouchCapture
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.LostTouchCapture += eventHandler;
				return Disposable.Create(() => _data.LostTouchCapture -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Manipulation events arrive only when IsManipulationEnabled is true on the list or a
	/// descendant. This one carries e.BoundaryFeedback, the overshoot reported past a limit.
	/// </summary>
	public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
	{
		get
		{
			return Observable.Create<ManipulationBoundaryFeedbackEventArgs>(
			obs =>
			{
				EventHandler<ManipulationBoundaryFeedbackEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.ManipulationBoundaryFeedback += eventHandler;
				return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Last event of a manipulation. e.TotalManipulation holds the cumulative translation, rotation
	/// and scale.
	/// </summary>
	public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted
	{
		get
		{
			return Observable.Create<ManipulationCompletedEventArgs>(
			obs =>
			{
				EventHandler<ManipulationCompletedEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.ManipulationCompleted += eventHandler;
				return Disposable.Create(() => _data.ManipulationCompleted -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Raised many times during one manipulation. e.DeltaManipulation is the change since the
	/// previous event, so two deltas of 10 px translation leave 20 px in e.CumulativeManipulation.
	/// </summary>
	public IObservable<ManipulationDeltaEventArgs> ManipulationDelta
	{
		get
		{
			return Observable.Create<ManipulationDeltaEventArgs>(
			obs =>
			{
				EventHandler<ManipulationDeltaEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.ManipulationDelta += eventHandler;
				return Disposable.Create(() => _data.ManipulationDelta -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Raised when contact ends while still moving. Observers may set deceleration values on e
	/// inside OnNext, before inertia begins.
	/// </summary>
	public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
	{
		get
		{
			return Observable.Create<ManipulationInertiaStartingEventArgs>(
			obs =>
			{
				EventHandler<ManipulationInertiaStartingEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.ManipulationInertiaStarting += eventHandler;
				return Disposable.Create(() => _data.ManipulationInertiaStarting -= eventHandler);
			});
		}
	}

	/// <summary>
	/// e.ManipulationOrigin gives the point where the manipulation began.
	/// </summary>
	public IObservable<ManipulationStartedEventArgs> ManipulationStarted
	{
		get
		{
			return Observable.Create<ManipulationStartedEventArgs>(
			obs =>
			{
				EventHandler<ManipulationStartedEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.ManipulationStarted += eventHandler;
				return Disposable.Create(() => _data.ManipulationStarted -= eventHandler);
			});
		}
	}

	/// <summary>
	/// First event of the manipulation sequence. Setting e.ManipulationContainer or e.Mode inside
	/// OnNext shapes the events that follow.
	/// </summary>
	public IObservable<ManipulationStartingEventArgs> ManipulationStarting
	{
		get
		{
			return Observable.Create<ManipulationStartingEventArgs>(
			obs =>
			{
				EventHandler<ManipulationStartingEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.ManipulationStarting += eventHandler;
				return Disposable.Create(() => _data.ManipulationStarting -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling button-down for any button. e.ChangedButton tells which button, and e.ClickCount
	/// counts rapid repeats, for example 2 on the second press of a double click.
	/// </summary>
	public IObservable<MouseButtonEventArgs> MouseDown
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseDown += eventHandler;
				return Disposable.Create(() => _data.MouseDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// A direct event raised on the list only, not bubbled from items, so moving between items does
	/// not repeat it.
	/// </summary>
	public IObservable<MouseEventArgs> MouseEnter
	{
		get
		{
			return Observable.Create<MouseEventArgs>(
			obs =>
			{
				MouseEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseEnter += eventHandler;
				return Disposable.Create(() => _data.MouseEnter -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Also a direct event; it fires once when the pointer leaves the list's bounds entirely.
	/// </summary>
	public IObservable<MouseEventArgs> MouseLeave
	{
		get
		{
			return Observable.Create<MouseEventArgs>(
			obs =>
			{
				MouseEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseLeave += eventHandler;
				return Disposable.Create(() => _data.MouseLeave -= eventHandler);
			});
		}
	}

	/// <summary>
	/// May be skipped when the click was already handled lower in the tree, for example by an item,
	/// in which case PreviewMouseLeftButtonDown still reports it.
	/// </summary>
	public IObservable<MouseButtonEventArgs> MouseLeftButtonDown
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseLeftButtonDown += eventHandler;
				return Disposable.Create(() => _data.MouseLeftButtonDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Same Handled caveat as MouseLeftButtonDown; e.GetPosition gives the release point relative
	/// to any element.
	/// </summary>
	public IObservable<MouseButtonEventArgs> MouseLeftButtonUp
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseLeftButtonUp += eventHandler;
				return Disposable.Create(() => _data.MouseLeftButtonUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Raised for every pointer movement over the list or a descendant. e.GetPosition converts the
	/// position to a chosen element's coordinates.
	/// </summary>
	public IObservable<MouseEventArgs> MouseMove
	{
		get
		{
			return Observable.Create<MouseEventArgs>(
			obs =>
			{
				MouseEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseMove += eventHandler;
				return Disposable.Create(() => _data.MouseMove -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Right-button counterpart of MouseLeftButtonDown, with the same caveat that handled presses
	/// are not forwarded.
	/// </summary>
	public IObservable<MouseButtonEventArgs> MouseRightButtonDown
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseRightButtonDown += eventHandler;
				return Disposable.Create(() => _data.MouseRightButtonDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Right-button release; the list's context menu may be opened around this point, and
	/// ContextMenuOpening reports that separately.
	/// </summary>
	public IObservable<MouseButtonEventArgs> MouseRightButtonUp
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseRightButtonUp += eventHandler;
				return Disposable.Create(() => _data.MouseRightButtonUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling button-up for any button, with e.ChangedButton naming the released button.
	/// </summary>
	public IObservable<MouseButtonEventArgs> MouseUp
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseUp += eventHandler;
				return Disposable.Create(() => _data.MouseUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// e.Delta is signed: positive when the wheel turns away from the user and negative toward,
	/// commonly 120 per notch, so one notch down reads -120.
	/// </summary>
	public IObservable<MouseWheelEventArgs> MouseWheel
	{
		get
		{
			return Observable.Create<MouseWheelEventArgs>(
			obs =>
			{
				MouseWheelEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseWheel += eventHandler;
				return Disposable.Create(() => _data.MouseWheel -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling counterpart of DragEnter. It reaches the ListBox before the element under the
	/// pointer, so an observer can inspect or mark the drag before items see it.
	/// </summary>
	public IObservable<DragEventArgs> PreviewDragEnter
	{
		get
		{
			return Observable.Create<DragEventArgs>(
			obs =>
			{
				DragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewDragEnter += eventHandler;
				return Disposable.Create(() => _data.PreviewDragEnter -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling counterpart of DragLeave.
	/// </summary>
	public IObservable<DragEventArgs> PreviewDragLeave
	{
		get
		{
			return Observable.Create<DragEventArgs>(
			obs =>
			{
				DragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewDragLeave += eventHandler;
				return Disposable.Create(() => _data.PreviewDragLeave -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling counterpart of DragOver. Setting e.Effects here, before the children run, decides
	/// the effect unless a later handler overrides it.
	/// </summary>
	public IObservable<DragEventArgs> PreviewDragOver
	{
		get
		{
			return Observable.Create<DragEventArgs>(
			obs =>
			{
				DragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewDragOver += eventHandler;
				return Disposable.Create(() => _data.PreviewDragOver -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling counterpart of Drop. Marking e.Handled in OnNext keeps handlers registered with +=
	/// below from seeing the drop.
	/// </summary>
	public IObservable<DragEventArgs> PreviewDrop
	{
		get
		{
			return Observable.Create<DragEventArgs>(
			obs =>
			{
				DragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewDrop += eventHandler;
				return Disposable.Create(() => _data.PreviewDrop -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling counterpart of GiveFeedback, seen by the drag source before the bubbling event.
	/// </summary>
	public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback
	{
		get
		{
			return Observable.Create<GiveFeedbackEventArgs>(
			obs =>
			{
				GiveFeedbackEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewGiveFeedback += eventHandler;
				return Disposable.Create(() => _data.PreviewGiveFeedback -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Runs before focus actually moves, so setting e.Handled in OnNext cancels the focus change.
	/// </summary>
	public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
	{
		get
		{
			return Observable.Create<KeyboardFocusChangedEventArgs>(
			obs =>
			{
				KeyboardFocusChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewGotKeyboardFocus += eventHandler;
				return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Sees keys before the list's own key handling, including navigation keys that KeyDown may
	/// never deliver. Marking them Handled stops the list from acting on them.
	/// </summary>
	public IObservable<KeyEventArgs> PreviewKeyDown
	{
		get
		{
			return Observable.Create<KeyEventArgs>(
			obs =>
			{
				KeyEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewKeyDown += eventHandler;
				return Disposable.Create(() => _data.PreviewKeyDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling counterpart of KeyUp, delivered before any descendant sees the release.
	/// </summary>
	public IObservable<KeyEventArgs> PreviewKeyUp
	{
		get
		{
			return Observable.Create<KeyEventArgs>(
			obs =>
			{
				KeyEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewKeyUp += eventHandler;
				return Disposable.Create(() => _data.PreviewKeyUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Setting e.Handled here keeps keyboard focus where it is.
	/// </summary>
	public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
	{
		get
		{
			return Observable.Create<KeyboardFocusChangedEventArgs>(
			obs =>
			{
				KeyboardFocusChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewLostKeyboardFocus += eventHandler;
				return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling button-down that reaches the list before the item under the pointer, even when the
	/// item later handles the click.
	/// </summary>
	public IObservable<MouseButtonEventArgs> PreviewMouseDown
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseDown += eventHandler;
				return Disposable.Create(() => _data.PreviewMouseDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// The dependable stream for left clicks on items, since tunneling reaches the list before an
	/// item can mark the click Handled.
	/// </summary>
	public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseLeftButtonDown += eventHandler;
				return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling left-button release, seen before descendants.
	/// </summary>
	public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseLeftButtonUp += eventHandler;
				return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling move; marking it Handled hides the movement from descendants and from MouseMove
	/// subscribers.
	/// </summary>
	public IObservable<MouseEventArgs> PreviewMouseMove
	{
		get
		{
			return Observable.Create<MouseEventArgs>(
			obs =>
			{
				MouseEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseMove += eventHandler;
				return Disposable.Create(() => _data.PreviewMouseMove -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling right-button press.
	/// </summary>
	public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseRightButtonDown += eventHandler;
				return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling right-button release.
	/// </summary>
	public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseRightButtonUp += eventHandler;
				return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling button-up for any button.
	/// </summary>
	public IObservable<MouseButtonEventArgs> PreviewMouseUp
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseUp += eventHandler;
				return Disposable.Create(() => _data.PreviewMouseUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Marking e.Handled in OnNext stops the ListBox's own scrolling for that wheel turn.
	/// </summary>
	public IObservable<MouseWheelEventArgs> PreviewMouseWheel
	{
		get
		{
			return Observable.Create<MouseWheelEventArgs>(
			obs =>
			{
				MouseWheelEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseWheel += eventHandler;
				return Disposable.Create(() => _data.PreviewMouseWheel -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling counterpart of QueryContinueDrag on the drag source.
	/// </summary>
	public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag
	{
		get
		{
			return Observable.Create<QueryContinueDragEventArgs>(
			obs =>
			{
				QueryContinueDragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewQueryContinueDrag += eventHandler;
				return Disposable.Create(() => _data.PreviewQueryContinueDrag -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus events from here on are tunneling counterparts of the Stylus events further down and
	/// reach the list before its children; e.StylusButton names the barrel button.
	/// </summary>
	public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown
	{
		get
		{
			return Observable.Create<StylusButtonEventArgs>(
			obs =>
			{
				StylusButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusButtonDown += eventHandler;
				return Disposable.Create(() => _data.PreviewStylusButtonDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Release of a stylus barrel button.
	/// </summary>
	public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp
	{
		get
		{
			return Observable.Create<StylusButtonEventArgs>(
			obs =>
			{
				StylusButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusButtonUp += eventHandler;
				return Disposable.Create(() => _data.PreviewStylusButtonUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// StylusDownEventArgs adds e.TapCount to the usual stylus data.
	/// </summary>
	public IObservable<StylusDownEventArgs> PreviewStylusDown
	{
		get
		{
			return Observable.Create<StylusDownEventArgs>(
			obs =>
			{
				StylusDownEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusDown += eventHandler;
				return Disposable.Create(() => _data.PreviewStylusDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus movement without contact with the screen.
	/// </summary>
	public IObservable<StylusEventArgs> PreviewStylusInAirMove
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusInAirMove += eventHandler;
				return Disposable.Create(() => _data.PreviewStylusInAirMove -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus coming within detection range of the digitizer.
	/// </summary>
	public IObservable<StylusEventArgs> PreviewStylusInRange
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusInRange += eventHandler;
				return Disposable.Create(() => _data.PreviewStylusInRange -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus movement while in contact.
	/// </summary>
	public IObservable<StylusEventArgs> PreviewStylusMove
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusMove += eventHandler;
				return Disposable.Create(() => _data.PreviewStylusMove -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus leaving detection range.
	/// </summary>
	public IObservable<StylusEventArgs> PreviewStylusOutOfRange
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusOutOfRange += eventHandler;
				return Disposable.Create(() => _data.PreviewStylusOutOfRange -= eventHandler);
			});
		}
	}

	/// <summary>
	/// e.SystemGesture names the recognized gesture, such as a tap or a flick.
	/// </summary>
	public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture
	{
		get
		{
			return Observable.Create<StylusSystemGestureEventArgs>(
			obs =>
			{
				StylusSystemGestureEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusSystemGesture += eventHandler;
				return Disposable.Create(() => _data.PreviewStylusSystemGesture -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus lifted from the screen.
	/// </summary>
	public IObservable<StylusEventArgs> PreviewStylusUp
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewStylusUp += eventHandler;
				return Disposable.Create(() => _data.PreviewStylusUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// e.Text holds the composed input, which may be more than one character in a single event.
	/// </summary>
	public IObservable<TextCompositionEventArgs> PreviewTextInput
	{
		get
		{
			return Observable.Create<TextCompositionEventArgs>(
			obs =>
			{
				TextCompositionEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewTextInput += eventHandler;
				return Disposable.Create(() => _data.PreviewTextInput -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling touch contact, seen before the touched child.
	/// </summary>
	public IObservable<TouchEventArgs> PreviewTouchDown
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewTouchDown += eventHandler;
				return Disposable.Create(() => _data.PreviewTouchDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling touch movement.
	/// </summary>
	public IObservable<TouchEventArgs> PreviewTouchMove
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewTouchMove += eventHandler;
				return Disposable.Create(() => _data.PreviewTouchMove -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling touch release.
	/// </summary>
	public IObservable<TouchEventArgs> PreviewTouchUp
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewTouchUp += eventHandler;
				return Disposable.Create(() => _data.PreviewTouchUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Raised on the drag source while dragging. Setting e.Action in OnNext, for example to cancel
	/// when e.EscapePressed is true, decides how the drag ends.
	/// </summary>
	public IObservable<QueryContinueDragEventArgs> QueryContinueDrag
	{
		get
		{
			return Observable.Create<QueryContinueDragEventArgs>(
			obs =>
			{
				QueryContinueDragEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.QueryContinueDrag += eventHandler;
				return Disposable.Create(() => _data.QueryContinueDrag -= eventHandler);
			});
		}
	}

	/// <summary>
	/// An observer may set e.Cursor and e.Handled to choose the cursor shown over the list.
	/// </summary>
	public IObservable<QueryCursorEventArgs> QueryCursor
	{
		get
		{
			return Observable.Create<QueryCursorEventArgs>(
			obs =>
			{
				QueryCursorEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.QueryCursor += eventHandler;
				return Disposable.Create(() => _data.QueryCursor -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling stylus button press; handled occurrences are skipped as with every += subscription.
	/// </summary>
	public IObservable<StylusButtonEventArgs> StylusButtonDown
	{
		get
		{
			return Observable.Create<StylusButtonEventArgs>(
			obs =>
			{
				StylusButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusButtonDown += eventHandler;
				return Disposable.Create(() => _data.StylusButtonDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling stylus button release.
	/// </summary>
	public IObservable<StylusButtonEventArgs> StylusButtonUp
	{
		get
		{
			return Observable.Create<StylusButtonEventArgs>(
			obs =>
			{
				StylusButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusButtonUp += eventHandler;
				return Disposable.Create(() => _data.StylusButtonUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling stylus contact with e.TapCount.
	/// </summary>
	public IObservable<StylusDownEventArgs> StylusDown
	{
		get
		{
			return Observable.Create<StylusDownEventArgs>(
			obs =>
			{
				StylusDownEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusDown += eventHandler;
				return Disposable.Create(() => _data.StylusDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus entering the list's bounds.
	/// </summary>
	public IObservable<StylusEventArgs> StylusEnter
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusEnter += eventHandler;
				return Disposable.Create(() => _data.StylusEnter -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling in-air stylus movement.
	/// </summary>
	public IObservable<StylusEventArgs> StylusInAirMove
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusInAirMove += eventHandler;
				return Disposable.Create(() => _data.StylusInAirMove -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling in-range notification.
	/// </summary>
	public IObservable<StylusEventArgs> StylusInRange
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusInRange += eventHandler;
				return Disposable.Create(() => _data.StylusInRange -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Stylus leaving the list's bounds.
	/// </summary>
	public IObservable<StylusEventArgs> StylusLeave
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusLeave += eventHandler;
				return Disposable.Create(() => _data.StylusLeave -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling stylus movement while in contact.
	/// </summary>
	public IObservable<StylusEventArgs> StylusMove
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusMove += eventHandler;
				return Disposable.Create(() => _data.StylusMove -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling out-of-range notification.
	/// </summary>
	public IObservable<StylusEventArgs> StylusOutOfRange
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusOutOfRange += eventHandler;
				return Disposable.Create(() => _data.StylusOutOfRange -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling system gesture, named by e.SystemGesture.
	/// </summary>
	public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture
	{
		get
		{
			return Observable.Create<StylusSystemGestureEventArgs>(
			obs =>
			{
				StylusSystemGestureEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusSystemGesture += eventHandler;
				return Disposable.Create(() => _data.StylusSystemGesture -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling stylus lift.
	/// </summary>
	public IObservable<StylusEventArgs> StylusUp
	{
		get
		{
			return Observable.Create<StylusEventArgs>(
			obs =>
			{
				StylusEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.StylusUp += eventHandler;
				return Disposable.Create(() => _data.StylusUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling counterpart of PreviewTextInput; text already consumed by an element below is not
	/// forwarded.
	/// </summary>
	public IObservable<TextCompositionEventArgs> TextInput
	{
		get
		{
			return Observable.Create<TextCompositionEventArgs>(
			obs =>
			{
				TextCompositionEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.TextInput += eventHandler;
				return Disposable.Create(() => _data.TextInput -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling touch contact; e.GetTouchPoint gives its position relative to an element.
	/// </summary>
	public IObservable<TouchEventArgs> TouchDown
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.TouchDown += eventHandler;
				return Disposable.Create(() => _data.TouchDown -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Touch contact entering the list's bounds.
	/// </summary>
	public IObservable<TouchEventArgs> TouchEnter
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.TouchEnter += eventHandler;
				return Disposable.Create(() => _data.TouchEnter -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Touch contact leaving the list's bounds.
	/// </summary>
	public IObservable<TouchEventArgs> TouchLeave
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.TouchLeave += eventHandler;
				return Disposable.Create(() => _data.TouchLeave -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling touch movement.
	/// </summary>
	public IObservable<TouchEventArgs> TouchMove
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.TouchMove += eventHandler;
				return Disposable.Create(() => _data.TouchMove -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbling touch release, ending the contact that TouchDown began.
	/// </summary>
	public IObservable<TouchEventArgs> TouchUp
	{
		get
		{
			return Observable.Create<TouchEventArgs>(
			obs =>
			{
				EventHandler<TouchEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.TouchUp += eventHandler;
				return Disposable.Create(() => _data.TouchUp -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Reports the list's context menu closing, with the same ContextMenuEventArgs shape as the
	/// opening event.
	/// </summary>
	public IObservable<ContextMenuEventArgs> ContextMenuClosing
	{
		get
		{
			return Observable.Create<ContextMenuEventArgs>(
			obs =>
			{
				ContextMenuEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.ContextMenuClosing += eventHandler;
				return Disposable.Create(() => _data.ContextMenuClosing -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Observers run before the menu opens, so setting e.Handled inside OnNext suppresses the menu.
	/// </summary>
	public IObservable<ContextMenuEventArgs> ContextMenuOpening
	{
		get
		{
			return Observable.Create<ContextMenuEventArgs>(
			obs =>
			{
				ContextMenuEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.ContextMenuOpening += eventHandler;
				return Disposable.Create(() => _data.ContextMenuOpening -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Not routed. It fires when the list's effective DataContext changes, including one inherited
	/// from a parent, with OldValue and NewValue as the two contexts.
	/// </summary>
	public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged
	{
		get
		{
			return Observable.Create<DependencyPropertyChangedEventArgs>(
			obs =>
			{
				DependencyPropertyChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.DataContextChanged += eventHandler;
				return Disposable.Create(() => _data.DataContextChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Subscribing after the list has been initialized yields nothing, since no past occurrence is
	/// replayed; check IsInitialized first when that matters.
	/// </summary>
	public IObservable<EventArgs> Initialized
	{
		get
		{
			return Observable.Create<EventArgs>(
			obs =>
			{
				EventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.Initialized += eventHandler;
				return Disposable.Create(() => _data.Initialized -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Can fire more than once, whenever the list is added back to a loaded tree, and nothing is
	/// replayed for subscriptions made later.
	/// </summary>
	public IObservable<RoutedEventArgs> Loaded
	{
		get
		{
			return Observable.Create<RoutedEventArgs>(
			obs =>
			{
				RoutedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.Loaded += eventHandler;
				return Disposable.Create(() => _data.Loaded -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Bubbles from descendants that ask to be scrolled into view. e.TargetObject and e.TargetRect
	/// say what and where, and Handled stops outer handlers from acting.
	/// </summary>
	public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView
	{
		get
		{
			return Observable.Create<RequestBringIntoViewEventArgs>(
			obs =>
			{
				RequestBringIntoViewEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.RequestBringIntoView += eventHandler;
				return Disposable.Create(() => _data.RequestBringIntoView -= eventHandler);
			});
		}
	}

	/// <summary>
	/// e.PreviousSize and e.NewSize give both sizes. A resize from 200x100 to 250x100 reports
	/// WidthChanged true and HeightChanged false.
	/// </summary>
	public IObservable<SizeChangedEventArgs> SizeChanged
	{
		get
		{
			return Observable.Create<SizeChangedEventArgs>(
			obs =>
			{
				SizeChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.SizeChanged += eventHandler;
				return Disposable.Create(() => _data.SizeChanged -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Only raised for bindings whose NotifyOnSourceUpdated is true; otherwise this stream stays
	/// silent.
	/// </summary>
	public IObservable<DataTransferEventArgs> SourceUpdated
	{
		get
		{
			return Observable.Create<DataTransferEventArgs>(
			obs =>
			{
				EventHandler<DataTransferEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.SourceUpdated += eventHandler;
				return Disposable.Create(() => _data.SourceUpdated -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Only raised for bindings whose NotifyOnTargetUpdated is true.
	/// </summary>
	public IObservable<DataTransferEventArgs> TargetUpdated
	{
		get
		{
			return Observable.Create<DataTransferEventArgs>(
			obs =>
			{
				EventHandler<DataTransferEventArgs> eventHandler = (sender, e) => obs.OnNext(e);
				_data.TargetUpdated += eventHandler;
				return Disposable.Create(() => _data.TargetUpdated -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Reports the list's tooltip closing.
	/// </summary>
	public IObservable<ToolTipEventArgs> ToolTipClosing
	{
		get
		{
			return Observable.Create<ToolTipEventArgs>(
			obs =>
			{
				ToolTipEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.ToolTipClosing += eventHandler;
				return Disposable.Create(() => _data.ToolTipClosing -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Setting e.Handled inside OnNext keeps the tooltip from showing.
	/// </summary>
	public IObservable<ToolTipEventArgs> ToolTipOpening
	{
		get
		{
			return Observable.Create<ToolTipEventArgs>(
			obs =>
			{
				ToolTipEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.ToolTipOpening += eventHandler;
				return Disposable.Create(() => _data.ToolTipOpening -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Raised when the list leaves a loaded tree; it may be followed by Loaded again if the list is
	/// re-added.
	/// </summary>
	public IObservable<RoutedEventArgs> Unloaded
	{
		get
		{
			return Observable.Create<RoutedEventArgs>(
			obs =>
			{
				RoutedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.Unloaded += eventHandler;
				return Disposable.Create(() => _data.Unloaded -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Raised when a button's ClickCount reaches 2, so the same double click also appears twice in
	/// MouseDown, once with ClickCount 1 and once with 2.
	/// </summary>
	public IObservable<MouseButtonEventArgs> MouseDoubleClick
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.MouseDoubleClick += eventHandler;
				return Disposable.Create(() => _data.MouseDoubleClick -= eventHandler);
			});
		}
	}

	/// <summary>
	/// Tunneling form of MouseDoubleClick.
	/// </summary>
	public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick
	{
		get
		{
			return Observable.Create<MouseButtonEventArgs>(
			obs =>
			{
				MouseButtonEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.PreviewMouseDoubleClick += eventHandler;
				return Disposable.Create(() => _data.PreviewMouseDoubleClick -= eventHandler);
			});
		}
	}

	/// <summary>
	/// SelectionChanged bubbles, so a nested selector inside an item template also reaches this
	/// stream. With the sender dropped, compare e.OriginalSource with the list to filter.
	/// </summary>
	public IObservable<SelectionChangedEventArgs> SelectionChanged
	{
		get
		{
			return Observable.Create<SelectionChangedEventArgs>(
			obs =>
			{
				// e.AddedItems and e.RemovedItems describe the change; moving single selection
				// from one item to another yields one entry in each.
				SelectionChangedEventHandler eventHandler = (sender, e) => obs.OnNext(e);
				_data.SelectionChanged += eventHandler;
				return Disposable.Create(() => _data.SelectionChanged -= eventHandler);
			});
		}
	}
}
