/*
 * Holds the scope returned when the global InputHandler blocks input under BlockerId; FreeInput
 * disposes it, doing nothing before any block.
 */
using Game.Components;
using Ixtarex.Engine;

namespace Game.Scripts.ColorMixerLevelMechanic
{
	public class InputBlocker
	{
		public string BlockerId { get; set; }

		private InputBlockScope inputBlockScope;

		public void BlockInput() => inputBlockScope = GameApplication.Instance.World.GetGlobalComponent<InputHandler>().BlockInput( BlockerId );

		public void FreeInput() => inputBlockScope?.Dispose();
	}
}
