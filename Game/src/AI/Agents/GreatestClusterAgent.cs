/*
 * Scores every tile in the level's AvailableTiles by the size of the cluster that
 * FreeBlastTapLogic reports for tapping it, then picks the tap with the highest score. PickAction
 * rebuilds the scored list on each call. GetActionSpace returns that same list, so it is empty
 * until the first PickAction.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Util;

namespace Game.AI.Agents
{
	public class GreatestClusterAgent : IAIAgent
	{
		private AIEnvironment aiEnv;
		private List<KeyValuePair<float, IAIAction>> actions = new List<KeyValuePair<float, IAIAction>>();

		public GreatestClusterAgent(AIEnvironment aiEnvironment)
		{
			aiEnv = aiEnvironment;
		}

	    void CalcFitnessFunction()
	    {
	        actions.Clear();
	        
	        foreach (var tile in aiEnv.World.GetGlobalComponent<Level>().AvailableTiles)
	        {
	            var cluster = aiEnv.World.GetGlobalComponent<Level>().GetComponent<FreeBlastTapLogic>()
	                .GetAffectedCluster(tile, out _);
	            
	            // A tile with no cluster scores 0, so it can still be chosen when every tile
	            // scores 0.
	            var fitness = cluster?.Count() ?? 0;
	            var action = new ClickTileAIAction(aiEnv)
	            {
	                Target = tile
	            };
	            actions.Add(new KeyValuePair<float, IAIAction>(fitness, action));
	        }
	    }
	    
		public IAIAction PickAction()
		{
            CalcFitnessFunction();
            return actions.MaxBy(kv => kv.Key).Value;
        }
        
		public IEnumerable<KeyValuePair<float, IAIAction>> GetActionSpace()
		{
			return actions;
		}
	}
}
