// Stand-in for the Ixtarex engine's Curve (keyframed scalar curve; native engine library absent).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public enum CurveInterpolation
    {
        Linear,
        Constant,
        Cosine,
        Hermite,
        CatmullRom,
        Bezier,
    }

    public enum KeyframeInterpolationMode
    {
        Constant,
        Linear,
        AutomaticTangents,
        ManualTangents,
    }

    public struct CurveKey
    {
        public Vector2 Value;
        public CurveInterpolation Interpolation;

        public CurveKey(Vector2 value, CurveInterpolation interpolation) { Value = value; Interpolation = interpolation; }
    }

    // Keys are kept sorted by Value.X; Evaluate(x) returns Y. The interpolation of a key applies up to the next key.
    public class Curve : IEnumerable<CurveKey>
    {
        readonly List<CurveKey> keys = new List<CurveKey>();

        public int Count => keys.Count;
        public CurveKey this[int index] { get { return keys[index]; } set { keys[index] = value; } }

        public void Add(Vector2 value, CurveInterpolation interpolation = CurveInterpolation.Linear)
        {
            int i = keys.Count;
            while (i > 0 && keys[i - 1].Value.X > value.X)
                i--;
            keys.Insert(i, new CurveKey(value, interpolation));
        }

        public void Add(float x, float y, CurveInterpolation interpolation = CurveInterpolation.Linear) => Add(new Vector2(x, y), interpolation);
        public void Clear() => keys.Clear();
        public void RemoveAt(int index) => keys.RemoveAt(index);

        public float Evaluate(float x)
        {
            int n = keys.Count;
            if (n == 0)
                return 0f;
            if (x <= keys[0].Value.X)
                return keys[0].Value.Y;
            if (x >= keys[n - 1].Value.X)
                return keys[n - 1].Value.Y;
            int i = 0;
            while (keys[i + 1].Value.X < x)
                i++;
            Vector2 p0 = keys[i].Value, p1 = keys[i + 1].Value;
            float dx = p1.X - p0.X;
            if (dx <= 0f)
                return p1.Y;
            float t = (x - p0.X) / dx;
            switch (keys[i].Interpolation)
            {
                case CurveInterpolation.Constant:
                    return p0.Y;
                case CurveInterpolation.Cosine:
                    return p0.Y + (p1.Y - p0.Y) * (1f - (float)Math.Cos(t * Math.PI)) * 0.5f;
                case CurveInterpolation.Hermite:
                    return Hermite(p0.Y, 0f, p1.Y, 0f, t);
                case CurveInterpolation.CatmullRom:
                case CurveInterpolation.Bezier:
                    return Hermite(p0.Y, Slope(i) * dx, p1.Y, Slope(i + 1) * dx, t);
                default:
                    return p0.Y + (p1.Y - p0.Y) * t;
            }
        }

        // Catmull-Rom style slope (dy/dx) at key i; one-sided at the ends.
        float Slope(int i)
        {
            Vector2 a = keys[Math.Max(0, i - 1)].Value, b = keys[Math.Min(keys.Count - 1, i + 1)].Value;
            return b.X > a.X ? (b.Y - a.Y) / (b.X - a.X) : 0f;
        }

        static float Hermite(float y0, float m0, float y1, float m1, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * y0 + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * y1 + (t3 - t2) * m1;
        }

        public IEnumerator<CurveKey> GetEnumerator() => keys.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => keys.GetEnumerator();
    }
}
