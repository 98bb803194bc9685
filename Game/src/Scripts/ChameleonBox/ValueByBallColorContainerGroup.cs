/*
 * Acts as a single ball-color container by passing every lookup to the first member of Containers
 * whose Active flag is set. A change in any member is raised again as this group's own
 * OnContainerChanged. Listeners are attached in OnStart and removed in OnStop.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.ColorMixerLevelMechanic;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts.ChameleonBox
{
	[Component("Scripts/LevelMechanics/ChameleonBox/ValueByBallColorContainerGroup")]
	public class ValueByBallColorContainerGroup : ValueByBallColorContainer
	{
		public List<ValueByBallColorContainer> Containers { get; set; }

		/// <summary>
		/// The active member is looked up again on each call. For example, with [A inactive, B
		/// active, C active], B answers.
		/// </summary>
		private ValueByBallColorContainer ActiveContainer => Containers?.FirstOrDefault(container => container.Active);

		public override void OnStart()
		{
			base.OnStart();
			Containers?.ForEach(StartListenContainer);
		}

		public override void OnStop()
		{
			base.OnStop();
			Containers?.ForEach(StopListenContainer);
		}

		/// <summary>
		/// With null Containers or no active member, this returns false and GetValueByBallColor
		/// returns null.
		/// </summary>
		public override bool ContainsBallColor(BallColorUtils.BallColor ballColor) => ActiveContainer?.ContainsBallColor(ballColor) ?? false;

		public override object GetValueByBallColor(BallColorUtils.BallColor ballColor) => ActiveContainer?.GetValueByBallColor(ballColor);

		private void StartListenContainer(ValueByBallColorContainer container) => container.OnContainerChanged += OnAnyContainerChanged;
		
		private void StopListenContainer(ValueByBallColorContainer container) => container.OnContainerChanged -= OnAnyContainerChanged;

		private void OnAnyContainerChanged() => OnContainerChanged?.Invoke();
	}
}
