/*
 * Drives a row of milestone animators from a claim count: animators below the count show as
 * claimed, the rest as locked. Setting ClaimCount snaps every animator to its settled state
 * without waiting. AnimateToClaimCount plays the transition first, with an unlock animation and
 * sound on the newest milestone, and only afterwards commits the count. That commit replays
 * everything instantly, which swaps the unlock animation for the claimed one. Animator position in
 * the list is the milestone index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.VSS;
using Game.Utils;
using Ixtarex.Util;

namespace Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent.ProgressBar
{
    [Component("Social Events/10 Level Challenge/Progress Bar/Milestone Controller")]
    public class MilestoneController : Component
    {
        public int ClaimCount
        {
            get => claimCount;
            set
            {
                claimCount = value;
                // Not awaited, so the setter returns while the animations are still playing.
                PlayAnimations(claimCount, instantly: true).FireAndForget();
            }
        }

        [AllowNull] public List<EmbeddedAnimatorComponent> MilestoneAnimators { get; set; } = new List<EmbeddedAnimatorComponent>();
        [AllowNull] public List<GameObject> LabelAnchors { get; set; } = new List<GameObject>();
        [AllowNull] public string ClaimedAnimationName { get; set; } = "collected_reward";
        [AllowNull] public string LockedAnimationName { get; set; } = "locked_reward";
        [AllowNull] public string UnlockAnimationName { get; set; } = "unlock_reward";

        private int claimCount = 0;

        public async Task AnimateToClaimCount(int claimCount)
        {
            if (claimCount != ClaimCount)
            {
                await PlayAnimations(claimCount, playAudio: true);
                // Set after the await so the settled state replaces the unlock animation only once
                // the transition has finished.
                ClaimCount = claimCount;
            }
        }

        private Task PlayAnimations(int claimCount, bool instantly = false, bool playAudio = false)
        {
            // Every animator is animated at once, and the returned task completes when all of them
            // have finished.
            IEnumerable<Task> animationTasks = MilestoneAnimators.Select((animator, index) => PlayAnimation(animator, index, claimCount, instantly: instantly, playAudio: playAudio));
            return Task.WhenAll(animationTasks);
        }

        private Task PlayAnimation(EmbeddedAnimatorComponent animator, int animatorIndex, int claimCount, bool instantly = false, bool playAudio = false)
        {
            State state;
            // Only index claimCount-1 unlocks. Jumping from 1 to 3 unlocks index 2, while index 1
            // goes straight to claimed. A count of 0 matches no index, so every animator is
            // locked.
            if (!instantly && animatorIndex == claimCount - 1)
            {
                state = State.Unlock;
            }
            else if (animatorIndex < claimCount)
            {
                state = State.Claimed;
            }
            else
            {
                state = State.Locked;
            }

            if (playAudio)
            {
                PlayAnimationAudio(state);
            }

            return PlayAnimation(animator, state);
        }

        private Task PlayAnimation(EmbeddedAnimatorComponent animator, State state)
        {
            string animationName = AnimationName(state);
            return animator.PlayAnimation(animationName);
        }

        private string AnimationName(State state)
        {
            switch (state)
            {
                // Any unrecognized state falls back to the locked animation.
                default:
                case State.Locked:
                    return LockedAnimationName;
                case State.Unlock:
                    return UnlockAnimationName;
                case State.Claimed:
                    return ClaimedAnimationName;
            }
        }

        private void PlayAnimationAudio(State state)
        {
            // If the world has no audio component, the sound is skipped silently; only the unlock
            // state has a sound.
            var audioGlobalActor = base.World.GetGlobalComponent<AudioGlobalActorComponent>();

            switch (state)
            {
                case State.Unlock:
                    audioGlobalActor?.StartAction("sfx_ui_challenge_gainlevel_reward_shining");
                    break;
            }
        }
        private enum State
        {
            Locked,
            Unlock,
            Claimed
        }
    }
}
