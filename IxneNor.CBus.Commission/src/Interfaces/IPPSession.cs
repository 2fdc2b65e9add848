/*
 * A parameter session that pairs a session name with a lock name and is released through
 * DisposeAsync, typically by await using.
 */
namespace IxneNor.CBus.Commission.Interfaces
{
    public interface IPPSession : IAsyncDisposable
    {
        public string SessionName { get; }
        public string LockName { get; }
    }
}
