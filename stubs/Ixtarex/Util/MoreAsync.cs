// Stand-in for the Ixtarex async helpers (engine library absent).
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Logs;

namespace Ixtarex.Util
{
	public static class MoreAsync
	{
		static void LogFault(Task task)
		{
			var e = task.Exception?.InnerExceptions.Count == 1 ? task.Exception.InnerException : task.Exception;
			Log.AddEntry(LogLevel.Error, "Unobserved task exception: " + e?.Message, "Async", e);
		}

		public static void FireAndForgetTask(this Task task)
		{
			if (task == null)
				return;
			if (task.IsCompleted)
			{
				if (task.IsFaulted) LogFault(task);
				return;
			}
			task.ContinueWith(LogFault, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
		}

		public static void FireAndForget(this Task task) => FireAndForgetTask(task);

		public static async Task FireAndHandleTask(Task task)
		{
			try
			{
				await task;
			}
			catch (Exception e) when (!(e is OperationCanceledException))
			{
				Log.AddEntry(LogLevel.Error, "Task failed: " + e.Message, "Async", e);
				throw;
			}
		}

		public static async Task RunUntil(Func<bool> condition, CancellationToken cancellationToken = default)
		{
			while (!condition())
			{
				cancellationToken.ThrowIfCancellationRequested();
				await Task.Delay(15, cancellationToken);
			}
		}

		public static Task WithCancellation(this Task task, bool abandonOnCancel, CancellationToken cancellationToken)
		{
			return abandonOnCancel ? task.WaitAsync(cancellationToken) : task;
		}

		public static Task<TResult> WithCancellation<TResult>(this Task<TResult> task, bool abandonOnCancel, CancellationToken cancellationToken)
		{
			return abandonOnCancel ? task.WaitAsync(cancellationToken) : task;
		}
	

		public static void BusyWait(this Task task, Action idle)
		{
			while (!task.IsCompleted) {
				idle?.Invoke();
				Thread.Yield();
			}
			task.Wait();
		}
	}
}
