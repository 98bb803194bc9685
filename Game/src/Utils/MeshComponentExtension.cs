/*
 * Turns the FadeToColor technique modifier of a mesh on or off by name.
 */
using Ixtarex.Engine;

namespace Game.Utils {
    public static class MeshComponentExtension
    {
        public static void SetFadeToColorEnabled(this MeshComponent mesh, bool enabled)
        {
            mesh.SetTechniqueModifierEnable("FadeToColor", enabled);
        }
    }
}
