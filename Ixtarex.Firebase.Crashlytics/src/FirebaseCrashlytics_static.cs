/*
 * Holds the lazily created singleton and the native entry points that the instance methods of
 * FirebaseCrashlytics call. Every import uses the Cdecl convention and takes the native handle as
 * its first argument. String arguments travel as pointers to UTF-8 buffers that the calling
 * methods allocate before the call and free after it returns.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Firebase.App;
using System.Collections.Concurrent;
using Ixtarex.Templates;

using System.Runtime.InteropServices;

namespace Ixtarex.Firebase.Crashlytics
{
	public partial class FirebaseCrashlytics
	{
		/// <summary>
		/// Lazy in its default thread-safe mode runs the private constructor only once, on the
		/// first Instance read, even when several threads read it at the same time.
		/// </summary>
		private static Lazy<FirebaseCrashlytics> instance = new Lazy<FirebaseCrashlytics>(() => new FirebaseCrashlytics());

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_Destruct(IntPtr self);

		/// <summary>
		/// Returns an int that ProvokeNativeCrashFromUnhandled passes back to its caller.
		/// </summary>
		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern int FirebaseCrashlytics_ProvokeNativeCrashFromUnhandled(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_CheckForUnsentReports_private(IntPtr self, IntPtr taskGUID);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_DeleteUnsentReports(IntPtr self);

		/// <summary>
		/// U1 reads the native return value as one byte, with zero meaning false.
		/// </summary>
		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool FirebaseCrashlytics_DidCrashOnPreviousExecution(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_Log(IntPtr self, IntPtr message);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_RecordException_private(IntPtr self, IntPtr exceptionModel);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_SendUnsentReports(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_SetCrashlyticsCollectionEnabled_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] Boolean enabled);

		/// <summary>
		/// The suffixes select the value type: none for Int64, 0 for string, 1 for Int32, 2 for
		/// bool, 3 for float and 4 for double.
		/// </summary>
		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_SetCustomKey(IntPtr self, IntPtr key, Int64 value);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_SetCustomKey0(IntPtr self, IntPtr key, IntPtr value);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_SetCustomKey1(IntPtr self, IntPtr key, Int32 value);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_SetCustomKey2(IntPtr self, IntPtr key, [MarshalAs(UnmanagedType.U1)] Boolean value);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_SetCustomKey3(IntPtr self, IntPtr key, Single value);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_SetCustomKey4(IntPtr self, IntPtr key, Double value);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseCrashlytics_SetUserId(IntPtr self, IntPtr id);
	}
}
