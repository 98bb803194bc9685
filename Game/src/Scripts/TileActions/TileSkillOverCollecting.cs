/*
 * Holds a tile until a skill fully ends. The first tile action stops base updates, subscribes to
 * OnSkillOverTotally and flashes any Powerup. On that event it unsubscribes, removes the object's
 * TileAction components, and has Level collect the tile with the Skill provider before running the
 * base act-end.
 */
using Game.Scripts.Events;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Scripts.TileActions
{
	public class TileSkillOverCollecting : TileCollecting
	{
		private bool isTileActioned = false;
		
		public void Init(Time? delay) => Init(delay, null, ClusterProviderType.User);

		public override void OnUpdate()
		{
			if (!isTileActioned)
			{
				base.OnUpdate();
			}
		}

		public override void OnStop()
		{
			EventManager eventManager = GetEventManager();
			eventManager.OnSkillOverTotally -= OnSkillOverTotally;
		}

		/// <summary>
		/// Left empty so that act-end runs only from CollectTile.
		/// </summary>
		protected override void OnActEnd()
		{
			// do nothing 
		}
		
		protected override void OnTileAction()
		{
			isTileActioned = true;
			
			EventManager eventManager = GetEventManager();
			eventManager.OnSkillOverTotally += OnSkillOverTotally;
			
			Tile.GameObject.GetComponent<Powerup>()?.StartFlashing();
		}
		
		private void OnSkillOverTotally()
		{
			EventManager eventManager = GetEventManager();
			eventManager.OnSkillOverTotally -= OnSkillOverTotally;
			
			CollectTile();
		}

		private void CollectTile()
		{
			Tile.GameObject.RemoveComponents<TileAction>();
			Level level = World.GetGlobalComponent<Level>();
			level.CollectTile(Tile, Time.Zero, ClusterProviderType.Skill);
			
			base.OnActEnd();
		}
	}
}
