/*
 * On skill activation, highlights the cluster, adjusts the safe area, attaches a sleigh object and
 * spawns area VFX; the sleigh is removed when the animator reports the skill-use-ended event. The
 * sleigh field holds the one live sleigh, so a new activation destroys any earlier sleigh before
 * making another.
 */
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Kristof")]
    public class KristofAnimationController : CharacterAnimationController
    {
        private GameObject sleigh = null;

        // Safe area offsets when flying
        public Vector3 MagicOffsetTop { get; set; } = new Vector3(0, 0, 0);
        public Vector3 MagicOffsetBottom { get; set; } = new Vector3(0, -30, 0);

        // Sleigh
        public string SleighTemplate { get; set; }
        public List<string> FXTemplates { get; set; } = new List<string>();

        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            HighlightTiles(cluster);

            // Safe area dimensions
            AxisBox3 areaBox = World.GetGlobalComponent<Level>().SafeArea;
            SafeAreaMax = areaBox.MaxEdge + MagicOffsetTop;
            // The default bottom offset of -30 on Y moves the lower edge of the safe area down.
            SafeAreaMin = areaBox.MinEdge + MagicOffsetBottom;

            if (CharacterSkill is IAreaSkill areaSkill)
            {
                // Skills that are not area skills leave TargetDestinationAbsolute as it was.
                TargetDestinationAbsolute = areaSkill.AreaOfEffect.GetFirstAreaPosition();
            }

            // A sleigh left from an earlier activation is removed before a new one is made.
            sleigh?.Destroy();

            // sleigh creation
            sleigh = GameObject.GetChildByName("sleigh_main_node", true)?.AddGameObjectFromFile(SleighTemplate);

            // fx creation
            FXTemplates.ForEach(fx =>
            {
                World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(
                    fx,
                    TargetDestinationAbsolute.WithX(0), // We do not care about what the X was (get rid of the offset), our Y is important
                    null
                );
            });
        }

        protected override void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            base.Animator_EventHandlers(sender, e);

            // Base handling runs first; afterwards the field is cleared so the next activation
            // does not destroy the sleigh again.
            if (e.Name == EventSkillUseEnded)
            {
                sleigh?.Destroy();
                sleigh = null;
            }
        }
    }
}
