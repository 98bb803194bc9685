/*
 * Pairs a 2D position with its index in the input array. Equality needs both to match, so input
 * points at the same position stay distinct, and the index is carried into the output triangles.
 */
using System;
using Ixtarex.Engine;

namespace Game.Utils.Triangulator
{
    internal struct Vertex
    {
        public readonly Vector2 Position;
        public readonly int Index;

        public Vertex(Vector2 position, int index)
        {
            Position = position;
            Index = index;
        }

        public override bool Equals(Object obj)
        {
            if (obj.GetType() != typeof(Vertex))
                return false;

            return Equals((Vertex) obj);
        }

        public bool Equals(Vertex obj) => obj.Position.Equals(Position) && obj.Index == Index;

        public override int GetHashCode()
        {
            unchecked
            {
                return (Position.GetHashCode() * 397) ^ Index;
            }
        }
    }
}
