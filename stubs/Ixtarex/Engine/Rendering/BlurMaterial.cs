// Stand-in for the Ixtarex engine's Gaussian blur helpers (kernel maths kept; drawing is a no-op; native engine library absent).
using System;

namespace Ixtarex.Engine
{
    public enum BlurAxis
    {
        Horizontal,
        Vertical,
    }

    // Gaussian kernel folded for linear sampling: neighbouring taps share one fetch between them.
    public class LinearGaussianKernel
    {
        public float Sigma { get; private set; }
        public int Size { get; private set; }
        public float Loss { get; private set; }
        public float[] Offsets { get; private set; }
        public float[] Weights { get; private set; }

        public static LinearGaussianKernel FromSigmaSize(float sigma, int size)
        {
            int radius = Math.Max(0, size / 2);
            double total = 0, inside = 0;
            int far = Math.Max(radius, (int)Math.Ceiling(sigma * 6f));
            var w = new double[radius + 1];
            for (int i = -far; i <= far; i++)
            {
                double g = sigma > 0f ? Math.Exp(-i * i / (2.0 * sigma * sigma)) : (i == 0 ? 1.0 : 0.0);
                total += g;
                if (Math.Abs(i) <= radius)
                {
                    inside += g;
                    w[Math.Abs(i)] = g;
                }
            }
            var k = new LinearGaussianKernel { Sigma = sigma, Size = radius * 2 + 1, Loss = (float)(1.0 - inside / total) };
            int pairs = (radius + 1) / 2;
            k.Offsets = new float[pairs + 1];
            k.Weights = new float[pairs + 1];
            k.Offsets[0] = 0f;
            k.Weights[0] = (float)(w[0] / inside);
            for (int p = 1; p <= pairs; p++)
            {
                int a = 2 * p - 1, b = 2 * p;
                double wa = w[a], wb = b <= radius ? w[b] : 0.0, sum = wa + wb;
                k.Weights[p] = (float)(sum / inside);
                k.Offsets[p] = sum > 0 ? (float)((a * wa + b * wb) / sum) : a;
            }
            return k;
        }

        public static LinearGaussianKernel FromSigmaLoss(float sigma, float maxLoss)
        {
            var k = FromSigmaSize(sigma, 1);
            for (int size = 3; k.Loss > maxLoss && size < 255; size += 2)
                k = FromSigmaSize(sigma, size);
            return k;
        }
    }

    public class BlurMaterial : IDisposable
    {
        public BlurMaterial(BlurAxis axis)
        {
            Axis = axis;
            Material = Material.FromFile("PostProcess/Blur.bdae", axis.ToString());
        }

        public BlurAxis Axis { get; }
        public Material Material { get; }

        public void ApplyKernelParameters(LinearGaussianKernel kernel)
        {
            Material.GetParameter("offsets").SetValue(kernel.Offsets);
            Material.GetParameter("weights").SetValue(kernel.Weights);
        }

        public void Dispose() => Material.Dispose();

        public void CorrectUv(Texture source, Texture target, bool halfTexel)
        {
            float size = Axis == BlurAxis.Horizontal ? source.Width : source.Height;
            Material.GetParameter("texelSize").SetValue(size > 0 ? 1f / size : 0f);
        }
    }
}
