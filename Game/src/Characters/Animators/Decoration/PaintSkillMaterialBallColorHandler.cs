/*
 * Sets a material ball's color from the paint skill's target tag when a named animator event
 * fires. The controller's skill is read as a paint skill, its tag is mapped to a ball color, and
 * that color is pushed to the handler.
 */
using Game.Scripts.CharacterSkills;
using Game.Scripts.ColorMixerLevelMechanic;
using Game.Utils;
using Ixtarex.Engine;
using static Game.Utils.BallColorUtils;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/PaintSkillMaterialBallColorHandler", false)]
    public class PaintSkillMaterialBallColorHandler : Decorator
    {
        public MaterialBallColorHandler MaterialBallColorHandler { get; set; }
        public string TriggerEventName { get; set; }
        public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
        {
            if (eventArgs.Name == TriggerEventName)
            {
                UpdateBallColor();
            }
        }

        void UpdateBallColor()
        {
            // With no color handler assigned, the event is ignored and the skill is not read at
            // all.
            if (MaterialBallColorHandler == null)
            {
                return;
            }
            BallColor ballColor = GetBallColor();
            MaterialBallColorHandler.BallColor = ballColor;
        }

        BallColor GetBallColor()
        {
            var paintSkill = this.CharacterAnimationController.CharacterSkill as PaintSkill;
            string tagName = paintSkill.TargetTag;
            BallColor ballColor = GetBallColorByTagName(tagName);
            return ballColor;
        }
    }

}
