/*
 * Wraps a native event-tracking object as an engine system. The constructor creates the native
 * instance and stores its handle. TrackEvent serializes any object to JSON and sends it to native
 * code with an integer event id. Dispose releases the handle. Every native call reads the handle
 * through the INativeReference.Self getter, which throws once the handle has been cleared.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.CaptainPlanet
{
    public class GLOTManager : IDisposable, INativeReference, ISystem
    {
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        /// <summary>
        /// When false, CloseHandle leaves the native object alone, so whoever created the handle
        /// keeps it.
        /// </summary>
        private bool autoDestroy = true;

        [DllImport("NativeCaptainPlanet", EntryPoint = "GLOTManager_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GLOTManager_Destruct(IntPtr self);

        [DllImport("NativeCaptainPlanet", EntryPoint = "GLOTManager_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GLOTManager_Construct();

        [DllImport("NativeCaptainPlanet", EntryPoint = "GLOTManager_TrackEvent_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GLOTManager_TrackEvent_private(IntPtr self, int eventId, IntPtr dataJson);

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        protected event Action Disposing;

        /// <summary>
        /// Passing autoDestroy false marks the handle as not owned, and finalization is suppressed
        /// at once as well.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            // Only owned handles are destroyed. Zeroing self afterwards makes Self throw
            // ObjectDisposedException on any later call, while a handle that is not owned stays
            // set after Dispose.
            if (self != IntPtr.Zero && autoDestroy)
            {
                GLOTManager_Destruct(self);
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

        protected virtual void Dispose2(bool disposing)
        {
            // The disposed flag turns repeated Dispose calls into no-ops. Disposing fires before
            // the handle closes, so handlers can still reach Self.
            if (disposed)
                return;

            if (disposing)
                Disposing?.Invoke();

            CloseHandle();
            disposed = true;
        }

        ~GLOTManager()
        {
            // Runs only when Dispose was never called on an owned handle, and it only logs.
            Console.WriteLine("WARNING: Object of type GLOTManager was not disposed");
        }

        protected virtual void ConstructNative()
        {
            InitSelf(GLOTManager_Construct(), true);
        }

        protected void TrackEvent_private(int eventId, string dataJson)
        {
            var handle = ((INativeReference)this).Self;
            // The UTF-8 buffer exists only for the native call and is freed right after it
            // returns.
            var nativeDataJson = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(dataJson);
            GLOTManager_TrackEvent_private(handle, eventId, nativeDataJson);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeDataJson);
        }

        [Preserve]
        public GLOTManager()
        {
            ConstructNative();
        }

        public void TrackEvent(int eventEnum, object data)
        {
            // Null data is dropped before reaching native code. Otherwise, for example, new {
            // level = 3 } is sent as the JSON text {"level":3}.
            if (data == null)
                return;

            var dataEncoded = JsonConvert.SerializeObject(data);

            TrackEvent_private(eventEnum, dataEncoded);
        }

        void ISystem.OnCreate()
        {
        }

        void ISystem.OnUpdate(double dt)
        {
        }

        void ISystem.OnDestroy()
        {
        }
    }
}
