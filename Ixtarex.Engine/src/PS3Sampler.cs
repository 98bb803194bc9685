/*
 * Wraps a native sampler pointer and provides FromHandle, which asks the native side for the
 * sampler's type and creates the matching wrapper subclass. Each wrapper it creates is bound with
 * init true, so the subclass fills its cached fields from the native object. Disposal follows the
 * same pattern as the subclasses: Disposing handlers, then destruction of the pointer in self when
 * autoDestroy allows it.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using glitch.ps3;

namespace Ixtarex.Engine
{
	public class PS3Sampler : System.IDisposable, INativeReference
	{
		/// <summary>
		/// _Handle is the pointer passed to Bind and used for property calls; it is kept apart from
		/// self, which only InitSelf sets and only CloseHandle destroys.
		/// </summary>
		protected System.IntPtr _Handle;

		internal PS3Sampler()
			: base()
		{
			_Handle = IntPtr.Zero;
		}

		public virtual void Bind(IntPtr glitchSampler, bool init)
		{
			_Handle = glitchSampler;
		}

		public IntPtr Handle
		{
			get { return _Handle; }
		}
        
		/// <summary>
		/// Returns null when the application runs the null driver, and also for any type the switch
		/// does not list, so callers must check the result. The sum, average and count spatial
		/// types all map to the same PS3SpatialSampler wrapper.
		/// </summary>
		public static PS3Sampler FromHandle(IntPtr glitchSampler, bool autoRelease)
		{
			if (GameApplication.Instance.IsNullDriver()) return null;
			switch (GetSamplerType_private(glitchSampler))
			{
				case E_SAMPLER_TYPE.EST_CONSTANT:
				{ var s = new PS3ConstantSampler(); s.Bind(glitchSampler, true); return s; }
				case E_SAMPLER_TYPE.EST_IMAGE:
				{ var s = new PS3ImageSampler(); s.Bind(glitchSampler, true); return s; }
				case E_SAMPLER_TYPE.EST_ANIMATION:
				{ var s = new PS3AnimationSampler(); s.Bind(glitchSampler, true); return s; }
				case E_SAMPLER_TYPE.EST_RANDOM:
				{ var s = new PS3RandomSampler(); s.Bind(glitchSampler, true); return s; }
				case E_SAMPLER_TYPE.EST_NOISE:
				{ var s = new PS3NoiseSampler(); s.Bind(glitchSampler, true); return s; }
				case E_SAMPLER_TYPE.EST_GEOMETRY:
				{ var s = new PS3GeometrySampler(); s.Bind(glitchSampler, true); return s; }
				case E_SAMPLER_TYPE.EST_SPATIAL_CLOSEST:
				{ var s = new PS3SpatialClosestSampler(); s.Bind(glitchSampler, true); return s; }
				case E_SAMPLER_TYPE.EST_SPATIAL_SUM:
				case E_SAMPLER_TYPE.EST_SPATIAL_AVERAGE:
				case E_SAMPLER_TYPE.EST_SPATIAL_COUNT:
				{ var s = new PS3SpatialSampler(); s.Bind(glitchSampler, true); return s; }
			}
            return null;
		}

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Sampler_Destruct(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.ps3.E_SAMPLER_TYPE PS3Sampler_GetSamplerType_private(System.IntPtr sampler);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Sampler_Release_private(System.IntPtr sampler);

        protected static glitch.ps3.E_SAMPLER_TYPE GetSamplerType_private(System.IntPtr sampler)
        {
            return PS3Sampler_GetSamplerType_private(sampler);
        }

        protected static void Release_private(System.IntPtr sampler)
		{
			PS3Sampler_Release_private(sampler);
		}

		#region INativeReference

        [TemplateIgnore(true)]
		private System.IntPtr self;
        /// <summary>
        /// Throws ObjectDisposedException whenever self is Zero, which covers both a wrapper never
        /// given a pointer through InitSelf and one whose handle CloseHandle has already destroyed.
        /// </summary>
        [TemplateIgnore(true)]
		System.IntPtr INativeReference.Self
		{
			get
			{
				if (self == System.IntPtr.Zero)
					throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

    	protected event System.Action Disposing;

        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private bool autoDestroy = true;
		/// <summary>
		/// Resetting self to Zero after destruction makes any second call do nothing, and the Self
		/// getter then reports the object as disposed.
		/// </summary>
		private void CloseHandle()
		{
			if (self != System.IntPtr.Zero && autoDestroy)
			{
                PS3Sampler_Destruct(self);
                self = System.IntPtr.Zero;
            }
		}

		#endregion
		#region IDisposable

		private bool disposed;

		void System.IDisposable.Dispose()
		{
			Dispose2(true);
			System.GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((System.IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					var d = Disposing;
					if (d != null)
						d();
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Reaching the finalizer means Dispose was never called; it writes a console warning and
		/// does not call Dispose2.
		/// </summary>
		~PS3Sampler()
		{
			System.Console.WriteLine("WARNING: Object of type PS3Sampler was not disposed");
		}

		#endregion
	}
}
