// Stand-in for the Ixtarex engine's GlitchRemoveUnusedFilter (native engine library absent).
using System;

namespace Ixtarex.Engine.Glitch
{
    [Flags]
    public enum GlitchRemoveUnusedFilter : uint
    {
        None = 0,
        Textures = 1,
        Materials = 2,
        Meshes = 4,
        Animations = 8,
        All = 0xffffffff,
    }
}
