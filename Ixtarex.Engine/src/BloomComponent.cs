/*
 * Exposes bloom settings on a component and keeps one Bloom per view id, so views of different
 * sizes hold separate targets and do not force each other to rebuild. UpdateBloom fetches or
 * creates the view's Bloom, copies the settings into it, runs it on the source color texture and
 * publishes its TailLoss. All Blooms are disposed when the component is destroyed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [Component("Graphics/Post Process/Bloom")]
    [KeepInHeadlessMode(false)]
    [FastAccess]
    public class BloomComponent : Component
    {
        /// <summary>
        /// Checked only in OnCreate; clearing it later leaves existing components enabled.
        /// </summary>
        public static bool Enable { get; set; } = true;

        public float Intensity { get; set; } = 0.5f;
        public float Threshold { get; set; } = 0.2f;
        public float Clamp { get; set; } = 15000f;

        [TemplateIgnore(true)]
        public bool Advanced { get; set; } = false;

        [Browsable(true)]
        [VisibleIf("Advanced")]
        public float TailLoss { get; private set; }

        [VisibleIf("Advanced")]
        public int BrightPassDownscaleFactor { get; set; } = 2;
        [VisibleIf("Advanced")]
        public bool PreScaleDown { get; set; } = true;
        [VisibleIf("Advanced")]
        public int Passes { get; set; } = 3;
        [VisibleIf("Advanced")]
        public float Sigma { get; set; } = 1.0f;
        [VisibleIf("Advanced")]
        public float SigmaScale { get; set; } = 1.3f;
        [VisibleIf("Advanced")]
        public BloomSampling Sampling { get; set; } = BloomSampling.DualLinearAuto;

        private Dictionary<System.IntPtr, Bloom> blooms = new Dictionary<System.IntPtr, Bloom>(MoreRuntime.IntPtrEqualityComparer);

        protected override void OnCreate()
        {
            if (!Enable)
            {
                Enabled = false;
            }
        }

        protected override void OnDestroy()
        {
            foreach (var b in blooms)
            {
                b.Value.Dispose();
            }
            blooms.Clear();
        }

        public void UpdateBloom(RenderTarget source, RenderInfo renderInfo)
        {
            var bloom = GetBloom(renderInfo);
            FillBloom(bloom);
            bloom.Update(source.ColorTexture);
            TailLoss = bloom.TailLoss;
        }

        /// <summary>
        /// Bloom clamps Passes to 1..MaxPasses, and its Sigma and SigmaScale setters rebuild
        /// kernels only when the value changes.
        /// </summary>
        public void FillBloom(Bloom bloom)
        {
            bloom.Threshold = Threshold;
            bloom.Sigma = Sigma;
            bloom.BrightPassDownscaleFactor = BrightPassDownscaleFactor;
            bloom.SigmaScale = SigmaScale;
            bloom.Sampling = Sampling;
            bloom.Clamp = Clamp;
            bloom.PreScaleDown = PreScaleDown;
            bloom.Passes = Passes;
        }

        /// <summary>
        /// Creates the view's Bloom if it is missing, but that Bloom has no targets until
        /// UpdateBloom has run for the view.
        /// </summary>
        public IEnumerable<Texture> GetBloomTextures(RenderInfo renderInfo)
        {
            return GetBloom(renderInfo).GetBloomTextures();
        }

        public Bloom GetBloom(RenderInfo renderInfo)
        {
            if (!blooms.TryGetValue(renderInfo.ViewId, out var bloom))
            {
                blooms[renderInfo.ViewId] = bloom = new Bloom();
            }
            return bloom;
        }
    }
}
