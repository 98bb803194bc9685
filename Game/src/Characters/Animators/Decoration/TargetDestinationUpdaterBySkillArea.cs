/*
 * When a cluster activates, retargets the character animation to the skill area's world position
 * if the skill has an area of effect, and keeps the current target destination otherwise.
 */
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/TargetDestinationUpdaterBySkillArea")]
    public class TargetDestinationUpdaterBySkillArea : Decorator
    {
        public override void OnSkillClusterActivated(Cluster cluster)
        {
            CharacterAnimationController.TargetDestinationAbsolute =
                CharacterAnimationController.HasAreaOfEffect()
                    ? CharacterAnimationController.GetSkillAreaWorldPosition()
                    : CharacterAnimationController.TargetDestinationAbsolute;
        }
    }
}
