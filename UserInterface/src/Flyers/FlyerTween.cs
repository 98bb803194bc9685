/*
 * Drives one flying VFX from a start position to a target on every Ticker tick, through an intro
 * delay, a timed movement and an outro delay. The path shape comes from an IFlyerMovement, which
 * maps progress from 0 to 1 to a world position. That position is converted to VFX-local space and
 * written to the VFX. Ticking starts as soon as the constructor runs. The tween stops ticking
 * either when the outro finishes, which invokes onComplete, or when Kill runs, after which the VFX
 * is detached once its particles stop.
 */
using System;
using System.Threading;
using Game.Flyer;
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Media;
using VFX = Ixtarex.Engine.UI.VFX.VFX;
using UserInterface.Utils;

namespace UserInterface.Flyers
{
    public class FlyerTween
    {
        /// <summary>
        /// Phases run strictly in order, Intro, then Interlude, then Outro, and never go back.
        /// </summary>
        private enum State
        {
            Intro,
            Interlude,
            Outro,
        }

        private readonly VFX                                                        vfx                 = null;
        /// <summary>
        /// A default token is never cancelled, so the tween then runs until it completes or Kill is
        /// called.
        /// </summary>
        public           System.Threading.CancellationToken                         CancellationToken   { get; set; }
        /// <summary>
        /// Time spent in the current phase; each phase change subtracts the finished phase's
        /// length, so leftover time carries into the next phase.
        /// </summary>
        private          Ixtarex.Engine.Time                                       currentTime         = Time.Zero;
        private          System.Action<FlyerTween>                                  onComplete          = null;
        private          State                                                      state               = State.Intro;
        private          IFlyerMovement                                             movement            = null;
        /// <summary>
        /// Last start position seen, compared each tick to notice a start point that has moved.
        /// </summary>
        private          Ixtarex.Engine.Vector3                                    initialStartPos     = default;
        private          Game.Flyer.FlyerPosition                                   startPosition       = null;
        private          Game.Flyer.FlyerPosition                                   targetPosition      = null;
        private          Ixtarex.Engine.Angle                                      startRotation       = default;
        private          float                                                      uiScaledSpeed       = 0;
        private          Ixtarex.Engine.Time                                       totalMovementTimeSec;
        private          Ixtarex.Engine.Time                                       introDelay          = default;
        private          Ixtarex.Engine.Time                                       outroDelay          = default;
        private          string                                                     sfxAction           = null;
        private          bool                                                       paused              = false;
        private          Game.Utils.EaseHelper                                      easeHelper          = null;

        /// <summary>
        /// Movement time is the local-space distance divided by speed times the VFX scale, e.g.
        /// distance 300, speed 100 and scale 1.5 give 300 / 150 = 2 seconds; a positive
        /// overrideMovementTime replaces this.
        /// </summary>
        public FlyerTween(VFX vfx, FlyerPosition startPosition, FlyerPosition targetPosition,
                          IFlyerMovement movement, float speed, Ixtarex.Engine.Time introDelay, Ixtarex.Engine.Time outroDelay, Ixtarex.Engine.Time overrideMovementTime,
                          System.Action<FlyerTween> onComplete = null, string sfxAction = null, Game.Utils.EaseHelper easeHelper = null)
        {
            // Subscribing here means the intro delay starts counting from construction, not from a
            // separate start call.
            Ticker.Instance.Tick += Instance_Tick;

            this.onComplete         = onComplete;
            this.introDelay         = introDelay;
            this.outroDelay         = outroDelay;
            this.vfx                = vfx;
            this.sfxAction          = sfxAction;
            this.movement           = movement;
            this.easeHelper         = easeHelper;

            this.startRotation      = Angle.FromDegrees(vfx.Rotation.Z);
            this.targetPosition     = targetPosition;
            this.startPosition      = startPosition;
            this.initialStartPos    = startPosition.GetPosition();

            float distance          = Vector2.Distance(vfx.WorldToVFXLocal(startPosition), vfx.WorldToVFXLocal(targetPosition));

            this.uiScaledSpeed          = speed * vfx.UniformScale;

            if (overrideMovementTime > Time.Zero)
            {
                totalMovementTimeSec    = overrideMovementTime;
            }
            else
            {
                totalMovementTimeSec    = Ixtarex.Engine.Time.FromSeconds(distance / uiScaledSpeed);
            }
        }

