/*
 * Picks a random tap among tiles that would affect at least two tiles or that carry an Explosive
 * component. Every candidate gets the same weight of 1. Candidates are collected again on each
 * PickAction, and GetActionSpace returns that list.
 */
using System.Collections.Generic;
using Game.Scripts;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Ixtarex.Util;

namespace Game.AI.Agents
{
	class RandomAgent : IAIAgent
	{
		private AIEnvironment aiEnv;
		private List<KeyValuePair<float, IAIAction> > actions = new List<KeyValuePair<float, IAIAction> >();
		public RandomAgent(AIEnvironment aiEnvironment)
		{
			aiEnv = aiEnvironment;
		}
		
		private void CollectValidActions()
		{
            actions.Clear();
            var level = aiEnv.World.GetGlobalComponent<Level>();
            foreach (var tile in aiEnv.World.GetGlobalComponent<Level>().AvailableTiles)
			{
				var cluster = level.GetComponent<FreeBlastTapLogic>().GetAffectedCluster(tile, out var affectedTiles);
				
				// we don't want to consider powerups as their default "cluster"
				if (affectedTiles != null && (affectedTiles.Count >= 2 || tile.GetComponent<Explosive>() != null))
				{
				    // Example: a tile with one affected tile and no Explosive is skipped, while
				    // two affected tiles are enough.
				    var action  = new ClickTileAIAction(aiEnv) { Target = tile };
				    actions.Add(new KeyValuePair<float, IAIAction>(1, action));
				}
			}
		}
		
		public IAIAction PickAction()
		{
			CollectValidActions();
			return actions.Pick(RandomType.Default).Value;
		}
		
		public IEnumerable<KeyValuePair<float, IAIAction> > GetActionSpace()
		{
			return actions;
		}
	}
}
