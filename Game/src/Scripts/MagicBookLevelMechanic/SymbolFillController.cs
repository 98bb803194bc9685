/*
 * Moves a symbol's fill level by setting the Y of a Vector2 material property to the fill or empty
 * offset from SymbolFillData, then pushing the value to the material. Fill and Empty change
 * nothing unless the property handler and fill data are set and the property currently holds a
 * Vector2.
 */
using Game.Scripts.ColorMixerLevelMechanic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/SymbolFillHandler")]
    public class SymbolFillController : Component
    {
        public MaterialPropertyHandler MaterialPropertyHandler { get; set; }
        public SymbolFillData FillData { get; set; }

        /// <summary>
        /// Read from the handler again on every access, so each check and cast sees its current
        /// value.
        /// </summary>
        object MaterialProperty => MaterialPropertyHandler.GetMaterialComponentPropertyValue();

        [Verb]
        public void Fill()
        {
            if (Validate())
            {
                SetMaterialPropertyVector2Y(FillData.FillOffset);
            }
        }

        [Verb]
        public void Empty()
        {
            if (Validate())

            {
                SetMaterialPropertyVector2Y(FillData.EmptyOffset);
            }
        }

        private bool Validate()
        {
            var hasMaterialPropertyHandler = MaterialPropertyHandler != null;
            var hasFillData = FillData != null;
            // The && short-circuits, so the property is never read through a null handler.
            var isMaterialPropertyVector2 = hasMaterialPropertyHandler && MaterialProperty is Vector2;

            var isValid = hasMaterialPropertyHandler && hasFillData && isMaterialPropertyVector2;

            if (Created && ! isValid)
            {
                Assert(
                    hasMaterialPropertyHandler,
                    hasFillData,
                    isMaterialPropertyVector2);
            }

            return isValid;
        }

        private void Assert(
            bool hasMaterialPropertyHandler,
            bool hasFillData,
            bool isMaterialPropertyVector2)
        {
        }

        private void SetMaterialPropertyVector2Y(float y)
        {
            // Validate has already confirmed the value is a Vector2, so this cast cannot fail.
            var vector2 = (Vector2) MaterialProperty;
            var newVector2 = vector2.WithY(y);

            // The value is stored first, then UpdateMaterialComponentProperty applies it to the
            // material.
            MaterialPropertyHandler.MaterialPropertyValue = newVector2;
            MaterialPropertyHandler.UpdateMaterialComponentProperty();
        }
    }
}
