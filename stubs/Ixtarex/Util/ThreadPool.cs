// Stand-in for the Ixtarex worker thread pool (engine library absent): dedicated threads with per-thread init/term hooks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Logs;

namespace Ixtarex.Util
{
	/// <summary>
	/// Start replaces earlier workers with at least one thread that runs the init hook, drains the
	/// shared queue, then runs the term hook; Run uses the .NET pool when no queue accepts work.
	/// </summary>
	public class ThreadPool : IDisposable
	{
		BlockingCollection<Action> queue;
		readonly List<Thread> threads = new List<Thread>();

		public ThreadPool() { }
		public ThreadPool(int threadCount, Action threadInitialization) : this(threadCount, threadInitialization, null) { }
		public ThreadPool(int threadCount, Action threadInitialization, Action threadTermination) { Start(threadCount, threadInitialization, threadTermination); }

		public bool IsStarted => queue != null;

		public void Start(int threadCount, Action threadInitialization, Action threadTermination)
		{
			Stop();
			var work = new BlockingCollection<Action>();
			queue = work;
			for (int i = 0; i < Math.Max(1, threadCount); i++)
			{
				var thread = new Thread(() => Worker(work, threadInitialization, threadTermination)) { IsBackground = true, Name = "Ixtarex.ThreadPool #" + i };
				threads.Add(thread);
				thread.Start();
			}
		}

		static void Worker(BlockingCollection<Action> work, Action init, Action term)
		{
			init?.Invoke();
			try
			{
				foreach (var item in work.GetConsumingEnumerable())
				{
					try { item(); }
					catch (Exception e) { Log.AddEntry(LogLevel.Error, "ThreadPool work item failed: " + e.Message, "ThreadPool", e); }
				}
			}
			finally
			{
				term?.Invoke();
			}
		}

		public Task Run(Action action)
		{
			var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			void Item()
			{
				try { action(); done.SetResult(true); }
				catch (Exception e) { done.SetException(e); }
			}
			if (queue == null || queue.IsAddingCompleted)
				System.Threading.ThreadPool.QueueUserWorkItem(_ => Item());
			else
				queue.Add(Item);
			return done.Task;
		}

		void Stop()
		{
			if (queue == null)
				return;
			queue.CompleteAdding();
			foreach (var thread in threads)
				if (thread != Thread.CurrentThread)
					thread.Join();
			threads.Clear();
			queue.Dispose();
			queue = null;
		}

		public void Dispose() => Stop();
	}
}
