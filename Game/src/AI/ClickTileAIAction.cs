/*
 * Performs an AI move by passing Target to the level's FreeBlastTapLogic as a tapped tile; Target
 * must be set before DoAction or ToString runs.
 */
using Game.Scripts;
namespace Game.AI
{
	public class ClickTileAIAction : AIAction
	{
		public Tile Target { get; set; }

		public ClickTileAIAction(AIEnvironment aiEnvironment) : base (aiEnvironment)
		{
			
		}

		public override void DoAction()
		{
			var level = AIEnvironment.World.GetGlobalComponent<Game.Scripts.Level>();
			var freeBlastHandler = level.GetComponent<Game.Scripts.TapLogic.FreeBlastTapLogic>();
			freeBlastHandler.OnTileTapped(Target, true, false);
		}

		public override string ToString()
		{
			return Target.Path;
		}
	}
}
