/*
 * Generic table row pairing an id with an integer weight and an enabled-in-container flag.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables
{
    public class WeightedElement<T> : GenericElement<T>
    {
        public T Id { get; set; }

        public int Weight { get; set; }

        public bool EnabledInContainer { get; set; }
    }
}
