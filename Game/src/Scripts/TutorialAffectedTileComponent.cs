/*
 * Stores per-tile tutorial data: a step number, a hand-target flag, and tap and highlight flags
 * that default to true.
 */
using Ixtarex.Engine;

namespace Game.Scripts
{
    [Component("Scripts/TutorialAffectedTile", false)]
    public class TutorialAffectedTileComponent : Component
    {
        public bool IsHandTarget { get; set; }
        public bool IsTappable { get; set; } = true;
        public bool IsHighlightable { get; set; } = true;
        public int Step { get; set; }
    }
}
