using Game.Components;

namespace Game.Scripts.TapLogic
{
    /// <summary>
    /// Groups a tile, a trigger time and an input block scope into one record.
    /// </summary>
    public class TimedTapData
    {
        public Tile Tile { get; set; }

        public Ixtarex.Engine.Time TriggerAt { get; set; }

        public InputBlockScope InputBlock { get; set; }
    }
}
