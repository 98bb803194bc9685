/*
 * A cluster member: its tile, collection delay, highlight flag, replacement name and end action.
 */
using Ixtarex.Engine;

namespace Game.Scripts.TapLogic
{
    public interface IClusterElement
    {
        Tile Tile { get; }
        Time CollectionDelay { get; }
        bool ShowHighlight { get; }
        string ReplaceTo { get; }
        EndingAction ActionOnEnd { get; }
    }
}
