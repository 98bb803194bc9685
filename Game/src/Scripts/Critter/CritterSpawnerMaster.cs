/*
 * Coordinates the spawners of the current stage after each move. Each finished stage transition
 * rebuilds the list of spawners lying on the new stage and subscribes to move-end events only if
 * there are any. At a move end with no critter on the stage, every spawner is notified before and
 * after a pass. During that pass, spawners are asked in random order to spawn until the largest
 * spawner quota is reached or a whole round spawns nothing.
 */
using System.Linq;
using System.Collections.Generic;
using Game.Components;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts.Critter
{
    public class CritterSpawnerMaster : Component
    {
        private List<CritterSpawner> critterSpawners;

        private GameLogic gamelogic;
        private EventManager eventManager;
        private StagedLevel stagedLevel;
        private InputHandler inputHandler;

        private int maxCrittersOnCurrentSpawners;

        public override void OnStart()
        {
            gamelogic = World.GetGlobalComponent<GameLogic>();
            eventManager = World.GetGlobalComponent<EventManager>();
            stagedLevel = World.GetGlobalComponent<StagedLevel>();
            inputHandler = World.GetGlobalComponent<InputHandler>();

            eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
        }

        public override void OnStop()
        {
            gamelogic.OnMoveEnded -= OnMoveEnded;

            eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
        }

        private void OnStageTransitionFinished(Stage obj)
        {
            critterSpawners?.Clear();
            critterSpawners = World.EnumerateActiveComponents<CritterSpawner>()
                .Where(c => stagedLevel.CurrentStage.IsPointOnStage(c.GameObject.WorldPosition.ToVector2()))
                .ToList();

            // Unsubscribing first keeps the handler attached at most once across repeated
            // transitions.
            gamelogic.OnMoveEnded -= OnMoveEnded;

            if (critterSpawners.Count != 0)
            {
                gamelogic.OnMoveEnded += OnMoveEnded;
                // The spawn loop aims for the largest quota; each spawner still checks its own
                // smaller quota itself.
                maxCrittersOnCurrentSpawners = critterSpawners.Max(c => c.CritterToSpawnEachTurn);
            }
        }

        private int CrittersOnStage()
        {
            IEnumerable<Critter> critters = World.EnumerateActiveComponents<Critter>();
            var onStageCritters = 0;

            foreach (Critter critter in critters)
            {
                Vector2 critterPosition = critter.GameObject.WorldPosition.ToVector2();

                if (stagedLevel.CurrentStage.IsPointOnStage(critterPosition))
                {
                    onStageCritters++;
                }
            }

            return onStageCritters;
        }

        private async void OnMoveEnded()
        {
            // Spawning only happens on a stage with no critters; otherwise the turn counters are
            // not advanced either.
            if (critterSpawners.Count == 0) return;

            //Find critters, talk with other spawners
            int crittersOnStage = CrittersOnStage();
            if (crittersOnStage > 0)
            {
                return;
            }

            critterSpawners.ForEach(c => c.OnSpawnerStarted(crittersOnStage));

            while (crittersOnStage < maxCrittersOnCurrentSpawners)
            {
                var spawnedThisTurn = 0;

                //Go with distributing critters equally whenever we have multiple possible spawners
                foreach (CritterSpawner spawner in critterSpawners.OrderRandomly())
                {
                    // Spawners are awaited one at a time and given the running count, so each one
                    // sees critters spawned earlier in the same round. With quotas 1 and 2, once
                    // any spawner lifts the count to 1, the quota-1 spawner refuses while the
                    // quota-2 spawner can still add the second critter.
                    var result = await spawner.SpawnCritter(crittersOnStage);

                    spawnedThisTurn += result ? 1 : 0;
                    crittersOnStage += result ? 1 : 0;
                }

                // The local tally is replaced with a recount from the world before the loop
                // condition is checked again.
                crittersOnStage = CrittersOnStage();

                // A round with no spawns ends the pass, so the loop cannot spin when every spawner
                // refuses.
                if (spawnedThisTurn == 0)
                {
                    break;
                }
            }

            critterSpawners.ForEach(c => c.OnSpawnerEnded(crittersOnStage));
        }
    }
}
