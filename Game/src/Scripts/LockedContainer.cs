/*
 * Opens a container tile once the ConditionHandler on the same object reports its condition met:
 * the tile is silently discarded from the level, an unlock sound plays if the audio component
 * exists, and the contents are released.
 */
using Game.Scripts.Conditions;
using Ixtarex.Engine;
using Ixtarex.VSS;

namespace Game.Scripts
{
    [Component("Scripts/LockedContainer")]
    public class LockedContainer : Container
    {        
        ConditionHandler conditionHandler;

        public override void OnStart()
        {
            base.OnStart();

            conditionHandler = GetComponent<ConditionHandler>();
            conditionHandler.ConditionFulfilled += ConditionHandler_ConditionFulfilled;
        }

        public override void OnStop()
        {            
            // Assumes OnStart has run, since conditionHandler is used here without a null check.
            conditionHandler.ConditionFulfilled -= ConditionHandler_ConditionFulfilled;
            conditionHandler = null;

            base.OnStop();
        }

        private void ConditionHandler_ConditionFulfilled()
        {
            level.SilentDiscardTile(tile);           
            World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_key_unlock");
            ReleaseContent();
        }
    }
}
