// Stand-in for the Ixtarex engine's RenderThread (native engine library absent).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ixtarex.Engine
{
	public enum RenderThreadMode
	{
		None,
		Synchronous,
		Asynchronous,
	}

	[Flags]
	public enum RenderFilter
	{
		None = 0,
		All = 1,
		AllSprites = 2,
		FilterByRootObject = 4,
		NoPostProcess = 8,
	}

	public class RenderThread : IDisposable
	{
		private readonly GameSynchronizationContext context;
		private readonly Thread thread;
		private volatile bool running = true;

		public RenderThread(GameSynchronizationContext context)
		{
			this.context = context;
			thread = new Thread(Run) { IsBackground = true, Name = "RenderThread" };
			thread.Start();
		}

		public bool IsAlive => thread.IsAlive;

		private void Run()
		{
			while (running)
			{
				context.ExecuteItems();
				Thread.Sleep(1);
			}
		}

		public void Dispose()
		{
			running = false;
			if (thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
				thread.Join();
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct FrameStats
	{
		public float FPS;
	}
}
