/*
 * Drives a color mixer tile: its two tanks, mix and repainter are configured from ColorMixerData
 * on creation, and collected balls arrive through OnBallCollected. A ball that arrives while both
 * tanks are full starts a repaint sequence built from delayed actions: the repaint, then the tank
 * reset and, after a further delay, the reset animation. The animation handlers only play
 * feedback, and filling tanks and repainting are left to the Tank and Repainter components.
 */
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    [Component("Scripts/LevelMechanics/ColorMixer/ColorMixer")]
    public class ColorMixer : Component, IBallCollectedHandler
    {
        public Tank TankLeft { get; set; }
        public Tank TankRight { get; set; }
        public Mix Mix { get; set; }
        public Repainter Repainter { get; set; }
        public AnimationHandler RepaintAnimationHandler { get; set; }
        public AnimationHandler BallCollectAnimationHandler { get; set; }
        public AnimationHandler ResetAnimationHandler { get; set; }
        public ColorMixerData Data { get; set; }
        public Time RepaintDelay { get; set; }
        public Time TanksResetDelay { get; set; }
        public Time ResetAnimationDelay { get; set; }

        public bool IsFull => TankLeft.IsFull && TankRight.IsFull;
        public bool IsRepainting => RepaintAnimationHandler.IsPlaying;

        [Verb]
        public void InitFromData() => ColorMixerInitializer.Init(this, Data);

        [Verb]
        public void StartRepaint()
        {
            // The guard reads the repaint handler's IsPlaying, so a second call while that
            // animation runs schedules nothing more.
            if (!IsRepainting)
            {
                // Both delays count from this call. With RepaintDelay 1 s and TanksResetDelay 2 s,
                // the repaint fires after 1 s and the tanks reset after 2 s. Stopping before
                // playing rewinds the repaint animation so it restarts from frame zero.
                DelayedAction.AddComponent(GameObject, RepaintDelay, Repaint);
                RepaintAnimationHandler.StopAnimations();
                RepaintAnimationHandler.PlayAnimations();
                StartReset();
            }
        }

        [Verb]
        public void Repaint() => Repainter.Repaint();

        [Verb]
        public void StartReset() => DelayedAction.AddComponent(GameObject, TanksResetDelay, Reset);

        [Verb]
        public void Reset()
        {
            TankLeft.Reset();
            TankRight.Reset();
            // The tanks are emptied at once, and only the reset animation waits, starting
            // ResetAnimationDelay after this call.
            DelayedAction.AddComponent(GameObject, ResetAnimationDelay, ResetAnimationHandler.PlayAnimations);
        }

        [Verb]
        public void FillTankLeft() => TankLeft.Fill();

        [Verb]
        public void FillTankRight() => TankRight.Fill();

        public void OnBallCollected(BallColorUtils.BallColor ballColor)
        {
            if(IsFull)
            {
                StartRepaint();
            }
            else
            {
                // A ball counts only for a tank that is not yet full and whose color matches. This
                // method plays the feedback but does not fill the tank itself.
                bool collectLeftTank = !TankLeft.IsFull && ballColor == TankLeft.BallColor;
                bool collectRightTank = !TankRight.IsFull && ballColor == TankRight.BallColor;

                if (collectLeftTank || collectRightTank)
                {
                    BallCollectAnimationHandler.PlayAnimations();
                }
            }
        }

        protected override void OnCreate() => InitFromData();
    }
}
