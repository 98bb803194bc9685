/*
 * Plays a key's press or release by setting the embedded animator's current clip to the name found
 * at CurrentKeyPositionIndex in the matching PianoClipNames list.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component(menuPath: "Scripts/TenLevelChallenge/PianoController")]
    public class PianoController : Component, IFastAccess
    {
        public EmbeddedAnimatorComponent Animator { get; set; }
        public PianoClipNames ClipNames { get; set; }
        public int CurrentKeyPositionIndex { get; set; }

        [Verb]
        public void PressCurrentKey()
        {
            // The index must be within the list's bounds or the indexer throws; PianoFeature sets
            // it just before each call.
            var clipName = ClipNames.KeyDownClipNames[CurrentKeyPositionIndex];
            Animator.CurrentClipName = clipName;
        }

        [Verb]
        public void ReleaseCurrentKey()
        {
            var clipName = ClipNames.KeyUpClipNames[CurrentKeyPositionIndex];
            Animator.CurrentClipName = clipName;
        }
    }
}
