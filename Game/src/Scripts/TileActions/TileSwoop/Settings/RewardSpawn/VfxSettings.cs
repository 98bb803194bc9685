/*
 * Groups the reward-spawn VFX settings with the reward's scale up-down settings.
 */
using Game.BoardEffects;

namespace Game.Scripts.TileActions.TileSwoop.Settings.RewardSpawn
{
    public class VfxSettings
    {
        public AnimationSettings AnimationSettings { get; set; }
        public ScaleUpDownSettings ScaleUpDownSettings { get; set; }
    }
}
