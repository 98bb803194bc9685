/*
 * Advances an IEnumerator one step per frame as a component and exposes the outcome as a Task.
 * OnStart takes the first step, each OnUpdate takes another, and when the enumerator ends
 * Cancel(true) removes the component and completes the task with true. Stopping runs the optional
 * finalize callback a single time and then cancels, which marks the task canceled unless it
 * already finished. Wait and TimedCall build a coroutine that yields every frame until world time
 * reaches a given point, then runs a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;
using Game.DataTables;
using Ixtarex.Sequences;
using Game.Scripts.Events;
using Ixtarex.Aspects;

namespace Game.Scripts
{
	[Ixtarex.Engine.Component("Scripts/Coroutine", true)]
	[TemplateIgnore(true)]
	public class Coroutine : Component
	{
		private readonly System.Collections.IEnumerator enumerator;
		/// <summary>
		/// Continuations are run asynchronously, so awaiting code does not resume inside the frame
		/// update that completes the task.
		/// </summary>
		private readonly System.Threading.Tasks.TaskCompletionSource<bool> taskCompletionSource = new System.Threading.Tasks.TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		public System.Threading.Tasks.Task<bool> Task => this.taskCompletionSource.Task;
		public bool IsCanceled { get; private set; }
		private System.Action finalize = null;
		public Coroutine(System.Collections.IEnumerator enumerator) : this(enumerator, null)
		{
		}
		public Coroutine(System.Collections.IEnumerator enumerator, System.Action finalize)
		{
			this.enumerator = enumerator;
			this.finalize = finalize;
			this.CanSave = false;
		}
		public override void OnStart()
		{
			// The result is ignored, so an enumerator that ends on its first step is only noticed
			// on the next OnUpdate.
			this.enumerator.MoveNext();
		}
		public override void OnUpdate()
		{
			if (!this.enumerator.MoveNext())
			{
				this.Cancel(true);
			}
		}
		public override void OnStop()
		{
			this.finalize?.Invoke();
			this.finalize = null;
			this.Cancel();
		}
		public void Cancel(bool finalize = false)
		{
			// IsCanceled is set before the component is removed, so any later or re-entrant call
			// does nothing.
			if (!this.IsCanceled)
			{
				this.IsCanceled = true;

				this.GameObject.RemoveComponent(this);

				if (finalize)
				{
					this.taskCompletionSource?.SetResult(true);
				}
				else
				{
					this.taskCompletionSource?.SetCanceled();
				}
			}
		}
		public static Coroutine TimedCall(GameObject parent, Time totalTime, System.Action onTimeout)
		{
			return parent.AddComponent<Coroutine>(Wait(totalTime, onTimeout));
		}
		/// <summary>
		/// totalTime is compared with the world's total elapsed time, so it is an absolute moment,
		/// not a duration.
		/// </summary>
		public static System.Collections.IEnumerator Wait(Time totalTime, System.Action onTimeout)
		{
			while (GameApplication.Instance.World.TotalTime < totalTime)
			{
				yield return null;
			}
			onTimeout?.Invoke();
		}
	}
}
