/*
 * Wraps a native geometry sampler held through a raw pointer and forwards its vertex attribute and
 * mesh accessors to the nativeengine library as protected static calls. A derived type supplies
 * the pointer through InitSelf, and INativeReference.Self then hands it out. Dispose runs
 * Dispose2, which raises Disposing and then destroys the native object once, unless InitSelf
 * declined ownership.
 */
using Ixtarex.Templates;
using glitch.video;
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	public class PS3GeometrySampler : PS3Sampler, IDisposable, INativeReference
	{
		[TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// Equality rests on type alone: any two PS3GeometrySampler instances compare equal, and
		/// any other object, null included, does not.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is PS3GeometrySampler))
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		[DllImport("nativeengine", EntryPoint = "PS3GeometrySampler_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3GeometrySampler_Destruct(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "PS3GeometrySampler_GetVertexAttribute_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern E_VERTEX_ATTRIBUTE PS3GeometrySampler_GetVertexAttribute_private(IntPtr sampler);

		[DllImport("nativeengine", EntryPoint = "PS3GeometrySampler_SetVertexAttribute_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3GeometrySampler_SetVertexAttribute_private(IntPtr sampler, E_VERTEX_ATTRIBUTE attr);

		[DllImport("nativeengine", EntryPoint = "PS3GeometrySampler_GetMesh_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PS3GeometrySampler_GetMesh_private(IntPtr sampler);

		[DllImport("nativeengine", EntryPoint = "PS3GeometrySampler_SetMesh_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3GeometrySampler_SetMesh_private(IntPtr sampler, IntPtr mesh);

		/// <summary>
		/// When false, the native object is treated as borrowed: CloseHandle leaves it alive and
		/// InitSelf suppresses the finalizer warning.
		/// </summary>
		private bool autoDestroy = true;

		public PS3GeometrySampler()
		{
		}

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// A zero pointer means either InitSelf was never called or CloseHandle already
				// destroyed the object, so both cases report as disposed.
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		protected event Action Disposing;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			// Zeroing self after Destruct makes later Self access throw instead of handing out a
			// freed pointer.
			if (self != IntPtr.Zero && autoDestroy)
			{
				PS3GeometrySampler_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		private bool disposed;

		protected virtual void Dispose2(bool disposing)
		{
			// The disposed flag turns repeated Dispose calls into no-ops, so the destructor and
			// Disposing handlers run at most once.
			if (!disposed)
			{
				if (disposing)
				{
					// Copying the event to a local keeps the null check and the call on the same
					// delegate; handlers run before CloseHandle, so they can still reach the
					// native object.
					Action disposing2 = Disposing;
					if (disposing2 != null)
					{
						disposing2();
					}
				}
				CloseHandle();
				disposed = true;
			}
		}

		~PS3GeometrySampler()
		{
			// Only logs a warning; it calls neither Dispose2 nor CloseHandle.
			Console.WriteLine("WARNING: Object of type PS3GeometrySampler was not disposed");
		}

		/// <summary>
		/// These static wrappers pass the given pointer straight to native code with no zero or
		/// disposed check, so callers must supply a live sampler pointer.
		/// </summary>
		protected static E_VERTEX_ATTRIBUTE GetVertexAttribute_private(IntPtr sampler)
		{
			return PS3GeometrySampler_GetVertexAttribute_private(sampler);
		}

		protected static void SetVertexAttribute_private(IntPtr sampler, E_VERTEX_ATTRIBUTE attr)
		{
			PS3GeometrySampler_SetVertexAttribute_private(sampler, attr);
		}

		protected static IntPtr GetMesh_private(IntPtr sampler)
		{
			return PS3GeometrySampler_GetMesh_private(sampler);
		}

		protected static void SetMesh_private(IntPtr sampler, IntPtr mesh)
		{
			PS3GeometrySampler_SetMesh_private(sampler, mesh);
		}
	}
}
