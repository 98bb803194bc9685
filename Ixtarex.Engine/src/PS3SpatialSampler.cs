/*
 * Wraps a native spatial sampler and caches its spatial set name, which is read from native at
 * bind time and is the only value used for equality and hashing. Bind first lets the base class
 * store the handle, then reads the name through a UTF-8 marshaler. Ownership is tracked separately
 * in self, which only InitSelf sets. Dispose runs once, raises Disposing only on an explicit call,
 * and destroys the native object only when self is set and autoDestroy holds.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using glitch.ps3;

namespace Ixtarex.Engine
{
	public class PS3SpatialSampler : PS3Sampler, System.IDisposable, INativeReference
	{
        /// <summary>
        /// Placeholder until Bind reads the real name from native.
        /// </summary>
        protected string _SetName = "Unknown";

		public PS3SpatialSampler()
			: base()
		{
		}

		public override bool Equals(object obj)
		{
			// The as cast also accepts derived wrappers such as PS3SpatialClosestSampler, and only
			// the set name is compared.
			var other = obj as PS3SpatialSampler;
			if (other == null)
				return false;

			return
				Object.Equals(this._SetName, other._SetName);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Hash uses only the set name, matching Equals.
				return this._SetName.GetHashCode();
			}
		}
        
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3SpatialSampler_Destruct(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr PS3SpatialSampler_GetSpatialSetName_private(System.IntPtr sampler);

        /// <summary>
        /// The set name is always read from native, whatever init is, since this wrapper exposes no
        /// setter for it.
        /// </summary>
        public override void Bind(IntPtr glitchSampler, bool init)
		{
            base.Bind(glitchSampler, init);
            // glitchSampler is the same pointer that base.Bind has just stored as Handle.
            _SetName = GetSpatialSetName_private(glitchSampler);
		}

		public string SpatialSetName
		{
			get { return _SetName; }
		}

		#region INativeReference

        [TemplateIgnore(true)]
		private System.IntPtr self;
        [TemplateIgnore(true)]
		System.IntPtr INativeReference.Self
		{
			get
			{
				// self is separate from _Handle and stays zero until InitSelf, so Self throws both
				// before InitSelf and after CloseHandle.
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
			// When autoDestroy is false the pointer is kept and never destroyed here.
			if (self != System.IntPtr.Zero && autoDestroy)
			{
                PS3SpatialSampler_Destruct(self);
                self = System.IntPtr.Zero;
            }
		}

		#endregion
		#region IDisposable

		private bool disposed;

		void System.IDisposable.Dispose()
		{
			Dispose2(true);
			// This stops the finalizer's not-disposed warning once Dispose has run.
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
				// CloseHandle runs whatever the disposing flag, but only the explicit path raises
				// Disposing.
				CloseHandle();
				disposed = true;
			}
		}

		~PS3SpatialSampler()
		{
			System.Console.WriteLine("WARNING: Object of type PS3SpatialSampler was not disposed");
		}

		#endregion
		#region Helpers

        /// <summary>
        /// Converts the native UTF-8 string returned by the sampler into a managed string.
        /// </summary>
        protected static string GetSpatialSetName_private(System.IntPtr sampler)
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PS3SpatialSampler_GetSpatialSetName_private(sampler));
        }
        #endregion
    }
}
