/*
 * Adds the object to move, and the wait before the move starts, to the inherited node position
 * settings.
 */
using Game.Transitions;
using Ixtarex.Engine;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/PositionTransitioningSettings")]
    public class PositionTransitioningSettings : AbsoluteNodePositionSettings
    {
        public GameObject Target { get; set; }
        public Time Delay { get; set; }
    }
}
