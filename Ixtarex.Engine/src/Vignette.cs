/*
 * Draws a vignette either procedurally from a center, intensity and smoothness, or from a mask
 * texture with an opacity, using "PostProcess/Vignette.bdae". UpdateMaterialParameters always
 * sends the mode and color, and sends only the current mode's values.
 */
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Component("Graphics/Post Process/Vignette", false)]
    public class Vignette : PostProcessComponent
    {
        public enum VignetteMode
        {
            Procedural,
            Mask,
        }

        /// <summary>
        /// Always pushed to the material regardless of mode.
        /// </summary>
        public Color32 Color { get; set; } = Color32.Black;

        /// <summary>
        /// The VisibleIf attributes use the mode helpers below to show only the current mode's
        /// settings.
        /// </summary>
        [VisibleIf(nameof(inProceduralMode))]
        public Vector2 Center { get; set; } = new Vector2(0.5f, 0.5f);

        [VisibleIf(nameof(inProceduralMode))]
        public float Intensity { get; set; } = 1;

        [VisibleIf(nameof(inProceduralMode))]
        public float Smoothness { get; set; } = 1;

        Texture maskTexture;
        string maskTextureFilename = string.Empty;

        [VisibleIf(nameof(inMaskMode))]
        [FileName("Textures", "*.tga")]
        public string MaskTexture
        {
            get { return maskTextureFilename; }
            // A new filename reloads the texture and binds it to the material immediately, not
            // waiting for the next update.
            set
            {
                if (maskTextureFilename != value)
                {
                    maskTextureFilename = value;
                    UpdateMaskTexture();
                    maskParam.SetValue(maskTexture);
                }
            }
        }

        [VisibleIf(nameof(inMaskMode))]
        public float Opacity { get; set; } = 1;

        public VignetteMode Mode { get; set; }

        bool inProceduralMode
        {
            get
            {
                return Mode == VignetteMode.Procedural;
            }
        }

        bool inMaskMode
        {
            get
            {
                return Mode == VignetteMode.Mask;
            }
        }

        /// <summary>
        /// Each accessor looks up its parameter by name on every access.
        /// </summary>
        IMaterialParameter modeParam
        {
            get
            {
                return material.GetParameter("VignetteMode");
            }
        }

        IMaterialParameter colorParam
        {
            get
            {
                return material.GetParameter("VignetteColor");
            }
        }

        IMaterialParameter centerParam
        {
            get
            {
                return material.GetParameter("VignetteCenter");
            }
        }

        IMaterialParameter intensityParam
        {
            get
            {
                return material.GetParameter("VignetteIntensity");
            }
        }

        IMaterialParameter smoothnessParam
        {
            get
            {
                return material.GetParameter("VignetteSmoothness");
            }
        }

        IMaterialParameter maskParam
        {
            get
            {
                return material.GetParameter("VignetteMask");
            }
        }

        IMaterialParameter opacityParam
        {
            get
            {
                return material.GetParameter("VignetteOpacity");
            }
        }

        /// <summary>
        /// The base component receives the material path used for all parameters below.
        /// </summary>
        public Vignette() : base("PostProcess/Vignette.bdae", false)
        {
        }

        /// <summary>
        /// The base is disposed first; the mask texture is owned here and released afterwards.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            maskTexture?.Dispose();
            maskTexture = null;
        }

        protected override void UpdateMaterialParameters(Material m)
        {
            // The mode goes to the shader as an integer, Procedural 0 and Mask 1, so reordering
            // the enum changes what the shader receives.
            modeParam.SetValue(Mode.ToInt());
            colorParam.SetValue(Color);
            // Parameters of the inactive mode are not written and keep whatever values they had
            // last.
            switch (Mode)
            {
                case VignetteMode.Procedural:
                    centerParam.SetValue(Center);
                    intensityParam.SetValue(Intensity);
                    smoothnessParam.SetValue(Smoothness);
                    break;
                case VignetteMode.Mask:
                    maskParam.SetValue(maskTexture);
                    opacityParam.SetValue(Opacity);
                    break;
            }
        }

        private void UpdateMaskTexture()
        {
            // The old texture is always released, so a blank or missing filename leaves no mask.
            maskTexture?.Dispose();
            maskTexture = null;
            // Loads only when the name is not blank and GlfStream reports the file exists.
            if (!string.IsNullOrWhiteSpace(maskTextureFilename) && GlfStream.Exists(maskTextureFilename))
            {
                maskTexture = (Texture2D)Texture.FromFile(maskTextureFilename);
                // Clamping keeps the mask's edge texels from wrapping around the screen borders.
                maskTexture.Filter = TextureFilter.LinearMipNone;
                maskTexture.WrapMode = TextureWrap.Clamp;
            }
        }
    }
}
