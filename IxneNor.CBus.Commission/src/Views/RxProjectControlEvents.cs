using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Wraps the events of one ProjectControl as cold observables. Reading a property attaches nothing.
/// Each Subscribe attaches its own handler, and disposing that subscription detaches exactly that
/// handler. Two subscribers therefore mean two handlers, and disposing one leaves the other
/// running. No stream here ever calls OnCompleted or OnError, so a subscription lasts until it is
/// disposed. While it lasts, the control's event list keeps the observer and everything it captures
/// reachable.
/// </summary>
internal class RxProjectControlEvents {
    /// <summary>
    /// The control is dereferenced only inside the subscribe functions below. This class never
    /// detaches anything on its own; detaching happens only through the disposables it hands out.
    /// </summary>
    private readonly ProjectControl _data;

    /// <summary>
    /// There is no null check here. A null control is accepted now and fails later, at the first
    /// Subscribe, with a NullReferenceException from the += line.
    /// </summary>
    public RxProjectControlEvents(ProjectControl data) {
        _data = data;
    }

    /// <summary>
    /// Occurs when the input system reports an underlying drag event with this element as the drag target.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> DragEnter => Observable.Create<System.Windows.DragEventArgs>(obs => {
                                                                      // The handler is a local function created per
                                                                      // subscription, so the -= below removes this
                                                                      // delegate and no other subscriber's. The observer
                                                                      // runs synchronously inside the event, so values set
                                                                      // on e (Effects, Handled) are seen by WPF for this
                                                                      // drag step. A pipeline that defers the work with
                                                                      // ObserveOn or Throttle acts only after WPF has read
                                                                      // the arguments.
                                                                      void Handler(object sender, System.Windows.DragEventArgs e) => obs.OnNext(e);
                                                                      // Attaching happens here at Subscribe time, not when
                                                                      // the property is read. Reading DragEnter twice
                                                                      // yields two independent observables.
                                                                      _data.DragEnter += Handler;
                                                                      // Disposable.Create runs the detach action at most
                                                                      // once, so disposing the same subscription twice
                                                                      // does not run -= a second time.
                                                                      return Disposable.Create(() => _data.DragEnter -= Handler);
                                                                  });

    /// <summary>
    /// Occurs when the input system reports an underlying drag event with this element as the drag origin.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> DragLeave => Observable.Create<System.Windows.DragEventArgs>(obs => {
                                                                      // The sender is dropped and only the arguments reach
                                                                      // the observer. Use e.Source or e.OriginalSource to
                                                                      // tell which child the drag left.
                                                                      void Handler(object sender, System.Windows.DragEventArgs e) => obs.OnNext(e);
                                                                      _data.DragLeave += Handler;
                                                                      return Disposable.Create(() => _data.DragLeave -= Handler);
                                                                  });

    /// <summary>
    /// Occurs when the input system reports an underlying drag event with this element as the potential drop target.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> DragOver => Observable.Create<System.Windows.DragEventArgs>(obs => {
                                                                     // This is raised again and again while the pointer
                                                                     // moves over the target. e.Effects must be set in a
                                                                     // synchronous observer for each step to affect the
                                                                     // cursor and the allowed drop.
                                                                     void Handler(object sender, System.Windows.DragEventArgs e) => obs.OnNext(e);
                                                                     _data.DragOver += Handler;
                                                                     return Disposable.Create(() => _data.DragOver -= Handler);
                                                                 });

    /// <summary>
    /// Occurs when the input system reports an underlying drop event with this element as the drop target.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> Drop => Observable.Create<System.Windows.DragEventArgs>(obs => {
                                                                 // Drag and drop events reach the control only when
                                                                 // AllowDrop is true on it or on the element they
                                                                 // come from. Subscribing here does not enable them.
                                                                 void Handler(object sender, System.Windows.DragEventArgs e) => obs.OnNext(e);
                                                                 _data.Drop += Handler;
                                                                 return Disposable.Create(() => _data.Drop -= Handler);
                                                             });

    /// <summary>
    /// Occurs when the value of the <see cref="UIElement.Focusable"/> property changes.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> FocusableChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // DependencyPropertyChangedEventArgs is a struct, so
                                                                                 // each OnNext carries its own copy. OldValue and
                                                                                 // NewValue arrive as object and need a cast to bool.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.FocusableChanged += Handler;
                                                                                 return Disposable.Create(() => _data.FocusableChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the input system reports an underlying drag-and-drop event that involves this element.
    /// </summary>
    public IObservable<System.Windows.GiveFeedbackEventArgs> GiveFeedback => Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs => {
                                                                                 // This is raised on the drag source, not on the
                                                                                 // target. Setting e.UseDefaultCursors to false
                                                                                 // together with e.Handled must happen synchronously
                                                                                 // in the observer.
                                                                                 void Handler(object sender, System.Windows.GiveFeedbackEventArgs e) => obs.OnNext(e);
                                                                                 _data.GiveFeedback += Handler;
                                                                                 return Disposable.Create(() => _data.GiveFeedback -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when this element receives focus.
    /// </summary>
    public IObservable<System.Windows.RoutedEventArgs> GotFocus => Observable.Create<System.Windows.RoutedEventArgs>(obs => {
                                                                       // This routed event bubbles from the focused child,
                                                                       // so it also fires when focus moves between
                                                                       // children. e.OriginalSource tells which child got
                                                                       // focus.
                                                                       void Handler(object sender, System.Windows.RoutedEventArgs e) => obs.OnNext(e);
                                                                       _data.GotFocus += Handler;
                                                                       return Disposable.Create(() => _data.GotFocus -= Handler);
                                                                   });

    /// <summary>
    /// Occurs when the <see cref="UIElement.IsKeyboardFocused"/> property changes to <c>true</c> on this element or on one of its child elements.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus =>
        Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => {
                                                                                  // This bubbles from descendants like GotFocus.
                                                                                  // Compare e.NewFocus with the control to tell the
                                                                                  // control's own focus from a child's.
                                                                                  void Handler(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                                                                                  _data.GotKeyboardFocus += Handler;
                                                                                  return Disposable.Create(() => _data.GotKeyboardFocus -= Handler);
                                                                              });

    /// <summary>
    /// Occurs when this element has exclusive mouse capture.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture => Observable.Create<System.Windows.Input.MouseEventArgs>(obs => {
                                                                                    // Capture can be taken from code, so this fires
                                                                                    // without any mouse button having been pressed.
                                                                                    void Handler(object sender, System.Windows.Input.MouseEventArgs e) => obs.OnNext(e);
                                                                                    _data.GotMouseCapture += Handler;
                                                                                    return Disposable.Create(() => _data.GotMouseCapture -= Handler);
                                                                                });

    /// <summary>
    /// Occurs when the element has exclusively captured the stylus.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                     // This pairs with LostStylusCapture. A subscriber
                                                                                     // that tracks capture state needs both streams, or
                                                                                     // IsStylusCapturedChanged instead.
                                                                                     void Handler(object sender, System.Windows.Input.StylusEventArgs e) => obs.OnNext(e);
                                                                                     _data.GotStylusCapture += Handler;
                                                                                     return Disposable.Create(() => _data.GotStylusCapture -= Handler);
                                                                                 });

    /// <summary>
    /// Occurs when this element has exclusively captured all input from a touch device.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                                    // This is raised once per touch device. With several
                                                                                    // fingers down, expect several events, told apart by
                                                                                    // e.TouchDevice.
                                                                                    void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                                    _data.GotTouchCapture += Handler;
                                                                                    return Disposable.Create(() => _data.GotTouchCapture -= Handler);
                                                                                });

    /// <summary>
    /// Occurs when the value of the <see cref="UIElement.IsEnabled"/> property changes.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsEnabledChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // The effective IsEnabled also follows the parent,
                                                                                 // so this fires when an ancestor is disabled even
                                                                                 // though the control's own setting did not change.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsEnabledChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsEnabledChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the value of the <see cref="UIElement.IsHitTestVisible"/> property changes on this element.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // While the value is false, the control is skipped
                                                                                 // by hit testing. Its mouse, stylus and touch
                                                                                 // streams then go quiet without completing.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsHitTestVisibleChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsHitTestVisibleChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the <see cref="UIElement.IsKeyboardFocused"/> property changes.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // This fires only for focus on the control itself.
                                                                                 // Focus that moves into a child shows up in
                                                                                 // IsKeyboardFocusWithinChanged instead.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsKeyboardFocusedChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the <see cref="UIElement.IsKeyboardFocusWithin"/> property changes.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // This fires once when keyboard focus enters the
                                                                                 // control's subtree and once when it leaves. It does
                                                                                 // not fire for moves between children inside the
                                                                                 // subtree.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsKeyboardFocusWithinChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the <see cref="UIElement.IsMouseCaptured"/> property changes. The property changes when the element captures or releases
    /// the mouse.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCapturedChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // NewValue is a boxed bool. A capture taken by a
                                                                                 // child does not change this property; see
                                                                                 // IsMouseCaptureWithinChanged.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsMouseCapturedChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsMouseCapturedChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the value of the <see cref="UIElement.IsMouseCaptureWithin"/> property changes. The property changes to or from
    /// <see langword="true"/> when the mouse is captured to this element or any of its descendants.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // This only fires on the transitions into and out of
                                                                                 // the subtree. Capture moving from one child to
                                                                                 // another leaves the value true and raises nothing.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsMouseCaptureWithinChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the value of the <see cref="UIElement.IsMouseDirectlyOver"/> property changes.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // The value is true only while the control itself is
                                                                                 // the topmost hit element. Moving the pointer onto a
                                                                                 // child makes it false even though the pointer is
                                                                                 // still inside the control's bounds.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsMouseDirectlyOverChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the <see cref="UIElement.IsStylusCaptured"/> property changes. The property becomes
    /// <c>true</c> when the element has exclusively captured the stylus and <c>false</c> when the stylus is released for that element.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCapturedChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // NewValue is a boxed bool. Capture taken by a child
                                                                                 // does not change this property.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsStylusCapturedChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsStylusCapturedChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the <see cref="UIElement.IsStylusCaptureWithin"/> property changes.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // Like the mouse counterpart, this fires only on
                                                                                 // transitions into and out of the subtree.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsStylusCaptureWithinChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the <see cref="UIElement.IsStylusDirectlyOver"/> property changes.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // The value turns false when the stylus moves onto a
                                                                                 // child element, even though it is still within the
                                                                                 // control's bounds.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsStylusDirectlyOverChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the value of the <see cref="UIElement.IsVisible"/> property changes on this element.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsVisibleChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // IsVisible also depends on ancestors and on being
                                                                                 // part of a displayed tree. This fires when a parent
                                                                                 // is collapsed or the control is removed from the
                                                                                 // window, not only when its own Visibility changes.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.IsVisibleChanged += Handler;
                                                                                 return Disposable.Create(() => _data.IsVisibleChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when a keyboard key is pressed while the focus is on this element.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> KeyDown => Observable.Create<System.Windows.Input.KeyEventArgs>(obs => {
                                                                         // The handler is attached with +=, so keys that a
                                                                         // focused child marks handled never reach this
                                                                         // stream; PreviewKeyDown sees them first. Setting
                                                                         // e.Handled here stops the key from bubbling further
                                                                         // up.
                                                                         void Handler(object sender, System.Windows.Input.KeyEventArgs e) => obs.OnNext(e);
                                                                         _data.KeyDown += Handler;
                                                                         return Disposable.Create(() => _data.KeyDown -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when a key is released while this element has focus.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> KeyUp => Observable.Create<System.Windows.Input.KeyEventArgs>(obs => {
                                                                       // A KeyUp can arrive here without a matching
                                                                       // KeyDown, for example when focus moved onto the
                                                                       // control while the key was held.
                                                                       void Handler(object sender, System.Windows.Input.KeyEventArgs e) => obs.OnNext(e);
                                                                       _data.KeyUp += Handler;
                                                                       return Disposable.Create(() => _data.KeyUp -= Handler);
                                                                   });

    /// <summary>
    /// Occurs when the layout of UIElement or its content changes.
    /// </summary>
    public IObservable<System.EventArgs> LayoutUpdated => Observable.Create<System.EventArgs>(obs => {
                                                              // This is raised after any layout pass on the
                                                              // dispatcher, not only passes that touch this
                                                              // control, so it can fire very often. An observer
                                                              // that changes size or layout triggers yet another
                                                              // pass. The sender is dropped here anyway.
                                                              void Handler(object sender, System.EventArgs e) => obs.OnNext(e);
                                                              _data.LayoutUpdated += Handler;
                                                              return Disposable.Create(() => _data.LayoutUpdated -= Handler);
                                                          });

    /// <summary>
    /// Occurs when an Object loses logical focus.
    /// </summary>
    public IObservable<System.Windows.RoutedEventArgs> LostFocus => Observable.Create<System.Windows.RoutedEventArgs>(obs => {
                                                                        // This is a bubbling event, so it also fires when a
                                                                        // child loses logical focus. e.OriginalSource names
                                                                        // that child.
                                                                        void Handler(object sender, System.Windows.RoutedEventArgs e) => obs.OnNext(e);
                                                                        _data.LostFocus += Handler;
                                                                        return Disposable.Create(() => _data.LostFocus -= Handler);
                                                                    });

    /// <summary>
    /// Occurs when the <see cref="UIElement.IsKeyboardFocused"/> property changes to <c>false</c> on this element or one of its child elements.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus =>
        Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => {
                                                                                  // e.OldFocus is the element that had focus. When a
                                                                                  // child loses focus to another child of the same
                                                                                  // control, the control still sees this event.
                                                                                  void Handler(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) => obs.OnNext(e);
                                                                                  _data.LostKeyboardFocus += Handler;
                                                                                  return Disposable.Create(() => _data.LostKeyboardFocus -= Handler);
                                                                              });

    /// <summary>
    /// Occurs when this element loses mouse capture.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture => Observable.Create<System.Windows.Input.MouseEventArgs>(obs => {
                                                                                    // Capture is also lost when the window deactivates
                                                                                    // or when another element takes capture. A drag
                                                                                    // built on capture must therefore end here as well
                                                                                    // as on button up.
                                                                                    void Handler(object sender, System.Windows.Input.MouseEventArgs e) => obs.OnNext(e);
                                                                                    _data.LostMouseCapture += Handler;
                                                                                    return Disposable.Create(() => _data.LostMouseCapture -= Handler);
                                                                                });

    /// <summary>
    /// Occurs when the element has lost exclusive capture of the stylus.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                      // This also fires when another element takes stylus
                                                                                      // capture, not only on explicit release.
                                                                                      void Handler(object sender, System.Windows.Input.StylusEventArgs e) => obs.OnNext(e);
                                                                                      _data.LostStylusCapture += Handler;
                                                                                      return Disposable.Create(() => _data.LostStylusCapture -= Handler);
                                                                                  });

    /// <summary>
    /// Occurs when this element loses all touch input capture.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                                     // This is raised per touch device. Capture for one
                                                                                     // finger can end while other fingers are still
                                                                                     // captured.
                                                                                     void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                                     _data.LostTouchCapture += Handler;
                                                                                     return Disposable.Create(() => _data.LostTouchCapture -= Handler);
                                                                                 });

    /// <summary>
    /// Occurs when the manipulation encounters a boundary.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback =>
        Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(obs => {
                                                                                           // Setting e.Handled in a synchronous observer
                                                                                           // suppresses the default window feedback at the
                                                                                           // boundary.
                                                                                           void Handler(object sender,
                                                                                               System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e) =>
                                                                                               obs.OnNext(e);
                                                                                           _data.ManipulationBoundaryFeedback += Handler;
                                                                                           return Disposable.Create(() =>
                                                                                               _data.ManipulationBoundaryFeedback -= Handler);
                                                                                       });

    /// <summary>
    /// Occurs when the input system reports a manipulation as completed, which also terminates the manipulation input.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted =>
        Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>(obs => {
                                                                                   // This is the last event of a manipulation. Since
                                                                                   // these streams never complete, it is the natural
                                                                                   // end signal for TakeUntil on the Delta stream.
                                                                                   void Handler(object sender, System.Windows.Input.ManipulationCompletedEventArgs e) =>
                                                                                       obs.OnNext(e);
                                                                                   _data.ManipulationCompleted += Handler;
                                                                                   return Disposable.Create(() => _data.ManipulationCompleted -= Handler);
                                                                               });

    /// <summary>
    /// Occurs when the input device changes position during a manipulation.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta =>
        Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>(obs => {
                                                                               // This is raised at input rate during a
                                                                               // manipulation. e.Complete() and e.Cancel() take
                                                                               // effect only when called synchronously from the
                                                                               // observer.
                                                                               void Handler(object sender, System.Windows.Input.ManipulationDeltaEventArgs e) =>
                                                                                   obs.OnNext(e);
                                                                               _data.ManipulationDelta += Handler;
                                                                               return Disposable.Create(() => _data.ManipulationDelta -= Handler);
                                                                           });

    /// <summary>
    /// Occurs when the input system reports a
    /// manipulation as inertia begins to affect it.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting =>
        Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>(obs => {
                                                                                         // Deceleration must be set on e.TranslationBehavior,
                                                                                         // e.RotationBehavior or e.ExpansionBehavior inside
                                                                                         // this callback. Values set later do not affect the
                                                                                         // inertia phase.
                                                                                         void Handler(object sender,
                                                                                             System.Windows.Input.ManipulationInertiaStartingEventArgs e) =>
                                                                                             obs.OnNext(e);
                                                                                         _data.ManipulationInertiaStarting += Handler;
                                                                                         return Disposable.Create(() =>
                                                                                             _data.ManipulationInertiaStarting -= Handler);
                                                                                     });

    /// <summary>
    /// Occurs when an input device begins a manipulation on this element.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted =>
        Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>(obs => {
                                                                             // e.ManipulationOrigin is the first contact point.
                                                                             // The Delta events that follow are relative to the
                                                                             // container chosen in ManipulationStarting.
                                                                             void Handler(object sender, System.Windows.Input.ManipulationStartedEventArgs e) =>
                                                                                 obs.OnNext(e);
                                                                             _data.ManipulationStarted += Handler;
                                                                             return Disposable.Create(() => _data.ManipulationStarted -= Handler);
                                                                         });

    /// <summary>
    /// Occurs when the manipulation processor is first created.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting =>
        Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>(obs => {
                                                                              // This is raised only when IsManipulationEnabled is
                                                                              // true on the control. A container set on
                                                                              // e.ManipulationContainer here becomes the
                                                                              // coordinate frame for all later manipulation events
                                                                              // of the same gesture.
                                                                              void Handler(object sender, System.Windows.Input.ManipulationStartingEventArgs e) =>
                                                                                  obs.OnNext(e);
                                                                              _data.ManipulationStarting += Handler;
                                                                              return Disposable.Create(() => _data.ManipulationStarting -= Handler);
                                                                          });

    /// <summary>
    /// Occurs when any mouse button is pressed while the mouse cursor is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                                   // Child controls often mark left-button presses as
                                                                                   // handled, after which this stream sees nothing.
                                                                                   // PreviewMouseDown still sees those presses.
                                                                                   void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                                                                                       obs.OnNext(e);
                                                                                   _data.MouseDown += Handler;
                                                                                   return Disposable.Create(() => _data.MouseDown -= Handler);
                                                                               });

    /// <summary>
    /// Occurs when the mouse pointer enters the bounds of this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> MouseEnter => Observable.Create<System.Windows.Input.MouseEventArgs>(obs => {
                                                                              // This is a direct event: it is raised only for the
                                                                              // control itself and does not bubble. Moving between
                                                                              // children produces no further Enter or Leave here.
                                                                              void Handler(object sender, System.Windows.Input.MouseEventArgs e) => obs.OnNext(e);
                                                                              _data.MouseEnter += Handler;
                                                                              return Disposable.Create(() => _data.MouseEnter -= Handler);
                                                                          });

    /// <summary>
    /// Occurs when the mouse pointer leaves the bounds of this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> MouseLeave => Observable.Create<System.Windows.Input.MouseEventArgs>(obs => {
                                                                              // While another element holds mouse capture, this
                                                                              // may not fire until capture is released, because
                                                                              // input goes to the capturing element.
                                                                              void Handler(object sender, System.Windows.Input.MouseEventArgs e) => obs.OnNext(e);
                                                                              _data.MouseLeave += Handler;
                                                                              return Disposable.Create(() => _data.MouseLeave -= Handler);
                                                                          });

    /// <summary>
    /// Occurs when the left mouse button is pressed while the mouse pointer is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown =>
        Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                         // e.ClickCount is 2 on the second press of a double
                                                                         // click, so a double click yields two events here:
                                                                         // ClickCount 1, then 2.
                                                                         void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e);
                                                                         _data.MouseLeftButtonDown += Handler;
                                                                         return Disposable.Create(() => _data.MouseLeftButtonDown -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when the left mouse button is released while the mouse pointer is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                                           // A release can arrive here without a matching press
                                                                                           // on this stream, when the button went down outside
                                                                                           // the control and the pointer then moved over it.
                                                                                           void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                                                                                               obs.OnNext(e);
                                                                                           _data.MouseLeftButtonUp += Handler;
                                                                                           return Disposable.Create(() => _data.MouseLeftButtonUp -= Handler);
                                                                                       });

    /// <summary>
    /// Occurs when the mouse pointer is moved while over this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> MouseMove => Observable.Create<System.Windows.Input.MouseEventArgs>(obs => {
                                                                             // This fires for every pointer move over the
                                                                             // control, and while the control holds capture even
                                                                             // outside it. The arguments carry no coordinates
                                                                             // themselves, so call e.GetPosition(element) in the
                                                                             // observer.
                                                                             void Handler(object sender, System.Windows.Input.MouseEventArgs e) => obs.OnNext(e);
                                                                             _data.MouseMove += Handler;
                                                                             return Disposable.Create(() => _data.MouseMove -= Handler);
                                                                         });

    /// <summary>
    /// Occurs when the right mouse button is pressed while the mouse pointer is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown =>
        Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                         // If this event goes unhandled, it is followed by
                                                                         // ContextMenuOpening when a context menu is set.
                                                                         void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e);
                                                                         _data.MouseRightButtonDown += Handler;
                                                                         return Disposable.Create(() => _data.MouseRightButtonDown -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when the right mouse button is released while the mouse pointer is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp =>
        Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                         // The release is reported here only if the pointer
                                                                         // is over the control or the control holds capture.
                                                                         void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e);
                                                                         _data.MouseRightButtonUp += Handler;
                                                                         return Disposable.Create(() => _data.MouseRightButtonUp -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when any mouse button is released while the mouse pointer is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                                 // e.ChangedButton tells which button was released.
                                                                                 // Several button streams can fire for one release.
                                                                                 void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                                                                                     obs.OnNext(e);
                                                                                 _data.MouseUp += Handler;
                                                                                 return Disposable.Create(() => _data.MouseUp -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the wheel is rotated while the mouse pointer is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel => Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs => {
                                                                                   // e.Delta is signed. A standard wheel reports 120
                                                                                   // per notch, so two notches away from the user give
                                                                                   // -240. High-resolution devices send smaller steps
                                                                                   // that must be summed.
                                                                                   void Handler(object sender, System.Windows.Input.MouseWheelEventArgs e) =>
                                                                                       obs.OnNext(e);
                                                                                   _data.MouseWheel += Handler;
                                                                                   return Disposable.Create(() => _data.MouseWheel -= Handler);
                                                                               });

    /// <summary>
    /// Occurs when the input system reports an underlying drag event with this element as the drag target.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> PreviewDragEnter => Observable.Create<System.Windows.DragEventArgs>(obs => {
                                                                             // Preview drag events tunnel from the window down to
                                                                             // the target, so this runs before DragEnter. Marking
                                                                             // it handled here suppresses the bubbling DragEnter
                                                                             // for that step.
                                                                             void Handler(object sender, System.Windows.DragEventArgs e) => obs.OnNext(e);
                                                                             _data.PreviewDragEnter += Handler;
                                                                             return Disposable.Create(() => _data.PreviewDragEnter -= Handler);
                                                                         });

    /// <summary>
    /// Occurs when the input system reports an underlying drag event with this element as the drag origin.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> PreviewDragLeave => Observable.Create<System.Windows.DragEventArgs>(obs => {
                                                                             // This runs before DragLeave. Children of the
                                                                             // control also raise it as the drag moves between
                                                                             // them.
                                                                             void Handler(object sender, System.Windows.DragEventArgs e) => obs.OnNext(e);
                                                                             _data.PreviewDragLeave += Handler;
                                                                             return Disposable.Create(() => _data.PreviewDragLeave -= Handler);
                                                                         });

    /// <summary>
    /// Occurs when the input system reports an underlying drag event with this element as the potential drop target.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> PreviewDragOver => Observable.Create<System.Windows.DragEventArgs>(obs => {
                                                                            // This runs before DragOver and at the same high
                                                                            // rate. e.Effects set here is still visible to the
                                                                            // bubbling DragOver handlers.
                                                                            void Handler(object sender, System.Windows.DragEventArgs e) => obs.OnNext(e);
                                                                            _data.PreviewDragOver += Handler;
                                                                            return Disposable.Create(() => _data.PreviewDragOver -= Handler);
                                                                        });

    /// <summary>
    /// Occurs when the input system reports an underlying drop event with this element as the drop target.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> PreviewDrop => Observable.Create<System.Windows.DragEventArgs>(obs => {
                                                                        // This runs before Drop. Marking it handled here
                                                                        // keeps children and the bubbling Drop from
                                                                        // processing the data.
                                                                        void Handler(object sender, System.Windows.DragEventArgs e) => obs.OnNext(e);
                                                                        _data.PreviewDrop += Handler;
                                                                        return Disposable.Create(() => _data.PreviewDrop -= Handler);
                                                                    });

    /// <summary>
    /// Occurs as an ongoing drag-and-drop operation crosses a potential drop target or when the operation is affected by changes to keyboard
    /// or mouse button state. This event occurs before the corresponding <see cref="UIElement.GiveFeedback"/> event.
    /// </summary>
    public IObservable<System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback =>
        Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs => {
                                                                    // This is raised on the drag source. A cursor change
                                                                    // made here must be paired with e.Handled, or the
                                                                    // bubbling GiveFeedback may override it.
                                                                    void Handler(object sender, System.Windows.GiveFeedbackEventArgs e) => obs.OnNext(e);
                                                                    _data.PreviewGiveFeedback += Handler;
                                                                    return Disposable.Create(() => _data.PreviewGiveFeedback -= Handler);
                                                                });

    /// <summary>
    /// Occurs just before the <see cref="UIElement.GotKeyboardFocus"/> event, when the keyboard focus changes on this element.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus =>
        Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => {
                                                                                  // Setting e.Handled here cancels the focus change
                                                                                  // itself, so the control or child does not become
                                                                                  // focused.
                                                                                  void Handler(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) =>
                                                                                      obs.OnNext(e);
                                                                                  _data.PreviewGotKeyboardFocus += Handler;
                                                                                  return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= Handler);
                                                                              });

    /// <summary>
    /// Occurs when a keyboard key is pressed. This event is the first event that occurs when a key is pressed.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown => Observable.Create<System.Windows.Input.KeyEventArgs>(obs => {
                                                                                // This is the only key stream that still sees keys a
                                                                                // focused child handles itself, such as arrow keys
                                                                                // inside a text box. Marking a key handled here
                                                                                // hides it from KeyDown and from the child.
                                                                                void Handler(object sender, System.Windows.Input.KeyEventArgs e) => obs.OnNext(e);
                                                                                _data.PreviewKeyDown += Handler;
                                                                                return Disposable.Create(() => _data.PreviewKeyDown -= Handler);
                                                                            });

    /// <summary>
    /// Occurs when a key is released. This event is the final event that occurs for a key.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp => Observable.Create<System.Windows.Input.KeyEventArgs>(obs => {
                                                                              // Like KeyUp, this can arrive without a preceding
                                                                              // PreviewKeyDown if focus moved in while the key was
                                                                              // held.
                                                                              void Handler(object sender, System.Windows.Input.KeyEventArgs e) => obs.OnNext(e);
                                                                              _data.PreviewKeyUp += Handler;
                                                                              return Disposable.Create(() => _data.PreviewKeyUp -= Handler);
                                                                          });

    /// <summary>
    /// Occurs just before the <see cref="UIElement.LostKeyboardFocus"/> event, when the keyboard focus leaves this element.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus =>
        Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => {
                                                                                  // Setting e.Handled here keeps keyboard focus where
                                                                                  // it is, so LostKeyboardFocus does not follow.
                                                                                  void Handler(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) =>
                                                                                      obs.OnNext(e);
                                                                                  _data.PreviewLostKeyboardFocus += Handler;
                                                                                  return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= Handler);
                                                                              });

    /// <summary>
    /// Occurs when any mouse button is pressed on this element before the <see cref="UIElement.MouseDown"/> event occurs.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                                          // This tunnels before MouseDown and still sees
                                                                                          // presses that children later mark handled. Marking
                                                                                          // it handled here stops the press from reaching the
                                                                                          // children.
                                                                                          void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                                                                                              obs.OnNext(e);
                                                                                          _data.PreviewMouseDown += Handler;
                                                                                          return Disposable.Create(() => _data.PreviewMouseDown -= Handler);
                                                                                      });

    /// <summary>
    /// Occurs when the left mouse button is pressed on this element before the <see cref="UIElement.MouseLeftButtonDown"/> event occurs.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown =>
        Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                         // This is raised before the child under the pointer
                                                                         // gets the press. e.ClickCount reaches 2 on the
                                                                         // second press of a double click.
                                                                         void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e);
                                                                         _data.PreviewMouseLeftButtonDown += Handler;
                                                                         return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when the left mouse button is released over this element before the <see cref="UIElement.MouseLeftButtonUp"/> event occurs.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp =>
        Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                         // This sees left releases even when a child handles
                                                                         // the bubbling MouseLeftButtonUp.
                                                                         void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e);
                                                                         _data.PreviewMouseLeftButtonUp += Handler;
                                                                         return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when the mouse pointer moves over this element before the <see cref="UIElement.MouseMove"/> event occurs.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove => Observable.Create<System.Windows.Input.MouseEventArgs>(obs => {
                                                                                    // This runs at pointer rate before MouseMove.
                                                                                    // Marking it handled stops MouseMove for children
                                                                                    // too.
                                                                                    void Handler(object sender, System.Windows.Input.MouseEventArgs e) => obs.OnNext(e);
                                                                                    _data.PreviewMouseMove += Handler;
                                                                                    return Disposable.Create(() => _data.PreviewMouseMove -= Handler);
                                                                                });

    /// <summary>
    /// Occurs when the right mouse button is pressed on this element before the <see cref="UIElement.MouseRightButtonDown"/> event occurs.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown =>
        Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                         // Marking this handled also prevents the context
                                                                         // menu that would follow an unhandled right click.
                                                                         void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e);
                                                                         _data.PreviewMouseRightButtonDown += Handler;
                                                                         return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when the right mouse button is released over this element before the <see cref="UIElement.MouseRightButtonUp"/> event occurs.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp =>
        Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                         // This sees right releases that children would
                                                                         // otherwise swallow.
                                                                         void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e);
                                                                         _data.PreviewMouseRightButtonUp += Handler;
                                                                         return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when any mouse button is released over this element before the <see cref="UIElement.MouseUp"/> event occurs.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                                        // e.ChangedButton tells which button was released.
                                                                                        void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                                                                                            obs.OnNext(e);
                                                                                        _data.PreviewMouseUp += Handler;
                                                                                        return Disposable.Create(() => _data.PreviewMouseUp -= Handler);
                                                                                    });

    /// <summary>
    /// Occurs when the mouse wheel is rotated while the mouse pointer is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel => Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs => {
                                                                                          // Scrolling children such as a ScrollViewer handle
                                                                                          // the bubbling MouseWheel. This preview stream is
                                                                                          // where the wheel can still be seen or taken before
                                                                                          // them.
                                                                                          void Handler(object sender, System.Windows.Input.MouseWheelEventArgs e) =>
                                                                                              obs.OnNext(e);
                                                                                          _data.PreviewMouseWheel += Handler;
                                                                                          return Disposable.Create(() => _data.PreviewMouseWheel -= Handler);
                                                                                      });

    /// <summary>
    /// Occurs when there is a change in the keyboard or mouse button state during a drag-and-drop operation.
    /// </summary>
    public IObservable<System.Windows.QueryContinueDragEventArgs> PreviewQueryContinueDrag =>
        Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs => {
                                                                         // This is raised on the drag source when key or
                                                                         // button state changes. Setting e.Action to
                                                                         // Continue, Drop or Cancel decides the drag only if
                                                                         // done synchronously in the observer.
                                                                         void Handler(object sender, System.Windows.QueryContinueDragEventArgs e) => obs.OnNext(e);
                                                                         _data.PreviewQueryContinueDrag += Handler;
                                                                         return Disposable.Create(() => _data.PreviewQueryContinueDrag -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when a stylus button is pressed.
    /// </summary>
    public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown =>
        Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => {
                                                                          // StylusButtonEventArgs tells which stylus button
                                                                          // was pressed. Stylus input is also promoted to
                                                                          // mouse events, so the same press can appear in the
                                                                          // mouse streams.
                                                                          void Handler(object sender, System.Windows.Input.StylusButtonEventArgs e) => obs.OnNext(e);
                                                                          _data.PreviewStylusButtonDown += Handler;
                                                                          return Disposable.Create(() => _data.PreviewStylusButtonDown -= Handler);
                                                                      });

    /// <summary>
    /// Occurs when a stylus button is released while the stylus is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp =>
        Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => {
                                                                          // This tunnels before StylusButtonUp and sees
                                                                          // releases that children later handle.
                                                                          void Handler(object sender, System.Windows.Input.StylusButtonEventArgs e) => obs.OnNext(e);
                                                                          _data.PreviewStylusButtonUp += Handler;
                                                                          return Disposable.Create(() => _data.PreviewStylusButtonUp -= Handler);
                                                                      });

    /// <summary>
    /// Occurs when the stylus is pressed while it is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown => Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs => {
                                                                                          // e.TapCount distinguishes single from double taps,
                                                                                          // much like ClickCount for the mouse.
                                                                                          void Handler(object sender, System.Windows.Input.StylusDownEventArgs e) =>
                                                                                              obs.OnNext(e);
                                                                                          _data.PreviewStylusDown += Handler;
                                                                                          return Disposable.Create(() => _data.PreviewStylusDown -= Handler);
                                                                                      });

    /// <summary>
    /// Occurs when the stylus moves over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                           // This is raised only while the stylus hovers
                                                                                           // without touching the surface; moves with contact
                                                                                           // come through PreviewStylusMove.
                                                                                           void Handler(object sender, System.Windows.Input.StylusEventArgs e) =>
                                                                                               obs.OnNext(e);
                                                                                           _data.PreviewStylusInAirMove += Handler;
                                                                                           return Disposable.Create(() => _data.PreviewStylusInAirMove -= Handler);
                                                                                       });

    /// <summary>
    /// Occurs when the tablet stylus is brought into range (within detection range) above the tablet (but has not yet made contact with the
    /// surface of the tablet) over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                         // This is raised before contact. A StylusDown may
                                                                                         // follow, or StylusOutOfRange if the pen leaves
                                                                                         // without touching.
                                                                                         void Handler(object sender, System.Windows.Input.StylusEventArgs e) =>
                                                                                             obs.OnNext(e);
                                                                                         _data.PreviewStylusInRange += Handler;
                                                                                         return Disposable.Create(() => _data.PreviewStylusInRange -= Handler);
                                                                                     });

    /// <summary>
    /// Occurs when the stylus moves while over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                      // This is raised at input rate while the stylus is
                                                                                      // in contact.
                                                                                      void Handler(object sender, System.Windows.Input.StylusEventArgs e) =>
                                                                                          obs.OnNext(e);
                                                                                      _data.PreviewStylusMove += Handler;
                                                                                      return Disposable.Create(() => _data.PreviewStylusMove -= Handler);
                                                                                  });

    /// <summary>
    /// Occurs when the tablet stylus is brought out of range or lifted from the tablet surface but is within range of tablet movement detection, above this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange =>
        Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                    // This closes the in-range phase started by
                                                                    // PreviewStylusInRange.
                                                                    void Handler(object sender, System.Windows.Input.StylusEventArgs e) => obs.OnNext(e);
                                                                    _data.PreviewStylusOutOfRange += Handler;
                                                                    return Disposable.Create(() => _data.PreviewStylusOutOfRange -= Handler);
                                                                });

    /// <summary>
    /// Occurs when the stylus performs a system gesture while over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture =>
        Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs => {
                                                                                 // e.SystemGesture names the gesture, such as a tap
                                                                                 // or a hold. Some gestures are also promoted to
                                                                                 // mouse clicks.
                                                                                 void Handler(object sender, System.Windows.Input.StylusSystemGestureEventArgs e) =>
                                                                                     obs.OnNext(e);
                                                                                 _data.PreviewStylusSystemGesture += Handler;
                                                                                 return Disposable.Create(() => _data.PreviewStylusSystemGesture -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the stylus is released while over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                    // This ends the contact started by
                                                                                    // PreviewStylusDown. A promoted mouse button up may
                                                                                    // follow.
                                                                                    void Handler(object sender, System.Windows.Input.StylusEventArgs e) => obs.OnNext(e);
                                                                                    _data.PreviewStylusUp += Handler;
                                                                                    return Disposable.Create(() => _data.PreviewStylusUp -= Handler);
                                                                                });

    /// <summary>
    /// Occurs when this element composes text in a device- and language-independent manner.
    /// </summary>
    public IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput =>
        Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs => {
                                                                             // This carries composed text in e.Text, not keys. It
                                                                             // can arrive after the KeyDown for the same
                                                                             // keystroke and can hold more than one character,
                                                                             // for example from an input method.
                                                                             void Handler(object sender, System.Windows.Input.TextCompositionEventArgs e) =>
                                                                                 obs.OnNext(e);
                                                                             _data.PreviewTextInput += Handler;
                                                                             return Disposable.Create(() => _data.PreviewTextInput -= Handler);
                                                                         });

    /// <summary>
    /// Occurs when a finger touches the screen while the finger is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                                    // A touch left unhandled is promoted to mouse
                                                                                    // events, so one touch can show up in both the touch
                                                                                    // and the mouse streams. Handling it here stops the
                                                                                    // mouse promotion.
                                                                                    void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                                    _data.PreviewTouchDown += Handler;
                                                                                    return Disposable.Create(() => _data.PreviewTouchDown -= Handler);
                                                                                });

    /// <summary>
    /// Occurs when a finger moves across the screen.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                                    // This is raised per touch device at input rate.
                                                                                    // With two fingers down, moves of both interleave in
                                                                                    // one stream.
                                                                                    void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                                    _data.PreviewTouchMove += Handler;
                                                                                    return Disposable.Create(() => _data.PreviewTouchMove -= Handler);
                                                                                });

    /// <summary>
    /// Occurs when a finger is lifted from this element.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                                  // This ends the contact for one touch device. Others
                                                                                  // may still be down.
                                                                                  void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                                  _data.PreviewTouchUp += Handler;
                                                                                  return Disposable.Create(() => _data.PreviewTouchUp -= Handler);
                                                                              });

    /// <summary>
    /// Occurs during a drag-and-drop operation.
    /// </summary>
    public IObservable<System.Windows.QueryContinueDragEventArgs> QueryContinueDrag => Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs => {
                                                                                           // The source-side counterpart of
                                                                                           // PreviewQueryContinueDrag. e.Action decides the
                                                                                           // drag only from a synchronous observer.
                                                                                           void Handler(object sender, System.Windows.QueryContinueDragEventArgs e) =>
                                                                                               obs.OnNext(e);
                                                                                           _data.QueryContinueDrag += Handler;
                                                                                           return Disposable.Create(() => _data.QueryContinueDrag -= Handler);
                                                                                       });

    /// <summary>
    /// Occurs when the this element gets a query for a type of mouse cursor appearance to display.
    /// </summary>
    public IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor => Observable.Create<System.Windows.Input.QueryCursorEventArgs>(obs => {
                                                                                     // This is raised on mouse moves. Setting e.Cursor
                                                                                     // takes effect only together with e.Handled, set
                                                                                     // synchronously, or an ancestor may replace the
                                                                                     // cursor.
                                                                                     void Handler(object sender, System.Windows.Input.QueryCursorEventArgs e) =>
                                                                                         obs.OnNext(e);
                                                                                     _data.QueryCursor += Handler;
                                                                                     return Disposable.Create(() => _data.QueryCursor -= Handler);
                                                                                 });

    /// <summary>
    /// Occurs when a stylus button is pressed.
    /// </summary>
    public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown => Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => {
                                                                                           // Children that handle the press keep it from
                                                                                           // reaching this stream; PreviewStylusButtonDown
                                                                                           // still sees it.
                                                                                           void Handler(object sender, System.Windows.Input.StylusButtonEventArgs e) =>
                                                                                               obs.OnNext(e);
                                                                                           _data.StylusButtonDown += Handler;
                                                                                           return Disposable.Create(() => _data.StylusButtonDown -= Handler);
                                                                                       });

    /// <summary>
    /// Occurs when a stylus button is released while the stylus is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp => Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => {
                                                                                         // This pairs with StylusButtonDown but can arrive
                                                                                         // alone if the button was pressed outside the
                                                                                         // control.
                                                                                         void Handler(object sender, System.Windows.Input.StylusButtonEventArgs e) =>
                                                                                             obs.OnNext(e);
                                                                                         _data.StylusButtonUp += Handler;
                                                                                         return Disposable.Create(() => _data.StylusButtonUp -= Handler);
                                                                                     });

    /// <summary>
    /// Occurs when the stylus is pressed while it is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown => Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs => {
                                                                                    // e.TapCount is 2 on the second tap of a double tap.
                                                                                    void Handler(object sender, System.Windows.Input.StylusDownEventArgs e) =>
                                                                                        obs.OnNext(e);
                                                                                    _data.StylusDown += Handler;
                                                                                    return Disposable.Create(() => _data.StylusDown -= Handler);
                                                                                });

    /// <summary>
    /// Occurs when the stylus moves from outside this element to within the bounds of this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusEnter => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                // This is a direct event like MouseEnter and does
                                                                                // not fire for moves between children.
                                                                                void Handler(object sender, System.Windows.Input.StylusEventArgs e) => obs.OnNext(e);
                                                                                _data.StylusEnter += Handler;
                                                                                return Disposable.Create(() => _data.StylusEnter -= Handler);
                                                                            });

    /// <summary>
    /// Occurs when the stylus moves over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                     // Hover moves only; moves in contact arrive through
                                                                                     // StylusMove.
                                                                                     void Handler(object sender, System.Windows.Input.StylusEventArgs e) =>
                                                                                         obs.OnNext(e);
                                                                                     _data.StylusInAirMove += Handler;
                                                                                     return Disposable.Create(() => _data.StylusInAirMove -= Handler);
                                                                                 });

    /// <summary>
    /// Occurs when the tablet stylus is brought into range (within detection range) above the tablet (without making contact with the
    /// surface of the tablet), and the pen is over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusInRange => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                   // This fires before any contact, and may never be
                                                                                   // followed by StylusDown.
                                                                                   void Handler(object sender, System.Windows.Input.StylusEventArgs e) =>
                                                                                       obs.OnNext(e);
                                                                                   _data.StylusInRange += Handler;
                                                                                   return Disposable.Create(() => _data.StylusInRange -= Handler);
                                                                               });

    /// <summary>
    /// Occurs when the stylus moves from inside to outside the bounds of this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusLeave => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                // This is a direct event and does not fire for moves
                                                                                // between children.
                                                                                void Handler(object sender, System.Windows.Input.StylusEventArgs e) => obs.OnNext(e);
                                                                                _data.StylusLeave += Handler;
                                                                                return Disposable.Create(() => _data.StylusLeave -= Handler);
                                                                            });

    /// <summary>
    /// Occurs when the stylus moves while over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusMove => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                // This is raised at input rate while the stylus
                                                                                // touches the surface over the control.
                                                                                void Handler(object sender, System.Windows.Input.StylusEventArgs e) => obs.OnNext(e);
                                                                                _data.StylusMove += Handler;
                                                                                return Disposable.Create(() => _data.StylusMove -= Handler);
                                                                            });

    /// <summary>
    /// Occurs when the tablet stylus is brought out of range or lifted from tablet surface but remains within range of tablet movement
    /// detection, above this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                                     // This ends the in-range phase. No StylusUp comes
                                                                                     // after it if the pen never touched.
                                                                                     void Handler(object sender, System.Windows.Input.StylusEventArgs e) =>
                                                                                         obs.OnNext(e);
                                                                                     _data.StylusOutOfRange += Handler;
                                                                                     return Disposable.Create(() => _data.StylusOutOfRange -= Handler);
                                                                                 });

    /// <summary>
    /// Occurs when the stylus that made contact with the tablet surface, performs a system gesture while over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture =>
        Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs => {
                                                                                 // A gesture can be promoted to mouse input. Handling
                                                                                 // it here does not always stop the promoted mouse
                                                                                 // events.
                                                                                 void Handler(object sender, System.Windows.Input.StylusSystemGestureEventArgs e) =>
                                                                                     obs.OnNext(e);
                                                                                 _data.StylusSystemGesture += Handler;
                                                                                 return Disposable.Create(() => _data.StylusSystemGesture -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when the stylus is released while over this element.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusUp => Observable.Create<System.Windows.Input.StylusEventArgs>(obs => {
                                                                             // A promoted mouse button up may follow on the mouse
                                                                             // streams.
                                                                             void Handler(object sender, System.Windows.Input.StylusEventArgs e) => obs.OnNext(e);
                                                                             _data.StylusUp += Handler;
                                                                             return Disposable.Create(() => _data.StylusUp -= Handler);
                                                                         });

    /// <summary>
    /// Occurs when this element composes text in a device- and language-independent manner.
    /// </summary>
    public IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput => Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs => {
                                                                                       // Text boxes inside the control usually handle this
                                                                                       // before it bubbles, so text typed into them rarely
                                                                                       // reaches this stream. PreviewTextInput still sees
                                                                                       // it.
                                                                                       void Handler(object sender, System.Windows.Input.TextCompositionEventArgs e) =>
                                                                                           obs.OnNext(e);
                                                                                       _data.TextInput += Handler;
                                                                                       return Disposable.Create(() => _data.TextInput -= Handler);
                                                                                   });

    /// <summary>
    /// Occurs when a finger touches this element.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchDown => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                             // This also fires for touches on children that leave
                                                                             // it unhandled. If it goes unhandled here, mouse
                                                                             // events are promoted from the same touch.
                                                                             void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                             _data.TouchDown += Handler;
                                                                             return Disposable.Create(() => _data.TouchDown -= Handler);
                                                                         });

    /// <summary>
    /// Occurs when a touch moves from outside to inside the bounds of this element.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchEnter => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                              // This is raised per touch device, so two fingers
                                                                              // entering raise two events.
                                                                              void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                              _data.TouchEnter += Handler;
                                                                              return Disposable.Create(() => _data.TouchEnter -= Handler);
                                                                          });

    /// <summary>
    /// Occurs when a touch moves from inside to outside the bounds of this element.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchLeave => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                              // This is raised per touch device; the others may
                                                                              // still be inside the bounds.
                                                                              void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                              _data.TouchLeave += Handler;
                                                                              return Disposable.Create(() => _data.TouchLeave -= Handler);
                                                                          });

    /// <summary>
    /// Occurs when a finger moves while it is touching this element.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchMove => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                             // Moves of several fingers interleave in one stream;
                                                                             // e.TouchDevice tells them apart.
                                                                             void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                             _data.TouchMove += Handler;
                                                                             return Disposable.Create(() => _data.TouchMove -= Handler);
                                                                         });

    /// <summary>
    /// Occurs when a finger is lifted off this element.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchUp => Observable.Create<System.Windows.Input.TouchEventArgs>(obs => {
                                                                           // This ends one finger's contact and may be followed
                                                                           // by LostTouchCapture for that device.
                                                                           void Handler(object sender, System.Windows.Input.TouchEventArgs e) => obs.OnNext(e);
                                                                           _data.TouchUp += Handler;
                                                                           return Disposable.Create(() => _data.TouchUp -= Handler);
                                                                       });

    /// <summary>
    /// Occurs just before any context menu on this element is closed.
    /// </summary>
    public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing =>
        Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs => {
                                                                            // This bubbles from children that have their own
                                                                            // context menus, so it is not limited to the
                                                                            // control's own menu.
                                                                            void Handler(object sender, System.Windows.Controls.ContextMenuEventArgs e) =>
                                                                                obs.OnNext(e);
                                                                            _data.ContextMenuClosing += Handler;
                                                                            return Disposable.Create(() => _data.ContextMenuClosing -= Handler);
                                                                        });

    /// <summary>
    /// Occurs when any context menu on this element is opened.
    /// </summary>
    public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening =>
        Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs => {
                                                                            // Setting e.Handled synchronously keeps the menu
                                                                            // from opening. This also fires for menus of
                                                                            // children unless they handle it first.
                                                                            void Handler(object sender, System.Windows.Controls.ContextMenuEventArgs e) =>
                                                                                obs.OnNext(e);
                                                                            _data.ContextMenuOpening += Handler;
                                                                            return Disposable.Create(() => _data.ContextMenuOpening -= Handler);
                                                                        });

    /// <summary>
    /// Occurs when the value of the <see cref="FrameworkElement.DataContext"/> property changes.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> DataContextChanged =>
        Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => {
                                                                                 // DataContext is inherited, so this fires when an
                                                                                 // ancestor's DataContext changes too. NewValue may
                                                                                 // be null while the control is detached from its
                                                                                 // parent.
                                                                                 void Handler(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e);
                                                                                 _data.DataContextChanged += Handler;
                                                                                 return Disposable.Create(() => _data.DataContextChanged -= Handler);
                                                                             });

    /// <summary>
    /// Occurs when this object is initialized.
    /// </summary>
    public IObservable<System.EventArgs> Initialized => Observable.Create<System.EventArgs>(obs => {
                                                            // This is raised once in the control's life, often
                                                            // before anyone can subscribe. Nothing is replayed,
                                                            // so a late subscriber never sees it; check
                                                            // IsInitialized first.
                                                            void Handler(object sender, System.EventArgs e) => obs.OnNext(e);
                                                            _data.Initialized += Handler;
                                                            return Disposable.Create(() => _data.Initialized -= Handler);
                                                        });

    /// <summary>
    /// Occurs when the element is laid out, rendered, and ready for interaction.
    /// </summary>
    public IObservable<System.Windows.RoutedEventArgs> Loaded => Observable.Create<System.Windows.RoutedEventArgs>(obs => {
                                                                      // This can fire more than once, for example when the
                                                                      // control is removed and added again. Nothing is
                                                                      // replayed, so a subscription made after loading
                                                                      // waits for the next Loaded. Use Take(1) or a guard
                                                                      // for one-time setup.
                                                                      void Handler(object sender, System.Windows.RoutedEventArgs e) => obs.OnNext(e);
                                                                      _data.Loaded += Handler;
                                                                      return Disposable.Create(() => _data.Loaded -= Handler);
                                                                  });

    /// <summary>
    /// Occurs when this element calls <see cref="FrameworkElement.BringIntoView()"/>.
    /// </summary>
    public IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView =>
        Observable.Create<System.Windows.RequestBringIntoViewEventArgs>(obs => {
                                                                            // This bubbles from children that call
                                                                            // BringIntoView. Marking it handled stops ancestor
                                                                            // scroll viewers from scrolling to them.
                                                                            void Handler(object sender, System.Windows.RequestBringIntoViewEventArgs e) =>
                                                                                obs.OnNext(e);
                                                                            _data.RequestBringIntoView += Handler;
                                                                            return Disposable.Create(() => _data.RequestBringIntoView -= Handler);
                                                                        });

    /// <summary>
    /// Occurs when either the <see cref="FrameworkElement.ActualHeight"/> or <see cref="FrameworkElement.ActualWidth"/> properties change
    /// value on this element.
    /// </summary>
    public IObservable<System.Windows.SizeChangedEventArgs> SizeChanged => Observable.Create<System.Windows.SizeChangedEventArgs>(obs => {
                                                                               // e.PreviousSize is 0 by 0 on the first layout, so a
                                                                               // change from 0 by 0 to 800 by 600 is the initial
                                                                               // size, not a resize. e.WidthChanged and
                                                                               // e.HeightChanged tell which side moved.
                                                                               void Handler(object sender, System.Windows.SizeChangedEventArgs e) =>
                                                                                   obs.OnNext(e);
                                                                               _data.SizeChanged += Handler;
                                                                               return Disposable.Create(() => _data.SizeChanged -= Handler);
                                                                           });

    /// <summary>
    /// Occurs when a change is made from the binding target to the binding source.
    /// </summary>
    public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated =>
        Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs => {
                                                                         // This is raised only for bindings with
                                                                         // NotifyOnSourceUpdated set to true. It bubbles from
                                                                         // bindings on child elements.
                                                                         void Handler(object sender, System.Windows.Data.DataTransferEventArgs e) => obs.OnNext(e);
                                                                         _data.SourceUpdated += Handler;
                                                                         return Disposable.Create(() => _data.SourceUpdated -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when a change is made from the source to the target.
    /// </summary>
    public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated =>
        Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs => {
                                                                         // This is raised only for bindings with
                                                                         // NotifyOnTargetUpdated set to true, and bubbles
                                                                         // from children as well.
                                                                         void Handler(object sender, System.Windows.Data.DataTransferEventArgs e) => obs.OnNext(e);
                                                                         _data.TargetUpdated += Handler;
                                                                         return Disposable.Create(() => _data.TargetUpdated -= Handler);
                                                                     });

    /// <summary>
    /// Occurs when any tooltip for this object closes.
    /// </summary>
    public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipClosing => Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs => {
                                                                                       // This bubbles from children that carry their own
                                                                                       // tooltips.
                                                                                       void Handler(object sender, System.Windows.Controls.ToolTipEventArgs e) =>
                                                                                           obs.OnNext(e);
                                                                                       _data.ToolTipClosing += Handler;
                                                                                       return Disposable.Create(() => _data.ToolTipClosing -= Handler);
                                                                                   });

    /// <summary>
    /// Occurs when any tooltip for this object opens.
    /// </summary>
    public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipOpening => Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs => {
                                                                                       // Setting e.Handled synchronously keeps the tooltip
                                                                                       // from opening.
                                                                                       void Handler(object sender, System.Windows.Controls.ToolTipEventArgs e) =>
                                                                                           obs.OnNext(e);
                                                                                       _data.ToolTipOpening += Handler;
                                                                                       return Disposable.Create(() => _data.ToolTipOpening -= Handler);
                                                                                   });

    /// <summary>
    /// Occurs when this object is no longer connected to the main object tree.
    /// </summary>
    public IObservable<System.Windows.RoutedEventArgs> Unloaded => Observable.Create<System.Windows.RoutedEventArgs>(obs => {
                                                                       // Unloaded is not a final disposal, because the
                                                                       // control can load again. Disposing subscriptions
                                                                       // here means they are gone after a later Loaded. It
                                                                       // is also not raised when the application shuts
                                                                       // down.
                                                                       void Handler(object sender, System.Windows.RoutedEventArgs e) => obs.OnNext(e);
                                                                       _data.Unloaded += Handler;
                                                                       return Disposable.Create(() => _data.Unloaded -= Handler);
                                                                   });

    /// <summary>
    /// Occurs when any mouse button is double clicked over the control.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick => Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                                          // This follows the second press of a double click,
                                                                                          // after that press already went through the
                                                                                          // MouseDown streams. Handling it does not undo those
                                                                                          // earlier events. e.ChangedButton tells which button
                                                                                          // was used.
                                                                                          void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                                                                                              obs.OnNext(e);
                                                                                          _data.MouseDoubleClick += Handler;
                                                                                          return Disposable.Create(() => _data.MouseDoubleClick -= Handler);
                                                                                      });

    /// <summary>
    /// Occurs when any mouse button is double clicked on the control, before <see cref="MouseDoubleClick"/>.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick =>
        Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => {
                                                                         // This runs before MouseDoubleClick for the same
                                                                         // double click. Marking it handled hides the
                                                                         // bubbling double click from children and from that
                                                                         // stream.
                                                                         void Handler(object sender, System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e);
                                                                         _data.PreviewMouseDoubleClick += Handler;
                                                                         return Disposable.Create(() => _data.PreviewMouseDoubleClick -= Handler);
                                                                     });
}
