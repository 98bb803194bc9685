/*
 * Three post-process components share one pattern: each exposes its enabled flag and pass count to
 * the renderer, blits the source colour texture into the target through one or more materials, and
 * releases its materials on the render context when disposed. GaussianBlur precomputes normalized
 * one-sided Gaussian weights by numeric integration and uploads them to a horizontal and a
 * vertical blur material, used in that pass order. Mist keeps per-camera accumulated movement and
 * rotation and turns them into scrolling times for a noise-driven mist material.
 * PostProcessComponent is a single-pass base whose subclasses pick a material file and fill in
 * parameters before each blit. Every class also maps member names to integer tokens and reads or
 * writes members by token, forwarding any level above zero to its base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
	[Component("Graphics/Post Process/Gaussian Blur", false)]
	[KeepInHeadlessMode(false)]
	public class GaussianBlur : Component, IPostProcess, IDisposable, IFastAccess
	{
		/// <summary>
		/// Eight one-sided weights (a centre tap plus seven mirrored taps) give 1 + 2·7 = 15 taps,
		/// which is this value.
		/// </summary>
		public const Int32 FilterKernelSize = 15;

		/// <summary>
		/// Index 0 is the centre weight and indices 1..7 are used on both sides of it, so after
		/// normalization the centre plus twice the rest sums to 1.
		/// </summary>
		float[] blurHFilter;
		float[] blurVFilter;
		Material blurHMaterial;
		Material blurVMaterial;
		float amount = 1f;
		float sigmaHorizontal = 1f;
		float sigmaVertical = 1f;

		/// <summary>
		/// Built on first use by ask and shared by all instances; it maps member keys to the token
		/// numbers used in the switches below.
		/// </summary>
		static Dictionary<FastTokenKey, Int32> __FastAccessMap;

		/// <summary>
		/// The materials must exist before UpdateFilters runs, because it writes the computed
		/// kernels into both of them.
		/// </summary>
		public GaussianBlur()
		{
			blurHMaterial = Material.FromFile("PostProcess/GaussianBlur.bdae", "BlurHorizontal");
			blurVMaterial = Material.FromFile("PostProcess/GaussianBlur.bdae", "BlurVertical");
			blurHFilter = new float[8];
			blurVFilter = new float[8];
			UpdateFilters();
		}

		public bool ForceUseTargetDepth
		{
			get { return false; }
		}

		public string RenderLayer
		{
			get { return ""; }
		}

		/// <summary>
		/// Composite Simpson integration of func over [a, b] using n intervals. For even n the
		/// weights are 1, 4, 2, 4, …, 4, 1, all multiplied by step/3. For example, n = 4 gives f(a)
		/// + 4f(a+s) + 2f(a+2s) + 4f(a+3s) + f(b).
		/// </summary>
		public static float SimpsonRule(Func<float, float> func, float a, float b, int n)
		{
			float step = (b - a) / n;
			float sum = 0f;
			sum += func(a);
			sum += func(b);
			for (int i = 1; i < n; i += 2)
				sum += 4f * func(a + i * step);
			for (int i = 2; i < n - 1; i += 2)
				sum += 2f * func(a + i * step);
			return sum * (step / 3f);
		}

		/// <summary>
		/// Integrates the unnormalized Gaussian exp(-x²/2σ²) over [low, high] with four Simpson
		/// intervals. The constant factor is omitted because ComputeGaussianFilter1D normalizes the
		/// weights afterwards.
		/// </summary>
		public static double ComputeAreaUnderGaussianFunc(float sigma, float low, float high)
		{
			return SimpsonRule(x =>
			{
				float scaled = x / sigma;
				return (float)Math.Exp(-0.5 * scaled * scaled);
			}, low, high, 4);
		}

		/// <summary>
		/// Each weight is the Gaussian area over one slice of a fixed range [-3, 3]. The centre
		/// slice is one unit wide and every outer slice is two units wide. Sigma therefore changes
		/// only the shape of the curve, never the width the kernel covers.
		/// </summary>
		public static void ComputeGaussianFilter1D(float sigma, float[] outFilter)
		{
			float total = 0f;
			// Maps sample units to integration units so that the outer edge of the last slice
			// lands at 3. With 8 weights: 0.5 + 7·2 = 14.5, scale = 3/14.5 ≈ 0.207, and the last
			// slice spans [12.5, 14.5]·scale ≈ [2.59, 3].
			float scale = 3f / (0.5f + (outFilter.Length - 1) * 2f);
			for (int i = 0; i < outFilter.Length; i++)
			{
				if (i == 0)
				{
					outFilter[i] = (float)ComputeAreaUnderGaussianFunc(sigma, -0.5f * scale, 0.5f * scale);
					total += outFilter[i];
				}
				else
				{
					// Slice i spans (0.5 + 2(i−1)) to (0.5 + 2i) units; for i = 1 that is [0.5,
					// 2.5]·scale. The weight counts twice in total because the same weight is used
					// on the mirrored side.
					float weight = (float)ComputeAreaUnderGaussianFunc(sigma, (0.5f + (i - 1) * 2f) * scale, (0.5f + i * 2f) * scale);
					outFilter[i] = weight;
					total += weight * 2f;
				}
			}
			// Dividing by the symmetric total makes centre + 2·(sum of outer weights) equal 1, so
			// the blur keeps overall brightness.
			for (int i = 0; i < outFilter.Length; i++)
				outFilter[i] /= total;
		}

		/// <summary>
		/// Called whenever Amount or a sigma changes. Amount scales both sigmas, so with Amount =
		/// 0.5 and SigmaHorizontal = 1 the horizontal kernel uses σ = 0.5.
		/// </summary>
		void UpdateFilters()
		{
			// The 0.001 floor keeps σ positive when Amount is 0 or a sigma is zero or negative, so
			// the integrand never divides by zero.
			ComputeGaussianFilter1D(GameMath.Max(0.001f, SigmaHorizontal * Amount), blurHFilter);
			ComputeGaussianFilter1D(GameMath.Max(0.001f, SigmaVertical * Amount), blurVFilter);
			blurHMaterial.GetParameter("filterKernel").SetValue(blurHFilter);
			blurVMaterial.GetParameter("filterKernel").SetValue(blurVFilter);
		}

		public float Amount
		{
			get { return amount; }
			set
			{
				// Values outside [0, 1] are clamped. The filters are rebuilt only when the clamped
				// value actually differs from the stored one.
				float clamped = GameMath.Clamp(value, 0f, 1f);
				if (clamped != amount)
				{
					amount = clamped;
					UpdateFilters();
				}
			}
		}

		/// <summary>
		/// Neither sigma is clamped; any product that falls at or below 0.001 is raised to that
		/// floor inside UpdateFilters.
		/// </summary>
		public float SigmaHorizontal
		{
			get { return sigmaHorizontal; }
			set
			{
				if (value != sigmaHorizontal)
				{
					sigmaHorizontal = value;
					UpdateFilters();
				}
			}
		}

		public float SigmaVertical
		{
			get { return sigmaVertical; }
			set
			{
				if (value != sigmaVertical)
				{
					sigmaVertical = value;
					UpdateFilters();
				}
			}
		}

		/// <summary>
		/// Runs DisposeMaterial through the render context with the Send option, so the materials
		/// are released on that context rather than on the caller's thread.
		/// </summary>
		public virtual void Dispose()
		{
			SynchronizationContextExtension.Run(GameApplication.Instance.RenderContext, () => DisposeMaterial(), SynchronizationContextRunOption.Send);
		}

		/// <summary>
		/// Turns false once the materials have been disposed or when Amount is exactly 0, so a
		/// zero-strength blur costs no passes.
		/// </summary>
		public virtual bool PostProcessEnabled
		{
			get { return blurHMaterial != null && blurVMaterial != null && !(Amount == 0f); }
		}

		public virtual int PostProcessPassCount
		{
			get { return 2; }
		}

		/// <summary>
		/// Pass 0 uses the horizontal material and every other pass uses the vertical one. With two
		/// passes this gives one horizontal blit followed by one vertical blit.
		/// </summary>
		public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
		{
			target.BlitTexture(source.ColorTexture, pass == 0 ? blurHMaterial : blurVMaterial, BlitTextureOptions.None);
		}

		public void DisposeMaterial()
		{
			if (blurHMaterial != null)
			{
				blurHMaterial.Dispose();
				blurHMaterial = null;
			}
			if (blurVMaterial != null)
			{
				blurVMaterial.Dispose();
				blurVMaterial = null;
			}
		}

		public override void OnPostUpdate()
		{
			base.OnPostUpdate();
		}

		/// <summary>
		/// Synchronized makes the lazy map creation and the lookup run under one lock, so
		/// concurrent first callers cannot build the map twice.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static Int32 ask(FastTokenKey fastTokenKey, Int32 level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(12)
			{
				
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "amount")] = 1,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "sigmaHorizontal")] = 2,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "sigmaVertical")] = 3,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "blurHMaterial")] = 4,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "blurVMaterial")] = 5,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "ForceUseTargetDepth")] = 6,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "RenderLayer")] = 7,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "Amount")] = 8,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "SigmaHorizontal")] = 9,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "SigmaVertical")] = 10,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "PostProcessEnabled")] = 11,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.GaussianBlur", "PostProcessPassCount")] = 12
			};
			int token;
			// A known key yields its token with level stored in bits 24 and up; for example,
			// "Amount" at level 2 gives 8 | 2<<24 = 33554440. An unknown key is handed to
			// Component.aei with level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = Component.aei(fastTokenKey, level + 1);
			else token |= level << 24;
			return token;
		}

		/// <summary>
		/// A nonzero level means the token belongs to a base class, so the call is forwarded with
		/// level lowered by one.
		/// </summary>
		void IFastAccess.SetFastValue(Int32 token, Int32 level, Object value)
		{
			if (level != 0) { base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return; }
			// Read-only tokens are accepted and ignored. Field tokens (1–5) assign the backing
			// field directly and skip UpdateFilters and the Amount clamp, while property tokens
			// (8–10) go through the setters. A value of the wrong type fails at the cast.
			switch (token)
			{
				////////// readonly properties not supported in FastAccess //////////
				
				case 6: /* ForceUseTargetDepth */
				case 7: /* RenderLayer */
				
				case 11: /* PostProcessEnabled */
				case 12: /* PostProcessPassCount */ break;
				
				////////// variables //////////
				
				case 1: /* amount */ amount = (Single)value; break;
				
				case 2: /* sigmaHorizontal */ sigmaHorizontal = (Single)value; break;
				
				case 3: /* sigmaVertical */ sigmaVertical = (Single)value; break;
				
				case 4: /* blurHMaterial */ blurHMaterial = (Material)value; break;
				
				case 5: /* blurVMaterial */ blurVMaterial = (Material)value; break;
				
				////////// properties //////////
				
				case 8: /* Amount */ Amount = (Single)value; break;
				
				case 9: /* SigmaHorizontal */ SigmaHorizontal = (Single)value; break;
				
				case 10: /* SigmaVertical */ SigmaVertical = (Single)value; break;
				
				// Any token not listed for this class raises FastAccessException.
				default: throw new FastAccessException(token);
			}
		}

		Object IFastAccess.GetFastValue(Int32 token, Int32 level)
		{
			// Tokens 1–12 mirror the map in ask; value-type results are returned boxed.
			if (level != 0) return base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			
			switch (token)
			{
				////////// variables //////////
				
				case 1: /* amount */ return amount;
				
				case 2: /* sigmaHorizontal */ return sigmaHorizontal;
				
				case 3: /* sigmaVertical */ return sigmaVertical;
				
				case 4: /* blurHMaterial */ return blurHMaterial;
				
				case 5: /* blurVMaterial */ return blurVMaterial;
				
				////////// readonly properties //////////
				
				case 6: /* ForceUseTargetDepth */ return ForceUseTargetDepth;
				case 7: /* RenderLayer */ return RenderLayer;
				
				////////// properties //////////
				
				case 8: /* Amount */ return Amount;
				
				case 9: /* SigmaHorizontal */ return SigmaHorizontal;
				
				case 10: /* SigmaVertical */ return SigmaVertical;
				
				case 11: /* PostProcessEnabled */ return PostProcessEnabled;
				case 12: /* PostProcessPassCount */ return PostProcessPassCount;
				
				default: throw new FastAccessException(token);
			}
		}
	}

	[KeepInHeadlessMode(false)]
	[Component("Graphics/Post Process/Mist", false)]
	[Scriptable]
	public partial class Mist : Component, IPostProcess, IDisposable, IFastAccess
	{
		/// <summary>
		/// Per-camera state from the previous rendered frame. Each frame's deltas are measured
		/// against it, and it also holds the mist times accumulated for that camera.
		/// </summary>
		private class MistCameraInfo
		{
			public Vector3 Position;
			public Angle Yaw;
			public Angle Pitch;
			public float ForwardTime;
			public Vector2 PanTime;
		}

		/// <summary>
		/// Advanced only in OnEditorUpdate, by frame time scaled by AmbientSpeed and
		/// AmbientPanSpeed, and shared by every camera.
		/// </summary>
		Time ambientMistTime;
		Time ambientPanMistTime;
		Texture perlinTexture;
		Material mistMaterial;
		/// <summary>
		/// Keyed by camera, so each camera's mist scrolls from its own movement history; entries
		/// are created on first render.
		/// </summary>
		Dictionary<CameraComponent, MistCameraInfo> cameraInfo = new Dictionary<CameraComponent, MistCameraInfo>();

		static Dictionary<FastTokenKey, Int32> __FastAccessMap;

		bool IPostProcess.ForceUseTargetDepth
		{
			get { return false; }
		}

		public string RenderLayer
		{
			get { return ""; }
		}

		public float AmbientSpeed { get; set; } = 1.25f;

		public float AmbientPanSpeed { get; set; } = 0.01f;

		public float ForwardSpeed { get; set; } = 1f;

		public float MoveSpeed { get; set; } = 0.5f;

		public Vector2 PanSpeed { get; set; } = new Vector2(0.04f, 0.1f);

		public Vector2 RotationSpeed { get; set; } = new Vector2(1f, 1f);

		/// <summary>
		/// Alpha starts at 0, and PostProcessEnabled requires alpha above 0, so the mist stays off
		/// until a visible colour is set.
		/// </summary>
		public Color Color { get; set; } = new Color(1f, 1f, 1f, 0f);

		public float Intensity { get; set; } = 1f;

		/// <summary>
		/// Loads the material first, then the noise texture. Both must be present for
		/// PostProcessEnabled to turn true.
		/// </summary>
		protected override void OnCreate()
		{
			UpdateMaterial();
			perlinTexture = Texture.FromFile("3d/VFX/Perlin4.tga", Texture.CreateOptions.CreateMipmaps);
		}

		/// <summary>
		/// Disposes any previous material (which also unsubscribes its handler) before loading a
		/// fresh one and subscribing to it. A reload therefore never leaves two handlers attached.
		/// </summary>
		void UpdateMaterial()
		{
			DisposeMaterial();
			mistMaterial = Material.FromFile("Mist.bdae", "Default");
			mistMaterial.DataChanged += material_DataChanged;
		}

		/// <summary>
		/// Reloads the material whenever its data changes; the new instance starts without the
		/// parameters set on the old one.
		/// </summary>
		void material_DataChanged()
		{
			UpdateMaterial();
		}

		/// <summary>
		/// The delta comes from GetTime, so the ambient mist also drifts while the world is not in
		/// play mode.
		/// </summary>
		public override void OnEditorUpdate()
		{
			ambientMistTime += GetTime() * AmbientSpeed;
			ambientPanMistTime += GetTime() * AmbientPanSpeed;
		}

		public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
		{
			UpdateMist(renderInfo);
			// Set on every pass rather than once, so a material reloaded through DataChanged
			// receives the texture again.
			mistMaterial.GetParameter("perlinTexture").SetValue(perlinTexture);
			target.BlitTexture(source.ColorTexture, mistMaterial, BlitTextureOptions.None);
		}

		/// <summary>
		/// Converts camera motion since the last frame into mist time offsets, sends them together
		/// with colour and intensity to the material, then stores the new camera pose for the next
		/// frame.
		/// </summary>
		void UpdateMist(RenderInfo renderInfo)
		{
			CameraComponent camera = renderInfo.Camera;
			Angle yaw, pitch;
			camera.GameObject.WorldRotation.ToYawPitch(out yaw, out pitch);
			Vector3 position = camera.GameObject.WorldPosition;

			MistCameraInfo info;
			// A new entry copies the current yaw and pitch, so the first frame adds no rotational
			// pan.
			if (!cameraInfo.TryGetValue(camera, out info))
			{
				info = new MistCameraInfo();
				info.Yaw = yaw;
				info.Pitch = pitch;
				cameraInfo.Add(camera, info);
			}

			float forwardTime = info.ForwardTime;
			Vector2 panTime = info.PanTime;
			Vector3 front = camera.GameObject.Front;
			Vector3 up = camera.GameObject.Up;
			Vector3 right = camera.GameObject.Right;
			// Movement in world units since the last frame; the projections onto front, right and
			// up below take the camera's axes into account.
			Vector3 movement = position - info.Position;

			// Along the view, the net rate equals ForwardSpeed, and sideways only MoveSpeed
			// applies. With the defaults (1 and 0.5), moving 2 units forward adds 2, moving 2
			// units sideways adds 1, and moving 2 units backward adds 0.
			forwardTime += movement.Dot(front) * (ForwardSpeed - MoveSpeed);
			forwardTime += movement.Length * MoveSpeed;
			// Right and up motion scroll the noise horizontally and vertically. Y is subtracted so
			// that upward motion pans the noise the other way.
			panTime.X += right.Dot(movement) * PanSpeed.X;
			panTime.Y -= up.Dot(movement) * PanSpeed.Y;
			// Signed normalization keeps a turn across ±180° from counting as a near-full
			// revolution. Dividing by the FOV makes turning through one full field of view add 1;
			// at 60° pitch, cos = 0.5 halves that.
			panTime.X += GameMath.Cos(pitch) * (yaw - info.Yaw).Normalize(AngleNormalizeMode.Signed).Radians / camera.HorizontalFov.Radians;
			// Pitch change is divided by the vertical FOV, so tilting through one full vertical
			// field of view shifts the vertical pan by 1.
			panTime.Y -= (pitch - info.Pitch).Normalize(AngleNormalizeMode.Signed).Radians / camera.VerticalFov.Radians;

			// The shared ambient time is combined with this camera's accumulated forward time, and
			// ambient pan acts only on the Y component.
			mistMaterial.GetParameter("mistBaseTime").SetValue(ambientMistTime.Seconds + forwardTime);
			mistMaterial.GetParameter("mistPanTime").SetValue(new Vector2(0f, ambientPanMistTime.Seconds) + panTime);
			mistMaterial.GetParameter("mistColor").SetValue(Color);
			mistMaterial.GetParameter("mistIntensity").SetValue(Intensity);

			// Stored last, after the material has been fed, so the next frame's deltas start from
			// this frame's pose.
			info.Position = position;
			info.Yaw = yaw;
			info.Pitch = pitch;
			info.ForwardTime = forwardTime;
			info.PanTime = panTime;
		}

		/// <summary>
		/// Uses world delta time while playing and application delta time otherwise, so the speeds
		/// apply in and out of play mode.
		/// </summary>
		Time GetTime()
		{
			if (World.PlayMode == PlayMode.Playing)
				return World.DeltaTime;
			return GameApplication.Instance.ApplicationDeltaTime;
		}

		/// <summary>
		/// Requires both resources to be loaded and a colour alpha above 0; Intensity does not
		/// affect this check.
		/// </summary>
		public virtual bool PostProcessEnabled
		{
			get { return mistMaterial != null && perlinTexture != null && Color.A > 0f; }
		}

		public virtual int PostProcessPassCount
		{
			get { return 1; }
		}

		public virtual void DisposeMaterial()
		{
			if (mistMaterial != null)
			{
				// Unsubscribing before Dispose stops a disposed material from triggering
				// UpdateMaterial through DataChanged.
				mistMaterial.DataChanged -= material_DataChanged;
				mistMaterial.Dispose();
				mistMaterial = null;
			}
		}

		/// <summary>
		/// Material and texture are released inside one call on the render context with the Send
		/// option, and both fields end up null.
		/// </summary>
		public virtual void Dispose()
		{
			SynchronizationContextExtension.Run(GameApplication.Instance.RenderContext, () =>
			{
				DisposeMaterial();
				perlinTexture?.Dispose();
				perlinTexture = null;
			}, SynchronizationContextRunOption.Send);
		}

		/// <summary>
		/// Same scheme as ask in GaussianBlur, with Mist's 17 members; unknown keys go to
		/// Component.aei with level + 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static Int32 asn(FastTokenKey fastTokenKey, Int32 level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(17)
			{
				
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "cameraInfo")] = 1,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "ambientMistTime")] = 2,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "ambientPanMistTime")] = 3,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "perlinTexture")] = 4,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "mistMaterial")] = 5,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "Ixtarex.Engine.IPostProcess.ForceUseTargetDepth")] = 6,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "RenderLayer")] = 7,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "AmbientSpeed")] = 8,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "AmbientPanSpeed")] = 9,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "ForwardSpeed")] = 10,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "MoveSpeed")] = 11,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "PanSpeed")] = 12,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "RotationSpeed")] = 13,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "Color")] = 14,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "Intensity")] = 15,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "PostProcessEnabled")] = 16,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.Mist", "PostProcessPassCount")] = 17
			};
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = Component.aei(fastTokenKey, level + 1);
			else token |= level << 24;
			return token;
		}

		void IFastAccess.SetFastValue(Int32 token, Int32 level, Object value)
		{
			// Tokens for other levels are forwarded to the base class with level lowered by one;
			// tokens 6, 7, 16 and 17 are read-only and ignored.
			if (level != 0) { base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return; }
			switch (token)
			{
				////////// readonly properties not supported in FastAccess //////////
				
				case 6: /* ForceUseTargetDepth */
				case 7: /* RenderLayer */
				
				case 16: /* PostProcessEnabled */
				case 17: /* PostProcessPassCount */ break;
				
				////////// variables //////////
				
				case 1: /* cameraInfo */ cameraInfo = (Dictionary<CameraComponent, MistCameraInfo>)value; break;
				
				case 2: /* ambientMistTime */ ambientMistTime = (Time)value; break;
				
				case 3: /* ambientPanMistTime */ ambientPanMistTime = (Time)value; break;
				
				case 4: /* perlinTexture */ perlinTexture = (Texture)value; break;
				
				// Assigning the material directly neither removes the DataChanged handler from the
				// current material nor adds one to the new material.
				case 5: /* mistMaterial */ mistMaterial = (Material)value; break;
				
				////////// properties //////////
				
				case 8: /* AmbientSpeed */ AmbientSpeed = (Single)value; break;
				
				case 9: /* AmbientPanSpeed */ AmbientPanSpeed = (Single)value; break;
				
				case 10: /* ForwardSpeed */ ForwardSpeed = (Single)value; break;
				
				case 11: /* MoveSpeed */ MoveSpeed = (Single)value; break;
				
				case 12: /* PanSpeed */ PanSpeed = (Vector2)value; break;
				
				case 13: /* RotationSpeed */ RotationSpeed = (Vector2)value; break;
				
				// The alpha of the assigned colour decides whether the mist pass is enabled.
				case 14: /* Color */ Color = (Color)value; break;
				
				case 15: /* Intensity */ Intensity = (Single)value; break;
				
				default: throw new FastAccessException(token);
			}
		}
	}

	[KeepInHeadlessMode(false)]
	public partial class PostProcessComponent : Component, IPostProcess, IDisposable, IFastAccess
	{
		/// <summary>
		/// When true, each blit also passes the source depth texture to the material.
		/// </summary>
		bool useDepth;
		protected Material material;
		string materialFileName;

		static Dictionary<FastTokenKey, Int32> __FastAccessMap;

		/// <summary>
		/// UpdateMaterial is virtual, so an override runs here before the derived constructor body
		/// and cannot rely on fields that body sets.
		/// </summary>
		protected PostProcessComponent(string materialFileName, bool useDepth = false)
		{
			this.materialFileName = materialFileName;
			this.useDepth = useDepth;
			UpdateMaterial();
		}

		bool IPostProcess.ForceUseTargetDepth
		{
			get { return false; }
		}

		public string RenderLayer { get; set; } = "";

		void material_DataChanged()
		{
			UpdateMaterial();
		}

		/// <summary>
		/// Releases the current material before loading materialFileName again, and subscribes to
		/// DataChanged so that edits to the material data trigger a reload.
		/// </summary>
		protected virtual void UpdateMaterial()
		{
			DisposeMaterial();
			material = Material.FromFile(materialFileName, "");
			material.DataChanged += material_DataChanged;
		}

		/// <summary>
		/// UpdateMaterialParameters runs first so subclasses can set shader values for this frame,
		/// then the blit selects the depth or colour-only overload according to useDepth.
		/// </summary>
		public virtual void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
		{
			UpdateMaterialParameters(material);
			if (!useDepth)
			{
				target.BlitTexture(source.ColorTexture, material, BlitTextureOptions.None);
				return;
			}
			target.BlitTexture(source.ColorTexture, source.DepthTexture, material, BlitTextureOptions.None);
		}

		public virtual bool PostProcessEnabled
		{
			get { return material != null; }
		}

		public virtual int PostProcessPassCount
		{
			get { return 1; }
		}

		/// <summary>
		/// An empty hook that subclasses override to push their parameters into the material before
		/// every blit.
		/// </summary>
		protected virtual void UpdateMaterialParameters(Material material)
		{
		}

		public virtual void Dispose()
		{
			SynchronizationContextExtension.Run(GameApplication.Instance.RenderContext, () => DisposeMaterial(), SynchronizationContextRunOption.Send);
		}

		/// <summary>
		/// Handler removal comes before Dispose so the old material cannot call back into
		/// UpdateMaterial; material ends up null, which also disables the effect.
		/// </summary>
		protected virtual void DisposeMaterial()
		{
			if (material != null)
			{
				material.DataChanged -= material_DataChanged;
				material.Dispose();
				material = null;
			}
		}

		/// <summary>
		/// Same lazy, locked token map as the classes above, with seven entries for this class.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static Int32 asp(FastTokenKey fastTokenKey, Int32 level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(7)
			{
				
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PostProcessComponent", "useDepth")] = 1,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PostProcessComponent", "material")] = 2,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PostProcessComponent", "materialFileName")] = 3,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PostProcessComponent", "Ixtarex.Engine.IPostProcess.ForceUseTargetDepth")] = 4,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PostProcessComponent", "PostProcessEnabled")] = 5,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PostProcessComponent", "RenderLayer")] = 6,
				[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PostProcessComponent", "PostProcessPassCount")] = 7
			};
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = Component.aei(fastTokenKey, level + 1);
			else token |= level << 24;
			return token;
		}

		/// <summary>
		/// Level and read-only handling match the other components: nonzero levels go to the base
		/// and tokens 4, 5 and 7 are ignored.
		/// </summary>
		void IFastAccess.SetFastValue(Int32 token, Int32 level, Object value)
		{
			if (level != 0) { base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return; }
			switch (token)
			{
				////////// readonly properties not supported in FastAccess //////////
				
				case 4: /* Ixtarex.Engine.IPostProcess.ForceUseTargetDepth */
				case 5: /* PostProcessEnabled */
				case 7: /* PostProcessPassCount */ break;
				
				////////// variables //////////
				
				case 1: /* useDepth */ useDepth = (Boolean)value; break;
				
				case 2: /* material */ material = (Material)value; break;
				
				// Changing materialFileName or useDepth here does not reload the material; the new
				// file name is used on the next UpdateMaterial call.
				case 3: /* materialFileName */ materialFileName = (String)value; break;
				
				////////// properties //////////
				
				case 6: /* RenderLayer */ RenderLayer = (String)value; break;
				
				default: throw new FastAccessException(token);
			}
		}
	}
}
