/*
 * Carries the result of one asynchronous request along with the task that completes with it, and
 * hands itself to native code as a GCHandle pointer.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace Ixtarex.CaptainPlanet
{
	public class GaiaRequest
	{
		public static class GaiaResponse { public const int NONE = 0; }

		public int ResponseCode { get; private set; }
		public string Response { get; private set; }

		/// <summary>
		/// Continuations run asynchronously, so awaiting code does not run inside SetCompleted on
		/// the completing thread.
		/// </summary>
		private TaskCompletionSource<GaiaRequest> completion = new TaskCompletionSource<GaiaRequest>(TaskCreationOptions.RunContinuationsAsynchronously);
		public Task<GaiaRequest> Task
		{
			get { return completion?.Task ?? completedTask; }
		}
		private Task<GaiaRequest> completedTask;

		public IntPtr ToIntPtr()
		{
			// Each call allocates a new GCHandle, which keeps this request reachable until that
			// handle is freed.
			return GCHandle.ToIntPtr(GCHandle.Alloc(this));
		}

		public void SetCompleted(int responseCode, string response)
		{
			ResponseCode = responseCode;
			Response = response;

			// completed !
			completion.SetResult(this);
			completedTask = completion.Task;
			// Call this only once. Afterwards completion is null, and Task returns the stored
			// completedTask.
			completion = null;
		}
	}
}
