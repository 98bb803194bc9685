/*
 * Exposes collection settings and entries, and accepts a callback that supplies an (int, float)
 * displacement pair on demand.
 */
using System;
using System.Collections;
using Game.Components;

namespace Game.Scripts
{
    public interface ICollectionManager
    {
        Collection.Settings CollectionSettings { get; }
        ICollection Entries { get; }
        void SetDisplacementGetter(Func<Tuple<int, float>> displacementGetter);
    }
}
