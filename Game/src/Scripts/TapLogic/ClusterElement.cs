/*
 * A mutable cluster entry: a tile, its delay before being hit, whether to highlight it, an
 * optional replacement, and its ending action, which defaults to Collect.
 */
using Ixtarex.Engine;

namespace Game.Scripts.TapLogic
{
    public class ClusterElement : IClusterElement
    {
        public Tile Tile { get; set; }

        public Time CollectionDelay { get; set; } = Time.Zero;

        public bool ShowHighlight { get; set; } = true;

        public string ReplaceTo { get; set; } = null;

        public EndingAction ActionOnEnd { get; set; } = EndingAction.Collect;

        public override string ToString()
        {
            // The replacement is appended only when it is set.
            var replaceToStr = !string.IsNullOrEmpty(this.ReplaceTo) ? $"(ReplaceTo={this.ReplaceTo})" : string.Empty;
            return $"Tile={this.Tile.GameObject} | CollectionDelay={this.CollectionDelay} | ActionOnEnd={this.ActionOnEnd}{replaceToStr}";
        }
    }
}
