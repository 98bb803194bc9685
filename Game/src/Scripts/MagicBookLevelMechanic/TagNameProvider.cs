/*
 * Maps the ball color reported by a ColorProvider to a tag name stored in a by-color container and
 * exposes it as a string. Each read of TagName validates first. It returns an empty string if
 * either reference is missing or the container has no entry for the current color.
 */
using Game.Scripts.ColorMixerLevelMechanic;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Ixtarex.Engine.Component;
using static Game.Utils.BallColorUtils;
using Game.Components;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/TagNameProvider")]
    public class TagNameProvider : Component, IFastAccess
    {
        public ColorProvider ColorProvider { get; set; }
        public ValueByBallColorContainer TagNameByBallColorContainer { get; set; }
        BallColor Color => ColorProvider.Color;

        public string TagName
        {
            get {
                if (!Validate())
                {
                    return string.Empty;
                }

                // The stored value is turned into text with ToString, so the container's value
                // type does not have to be a string.
                var tagname = TagNameByBallColorContainer.GetValueByBallColor(Color);
                return tagname.ToString();
            }
        }

        bool Validate()
        {
            Validator validator = new Validator
            {
                FileName = "TagNameController",
                ValidateTargets = new ValidateTarget[]
                {
                    new NullValidateTarget { Target = ColorProvider, TargetName = nameof(ColorProvider) },
                    new NullValidateTarget { Target = TagNameByBallColorContainer, TargetName = nameof(TagNameByBallColorContainer) },
                    new ValidateTarget
                    {
                        Test = ColorProvider == null || TagNameByBallColorContainer == null || TagNameByBallColorContainer.ContainsBallColor(Color),
                        Text = nameof(TagNameByBallColorContainer.ContainsBallColor) + $" {ColorProvider?.Color} is false",
                    }
                }
            };
            return validator.ValidateAndLogAssert();
        }
    }
}
