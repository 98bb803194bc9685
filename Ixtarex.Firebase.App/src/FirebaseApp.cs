/*
 * Wraps a native Firebase app handle, kept in the private self pointer, with P/Invoke bindings
 * into the NativeFirebaseApp library. A wrapper is built in one of two ways: by initializing a new
 * app from options and a name, or by adopting an existing native app pointer. Both paths end in
 * ConstructNative, which has the native side build a wrapper object and stores its pointer.
 * Instance members reach that pointer through INativeReference.Self, which throws once disposal
 * has cleared it. Dispose raises Disposing and then destroys the native object when autoDestroy is
 * set; the finalizer only prints a warning.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Firebase.App
{
    public class FirebaseApp : IDisposable, INativeReference
    {
        #region Native
        #pragma warning disable 626
        [TemplateIgnore(true)]
        private IntPtr self;
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern void FirebaseApp_Destruct(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseApp_Construct(IntPtr nativeFirebaseApp);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseApp_GetOptions(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseApp_GetNativeInstance(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseApp_GetName(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseApp_InitializeApp(IntPtr options);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseApp_InitializeApp0(IntPtr options, IntPtr name);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseApp_GetInstance(IntPtr name);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseApp_GetNativeApps();
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern void FirebaseApp_SetAutomaticResourceManagementEnabled(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool enabled);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseApp_GetApplicationContext(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool FirebaseApp_GetDataCollectionDefaultEnabled(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern void FirebaseApp_SetDataCollectionDefaultEnabled(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool enabled);
        #pragma warning restore 626
        /// <summary>
        /// Throws ObjectDisposedException when self is zero, which is the case after CloseHandle or
        /// when the native constructor returned zero. Every instance member reads the pointer
        /// through this accessor.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self{ get{ if(self==IntPtr.Zero) throw new ObjectDisposedException("Object "+GetType().Name+" is disposed."); return self;} }
        
        #endregion
        
        public FirebaseApp(FirebaseOptions options, string name)
        {
            
            // When the Crashlytics type resolves by name, construction runs inside the delegate
            // given to MainLoop.InstallCrashReporter instead of directly. Until that delegate
            // runs, self stays zero and Self throws.
            if(MoreReflection.GetType("Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics, Ixtarex.Firebase.Crashlytics") != null)
            {
                MainLoop.InstallCrashReporter(delegate { 
                    // A null options object becomes a zero pointer for the native initializer.
                    ConstructNative(InitializeApp(options?.NativeInstance ?? IntPtr.Zero, name)); 
                });
                return;
            }

            // Without Crashlytics, the app is initialized and wrapped before the constructor
            // returns.
            ConstructNative(InitializeApp(options?.NativeInstance ?? IntPtr.Zero, name));
        }
        
        /// <summary>
        /// Adopts an existing native app, as FirebaseAppManager does for apps it finds through
        /// GetInstance. The pointer goes through the native constructor and is not stored as given.
        /// </summary>
        public FirebaseApp(IntPtr nativeFirebaseApp )
        {
            ConstructNative(nativeFirebaseApp);
        }
        
        bool autoDestroy = true; // if this flag is false, dll allocated memory needs to be released by calling Destruct !!!
        /// <summary>Event that notifies when this object is disposed.</summary>
        protected event Action Disposing;
        /// <summary>Initializes the self pointer.</summary>
        /// <param name="_self">The native self pointer.</param>
        /// <param name="autoDestroy">If true, the associated native resources are automatically destroyed when the Dispose method is called. If false, native resources will be destroyed when the Destruct native function
        /// is called manually or when the native library is reloaded.</param>
        protected void InitSelf(IntPtr _self, bool autoDestroy=true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if(!autoDestroy)
                GC.SuppressFinalize(this); // memory will leak if the native destructor is never called!
        }
        
        // Dispose and close handle
        void CloseHandle()
        {
            // Zeroing self after destruction makes a repeated call do nothing and makes Self throw
            // from then on. When autoDestroy is false the pointer is kept, so Self still works
            // after Dispose.
            if(self != IntPtr.Zero && autoDestroy)
            {
                FirebaseApp_Destruct(self);
                self = IntPtr.Zero;
            }
        }
        
        /// <summary>
        /// Cleans up, then suppresses the finalizer, whose only work is printing the warning.
        /// </summary>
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
        /// Lets Dispose2 raise Disposing and call CloseHandle at most once, however many times
        /// Dispose is called.
        /// </summary>
        bool disposed = false;
        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposing">Pass false if the Dispose method is called by the destructor (explicit destructor), true otherwise.</param>
        protected virtual void Dispose2(bool disposing)
        {
            if(!disposed)
            {
                if(disposing)
                {
                    // Trigger event for derived classes (and any custom code)
                    if(Disposing!=null)
                        Disposing();
                }
                // Dispose2 is called from Dispose alone, since the finalizer never calls it; so in
                // this class the native object is destroyed only through Dispose.
                CloseHandle();
                disposed = true;
            }
        }
        
        /// <summary>
        /// Runs only for objects that were never disposed. It does not call Dispose2, so the native
        /// object is left alive.
        /// </summary>
        ~FirebaseApp()
        {
            Console.WriteLine("WARNING: Object of type FirebaseApp was not disposed");
        }
        
        /// <summary>
        /// Derived types may override this. The base version calls InitSelf with autoDestroy left
        /// at true, so Dispose will destroy the native wrapper.
        /// </summary>
        protected virtual void ConstructNative(IntPtr nativeFirebaseApp)
        {
            InitSelf(FirebaseApp_Construct(nativeFirebaseApp));
        }
        
        /// <summary>
        /// Returns the raw native pointer from initialization without wrapping it in a FirebaseApp.
        /// </summary>
        public static IntPtr InitializeApp(IntPtr options)
        {
            
            
            return FirebaseApp_InitializeApp(options);
        }
        
        /// <summary>
        /// The name is copied into a native UTF-8 buffer for the call and freed right after it, so
        /// the buffer is valid only during the native call.
        /// </summary>
        public static IntPtr InitializeApp(IntPtr options,  string name)
        {
            IntPtr _name = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            
            IntPtr _r = FirebaseApp_InitializeApp0(options,  _name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(_name);
            return _r;
        }
        
        /// <summary>
        /// A zero result means no app of that name exists natively; FirebaseAppManager relies on
        /// this both to detect apps and to return null. The name is marshaled and freed as in
        /// InitializeApp.
        /// </summary>
        public static IntPtr GetInstance(string name)
        {
            IntPtr _name = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            
            IntPtr _r = FirebaseApp_GetInstance( _name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(_name);
            return _r;
        }
        
        public static IntPtr GetNativeApps()
        {
            
            
            return FirebaseApp_GetNativeApps();
        }
        
        public void SetAutomaticResourceManagementEnabled([MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            
            FirebaseApp_SetAutomaticResourceManagementEnabled(((INativeReference)this).Self,   enabled);
        }
        
        /// <summary>
        /// Gives a raw native pointer, not a FirebaseOptions wrapper; passing it to the
        /// FirebaseOptions constructor would run it through the native constructor.
        /// </summary>
        public IntPtr Options
        {
            get
            {    
            
                return FirebaseApp_GetOptions(((INativeReference)this).Self);
            }
        }
        
        public IntPtr NativeInstance
        {
            get
            {    
            
                return FirebaseApp_GetNativeInstance(((INativeReference)this).Self);
            }
        }
        
        public string Name
        {
            get
            {    
            

                // Self is resolved first, so a disposed object throws before any native call is
                // made.
                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // The native name is converted to a managed string; this getter does not free the
            // pointer the native call returned.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseApp_GetName( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public IntPtr ApplicationContext
        {
            get
            {    
            
                return FirebaseApp_GetApplicationContext(((INativeReference)this).Self);
            }
        }
        
        /// <summary>
        /// Both accessors marshal the bool as one byte (U1) to match the native signatures.
        /// </summary>
        public bool DataCollectionDefaultEnabled
        {
            get
            {    
            
                return FirebaseApp_GetDataCollectionDefaultEnabled(((INativeReference)this).Self);
            }
            set
            {
            
                FirebaseApp_SetDataCollectionDefaultEnabled(((INativeReference)this).Self,  value);
            }
        }
    }
}
