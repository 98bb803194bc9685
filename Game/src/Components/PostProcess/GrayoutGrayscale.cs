/*
 * Applies a tinted grayscale effect on the main view by drawing the source color texture twice,
 * using the stencil-tested "Inside" and "Outside" techniques of one material file, and copies the
 * image unchanged on every other view. OnCreate loads the materials and pushes the stored tint
 * into the inside material. The effect reports itself enabled only while its flag is set and both
 * stencil materials exist. Dispose releases the materials on the render context.
 */
using Ixtarex.Engine;

namespace Game.Components.PostProcess
{
    [Component("Components/Post process/Grayout grayscale", false)]
    public class GrayoutGrayscale : Component, IPostProcess
    {
        const string kMaterialFileName = "PostProcess/GrayoutGrayscale.bdae";
        const string kInsideTechniqueName = "Inside";
        const string kOutsideTechniqueName = "Outside";
        const string kTintColorParameterName = "TintColor";

        /// <summary>
        /// The tint is kept in a field, so a value set before OnCreate is still applied once the
        /// inside material loads.
        /// </summary>
        public Color TintColor
        {
            get
            {
                return tintColor;
            }

            set
            {
                tintColor = value;
                SetTintColorParameter();
            }
        }

        public bool ForceUseTargetDepth
        {
            get
            {
                return true;
            }
        }

        private Color tintColor = Color.White;
        private Material insideMaterial;
        private Material outsideMaterial;
        private Material passThroughMaterial;
        private bool disposed = false;
        private bool isPostProcessEnabled = true;

        /// <summary>
        /// The flag from SetPostProcessEnabled cannot turn the effect on unless both stencil
        /// materials loaded.
        /// </summary>
        bool IPostProcess.PostProcessEnabled
        {
            get
            {
                return isPostProcessEnabled && insideMaterial != null && outsideMaterial != null;
            }
        }

        int IPostProcess.PostProcessPassCount
        {
            get
            {
                return 1;
            }
        }

        string IPostProcess.RenderLayer
        {
            get
            {
                // Sits three layers below TordenixSuperUI, so it runs before the placeholder pass
                // one layer below.
                return string.Format("{0}", World.RenderLayer.TordenixSuperUI.ToInt() - 3);
            }
        }

        void IPostProcess.PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            if(renderInfo.IsMainView)
            {
                // Both blits read the same source and write the same target with stencil testing
                // on, and the inside pass runs first.
                target.BlitTexture(source.ColorTexture, insideMaterial, BlitTextureOptions.UseStencil);
                target.BlitTexture(source.ColorTexture, outsideMaterial, BlitTextureOptions.UseStencil);
            }
            else
            {
                // Views other than the main view get a plain copy, so their target is still
                // filled.
                target.BlitTexture(source.ColorTexture, passThroughMaterial);
            }
        }

        protected override void OnCreate()
        {
            insideMaterial = Material.FromFile(kMaterialFileName, kInsideTechniqueName);
            // This is called between the loads because it writes only to the inside material.
            SetTintColorParameter();
            outsideMaterial = Material.FromFile(kMaterialFileName, kOutsideTechniqueName);
            passThroughMaterial = Material.FromFile("PostProcess/PassThrough.bdae", "PassThrough");
        }
            
        private void SetTintColorParameter()
        {
            // The null-conditionals make this do nothing before OnCreate, after Dispose, or when
            // the material has no TintColor parameter.
            var tintColorParam = insideMaterial?.GetParameter(kTintColorParameterName);
            tintColorParam?.SetValue(tintColor);
        }

        public void SetPostProcessEnabled(bool value)
        {
            isPostProcessEnabled = value;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // Disposal is queued on the render context, but the flag is set right away, so a
                // second Dispose queues nothing.
                GameApplication.Instance.RenderContext.Run(() =>
                {
                    insideMaterial?.Dispose();
                    insideMaterial = null;
                    outsideMaterial?.Dispose();
                    outsideMaterial = null;
                    passThroughMaterial?.Dispose();
                    passThroughMaterial = null;
                });
                disposed = true;
            }
        }

    }
}
