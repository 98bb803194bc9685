/*
 * Loads a shader file as a temporary material only to read the material file name it resolves to,
 * then disposes that material on the render thread.
 */
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Grayout
{
    public static class GrayoutUtils
    {
        public static string BdaeFileNameToMaterialFileName(string bdaeFileName)
        {
            Material m = Material.FromFile(bdaeFileName);
            string fileName = m.FileName;
            m.DisposeOnRenderThread();
            return fileName;
        }
    }
}
