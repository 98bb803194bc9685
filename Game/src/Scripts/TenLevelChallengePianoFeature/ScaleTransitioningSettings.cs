/*
 * Adds the object to scale, and the wait before scaling starts, to the inherited node scale
 * settings.
 */
using Game.Transitions;
using Ixtarex.Engine;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/ScaleTransitioningSettings")]
    public class ScaleTransitioningSettings : AbsoluteNodeScaleSettings
    {
        public GameObject Target { get; set; }
        public Time Delay { get; set; }
    }
}
