/*
 * Picks the ScaleTransitioning whose inclusive range contains a key distance, for Movement.
 */
using Ixtarex.Engine;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/ScaleTransitioningSelector")]
    public class ScaleTransitioningSelector : ComponentSelector<ScaleTransitioning>
    {
    }
}
