/*
 * Adds a rank value to the spatial sampler wrapper, cached in a field and synchronised with the
 * native sampler in the same way as the other samplers: pulled in by Bind with init set, pushed
 * out otherwise, and written through by the setter. Equality and hashing combine the rank with the
 * inherited _SetName field.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class PS3SpatialClosestSampler : PS3SpatialSampler, System.IDisposable, INativeReference
	{
		/// <summary>
		/// _Rank is the value the getter, Equals and GetHashCode read; the native side is queried
		/// only in Bind with init true.
		/// </summary>
		private uint _Rank;

		public PS3SpatialClosestSampler()
			: base()
		{
		}

		public override bool Equals(object obj)
		{
			var other = obj as PS3SpatialClosestSampler;
			if (other == null)
				return false;

			return
				Object.Equals(this._Rank, other._Rank) && 
				Object.Equals(this._SetName, other._SetName);
		}

		/// <summary>
		/// Uses the same 17/31 prime mix as the other samplers, wrapping on overflow; Rank 3 gives
		/// (527 + 3) * 31 = 16430, to which _SetName's hash is added.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return (17 * 31 + this._Rank.GetHashCode()) * 31 + this._SetName.GetHashCode();
			}
		}

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3SpatialClosestSampler_Destruct(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PS3SpatialClosestSampler_GetRank_private(System.IntPtr sampler);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3SpatialClosestSampler_SetRank_private(System.IntPtr sampler, uint rank);

        /// <summary>
        /// The inherited Bind runs before Handle is read here; init true copies the native rank
        /// into _Rank, while init false writes the cached rank to the native sampler.
        /// </summary>
        public override void Bind(IntPtr glitchSampler, bool init)
		{
			base.Bind(glitchSampler, init);
			if (init)
			{
				_Rank = GetRank_private(Handle);
			}
			else
			{
				SetRank_private(Handle, _Rank);
			}
		}

		public uint Rank
		{
			get { return _Rank; }
			// The native call happens only when the rank changes and a handle is bound; the field
			// always takes the new value, so a later Bind with init false applies it.
			set
			{
				if (value != _Rank && Handle != IntPtr.Zero)
					SetRank_private(Handle, value);
				_Rank = value;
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
                PS3SpatialClosestSampler_Destruct(self);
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

		~PS3SpatialClosestSampler()
		{
			System.Console.WriteLine("WARNING: Object of type PS3SpatialClosestSampler was not disposed");
		}

		#endregion
		#region Helpers
        protected static uint GetRank_private(System.IntPtr sampler)
        {
            return PS3SpatialClosestSampler_GetRank_private(sampler);
        }

        protected static void SetRank_private(System.IntPtr sampler, uint rank)
        {
            PS3SpatialClosestSampler_SetRank_private(sampler, rank);
        }
        #endregion
    }
}
