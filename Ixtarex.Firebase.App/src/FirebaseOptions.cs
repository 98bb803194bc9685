/*
 * Wraps a native Firebase options object behind the private self pointer and exposes its fields as
 * read-only managed strings. FromFilePath and FromGoogleAppID return raw native pointers, not
 * wrappers. The constructor passes such a pointer, or zero, to the native constructor and keeps
 * what comes back. DefaultOptions builds a new wrapper around the native defaults on every read.
 * Disposal works as in FirebaseApp: the Disposing event, native destruction when autoDestroy is
 * set, and a finalizer that only warns.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.App
{
    public class FirebaseOptions : IDisposable, INativeReference
    {
        #region Native
        #pragma warning disable 626
        [TemplateIgnore(true)]
        private IntPtr self;
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern void FirebaseOptions_Destruct(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_Construct(IntPtr nativeFirebaseOptions);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetDefaultOptions_private();
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_FromFilePath(IntPtr filePath);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_FromGoogleAppID(IntPtr googleAppID,IntPtr gcmSenderID);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetApiKey(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetDatabaseURL(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetGcmSenderID(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetGoogleAppID(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetProjectID(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetStorageBucket(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetAndroidClientID(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetAppGroupID(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetBundleID(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetClientID(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetDeepLinkURLScheme(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetTrackingID(IntPtr self);
        [DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseOptions_GetNativeInstance(IntPtr self);
        #pragma warning restore 626
        /// <summary>
        /// Throws ObjectDisposedException once self is zero. Every property read goes through here,
        /// so reading any option after Dispose throws.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self{ get{ if(self==IntPtr.Zero) throw new ObjectDisposedException("Object "+GetType().Name+" is disposed."); return self;} }
        
        #endregion
        
        /// <summary>
        /// Nothing is cached: two reads return two distinct wrappers, and each one needs its own
        /// Dispose.
        /// </summary>
        public static FirebaseOptions DefaultOptions
        {
        	get
        	{
        		return new FirebaseOptions(DefaultOptions_private);
        	}
        }
        
        /// <summary>
        /// The default zero pointer is also passed to the native constructor. If that constructor
        /// returns zero, every property read on the new object throws ObjectDisposedException.
        /// </summary>
        public FirebaseOptions(IntPtr nativeOptions = default(IntPtr) )
        {
            ConstructNative(nativeOptions);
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
            // Zeroing self lets the destroy step run only once and makes later property reads
            // throw. With autoDestroy false the pointer outlives Dispose.
            if(self != IntPtr.Zero && autoDestroy)
            {
                FirebaseOptions_Destruct(self);
                self = IntPtr.Zero;
            }
        }
        
        /// <summary>
        /// Suppresses the finalizer after cleanup, since the finalizer would only print the
        /// warning.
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
        /// Set by the first Dispose2, so later calls skip both the Disposing event and CloseHandle.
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
                CloseHandle();
                disposed = true;
            }
        }
        
        /// <summary>
        /// Reached only when Dispose was never called. It logs a warning and leaves the native
        /// object alive.
        /// </summary>
        ~FirebaseOptions()
        {
            Console.WriteLine("WARNING: Object of type FirebaseOptions was not disposed");
        }
        
        /// <summary>
        /// The given pointer goes through the native constructor and is not stored as is.
        /// autoDestroy stays true, so Dispose destroys the result.
        /// </summary>
        protected virtual void ConstructNative(IntPtr nativeFirebaseOptions)
        {
            InitSelf(FirebaseOptions_Construct(nativeFirebaseOptions));
        }
        
        /// <summary>
        /// The path is copied into a native UTF-8 buffer for the call and freed immediately
        /// afterwards. The raw result can be wrapped by passing it to the constructor.
        /// </summary>
        public static IntPtr FromFilePath(string filePath)
        {
            IntPtr _filePath = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(filePath);
            
            IntPtr _r = FirebaseOptions_FromFilePath(_filePath );
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(_filePath);
            return _r;
        }
        
        /// <summary>
        /// Marshals both strings, makes one native call, then frees both buffers. As with
        /// FromFilePath, the raw result can be handed to the constructor to get a wrapper.
        /// </summary>
        public static IntPtr FromGoogleAppID(string googleAppID,string gcmSenderID)
        {
            IntPtr _googleAppID = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(googleAppID);
            IntPtr _gcmSenderID = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(gcmSenderID);
            
            IntPtr _r = FirebaseOptions_FromGoogleAppID( _googleAppID, _gcmSenderID );
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(_googleAppID);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(_gcmSenderID);
            return _r;
        }
        
        /// <summary>
        /// Gives the unwrapped native pointer that DefaultOptions wraps; only derived types can
        /// read it directly.
        /// </summary>
        protected static IntPtr DefaultOptions_private
        {
            get{ return FirebaseOptions_GetDefaultOptions_private();}
        }
        
        public string ApiKey
        {
            get
            {    
            

                // Self is resolved before anything else, so a disposed object throws before any
                // marshaling or native call.
                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // MarshalNativeToManaged returns object, hence the cast. This getter does not free the
            // native string the call returned. The same steps are used by every string property
            // below.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetApiKey( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string DatabaseURL
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the database URL field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetDatabaseURL( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string GcmSenderID
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the sender ID field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetGcmSenderID( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string GoogleAppID
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the app ID field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetGoogleAppID( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string ProjectID
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the project ID field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetProjectID( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string StorageBucket
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the storage bucket field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetStorageBucket( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string AndroidClientID
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the Android client ID field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetAndroidClientID( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string AppGroupID
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the app group ID field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetAppGroupID( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string BundleID
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the bundle ID field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetBundleID( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string ClientID
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the client ID field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetClientID( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string DeepLinkURLScheme
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the deep link scheme field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetDeepLinkURLScheme( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        public string TrackingID
        {
            get
            {    
            

                IntPtr _tmp = ((INativeReference)this).Self;
            string _r = null;
            IntPtr _retval_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative( _r);
            // Same conversion as ApiKey, applied to the tracking ID field.
            _r = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( FirebaseOptions_GetTrackingID( _tmp));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( _retval_);
            return _r;
                }
        }
        
        /// <summary>
        /// Returns the pointer held by the native wrapper, not self. FirebaseApp's constructor
        /// reads it to initialize an app, so passing options that were already disposed makes that
        /// constructor throw.
        /// </summary>
        public IntPtr NativeInstance
        {
            get
            {    
            
                return FirebaseOptions_GetNativeInstance(((INativeReference)this).Self);
            }
        }
    }
}
