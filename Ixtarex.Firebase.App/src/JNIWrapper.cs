/*
 * Owns one native JNI wrapper object, built with three callbacks through which native code asks
 * JNIUtils to attach an environment, detach it, or resolve a class by name. Instance lazily
 * creates the single JNIWrapper. Its private constructor passes the static delegate fields to
 * JNIWrapper_Construct and stores the returned pointer through InitSelf with autoDestroy true. The
 * delegate fields are static, so they stay reachable while native code may call them. Disposal
 * runs Disposing subscribers, then destructs the native object and clears self.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
namespace Ixtarex.Firebase.App {
	public class JNIWrapper : IDisposable, INativeReference {
		/// <summary>
		/// The bool is returned as a single byte rather than the default four-byte BOOL.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool OnAttachEnv(IntPtr env);
		public delegate void OnDetachEnv();
		public delegate IntPtr OnGetClass(string className);
		[Ixtarex.Templates.TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void JNIWrapper_Destruct(IntPtr self);
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr JNIWrapper_Construct(OnAttachEnv onAttachEnvCallback, OnDetachEnv onDetachEnvCallback, OnGetClass onGetClassCallback);
		[Ixtarex.Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self {
			get {
				if (self == IntPtr.Zero) {
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}
		protected event Action Disposing;
		protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy) {
				GC.SuppressFinalize(this);
			}
		}
		private void CloseHandle() {
			// autoDestroy is always true here because ConstructNative passes true, so disposal
			// always destructs a non-zero handle.
			if (self != IntPtr.Zero && autoDestroy) {
				JNIWrapper_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		void IDisposable.Dispose() {
			Dispose2(true);
			GC.SuppressFinalize(this);
		}
		public void Dispose() {
			((IDisposable)this).Dispose();
		}
		protected virtual void Dispose2(bool disposing) {
			if (!disposed) {
				if (disposing) {
					// free other managed objects that implement
					// IDisposable only
					Action handler = Disposing;
					if (handler != null) {
						handler();
					}
				}
				CloseHandle();
				disposed = true;
			}
		}
		~JNIWrapper() {
			Console.WriteLine("WARNING: Object of type JNIWrapper was not disposed");
		}
		/// <summary>
		/// Virtual, but it is called from the private constructor, so an override would run before
		/// any derived constructor body.
		/// </summary>
		protected virtual void ConstructNative(OnAttachEnv onAttachEnvCallback, OnDetachEnv onDetachEnvCallback, OnGetClass onGetClassCallback) {
			InitSelf(JNIWrapper_Construct(onAttachEnvCallback, onDetachEnvCallback, onGetClassCallback), true);
		}
		#region Properties
		public static JNIWrapper Instance {
			get {
				return instance.Value;
			}
		}
		#endregion
		private bool autoDestroy = true;
		private JNIWrapper() {
			ConstructNative(OnAttachEnvDelegate, OnDetachEnvDelegate, OnGetClassDelegate);
		}
		/// <summary>
		/// The attribute marks these static methods as callable from native code under Mono
		/// ahead-of-time builds; each one forwards to JNIUtils unchanged.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(OnAttachEnv))]
		private static bool AttachEnv(IntPtr env) {
			return JNIUtils.AttachEnv(env);
		}
		[MonoTouch.MonoPInvokeCallback(typeof(OnDetachEnv))]
		private static void DetachEnv() {
			JNIUtils.DetachEnv();
		}
		[MonoTouch.MonoPInvokeCallback(typeof(OnGetClass))]
		private static IntPtr GetClass(string className) {
			return JNIUtils.GetClass(className);
		}
		/// <summary>
		/// The factory runs only on the first Instance access, after static initialization, so the
		/// delegate fields below are already assigned. Lazy's default mode builds it once even
		/// under concurrent access.
		/// </summary>
		private static readonly Lazy<JNIWrapper> instance = new Lazy<JNIWrapper>(() => {
			return new JNIWrapper();
		});
		private static OnAttachEnv OnAttachEnvDelegate = new OnAttachEnv(AttachEnv);
		private static OnDetachEnv OnDetachEnvDelegate = new OnDetachEnv(DetachEnv);
		private static OnGetClass OnGetClassDelegate = new OnGetClass(GetClass);
	}
}
