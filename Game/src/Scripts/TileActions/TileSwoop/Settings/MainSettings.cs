/*
 * Holds the tunable values for swoop collecting, which TileSwoopCollecting and
 * RewardSpawnAnimatorCreator read from the global GameSettings.
 */
using Game.BoardEffects;
using Game.Scripts.TileActions.TileSwoop.Settings.RewardSpawn;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TileActions.TileSwoop.Settings
{
    public class MainSettings
    {
        public bool IsEnabled { get; set; } = true;

        public bool IsTilePopVfxEnabled { get; set; } = true;

        /// <summary>
        /// Used only when IsTilePopVfxEnabled is true, because the pop VFX is skipped entirely
        /// otherwise.
        /// </summary>
        [EnabledIfNot("IsTilePopVfxEnabled")]
        public Time TilePopVfxDelay { get; set; } = Time.Zero;

        public bool IsTileColliderEnabled { get; set; } = false;

        /// <summary>
        /// Read only when IsTileColliderEnabled is false, as the wait before the collider is
        /// switched off.
        /// </summary>
        [EnabledIfNot("IsTileColliderEnabled")]
        public Time TileColliderDisableDelay { get; set; } = Time.Zero;

        public float TileCollectionDelayScale { get; set; } = 0.6f;
        /// <summary>
        /// Applied as the Z of both ends of the position transition.
        /// </summary>
        public float TileWorldPositionZ { get; set; } = 0f;

        public TileLightUpSettings TileLightUpSettings { get; set; } = new TileLightUpSettings();
        public TransitioningSettings TransitioningSettings { get; set; } = new TransitioningSettings();
        public Settings.RewardSpawn.VfxSettings RewardSpawnAnimatorSettings { get; set; } = new Settings.RewardSpawn.VfxSettings();
    }
}
