/*
 * Highlights the cluster and forces the animation clip named after the skill's first selected
 * area.
 */
using Game.Utils;
using Ixtarex.Engine;
using System.Linq;

namespace Game.Characters.Animators
{
    [Component( "Animations/CharacterAnimationController/Olaf", false )]
    public class OlafAnimationController : CharacterAnimationController
    {
        protected override void OnSkillClusterActivated( Scripts.TapLogic.Cluster cluster )
        {
            HighlightTiles( cluster );

            // Throws if the skill is not a PopAreaSkill or has no selected areas.
            ForcedAnimationClip = ( this.CharacterSkill as Scripts.CharacterSkills.PopAreaSkill ).AreaOfEffect.SelectedAreas.First().Name;
        }
    }
}
