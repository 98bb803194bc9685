/*
 * Holds the two Y offsets that SymbolFillController writes for full and empty symbols.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/SymbolFillData")]
    public class SymbolFillData : Component
    {
        public float FillOffset { get; set; }
        public float EmptyOffset { get; set; }
    }
}
