/*
 * Builds a managed wrapper around a native exception record and fills it from a .NET exception.
 * FromException takes the outer message as the name and the direct inner message as the reason,
 * then CollectStackFrame parses each StackTrace text with stackTraceRegex and appends one native
 * frame per matching line. Inner exceptions are walked first, so the record lists innermost
 * frames, then a separator frame, then outer frames. Every native call goes through Self, which
 * throws once Dispose has released the handle, and the finalizer only prints a warning.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Runtime.InteropServices;

using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.Crashlytics
{
	public class ExceptionModel : IDisposable, INativeReference
	{
		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ExceptionModel_Destruct(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ExceptionModel_Construct(IntPtr name, IntPtr reason);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ExceptionModel_GetName(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ExceptionModel_GetReason(IntPtr self);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ExceptionModel_GetStackFrame_private(IntPtr self, Int32 idx);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ExceptionModel_AddStackFrame_private(IntPtr self, IntPtr stackFrame);

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ExceptionModel_RemoveStackFrame(IntPtr self, Int32 idx);

		/// <summary>
		/// The reason is only the direct inner exception's message, or the empty string when there
		/// is none; deeper inner exceptions add frames but no text.
		/// </summary>
		public static ExceptionModel FromException(Exception e)
		{
			ExceptionModel model = new ExceptionModel(e.Message, (e.InnerException != null) ? e.InnerException.Message : "");
			model.CollectStackFrame(e);

			return model;
		}

		private void CollectStackFrame(Exception e)
		{
			// Recursion runs inner-first: for A wrapping B wrapping C, frames land as C's,
			// separator, B's, separator, A's.
			if(e.InnerException != null)
			{
				CollectStackFrame(e.InnerException);
				using (var separator = new Ixtarex.Firebase.Crashlytics.StackFrame("", "-- - End of inner exception stack trace-- -", "", 0))
					AddStackFrame(separator);
			}

			// A null StackTrace becomes empty text, which gives zero matches and no frames. Only
			// lines containing " in file:digits" match, so trace lines without source info add
			// nothing.
			MatchCollection mc = stackTraceRegex.Matches(e.StackTrace ?? "");

			for (int i = 0; i < mc.Count; i++)
			{
				Match m = mc[i];// Match
				Group g2 = m.Groups[2];// Declaring class
				Group g3 = m.Groups[3];// Function
				Group g5 = m.Groups[5]; // File
				Group g6 = m.Groups[6]; // Line

				String clasS = g2.Value;
				String function = g3.Value;
				String file = g5.Value;
				int line;

				// Group 6 holds only digits, so this parse fails only on overflow, where Convert
				// throws OverflowException and FromException fails with it.
				line = Convert.ToInt32(g6.Value, CultureInfo.InvariantCulture);

				// When file is metadata (e.g., <P/Invoke>)
				if (String.IsNullOrEmpty(file) || (file.StartsWith("<") && file.EndsWith(">")))
				{
                                    if (line == 0)
                                    {
                                        file = "";
                                    }
                                    else
                                    {
                                        file = clasS + " in <unknown>";
                                    }
                                    
				}

				// Each frame wrapper is disposed right after AddStackFrame passes its native
				// pointer on.
				using (var frame = new Ixtarex.Firebase.Crashlytics.StackFrame(clasS, function, file, line))
					AddStackFrame(frame);
			}
		}

		Regex stackTraceRegex = new Regex(@"\s*at\s*((\S+)\.(\S+\s?\(.*\)))\s?(<0x\w+\s?\+\s?0x\w+>)?(?:\s\[\S+\])?\sin\s+(.*):\w*\s?(\d+)");

		/// <summary>
		/// When false, CloseHandle leaves the handle in place, so Self keeps working after Dispose;
		/// InitSelf sets it.
		/// </summary>
		bool autoDestroy = true;

		public ExceptionModel(string name, string reason) 
		{
			ConstructNative(name, reason); 
		}

		/// <summary>
		/// Wraps the native pointer found at idx in a new StackFrame, with idx passed to native
		/// code unchanged; disposing that frame passes the pointer to StackFrame_Destruct.
		/// </summary>
		public StackFrame GetStackFrame(int idx)
		{
			return new StackFrame(GetStackFrame_private(idx));
		}

		/// <summary>
		/// Throws ObjectDisposedException when either this model or stackFrame has a zero handle,
		/// since both are read through Self.
		/// </summary>
		public void AddStackFrame(StackFrame stackFrame)
		{
			AddStackFrame_private((stackFrame as INativeReference).Self);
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
				// Self is zero after CloseHandle has run, or when the native constructor returned
				// zero.
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}

				return self;
			}
		}

		protected event Action Disposing;

		/// <summary>
		/// With autoDestroy false the finalizer is suppressed and CloseHandle never destructs this
		/// handle.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;

			this.autoDestroy = autoDestroy;
			if (!autoDestroy) GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			// Zeroing self after the destruct call turns a second CloseHandle into a no-op and
			// makes later Self reads throw.
			if (self != IntPtr.Zero && autoDestroy)
			{
				ExceptionModel_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The public Dispose forwards here; suppressing finalization afterwards keeps the warning
		/// from printing for disposed objects.
		/// </summary>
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
		/// The disposed flag turns repeat calls into no-ops; Disposing subscribers run only when
		/// disposing is true, and before the handle is closed.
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
		/// Runs only for objects that were never disposed; it prints a warning and does not call
		/// Dispose2, so the native record stays allocated.
		/// </summary>
		~ExceptionModel()
		{
			Console.WriteLine("WARNING: Object of type ExceptionModel was not disposed");
		}
		// == //

		protected virtual void ConstructNative(string name, string reason)
		{
			// Both strings become native UTF-8 buffers for the construct call and are freed after
			// it returns, once InitSelf has stored the new handle.
			System.IntPtr t_0 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
			System.IntPtr t_1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(reason);
			InitSelf(ExceptionModel_Construct(t_0, t_1));
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_0);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t_1);
		}

		protected IntPtr GetStackFrame_private(Int32 idx)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			IntPtr t_1 = ExceptionModel_GetStackFrame_private(t_0, idx);

			return t_1;
		}

		protected void AddStackFrame_private(IntPtr stackFrame)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			ExceptionModel_AddStackFrame_private(t_0, stackFrame);
		}

		public void RemoveStackFrame(Int32 idx)
		{
			IntPtr t_0 = (this as INativeReference).Self;
			ExceptionModel_RemoveStackFrame(t_0, idx);
		}

		public String Name
		{
			get
			{
				IntPtr t_0 = (this as INativeReference).Self;
				String t_1 = null;
				IntPtr t__1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(t_1);
				// The native name pointer is converted from UTF-8 into a new managed string.
				t_1 = (String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ExceptionModel_GetName(t_0));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t__1);
				return t_1;
			}
		}

		public String Reason
		{
			get
			{
				IntPtr t_0 = (this as INativeReference).Self;
				String t_1 = null;
				IntPtr t__1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(t_1);
				// The reason is read the same way as Name, through the native getter and a UTF-8
				// conversion.
				t_1 = (String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ExceptionModel_GetReason(t_0));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t__1);
				return t_1;
			}
		}

	} // class

} // namespace
