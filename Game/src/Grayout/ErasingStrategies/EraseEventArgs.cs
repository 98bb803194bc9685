/*
 * Carries the object to erase and its materials. The materials are copied into a list, so a lazy
 * query runs once, at construction.
 */
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Grayout.ErasingStrategies
{
    public class EraseEventArgs : EventArgs
    {
        public GameObject GameObject { get; }
        public IReadOnlyList<Material> Materials { get; }

        public EraseEventArgs(GameObject gameObject, IEnumerable<Material> materials)
        {
            GameObject = gameObject;
            Materials = materials.ToList();
        }
    }
}
