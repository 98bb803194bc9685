/*
 * Wraps a native other-platform parameters builder. It holds the native pointer created in the
 * constructor and reads it through the guarded Self getter for every call. It destroys that object
 * once on Dispose. Its one setting, a fallback URL, is stored in Parameters and sent as a UTF-8
 * string when applyParameters runs.
 */
using Ixtarex.Templates;
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkOtherPlatformParametersBuilder
        : IDynamicLinkParametersBuilder<DynamicLinkOtherPlatformParameters>,IDisposable, INativeReference

    {
		[TemplateIgnore(true)]
		nint INativeReference.Self
		{
			get
			{
				// Throws once self is zero, which happens after a disposal that destroyed the
				// native object.
				if(self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}
		protected event Action Disposing;
		[TemplateIgnore(true)]
		private nint self = IntPtr.Zero;
		private bool disposed = false;
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkOtherPlatformParametersBuilder_Destruct(nint self);

		protected void InitSelf(nint _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if(!autoDestroy) GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			// Both conditions must hold: a live pointer and ownership by this wrapper.
			if(self != IntPtr.Zero && autoDestroy)
			{
				DynamicLinkOtherPlatformParametersBuilder_Destruct(self);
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

		protected virtual void Dispose2(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					Action handler = Disposing;
					handler?.Invoke();
				}
				CloseHandle();
				disposed = true;
			}
		}
        ~DynamicLinkOtherPlatformParametersBuilder()
        {
            Console.WriteLine("WARNING: Object of type DynamicLinkOtherPlatformParametersBuilder was not disposed");
        }



		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern nint DynamicLinkOtherPlatformParametersBuilder_Construct(nint otherPlatformParametersBuilder);
		/// <summary>
		/// The constructor's argument is passed straight through to the native constructor, and its
		/// result becomes self with autoDestroy on.
		/// </summary>
		protected virtual void ConstructNative(nint otherPlatformParametersBuilder)
		{
			InitSelf(DynamicLinkOtherPlatformParametersBuilder_Construct(otherPlatformParametersBuilder));
		}

        /// <summary>
        /// Changes here stay managed until applyParameters copies them to the native builder.
        /// </summary>
        public DynamicLinkOtherPlatformParameters Parameters { get; private set; } =  new DynamicLinkOtherPlatformParameters();
        private bool autoDestroy = true;
        public DynamicLinkOtherPlatformParametersBuilder(nint otherBuilder)
        {
            ConstructNative(otherBuilder);
        }

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkOtherPlatformParametersBuilder_BuildNative(nint self, nint nativeDynamicLinkBuilder);
		public void BuildNative(nint nativeDynamicLinkBuilder)
		{
			DynamicLinkOtherPlatformParametersBuilder_BuildNative((this as INativeReference).Self, nativeDynamicLinkBuilder);
		}


        /// <summary>
        /// The URL is sent in its AbsoluteUri string form. A null FallbackUrl skips the native
        /// call.
        /// </summary>
        public void applyParameters() {
            if (Parameters.FallbackUrl != null) {
				SetFallbackUrl(Parameters.FallbackUrl.AbsoluteUri);
			}
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkOtherPlatformParametersBuilder_SetFallbackUrl(nint self, nint fallbackUrl);
		/// <summary>
		/// The UTF-8 buffer exists only for the duration of the native call and is freed straight
		/// after it.
		/// </summary>
		public void SetFallbackUrl(string fallbackUrl)
		{
			var self = (this as INativeReference).Self;
			var _fallbackUrl = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(fallbackUrl);
			DynamicLinkOtherPlatformParametersBuilder_SetFallbackUrl(self, _fallbackUrl);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_fallbackUrl);
		}
	}
}
