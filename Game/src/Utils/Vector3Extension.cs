/*
 * Sign-flip helpers for Vector3. Mirrored negates all three components, a reflection through the
 * origin, while MirroredX, MirroredY and MirroredZ negate one axis and keep the other two through
 * WithX, WithY and WithZ.
 */
using Ixtarex.Engine;

namespace Game.Utils
{
    public static class Vector3Extension
    {
        public static Vector3 Mirrored(this Vector3 vector)
        {
            return new Vector3(-vector.X, -vector.Y, -vector.Z);
        }

        public static Vector3 MirroredX(this Vector3 vector)
        {
            return vector.WithX(-vector.X);
        }

        public static Vector3 MirroredY(this Vector3 vector)
        {
            return vector.WithY(-vector.Y);
        }

        public static Vector3 MirroredZ(this Vector3 vector)
        {
            return vector.WithZ(-vector.Z);
        }
    }
}
