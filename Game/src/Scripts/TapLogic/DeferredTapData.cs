/*
 * Carries a tile to tap, a flag for timed powerup collection, and an input block scope.
 */
using Game.Components;
using Ixtarex.Engine;

namespace Game.Scripts.TapLogic
{
    public struct DeferredTapData
    {
        public Tile Tile { get; set; }

        public bool TriggerTimedPowerupCollection { get; set; }
        public InputBlockScope InputBlock { get; set; }
    }
}
