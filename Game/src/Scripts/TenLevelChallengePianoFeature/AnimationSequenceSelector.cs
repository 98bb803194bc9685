/*
 * Picks an AnimationSequence for an integer, using ComponentSelector's inclusive ranges.
 */
using Ixtarex.Engine;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/AnimationSequenceSelector")]
    public class AnimationSequenceSelector : ComponentSelector<AnimationSequence>
    {
    }
}
