/*
 * Waits until near the end of a tile's swoop, then adds a RewardSpawnAnimator to the tile's object
 * and starts it. InvokeCreateAnimator builds the wait from AdditionalDelay, the swoop's position
 * duration and the animation's advance time, clamps it and passes it to Init. OnDelayEnded first
 * checks that the object still exists. Settings come from GameSettings in OnStart, which must run
 * before InvokeCreateAnimator.
 */
using Game.Components;
using Game.Scripts.TileActions.TileSwoop.Settings;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts.TileActions.TileSwoop.Vfx
{
    public class RewardSpawnAnimatorCreator : DelayedComponent
    {
        public Time AdditionalDelay { get; set; }
        private MainSettings mainSettings;

        #region Component Life Cycle Methods

        public override void OnStart()
        {
            this.mainSettings = World.GetGlobalComponent<GameSettings>().TileSwoopCollectingSettings;
        }
        #endregion

        public void InvokeCreateAnimator()
        {
            Time advanceTime = this.mainSettings.RewardSpawnAnimatorSettings.AnimationSettings.AdvanceTime;
            advanceTime = ValidateAdvanceTime(advanceTime);
            Time positionDuration = this.mainSettings.TransitioningSettings.PositionSettings.Duration;
            // For example, AdditionalDelay 0.2 s, position duration 0.5 s and advance 0.25 s give
            // a wait of 0.45 s.
            Time delay = AdditionalDelay + positionDuration - advanceTime;
            delay = ValidateDelayTime(delay);
            Init(delay);
        }

        protected override void OnDelayEnded()
        {
            if (!IsGameObjectValid())
            {
                return;
            }

            RewardSpawnAnimator rewardSpawnAnimator = GameObject.AddComponent<RewardSpawnAnimator>();
            rewardSpawnAnimator.Settings = this.mainSettings.RewardSpawnAnimatorSettings;
            rewardSpawnAnimator.Animate();
        }

        private bool IsGameObjectValid()
        {
            // The null check comes first because IsDisposed is called on GameObject next.
            bool isGameObjectDead = GameObject == null;
            if (isGameObjectDead)
            {
                string warning = string.Format("{0} is {1}!", nameof(this.GameObject), this.GameObject);
                this.LogWarning(warning);
                return false;
            }

            bool isDisposed = GameObject.IsDisposed();
            if (isDisposed)
            {
                const string warning = "GameObject IsDisposed!";
                this.LogWarning(warning);
                return false;
            }

            return true;
        }

        private Time ValidateAdvanceTime(Time advanceTime)
        {
            float minValue = 0.1f;
            // Any advance below 0.1 s, including the zero default, is raised to 0.1 s with a
            // warning.
            bool isAdvanceTimeTooSmall = advanceTime.Seconds < minValue;
            if (isAdvanceTimeTooSmall)
            {
                string warning = string.Format("{0} {1} value {2} is not valid!", nameof(RewardSpawnAnimatorCreator), nameof(advanceTime), advanceTime);
                this.LogWarning(warning);
                return Time.FromSeconds(minValue);
            }

            return advanceTime;
        }

        private Time ValidateDelayTime(Time delayTime)
        {
            const float minValue = 0f;
            // A negative result, such as no additional delay with duration 0.05 s minus advance
            // 0.1 s, is clamped to zero with a warning.
            bool isDelayTimeTooSmall = delayTime.Seconds < minValue;
            if (isDelayTimeTooSmall)
            {
                string warning = string.Format("{0} {1} value {2} is not valid!", nameof(RewardSpawnAnimatorCreator), nameof(delayTime), delayTime);
                this.LogWarning(warning);
                return Time.FromSeconds(minValue);
            }

            return delayTime;
        }
    }
}
