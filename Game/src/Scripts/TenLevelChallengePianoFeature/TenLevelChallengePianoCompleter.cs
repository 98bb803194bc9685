/*
 * Switches between a completed state, with the character celebrating and the completion effect
 * shown, and an incomplete state, with the character idle and the effect hidden.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component(menuPath: "Scripts/TenLevelChallenge/TenLevelChallengePianoCompleter")]
    public class TenLevelChallengePianoCompleter : Component, IFastAccess
    {
        public CharacterIdleController CharacterIdleController { get; set; }
        public GameObject PianoCompletedFx { get; set; }

        /// <summary>
        /// Starts false, so SetIncompleted before any SetCompleted does nothing. Repeated calls in
        /// the same state are ignored, so animations restart only on a real change.
        /// </summary>
        bool isCompleted = false;

        public void SetCompleted()
        {
            if (isCompleted)
            {
                return;
            }
            isCompleted = true;

            CharacterIdleController.PlayCelebrate();
            PianoCompletedFx.Enabled = true;
        }

        public void SetIncompleted()
        {
            if (!isCompleted)
            {
                return;
            }
            isCompleted = false;

            CharacterIdleController.PlayIdle();
            PianoCompletedFx.Enabled = false;
        }
    }
}
