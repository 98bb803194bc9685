// Stand-in for the Ixtarex engine's CubicBezier (native engine library absent).
using System;

namespace Ixtarex.Engine
{
    public class CubicBezier
    {
        public Vector2 P0;
        public Vector2 P1;
        public Vector2 P2;
        public Vector2 P3;

        public Vector2 Evaluate(float t)
        {
            float u = 1f - t;
            return P0 * (u * u * u) + P1 * (3f * u * u * t) + P2 * (3f * u * t * t) + P3 * (t * t * t);
        }

        public Vector2 GetTangentValue(float t)
        {
            float u = 1f - t;
            return (P1 - P0) * (3f * u * u) + (P2 - P1) * (6f * u * t) + (P3 - P2) * (3f * t * t);
        }

        // Y at the given X, assuming X grows along the curve (keyframe time); found by bisection on t.
        public float GetY(float x)
        {
            float lo = 0f, hi = 1f, t = 0.5f;
            for (int i = 0; i < 32; i++)
            {
                t = (lo + hi) * 0.5f;
                if (Evaluate(t).X < x)
                    lo = t;
                else
                    hi = t;
            }
            return Evaluate(t).Y;
        }
    }
}
