/*
 * Shared base for components that pick an item and create its tile. Subclasses load their data in
 * Init, pick ItemData in GenerateTileData, and build the object in Generate, using
 * RandomizePosition to place it.
 */
using Game.DataTables;
using Ixtarex.Engine;

namespace Game.Scripts.TileGenerators
{
    public abstract class TileGenerator : Component
    {
        public abstract GameObject Generate(BoxCollider2D spawnArea = null);

        public abstract ItemData GenerateTileData();

        public abstract void Init(string tableName);

        protected static Vector3 RandomizePosition(BoxCollider2D spawnArea)
        {
            if (spawnArea == null)
            {
                return Vector3.Zero;
            }

            // Example: a size of 4×2 with offset (1, 0) gives X from -1 to 3 and Y from -1 to 1. Z
            // stays 0, and a null area yields the origin.
            Vector2 halfSize = spawnArea.Size / 2f;

            return new Vector3(
                Random.Range(-halfSize.X, halfSize.X, RandomType.TileGenerator) + spawnArea.Offset.X,
                Random.Range(-halfSize.Y, halfSize.Y, RandomType.TileGenerator) + spawnArea.Offset.Y,
                0f);
        }
    }
}
