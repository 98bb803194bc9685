using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Characters.Animators
{
    /// <summary>
    /// Character animation controller that, on skill use, highlights all the tiles under the target cluster.
    /// Also, it shakes the camera when the stomp event is raised.
    /// </summary>
    [Component("Animations/CharacterAnimationController/Donald")]
    public class DonaldAnimationController : CharacterAnimationController
	{
        public string ShakeClipName { get; set; } = "shake_donald";

        private Scripts.TapLogic.Cluster cluster = null;
        /// <summary>
        /// Without a character skill the cluster is neither stored nor highlighted.
        /// </summary>
        protected override void OnSkillClusterActivated(Scripts.TapLogic.Cluster cluster)
        {
            if (CharacterSkill != null)
            {
                this.cluster = cluster;
                HighlightTiles(cluster);
            }
        }

        protected override void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            base.Animator_EventHandlers(sender, e);
            switch (e.Name)
            {
                // The shake is tied to the animation's stomp event, not to skill activation, so it
                // lines up with the clip.
                case "stomp":
                    TrembleBalls();
                    break;
            }
        }

        private void TrembleBalls()
        {
            // A missing CameraShake component silently skips the shake.
            World.GetGlobalComponent<Components.CameraShake>()?.Shake(ShakeClipName);
        }
    }
}
