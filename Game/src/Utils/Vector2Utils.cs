/*
 * Per-component interpolation helpers for Vector2. Lerp blends each axis with its own factor,
 * InvLerp recovers those factors from a value, and InvLerpClamped limits them to the 0 to 1 range.
 * For example, InvLerp((0,0), (10,20), (5,5)) gives (0.5, 0.25).
 */
using Ixtarex.Engine;

namespace Game.Utils
{
    public static class Vector2Utils
    {
        public static Vector2 Lerp(Vector2 a, Vector2 b, Vector2 t)
        {
            return new Vector2(GameMath.Lerp(a.X, b.X, t.X), GameMath.Lerp(a.Y, b.Y, t.Y));
        }

        public static Vector2 InvLerp(Vector2 a, Vector2 b, Vector2 value)
        {
            return (value - a) / (b - a);
        }

        public static Vector2 InvLerpClamped(Vector2 a, Vector2 b, Vector2 value)
        {
            return Clamp01(InvLerp(a, b, value));
        }

        public static Vector2 Clamp01(Vector2 value)
        {
            return Clamp(value, Vector2.Zero, Vector2.One);
        }

        public static Vector2 Clamp(Vector2 value, Vector2 min, Vector2 max)
        {
            return new Vector2(GameMath.Clamp(value.X, min.X, max.X), GameMath.Clamp(value.Y, min.Y, max.Y));
        }
    }
}
