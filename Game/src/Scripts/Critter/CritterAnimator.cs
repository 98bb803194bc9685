/*
 * Drives a critter's clip playback and reacts to named events raised by its embedded animator.
 * OnStart rolls the first idle clip and subscribes the event handler, and OnDestroy removes it.
 * From then on, each clip end picks the next clip from the clip just finished and the critter's
 * state. Jump events hand control to the critter's jump coroutine, and dizzy VFX events toggle a
 * separate effect object. A finished death clip either turns the critter into a flyer or destroys
 * its game object, depending on the level's victory conditions.
 */
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;

namespace Game.Scripts.Critter
{
    public class CritterAnimator : Component
    {
        public static class CritterEventName
        {
            public const string StartJump = "start_jump";
            public const string StartDizzyJump = "start_dizzy_jump";
            public const string VFXDizzyStart = "vfx_fx_plague_bunny_dizzy";
            public const string VFXDizzyStop = "vfx_dizzy_stop";
        }

        public static class CritterClipName
        {
            public const string Idle = "idle";
            public const string Dizzy = "dizzy";
            public const string Jump = "jump";
            public const string JumpDizzy = "jump_dizzy";
            public const string Death = "death";
        }

        /// <summary>
        /// Upper bound for the idle roll: GetIdleAnimationClipName draws a value from 1 to
        /// MaxPercentage inclusive.
        /// </summary>
        public int MaxPercentage { get; set; } = 100;

        /// <summary>
        /// A roll strictly below this picks the first idle clip. With the defaults, rolls 1 to 79
        /// do, so the first clip is forced 79% of the time and the other 21% go to a random pick.
        /// </summary>
        public int IdleChance { get; set; } = 80;

        public Critter Critter { get; set; }

        public List<string> IdleAnimationClips { get; set; }

        public EmbeddedAnimatorComponent Animator { get; set; }

        public GameObject vfxObject { get; set; }

        public override void OnStart()
        {
            Critter = GetComponent<Critter>();

            Animator.CurrentClipName = GetIdleAnimationClipName();
            Animator.EventHandlers += Critter_AnimatorEventHandler;
        }

        protected override void OnDestroy()
        {
            Animator.EventHandlers -= Critter_AnimatorEventHandler;
        }

        public void SetCurrentClipName(string clipName)
        {
            Animator.CurrentClipName = clipName;
        }

        /// <summary>
        /// Does nothing when the effect object is already in the requested state. Otherwise it
        /// toggles the object, and if it carries its own animator, runs it at normal speed or
        /// freezes it, rewinding to time 0 in both cases so a restart plays from the beginning.
        /// </summary>
        private void StartEffect(bool enabled)
        {
            if (vfxObject.Enabled == enabled)
            {
                //we don't need this
            }
            else
            {
                vfxObject.Enabled = enabled;

                if (vfxObject.GetComponent<EmbeddedAnimatorComponent>() is EmbeddedAnimatorComponent embeddedAnimatorComponent)
                {
                    embeddedAnimatorComponent.TimeScale = enabled ? 1 : 0;
                    embeddedAnimatorComponent.Time = 0;
                }
            }
        }

        void Critter_AnimatorEventHandler(object sender, AnimatorEventArgs e)
        {
            switch (e.Name)
            {
                case "clipEnd":
                    // This is a substring match, so any clip whose name contains the idle name
                    // counts as idle. An idle end turns looping off and rolls a fresh idle
                    // variant.
                    if (Animator.CurrentClipName.Contains(CritterClipName.Idle))
                    {
                        Animator.Loop = false;
                        Animator.CurrentClipName = GetIdleAnimationClipName();
                    }
                    else if (Animator.CurrentClipName == CritterClipName.Dizzy)
                    {
                        //if we are in dizzy state, we want to be in the state without ending
                        Animator.Loop = true;
                    }
                    else if (Animator.CurrentClipName == CritterClipName.Jump ||
                             Animator.CurrentClipName == CritterClipName.JumpDizzy)
                    {
                        Critter.State = Critter.State;
                        // After a jump the critter goes back to an idle variant only if its state
                        // is Idle; any other state lands in the dizzy clip, which loops once it
                        // first ends.
                        Animator.CurrentClipName =
                            Critter.State == Critter.CritterState.Idle ? GetIdleAnimationClipName() : CritterClipName.Dizzy;
                    }
                    else if (Animator.CurrentClipName == CritterClipName.Death)
                    {
                        if (Critter.State == Critter.CritterState.Death)
                        {
                            var levelData = World.GetGlobalComponent<GameLogic>();
                            // A missing condition for this tag gives null, which is not equal to
                            // false, so it takes the destroy branch just like a fulfilled
                            // condition. Only an unfulfilled condition spawns a flyer.
                            if (levelData.VictoryCondition.TileConditions
                                    .FirstOrDefault(t => t.TileTypeToCollect == Critter.Tag) is
                                var condition && condition?.Fulfilled == false)
                            {
                                //create flyer
                                Critter.CreateFlyer(true, 0, CreateOptions.DontDestroyOnLoad);
                                Critter.IsExecuting = false;
                            }
                            else
                            {
                                GameObject.Destroy();
                            }
                        }
                    }
                    break;
                case CritterEventName.StartJump:
                case CritterEventName.StartDizzyJump:
                    Critter.StartJumpAnimationCoroutine();
                    break;
                case CritterEventName.VFXDizzyStart:
                    StartEffect(true);
                    break;
                case CritterEventName.VFXDizzyStop:
                    StartEffect(false);
                    break;
            }
        }

        public string GetIdleAnimationClipName()
        {
            var rnd = new System.Random();
            var value = rnd.Next(MaxPercentage) + 1;
            // IdleAnimationClips must be non-empty, since First throws on an empty list.
            return value < IdleChance ? IdleAnimationClips.First() : IdleAnimationClips.RandomElement(); //idle with chance
        }
    }
}
