/*
 * Moves a target's world position from FromNode to ToNode after a delay. Init snaps the target to
 * the start node at once. Start schedules Build on this object after Settings.Delay. Build then
 * runs a world-space position transition with the inherited duration and easing.
 */
using Game.Transitions;
using Game.Transitions.Builder;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/PositionTransitioning")]
    public class PositionTransitioning : Transitioning<PositionTransitioningSettings>
    {
        [Verb]
        public override void Init()
        {
            Settings.Target.WorldPosition = Settings.FromNode.WorldPosition;
        }
        
        [Verb]
        public override void Start()
        {
            DelayedAction.AddComponent(GameObject, Settings.Delay, Build, false);
        }

        private void Build()
        {
            var builder = GetBuilder();
            builder.Build();
        }

        private IPositionTransitioningBuilder GetBuilder()
        {
            return Game.Transitions.Transitioning.Builder
                    .Position(Settings.Target, ReferenceMode.World)
                .From(Settings.FromNode).To(Settings.ToNode)
                .Duration(Settings.Duration).Ease(Settings.EaseBaseFunction, Settings.EaseDirection);
        }
    }
}
