/*
 * Builds a chain of progressively smaller, blurred copies of the bright parts of a source texture,
 * for compositing elsewhere. Update first rebuilds kernels and render targets when the source
 * size, bright-pass factor, pre-scale mode or pass count differ from the last build. It then runs
 * a thresholded bright pass and, for each level, a downscale followed by a horizontal and then a
 * vertical blur. The finished levels stay in the first target list, and GetBloomTextures hands
 * them out. Sigma, SigmaScale and Sampling rebuild kernels at once, and all materials reload when
 * either file-based material reports a data change.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public class Bloom
    {
        public float Intensity { get; set; } = 1;
        public float Threshold { get; set; } = 0.2f;
        public float Clamp { get; set; } = 15000f;
        public bool Enabled { get; set; } = true;

        public const int MaxPasses = 5;
        private int passes = 3;
        private float sigma = 3;
        private float sigmaScale = 1;
        private BloomSampling sampling = BloomSampling.DualLinear5;
        /// <summary>
        /// Divisor between successive blur levels, applied to both axes with integer rounding down
        /// and a floor of 1.
        /// </summary>
        private int downscaleFactor = 2;

        // Render targets
        private Texture2D previewSource;
        private RenderTarget previewTarget;
        private Material previewComposeMaterial;
        private float tailLoss;

        public int BrightPassDownscaleFactor { get; set; } = 2;
        public bool PreScaleDown { get; set; } = true;

        // Bloom materials
        Material brightPassMaterial;
        Material downscaleMaterial;
        BlurMaterial blurHMaterial;
        BlurMaterial blurVMaterial;

        RenderTarget brightPassTarget;
        List<RenderTarget> bloomBlurTargets0, bloomBlurTargets1;
        private LinearGaussianKernel[] kernels;

        /// <summary>
        /// Settings the current targets were built with; any mismatch triggers a rebuild. Since
        /// previousPasses starts at 0 and Passes is at least 1, the first Update always builds.
        /// </summary>
        private int previousSourceWidth;
        private int previousSourceHeight;
        private int previousBrightPassDownscaleFactor;
        private bool previousPreScaleDown;
        private int previousPasses;

        public Bloom()
        {
            previousSourceWidth = 0;
            previousSourceHeight = 0;

            UpdateMaterials();

            UpdateKernels();
        }

        /// <summary>
        /// Releasing first detaches the DataChanged handlers and disposes the old instances, so a
        /// reload never stacks subscriptions.
        /// </summary>
        protected void UpdateMaterials()
        {
            ReleaseMaterials();
            downscaleMaterial = Material.FromFile("PostProcess/Downscale.bdae", "Downscale");
            brightPassMaterial = Material.FromFile("PostProcess/Bloom.bdae", "BrightPass");
            blurHMaterial = new BlurMaterial(BlurAxis.Horizontal);
            blurVMaterial = new BlurMaterial(BlurAxis.Vertical);

            downscaleMaterial.DataChanged += material_DataChanged;
            brightPassMaterial.DataChanged += material_DataChanged;
        }

        private void material_DataChanged()
        {
            UpdateMaterials();
        }

        public bool ValidMaterials => downscaleMaterial != null && brightPassMaterial != null && blurHMaterial != null && blurVMaterial != null;

        /// <summary>
        /// Targets and kernels are refreshed before drawing, so changes to Passes,
        /// BrightPassDownscaleFactor, PreScaleDown or the source size take effect here rather than
        /// in their setters.
        /// </summary>
        public void Update(Texture source)
        {
            UpdateRenderTargets(source);

            // Threshold and Clamp go to the bright-pass shader, which draws the full-size source
            // into the reduced bright-pass target.
            CorrectUv(brightPassMaterial, source, brightPassTarget.ColorTexture, true);
            brightPassMaterial.GetParameter("bloomThreshold").SetValue(Threshold);
            brightPassMaterial.GetParameter("bloomClamp").SetValue(Clamp);
            brightPassTarget.BlitTexture(source, brightPassMaterial);

            // Level 0 reads the bright pass, and every later level reads the blurred result of the
            // level before it, so blur accumulates as resolution drops.
            var downSampleSource = brightPassTarget;

            for (int i = 0; i < Passes; ++i)
            {
                var kernel = kernels[i];

                blurHMaterial.ApplyKernelParameters(kernel);
                blurVMaterial.ApplyKernelParameters(kernel);

                // Downscale into targets0[i], blur horizontally into targets1[i], then vertically
                // back into targets0[i]; the two lists are same-size ping-pong pairs, and each
                // finished level ends in targets0.
                CorrectUv(downscaleMaterial, downSampleSource.ColorTexture, bloomBlurTargets0[i].ColorTexture, true);
                bloomBlurTargets0[i].BlitTexture(downSampleSource.ColorTexture, downscaleMaterial);

                blurHMaterial.CorrectUv(bloomBlurTargets0[i].ColorTexture, bloomBlurTargets1[i].ColorTexture, true);
                bloomBlurTargets1[i].BlitTexture(bloomBlurTargets0[i].ColorTexture, blurHMaterial.Material);

                blurVMaterial.CorrectUv(bloomBlurTargets1[i].ColorTexture, bloomBlurTargets0[i].ColorTexture, true);
                bloomBlurTargets0[i].BlitTexture(bloomBlurTargets1[i].ColorTexture, blurVMaterial.Material);

                downSampleSource = bloomBlurTargets0[i];
            }
        }

        /// <summary>
        /// Returns a 256-sample horizontal profile of the bloom response to a small white spot
        /// under the current settings. It goes through Update, so preview-sized targets replace the
        /// frame targets and the next real Update rebuilds them.
        /// </summary>
        public float[] GetKernelPreview()
        {
            const int size = 256;

            if (previewTarget == null)
            {
                previewTarget = new RenderTarget(size, size, PixelFormat.R8G8B8A8_UNorm, DepthFormat.None, RenderTargetOptions.CanRead);
            }

            if (previewSource == null)
            {
                // Black image with a 2x2 white square at texels 128..129, created once and kept.
                previewSource = Texture2D.FromGenerator(size, size, (x, y) =>
                    x >= 128 && x <= 129 && y >= 128 && y <= 129 ? new Color(1.0f, 1.0f, 1.0f, 1.0f) : Color.Black,
                    PixelFormat.R8G8B8A8_UNorm, true);
            }

            if (previewComposeMaterial == null)
            {
                previewComposeMaterial = Material.FromFile("PostProcess/Bloom.bdae", "Preview");
                previewComposeMaterial.GetParameter("uvScale").SetValue(1f);
                previewComposeMaterial.GetParameter("uvOffset").SetValue(0f);
            }

            Update(previewSource);

            var i = 0;
            var textures = GetBloomTextures().ToList();
            foreach (var tex in textures)
            {
                previewComposeMaterial.GetParameter($"bloom{i}").SetValue(tex);
                // Each level gets an equal share; with 3 passes every weight is 1/3, so the result
                // averages the levels.
                previewComposeMaterial.GetParameter($"bloomWeight{i}").SetValue(1.0f / textures.Count);
                ++i;
            }

            for (; i < MaxPasses; ++i)
            {
                previewComposeMaterial.GetParameter($"bloomWeight{i}").SetValue(0f);
            }

            previewTarget.BlitTexture(previewSource, previewComposeMaterial);

            var pixels = ReadPixels(previewTarget);
            var result = new float[previewTarget.Width];
            for (int x = 0; x < previewTarget.Width; x++)
            {
                // Red channel of row 128, the row through the white spot; pixels are row-major, so
                // the index is 128 * 256 + x.
                result[x] = pixels[128 * previewTarget.Width + x].R;
            }

            return result;
        }

        /// <summary>
        /// Decodes the first color attachment in its own pixel format into one Color per pixel, in
        /// buffer order; the length is the byte count divided by bytes per pixel.
        /// </summary>
        private Color[] ReadPixels(RenderTarget target)
        {
            var format = target.GetPixelFormat(RenderTarget.AttachmentType.Color, 0);
            var buf = target.ReadPixels(RenderTarget.AttachmentType.Color, 0, format, RenderTarget.FlipOp.Auto);
            var pixelSize = format.SizeInBytes();
            var result = new Color[buf.Length / pixelSize];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Color.FromBytes(format, buf, i * pixelSize);
            }
            return result;
        }

        /// <summary>
        /// One kernel per pass, reusing the array when its length already matches. Pass i uses
        /// sigma Sigma * SigmaScale^i; with Sigma 1 and SigmaScale 1.3, three passes get 1, 1.3 and
        /// 1.69.
        /// </summary>
        private void UpdateKernels()
        {
            if (kernels == null || kernels.Length != Passes)
            {
                kernels = new LinearGaussianKernel[Passes];
            }

            tailLoss = 0;
            for (int i = 0; i < Passes; ++i)
            {
                LinearGaussianKernel lk;
                if (Sampling == BloomSampling.DualLinearAuto)
                {
                    // Auto lets the tap count follow from a 0.06 loss target; otherwise
                    // DualLinear5 gives 5 taps, DualLinear7 gives 7 and any other value gives 9.
                    lk = LinearGaussianKernel.FromSigmaLoss(Sigma * GameMath.Pow(SigmaScale, i), 0.06f);
                }
                else
                {
                    var size = Sampling == BloomSampling.DualLinear5 ? 5 : (Sampling == BloomSampling.DualLinear7 ? 7 : 9);
                    lk = LinearGaussianKernel.FromSigmaSize(Sigma * GameMath.Pow(SigmaScale, i), size);
                }

                if (lk.Loss > tailLoss)
                    tailLoss = lk.Loss;
                kernels[i] = lk;
            }

            tailLoss = kernels?.Max(k => k.Loss) ?? 0;
        }

        /// <summary>
        /// Rebuilds kernels, the bright-pass target and both level lists only when a tracked
        /// setting or the source size changed; every target takes the source's format.
        /// </summary>
        private void UpdateRenderTargets(Texture source)
        {
            bool renderTargets = source.Width != previousSourceWidth || source.Height != previousSourceHeight;
            renderTargets |= BrightPassDownscaleFactor != previousBrightPassDownscaleFactor || PreScaleDown != previousPreScaleDown;
            renderTargets |= Passes != previousPasses;

            if (renderTargets)
            {
                UpdateKernels();

                previousBrightPassDownscaleFactor = BrightPassDownscaleFactor;
                previousSourceWidth = source.Width;
                previousSourceHeight = source.Height;
                previousPasses = Passes;
                previousPreScaleDown = PreScaleDown;

                ReleaseTargets();

                var format = source.Format;
                // Integer division, e.g. a 1920x1080 source with factor 2 gives 960x540; the
                // factor must be positive or the division throws.
                brightPassTarget = new RenderTarget(source.Width / BrightPassDownscaleFactor,
                                                    source.Height / BrightPassDownscaleFactor,
                                                    format);

                var width = brightPassTarget.Width;
                var height = brightPassTarget.Height;
                bloomBlurTargets0 = new List<RenderTarget>();
                bloomBlurTargets1 = new List<RenderTarget>();

                width = brightPassTarget.Width;
                height = brightPassTarget.Height;
                // For 960x540 with PreScaleDown the levels are 480x270, 240x135 and 120x67.
                // Without it, halving happens after each level: 960x540, 480x270, 240x135.
                for (int i = 0; i < Passes; ++i)
                {
                    RenderTarget blurTarget0, blurTarget1 = null;

                    if (PreScaleDown)
                    {
                        width /= downscaleFactor;
                        height /= downscaleFactor;
                        if (width < 1)
                            width = 1;
                        if (height < 1)
                            height = 1;
                    }

                    blurTarget0 = new RenderTarget(width, height, format);
                    blurTarget0.ColorTexture.Filter = TextureFilter.LinearMipNone;
                    bloomBlurTargets0.Add(blurTarget0);

                    blurTarget1 = new RenderTarget(width, height, format);
                    blurTarget1.ColorTexture.Filter = TextureFilter.LinearMipNone;
                    bloomBlurTargets1.Add(blurTarget1);

                    if (!PreScaleDown)
                    {
                        width /= downscaleFactor;
                        height /= downscaleFactor;
                        if (width < 1)
                            width = 1;
                        if (height < 1)
                            height = 1;
                    }
                }

                // The caller's source texture is switched to linear filtering as well, on every
                // rebuild.
                source.Filter = TextureFilter.LinearMipNone;
                brightPassTarget.ColorTexture.Filter = TextureFilter.LinearMipNone;
            }
        }

        /// <summary>
        /// One texture per level, largest first. The list is created in UpdateRenderTargets, so a
        /// Bloom needs one Update before this call; the Select is lazy over the list current at
        /// call time.
        /// </summary>
        public IEnumerable<Texture> GetBloomTextures()
        {
            return bloomBlurTargets0.Select(t => (Texture)t.ColorTexture);
        }

        /// <summary>
        /// With integralScale the scale trims the source to a whole multiple of the target: 1001 to
        /// 500 gives floor(2.002) = 2 and scale 500 * 2 / 1001 ≈ 0.999, while 1920 to 960 gives
        /// exactly 1.
        /// </summary>
        void CorrectUv(Material material, Texture source, Texture target, bool integralScale)
        {
            Vector2 scale = Vector2.One;
            if (integralScale)
            {
                float sourceX = GameMath.Floor((float)source.Width / (float)target.Width);
                float sourceY = GameMath.Floor((float)source.Height / (float)target.Height);
                scale = new Vector2((target.Width * sourceX) / source.Width,
                                   (target.Height * sourceY) / source.Height);
            }
            // Shifts from target texel centers to source texel centers: for 1920 to 960 the X
            // offset is -0.5/960 + 0.5/1920 ≈ -0.00026.
            var offset = new Vector2(-0.5f / target.Width + 0.5f / source.Width,
                                     -0.5f / target.Height + 0.5f / source.Height);

            material.GetParameter("uvScale").SetValue(scale);
            material.GetParameter("uvOffset").SetValue(offset);
        }

        private void ReleaseMaterials()
        {
            if (downscaleMaterial != null)
            {
                downscaleMaterial.DataChanged -= material_DataChanged;
                downscaleMaterial.Dispose();
                downscaleMaterial = null;
            }

            if (brightPassMaterial != null)
            {
                brightPassMaterial.DataChanged -= material_DataChanged;
                brightPassMaterial.Dispose();
                brightPassMaterial = null;
            }

            blurHMaterial?.Dispose();
            blurHMaterial = null;

            blurVMaterial?.Dispose();
            blurVMaterial = null;
        }

        /// <summary>
        /// Disposes the bright-pass target and every level target and nulls the lists, so
        /// GetBloomTextures fails until targets are rebuilt.
        /// </summary>
        private void ReleaseTargets()
        {
            brightPassTarget?.Dispose();
            brightPassTarget = null;

            if (bloomBlurTargets0 != null)
            {
                foreach (var target in bloomBlurTargets0)
                {
                    target.Dispose();
                }
                bloomBlurTargets0 = null;
            }

            if (bloomBlurTargets1 != null)
            {
                foreach (var target in bloomBlurTargets1)
                {
                    target.Dispose();
                }
                bloomBlurTargets1 = null;
            }
        }

        /// <summary>
        /// Send waits for completion, so both releases run on the render context before Dispose
        /// returns.
        /// </summary>
        public virtual void Dispose()
        {
            GameApplication.Instance.RenderContext.Run(() =>
            {
                ReleaseTargets();
                ReleaseMaterials();
            }, SynchronizationContextRunOption.Send);
        }

        public float TailLoss => tailLoss;

        public float Sigma
        {
            get => sigma;
            set
            {
                if (sigma != value)
                {
                    sigma = value;
                    UpdateKernels();
                }
            }
        }

        public float SigmaScale
        {
            get => sigmaScale;
            set
            {
                if (sigmaScale != value)
                {
                    sigmaScale = value;
                    UpdateKernels();
                }
            }
        }

        /// <summary>
        /// Number of bloom passes. Each pass downscale by 2.
        /// </summary>
        public int Passes
        {
            get => passes;
            // Out-of-range counts are clamped, e.g. 0 becomes 1 and 8 becomes 5; kernels and
            // targets follow at the next Update.
            set => passes = GameMath.Clamp(value, 1, MaxPasses);
        }

        public BloomSampling Sampling
        {
            get => sampling;
            set
            {
                sampling = value;
                UpdateKernels();
            }
        }
    }
}
