/*
 * Sets fade-to-colour shader parameters on a material, but only when its technique modifiers
 * include FadeToColor. The colour goes to FadeColour as a Vector3 and its alpha to FadeRatio.
 */
using Ixtarex.Engine;

namespace Game.Utils {

    public static class MaterialComponentExtension
    {
        public static void SetFadeToColorShaderParam(this MaterialComponent material, Color color)
        {
            if (material.Material.TechniqueModifiers.TryGetValue("FadeToColor", out var _)
            ) {
                material.SetPropertyValue("FadeColour", color.ToVector3());
                material.SetPropertyValue("FadeRatio", color.A);
            }
        }
    }
}
