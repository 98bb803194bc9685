/*
 * Draws an outline around the owning object as a blurred glow. A render pass on a custom layer
 * draws the object's character materials, with an outline modifier, into a half-resolution target.
 * PostProcess blurs that target horizontally and then vertically with Gaussian kernels, and mixes
 * the result over the scene. OnCreate must run first: it loads materials, allocates targets and
 * kernels, and moves the object and an object named shadow_ctrl onto custom layers after saving
 * their old ones. Dispose frees the render resources and restores those layers on the render
 * context. ShowOutline and HideOutline add or remove the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components
{
	[Component]
	public class OutlineGlow : RenderLayerPassComponent, IPostProcess, IDisposable
	{
		/// <summary>
		/// Receives the outline pass and, after both blur steps, holds the final blurred glow.
		/// blurTemp holds the horizontally blurred intermediate.
		/// </summary>
		private RenderTarget blurred;
		private RenderTarget blurTemp;
		private Material mixMaterial = null;
		private Material blurHMaterial;
		private Material blurVMaterial;
		private const string outlineWidthParameterName = "OutlineWidth";
		private const string outlineColorParameterName = "OutlineColor";
		private const string filterKernelParameterName = "filterKernel";
		private const string gaussianBlurMaterialFileName = "PostProcess/GaussianBlur.bdae";
		private const string blurHorizontalTechniqueName = "BlurHorizontal";
		private const string blurVerticalTechniqueName = "BlurVertical";
		private const string addTechniqueName = "Add";
		private const string outlineModifierName = "Outline";
		private const int blurResolutionDivider = 2;
		/// <summary>
		/// Half kernels: index 0 is the centre tap, and each later index is used for both sides.
		/// </summary>
		private float[] blurHFilter;
		private float[] blurVFilter;
		private const int filterKernelSize = 15;

		private Color glowColor;
		private float outlineWidth;
		private float blurAmount;
		private float sigmaHorizontal = 1.0f;
		private float sigmaVertical = 1.0f;

		private List<Material> characterMaterials;
		private GameObject shadow = null;
		/// <summary>
		/// Layer strings saved at creation and written back in Dispose.
		/// </summary>
		private string shadowRenderLayersBak;
		private string renderLayersBak;

		public bool ForceUseTargetDepth => false;

		public OutlineGlow(Color glowColor, float outlineWidth, float blurAmount)
		{
			this.glowColor = glowColor;
			this.outlineWidth = outlineWidth;
			this.blurAmount = blurAmount;
		}

		protected override void OnCreate()
		{
			blurHMaterial = Material.FromFile(gaussianBlurMaterialFileName, blurHorizontalTechniqueName);
			blurVMaterial = Material.FromFile(gaussianBlurMaterialFileName, blurVerticalTechniqueName);
			mixMaterial = Material.FromFile(MixMaterialFile, addTechniqueName);

			// A 1920x1080 screen gives two 960x540 targets.
			int width = RenderTarget.ScreenRenderTarget.Width / blurResolutionDivider;
			int height = RenderTarget.ScreenRenderTarget.Height / blurResolutionDivider;
			blurred = new RenderTarget(width, height, PixelFormat.ColorR8G8B8A8, DepthFormat.None, RenderTargetOptions.None, "OutlineGlow-blurred");
			blurTemp = new RenderTarget(width, height, PixelFormat.ColorR8G8B8A8, DepthFormat.None, RenderTargetOptions.None, "OutlineGlow-blurTemp");

			// 15 / 2 + 1 = 8 entries: the centre tap plus seven taps on one side.
			blurHFilter = new float[filterKernelSize / 2 + 1];
			blurVFilter = new float[filterKernelSize / 2 + 1];
			// Needs the blur materials and arrays above, so it must come after them.
			UpdateBlurFilters();

			// Only materials whose file name ends with Shaders/Character.bdae receive the outline
			// color and width.
			characterMaterials = GameObject.AllComponents.OfType<IMaterialProvider>().SelectMany(mp => mp.Materials).Where(material => material.FileName.EndsWith(@"Shaders/Character.bdae")).ToList();
			characterMaterials.ForEach(material =>
			{
				material.GetParameter(outlineColorParameterName).SetValue(glowColor);
				material.GetParameter(outlineWidthParameterName).SetValue(outlineWidth);
			});

			shadow = GameObject.FindObject("shadow_ctrl");
			if (shadow != null)
			{
				shadowRenderLayersBak = shadow.RenderLayers;
				// Custom1 - 1 is the extra layer the object also gets below, which keeps the
				// shadow off the outline pass layer Custom1 - 2.
				shadow.RenderLayers = ((int)World.RenderLayer.Custom1 - 1).ToString();
			}

			// The pass draws only layer Custom1 - 2 into blurred, so blurred holds nothing but
			// this object.
			RenderLayer = RenderLayerInt;
			RenderTarget = blurred;

			renderLayersBak = GameObject.RenderLayers;
			GameObject.RenderLayers = $"{RenderLayer}, {RenderLayerInt + 1}";
		}

		private int RenderLayerInt => ((int)World.RenderLayer.Custom1) - 2;

		protected override void BeginPass()
		{
			// The outline modifier and flipped culling apply only during this pass. EndPass turns
			// them off again, so normal scene rendering is unaffected.
			characterMaterials.ForEach(EnableOutline);

			base.BeginPass();
		}

		protected override void EndPass()
		{
			base.EndPass();

			characterMaterials.ForEach(DisableOutline);
		}

		private void EnableOutline(Material material) => SetOutlineEnabled(material, true);
		private void DisableOutline(Material material) => SetOutlineEnabled(material, false);

		private void SetOutlineEnabled(Material material, bool enabled)
		{
			material.SetTechniqueModifierEnabled(outlineModifierName, enabled);
			material.CullMode = enabled ? CullMode.Counterclockwise : CullMode.Clockwise;
		}

		public float OutlineWidth
		{
			get
			{
				return outlineWidth;
			}
			set
			{
				// Skips uploading the value to every character material when it has not changed.
				if (value != outlineWidth)
				{
					outlineWidth = value;
					characterMaterials.ForEach((Material material) =>
					{
						material.GetParameter(outlineWidthParameterName).SetValue(outlineWidth);
					});
				}
			}
		}

		[Range(0f, 1f)]
		public float BlurAmount
		{
			get
			{
				return this.blurAmount;
			}
			set
			{
				// Clamping happens before the comparison, so 1.5 is stored as 1 and is a no-op
				// when the amount is already 1.
				value = GameMath.Clamp(value, 0f, 1f);

				if (value != blurAmount)
				{
					blurAmount = value;
					UpdateBlurFilters();
				}
			}
		}

		public float BlurSigmaHorizontal
		{
			get
			{
				return this.sigmaHorizontal;
			}
			set
			{
				if (value != sigmaHorizontal)
				{
					sigmaHorizontal = value;
					UpdateBlurFilters();
				}
			}
		}

		public float BlurSigmaVertical
		{
			get
			{
				return this.sigmaVertical;
			}
			set
			{
				if (value != sigmaVertical)
				{
					sigmaVertical = value;
					UpdateBlurFilters();
				}
			}
		}

		/// <summary>
		/// Runs only while the object is active, a main camera exists and the object's world
		/// position is inside its frustum.
		/// </summary>
		bool IPostProcess.PostProcessEnabled => this.GameObject.Active && World.MainCamera != null && World.MainCamera.IsInFrustum(this.GameObject.WorldPosition);

		int IPostProcess.PostProcessPassCount => 1;

		string IPostProcess.RenderLayer => $"{RenderLayerInt}";

		public string MixMaterialFile { get; set; } = "PostProcess/TextureBlend.bdae";


		/// <summary>
		/// Adds a component only when none exists. An existing outline keeps its earlier color,
		/// width and blur.
		/// </summary>
		public static void ShowOutline(GameObject target, Color glowColor, float outlineWidth, float blurAmount)
		{
			var outline = target.GetComponent<OutlineGlow>();
			if (outline == null)
			{
				outline = target.AddComponent<OutlineGlow>(new object[] { glowColor, outlineWidth, blurAmount });
				outline.CanSave = false;
			}
		}

		public static void HideOutline(GameObject target)
		{
			var outline = target.GetComponent<OutlineGlow>();
			if (outline != null)
			{
				target.RemoveComponent(outline);
			}
		}

		private void DisposeRenderTargets()
		{
			blurred?.Dispose();
			blurred = null;
			RenderTarget = null;

			blurTemp?.Dispose();
			blurTemp = null;
		}

		private void DisposeMaterials()
		{
			blurHMaterial?.Dispose();
			blurHMaterial = null;

			blurVMaterial?.Dispose();
			blurVMaterial = null;

			mixMaterial?.Dispose();
			mixMaterial = null;
		}

		public void Dispose()
		{
			// Runs asynchronously on the render context. Layers are restored only while the
			// GameObject exists and is not destroyed: a null GameObject gives null, which is not
			// false.
			GameApplication.Instance.RenderContext.Run(() =>
			{
				DisposeRenderTargets();
				DisposeMaterials();

				if (GameObject?.Destroyed == false)
				{
					GameObject.RenderLayers = renderLayersBak;
					if (shadow != null)
					{
						shadow.RenderLayers = shadowRenderLayersBak;
					}
				}
			}, SynchronizationContextRunOption.Async);
		}

		/// <summary>
		/// blurred goes through a horizontal blur into blurTemp, then a vertical blur back into
		/// blurred. The mix material then combines source with blurred into target.
		/// </summary>
		public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
		{
			blurTemp.BlitTexture(blurred.ColorTexture, blurHMaterial);
			blurred.BlitTexture(blurTemp.ColorTexture, blurVMaterial);

			target.BlitTexture(source.ColorTexture, blurred.ColorTexture, mixMaterial);
		}

		/// <summary>
		/// Maps the taps onto x from -3 to 3. For 8 entries, tapSize = 3 / 14.5 ≈ 0.207. The centre
		/// integrates ±0.5·tapSize, and tap i integrates 2·tapSize from (0.5 + 2(i-1))·tapSize, so
		/// tap 7 ends at 14.5·tapSize = 3. Side taps count twice in area, so the full mirrored
		/// kernel sums to 1.
		/// </summary>
		public static void ComputeGaussianFilter1D(float sigma, float[] outFilter)
		{
			float area = 0;

			float tapSize = 3 / (.5f + (outFilter.Length - 1) * 2);

			for (int i = 0; i < outFilter.Length; i++)
			{
				if (i == 0)
				{
					outFilter[i] = (float)ComputeAreaUnderGaussianFunc(sigma, .5f * tapSize * -1.0f, .5f * tapSize);
					area += outFilter[i];
				}
				else
				{
					float weight = (float)ComputeAreaUnderGaussianFunc(sigma, (.5f + (i - 1) * 2) * tapSize, (.5f + i * 2) * tapSize);
					outFilter[i] = weight;
					area += weight * 2;
				}
			}

			for (int i = 0; i < outFilter.Length; i++)
			{
				outFilter[i] /= ((float)area);	// Normalize
			}
		}

		/// <summary>
		/// Integrates exp(-x²/2σ²) without its constant factor, which is harmless because the
		/// filter is normalized afterwards. Simpson's rule uses 4 intervals.
		/// </summary>
		public static double ComputeAreaUnderGaussianFunc(float sigma, float low, float high)
		{
			return SimpsonRule(x =>
					{
						float p = x / sigma; return (float)Math.Exp(-0.5 * p * p);
					}, low, high, 4);
		}

		/// <summary>
		/// Composite Simpson's rule with h = (b - a) / n. The ends weigh 1, odd points 4 and
		/// interior even points 2, and the sum is multiplied by h/3. With n = 4, the points are
		/// weighted 1, 4, 2, 4, 1.
		/// </summary>
		public static float SimpsonRule(Func<float, float> func, float a, float b, int n)
		{
			float h = (b - a) / n;

			float result = 0;

			result += func(a);
			result += func(b);

			for (int i = 1; i < n; i += 2)
			{
				result += 4 * func(a + i * h);
			}

			for (int i = 2; i < n - 1; i += 2)
			{
				result += 2 * func(a + i * h);
			}

			return result * (h / 3);
		}

		private void UpdateBlurFilters()
		{
			// The effective sigma is the axis sigma times BlurAmount, floored at 0.001 so x /
			// sigma never divides by zero. For example, sigma 1 with amount 0.5 gives 0.5, and
			// amount 0 gives 0.001, which puts nearly all weight on the centre tap.
			ComputeGaussianFilter1D(GameMath.Max(0.001f, BlurSigmaHorizontal * this.BlurAmount), blurHFilter);
			ComputeGaussianFilter1D(GameMath.Max(0.001f, BlurSigmaVertical * this.BlurAmount), blurVFilter);

			IMaterialParameter blurHParameter = this.blurHMaterial.GetParameter(filterKernelParameterName);
			blurHParameter.SetValue(blurHFilter);

			IMaterialParameter blurVParameter = this.blurVMaterial.GetParameter(filterKernelParameterName);
			blurVParameter.SetValue(blurVFilter);
		}
	}
}
