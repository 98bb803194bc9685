/*
 * Writes one named property of a MaterialComponent from a stored value, and can read that property
 * back.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    [Component("Scripts/LevelMechanics/ColorMixer/MaterialPropertyHandler")]
    public class MaterialPropertyHandler : IMaterialPropertyHandler
    {
        public MaterialComponent MaterialComponent { get; set; }
        public string MaterialPropertyName { get; set; }
        public override object MaterialPropertyValue { get; set; }

        [Verb]
        public override void UpdateMaterialComponentProperty()
        {
            // Does nothing when no MaterialComponent is set. Any exception thrown while setting
            // the property is caught and discarded, so callers never see a failure.
            try
            {
                MaterialComponent?.SetPropertyValue(MaterialPropertyName, MaterialPropertyValue);
            }
            catch (Exception)
            {
            }
        }

        public object GetMaterialComponentPropertyValue()
        {
            // Returns null when no MaterialComponent is set.
            return MaterialComponent?.GetPropertyValue(MaterialPropertyName);
        }
    }
}
