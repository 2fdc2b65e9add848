using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;

namespace ReactiveMarbles.ObservableEvents
{
    /// <summary>
    /// The Events() entry points to the Rx*Events wrappers: each returns the events of the given
    /// object as observables. Other files may add overloads for other types (partial class).
    /// </summary>
    internal static partial class ObservableGeneratedExtensions
    {
        public static RxCommandConnectionEvents Events(this CommandConnection item) => new(item);

        public static RxEventInterfaceConnectionEvents Events(this EventInterfaceConnection item) => new(item);

        public static RxICGateServiceEvents Events(this ICGateService item) => new(item);
    }
}
