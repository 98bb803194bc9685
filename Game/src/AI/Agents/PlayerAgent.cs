/*
 * Scores each available tile by the size of the cluster FreeBlastTapLogic reports for it and
 * returns the highest-scoring tap, the same way GreatestClusterAgent does. The candidate list is
 * rebuilt on every PickAction, and GetActionSpace returns that live list.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.AI.Agents
{
	public class PlayerAgent : IAIAgent
	{
        World world;
        public AIEnvironment AIEnvironment
        {
            get;
        }
		private List<KeyValuePair<float, IAIAction> > actions = new List<KeyValuePair<float, IAIAction> >();

        public PlayerAgent(AIEnvironment aiEnvironment)
		{
			AIEnvironment = aiEnvironment;
		    // The World is read only once, here, so later tile queries keep using this instance
		    // even if the environment's World changes.
		    world = aiEnvironment.World;
		}

	    void CalcFitnessFunction()
	    {
	        actions.Clear();
	        
	        foreach (var tile in world.GetGlobalComponent<Level>().AvailableTiles)
	        {
	            var cluster = world.GetGlobalComponent<Level>().GetComponent<FreeBlastTapLogic>()
	                .GetAffectedCluster(tile, out _);
	            
	            var fitness = cluster?.Count() ?? 0;
	            var action = new ClickTileAIAction(AIEnvironment)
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
        
		public IEnumerable<KeyValuePair<float, IAIAction> > GetActionSpace()
		{
			return actions;
		}
    }
}
