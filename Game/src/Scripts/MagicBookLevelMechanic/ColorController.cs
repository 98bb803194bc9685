/*
 * Copies book appearance values from a ColorProvider onto a MaterialController: the book color,
 * the list of symbol colors, and a filled-symbol count. Each update can run at once or be
 * scheduled by attaching a DelayedAction to the same game object, which runs it after the given
 * delay. Every update first checks both references through Validate and makes no assignment if
 * either is null.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;
using Ixtarex.Engine;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/ColorController")]
    public class ColorController : Component
    {
        public MaterialController MaterialController { get; set; }

        public ColorProvider ColorProvider { get; set; }

        [Exposed]
        public void ScheduleUpdateBookColor(Time delay)
        {
            // The provider is read when the delayed action fires, not when it is scheduled, so
            // health changes made during the delay are reflected.
            DelayedAction.AddComponent(GameObject, delay, UpdateBookColor);
        }

        [Exposed]
        public void UpdateBookColor()
        {
            if (Validate())
            {
                MaterialController.BookColor = ColorProvider.Color;
            }
        }

        [Exposed]
        public void ScheduleUpdateBookSymbols(Time delay)
        {
            DelayedAction.AddComponent(GameObject, delay, UpdateBookSymbols);
        }

        [Exposed]
        public void UpdateBookSymbols()
        {
            if (Validate())
            {
                MaterialController.SymbolColors = ColorProvider.SymbolColors;
            }
        }

        [Exposed]
        public void ScheduleUpdateFilledSymbolCounts(Time delay)
        {
            DelayedAction.AddComponent(GameObject, delay, UpdateFilledSymbolCounts);
        }

        [Exposed]
        public void UpdateFilledSymbolCounts()
        {
            if (Validate())
            {
                // The count is the provider's clamped color index, not a color. With four symbol
                // colors and the item at health 2, the index is 3, so the count is 3.
                MaterialController.FilledSymbolCount = ColorProvider.ColorIndex;
            }
        }

        private bool Validate()
        {
            Validator validator = new Validator
            {
                FileName = "TagNameController",
                ValidateTargets = new[]
                {
                    new NullValidateTarget { Target = MaterialController, TargetName = nameof(MaterialController) },
                    new NullValidateTarget { Target = ColorProvider, TargetName = nameof(ColorProvider) },
                }
            };

            return validator.ValidateAndLogAssert();
        }
    }
}
