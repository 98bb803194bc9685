/*
 * Makes a board machine tile go away once a collection goal for its ice cream is met, and launches
 * an ice cream flyer each time its cycling health runs out. OnStart reads the ice cream tag from a
 * template instance that is spawned and then destroyed. The machine then waits for the stage
 * holding it to finish its transition before it fetches the matching board and victory conditions.
 * The first fulfilled condition plays the "destroy" clip, and the tile is discarded when that clip
 * ends. If health hits zero while any condition has fewer than two items left, every safe-area
 * tile with an IceCreamMachine stops being collectable.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.Destructible;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components
{
    public class IceCreamMachine : Component
    {
        private AnimationActivator activator;
        private CyclingIndestructible cyclingIndestructible;
        private EventManager eventManager;
        private Level level;
        private string iceCreamTag;
        private IEnumerable<TileCollectionCondition> conditions;

        public string IceCreamTemplateName { get; set; }
        public int FlyerDelayMS { get; set; }
        
        public Tile Tile { get; set; }

        /// <summary>
        /// True when any condition has 0 or 1 items remaining. For example, a remaining count of 1
        /// gives 1 &lt; 2, so the check is true.
        /// </summary>
        private bool IsLastRemained => conditions.Any(condition => condition.GetRemaining() < 2);

        public override void OnStart()
        {
            SetupIceCreamTag();
            level = World.GetGlobalComponent<Level>();
            activator = GetComponent<AnimationActivator>();
            eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
            cyclingIndestructible = GetComponent<CyclingIndestructible>();
            cyclingIndestructible.OnHealthReachedZero += OnHealthReachedZero;
        }

        public override void OnStop()
        {
            eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
            cyclingIndestructible.OnHealthReachedZero -= OnHealthReachedZero;
        }

        private void OnStageTransitionFinished(Stage stage)
        {
            if (stage.IsPointOnStage(GameObject.WorldPosition.ToVector2()))
            {
                // Unsubscribing here means only the first finished transition whose stage contains
                // this machine's position fetches and subscribes to the conditions.
                eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
                conditions = level.GetBoardAndVictoryConditions(iceCreamTag);
                conditions.ForEach(c => c.TileConditionFulfilled += TileConditionFulfilled);
            }
        }

        private void TileConditionFulfilled(string tag)
        {
            // Every condition is detached before the clip starts, so a second fulfilled condition
            // cannot trigger the destroy animation again.
            conditions.ForEach(c => c.TileConditionFulfilled -= TileConditionFulfilled);
            activator.OnClipEnd += OnClipEnd;
            activator.TriggerEvent("destroy");
        }

        private void OnClipEnd()
        {
            activator.OnClipEnd -= OnClipEnd;
            // The tile is removed only after the destroy clip ends. The handler detaches itself
            // first, so this runs once.
            level.SilentDiscardTile(GetComponent<Tile>());
        }

        private void SetupIceCreamTag()
        {
            // The template is spawned only to read its Tag and is destroyed straight away.
            // iceCreamTag must be set before a stage transition asks for conditions by it.
            var templateFile = GameObject.AddGameObjectFromFile(IceCreamTemplateName);
            iceCreamTag = templateFile.GetComponent<Tag>().TagName;
            templateFile.Destroy();
        }

        private void OnHealthReachedZero()
        {
            if (IsLastRemained)
            {
                // Only tiles that carry an IceCreamMachine are affected; the null-conditional
                // skips the rest.
                level.TilesOnStageInSafeArea.ForEach(t => { t.GetComponent<IceCreamMachine>()?.DisableCollecting(); });
            }

            CreateFlyer();
        }

        private void CreateFlyer()
        {
            var templateFile = GameObject.AddGameObjectFromFile(IceCreamTemplateName);
            var attachment = templateFile.GetComponent<Scripts.BoardElements.Attachment>();
            attachment.CreateFlyer(false, FlyerDelayMS);
            templateFile.Destroy();
        }

        private void DisableCollecting()
        {
            Tile.IsSensitive = false;
            Tile.Explodable = false;
            Tile.Enabled = false;
            cyclingIndestructible.Enabled = false;
        }
    }
}
