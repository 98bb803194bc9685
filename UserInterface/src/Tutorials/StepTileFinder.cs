/*
 * Selects the level's on-stage tiles inside the safe area that carry a tutorial-affected component
 * tagged for a given step. The static helpers build a short-lived finder for each call. FindTiles
 * returns a lazy LINQ query, so the tile list and components are read each time the result is
 * enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Scripts;

namespace UserInterface.Tutorials
{
    public class StepTileFinder
    {
        public int Step { get; set; }

        public static bool HasAnyTile(int step) => new StepTileFinder {Step = step}.HasAnyTile();

        public static IEnumerable<Tile> FindTiles(int step) => new StepTileFinder {Step = step}.FindTiles();

        /// <summary>
        /// Any stops at the first matching tile.
        /// </summary>
        public bool HasAnyTile() => FindTiles().Any();

        public IEnumerable<Tile> FindTiles()
        {
            // Only tiles on stage inside the safe area are considered.
            List<Tile> tilesOnStageInSafeArea = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
            // Each enumeration reruns this filter against the level's current list.
            var stepTiles = tilesOnStageInSafeArea.Where(IsTargetStepTile);
            return stepTiles;
        }

        private bool IsTargetStepTile(Tile tile)
        {
            IEnumerable<TutorialAffectedTileComponent> tutorialAffectedTileComponents =
                tile.GetComponents<TutorialAffectedTileComponent>();
            // A tile with several such components matches if any one of them targets the step.
            return tutorialAffectedTileComponents.Any(IsTargetStep);
        }

        /// <summary>
        /// Null component entries are skipped rather than matched.
        /// </summary>
        private bool IsTargetStep(TutorialAffectedTileComponent tutorialAffectedTileComponent) =>
            tutorialAffectedTileComponent != null && IsTargetStep(tutorialAffectedTileComponent.Step);

        /// <summary>
        /// Step 1 also matches tiles tagged with step 0, so untagged-step tiles show in the first
        /// step.
        /// </summary>
        private bool IsTargetStep(int step) => step == Step || (Step == 1 && step == 0);
    }
}
