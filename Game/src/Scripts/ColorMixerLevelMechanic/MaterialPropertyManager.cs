/*
 * Fans a single material property value out to a list of child IMaterialPropertyHandler instances,
 * so one color change can drive several materials; a child may itself be another manager.
 */
using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    [Ixtarex.Engine.Component("Scripts/LevelMechanics/ColorMixer/MaterialPropertyManager")]
    public class MaterialPropertyManager : IMaterialPropertyHandler
    {
        public List<IMaterialPropertyHandler> MaterialPropertyHandlers { get; set; }

        private object materialPropertyValue;
        public override object MaterialPropertyValue { get => materialPropertyValue; set => SetMaterialPropertyValue(value); }

        [Verb]
        public override void UpdateMaterialComponentProperty()
        {
            // A null list is treated as empty. Each child applies the value it last received, so
            // MaterialPropertyValue must be set before this is called.
            foreach (var e in MaterialPropertyHandlers ?? Enumerable.Empty<IMaterialPropertyHandler>())
            {
                e.UpdateMaterialComponentProperty();
            }
        }

        private void SetMaterialPropertyValue(object value)
        {
            // Kept locally so the getter returns the last value even when there are no children.
            materialPropertyValue = value;
            foreach (var e in MaterialPropertyHandlers ?? Enumerable.Empty<IMaterialPropertyHandler>())
            {
                e.MaterialPropertyValue = value;
            }
        }
    }
}
