/*
 * Rearranges the shuffleable tiles that lie inside a collider area. Shuffle checks its three
 * references, blocks input, and asks the configured shuffle method for a per-tile change map. It
 * then hands that map to the animator together with FreeInput as the completion callback, so input
 * stays blocked until the animation ends. The candidate tiles are the level's on-stage safe-area
 * tiles flagged Shuffleable, intersected with the tiles the area collider touches. ScheduleShuffle
 * runs the same path after a delay.
 */
using Game.Components;
using Game.Scripts.Shuffling;
using Game.Scripts.Shuffling.ShuffleMethods;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using static Ixtarex.Engine.Component;

namespace Game.Scripts.MagicBookLevelMechanic
{

    [Component("Scripts/LevelMechanics/MagicBook/ShuffleController")]
    public class ShuffleController : Component, IFastAccess
    {
        public ReferenceContainer<IShuffleMethod> ShuffleMethod { get; set; }
        public ReferenceContainer<IShuffleAnimator> ShuffleAnimator { get; set; }
        public Collider2D AreaCollider { get; set; }
        /// <summary>
        /// Holds the current block, which is released when the animator finishes or when the
        /// component stops.
        /// </summary>
        InputBlockScope inputBlock = null;

        public override void OnStop() => FreeInput();

        [Exposed]
        public void ScheduleShuffle(Time delay)
        {
            DelayedAction.AddComponent(GameObject, delay, Shuffle);
        }

        [Verb]
        [Exposed]
        public void Shuffle()
        {
            if (!Validate())
            {
                return;
            }

            BlockInput();
            Dictionary<Tile, ShuffleChange> changes = CollectShuffleChanges();
            // The animator receives FreeInput as its callback, so input stays blocked until it
            // invokes it or the component stops; this also applies to an empty change map.
            ShuffleAnimator.Reference.Shuffle(changes, FreeInput);
        }

        bool Validate()
        {
            Validator validator = new Validator
            {
                FileName = "TagNameController",
                ValidateTargets = new NullValidateTarget[]
                {
                    new NullValidateTarget { Target = ShuffleMethod?.Reference, TargetName = nameof(ShuffleMethod) },
                    new NullValidateTarget { Target = ShuffleAnimator?.Reference, TargetName = nameof(ShuffleAnimator) },
                    new NullValidateTarget { Target = AreaCollider, TargetName = nameof(AreaCollider) }
                }
            };
            return validator.ValidateAndLogAssert();
        }

        void BlockInput()
        {
            InputHandler inputHandler = World.GetGlobalComponent<InputHandler>();
            string scopeId = $"{nameof(ShuffleController)}{GetHashCode()}";
            inputBlock = inputHandler.BlockInput(scopeId);
        }

        void FreeInput()
        {
            inputBlock?.Dispose();
        }

        Dictionary<Tile, ShuffleChange> CollectShuffleChanges()
        {
            IEnumerable<Tile> areaShuffleableTiles = CollectShuffleableTilesInArea();
            // With two or fewer tiles the shuffle method is skipped and an empty map is returned;
            // for example, 2 tiles in the area give no changes, while 3 tiles go to the shuffle
            // method.
            Dictionary<Tile, ShuffleChange> changes = areaShuffleableTiles.Count() > 2 ? ShuffleMethod.Reference.CollectChanges(areaShuffleableTiles) : new Dictionary<Tile, ShuffleChange>();
            return changes;
        }

        IEnumerable<Tile> CollectShuffleableTilesInArea()
        {
            IEnumerable<Tile> shuffleableTiles = CollectShuffleableTiles();
            IEnumerable<Tile> tilesInArea = CollectTilesInArea();
            // Intersect keeps tiles present in both sequences and drops duplicates; the result is
            // deferred, so Count and CollectChanges each re-run the queries when they enumerate
            // it.
            IEnumerable<Tile> shuffleableTilesInArea = shuffleableTiles.Intersect(tilesInArea);
            return shuffleableTilesInArea;
        }

        IEnumerable<Tile> CollectShuffleableTiles()
        {
            Level level = World.GetGlobalComponent<Level>();
            List<Tile> tilesInSafeArea = level.TilesOnStageInSafeArea;
            IEnumerable<Tile> shuffleableTiles = tilesInSafeArea.Where(tile => tile.Shuffleable);
            return shuffleableTiles;
        }

        IEnumerable<Tile> CollectTilesInArea()
        {
            return PhysicsUtils.CollidedTiles(AreaCollider);
        }
    }
}
