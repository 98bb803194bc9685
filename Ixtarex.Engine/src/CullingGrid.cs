/*
 * Buckets PvsManager.ObjectInfo items into square cells of a 2D grid, keyed by the floored cell
 * coordinates of a position that a caller-supplied selector computes for each item. Add files an
 * item under its cell, and the lookups return the list for a position or key, or null when no item
 * has landed there. Changing the cell size or the selector rebuilds every bucket, because each key
 * depends on both.
 */
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public class CullingGrid
    {
        private float cellSize;
        /// <summary>
        /// Only cells that have received at least one item get an entry, and Add creates each list
        /// lazily.
        /// </summary>
        private Dictionary<Key, List<PvsManager.ObjectInfo>> cells;
        /// <summary>
        /// Called on every Add, including the re-adds done by Recell, so it must give a stable
        /// position for a given item.
        /// </summary>
        private Func<PvsManager.ObjectInfo, Vector2> positionSelector;

        public CullingGrid(float cellSize, Func<PvsManager.ObjectInfo, Vector2> positionSelector)
        {
            this.cellSize = cellSize;
            this.positionSelector = positionSelector;
            cells = new Dictionary<Key, List<PvsManager.ObjectInfo>>();
        }

        public float CellSize
        {
            get => cellSize;
            set
            {
                if (cellSize != value)
                {
                    cellSize = value;
                    Recell();
                }
            }
        }

        public void Add(PvsManager.ObjectInfo value)
        {
            var position = positionSelector(value);
            var key = new Key(position, CellSize);
            if (cells.ContainsKey(key))
            {
                cells[key].Add(value);
            }
            else
            {
                cells.Add(key, new List<PvsManager.ObjectInfo> { value });
            }
        }

        public IEnumerable<PvsManager.ObjectInfo> GetValues(Vector2 position)
        {
            var key = new Key(position, CellSize);
            // TryGetValue leaves values null on a miss, so callers must handle a null result for
            // empty cells.
            cells.TryGetValue(key, out var values);
            return values;
        }

        public List<PvsManager.ObjectInfo> GetValues(Key key)
        {
            cells.TryGetValue(key, out var values);
            return values;
        }

        public bool HasCell(Vector2 position)
        {
            var key = new Key(position, CellSize);
            return cells.ContainsKey(key);
        }

        public Func<PvsManager.ObjectInfo, Vector2> PositionSelector
        {
            get => positionSelector;
            set
            {
                // Uses delegate equality, so assigning an equal delegate skips the rebuild.
                if (positionSelector != value)
                {
                    positionSelector = value;
                    Recell();
                }
            }
        }

        public IEnumerable<PvsManager.ObjectInfo> AllPoints => cells.Values.SelectMany(x => x);

        private void Recell()
        {
            // The old dictionary is set aside first because Add writes into cells, and adding to
            // the dictionary being enumerated would modify it mid-iteration.
            var oldValues = cells;
            cells = new Dictionary<Key, List<PvsManager.ObjectInfo>>();
            foreach (var item in oldValues.Values.SelectMany(x => x))
                Add(item);
        }

        public void TrimExcess()
        {
            cells.Values.ForEach(l => l.TrimExcess());
        }

        public struct Key : IEquatable<Key>
        {
            public int X, Y;
            public Key(Vector2 position, float cellSize)
            {
                // With cellSize 10, a position of (25, -3) divides to (2.5, -0.3) before
                // GameMath.FloorInt turns each part into a cell index.
                X = GameMath.FloorInt(position.X / cellSize);
                Y = GameMath.FloorInt(position.Y / cellSize);
            }

            public static void GetRangeEdgeKeys(AxisBox2 box, float cellSize, out Key minKey, out Key maxKey)
            {
                // Maps the box's two corners to keys the same way the constructor maps a position,
                // giving the corner cells of the range a caller can scan.
                var minKeyX = GameMath.FloorInt(box.MinEdge.X / cellSize);
                var minKeyY = GameMath.FloorInt(box.MinEdge.Y / cellSize);
                var maxKeyX = GameMath.FloorInt(box.MaxEdge.X / cellSize);
                var maxKeyY = GameMath.FloorInt(box.MaxEdge.Y / cellSize);
                minKey = new Key() { X = minKeyX, Y = minKeyY };
                maxKey = new Key() { X = maxKeyX, Y = maxKeyY };
            }

            public bool Equals(Key other)
            {
                return X == other.X && Y == other.Y;
            }

            public override int GetHashCode()
            {
                // For X 1 and Y 2 this gives 391 + 23 + 2 = 416; different keys can share a hash,
                // and Equals tells them apart.
                return 391 + 23 * X + Y;
            }
        }

    }
}
