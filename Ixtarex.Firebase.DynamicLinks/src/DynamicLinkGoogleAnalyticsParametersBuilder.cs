/*
 * Wraps one native Google Analytics parameters builder object in a managed class. The constructor
 * asks the native library to create the object and stores its pointer in self. Every setter,
 * BuildNative and disposal passes that pointer back to the library. Values placed in Parameters
 * reach the native object only when applyParameters forwards each non-null field to its setter.
 * Dispose destroys the native object once and zeroes self, after which any native call fails with
 * ObjectDisposedException.
 */
using Ixtarex.Templates;
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkGoogleAnalyticsParametersBuilder
        : IDynamicLinkParametersBuilder<DynamicLinkGoogleAnalyticsParameters>,IDisposable, INativeReference

    {
		[TemplateIgnore(true)]
		nint INativeReference.Self
		{
			get
			{
				// A zero pointer means disposal has already run or construction returned no
				// object, so the getter throws before any native call is attempted.
				if(self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}
		/// <summary>
		/// Raised by Dispose2 before CloseHandle, so handlers still run while the native object
		/// exists.
		/// </summary>
		protected event Action Disposing;
		[TemplateIgnore(true)]
		private nint self = IntPtr.Zero;
		private bool disposed = false;
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_Destruct(nint self);

		/// <summary>
		/// With autoDestroy false the native object is owned elsewhere: finalization is suppressed
		/// and CloseHandle will not destroy it.
		/// </summary>
		protected void InitSelf(nint _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if(!autoDestroy) GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			// Zeroing self after the destruct call stops a second call from destroying the same
			// native object again.
			if(self != IntPtr.Zero && autoDestroy)
			{
				DynamicLinkGoogleAnalyticsParametersBuilder_Destruct(self);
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
			// The disposed flag turns repeated Dispose calls into no-ops.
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
        ~DynamicLinkGoogleAnalyticsParametersBuilder()
        {
            // Only writes a warning. Disposal and autoDestroy false both suppress finalization, so
            // it runs only for builders that were never disposed.
            Console.WriteLine("WARNING: Object of type DynamicLinkGoogleAnalyticsParametersBuilder was not disposed");
        }



		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern nint DynamicLinkGoogleAnalyticsParametersBuilder_Construct(nint nativeGoogleAnalyticsParameters);
		/// <summary>
		/// Because it is virtual and called from the constructor, an override runs before a derived
		/// class's constructor body.
		/// </summary>
		protected virtual void ConstructNative(nint nativeGoogleAnalyticsParameters)
		{
			InitSelf(DynamicLinkGoogleAnalyticsParametersBuilder_Construct(nativeGoogleAnalyticsParameters));
		}

        public DynamicLinkGoogleAnalyticsParameters Parameters { get; private set; } =  new DynamicLinkGoogleAnalyticsParameters();
        /// <summary>
        /// Field initializers run before the constructor body, so the value InitSelf writes here is
        /// not overwritten.
        /// </summary>
        private bool autoDestroy = true;
        public DynamicLinkGoogleAnalyticsParametersBuilder(nint nativeGoogleAnalyticsBuilder)
        {
            ConstructNative(nativeGoogleAnalyticsBuilder);
        }

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_BuildNative(nint self, nint nativeDynamicLinkBuilder);
		public void BuildNative(nint nativeDynamicLinkBuilder)
		{
			DynamicLinkGoogleAnalyticsParametersBuilder_BuildNative((this as INativeReference).Self, nativeDynamicLinkBuilder);
		}


        /// <summary>
        /// Forwards the non-null strings in Parameters in the order campaign, content, medium,
        /// source, term. For example, Campaign "spring" with every other field null results in one
        /// native call.
        /// </summary>
        public void applyParameters() {
            if (Parameters.Campaign != null) {
				SetCampaign(Parameters.Campaign);
			}

			if (Parameters.Content != null) {
				SetContent(Parameters.Content);
			}

			if (Parameters.Medium != null) {
				SetMedium(Parameters.Medium);
			}

			if (Parameters.Source != null) {
				SetSource(Parameters.Source);
			}

			if (Parameters.Term != null) {
				SetTerm(Parameters.Term);
			}
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetCampaign(nint self, nint campaign);
		/// <summary>
		/// The string is marshalled to a UTF-8 native buffer and freed right after the call
		/// returns, so the native setter only gets a pointer that is valid during the call. Self is
		/// read first, so a disposed builder throws before any buffer is allocated.
		/// </summary>
		public void SetCampaign(string campaign)
		{
			var self = (this as INativeReference).Self;
			var _campaign = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(campaign);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetCampaign(self, _campaign);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_campaign);
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetContent(nint self, nint content);
		public void SetContent(string content)
		{
			var self = (this as INativeReference).Self;
			var _content = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(content);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetContent(self, _content);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_content);
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetMedium(nint self, nint medium);
		public void SetMedium(string medium)
		{
			var self = (this as INativeReference).Self;
			var _medium = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(medium);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetMedium(self, _medium);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_medium);
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetSource(nint self, nint source);
		public void SetSource(string source)
		{
			var self = (this as INativeReference).Self;
			var _source = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(source);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetSource(self, _source);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_source);
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkGoogleAnalyticsParametersBuilder_SetTerm(nint self, nint term);
		public void SetTerm(string term)
		{
			var self = (this as INativeReference).Self;
			var _term = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(term);
			DynamicLinkGoogleAnalyticsParametersBuilder_SetTerm(self, _term);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_term);
		}
	}
}
