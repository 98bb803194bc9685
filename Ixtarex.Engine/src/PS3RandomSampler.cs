/*
 * Keeps a managed mirror of a native random sampler whose seed and factor are cached in fields and
 * kept in step with the native object through Bind and the property setters. Equality and hashing
 * read only those cached fields. Disposal runs any Disposing handlers, then destroys the native
 * object held in self, if InitSelf stored one with autoDestroy set.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class PS3RandomSampler : PS3Sampler, System.IDisposable, INativeReference
	{
		/// <summary>
		/// _Seed and _Factor are the values the getters, Equals and GetHashCode read; the native
		/// side is queried only in Bind with init set.
		/// </summary>
		private uint _Seed;
		private float _Factor;

		public PS3RandomSampler()
			: base()
		{
		}

		public override bool Equals(object obj)
		{
			var other = obj as PS3RandomSampler;
			if (other == null)
				return false;

			return
				Object.Equals(this._Seed, other._Seed) && 
				Object.Equals(this._Factor, other._Factor);
		}

		/// <summary>
		/// Mixes both cached fields with primes 17 and 31, wrapping on overflow; for example Seed 2
		/// gives (527 + 2) * 31 = 16399, to which Factor's hash is added.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return (17 * 31 + this._Seed.GetHashCode()) * 31 + this._Factor.GetHashCode();
			}
		}

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3RandomSampler_Destruct(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PS3RandomSampler_GetSeed_private(System.IntPtr sampler);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3RandomSampler_GetFactor_private(System.IntPtr sampler);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3RandomSampler_SetSeed_private(System.IntPtr sampler, uint seed);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3RandomSampler_SetFactor_private(System.IntPtr sampler, float factor);

        /// <summary>
        /// base.Bind stores the handle first, so Handle is valid for the calls below. With init
        /// true the native values are pulled into the cache, as PS3Sampler.FromHandle does for new
        /// wrappers; with init false the cached values are pushed out, carrying over settings made
        /// while no handle was bound.
        /// </summary>
        public override void Bind(IntPtr glitchSampler, bool init)
		{
			base.Bind(glitchSampler, init);
			if (init)
			{
				_Seed = GetSeed_private(Handle);
				_Factor = GetFactor_private(Handle);
			}
			else
			{
				SetSeed_private(Handle, _Seed);
				SetFactor_private(Handle, _Factor);
			}
		}

		public uint Seed
		{
			get { return _Seed; }
			// The native setter runs only when the value actually changes and a handle is bound;
			// the field is updated in every case, so an unbound sampler still keeps the value for
			// a later Bind with init false.
			set
			{
				if (value != _Seed && Handle != IntPtr.Zero)
					SetSeed_private(Handle, value);
				_Seed = value;
			}
		}

		public float Factor
		{
			get { return _Factor; }
			set
			{
				if (value != _Factor && Handle != IntPtr.Zero)
					SetFactor_private(Handle, value);
				_Factor = value;
			}
		}

		#region INativeReference

        [TemplateIgnore(true)]
		private System.IntPtr self;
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

        /// <summary>
        /// Passing autoDestroy false suppresses the finalizer and makes CloseHandle leave the
        /// native object in place.
        /// </summary>
        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private bool autoDestroy = true;
		private void CloseHandle()
		{
			if (self != System.IntPtr.Zero && autoDestroy)
			{
                PS3RandomSampler_Destruct(self);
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

		/// <summary>
		/// The disposed flag turns repeat calls into no-ops; Disposing handlers run only when
		/// disposing is true.
		/// </summary>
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

		~PS3RandomSampler()
		{
			System.Console.WriteLine("WARNING: Object of type PS3RandomSampler was not disposed");
		}

		#endregion
		#region Helpers
        protected static uint GetSeed_private(System.IntPtr sampler)
        {
            return PS3RandomSampler_GetSeed_private(sampler);
        }

        protected static float GetFactor_private(System.IntPtr sampler)
        {
            return PS3RandomSampler_GetFactor_private(sampler);
        }

        protected static void SetSeed_private(System.IntPtr sampler, uint seed)
        {
            PS3RandomSampler_SetSeed_private(sampler, seed);
        }

        protected static void SetFactor_private(System.IntPtr sampler, float factor)
        {
            PS3RandomSampler_SetFactor_private(sampler, factor);
        }
        #endregion
    }
}
