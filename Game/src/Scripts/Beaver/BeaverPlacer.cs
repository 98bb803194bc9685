/*
 * Places one critter per stage when a level starts: the start event is subscribed while this
 * component runs, and each firing scans all active stumps, groups them by stage and attaches a new
 * critter, created from a template file, to the lowest-numbered stump's tile.
 */
using Ixtarex.Engine;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Utils;
using System.Linq;

namespace Game.Scripts.Beaver
{
    [Component("Scripts/BeaverPlacer", launchInEditMode: false)]
    public class BeaverPlacer : Component
    {
        public string TemplateFileName { get; set; }

        private EventManager EventManager => World.GetGlobalComponent<EventManager>();

        public override void OnStart()
        {
            base.OnStart();
            // Paired with the unsubscribe in OnStop, so placement only happens while this
            // component is running.
            EventManager.OnLevelStarted += OnLevelStarted;
        }

        public override void OnStop()
        {
            base.OnStop();
            EventManager.OnLevelStarted -= OnLevelStarted;
        }

        /// <summary>
        /// Places one critter per stage on that stage's lowest-numbered stump and makes the tile
        /// tappable and explodable so taps reach Stub.Hit.
        /// </summary>
        private void OnLevelStarted()
        {
            var level = World.GetGlobalComponent<StagedLevel>();
            // Collects stump tiles from the whole world; they are split per stage in the loop
            // below.
            var tiles = World.EnumerateActiveComponents<Stub>().Select(t => t.GetComponent<Tile>());

            foreach(var stage in level.Stages)
            {
                var tilesOnStage = stage.GetTilesOnStage(tiles, stage);

                // With stumps numbered 4, 1 and 3 on a stage, stump 1 is chosen; a stage without
                // stumps yields null and is skipped.
                var targetTile = tilesOnStage.Select(t => t.GetComponent<Stub>()).
                    OrderBy(s => s.GetComponent<Stub>().Number).FirstOrDefault()?.
                    GameObject?.GetComponent<Tile>();

                if(targetTile != null)
                {
                    targetTile.IsSensitive = true;
                    targetTile.Explodable = true;

                    // If the template lacks a Beaver, nothing is attached but the tile stays
                    // marked sensitive.
                    var go = World.CreateObjectFromFile(TemplateFileName);
                    var beaver = go.GetComponent<Beaver>();
                    if(go != null && beaver != null)
                    {
                        // The critter must know its stump before any tap, since its hop logic
                        // compares every candidate against this stump's Number.
                        beaver.CurrentStubGameObject = targetTile.GameObject;
                        targetTile.Attach(beaver);
                    }
                    
                }
            }
        }
    }
}
