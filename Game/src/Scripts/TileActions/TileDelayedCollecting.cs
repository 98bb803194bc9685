/*
 * Swaps immediate collection for a powerup countdown. OnTileAction skips the base collect effects
 * and flyers, starts the powerup's countdown effect, and posts to the world context a timed
 * FreeBlastTapLogic tap with that same delay.
 */
using System;
using Ixtarex.Engine;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;

namespace Game.Scripts.TileActions
{
	[Component("Scripts/TileDelayedCollecting", true)]
	public class TileDelayedCollecting : TileCollecting
	{
		public void Init(Time? delay, Action<Tile> onCollectionComplete, ClusterProviderType providerType)
		{
			base.Init(delay, onCollectionComplete, providerType);
		}

		protected override void OnTileAction()
		{
			Powerup powerup = Tile.GetComponent<Powerup>();
			var triggerDelay = powerup.PowerupCountdownTimerOnHit;
			powerup.ActivateCountdownEffect(triggerDelay);

			World.Context.Post(arg =>
			{
				World.GetGlobalComponent<FreeBlastTapLogic>().TimedTap(Tile, triggerDelay);
			}, this);
		}
	}
}
