/*
 * Picks the PositionTransitioning whose inclusive range contains a key distance, as Movement does.
 */
using Ixtarex.Engine;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/PositionTransitioningSelector")]
    public class PositionTransitioningSelector : ComponentSelector<PositionTransitioning>
    {
    }
}
