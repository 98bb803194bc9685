/*
 * Exposes device, screen, memory, disk and platform facts from the native engine library as static
 * members, and wraps a few native actions such as keeping the screen on, starting a process,
 * minimizing and exiting. Most members call one P/Invoke entry point and convert its result.
 * String results come back as native pointers and become managed strings in one of two ways:
 * through MoreMarshal, which then destroys the native string, or through a UTF8StringMarshaler
 * instance. Strings handed to native calls are marshaled to UTF-8 buffers that are freed only
 * after the call returns. Instances also carry a native handle: InitSelf must set it before
 * INativeReference.Self can be read, and Dispose releases it once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class PlatformInfo : IDisposable, INativeReference
	{
		/// <summary>
		/// Native handle held by this instance. Zero means InitSelf has not set it yet, or
		/// CloseHandle has already released it.
		/// </summary>
		[TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// Set once Dispose2 has run, so that later Dispose calls do nothing.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Releases the native object behind self. It is called only from CloseHandle, and only
		/// when autoDestroy is set.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PlatformInfo_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceType();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_PopulateURLParameters_private(IntPtr url);

		/// <summary>
		/// U1 marshals the return value as a single byte, matching a one-byte native bool. Without
		/// it the runtime would read a four-byte Win32 BOOL. The same attribute is used on every
		/// bool return and parameter below.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool PlatformInfo_IsDevelopment();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetAllTalrolinInfo_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetManufacturer_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PlatformInfo_GetDeviceCores();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float PlatformInfo_GetDeviceCPUFMax();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceGPU_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float PlatformInfo_GetDeviceGPUMaxFreq();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceBuildDevice_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceBuildProduct_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceChipset_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceSoc_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceArchitecture_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceMicroArch_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceUserFolder_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PlatformInfo_GetGraphicsFeatureLevel();

		/// <summary>
		/// The native int is read straight into PlatformType, so the enum's numbers must match the
		/// native side. A number that has no name still arrives as an unnamed PlatformType value.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern PlatformInfo.PlatformType PlatformInfo_GetCurrentPlatform();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceName();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceModel_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetFirmware_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern ulong PlatformInfo_GetPhysicalMemory();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern ulong PlatformInfo_GetVirtualMemory();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PlatformInfo_GetScreenPixelWidth();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PlatformInfo_GetScreenPixelHeight();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float PlatformInfo_GetScreenScale();

		/// <summary>
		/// The native int is read directly as an Orientation, so only the numbers 0, 1, 2, 4 and 8
		/// have names.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern PlatformInfo.Orientation PlatformInfo_GetCurrentOrientation();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetDeviceRegion();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PlatformInfo_KeepScreenOn([MarshalAs(UnmanagedType.U1)] bool keepScreenOn);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PlatformInfo_SetRenderScaleFactor(float ScaleFactor);

		/// <summary>
		/// Native code writes four ints at result and returns false when it has nothing to report.
		/// GetSafeAreaInsets supplies a stack buffer for this and handles the false case.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool PlatformInfo_GetSafeAreaInsets_private(IntPtr result);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetMacAddress_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetIdfa_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetIdfv_private();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool PlatformInfo_GetIdfaOptout();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetHDIDFV();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetSerial();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetAndroidID();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetAndroidMainActivity();

		/// <summary>
		/// Returned as a raw pointer, with no conversion and no release on the managed side.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PlatformInfo_GetAndroidJavaVM();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float PlatformInfo_GetScreenInchWidth();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float PlatformInfo_GetScreenInchHeight();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float PlatformInfo_GetDeviceWidth();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float PlatformInfo_GetDeviceHeight();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int PlatformInfo_GetDensityDpi();

		/// <summary>
		/// Both pointers must be native UTF-8 buffers that stay valid for the whole call.
		/// StartProcess allocates them before the call and frees them after it.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PlatformInfo_StartProcess(IntPtr command, IntPtr workDir, [MarshalAs(UnmanagedType.U1)] bool inheritHandles);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PlatformInfo_Exit();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PlatformInfo_Minimize();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool PlatformInfo_IsDeviceSupportASTC();

		/// <summary>
		/// Native code writes one ulong through each pointer. GetDiskSpaceInfo passes the addresses
		/// of the fields of its own stack-local struct.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PlatformInfo_GetDiskSpaceInfo_private(IntPtr total, IntPtr available);

		/// <summary>
		/// Works like the call above but also takes a native path. A false return signals failure,
		/// which GetDiskSpaceByPath turns into an exception.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool PlatformInfo_GetDiskSpaceByPath_private(IntPtr total, IntPtr available, IntPtr path);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern long PlatformInfo_GetTimeMS();

		public static string DeviceModel
		{
			get
			{
				// The native string is copied into a managed string before DestroyNativeString
				// releases it. Swapping these two lines would read released memory. Every
				// MoreMarshal-based property below follows the same order.
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetDeviceModel_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string MacAddress
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetMacAddress_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string Idfv
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetIdfv_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string Idfa
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetIdfa_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		/// <summary>
		/// Returns the whole block as a single string. ParsedTalrolinInfo splits this block into
		/// lines of the form key = value.
		/// </summary>
		public static string AllTalrolinInfo
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetAllTalrolinInfo_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static Dictionary<string, string> ParsedTalrolinInfo
		{
			get
			{
				// Every read calls into native code again and re-parses the result; nothing is
				// cached between reads.
				string allTalrolinInfo = AllTalrolinInfo;
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				string[] separator = new string[]
				{
					" = "
				};
				// The text is split only on '\n'. With "\r\n" line endings, each value keeps a
				// trailing '\r'.
				string[] lines = allTalrolinInfo.Split(new char[]
				{
					'\n'
				});
				foreach (string line in lines)
				{
					// A count of 2 splits at the first " = " only, so "a = b = c" gives key "a"
					// and value "b = c". A line without " = " yields one element and is skipped;
					// this covers an empty trailing line and also "a=b", which lacks the
					// surrounding spaces.
					string[] keyAndValue = line.Split(separator, 2, StringSplitOptions.None);
					if (keyAndValue.Length == 2)
					{
						// Assigning through the indexer, rather than calling Add, means a repeated
						// key keeps its last value instead of throwing.
						dictionary[keyAndValue[0]] = keyAndValue[1];
					}
				}
				return dictionary;
			}
		}

		/// <summary>
		/// Each call makes a native fetch and a full parse. When several keys are needed, read
		/// ParsedTalrolinInfo once instead. The default is returned only when the key is absent,
		/// not when its value is empty.
		/// </summary>
		public static string GetTalrolinInfo(string key, string defaultValue = null)
		{
			string value;
			string result;
			// The dictionary uses the default ordinal, case-sensitive comparer. Keys must
			// therefore match exactly, including case and any leading spaces carried over from the
			// line.
			if (ParsedTalrolinInfo.TryGetValue(key, out value))
			{
				result = value;
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}

		public static string CountryCode
		{
			get
			{
				// Returns null when the parsed block has no "locale.countryCode" line. Each read
				// fetches and parses the whole block.
				return GetTalrolinInfo("locale.countryCode", null);
			}
		}

		public static string Firmware
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetFirmware_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string Manufacturer
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetManufacturer_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string DeviceGPU
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetDeviceGPU_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string DeviceBuildDevice
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetDeviceBuildDevice_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string DeviceBuildProduct
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetDeviceBuildProduct_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string DeviceChipset
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetDeviceChipset_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string DeviceSoc
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetDeviceSoc_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string DeviceArchitecture
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetDeviceArchitecture_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string DeviceMicroArch
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetDeviceMicroArch_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static string DeviceUserFolder
		{
			get
			{
				IntPtr intPtr = PlatformInfo.PlatformInfo_GetDeviceUserFolder_private();
				string result = MoreMarshal.NativeStringToString(intPtr);
				MoreMarshal.DestroyNativeString(intPtr);
				return result;
			}
		}

		public static Vector2 ScreenSize
		{
			get
			{
				// Both components are pixel counts converted to float, and each one comes from a
				// separate native call.
				return new Vector2((float)PlatformInfo.ScreenPixelWidth, (float)PlatformInfo.ScreenPixelHeight);
			}
		}

		public static Vector2 AdjustedScreenSize
		{
			get
			{
				// Each component is divided by the native scale. For example, 2048 by 1536 pixels
				// at scale 2 gives 1024 by 768.
				return PlatformInfo.ScreenSize / PlatformInfo.ScreenScale;
			}
		}

		public static string PopulateURLParameters(string url)
		{
			// The URL is marshaled to native UTF-8 and back inside PopulateURLParameters_private.
			return PlatformInfo.PopulateURLParameters_private(url);
		}

		public static string Operator
		{
			get
			{
				// Only Win32, Android, Steam and Nx get codes of their own. Every other value
				// falls to "IPHO", including iOS, tvOS, macOS, Linux, Unknown and any unnamed
				// number.
				switch (CurrentPlatform)
				{
					case PlatformInfo.PlatformType.Win32:
						return "WIN32";
					case PlatformInfo.PlatformType.Android:
						return "ANMP";
					case PlatformInfo.PlatformType.Steam:
						return "STEAM";
					case PlatformInfo.PlatformType.Nx:
						return "NX";
					default:
						return "IPHO";
				}
			}
		}

		public static unsafe PlatformInfo.DiskSpaceInfo GetDiskSpaceInfo()
		{
			// Both fields start at zero, so they read as zero if the native side writes nothing.
			PlatformInfo.DiskSpaceInfo result;
			result.Total = 0UL;
			result.Available = 0UL;
			// result is a local of an unmanaged struct type, so its field addresses stay fixed
			// during the call without pinning.
			PlatformInfo.GetDiskSpaceInfo_private(new IntPtr(&result.Total), new IntPtr(&result.Available));
			return result;
		}

		public static unsafe PlatformInfo.DiskSpaceInfo GetDiskSpaceByPath(string path)
		{
			PlatformInfo.DiskSpaceInfo result;
			result.Total = 0UL;
			result.Available = 0UL;
			// The path is converted to native UTF-8 inside GetDiskSpaceByPath_private. On failure
			// the exception message quotes the path as given.
			if (!PlatformInfo.GetDiskSpaceByPath_private(new IntPtr(&result.Total), new IntPtr(&result.Available), path))
			{
				throw new Exception("failed for path '" + path + "'");
			}
			return result;
		}

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// self is zero before InitSelf runs and after CloseHandle releases it. Throwing
				// here stops a zero handle from being passed to native calls.
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		/// <summary>
		/// Raised by Dispose2 only on an explicit Dispose, and before CloseHandle runs. Handlers
		/// can therefore still reach the native object through Self.
		/// </summary>
		protected event Action Disposing;

		/// <summary>
		/// Passing false for autoDestroy means this instance does not own the handle. The finalizer
		/// is suppressed, and CloseHandle will never destruct the handle.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			// A zero handle means there is nothing to release, and a false autoDestroy means the
			// handle is not ours. Resetting self to zero after the destruct call makes a repeat
			// call do nothing.
			if (self != IntPtr.Zero && autoDestroy)
			{
				PlatformInfo_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			// Suppressing finalization after Dispose2 keeps the "not disposed" warning in
			// ~PlatformInfo from printing for objects that were disposed.
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The public Dispose forwards to the explicit interface method, so both entry points share
		/// one path.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			// The disposed flag means the Disposing event fires at most once and CloseHandle runs
			// only once, even if Dispose is called repeatedly.
			if (!disposed)
			{
				if (disposing)
				{
					// The handler is copied to a local first, so an unsubscribe between the null
					// check and the invocation cannot leave a null delegate to call.
					Action handler = Disposing;
					if (handler != null)
					{
						handler();
					}
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// The finalizer only writes the warning and does not call Dispose2. Releasing the native
		/// handle therefore happens only through Dispose.
		/// </summary>
		~PlatformInfo()
		{
			Console.WriteLine("WARNING: Object of type PlatformInfo was not disposed");
		}

		public static string GetDeviceType()
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceType());
		}

		protected static string PopulateURLParameters_private(string url)
		{
			// The input is converted to native UTF-8 before the call. It is freed only after the
			// native result has been copied into a managed string.
			IntPtr nativeUrl = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(url);
			string result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_PopulateURLParameters_private(nativeUrl));
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeUrl);
			return result;
		}

		public static bool IsDevelopment()
		{
			return PlatformInfo.PlatformInfo_IsDevelopment();
		}

		public static void KeepScreenOn([MarshalAs(UnmanagedType.U1)] bool keepScreenOn)
		{
			PlatformInfo.PlatformInfo_KeepScreenOn(keepScreenOn);
		}

		public static void SetRenderScaleFactor(float ScaleFactor)
		{
			PlatformInfo.PlatformInfo_SetRenderScaleFactor(ScaleFactor);
		}

		protected static bool GetSafeAreaInsets_private(IntPtr result)
		{
			return PlatformInfo.PlatformInfo_GetSafeAreaInsets_private(result);
		}

		public static unsafe SafeAreaInsets GetSafeAreaInsets()
		{
			// Reserves four ints on the stack for the native call. values[0] through values[3]
			// become Left, Right, Top and Bottom, in the order the constructor takes them.
			int* values = stackalloc int[4];
			if (!GetSafeAreaInsets_private(new IntPtr(values)))
				return new SafeAreaInsets(0, 0, 0, 0);
			return new SafeAreaInsets(values[0], values[1], values[2], values[3]);
		}

		/// <summary>
		/// Always returns an empty string; no native call is made.
		/// </summary>
		public static string AllGlfInfo => "";

		public static string GetHDIDFV()
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetHDIDFV());
		}

		public static string GetSerial()
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetSerial());
		}

		public static string GetAndroidID()
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetAndroidID());
		}

		public static void StartProcess(string command, string workDir, [MarshalAs(UnmanagedType.U1)] bool inheritHandles)
		{
			// Both strings are converted before the call and freed only after it returns, because
			// the native side reads them during the call.
			IntPtr nativeCommand = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(command);
			IntPtr nativeWorkDir = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(workDir);
			PlatformInfo.PlatformInfo_StartProcess(nativeCommand, nativeWorkDir, inheritHandles);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeCommand);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeWorkDir);
		}

		public static void Exit()
		{
			PlatformInfo.PlatformInfo_Exit();
		}

		public static void Minimize()
		{
			PlatformInfo.PlatformInfo_Minimize();
		}

		public static bool IsDeviceSupportASTC()
		{
			return PlatformInfo.PlatformInfo_IsDeviceSupportASTC();
		}

		protected static void GetDiskSpaceInfo_private(IntPtr total, IntPtr available)
		{
			PlatformInfo.PlatformInfo_GetDiskSpaceInfo_private(total, available);
		}

		protected static bool GetDiskSpaceByPath_private(IntPtr total, IntPtr available, string path)
		{
			// The path buffer has to outlive the native call, so it is freed only after the result
			// is captured.
			IntPtr nativePath = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
			bool result = PlatformInfo.PlatformInfo_GetDiskSpaceByPath_private(total, available, nativePath);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativePath);
			return result;
		}

		internal static long GetTimeMS()
		{
			// Passes the native long through unchanged.
			return PlatformInfo.PlatformInfo_GetTimeMS();
		}

		/// <summary>
		/// Converts the native result with UTF8StringMarshaler rather than MoreMarshal. The public
		/// AllTalrolinInfo property uses the MoreMarshal path instead. The same split applies to
		/// the other _private string properties.
		/// </summary>
		protected static string AllTalrolinInfo_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetAllTalrolinInfo_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string Manufacturer_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetManufacturer_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		public static int DeviceCores
		{
			get
			{
				// Each read is a fresh native call; no value is cached.
				return PlatformInfo.PlatformInfo_GetDeviceCores();
			}
		}

		public static float DeviceCPUFMax
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetDeviceCPUFMax();
			}
		}

		protected static string DeviceGPU_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceGPU_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		public static float DeviceGPUMaxFreq
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetDeviceGPUMaxFreq();
			}
		}

		protected static string DeviceBuildDevice_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceBuildDevice_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string DeviceBuildProduct_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceBuildProduct_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string DeviceChipset_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceChipset_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string DeviceSoc_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceSoc_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string DeviceArchitecture_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceArchitecture_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string DeviceMicroArch_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceMicroArch_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string DeviceUserFolder_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceUserFolder_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		public static int GraphicsFeatureLevel
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetGraphicsFeatureLevel();
			}
		}

		public static PlatformInfo.PlatformType CurrentPlatform
		{
			get
			{
				// Each read is a fresh native call. Operator reads it once per call and then maps
				// the result.
				return PlatformInfo.PlatformInfo_GetCurrentPlatform();
			}
		}

		public static string DeviceName
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				// Unlike DeviceModel and Firmware, this public property converts its native result
				// through UTF8StringMarshaler.
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceName());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string DeviceModel_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceModel_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string Firmware_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetFirmware_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		public static ulong PhysicalMemory
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetPhysicalMemory();
			}
		}

		public static ulong VirtualMemory
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetVirtualMemory();
			}
		}

		public static int ScreenPixelWidth
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetScreenPixelWidth();
			}
		}

		public static int ScreenPixelHeight
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetScreenPixelHeight();
			}
		}

		public static float ScreenScale
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetScreenScale();
			}
		}

		public static PlatformInfo.Orientation CurrentOrientation
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetCurrentOrientation();
			}
		}

		public static string DeviceRegion
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				// Also uses the UTF8StringMarshaler path for its native result, like DeviceName.
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetDeviceRegion());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string MacAddress_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetMacAddress_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string Idfa_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetIdfa_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		protected static string Idfv_private
		{
			get
			{
				string value = null;
				IntPtr native = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				value = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo.PlatformInfo_GetIdfv_private());
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(native);
				return value;
			}
		}

		public static bool IdfaOptout
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetIdfaOptout();
			}
		}

		public static IntPtr AndroidMainActivity
		{
			get
			{
				// Passes the raw native pointer through as is. The caller gets no conversion and
				// no ownership.
				return PlatformInfo.PlatformInfo_GetAndroidMainActivity();
			}
		}

		public static IntPtr AndroidJavaVM
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetAndroidJavaVM();
			}
		}

		public static float ScreenInchWidth
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetScreenInchWidth();
			}
		}

		public static float ScreenInchHeight
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetScreenInchHeight();
			}
		}

		public static float DeviceWidth
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetDeviceWidth();
			}
		}

		public static float DeviceHeight
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetDeviceHeight();
			}
		}

		public static int DensityDpi
		{
			get
			{
				return PlatformInfo.PlatformInfo_GetDensityDpi();
			}
		}

		/// <summary>
		/// Defaults to true, so the instance owns its handle unless InitSelf says otherwise.
		/// </summary>
		[TemplateIgnore(true)]
		private bool autoDestroy = true;

		/// <summary>
		/// Leaves self at zero. InitSelf is protected, so only a derived type can attach a handle,
		/// and Self throws until it does.
		/// </summary>
		public PlatformInfo()
		{
		}

		/// <summary>
		/// Four mutable pixel insets. GetSafeAreaInsets fills them from the native buffer, or sets
		/// all four to zero when the native call fails.
		/// </summary>
		public class SafeAreaInsets
		{
			public int Left { get; set; }

			public int Right { get; set; }

			public int Top { get; set; }

			public int Bottom { get; set; }

			public SafeAreaInsets(int left, int right, int top, int bottom)
			{
				Left = left;
				Right = right;
				Top = top;
				Bottom = bottom;
			}

			/// <summary>
			/// Copies the four values, so later edits to either object leave the other unchanged. A
			/// null area throws NullReferenceException when its properties are read.
			/// </summary>
			public SafeAreaInsets(PlatformInfo.SafeAreaInsets area)
			{
				Left = area.Left;
				Right = area.Right;
				Top = area.Top;
				Bottom = area.Bottom;
			}
		}

		/// <summary>
		/// Two ulongs in declared order. GetDiskSpaceInfo passes native code a separate pointer to
		/// each field rather than one pointer to the struct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct DiskSpaceInfo
		{
			public ulong Total;
			public ulong Available;
		}

		/// <summary>
		/// PORTRAIT_REVERSED is 2, and the last two names are set explicitly to 4 and 8. The
		/// numbers 3, 5, 6 and 7 therefore have no name.
		/// </summary>
		public enum Orientation
		{
			UNDEFINED,
			PORTRAIT,
			PORTRAIT_REVERSED,
			LANDSCAPE_RIGHT = 4,
			LANDSCAPE_LEFT = 8
		}

		/// <summary>
		/// The numbers must match what the native side returns. Names before Steam count up from
		/// Win32 = 0 to Linux = 6.
		/// </summary>
		public enum PlatformType
		{
			Win32,
			iOS,
			tvOS,
			macOS,
			Android,
			UWP,
			Linux,
			/// <summary>
			/// Setting Steam to 9 leaves 7 and 8 unnamed. The names after it continue from Nx = 10
			/// up to Desktop = 17.
			/// </summary>
			Steam = 9,
			Nx,
			Unknown,
			NetMarble,
			DOWNLOADABLE,
			PS4,
			WindowsPhone,
			Console,
			Desktop
		}
	}
}
