/*
 * Derives the book's current color from a destructible item's health and a symbol-color list held
 * in a DataContainer. ColorIndex maps the health to a position counted from the end of the list
 * and clamps it into range. Color then looks up the list at that index, and returns BallColor.None
 * when either reference is null.
 */
using Game.Scripts.Destructible;
using Game.Utils;
using Ixtarex.Engine;
using System.Collections.Generic;
using static Game.Utils.BallColorUtils;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/ColorProvider")]
    public class ColorProvider : Component
    {
        public DestructibleItem DestructibleItem { get; set; }

        public DataContainer DataContainer { get; set; }

        public BallColor Color => Validate() ? SymbolColors[ColorIndex] : BallColor.None;

        public int ColorIndex
        {
            get
            {
                if (!Validate())
                {
                    return ValidateColorIndex();
                }

                // Assuming balls start at health 1.
                int layerIndex = DestructibleItem.CurrentHealth - 1;
                // Reversing colors to be in the same order as balls in container
                int reversedIndex = SymbolColors.Count - layerIndex;
                int validatedIndex = ValidateColorIndex(reversedIndex);

                return validatedIndex;
            }
        }

        public List<BallColor> SymbolColors => DataContainer.Data.SymbolColors;

        private bool Validate()
        {
            Validator validator = new Validator
            {
                FileName = "TagNameController",
                ValidateTargets = new[]
                {
                    new NullValidateTarget { Target = DestructibleItem , TargetName = nameof(DestructibleItem) },
                    new NullValidateTarget { Target = DataContainer , TargetName = nameof(DataContainer) },
                }
            };

            return validator.ValidateAndLogAssert();
        }

        /// <summary>
        /// For a non-empty list, this keeps the index between 0 and Count - 1, so the lookup in
        /// Color stays in bounds.
        /// </summary>
        private int ValidateColorIndex(int value = 0) => GameMath.Clamp(value, 0, SymbolColors.Count - 1);
    }
}
