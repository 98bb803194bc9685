/*
 * Plays camera shake clips on the embedded animator of the same object, either once or looping at
 * a given time scale, and plays the "shake" clip on each explosion event. Once the level starts
 * ending, no further shakes are started. OnStop unsubscribes the handlers that OnStart registers,
 * so it relies on OnStart having run.
 */
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.Events;
using Ixtarex.Engine;

namespace Game.Components
{
    [MergeComponent]
    public class CameraShake : Component, ICameraShake
    {
        public const float KDefaultTimeScale = 1.0f;

        private GameLogic gameLogic;
        private EventManager eventManager;
        private EmbeddedAnimatorComponent shakeAnimator;

        private bool isLevelFinished = false;

        public override void OnStart()
        {
            gameLogic = World.GetGlobalComponent<GameLogic>();
            gameLogic.OnLevelEnding += OnLevelEnding;

            shakeAnimator = GetComponent<EmbeddedAnimatorComponent>();
            shakeAnimator.Loop = false;
            shakeAnimator.TimeScale = KDefaultTimeScale;

            eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnExplosion += OnExplosion;
        }

        public override void OnStop()
        {
            gameLogic.OnLevelEnding -= OnLevelEnding;
            eventManager.OnExplosion -= OnExplosion;
        }

        public void Shake(string clipName)
        {
            if (CanShake())
            {
                shakeAnimator.CurrentClipName = clipName;
            }
        }

        public void StartShake(string clipName, float timeScale = KDefaultTimeScale)
        {
            if (CanShake())
            {
                Shake(clipName);
                shakeAnimator.Loop = true;
                shakeAnimator.TimeScale = timeScale;
            }
        }

        public void StopShake()
        {
            shakeAnimator.Loop = false;
            shakeAnimator.TimeScale = KDefaultTimeScale;
        }

        public bool CanShake()
        {
            // A new clip is accepted only when no loop is running and Time is exactly 1; after
            // StartShake, StopShake must run before another shake is allowed.
            return !shakeAnimator.Loop && shakeAnimator.Time == 1f && !isLevelFinished;
        }

        private void OnLevelEnding(LevelEndSequence sequence)
        {
            isLevelFinished = true;
        }

        private void OnExplosion()
        {
            // Unlike CanShake, this ignores Loop, so an explosion can swap the clip of a looping
            // shake.
            if (shakeAnimator.Time == 1f && !isLevelFinished)
            {
                shakeAnimator.CurrentClipName = "shake";
            }
        }
    }
}
