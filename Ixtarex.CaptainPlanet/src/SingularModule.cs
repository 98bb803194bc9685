/*
 * Wraps a native object from the NativeCaptainPlanet library behind a managed handle. The
 * constructor asks native code to create the object, and every public method passes that handle,
 * plus UTF-8 copies of its string arguments, to a matching exported function. The handle lives in
 * one private field that Dispose clears after destroying the native object, and every call reads
 * it through INativeReference.Self, so calls after disposal throw instead of reaching native code.
 * The ISystem hooks are empty, so callers drive the object only by calling Initialize and the send
 * or set methods directly.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Ixtarex.CaptainPlanet
{
    public class SingularModule : IDisposable, INativeReference, ISystem
    {
        /// <summary>
        /// When false, the native object is owned elsewhere: InitSelf suppresses the finalizer, and
        /// CloseHandle neither destroys the object nor clears the handle.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// Raised from Dispose while the handle is still set, so subscribers can still call into
        /// this instance.
        /// </summary>
        protected event Action Disposing;
        [Ixtarex.Templates.TemplateIgnore(true)]
        private IntPtr self;

        [Ixtarex.Templates.TemplateIgnore(true)]
        nint INativeReference.Self
        {
            get
            {
                // A zero handle means CloseHandle has destroyed the native object, or the native
                // constructor returned zero; throwing here keeps a zero pointer from reaching
                // native code.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                }
                return self;
            }
        }
        private bool disposed;
        protected void InitSelf(nint _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroys the native object only when this instance owns it, then zeroes the handle so
        /// that later calls fail in Self and a second close does nothing.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                SingularModule_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            // The finalizer only prints a warning, so it is suppressed once disposal has run.
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops, so Disposing fires and the native
        /// destructor runs at most once per instance.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Copying the event to a local before the null check means the delegate that
                    // was tested is the one invoked.
                    var disposing2 = this.Disposing;
                    if (disposing2 != null)
                        disposing2();
                }
                this.CloseHandle();

                this.disposed = true;
            }
        }

        ~SingularModule()
        {
            // It does not call Dispose2, so the native object is not destroyed from here.
            Console.WriteLine("WARNING: Object of type SingularModule was not disposed");
        }
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SingularModule_Destruct(IntPtr self);

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SingularModule_Construct();

        [Ixtarex.Util.PreserveAttribute]
        public SingularModule()
        {
            ConstructNative();
        }

        /// <summary>
        /// Virtual, so a derived type can create the native object differently; the base version
        /// creates an owned object with autoDestroy true.
        /// </summary>
        protected virtual void ConstructNative()
        {
            var ret = SingularModule_Construct();
            InitSelf(ret, true);
        }


        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SingularModule_Initialize(IntPtr self, IntPtr customUserId);

        public void Initialize(string customUserId)
        {
            var _Self = (this as INativeReference).Self;

            // The string is copied into a native UTF-8 buffer that is passed by pointer and
            // released once the native call returns, so the pointer is valid only during the call.
            var _MMInput_customUserId = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(customUserId);
            SingularModule_Initialize(_Self, _MMInput_customUserId);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_customUserId);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SingularModule_SendCustomRevenue(IntPtr self, IntPtr eventName, IntPtr currency, double price, int productId, IntPtr transactionId, IntPtr receipt, IntPtr storeSignature);

        public void SendCustomRevenue(string eventName, string currency, double price, int productId, string transactionId, string receipt, string storeSignature)
        {
            var _Self = (this as INativeReference).Self;

            // Same pattern with five strings: every buffer is created before the single native
            // call and freed after it, while price and productId go across by value.
            var _MMInput_eventName = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(eventName);
            var _MMInput_currency = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(currency);
            var _MMInput_transactionId = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(transactionId);
            var _MMInput_receipt = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(receipt);
            var _MMInput_storeSignature = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(storeSignature);
            SingularModule_SendCustomRevenue(_Self, _MMInput_eventName, _MMInput_currency, price, productId, _MMInput_transactionId, _MMInput_receipt, _MMInput_storeSignature);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_eventName);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_currency);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_transactionId);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_receipt);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_storeSignature);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SingularModule_SetFCMDeviceToken(IntPtr self, IntPtr deviceToken);

        public void SetFCMDeviceToken(string deviceToken)
        {
            var _Self = (this as INativeReference).Self;

            var _MMInput_deviceToken = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(deviceToken);
            SingularModule_SetFCMDeviceToken(_Self, _MMInput_deviceToken);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_deviceToken);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SingularModule_SendEventArgs(IntPtr self, IntPtr eventName, IntPtr param1);

        public void SendEventArgs(string eventName, string param1)
        {
            var _Self = (this as INativeReference).Self;

            var _MMInput_eventName = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(eventName);
            var _MMInput_param1 = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(param1);
            SingularModule_SendEventArgs(_Self, _MMInput_eventName, _MMInput_param1);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_eventName);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_param1);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SingularModule_SetIdentifier(IntPtr self, IntPtr id);

        public void SetIdentifier(string id)
        {
            var _Self = (this as INativeReference).Self;

            var _MMInput_id = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(id);
            SingularModule_SetIdentifier(_Self, _MMInput_id);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_id);
        }

        /// <summary>
        /// Empty, so this system does no work on create, update or destroy.
        /// </summary>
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
