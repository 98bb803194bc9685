/*
 * Base for the per-element renderers that Label draws: each exposes its source element and display
 * object, and raises OnUpdated through InvokeUpdated so Label redraws.
 */
using System;
using Game.Labels;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Labels
{
	public abstract class LabelElementDisplayer : IDisposable
	{
		public abstract Game.Labels.LabelElement LabelElement { get; }
		public abstract DisplayObject DisplayObject { get; }

		public event EventHandler OnUpdated;

		public void Dispose() => Dispose(true);

		protected void InvokeUpdated()
		{
			OnUpdated?.Invoke(this, EventArgs.Empty);
		}

		protected abstract void Dispose(bool disposing);
	}
}
