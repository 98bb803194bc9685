// Stand-in for the Ixtarex engine's Action overloads on synchronization contexts (native engine library absent).
using System;
using System.Threading;

namespace Ixtarex.Engine
{
	public static class SynchronizationContextExtensions
	{
		public static void Post(this SynchronizationContext context, Action action) => context.Post(_ => action(), null);

		public static void Send(this SynchronizationContext context, Action action) => context.Send(_ => action(), null);
	}
}
