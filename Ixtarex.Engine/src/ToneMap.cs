/*
 * Tone-maps a linear-color render target into its output by drawing the source through a material
 * loaded from "PostProcess/ToneMap.bdae", with the technique named after ToneMapType. Each
 * PostProcess call first sets the global exposure parameters. In basic mode these come from a
 * cached 32x32 texture per view; otherwise they come from a sibling ExposureComponent. It then
 * feeds bloom, dirt-lens and color-correction values into the material before blitting. Material
 * creation and disposal run synchronously on the render context, and Dispose releases the
 * material, the dirt-lens texture and every cached exposure texture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Util;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Post Process/ToneMap", false)]
    [Scriptable]
    public class ToneMap : Component, IPostProcess, IDisposable, IGammaHandler, IExposureHandler
    {
        private ColorAdjustParameters colorAdjustParameters;
        private ToneMapTypes toneMapType;

        /// <summary>
        /// Per-view cache keyed by RenderInfo.ViewId, pairing the exposure value with the texture
        /// filled with it, so a texture is only regenerated when that view's value changes.
        /// </summary>
        Dictionary<IntPtr, Tuple<float, Texture>> exposureTextures = new Dictionary<IntPtr, Tuple<float, Texture>>();
        Texture dirtLensTexture;
        protected string dirtLensTexturePath = "";

        bool IPostProcess.ForceUseTargetDepth
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets/Sets Tone map type
        /// </summary>
        [Category("000.Tone Map")]
        public ToneMapTypes ToneMapType
        {
            get
            {
                return toneMapType;
            }
            set
            {
                // Reloading only on an actual change avoids rebuilding the material when the same
                // type is assigned again.
                if (toneMapType != value)
                {
                    toneMapType = value;
                    UpdateMaterials();
                }
            }
        }

        /// <summary>
        /// Color correction settings
        /// </summary>
        [Category("010.Color Correction")]
        public bool ColorCorrectEnabled { get; set; }

        [EnabledIf("ColorCorrectEnabled")]
        [Category("010.Color Correction")]
        public Vector3 ColorCorrectBlackPoint { get; set; }

        [Category("010.Color Correction")]
        [EnabledIf("ColorCorrectEnabled")]
        public Vector3 ColorCorrectWhitePoint { get; set; }

        [Category("010.Color Correction")]
        [EnabledIf("ColorCorrectEnabled")]
        public float ColorCorrectSaturation { get; set; }

        /// <summary>
        /// To make it work multi-thread safe and not to use graphic thread to calculate averages
        /// Calibration script might be called to overide of these defaults
        /// </summary>
        internal static bool DefaultBasicExposure { get; set; }

        /// <summary>
        /// Basic exposure settings
        /// </summary>
        [Category("020.Basic Exposure")]
        public bool BasicExposure { get; set; }

        [Category("020.Basic Exposure")]
        public float BasicExposureValue { get; set; } = 1f;

        /// <summary>
        /// Dirt lens settings
        /// </summary>
        [Category("040.Dirt Lens")]
        public bool DirtLensEnable { get; set; }
        [Category("040.Dirt Lens")]
        [EnabledIf("DirtLensEnable")]
        public float DirtLensIntensity { get; set; }
        [Category("040.Dirt Lens")]
        [EnabledIf("DirtLensEnable")]
        [FileName("Textures", "*.tga")]
        public string DirtLensTextureFile
        {
            get
            {
                return dirtLensTexturePath;
            }
            set
            {
                // Any new path disposes the previous texture and loads the new one; linear
                // filtering is applied only when a texture was actually loaded.
                if (dirtLensTexturePath != value)
                {
                    dirtLensTexturePath = value;
                    LoadDirtLensTexture();

                    if (dirtLensTexture != null)
                        dirtLensTexture.Filter = TextureFilter.Linear;
                }
            }
        }


        public string RenderLayer
        {
            get
            {
                return "";
            }
        }
        
        public ToneMap()
        {
            // The field starts as Linear, so this assignment differs and already loads the
            // material; the later UpdateMaterials call loads it again.
            ToneMapType = ToneMapTypes.Hable;

            ColorCorrectEnabled = true;
            ColorCorrectBlackPoint = new Vector3(0f, 0f, 0f);
            ColorCorrectWhitePoint = new Vector3(1f, 1f, 1f);
            ColorCorrectSaturation = 1.0f;

            DirtLensIntensity = 1;
            dirtLensTexturePath = "";
            DirtLensEnable = true;

            colorAdjustParameters = new ColorAdjustParameters();
            colorAdjustParameters.BlackPoint = this.ColorCorrectBlackPoint;
            colorAdjustParameters.WhitePoint = this.ColorCorrectWhitePoint;
            colorAdjustParameters.Saturation = this.ColorCorrectSaturation;

            UpdateMaterials();

            // The static defaults are read only here, so changing them affects instances created
            // afterwards, not existing ones.
            BasicExposureValue = DefaultBasicExposureValue;
            BasicExposure = DefaultBasicExposure;
        }

        /// <summary>
        /// Fired by the material when its data changes; the material is rebuilt so the technique
        /// reflects the new data.
        /// </summary>
        private void material_DataChanged()
        {
            UpdateMaterials();
        }

        /// <summary>
        /// Drops the current material first, then loads a fresh one and rehooks DataChanged, both
        /// on the render context with Send so the material exists when this returns.
        /// </summary>
        private void UpdateMaterials()
        {
            DisposeMaterials();

            GameApplication.Instance.RenderContext.Run(() =>
            {
                // The enum name selects the technique, e.g. ToneMapTypes.Hable yields "Hable".
                tonemapMaterial = Material.FromFile("PostProcess/ToneMap.bdae", string.Format("{0}", ToneMapType));
                tonemapMaterial.DataChanged += material_DataChanged;
            }, SynchronizationContextRunOption.Send);
        }

        /// <summary>
        /// Exposure info for last camera that asked for it
        /// Uses 32x32 texture and single average value for all texels it contains
        /// </summary>
        /// <param name="value">Exposure calculated externally (i.e. with Calibration.cs)</param>
        public Texture GetExposureTexture(RenderInfo renderInfo, float value)
        {
            // Regenerates when the view has no entry, its stored value differs from the requested
            // one, or its texture is missing.
            if (!exposureTextures.TryGetValue(renderInfo.ViewId, out Tuple<float, Texture> exposureEntry) || exposureEntry.Item1 != value || exposureEntry.Item2 == null)
            {
                Texture exposureTex = Texture2D.FromGenerator<Color>(32, 32, (x, y) =>
                {
                    return new Color(value, value, value, value);
                }, PixelFormat.RGBA128F);

                // The replaced texture for this view is disposed here; Dispose releases the
                // entries still held in the dictionary.
                exposureEntry?.Item2?.Dispose();
                // The returned tuple and the stored tuple are separate objects but share the same
                // texture.
                exposureEntry = Tuple.Create<float, Texture>(value, exposureTex);
                exposureTextures[renderInfo.ViewId] = Tuple.Create<float, Texture>(value, exposureTex);
            }

            return exposureEntry.Item2;
        }

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            //Exposure calculation
            //To avoid using calibratedExposureTechnique that makes everything grey at first
            //there is separate basic exposure algorithm
            if (BasicExposure || ExposureComponent == null)
            {
                // Basic path: also used when no ExposureComponent exists, so exposure comes from
                // BasicExposureValue instead of measured luminance.
                const float middleGray = 0.18f;
                // Any compensation is subtracted into the value itself; with BasicExposureValue
                // 0.18 the ratio is 1, the logarithm is 0, and a compensation of 1 gives -1.
                float value = GameMath.Log(middleGray / BasicExposureValue, 2) - (ExposureComponent?.GetEffectiveCompensation(renderInfo) ?? 0f);
                Texture t = GetExposureTexture(renderInfo, value);

                Material.GetGlobalParameter("exposureTexture").SetValue(t);
                // Zero here because the compensation is already folded into the texture value
                // above.
                Material.GetGlobalParameter("exposureCompensation").SetValue(0f);
            }
            else
            {
                // Luminance is measured from the source before its texture and compensation are
                // bound as globals.
                ExposureComponent.UpdateExposure(source, renderInfo);
                Material.GetGlobalParameter("exposureTexture").SetValue(ExposureComponent.GetLuminanceTexture(renderInfo));
                Material.GetGlobalParameter("exposureCompensation").SetValue(ExposureComponent.GetEffectiveCompensation(renderInfo));
            }

            // Bloom parameters are only refreshed while the bloom component exists and is active.
            if (BloomComponent?.Active ?? false)
            {
                tonemapMaterial.SetTechniqueModifierEnabled("Bloom5", BloomComponent.Passes > 3);
                BloomComponent.UpdateBloom(source, renderInfo);

                // Textures fill slots bloom0, bloom1, … with equal weights; with 3 textures each
                // weight is 1/3 and the loop below zeroes bloomWeight3 and bloomWeight4.
                int i = 0;
                List<Texture> bloomTextures = BloomComponent.GetBloomTextures(renderInfo).ToList();
                foreach (Texture tex in bloomTextures)
                {
                    tonemapMaterial.GetParameter("bloom" + i).SetValue(tex);
                    tonemapMaterial.GetParameter("bloomWeight" + i).SetValue(1f/bloomTextures.Count);
                    i++;
                }
                while (i < 5)
                {
                    tonemapMaterial.GetParameter("bloomWeight" + i).SetValue(0f);
                    i++;
                }
            }
            
            // NoBloom is toggled every frame, so removing or deactivating bloom switches the
            // technique back.
            bool bloomActive = (this.BloomComponent != null && this.BloomComponent.Active);
            tonemapMaterial.TechniqueModifiers["NoBloom"].Enabled = !bloomActive;
            if (bloomActive)
                tonemapMaterial.GetParameter("bloomIntensity").SetValue(this.BloomComponent.Intensity);

            // Dirt lens only contributes when it is enabled, bloom is active and a texture is
            // loaded; otherwise intensity is forced to 0 while the texture parameter is still set.
            bool dirtLensOn = DirtLensEnable && (this.BloomComponent?.Active ?? false) && dirtLensTexture != null;
            tonemapMaterial.GetParameter("dirtLensIntensity").SetValue(dirtLensOn ? DirtLensIntensity : 0f);
            tonemapMaterial.GetParameter("dirtLensTexture").SetValue(dirtLensTexture);

            // Rebuilt every frame, so adjusters apply on top of the user settings rather than
            // accumulating.
            UpdateColorAdjustParameters();
            // Scale is white minus black and offset is black; e.g. black 0.1 and white 0.9 give
            // scale 0.8 and offset 0.1, while disabled correction uses scale 1, offset 0 and
            // saturation 1.
            tonemapMaterial.GetParameter("colorCorrectScale").SetValue(ColorCorrectEnabled ? (colorAdjustParameters.WhitePoint - colorAdjustParameters.BlackPoint) : new Vector3(1f, 1f, 1f));
            tonemapMaterial.GetParameter("colorCorrectOffset").SetValue(ColorCorrectEnabled ? colorAdjustParameters.BlackPoint : new Vector3(0f, 0f, 0f));
            tonemapMaterial.GetParameter("colorCorrectSaturation").SetValue(ColorCorrectEnabled ? colorAdjustParameters.Saturation : 1f);

            // Draws the source color through the configured material into the target.
            target.BlitTexture(source.ColorTexture, tonemapMaterial);
        }

        internal static float DefaultBasicExposureValue { get; set; } = 1f;

        [TemplateIgnore(true)]
        [Browsable(false)]
        public float WhitePoint { get; set; }

        private ExposureComponent exposureComponent;
        /// <summary>
        /// A cached reference to a component that is no longer Created is dropped and looked up
        /// again on the same GameObject; the result may be null.
        /// </summary>
        public ExposureComponent ExposureComponent
        {
            get
            {
                if (exposureComponent != null && !exposureComponent.Created)
                    exposureComponent = null;

                if (exposureComponent == null)
                    exposureComponent = this.GameObject.GetComponent<ExposureComponent>();
                return exposureComponent;
            }
        }

        private BloomComponent bloomComponent;
        /// <summary>
        /// Same caching rule as ExposureComponent: stale references are replaced by a fresh lookup,
        /// which can yield null.
        /// </summary>
        public BloomComponent BloomComponent
        {
            get
            {
                if (bloomComponent != null && !bloomComponent.Created)
                    bloomComponent = null;

                if (bloomComponent == null)
                    bloomComponent = this.GameObject.GetComponent<BloomComponent>();
                return bloomComponent;
            }
        }

        private void UpdateColorAdjustParameters()
        {
            colorAdjustParameters = new ColorAdjustParameters();
            colorAdjustParameters.BlackPoint = ColorCorrectBlackPoint;
            colorAdjustParameters.WhitePoint = ColorCorrectWhitePoint;
            colorAdjustParameters.Saturation = ColorCorrectSaturation;
            // Active adjusters run in the enumeration's ordered sequence, each receiving the
            // previous adjuster's output.
            foreach (var adjuster in World.EnumerateActiveComponents<IColorAdjuster>(ComponentGroupOptions.Ordered))
            {
                colorAdjustParameters = adjuster.ApplyColorAdjustParameters(colorAdjustParameters);
            }
        }

        private Time GetTime()
        {
            if (World.PlayMode == PlayMode.NotPlaying)
                return World.DeltaTime;
            else
                return GameApplication.Instance.ApplicationDeltaTime;
        }

        #region IPostProcess Members
        public virtual bool PostProcessEnabled
        {
            get
            {
                // Disabled until a material is loaded and only when the source is in linear color
                // space.
                return tonemapMaterial != null && SourceColorSpace == SourceColorSpace.Linear;
            }
        }

        public virtual int PostProcessPassCount
        {
            get { return 1; }
        }
        #endregion
        public SourceColorSpace SourceColorSpace { get; set; }

        public virtual void DisposeMaterials()
        {
            // Runs with Send on the render context, so the material is detached and disposed
            // before the caller continues.
            GameApplication.Instance.RenderContext.Run(() =>
            {
                if (tonemapMaterial != null)
                {
                    tonemapMaterial.DataChanged -= material_DataChanged;
                    tonemapMaterial.Dispose();
                    tonemapMaterial = null;
                }
            }, SynchronizationContextRunOption.Send);
        }

        private void LoadDirtLensTexture()
        {
            // The previous texture is released before any reload; an empty or null path leaves no
            // texture.
            if (dirtLensTexture != null)
            {
                dirtLensTexture.Dispose();
                dirtLensTexture = null;
            }

            if (!String.IsNullOrEmpty(dirtLensTexturePath))
            {
                dirtLensTexture = Texture.FromFile(dirtLensTexturePath);
            }
        }

        protected override void OnCreate()
        {
            // Loads the texture from the path stored before creation.
            LoadDirtLensTexture();
        }

        /// <summary>
        /// Material release happens first, then textures and the exposure cache are disposed
        /// together on the render context.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeMaterials();

            GameApplication.Instance.RenderContext.Run(() =>
            {
                if (dirtLensTexture != null)
                {
                    dirtLensTexture.Dispose();
                    dirtLensTexture = null;
                }
                foreach (var tup in exposureTextures.Values)
                {
                    tup.Item2?.Dispose();
                }
                exposureTextures.Clear();
            }, SynchronizationContextRunOption.Send);
        }

        #region declarations
        /// <summary>
        /// These names double as technique names in the tone-map material, so renaming a member
        /// changes which technique is loaded.
        /// </summary>
        public enum ToneMapTypes
        {
            Linear,
            Filmic,
            Reinhard,
            Hable,
            Compare
        }

        Material tonemapMaterial;
        #endregion
    }
}
