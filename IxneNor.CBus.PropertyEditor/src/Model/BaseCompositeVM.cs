using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace IxneNor.CBus.PropertyEditor.Model;
public abstract class BaseCompositeVM : ReactiveObject, IActivatableViewModel, IDisposable
{
 /// <summary>
 /// Simple collection (or rather, "set") of IDisposable objects that will each be disposed when this object is disposed.
 /// </summary>
 protected readonly CompositeDisposable _modelDisposable;
 /// <summary>
 /// Logger for the class. As a nod to AOP logic behaviours, this exists purely because UnitTesting doesn't like the
 /// static loggers that only exist in ReactiveObject itself.. and that we don't want every class in our tree to inherit from
 /// ReactiveObject. This way we don't scatter "_log" declarations right up the hierarchy..
 /// </summary>
 private Logger _logger;
 /// <summary>
 /// This becomes "true" when the Dispose() method is called, and never returns to False.
 /// </summary>
 private bool _disposedValue;
 /// <summary>
 /// A list of columns from the cache that should trigger "IsModified" to be set.
 /// Each child class will be expected to add elements from their own cache, using the ID that cache
 /// for which property is going to be added/updated..
 /// </summary>
 protected readonly SourceCache<string, string> _trackedCache;
 /// <summary>
 /// An IObservable"Unit" that produces one event for every time one of the properties in the _trackedCache changes its value, as long as one or more
 /// subscribers exist.
 /// This is *also* protected, because all access out of classes deriving from us, should be via IPropertyEditorObject.BindIsModifiedTo(...),
 /// since any method needs to add onto the _modelDisposable CompositeDisposable, otherwise bad stuff might happen (memory leaks).
 /// NB: The convoluted typing here is to stop Intellisense prompting for a value in a Subscribe( ) method call,
 /// when you ask for it. instead, you get a lambda that *doesn't* expect a variable...
 /// </summary>
 protected readonly IObservable<Unit> _maybeModified;

 // In accordance with ReactiveUI...
 public ViewModelActivator Activator { get; } = new ViewModelActivator();

 protected BaseCompositeVM() {
  Log.Trace("Entered BaseCompositeVM");
  _modelDisposable = new();
  _trackedCache = new SourceCache<string, string>(x => x);

  // Publish().RefCount() shares one upstream subscription among all subscribers and drops it when
  // the last one leaves.
  _maybeModified = _trackedCache.Connect()
   .ToCollection()
   .Select(x => x
    .ToArray())
   .SelectMany(trackedProps => this.WhenAnyPropertyChanged(trackedProps)
    .Select(_ => Unit.Default))
   .Publish()
   .RefCount();

  // ViewActivated runs on each view activation, with a disposable that is cleared on deactivation.
  this.WhenActivated(ViewActivated);
  Log.Trace("Exited BaseCompositeVM");
 }

 protected virtual void ViewActivated(CompositeDisposable viewDisposable) => Log.Trace("Entered ViewActivated");

 /// <summary>
 /// Names are their own keys, so tracking the same name twice keeps a single entry.
 /// </summary>
 protected void TrackProperties(params string[] propertiesToTrack) {
  Log.Trace("Entered TrackProperties");
  _trackedCache.AddOrUpdate(propertiesToTrack);
 }

 public IDisposable BindIsModifiedTo(IPropertyEditorObject editorObject) {
  Log.Trace("Entered BindIsModifiedTo");
  // Throttle turns a burst of changes into one flag set: five edits within 50 ms set IsModified
  // once, 50 ms after the last. IsInitialising is checked when the throttled value fires, not when
  // the change happened. _modelDisposable also holds the subscription, so it ends on Dispose even
  // if the returned handle is dropped.
  return MaybeModified
   .Throttle(TimeSpan.FromMilliseconds(50))
   .Where(_ => editorObject.IsInitialising == false) //IsInitialising, not IsInitialised ("Std_Init" method runs when IsInitialising is true)
   .Subscribe(x => editorObject.IsModified = true)
   .DisposeWith(_modelDisposable);
 }

 public IObservable<Unit> MaybeModified { get => _maybeModified; }
 /// <summary>
 /// The logger is created on first use. Dispose clears it, so a later call creates a new one.
 /// </summary>
 public Logger Log { get => _logger ?? (_logger = GetClassLogger()); }
 /// <summary>
 /// Virtual so that tests or derived classes can supply their own logger.
 /// </summary>
 public virtual Logger GetClassLogger() => LogManager.GetCurrentClassLogger();

 /// <summary>
 /// The body runs only once, and later calls do nothing. Activator is disposed first, so
 /// view-activation cleanup runs before model subscriptions and the tracked cache go away.
 /// </summary>
 protected virtual void Dispose(bool disposing) {
  if (!_disposedValue) {
   if (disposing) {
    // Directly add children that are not added to _modelDisposable!
    Log.Trace("Entered Dispose");
    Activator.Dispose();
    _modelDisposable.Dispose();
    _trackedCache.Dispose();
    _logger = null!;

   }
   _disposedValue = true;
  }
 }

 // ' Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
 void IDisposable.Dispose() {
  Dispose(disposing: true);
  GC.SuppressFinalize(this);
 }
}
