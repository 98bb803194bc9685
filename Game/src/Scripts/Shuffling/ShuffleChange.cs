/*
 * Records, once at construction, the world positions of a shuffled tile and its target tile as 2D
 * points, plus the target tile itself.
 */
using Ixtarex.Engine;

namespace Game.Scripts.Shuffling
{
    public class ShuffleChange
    {
        public Vector2 StartPosition { get; set; }
        public Vector2 EndPosition { get; set; }
        public Tile endTile;
        public ShuffleChange(Tile start, Tile end)
        {
            endTile = end;
            StartPosition = new Vector2(start.GameObject.WorldPosition);
            EndPosition = new Vector2(end.GameObject.WorldPosition);
        }
    }
}
