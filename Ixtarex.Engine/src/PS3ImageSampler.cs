/*
 * Wraps a native image sampler and keeps a managed copy of its image path in step with the native
 * side. Bind picks the direction: on init it reads the path from native code, otherwise it pushes
 * the cached path back. The Path setter pushes at once only when a handle exists. Strings cross
 * the boundary as UTF-8 through UTF8StringMarshaler, and ownership and disposal follow the same
 * InitSelf, Dispose2 and CloseHandle pattern as the geometry sampler.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class PS3ImageSampler : PS3Sampler, IDisposable, INativeReference
	{
		private string m_imagePath;

		[TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// Example: a Path set while Handle is zero lives only in m_imagePath. A later Bind with
		/// init false writes it to the native sampler, while Bind with init true overwrites it with
		/// the native value.
		/// </summary>
		public override void Bind(IntPtr glitchSampler, bool init)
		{
			base.Bind(glitchSampler, init);
			if (init)
			{
				m_imagePath = GetImagePath_private(Handle);
			}
			else
			{
				SetImagePath_private(Handle, m_imagePath);
			}
		}

		public override bool Equals(object obj)
		{
			if (!(obj is PS3ImageSampler))
			{
				return false;
			}
			// Two samplers are equal when their paths match ordinally; two null paths also count
			// as equal.
			return string.Equals(m_imagePath, ((PS3ImageSampler)obj).m_imagePath);
		}

		public override int GetHashCode()
		{
			// Null paths hash to 0, so samplers that are equal by the Equals above get equal
			// hashes.
			return m_imagePath != null ? m_imagePath.GetHashCode() : 0;
		}

		public string Path
		{
			get
			{
				return m_imagePath;
			}
			set
			{
				m_imagePath = value;
				if (Handle != IntPtr.Zero)
				{
					SetImagePath_private(Handle, m_imagePath);
				}
			}
		}

		[DllImport("nativeengine", EntryPoint = "PS3ImageSampler_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PS3ImageSampler_Destruct(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "PS3ImageSampler_GetImagePath_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PS3ImageSampler_GetImagePath_private(IntPtr sampler);

		[DllImport("nativeengine", EntryPoint = "PS3ImageSampler_SetImagePath_private", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool PS3ImageSampler_SetImagePath_private(IntPtr sampler, IntPtr path);

		private bool autoDestroy = true;

		public PS3ImageSampler()
		{
		}

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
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
			if (self != IntPtr.Zero && autoDestroy)
			{
				PS3ImageSampler_Destruct(self);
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
			if (!disposed)
			{
				if (disposing)
				{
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

		~PS3ImageSampler()
		{
			Console.WriteLine("WARNING: Object of type PS3ImageSampler was not disposed");
		}

		protected static string GetImagePath_private(IntPtr sampler)
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PS3ImageSampler_GetImagePath_private(sampler));
		}

		protected static bool SetImagePath_private(IntPtr sampler, string path)
		{
			// The path is copied into native UTF-8 memory that is freed only after the native call
			// returns. The native bool comes back as a single byte (U1).
			IntPtr ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
			bool result = PS3ImageSampler_SetImagePath_private(sampler, ptr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
			return result;
		}
	}
}
