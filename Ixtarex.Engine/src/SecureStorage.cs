/*
 * Exposes a native key-value store through static methods. Each method converts its managed
 * strings to native UTF-8 buffers, calls the matching export, frees the buffers it allocated and
 * returns the native StorageError or decoded string. The instance part follows the same pointer
 * and dispose pattern as the other wrappers. The parameterless constructor sets no native pointer,
 * so an instance's Self throws and CloseHandle has nothing to destroy.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public partial class SecureStorage : IDisposable, INativeReference
	{
		// Avoid seeing the self member in other places.
		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		
		#region Wrappers
		[DllImport("nativeengine", EntryPoint="SecureStorage_Destruct", CallingConvention = CallingConvention.Cdecl)]
		static extern void SecureStorage_Destruct(IntPtr self);

		/// <summary>
		/// These exports take raw pointers because the static methods below marshal the strings by
		/// hand.
		/// </summary>
		[DllImport("nativeengine", EntryPoint="SecureStorage_SaveValue", CallingConvention = CallingConvention.Cdecl)]
		static extern StorageError SecureStorage_SaveValue(IntPtr key, IntPtr value);

		[DllImport("nativeengine", EntryPoint="SecureStorage_GetValue_private", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr SecureStorage_GetValue_private(IntPtr key);

		[DllImport("nativeengine", EntryPoint="SecureStorage_DeleteValue", CallingConvention = CallingConvention.Cdecl)]
		static extern StorageError SecureStorage_DeleteValue(IntPtr key);
		#endregion

		#region INativeReference
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self {
			get {
				if (self == IntPtr.Zero) {
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}
		#endregion

		#region IDisposable
		protected event Action Disposing;
		protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
			self = _self;
			this.autoDestroy = autoDestroy;

			if (!autoDestroy) {
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle() {
			// Destroys only a non-zero owned pointer and zeroes it afterwards.
			if (self != IntPtr.Zero && autoDestroy) {
				SecureStorage_Destruct(self);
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
			if(!disposed) {
				if(disposing) {
					if(Disposing != null) {
						Disposing();
					}
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Only writes a console warning and releases nothing.
		/// </summary>
		~SecureStorage() {
			Console.WriteLine("WARNING: Object of type " + "SecureStorage" + " was not disposed");
		}
		#endregion

		#region Constructors & destructor
		private bool autoDestroy = true;

		public SecureStorage() {
		}
		#endregion

		#region Static Methods
		public static StorageError SaveValue(string key, string value) {
			// Every call here uses the UTF8StringMarshaler instance obtained with the same cookie,
			// both to allocate and to free.
			IntPtr managedkey = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			IntPtr managedvalue = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
			StorageError retVal = SecureStorage_SaveValue(managedkey, managedvalue);
			// Both buffers are freed after the native call returns, and the native status is
			// passed back unchanged.
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(managedkey);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(managedvalue);
			return retVal;
		}

		/// <summary>
		/// Protected, so callers reach it through the public GetValue in the other part.
		/// </summary>
		protected static string GetValue_private(string key) {
			IntPtr managedkey = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			// Only the key buffer allocated here is freed. The pointer returned by the native call
			// is converted to a string and is not cleaned up by this method.
			string retVal = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(SecureStorage_GetValue_private(managedkey));
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(managedkey);
			return retVal;
		}

		public static StorageError DeleteValue(string key) {
			IntPtr managedkey = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			StorageError retVal = SecureStorage_DeleteValue(managedkey);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(managedkey);
			return retVal;
		}
		#endregion
	}}

namespace Ixtarex.Engine
{
	public partial class SecureStorage
	{
		/// <summary>
		/// Public entry point that forwards to the protected GetValue_private.
		/// </summary>
		public static string GetValue(string key)
		{
			return SecureStorage.GetValue_private(key);
		}
	}
}
