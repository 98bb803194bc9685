/*
 * Names the reward-spawn VFX template and how long before the swoop ends it starts.
 */
using Ixtarex.Engine;
using Time = Ixtarex.Engine.Time;

namespace Game.Scripts.TileActions.TileSwoop.Settings.RewardSpawn
{
    public class AnimationSettings
    {
        public string TemplateName { get; set; } = string.Empty;
        public Time AdvanceTime { get; set; } = Time.Zero;
    }
}
