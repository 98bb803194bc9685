/*
 * Exposes one process-wide native Crashlytics instance to managed code. Instance hands out a
 * lazily created object whose private constructor fetches the native handle, registers a static
 * completion callback, and creates the static GUID-to-TaskCompletionSource map that links
 * CheckForUnsentReports to that callback. Enabling collection forwards the flag to native code,
 * and on the false-to-true transition it also adds a logger and an unhandled-exception hook, which
 * the true-to-false transition removes. Most other public methods marshal their strings to UTF-8,
 * call one native function with Self, and then free the buffers.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Firebase.App;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Ixtarex.Templates;
using static Ixtarex.Log;
using System.Runtime.InteropServices;


namespace Ixtarex.Firebase.Crashlytics
{
	public partial class FirebaseCrashlytics : IDisposable, INativeReference
	{
		/// <summary>
		/// Native code calls this with the GUID string that was passed to
		/// CheckForUnsentReports_private and the outcome; result crosses as a single byte.
		/// </summary>
		public delegate void OnCheckForUnsentReportsCompleted(string taskGUID, [MarshalAs(UnmanagedType.U1)] bool result);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GetNativeCrashlyticsInstance();

		/// <summary>
		/// Tracks only the managed hook state set by SetCrashlyticsCollectionEnabled and starts out
		/// false.
		/// </summary>
		bool isCrashlyticsEnabled = false;
		public static FirebaseCrashlytics Instance
		{
			get
			{
				return instance.Value;
			}
		}

		public bool IsCrashlyticsEnabled
		{
			get
			{
				return isCrashlyticsEnabled;
			}
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SetOnCheckForUnsentReportsCompleted(OnCheckForUnsentReportsCompleted callback);
		/// <summary>
		/// Pending CheckForUnsentReports calls keyed by GUID; an entry leaves the map when its
		/// callback arrives.
		/// </summary>
		static ConcurrentDictionary<string, TaskCompletionSource<bool>> taskGuidDict;

		private FirebaseCrashlyticsLogger logger = new FirebaseCrashlyticsLogger();

		bool autoDestroy = true;

		/// <summary>
		/// Order: the native handle first, then the callback registration, then the map that the
		/// callback reads.
		/// </summary>
		private FirebaseCrashlytics()
		{
			InitSelf(GetNativeCrashlyticsInstance());
			SetOnCheckForUnsentReportsCompleted(CheckForUnsentReportsCompleted);
			taskGuidDict = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();
		}

		/// <summary>
		/// Initializes the shared app manager only when it reports itself uninitialized, so repeat
		/// calls do nothing more.
		/// </summary>
		public void Init()
		{
			if(!FirebaseAppManager.Instance.IsInitialized())
			{
				FirebaseAppManager.Instance.Init();
			}
		}


		/// <summary>
		/// The native flag is set on every call, but the logger and the hook change only on a
		/// transition. Example: calls with true, true, false add the logger once and then remove it
		/// once.
		/// </summary>
		public void SetCrashlyticsCollectionEnabled(bool enabled)
		{
			SetCrashlyticsCollectionEnabled_private(enabled);

			if(enabled && !isCrashlyticsEnabled)
			{
				Settings.AddLogger(logger);
				AppDomain.CurrentDomain.UnhandledException += ProvokeCrashFromUnhandled;

				isCrashlyticsEnabled = true;
			}
			else if(!enabled && isCrashlyticsEnabled)
			{
				Settings.RemoveLogger(logger);
				AppDomain.CurrentDomain.UnhandledException -= ProvokeCrashFromUnhandled;

				isCrashlyticsEnabled = false;
			}
		}

		/// <summary>
		/// The finally block runs Dispose even when RecordException_private throws, so the model's
		/// native handle is released on both paths.
		/// </summary>
		public void RecordException(Exception exception)
		{
			// The model created here is disposed after recording, since its finalizer does not free
			// native memory.
			var model = ExceptionModel.FromException(exception);

			try
			{
				RecordException_private((model as INativeReference).Self);
			}
			finally
			{
				(model as IDisposable)?.Dispose();
			}
		}

		/// <summary>
		/// The caller keeps ownership of the model: it is not disposed here, and it must still be
		/// undisposed or Self throws.
		/// </summary>
		public void RecordException(ExceptionModel model)
		{
			RecordException_private((model as INativeReference).Self);
		}

		/// <summary>
		/// The source is stored under a fresh GUID before the native request starts, so the
		/// callback can always find it. RunContinuationsAsynchronously keeps awaiting code from
		/// running inside SetResult on the callback's thread. The returned task completes only when
		/// native code calls back.
		/// </summary>
		public Task<bool> CheckForUnsentReports()
		{
			var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			string taskGuidString = Guid.NewGuid().ToString();
			taskGuidDict[taskGuidString] = tcs;

			// Starting a separate task keeps the native request off the calling thread.
			var task = new Task(() => CheckForUnsentReports_private(taskGuidString)); ;
			task.Start();

			return tcs.Task;
		}

		/// <summary>
		/// MonoPInvokeCallback marks this static method so native code can call it under
		/// ahead-of-time compiled Mono.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(OnCheckForUnsentReportsCompleted))]
		static void CheckForUnsentReportsCompleted(string taskGUID, bool result)
		{
			TaskCompletionSource<bool> task;
			// TryRemove fetches and deletes the entry in one step, so an unknown or repeated GUID
			// leaves task null and is ignored, and each source gets at most one result.
			taskGuidDict.TryRemove(taskGUID, out task);

			if (task != null)
			{
				task.SetResult(result);
			}
		}

		/// <summary>
		/// Attached to AppDomain.UnhandledException while collection is enabled; it acts only on
		/// Android and ignores the native return value.
		/// </summary>
		void ProvokeCrashFromUnhandled(object sender, UnhandledExceptionEventArgs e)
		{
			if(PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android && isCrashlyticsEnabled)
			{
				ProvokeNativeCrashFromUnhandled();
			}
		}

		// == Native reference implementation ==
		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed = false;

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
			if (!autoDestroy) GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			// Destructing here releases the shared native instance; after that every native-backed
			// method throws ObjectDisposedException, even through Instance, which keeps returning
			// this same object.
			if (self != IntPtr.Zero && autoDestroy)
			{
				FirebaseCrashlytics_Destruct(self);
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
			(this as IDisposable).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					var cb = Disposing;
					cb?.Invoke();
				}

				CloseHandle();
				disposed = true;
			}
		}

		~FirebaseCrashlytics()
		{
			Console.WriteLine("WARNING: Object of type FirebaseCrashlytics was not disposed");
		}
		// == //

		public Int32 ProvokeNativeCrashFromUnhandled()
		{
			IntPtr t_0 = (this as INativeReference).Self;
			int returnVal = FirebaseCrashlytics_ProvokeNativeCrashFromUnhandled(t_0);

			return returnVal;
		}

		/// <summary>
		/// The GUID is marshaled to UTF-8 and freed after the call; the answer arrives later
		/// through CheckForUnsentReportsCompleted.
		/// </summary>
		protected void CheckForUnsentReports_private(String taskGUID)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(taskGUID);
			FirebaseCrashlytics_CheckForUnsentReports_private(t_0, t_1);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
		}

		public void DeleteUnsentReports()
		{
			IntPtr t_0 = (this as INativeReference).Self;
			FirebaseCrashlytics_DeleteUnsentReports(t_0);
		}

		public Boolean DidCrashOnPreviousExecution()
		{
			IntPtr t_0 = (this as INativeReference).Self;
			// The native one-byte result is mapped to Boolean by the U1 return attribute on the
			// import.
			bool returnVal = FirebaseCrashlytics_DidCrashOnPreviousExecution(t_0);

			return returnVal;
		}

		public void Log(String message)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(message);
			FirebaseCrashlytics_Log(t_0, t_1);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
		}

		protected void RecordException_private(IntPtr exceptionModel)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			FirebaseCrashlytics_RecordException_private(t_0, exceptionModel);
		}

		public void SendUnsentReports()
		{
			IntPtr t_0 = (this as INativeReference).Self;
			FirebaseCrashlytics_SendUnsentReports(t_0);
		}

		protected void SetCrashlyticsCollectionEnabled_private([MarshalAs(UnmanagedType.U1)] Boolean enabled)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			FirebaseCrashlytics_SetCrashlyticsCollectionEnabled_private(t_0, enabled);
		}

		/// <summary>
		/// Each SetCustomKey overload picks a native entry point by value type, and the key is
		/// always marshaled to UTF-8 and freed after the call.
		/// </summary>
		public void SetCustomKey(String key, Int64 value)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			FirebaseCrashlytics_SetCustomKey(t_0, t_1, value);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
		}

		public void SetCustomKey(String key, String value)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			// The string overload is the only one that needs a second buffer; both are freed after
			// the call, key first.
			System.IntPtr t_2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
			FirebaseCrashlytics_SetCustomKey0(t_0, t_1, t_2);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_2);
		}

		public void SetCustomKey(String key, Int32 value)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			FirebaseCrashlytics_SetCustomKey1(t_0, t_1, value);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
		}

		public void SetCustomKey(String key, [MarshalAs(UnmanagedType.U1)] Boolean value)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			// U1 on the parameter sends the bool as a single byte.
			FirebaseCrashlytics_SetCustomKey2(t_0, t_1, value);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
		}

		public void SetCustomKey(String key, Single value)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			FirebaseCrashlytics_SetCustomKey3(t_0, t_1, value);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
		}

		public void SetCustomKey(String key, Double value)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			FirebaseCrashlytics_SetCustomKey4(t_0, t_1, value);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
		}

		public void SetUserId(String id)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(id);
			FirebaseCrashlytics_SetUserId(t_0, t_1);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
		}
	} // class

} // namespace
