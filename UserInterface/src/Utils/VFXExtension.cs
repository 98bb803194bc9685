/*
 * Maps a world position into the VFX parent's local space, returning Vector2.Zero when the VFX is
 * missing or destroyed.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using VFX = Ixtarex.Engine.UI.VFX.VFX;

namespace UserInterface.Utils
{
    public static class VFXExtension
    {
        public static Vector2 WorldToVFXLocal(this VFX vfx, Vector3 pos)
        {
            return vfx?.GameObject?.Destroyed == false ? vfx.Parent.WorldToLocal(pos) : Vector2.Zero;
        }
    }
}
