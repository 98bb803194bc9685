/*
 * Applies color grading through a lookup texture built from the active color table components.
 * Prepare collects them in order and either uses a single table directly or blends several into
 * pooled render targets, starting from a standard table. PostProcess calls Prepare and then draws
 * the source through the result. The pooled target holding the blend lives for the frame and goes
 * back to the pool in OnPostRender.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [Component("Graphics/Post Process/Color table Post Process")]
    [KeepInHeadlessMode(false)]
    [FastAccess]
    public class ColorTablePostProcessComponent : Component, IPostProcess, System.IDisposable
    {
        public static bool GlobalEnabled { get; set; } = true;
        [Range(0, 1)] public float Amount { get; set; } = 1;

        // resources
        private bool tileLocalStorageSupported;
        private Texture currentColorTableTexture;
        private float currentColorTableAmount = 1;
        /// <summary>
        /// Pooled target holding this frame's blended table, or null when no blend was needed;
        /// returned to the pool in OnPostRender.
        /// </summary>
        private RenderTarget currentColorTableTarget;
        private List<ColorTableComponent> colorTables = new List<ColorTableComponent>();

        private Texture standardTable;
        private Material colorTableMaterial;
        private Material.TechniqueModifier colorTableTLSModifier;
        private Material mixMaterial;

        bool IPostProcess.ForceUseTargetDepth => false;

        protected override void OnCreate()
        {
            colorTableMaterial = Material.FromFile("PostProcess/ColorTable.bdae", "LinearBlue");
            colorTableMaterial.TechniqueModifiers.TryGetValue("UseTLS", out colorTableTLSModifier);
            mixMaterial = Material.FromFile("PostProcess/ColorTable.bdae", "Mix");
            standardTable = Texture.FromFile("3d/Textures/ColorTables/Standard.tga", Texture.CreateOptions.CreateMipmaps);
            tileLocalStorageSupported = GraphicsSystem.QueryFeature(GraphicsSystem.VideoDriverFeature.SHADER_FRAMEBUFFER_FETCH);
        }

        public void Dispose()
        {
            GameApplication.Instance.RenderContext.Run(() =>
            {
                colorTableMaterial?.Dispose();
                colorTableMaterial = null;

                mixMaterial?.Dispose();
                mixMaterial = null;

                standardTable?.Dispose();
                standardTable = null;
            }, SynchronizationContextRunOption.Send);
        }

        public void Prepare()
        {
            colorTables.Clear();
            colorTables.AddRange(ColorTables);

            currentColorTableAmount = Amount;
            // With one table its texture is used directly and its weight multiplies Amount, e.g.
            // Amount 1 and table weight 0.5 give 0.5.
            if (colorTables.Count == 1)
            {
                currentColorTableTexture = colorTables[0].Texture;
                currentColorTableAmount *= colorTables[0].Amount;
            }
            else
            {
                // With zero or several tables the weights are baked into the blend, so the draw
                // amount stays at Amount. Example: A at 1 and B at 0.5 start from A itself and
                // need one blend; A at 0.3 and B at 1 start from the standard table and need two.
                Texture mixedTable = standardTable;
                RenderTarget mixedTableTarget = null;

                for (int i = 0; i < colorTables.Count; i++)
                {
                    float amount = colorTables[i].Amount;

                    if (i == 0 && amount == 1)
                    {
                        mixedTable = colorTables[i].Texture;
                        continue;
                    }

                    // Each blend writes to a new pooled target with the current table's size and
                    // 16 bits per channel.
                    var mixTarget = RenderTarget.GetPooledTarget(
                        mixedTable.Width, mixedTable.Height, PixelFormat.R16G16B16A16_UNorm);

                    // The previous blend target goes back to the pool even when the blit throws;
                    // on the first blend there is none yet.
                    try
                    {
                        mixMaterial.GetParameter("amount").SetValue(amount);
                        mixTarget.BlitTexture(mixedTable, colorTables[i].Texture, mixMaterial);
                    }
                    finally
                    {
                        // release previous target
                        RenderTarget.ReleasePooledTarget(mixedTableTarget);
                    }

                    mixedTableTarget = mixTarget;
                    mixedTable = mixedTableTarget.ColorTexture;
                }

                currentColorTableTarget = mixedTableTarget;
                currentColorTableTexture = mixedTable;
            }
        }

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            Prepare();
            colorTableMaterial.GetParameter("amount").SetValue(currentColorTableAmount);
            target.BlitTexture(source.ColorTexture, currentColorTableTexture, colorTableMaterial);
        }

        public void Render(IRenderPassContext ctxt, Texture inColor=null)
        {
            // Render does not call Prepare, so it relies on Prepare having set the table and
            // amount earlier in the frame.
            colorTableMaterial.GetParameter("amount").SetValue(currentColorTableAmount);

            if (colorTableTLSModifier != null)
            {
                // Framebuffer fetch is enabled only when the driver supports it and no input
                // texture is given.
                colorTableTLSModifier.Enabled = tileLocalStorageSupported && (inColor == null);
            }
            colorTableMaterial.GetParameter("texture0").SetValue(inColor);
            colorTableMaterial.GetParameter("texture1").SetValue(currentColorTableTexture);

            ctxt.DrawFullscreenTriangle(colorTableMaterial);
        }

        public override void OnPostRender(RenderInfo renderInfo)
        {
            RenderTarget.ReleasePooledTarget(currentColorTableTarget);
            currentColorTableTarget = null;
        }

        public string RenderLayer { get; set; }

        /// <summary>
        /// This needs at least one qualifying table, so callers that check it never reach Prepare's
        /// empty case.
        /// </summary>
        public bool PostProcessEnabled => GlobalEnabled && Amount > 0 && ColorTables.Any();

        public int PostProcessPassCount => 1;

        /// <summary>
        /// Active components with a texture and a positive Amount, in the world's ordered sequence,
        /// which sets the blend order in Prepare.
        /// </summary>
        private IEnumerable<ColorTableComponent> ColorTables =>
            World.EnumerateActiveComponents<ColorTableComponent>(ComponentGroupOptions.Ordered)
                .Where(c => c.Texture != null && c.Amount > 0);
    }
}
