/*
 * Wraps one native stack frame record holding a declaring class, function, file and line. The
 * public constructor marshals the three strings to UTF-8 and creates the native record, while the
 * internal constructor adopts an existing pointer such as the one ExceptionModel.GetStackFrame
 * returns. Getters read the fields back through Self, which throws once Dispose has released the
 * handle.
 */
using System;
using System.Runtime.InteropServices;

using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.Crashlytics
{
	public class StackFrame : IDisposable, INativeReference
	{
		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void StackFrame_Destruct(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr StackFrame_Construct(IntPtr declaringClass, IntPtr function, IntPtr file, int line);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr StackFrame_GetDeclaringClass(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr StackFrame_GetFunction(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr StackFrame_GetFile(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern int StackFrame_GetLine(IntPtr self);
		/// <summary>
		/// When false, CloseHandle never destructs the handle; InitSelf sets it.
		/// </summary>
		bool autoDestroy = true;

		/// <summary>
		/// Strings may be empty, as with the separator frame that ExceptionModel adds.
		/// </summary>
		public StackFrame(string declaringClass, string function, string file, int line) { ConstructNative(declaringClass, function, file, line); }

		/// <summary>
		/// The adopted pointer gets autoDestroy true, so Dispose passes it to StackFrame_Destruct;
		/// a zero pointer makes every getter throw.
		/// </summary>
		internal StackFrame(IntPtr ptr) { InitSelf(ptr); }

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
			// Zeroing self after the destruct call turns repeat calls into no-ops and makes later
			// Self reads throw.
			if (self != IntPtr.Zero && autoDestroy)
			{
				StackFrame_Destruct(self);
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

		/// <summary>
		/// The disposed flag guards against repeat calls; Disposing subscribers run only on
		/// explicit Dispose, before the handle closes.
		/// </summary>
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

		/// <summary>
		/// Reached only for frames that were never disposed; it prints a warning and leaves the
		/// native record allocated.
		/// </summary>
		~StackFrame()
		{
			Console.WriteLine("WARNING: Object of type StackFrame was not disposed");
		}
		// == //

		protected virtual void ConstructNative(string declaringClass, string function, string file, int line)
		{
			// The three UTF-8 buffers live only for the construct call and are freed after
			// InitSelf stores the handle; line is passed as a plain int.
			System.IntPtr t_0 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(declaringClass);
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(function);
			System.IntPtr t_2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(file);
			InitSelf(StackFrame_Construct(t_0, t_1, t_2, line));
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_0);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_2);
		}

		public String DeclaringClass
		{
			get
			{
				IntPtr t_0 = (this as INativeReference).Self;
				String t_1 = null;
				IntPtr t__1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(t_1);
				// The native pointer is converted from UTF-8 into a new managed string; Function
				// and File follow the same steps.
				t_1 = (String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(StackFrame_GetDeclaringClass(t_0));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t__1);
				return t_1;
			}
		}

		public String Function
		{
			get
			{
				IntPtr t_0 = (this as INativeReference).Self;
				String t_1 = null;
				IntPtr t__1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(t_1);
				t_1 = (String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(StackFrame_GetFunction(t_0));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t__1);
				return t_1;
			}
		}

		public String File
		{
			get
			{
				IntPtr t_0 = (this as INativeReference).Self;
				String t_1 = null;
				IntPtr t__1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(t_1);
				t_1 = (String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(StackFrame_GetFile(t_0));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t__1);
				return t_1;
			}
		}

		public Int32 Line
		{
			get
			{
				IntPtr t_0 = (this as INativeReference).Self;
				// Line needs no string marshaling, so the native int is returned as it is.
				return StackFrame_GetLine(t_0);
			}
		}

	} // class

} // namespace
