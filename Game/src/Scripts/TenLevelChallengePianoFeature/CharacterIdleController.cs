/*
 * Switches a character between its normal idle loop and a celebration by reusing the animation
 * activator's single idle clip slot.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.VSS;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/CharacterIdleController")]
    public class CharacterIdleController : Component
    {
        public AnimationActivator AnimationActivator { get; set; }
        public RandomIdleAnimationPlayer RandomIdleAnimationPlayer { get; set; }
        public string IdleClipName { get; set; }
        public string CelebrateClipName { get; set; }

        public void PlayIdle()
        {
            // The clip name has to be assigned before PlayIdleClip, which plays whatever name is
            // currently in the slot.
            AnimationActivator.IdleClipName = IdleClipName;
            AnimationActivator.PlayIdleClip();
            RandomIdleAnimationPlayer.Enabled = true;
        }

        public void PlayCelebrate()
        {
            AnimationActivator.IdleClipName = CelebrateClipName;
            AnimationActivator.PlayIdleClip();
            // The random idle player stays off while celebrating until PlayIdle turns it back on.
            RandomIdleAnimationPlayer.Enabled = false;
        }
    }
}
