/*
 * Owns a single native JNIWrapper object, created on first access to the lazy Instance. It hands
 * native code three managed callbacks for attaching, detaching and looking up classes, and each
 * one forwards to JNIUtils. InitSelf stores the native pointer and INativeReference.Self exposes
 * it. Dispose raises Disposing and then destructs the native object, at most once.
 */
using System;
using Ixtarex.Engine;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.Crashlytics
{
    public class JNIWrapper : IDisposable, INativeReference
    {
        /// <summary>
        /// The bool is marshalled as a single byte instead of the default four-byte BOOL.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool OnAttachEnv(IntPtr env);
        public delegate void OnDetachEnv();
        public delegate IntPtr OnGetClass(string className);

        [TemplateIgnore(true)]
        private IntPtr self;

        private bool disposed = false;

        [DllImport(NativeFirebaseCrashlytics.DllName, EntryPoint = "JNIWrapper_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void JNIWrapper_Destruct(IntPtr self);

        [DllImport(NativeFirebaseCrashlytics.DllName, EntryPoint = "JNIWrapper_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr JNIWrapper_Construct(OnAttachEnv onAttachEnvCallback, OnDetachEnv onDetachEnvCallback, OnGetClass onGetClassCallback);

        protected event Action Disposing;

        protected void InitSelf(IntPtr self, bool autoDestroy = true)
        {
            this.self = self;
            this.autoDestroy = autoDestroy;
            // When autoDestroy is false, the finalizer, which only prints a warning, is
            // suppressed.
            if (!autoDestroy) GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            // A handle without autoDestroy is left alive. Zeroing self afterwards stops a second
            // destruct.
            if (self != IntPtr.Zero && autoDestroy)
            {
                JNIWrapper_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // self is zero after an owning handle was closed, so access throws instead of
                // handing out a dangling pointer.
                if (self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");

                return self;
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
            // The disposed flag turns repeated Dispose calls into no-ops.
            if (!this.disposed)
            {
                // Disposing subscribers run only when disposing is true, and the finalizer never
                // calls Dispose2.
                if (disposing)
                {
                    var handler = this.Disposing;
                    if (handler != null) handler();
                }

                this.CloseHandle();
                this.disposed = true;
            }
        }

        ~JNIWrapper()
        {
            // This only reports the leak, and the native object is not freed here.
            Console.WriteLine("WARNING: Object of type JNIWrapper was not disposed");
        }

        protected virtual void ConstructNative(OnAttachEnv onAttachEnvCallback, OnDetachEnv onDetachEnvCallback, OnGetClass onGetClassCallback)
        {
            InitSelf(JNIWrapper_Construct(onAttachEnvCallback, onDetachEnvCallback, onGetClassCallback));
        }

        private JNIWrapper()
        {
            // The delegates come from static fields, which keep the callbacks given to native code
            // referenced so they are not collected.
            ConstructNative(OnAttachEnvDelegate, OnDetachEnvDelegate, OnGetClassDelegate);
        }

        /// <summary>
        /// Lazy with a factory defaults to thread-safe execution, so concurrent first reads of
        /// Instance construct the native object only once.
        /// </summary>
        private static readonly Lazy<JNIWrapper> instance = new Lazy<JNIWrapper>(() => new JNIWrapper());
        public static JNIWrapper Instance => instance.Value;
        private bool autoDestroy = true;

        /// <summary>
        /// MonoPInvokeCallback marks these static methods as targets native code can call back into
        /// under ahead-of-time compilation.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(OnAttachEnv))]
        static private bool AttachEnv(IntPtr env)
        {
            return JNIUtils.AttachEnv(env);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnDetachEnv))]
        static private void DetachEnv()
        {
            JNIUtils.DetachEnv();
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnGetClass))]
        static private IntPtr GetClass(string className)
        {
            return JNIUtils.GetClass(className);
        }

        private static OnAttachEnv OnAttachEnvDelegate = AttachEnv;
        private static OnDetachEnv OnDetachEnvDelegate = DetachEnv;
        private static OnGetClass OnGetClassDelegate = GetClass;
    }
}
