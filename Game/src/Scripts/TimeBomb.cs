/*
 * Fires a "hit" animation event when a collection animation finishes for the tag collected by the
 * child "Condition" object. It fires only while that condition is on stage and still needs tiles.
 * The handler is subscribed in OnStart and removed in OnStop.
 */
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts
{
    [FastImpl]
    public class TimeBomb : Component
    {
        private AnimationActivator animationActivator;
        private Conditions.TileCollectionCondition condition;
        private string targetTag;
        
        public override void OnStart()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnTileCollectionAnimationComplete += OnTileCollectionAnimationComplete;
            animationActivator = GetComponent<AnimationActivator>();
            if (animationActivator != null)
            {
                // When a Tile is present, the animator drives that tile's mesh.
                animationActivator.MeshObject = GetComponent<Tile>()?.MeshObj;
            }
            condition = GameObject.GetChildByName("Condition").GetComponent<Conditions.TileCollectionCondition>();
            targetTag = condition.TileTypeToCollect;
        }

        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnTileCollectionAnimationComplete -= OnTileCollectionAnimationComplete;
        }
        
        private void OnTileCollectionAnimationComplete(string tileTag)
        {
            // Skips other tags, an off-stage condition and a met condition. For example, a
            // remaining count of 0 means no hit animation plays.
            if (tileTag != targetTag || condition?.IsOnStage == false || condition?.RemainingNumberOfTilesNeeded(tileTag, false) <= 0)
            {
                return;
            }

            animationActivator?.TriggerEvent("hit");
        }
    }
}
