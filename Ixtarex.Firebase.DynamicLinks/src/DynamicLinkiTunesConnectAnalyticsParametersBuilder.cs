/*
 * Wraps a native iTunes Connect analytics parameters builder. The constructor creates the native
 * object and stores its pointer. Three string setters for the affiliate, campaign and provider
 * tokens send UTF-8 copies to it. applyParameters moves whichever of those tokens are non-null
 * from Parameters to the native object. BuildNative hands the object to a native dynamic link
 * builder, and Dispose destroys it exactly once.
 */
using Ixtarex.Templates;
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkiTunesConnectAnalyticsParametersBuilder
        : IDynamicLinkParametersBuilder<DynamicLinkiTunesConnectAnalyticsParameters>,IDisposable, INativeReference

    {
		[TemplateIgnore(true)]
		nint INativeReference.Self
		{
			get
			{
				// A zeroed pointer is treated as disposed, so calls after disposal fail here
				// before reaching the native library.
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
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_Destruct(nint self);

		/// <summary>
		/// Called once from ConstructNative with autoDestroy true. A false value means this wrapper
		/// neither destroys the native object nor warns from its finalizer.
		/// </summary>
		protected void InitSelf(nint _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if(!autoDestroy) GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			// After this runs, self is zero and the Self getter throws for any later call.
			if(self != IntPtr.Zero && autoDestroy)
			{
				DynamicLinkiTunesConnectAnalyticsParametersBuilder_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		void IDisposable.Dispose()
		{
			Dispose2(true);
			// Suppressing finalization here keeps the undisposed warning from printing for
			// builders that were disposed.
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Runs its body once. disposing is true on the Dispose path, which is the only path that
		/// raises the Disposing event.
		/// </summary>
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
        /// Only prints a warning for a builder that was never disposed. It does not call Dispose2.
        /// </summary>
        ~DynamicLinkiTunesConnectAnalyticsParametersBuilder()
        {
            Console.WriteLine("WARNING: Object of type DynamicLinkiTunesConnectAnalyticsParametersBuilder was not disposed");
        }



		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern nint DynamicLinkiTunesConnectAnalyticsParametersBuilder_Construct(nint nativeiTunesConnectAnalyticsParameters);
		/// <summary>
		/// Being virtual and called from the constructor, an override runs before any derived
		/// constructor body.
		/// </summary>
		protected virtual void ConstructNative(nint nativeiTunesConnectAnalyticsParameters)
		{
			InitSelf(DynamicLinkiTunesConnectAnalyticsParametersBuilder_Construct(nativeiTunesConnectAnalyticsParameters));
		}

        /// <summary>
        /// Plain managed values that have no native effect until applyParameters runs.
        /// </summary>
        public DynamicLinkiTunesConnectAnalyticsParameters Parameters { get; private set; } =  new DynamicLinkiTunesConnectAnalyticsParameters();
        private bool autoDestroy = true;
        public DynamicLinkiTunesConnectAnalyticsParametersBuilder(nint nativeITunesConnectAnalyticsBuilder)
        {
            ConstructNative(nativeITunesConnectAnalyticsBuilder);
        }

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_BuildNative(nint self, nint nativeDynamicLinkBuilder);
		/// <summary>
		/// Passes this object's pointer and the caller's dynamic link builder pointer to the
		/// library. It throws if the builder was disposed.
		/// </summary>
		public void BuildNative(nint nativeDynamicLinkBuilder)
		{
			DynamicLinkiTunesConnectAnalyticsParametersBuilder_BuildNative((this as INativeReference).Self, nativeDynamicLinkBuilder);
		}


        /// <summary>
        /// Each token is sent only when non-null, in the order affiliate, campaign, provider.
        /// Setting just CampaignToken produces a single SetCampaignToken call.
        /// </summary>
        public void applyParameters() {
            if (Parameters.AffiliateToken != null) {
				SetAffiliateToken(Parameters.AffiliateToken);
			}

			if (Parameters.CampaignToken != null) {
				SetCampaignToken(Parameters.CampaignToken);
			}

			if (Parameters.ProviderToken != null) {
				SetProviderToken(Parameters.ProviderToken);
			}
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetAffiliateToken(nint self, nint affiliateToken);
		/// <summary>
		/// Self is read first, so a disposed builder throws before a UTF-8 buffer is allocated. The
		/// buffer is freed once the native call returns.
		/// </summary>
		public void SetAffiliateToken(string affiliateToken)
		{
			var self = (this as INativeReference).Self;
			var _affiliateToken = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(affiliateToken);
			DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetAffiliateToken(self, _affiliateToken);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_affiliateToken);
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetCampaignToken(nint self, nint campaignToken);
		public void SetCampaignToken(string campaignToken)
		{
			var self = (this as INativeReference).Self;
			var _campaignToken = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(campaignToken);
			DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetCampaignToken(self, _campaignToken);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_campaignToken);
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetProviderToken(nint self, nint providerToken);
		public void SetProviderToken(string providerToken)
		{
			var self = (this as INativeReference).Self;
			var _providerToken = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(providerToken);
			DynamicLinkiTunesConnectAnalyticsParametersBuilder_SetProviderToken(self, _providerToken);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_providerToken);
		}
	}
}
