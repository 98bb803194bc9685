/*
 * Wraps a native Firebase configuration object from the NativeFirebaseApp library and exposes a
 * write-only static LoggerLevel that goes straight to native code. InitSelf stores the pointer,
 * Self hands it out until it is cleared, and Dispose runs Disposing subscribers and then
 * CloseHandle. The public constructor never calls InitSelf, so self stays zero and Self throws
 * unless a subclass sets it.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
namespace Ixtarex.Firebase.App {
	public class FirebaseConfiguration : IDisposable, INativeReference {
		[Ixtarex.Templates.TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseConfiguration_Destruct(IntPtr self);
		[DllImport(NativeFirebaseApp.DllName, CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseConfiguration_SetLoggerLevel(E_FIRLoggerLevel loggerLevel);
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
		/// <summary>
		/// With autoDestroy false, CloseHandle never calls the native destructor, and the finalizer
		/// is suppressed.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy) {
				GC.SuppressFinalize(this);
			}
		}
		private void CloseHandle() {
			if (self != IntPtr.Zero && autoDestroy) {
				FirebaseConfiguration_Destruct(self);
				// Clearing the pointer after destructing makes later CloseHandle calls skip the
				// native call.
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
			// The disposed flag turns a second Dispose into a no-op.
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
		/// <summary>
		/// Writes only a warning and does not free the native handle; Dispose suppresses it.
		/// </summary>
		~FirebaseConfiguration() {
			Console.WriteLine("WARNING: Object of type FirebaseConfiguration was not disposed");
		}
		public enum E_FIRLoggerLevel : sbyte {
			Error = 3,
			Warning = 4,
			Notice = 5,
			Info = 6,
			Debug = 7,
		}
		#region Properties
		/// <summary>
		/// Has no getter, so the current level cannot be read back here.
		/// </summary>
		public static E_FIRLoggerLevel LoggerLevel {
			set {
				FirebaseConfiguration_SetLoggerLevel(value);
			}
		}
		#endregion
		private bool autoDestroy = true;
		public FirebaseConfiguration() {
		}
	}
}
