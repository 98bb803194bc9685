/*
 * Supplies an action applied to a visual effect's game object.
 */
using System;
using Ixtarex.Engine;

namespace Game.Scripts.VfxModifier
{
    public interface IVfxModifier
    {
        Action<GameObject> Action { get; }
    }
}
