/*
 * Plays a scale-up transition, then a scale-down transition when the first completes, and removes
 * this component from its object once the scale-down completes. Both steps are built from the
 * given settings through the scale transitioning builder.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Transitions;
using Game.Transitions.Builder;

namespace Game.BoardEffects
{
	public class ScaleUpDownSettings
	{
		public ScaleUpSettings ScaleUpSettings { get; set; }
		public ScaleDownSettings ScaleDownSettings { get; set; }
	}

	public class ScaleUpSettings : ScaleSettings { }
	
	public class ScaleDownSettings : ScaleSettings { }

	public class UpDownScaler : Component, IFastAccess
	{
		public void StartUpDownScaling(ScaleUpDownSettings settings)
		{
			// The down step is started inside the up step's completion handler, so the two never
			// run at the same time.
			StartScaleTransitioning(settings.ScaleUpSettings).OnCompleted += (sender, args) =>
			{
				StartScaleTransitioning(settings.ScaleDownSettings).OnCompleted += (a, b) =>
				{
					GameObject.RemoveComponent(this);
				};
			};
		}

		private Transitioning StartScaleTransitioning(ScaleSettings settings)
		{
			IScaleTransitioningBuilder transitioner = Transitioning.Builder.Scale(GameObject);

			ScaleTransitioning transitioning = transitioner.Build(settings);

			return transitioning;
		}
	}
}
