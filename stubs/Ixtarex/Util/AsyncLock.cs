// Stand-in for an async mutex (Ixtarex.Util helper absent).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
	public sealed class AsyncLock
	{
		readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

		sealed class Releaser : IDisposable
		{
			AsyncLock owner;
			public Releaser(AsyncLock owner) { this.owner = owner; }
			public void Dispose() => Interlocked.Exchange(ref owner, null)?.semaphore.Release();
		}

		public async Task<IDisposable> LockAsync(CancellationToken cancellationToken = default)
		{
			await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
			return new Releaser(this);
		}
	}
}
