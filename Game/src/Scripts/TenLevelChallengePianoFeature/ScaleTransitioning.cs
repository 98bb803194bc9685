/*
 * Changes a target's local scale from FromNode to ToNode after a delay. Init copies the start
 * node's local scale at once. Start schedules Build after Settings.Delay, and Build runs a scale
 * transition with the inherited duration and easing function.
 */
using Game.Transitions;
using Game.Transitions.Builder;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/ScaleTransitioning")]
    public class ScaleTransitioning : Transitioning<ScaleTransitioningSettings>
    {
        [Verb]
        public override void Init()
        {
            Settings.Target.LocalScale = Settings.FromNode.LocalScale;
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

        private IScaleTransitioningBuilder GetBuilder()
        {
            return Game.Transitions.Transitioning.Builder.Scale(Settings.Target)
                .From(Settings.FromNode).To(Settings.ToNode)
                .Duration(Settings.Duration).Ease(Settings.EaseBaseFunction);
        }
    }
}
