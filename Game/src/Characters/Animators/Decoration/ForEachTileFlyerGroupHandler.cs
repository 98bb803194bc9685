/*
 * Replaces the base handler's flyer start with grouped, delayed starts. Target tiles are queued in
 * order, and each FlyerGroup dequeues up to FlyerCount tiles, scheduling base.StartFlyer for each
 * after the group's StartDelay. Once the queue is empty, remaining slots start nothing, and tiles
 * beyond the groups' total count get no flyer.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/ForEachTileFlyerGroupHandler")]
	public class ForEachTileFlyerGroupHandler : ForEachTileFlyerHandler
	{
		[System.Serializable]
		public struct FlyerGroup
		{
			public Time StartDelay { get; set; }
			public int FlyerCount { get; set; }
		}

		public List<FlyerGroup> FlyerGroups { get; set; }
		
		private Queue<Tile> targetTiles;

		protected override void StartFlyers(IEnumerable<Tile> tiles)
		{
			targetTiles = new Queue<Tile>(tiles);
			// If FlyerGroups is null, no flyers start at all.
			FlyerGroups?.ForEach(StartFlyerGroup);
		}

		private void StartFlyerGroup(FlyerGroup flyerGroup)
		{
			for (int i = 0; i < flyerGroup.FlyerCount; i++)
			{
				StartFlyer(flyerGroup.StartDelay);
			}
		}

		private void StartFlyer(Time delay)
		{
			if (!targetTiles.Any())
			{
				return;
			}

			var targetTile = targetTiles.Dequeue();
			DelayedAction.AddComponent(GameObject, delay, () => base.StartFlyer(targetTile), false);
		}
	}
}