        public Ixtarex.Engine.Time GetFlyDuration()
        {
            return totalMovementTimeSec;
        }

        /// <summary>
        /// Removes the VFX only after a ParticleSystemStopper reports its particles have stopped,
        /// and does not invoke onComplete.
        /// </summary>
        public void Kill()
        {
            ParticleSystemStopper stopper = vfx.GameObject.AddComponent<ParticleSystemStopper>();
            stopper.OnStopped += (object sender, System.EventArgs args) => vfx.Parent.RemoveChild(vfx);

            Ticker.Instance.Tick -= Instance_Tick;
        }
        public void Pause()
        {
            paused = true;
        }
        public void Resume()
        {
            paused = false;
        }

        /// <summary>
        /// Phases are checked one after another in the same tick, so time left over from one phase
        /// is used by the next phase in that same tick.
        /// </summary>
        private void Instance_Tick(object sender, EventArgs e)
        {
            // Cancellation is checked before any time advances, so a cancelled tween never moves
            // again.
            if (CancellationToken.IsCancellationRequested)
            {
                Kill();
                return;
            }

            // While paused, time is frozen but the phase logic still runs, so a moved start point
            // is still followed.
            Ixtarex.Engine.Time dt = Ixtarex.Engine.Time.FromMilliseconds(paused ? 0f : Ticker.Instance.Dt);
            currentTime += dt;

            if (state == State.Intro)
            {
                if (currentTime >= introDelay)
                {
                    state           = State.Interlude;
                    // With introDelay 200 ms and currentTime 216 ms, the movement begins already
                    // 16 ms along.
                    currentTime     -= introDelay;

                    if (sfxAction != null)
                    {
                        Root.Instance.AudioGlobalActor?.StartAction(sfxAction);
                    }
                }
            }

            if (state == State.Interlude)
            {
                float progress      = GetProgress();
                UpdateVfxPos(progress);

                // GetProgress clamps to 0..1, so this exact comparison holds once elapsed time
                // reaches the movement time.
                if (progress == 1f)
                {
                    state       = State.Outro;
                    currentTime -= totalMovementTimeSec;
                }
            }
            else
            {
                // Outside the movement phase the VFX rests at progress 0 or 1, but is re-placed if
                // its start anchor moves.
                Ixtarex.Engine.Vector3 currentStartPos = startPosition;
                if (initialStartPos != currentStartPos)
                {
                    float progress      = GetProgress();
                    initialStartPos     = currentStartPos;

                    UpdateVfxPos(progress);
                }
            }

            if (state == State.Outro)
            {
                // A zero outroDelay completes in the same tick the movement ends; completion
                // unsubscribes but leaves the VFX in place.
                if (outroDelay == Ixtarex.Engine.Time.Zero || currentTime >= outroDelay)
                {
                    Ticker.Instance.Tick -= Instance_Tick;
                    onComplete?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Returns the phase's fixed end, or elapsed over total time, optionally passed through the
        /// ease helper using milliseconds and a range of 0 to 1; -1 is not reached by the three
        /// states.
        /// </summary>
        private float GetProgress()
        {
            if (state == State.Intro)
            {
                return 0f;
            }
            if (state == State.Interlude)
            {
                if (easeHelper == null)
                {
                    return GameMath.Clamp01(currentTime / totalMovementTimeSec);
                }
                else
                {
                    return GameMath.Clamp01((float)easeHelper.Interpolate(currentTime.Milliseconds, 0f, 1f, totalMovementTimeSec.Milliseconds));
                }
            }
            if (state == State.Outro)
            {
                return 1f;
            }

            return -1f;
        }

        /// <summary>
        /// Only X and Y are written, so the VFX keeps its own Z.
        /// </summary>
        private void UpdateVfxPos(float progress)
        {
            Ixtarex.Engine.Vector2 pos     = vfx.WorldToVFXLocal(movement.GetPosition(progress));
            vfx.X                           = pos.X;
            vfx.Y                           = pos.Y;
        }
    }
}
