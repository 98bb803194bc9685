/*
 * Copies the tag name chosen by a TagNameProvider onto a Tag, either immediately or after a delay
 * through a DelayedAction attached to the same game object. When Tag or the provider is missing,
 * the update is skipped and the validator logs an assert.
 */
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using static Ixtarex.Engine.Component;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/TagNameController")]
    public class TagNameController : Component, IFastAccess
    {
        public Tag Tag { get; set; }
        public TagNameProvider TagNameProvider { get; set; }

        [Exposed]
        public void ScheduleUpdateTagName(Time delay)
        {
            DelayedAction.AddComponent(GameObject, delay, UpdateTagName);
        }

        [Exposed]
        public void UpdateTagName()
        {
            if (Validate())
            {
                // The provider returns an empty string when its own checks fail, so the tag can be
                // set to empty here.
                Tag.TagName = TagNameProvider.TagName;
            }
        }

        bool Validate()
        {
            Validator validator = new Validator
            {
                FileName = "TagNameController",
                ValidateTargets = new NullValidateTarget[]
                {
                    new NullValidateTarget { Target = Tag, TargetName = nameof(Tag) },
                    new NullValidateTarget { Target = TagNameProvider, TargetName = nameof(TagNameProvider) }
                }
            };
            return validator.ValidateAndLogAssert();
        }
    }
}
