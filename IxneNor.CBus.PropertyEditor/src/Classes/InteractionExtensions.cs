using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace IxneNor.CBus.PropertyEditor
{
    public static class InteractionExtensions
    {
        /// <summary>
        /// Awaits the reply of an interaction: the first value its handler gives back.
        /// </summary>
        public static Task<TOutput> ToAsyncReply<TOutput>(this IObservable<TOutput> interactionReply) => interactionReply.FirstAsync().ToTask();
    }
}
