/*
 * Creates a delayed visual effect at a position supplied by a callback.
 */
using System;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    public interface IVfxCreator
    {
        void CreateDelayedVfx(Func<Vector3> worldPositionProvider);
    }
}
