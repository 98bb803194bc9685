/*
 * Exposes a native QA automation manager as an engine component. ConstructNative hands three
 * managed callbacks to the native constructor and stores the returned pointer. Until then, and
 * after Dispose, self is zero and every wrapper throws ObjectDisposedException through
 * INativeReference.Self. String arguments are marshaled to temporary UTF-8 buffers that are freed
 * right after each native call. Disposal follows the once-only pattern used by AdEvents: raise
 * Disposing, destroy the native object, zero the pointer.
 */
using System;
using Ixtarex.Engine;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.CaptainPlanet
{
	[Component("QAAutomationFramework", false)]
	public class QAAutomationFrameworkComponent : Component, IDisposable, INativeReference
	{
		[TemplateIgnore(true)]
		private IntPtr self;

		public delegate void OnAskForInformation(string methodName, string arguments);

		public delegate void OnAskForInformationAsync(string methodName, string arguments, int requestId);

		/// <summary>
		/// The bool result crosses the boundary as a single byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool OnGetHierarchy(string sceneName, string path, string extraPropertiesJson, int maxDepth, string filtersJson);

		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationFrameworkComponent_Destruct(IntPtr self);

		/// <summary>
		/// The native side receives function pointers for these delegates. The delegate objects
		/// must therefore stay referenced for as long as native code may invoke them.
		/// </summary>
		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr QAAutomationFrameworkComponent_Construct(OnAskForInformation askForInformationCallback, OnAskForInformationAsync askForInformationAsyncCallback, OnGetHierarchy getHierarchyCallback);

		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationFrameworkComponent_UpdateNativeManager(IntPtr self);

		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationFrameworkComponent_StartNativeManager(IntPtr self);

		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool QAAutomationFrameworkComponent_AddObjectAtPath(IntPtr self, IntPtr path, IntPtr itemJson);

		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationFrameworkComponent_SetMethodInfoResult(IntPtr self, IntPtr jsonData);

		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationFrameworkComponent_SetMethodInfoResultAsync(IntPtr self, IntPtr jsonData, int requestId);

		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationFrameworkComponent_SendScreenshot(IntPtr self, IntPtr data, int size, int width, int height, int stride, int format, int requestId);

		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationFrameworkComponent_SetFirstLoadTime(IntPtr self);

		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationFrameworkComponent_AddLogMsg(IntPtr self, IntPtr msg);

		/// <summary>
		/// Same ownership flag as in AdEvents: false leaves the native object alive and suppresses
		/// finalization.
		/// </summary>
		private bool autoDestroy = true;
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
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			if (self != IntPtr.Zero && this.autoDestroy)
			{
				QAAutomationFrameworkComponent_Destruct(self);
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

		/// <summary>
		/// Disposing is raised only on the explicit Dispose path, before CloseHandle, so handlers
		/// can still reach the native object.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}

				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Only logs. It neither calls Dispose2 nor destroys the native object.
		/// </summary>
		~QAAutomationFrameworkComponent()
		{
			Console.WriteLine("WARNING: Object of type QAAutomationFrameworkComponent was not disposed");
		}

		protected virtual void ConstructNative(OnAskForInformation askForInformationCallback, OnAskForInformationAsync askForInformationAsyncCallback, OnGetHierarchy getHierarchyCallback)
		{
			InitSelf(QAAutomationFrameworkComponent_Construct(askForInformationCallback, askForInformationAsyncCallback, getHierarchyCallback));
		}

		public void UpdateNativeManager()
		{
			QAAutomationFrameworkComponent_UpdateNativeManager(((INativeReference)this).Self);
		}

		public void StartNativeManager()
		{
			QAAutomationFrameworkComponent_StartNativeManager(((INativeReference)this).Self);
		}

		/// <summary>
		/// path is copied into a UTF-8 buffer that is valid only during the native call. itemJson
		/// is passed through unconverted and stays owned by the caller.
		/// </summary>
		public bool AddObjectAtPath(string path, IntPtr itemJson)
		{
			IntPtr self = ((INativeReference)this).Self;
			IntPtr nativePath = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
			bool result = QAAutomationFrameworkComponent_AddObjectAtPath(self, nativePath, itemJson);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativePath);
			return result;
		}

		/// <summary>
		/// jsonData is a caller-owned native pointer, passed through without conversion or copying.
		/// </summary>
		public void SetMethodInfoResult(IntPtr jsonData)
		{
			QAAutomationFrameworkComponent_SetMethodInfoResult(((INativeReference)this).Self, jsonData);
		}

		/// <summary>
		/// requestId is forwarded unchanged and matches the requestId parameter of
		/// OnAskForInformationAsync.
		/// </summary>
		public void SetMethodInfoResultAsync(IntPtr jsonData, int requestId)
		{
			QAAutomationFrameworkComponent_SetMethodInfoResultAsync(((INativeReference)this).Self, jsonData, requestId);
		}

		/// <summary>
		/// All arguments go to native code unchanged. size, stride and format are not checked here
		/// against width and height.
		/// </summary>
		public void SendScreenshot(IntPtr data, int size, int width, int height, int stride, int format, int requestId)
		{
			QAAutomationFrameworkComponent_SendScreenshot(((INativeReference)this).Self, data, size, width, height, stride, format, requestId);
		}

		public void SetFirstLoadTime()
		{
			QAAutomationFrameworkComponent_SetFirstLoadTime(((INativeReference)this).Self);
		}

		/// <summary>
		/// Uses the same temporary UTF-8 buffer handling as AddObjectAtPath.
		/// </summary>
		public void AddLogMsg(string msg)
		{
			IntPtr self = ((INativeReference)this).Self;
			IntPtr nativeMsg = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(msg);
			QAAutomationFrameworkComponent_AddLogMsg(self, nativeMsg);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeMsg);
		}
	}
}
