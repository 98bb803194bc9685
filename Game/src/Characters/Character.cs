/*
 * Ties a character's data, skill and required tag to an optional animation controller. Setting
 * AnimationController calls SetCharacter(null) on the old controller before calling
 * SetCharacter(this) on the new one. The constructor subscribes to the skill's PropertyChanged
 * event, and a SkillScore change with enough skill points plays the skill-ready animation.
 */
using Game.Characters.Animators;
using Game.DataTables;
using Game.Scripts.CharacterSkills;
using Ixtarex.Engine;

namespace Game.Characters
{
    public class Character
    {
        public CharacterData Data { get; }
        public CharacterSkill Skill { get; }
        public string RequiredTag { get; }

        private CharacterAnimationController animationController;
        public CharacterAnimationController AnimationController
        {
            get { return animationController; }
            set
            {
                if (animationController != null)
                {
                    animationController.SetCharacter(null);
                }

                animationController = value;

                if (animationController != null)
                {
                    animationController.SetCharacter(this);
                }
            }
        }


        public Character(CharacterData data, CharacterSkill skill, string requiredTag)
        {
            Data = data;
            Skill = skill;
            RequiredTag = requiredTag;

            // Skill must not be null here, or the subscription throws.
            Skill.PropertyChanged += Skill_PropertyChanged;
        }

        private void Skill_PropertyChanged(Component sender, string propertyName)
        {
            switch (propertyName)
            {
                case "SkillScore":
                    // Fires on every SkillScore change while points suffice, not only when the
                    // threshold is first crossed; with no controller nothing plays.
                    if (Skill.HasEnoughSkillPoints())
                    {
                        AnimationController?.PlaySkillReady();
                    }
                    break;
            }
        }
    }
}
