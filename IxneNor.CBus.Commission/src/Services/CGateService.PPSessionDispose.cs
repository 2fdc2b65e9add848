/*
 * Ends a PP session when the session object is disposed. It sends the end command and then the
 * unlock, and it releases the shared database semaphore even if either send throws.
 */
using System.Threading.Tasks;
using IxneNor.CBus.Commission.Interfaces;

namespace IxneNor.CBus.Commission.Services
{
	public partial class CGateService : IxneNor.CBus.Services.BaseService, IxneNor.CBus.Commission.Interfaces.ICGateService
	{
		private partial class _PPSession : IPPSession, System.IAsyncDisposable
		{
		// ✅ Disposes / unlocks
		public async ValueTask DisposeAsync()
		{
			// A second dispose returns here, so the semaphore is released once per session.
			if (disposed)
				return;

			try
			{
				try
				{
					await _cgate.SendPPEndCommandAsync(SessionName);
				}
				finally
				{
					await _cgate.SendPPUnlockAsync(LockName);
				}
			}
			finally
			{
				_cgate.databaseppsemaphore.Release();
				disposed = true;
			}
		}
		}
	}
}
