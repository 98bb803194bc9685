/*
 * Wraps a native navigation info parameters builder in a managed class. Its lifetime follows the
 * same pattern: the constructor creates the native object, the Self getter guards every call, and
 * Dispose destroys the object once. Its only setting, forced redirect, is held as an optional
 * value in Parameters. applyParameters pushes that value to the native object only when it has
 * one.
 */
using Ixtarex.Templates;
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkNavigationInfoParametersBuilder
        : IDynamicLinkParametersBuilder<DynamicLinkNavigationInfoParameters>,IDisposable, INativeReference

    {
		[TemplateIgnore(true)]
		nint INativeReference.Self
		{
			get
			{
				// Every native call reads Self, so after disposal each call throws here instead of
				// passing a zero pointer.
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
		private static extern void DynamicLinkNavigationInfoParametersBuilder_Destruct(nint self);

		protected void InitSelf(nint _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			// Skipping finalization fits an object whose native side this wrapper will never
			// destroy.
			if(!autoDestroy) GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			// If autoDestroy is false, the pointer is left as is and nothing is destroyed.
			if(self != IntPtr.Zero && autoDestroy)
			{
				DynamicLinkNavigationInfoParametersBuilder_Destruct(self);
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
        /// <summary>
        /// Reached only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~DynamicLinkNavigationInfoParametersBuilder()
        {
            Console.WriteLine("WARNING: Object of type DynamicLinkNavigationInfoParametersBuilder was not disposed");
        }



		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern nint DynamicLinkNavigationInfoParametersBuilder_Construct(nint nativeNavigationInfoParameters);
		protected virtual void ConstructNative(nint nativeNavigationInfoParameters)
		{
			InitSelf(DynamicLinkNavigationInfoParametersBuilder_Construct(nativeNavigationInfoParameters));
		}

        /// <summary>
        /// Initialized before the constructor body runs, so Parameters is never null on a
        /// constructed builder.
        /// </summary>
        public DynamicLinkNavigationInfoParameters Parameters { get; private set; } =  new DynamicLinkNavigationInfoParameters();
        private bool autoDestroy = true;
        public DynamicLinkNavigationInfoParametersBuilder(nint nativeNavigationInfoBuilder)
        {
            ConstructNative(nativeNavigationInfoBuilder);
        }

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkNavigationInfoParametersBuilder_BuildNative(nint self, nint nativeDynamicLinkBuilder);
		public void BuildNative(nint nativeDynamicLinkBuilder)
		{
			DynamicLinkNavigationInfoParametersBuilder_BuildNative((this as INativeReference).Self, nativeDynamicLinkBuilder);
		}


        public void applyParameters() {
            // The pattern matches only when the value is present: null skips the call, while false
            // is still sent as SetForcedRedirectEnabled(false).
            if (Parameters.ForcedRedirectEnabled is bool forcedRedirectEnabledValue) {
				SetForcedRedirectEnabled(forcedRedirectEnabledValue);
			}
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkNavigationInfoParametersBuilder_SetForcedRedirectEnabled(nint self, [MarshalAs(UnmanagedType.U1)]bool forcedRedirectEnabled);
		/// <summary>
		/// U1 marshals the bool as a single byte, 0 or 1, rather than the default four-byte form.
		/// </summary>
		public void SetForcedRedirectEnabled([MarshalAs(UnmanagedType.U1)]bool forcedRedirectEnabled)
		{
			var self = (this as INativeReference).Self;
			DynamicLinkNavigationInfoParametersBuilder_SetForcedRedirectEnabled(self, forcedRedirectEnabled);
		}
	}
}
