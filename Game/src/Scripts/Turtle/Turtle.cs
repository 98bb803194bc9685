/*
 * A board obstacle that advances through three passive phases into an attack state as moves end,
 * and when attacking sends bubbles that turn random replaceable tiles into the configured tile
 * kind. OnStart caches global components, looks up the spawned item's data and sets the animator
 * to the stored state. It listens for move ends only while it lies on the stage whose transition
 * just finished. State changes and hits block input until the animator raises "SkillUseEnded". A
 * hit during the attack sends it back to PHASE1 and the move that carried the hit is not counted.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Components;
using Game.DataTables;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Utils;
using System.Linq;

namespace Game.Scripts.Turtle
{
    [Properties]
    public class Turtle : Component, IHittable, IFastAccess
    {
        private GameLogic gameLogic;
        private Level level;
        private ItemData tileItemData;
        private InputHandler inputHandler;
        private InputBlockScope inputBlock;
        private InputBlockScope hitBlock;
        private EventManager eventManager;
        private StagedLevel stagedLevel;
        private Tile tile;

        public GameObject BubbleBlower { get; set; }

        public EaseHelper BubbleEaseFunction { get; set; } = new EaseHelper(EaseHelper.BaseFunction.Sine, EaseHelper.Direction.In);

        public float FlyerSpeed { get; set; } = 350f;
        public TurtleState State { get; set; }

        public int NumberOfTilesToSpawn { get; set; }
        public string TileTagToSpawn { get; set; }
        public int NumberOfPassiveTurns { get; set; }
        public AnimatorComponent AnimatorComponent { get; set; }
        public string PathTemplate { get; set; }
        public string BubbleArriveVFXTemplateName { get; set; }
        public TurtleAttackVfxCreator AttackVfxCreator { get; set; }

        private int currentPassiveTurns = 0;
        private bool gotHit = false;

        public override void OnStart()
        {
            stagedLevel = World.GetGlobalComponent<StagedLevel>();
            tile = GetComponent<Tile>();
            eventManager = World.GetGlobalComponent<EventManager>();
            inputHandler = World.GetGlobalComponent<InputHandler>();
            level = World.GetGlobalComponent<Level>();
            gameLogic = World.GetGlobalComponent<GameLogic>();

            var itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            // tileItemData stays null when TileTagToSpawn is not in the table.
            itemDataTable.Items.TryGetValue(TileTagToSpawn, out tileItemData);

            // Example: ATTACK raises the animator event "TURTLE_ATTACK".
            ForceTurtleToState(State);

            AnimatorComponent.EventHandlers += AnimatorEventHandlers;
            eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
        }

        public override void OnStop()
        {
			inputBlock?.Dispose();
			hitBlock?.Dispose();
            gameLogic.OnMoveEnded -= OnMoveEnded;
            AnimatorComponent.EventHandlers -= AnimatorEventHandlers;
            eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
        }

        private void OnStageTransitionFinished(Stage obj)
        {
            // Removing first keeps repeated transitions from adding the handler twice and silences
            // turtles that are off the new stage.
            gameLogic.OnMoveEnded -= OnMoveEnded;

            if (obj.IsPointOnStage(LevelEditorHelper.ToVector2(GameObject.WorldPosition)))
            {
                gameLogic.OnMoveEnded += OnMoveEnded;

                // A turtle that is already attacking fires as soon as its stage becomes active.
                if (State == TurtleState.ATTACK)
                {
                    Attack();
                }
            }
        }

        private void AnimatorEventHandlers(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "SkillUseEnded")
            {
                hitBlock?.Dispose();
                inputBlock?.Dispose();
            }

            if (e.Name == TurtlEventNames.Attack)
            {
                Attack();
            }
        }

        private void OnMoveEnded()
        {
            // A protected turtle skips the turn without advancing, and a hit consumes the move it
            // came with; both clear gotHit.
            if (gotHit || tile.IsProtected)
            {
                gotHit = false;
                return;
            }

            switch (State)
            {
                case TurtleState.PHASE1:
                    // Example: with NumberOfPassiveTurns 2 the counter goes 0 to 1, then 1 to 2,
                    // and the third move end enters PHASE2, so PHASE1 lasts NumberOfPassiveTurns +
                    // 1 move ends.
                    if (currentPassiveTurns < NumberOfPassiveTurns)
                    {
                        currentPassiveTurns++;
                    }
                    else
                    {
                        currentPassiveTurns = 0;
                        GoToState(TurtleState.PHASE2);
                    }
                    break;
                case TurtleState.PHASE2:
                    GoToState(TurtleState.PHASE3);
                    break;
                case TurtleState.PHASE3:
                    GoToState(TurtleState.ATTACK);
                    break;
                case TurtleState.ATTACK:
                    // It stays in ATTACK and attacks after every move until hit.
                    Attack();
                    break;
            }
        }
        
        private void Attack()
        {
            if (tile.IsProtected)
            {
                return;
            }

            TrySpawnContent();
        }

        public void Hit(global::Game.Scripts.TapLogic.ClusterProviderType clusterProviderType)
        {
            // Only an unprotected turtle in ATTACK can be hit.
            if (State != TurtleState.ATTACK || tile.IsProtected)
            {
                return;
            }

            hitBlock = inputHandler.BlockInput("Turtle");
            gotHit = true;
            // gotHit makes the next OnMoveEnded return early instead of advancing from PHASE1.
            GoToState(TurtleState.PHASE1);
        }

        private void TrySpawnContent()
        {
            var amountToSpawn = GetAmountToSpawn();
            // Sleeps when the stage already holds enough tiles of the spawned kind.
            if (amountToSpawn <= 0)
            {
                AnimatorComponent.RaiseEvent(TurtlEventNames.Sleep);
                return;
            }

            AnimatorComponent.RaiseEvent(TurtlEventNames.SkillUse);

            var tilesToSpawn = level.GetRandomReplaceableTiles(amountToSpawn);
            foreach (var tile in tilesToSpawn)
            {
                // Stored before the flight so the arrival effect still has a position if the tile
                // object is disposed meanwhile.
                var spawnPoint = tile.GameObject.WorldPosition;

                var clusterElement = level.CreateFlyerTo(BubbleBlower, tile, tileItemData, Time.Zero, FlyerSpeed, PathTemplate, true, () => {
                    eventManager.CreateVFX?.Invoke(BubbleArriveVFXTemplateName, tile.GameObject.IsDisposed() ? spawnPoint : tile.GameObject.WorldPosition, null);
                }, BubbleEaseFunction);
                // Each flyer is collected as its own cluster tagged as turtle-made.
                var cluster = new Cluster(Time.Zero, ClusterProviderType.Turtle);
                cluster.AddElement(clusterElement);
                level.CollectCluster(cluster, false);
            }

            // The attack effect plays only if at least one tile was chosen.
            if (tilesToSpawn.Any())
            {
                AttackVfxCreator.CreateVfx();
            }
        }

        private int GetAmountToSpawn()
        {
            var amountOfTilesNeededForStage = stagedLevel.CurrentStage.AmountOfBallsForTurtle;
            var currentAmountOfOnBoard = level.AmountOfTilesOnStageWithTag(TileTagToSpawn);
            // Example: a stage needing 5 with 3 on board and NumberOfTilesToSpawn 4 leaves 2, so 2
            // are spawned; with 6 on board the result is -1 and the turtle sleeps.
            var remainingTilesToSpawn = amountOfTilesNeededForStage - currentAmountOfOnBoard;
            var amountToSpawn = NumberOfTilesToSpawn;
            if (remainingTilesToSpawn < NumberOfTilesToSpawn)
            {
                amountToSpawn = remainingTilesToSpawn;
            }

            return amountToSpawn;
        }

        private void ForceTurtleToState(TurtleState state)
        {
            var animationName = $"TURTLE_{state.ToString()}";
            AnimatorComponent.RaiseEvent(animationName);
        }

        private void GoToState(TurtleState state)
        {
            // This block is released only when the animator raises "SkillUseEnded".
            inputBlock = inputHandler.BlockInput("Turtle");
            State = state;
			AnimatorComponent.RaiseEvent(TurtlEventNames.NextState);
        }

        public static class TurtlEventNames
        {
            public const string Attack = "TURTLE_TOATTACK";
            public const string SkillUse = "TURTLE_SKILLUSE";
            public const string Sleep = "TURTLE_SLEEP";
            public const string NextState = "TURTLE_GONEXT";
        }

        /// <summary>
        /// OnMoveEnded advances through these in declared order and ATTACK is left only by a hit.
        /// </summary>
        public enum TurtleState
        {
            PHASE1,
            PHASE2,
            PHASE3,
            ATTACK
        }
    }
}
