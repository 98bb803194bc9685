/*
 * Starts a named animation clip and returns a Task that completes on the next clip-end
 * notification. An unknown clip name leaves the animator untouched and returns an already
 * completed task.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Ixtarex.Engine;

namespace Game.Utils
{
	public static class EmbeddedAnimatorComponentExtensions
	{
		public static Task PlayAnimation(this EmbeddedAnimatorComponent component, string animationName)
		{
			Task result = Task.CompletedTask;

			int clipIndex = component.GetClipIndex(animationName);
			if (0 <= clipIndex && clipIndex < component.ClipCount)
			{
				component.CurrentClipName = animationName;
				result = component.WhenClipEnd().FirstAsync().ToTask();
			}
			
			return result;
		}
	}
}
