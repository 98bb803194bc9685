/*
 * On skill activation, runs base handling, sets the safe area with offsets, targets the cluster's
 * first tile, uses one flyer and hides the force field. When the skill-ready event arrives, the
 * force field is shown again and its activator gets the start event.
 */
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Characters.Animators
{
    [Component(@"Animations/CharacterAnimationController/Violet", Target = ComponentTarget.GameObject, AllowMultiple = false)]
    public class VioletAnimationController : CharacterAnimationController
    {

        public Vector3 MagicOffsetTop { get; set; } = new Vector3(0, 0, 0);
        public Vector3 MagicOffsetBottom { get; set; } = new Vector3(0, -30, 0);

        public GameObject ForceField { get; set; }

        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            base.OnSkillClusterActivated(cluster);
            var safeArea = this.World.GetGlobalComponent<Level>().SafeArea;
            SafeAreaMax = safeArea.MaxEdge + MagicOffsetTop;
            // The default bottom offset lowers the safe area's lower edge by 30.
            SafeAreaMin = safeArea.MinEdge + MagicOffsetBottom;
            TargetDestinationAbsolute = cluster.FirstTile.GameObject.WorldPosition;
            if (ForceField != null)
            {
                // Hidden from activation until the skill-ready event turns it back on.
                ForceField.Enabled = false;
            }
            FlyerCount = 1;
        }

        protected override void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            base.Animator_EventHandlers(sender, e);
            switch (e.Name)
            {
                case EventSkillReady:
                    {
                        if (ForceField != null)
                        {
                            ForceField.Enabled = true;
                            // The force field must carry an AnimationActivator for its start
                            // animation to trigger.
                            ForceField.GetComponent<AnimationActivator>().TriggerEvent("start", 0);
                        }
                        break;
                    }
            }
        }
    }
}
