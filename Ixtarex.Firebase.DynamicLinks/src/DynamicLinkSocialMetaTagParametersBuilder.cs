/*
 * Wraps a native social meta tag parameters builder. The constructor creates the native object and
 * keeps its pointer. The description, image URL and title setters each marshal a string and pass
 * it with that pointer. applyParameters copies the non-null values from Parameters through those
 * setters. Dispose raises Disposing, destroys the native object once and zeroes the pointer, so
 * later calls throw ObjectDisposedException.
 */
using Ixtarex.Templates;
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkSocialMetaTagParametersBuilder
        : IDynamicLinkParametersBuilder<DynamicLinkSocialMetaTagParameters>,IDisposable, INativeReference

    {
		[TemplateIgnore(true)]
		nint INativeReference.Self
		{
			get
			{
				// Any setter or BuildNative called after disposal ends here with an exception
				// naming the runtime type.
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
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_Destruct(nint self);

		/// <summary>
		/// The default of true makes the wrapper own the native object. Passing false leaves
		/// destruction to other code and turns off the finalizer warning.
		/// </summary>
		protected void InitSelf(nint _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if(!autoDestroy) GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			// Clearing self after destruction is what makes the Self getter report disposal.
			if(self != IntPtr.Zero && autoDestroy)
			{
				DynamicLinkSocialMetaTagParametersBuilder_Destruct(self);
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
				// Disposing fires only on the explicit path, before the native object is
				// destroyed. The disposed flag keeps repeated calls from firing it twice.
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
        /// Writes a console warning only. It does not release the native object.
        /// </summary>
        ~DynamicLinkSocialMetaTagParametersBuilder()
        {
            Console.WriteLine("WARNING: Object of type DynamicLinkSocialMetaTagParametersBuilder was not disposed");
        }



		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern nint DynamicLinkSocialMetaTagParametersBuilder_Construct(nint nativeSocialMetaTagParameters);
		/// <summary>
		/// Overridable hook that creates the native object from the given pointer and records the
		/// result as self.
		/// </summary>
		protected virtual void ConstructNative(nint nativeSocialMetaTagParameters)
		{
			InitSelf(DynamicLinkSocialMetaTagParametersBuilder_Construct(nativeSocialMetaTagParameters));
		}

        public DynamicLinkSocialMetaTagParameters Parameters { get; private set; } =  new DynamicLinkSocialMetaTagParameters();
        private bool autoDestroy = true;
        public DynamicLinkSocialMetaTagParametersBuilder(nint nativeSocialMetaTagBuilder)
        {
            ConstructNative(nativeSocialMetaTagBuilder);
        }

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_BuildNative(nint self, nint nativeDynamicLinkBuilder);
		public void BuildNative(nint nativeDynamicLinkBuilder)
		{
			DynamicLinkSocialMetaTagParametersBuilder_BuildNative((this as INativeReference).Self, nativeDynamicLinkBuilder);
		}


        /// <summary>
        /// Skips null fields and sends the rest in the order description, image, title. ImageUrl
        /// goes through its AbsoluteUri string. With only Title set, exactly one native call
        /// results.
        /// </summary>
        public void applyParameters() {
            if (Parameters.Description != null) {
				SetDescription(Parameters.Description);
			}

			if (Parameters.ImageUrl != null) {
				SetImageUrl(Parameters.ImageUrl.AbsoluteUri);
			}

			if (Parameters.Title != null) {
				SetTitle(Parameters.Title);
			}
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_SetDescription(nint self, nint description);
		/// <summary>
		/// Marshals to UTF-8, calls the native setter, then frees the buffer. The native side must
		/// not keep the pointer beyond this call.
		/// </summary>
		public void SetDescription(string description)
		{
			var self = (this as INativeReference).Self;
			var _description = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(description);
			DynamicLinkSocialMetaTagParametersBuilder_SetDescription(self, _description);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_description);
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_SetImageUrl(nint self, nint imageUrl);
		public void SetImageUrl(string imageUrl)
		{
			var self = (this as INativeReference).Self;
			var _imageUrl = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(imageUrl);
			DynamicLinkSocialMetaTagParametersBuilder_SetImageUrl(self, _imageUrl);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_imageUrl);
		}


		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkSocialMetaTagParametersBuilder_SetTitle(nint self, nint title);
		public void SetTitle(string title)
		{
			var self = (this as INativeReference).Self;
			var _title = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(title);
			DynamicLinkSocialMetaTagParametersBuilder_SetTitle(self, _title);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(_title);
		}
	}
}
