/*
 * Writes the training label for each step: the index, within the tiles on stage in the safe area,
 * of the tile the action clicked.
 */
using Game.Scripts;

namespace Game.AI.Extractors
{
    internal class LabelExtractor : FeatureExtractor
    {
        private Level level;
        private int label;
        /// <summary>
        /// SetLabel has to store the action before Extract runs, as AIEnvironment.ExtractLabels
        /// does.
        /// </summary>
        private IAIAction action = null;

        internal LabelExtractor(Level level, string groupName) : base(groupName)
        {
            this.level = level;
        }

        protected override void ExtractFeature()
        {
            // For any action other than a tile click, label keeps its previous value, which starts
            // at 0, and that value is written again.
            if (action is ClickTileAIAction clickAction)
            {
                ExtractFeature(clickAction);
            }
        }

        private void ExtractFeature(ClickTileAIAction clickAction)
        {
            // IndexOf gives the tile's position in the same list that SnapshotManager clones.
            label = level.TilesOnStageInSafeArea.IndexOf(clickAction.Target);
        }

        protected override string FeatureToString()
        {
            return "" + label;
        }

        internal void SetLabel(IAIAction action)
        {
            this.action = action;
        }
    }
}
