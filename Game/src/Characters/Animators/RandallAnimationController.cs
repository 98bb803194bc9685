/*
 * Recolors the character when the animator raises one of two configurable event names. The skill
 * event looks up a color by the paint skill's target tile tag and applies it. The default event
 * restores the default coloring. The colorer is initialized in OnStart, after base start, before
 * any event can use it.
 */
using Game.Characters.Animators.Decoration;
using Game.Characters.Animators.Randall;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Characters.Animators
{
    [Component(@"Animations/CharacterAnimationController/Randall", Target = ComponentTarget.GameObject, AllowMultiple = false)]
    public class RandallAnimationController : DecorableCharacterAnimationController
    {
        public string ColorToSkillEventName { get; set; }
        public string ColorToDefaultEventName { get; set; }

        public CharacterColorer CharacterColorer { get; set; }

        public ColorByTileTagDictionary ColorByTileTagDictionary { get; set; }

        public override void OnStart()
        {
            base.OnStart();
            CharacterColorer.Init();
        }

        protected override void Animator_EventHandlers_Base(object sender, AnimatorEventArgs eventArgs)
        {
            // Base handling runs first, then the color events are checked; an event matching
            // neither name only gets the base handling.
            base.Animator_EventHandlers_Base(sender, eventArgs);

            if (eventArgs.Name == ColorToSkillEventName)
            {
                ColorToSkill();
            }
            else if (eventArgs.Name == ColorToDefaultEventName)
            {
                ColorToDefault();
            }
        }

        private void ColorToSkill()
        {
            var skill = this.CharacterSkill as Scripts.CharacterSkills.PaintSkill;
            // The skill's target tag is the key into the tag-to-color dictionary, so the character
            // takes the color of the tiles it paints.
            string targetTag = skill.TargetTag;
            Color color = ColorByTileTagDictionary.GetColorByTileTag(targetTag);
            CharacterColorer.ColorCharacter(color);
        }

        private void ColorToDefault()
        {
            CharacterColorer.ColorCharacterToDefault();
        }
    }
}
