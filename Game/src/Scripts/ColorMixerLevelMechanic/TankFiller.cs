/*
 * Animates a tank's fill level toward the share of required balls it has received. Matching ball
 * colours make the tank fill, and each update moves the fill animator forward, backward or holds
 * it still.
 */
using System.ComponentModel;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    [Component("Scripts/LevelMechanics/ColorMixer/TankFiller")]
    public class TankFiller : Component, IBallCollectedHandler, IFastAccess
    {
        [FastAccess]
        private readonly Vector2 fillLimits = new Vector2(0f, 1f);

        public Tank Tank { get; set; }

        public EmbeddedAnimatorComponent FillAnimator { get; set; }

        public float FillSpeedMultiplier { get; set; }

        public float FillTotalTolerance { get; set; }

        [Browsable(true)]
        public float FillIdleSpeed => 0f;

        /// <summary>
        /// The animator's playback time doubles as the fill level, on a 0–1 scale.
        /// </summary>
        private float CurrentFillTotal => FillAnimator.Time;

        public override void OnUpdate() => UpdateFillAnimatorTimeScale();

        public void OnBallCollected(BallColorUtils.BallColor ballColor)
        {
            // Balls of other colours leave the tank untouched.
            if (Tank.BallColor != ballColor)
                return;

            Tank.Fill();
        }

        private void UpdateFillAnimatorTimeScale()
        {
            //compute what teh fillTotal should be at this time
            float fillPerBall = fillLimits.Y / (float)Tank.RequiredBallCount;
            // Example: with 4 required balls and 1 received, the target is 0.25.
            float targetFillTotal = fillPerBall * Tank.CurrentBallCount;

            //should fill?
            bool shouldFill = CurrentFillTotal < targetFillTotal;

            //fill is timed -> some buffer is needed
            bool isMaximumFill = CurrentFillTotal >= targetFillTotal - FillTotalTolerance
                                 && CurrentFillTotal <= targetFillTotal + FillTotalTolerance;

            // With a 0.02 tolerance, a time of 0.1 plays forward, 0.26 holds, and 0.3 plays
            // backward to drain.
            FillAnimator.TimeScale = isMaximumFill ? FillIdleSpeed : shouldFill ? FillSpeedMultiplier : -FillSpeedMultiplier;
        }

    }
}
