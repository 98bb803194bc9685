/*
 * Wraps native engine objects and library functions in managed classes. Each class keeps its
 * native pointer in a private field set by InitSelf and exposes it through INativeReference.Self,
 * which throws once the pointer is zero. The native destruct entry runs only when the object was
 * registered with autoDestroy. Dispose raises Disposing, then releases the handle at most once;
 * the finalizer only prints a warning. String arguments are copied into temporary UTF-8 buffers by
 * UTF8StringMarshaler, passed to the native call and freed as soon as it returns, so native code
 * cannot keep those pointers afterwards.
 */
namespace Ixtarex.Engine
{
    // ——————————————— MoreMarshal ———————————————
    public class MoreMarshal : System.IDisposable, INativeReference
    {
        /// <summary>
        /// When false, the native object is not owned: CloseHandle leaves it alive and InitSelf
        /// turns off the finalizer warning.
        /// </summary>
        private bool autoDestroy = true;
        /// <summary>
        /// Zero means never set or already destroyed. With autoDestroy false the pointer is never
        /// cleared, so Self keeps returning it even after Dispose.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        private System.IntPtr self;
        
        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self { get {
            if (self == System.IntPtr.Zero) {
                throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
            }
            return self;
        } }
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "MoreMarshal_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void MoreMarshal_Destruct(System.IntPtr self);
        /// <summary>
        /// Raised only from an explicit Dispose and before CloseHandle, so handlers can still reach
        /// the native object through Self.
        /// </summary>
        protected event System.Action Disposing;
        
        /// <summary>
        /// A derived class calls this once it has the native pointer. With autoDestroy false
        /// finalization is suppressed because this wrapper will never destroy the object.
        /// </summary>
        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true) {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy) {
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroys only an owned, non-zero handle, then zeroes it so later Self reads throw and a
        /// repeated call does nothing.
        /// </summary>
        private void CloseHandle() {
            if (self != System.IntPtr.Zero && autoDestroy) {
                MoreMarshal_Destruct(self);
                self = System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// Suppressing finalization after disposal keeps the not-disposed warning from printing for
        /// this object.
        /// </summary>
        void System.IDisposable.Dispose() {
            Dispose2(true);
            System.GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Routes through the explicit interface method so both ways of disposing share one path.
        /// </summary>
        public void Dispose() {
            (this as System.IDisposable).Dispose();
        }
        
        private bool disposed = false;
        /// <summary>
        /// The disposed flag limits this to one run. In this class disposing is true only when
        /// reached from Dispose, and no path here passes false.
        /// </summary>
        protected virtual void Dispose2(bool disposing) {
            if(!disposed) {
                if(disposing) {
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Frees nothing and leaves the native object alive; it only reports an object that was
        /// collected without Dispose.
        /// </summary>
        ~MoreMarshal()
        {
            System.Console.WriteLine("WARNING: Object of type MoreMarshal was not disposed");
        }
        
        /// <summary>
        /// Forwards to the int overload after an unchecked cast of the size.
        /// </summary>
        public static string ToUtf8(System.IntPtr ptr, uint size) {
            return ToUtf8(ptr, (int)size);
        }
        
        /// <summary>
        /// Copies exactly size bytes and decodes them as UTF-8 without looking for a terminating
        /// zero. Size 3 over bytes 61 62 00 yields "ab" followed by a NUL character, and size 0
        /// yields an empty string.
        /// </summary>
        public static string ToUtf8(System.IntPtr ptr, int size) {
            var buffer = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, size);
            return System.Text.Encoding.UTF8.GetString(buffer);
        }
        
        // ———————————————— Utility functions ————————————————
        // Generate a native string.
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "MoreMarshal_CreateNativeString", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern System.IntPtr MoreMarshal_CreateNativeString(System.IntPtr data);
        /// <summary>
        /// The temporary UTF-8 copy is freed right after the native call, so the native side must
        /// copy the bytes it needs. Null data passes a zero pointer, and freeing zero does nothing.
        /// DestroyNativeString is the matching release call.
        /// </summary>
        public static System.IntPtr CreateNativeString(string data) {
            var ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(data);
            var nativeString = MoreMarshal_CreateNativeString(ptr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
            return nativeString;
        }
        
        // Destroy a native string.
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "MoreMarshal_DestroyNativeString", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void MoreMarshal_DestroyNativeString(System.IntPtr nativeString);
        public static void DestroyNativeString(System.IntPtr nativeString) {
            MoreMarshal_DestroyNativeString(nativeString);
        }

        // Converts a native string to System.String.
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "MoreMarshal_NativeStringToString", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern System.IntPtr MoreMarshal_NativeStringToString(System.IntPtr nativeString);
        /// <summary>
        /// The pointer returned by the native call is converted by the marshaler's
        /// MarshalNativeToManaged and is not released here.
        /// </summary>
        public static string NativeStringToString(System.IntPtr nativeString) {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(MoreMarshal_NativeStringToString(nativeString));
        }
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "MoreMarshal_GetNativeStringByteCount", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int MoreMarshal_GetNativeStringByteCount(System.IntPtr nativeString);
        /// <summary>
        /// Returns the count the native library reports, with no managed-side conversion.
        /// </summary>
        public static int GetNativeStringByteCount(System.IntPtr nativeString) {
            return MoreMarshal_GetNativeStringByteCount(nativeString);
        }
    }// ——————————————— ColladaFactory ———————————————
    /// <summary>
    /// Uses the same ownership and disposal pattern as MoreMarshal, but its constructor creates its
    /// own native object. Most members are static and call the library without any instance
    /// pointer, so they do not depend on this object being alive.
    /// </summary>
    public class ColladaFactory : System.IDisposable, INativeReference
    {
        private bool autoDestroy = true;
        [Ixtarex.Templates.TemplateIgnore(true)]
        private System.IntPtr self;
        
        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self { get {
            if (self == System.IntPtr.Zero) {
                throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
            }
            return self;
        } }
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ColladaFactory_Destruct(System.IntPtr self);
        protected event System.Action Disposing;
        
        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true) {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy) {
                System.GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle() {
            if (self != System.IntPtr.Zero && autoDestroy) {
                ColladaFactory_Destruct(self);
                self = System.IntPtr.Zero;
            }
        }

        void System.IDisposable.Dispose() {
            Dispose2(true);
            System.GC.SuppressFinalize(this);
        }
        
        public void Dispose() {
            (this as System.IDisposable).Dispose();
        }
        
        private bool disposed = false;
        protected virtual void Dispose2(bool disposing) {
            if(!disposed) {
                if(disposing) {
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }

        ~ColladaFactory()
        {
            System.Console.WriteLine("WARNING: Object of type ColladaFactory was not disposed");
        }
        
        /// <summary>
        /// Always owns its native object: ConstructNative relies on InitSelf's default autoDestroy
        /// of true, so Dispose destroys it.
        /// </summary>
        public ColladaFactory()
        {
            ConstructNative();
        }
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_Construct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern System.IntPtr ColladaFactory_Construct();

        /// <summary>
        /// Virtual so a derived class can create a different native object. It runs from the base
        /// constructor, before any derived constructor body, so an override cannot depend on
        /// derived fields set there.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(ColladaFactory_Construct());
        }

        /// <summary>
        /// Each get and set goes straight to the native instance through Self, so both throw
        /// ObjectDisposedException after Dispose, and no value is cached in managed code.
        /// </summary>
        public bool CreateCustomRootSceneNode {
            get {
                return ColladaFactory_GetCreateCustomRootSceneNode(((INativeReference)(this)).Self);
            }
            set {
                ColladaFactory_SetCreateCustomRootSceneNode(((INativeReference)(this)).Self, value);
            }
        }// Shader Defines
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_GetShaderDefinesCount", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int ColladaFactory_GetShaderDefinesCount();
        
        /// <summary>
        /// Static: the count comes from library-wide state, not from any factory instance.
        /// </summary>
        public static int GetShaderDefinesCount()  {
            return ColladaFactory_GetShaderDefinesCount();
        }
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_GetShaderDefine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern System.IntPtr ColladaFactory_GetShaderDefine(int i);
        
        /// <summary>
        /// The returned pointer is converted by MarshalNativeToManaged and not freed here; the
        /// index is passed to native code unchecked.
        /// </summary>
        public static string GetShaderDefine(int i)  {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ColladaFactory_GetShaderDefine(i));
        }
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_AddShaderDefine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ColladaFactory_AddShaderDefine(System.IntPtr define);
        
        /// <summary>
        /// The define exists as a native buffer only during the call; a null define is passed as a
        /// zero pointer.
        /// </summary>
        public static void AddShaderDefine(string define)  {
            var ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(define);
            ColladaFactory_AddShaderDefine(ptr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
        }
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_AddShaderDefine0", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ColladaFactory_AddShaderDefine0(System.IntPtr shader, System.IntPtr define);
        
        /// <summary>
        /// Each argument gets its own temporary buffer, and both are freed only after the native
        /// call returns.
        /// </summary>
        public static void AddShaderDefine(string shader, string define)  {
            var ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(shader);
            var ptr0 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(define);
            ColladaFactory_AddShaderDefine0(ptr, ptr0);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr0);
        }
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_RemoveShaderDefine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ColladaFactory_RemoveShaderDefine(System.IntPtr define);
        
        /// <summary>
        /// Uses the same temporary-buffer pattern as AddShaderDefine.
        /// </summary>
        public static void RemoveShaderDefine(string define)  {
            var ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(define);
            ColladaFactory_RemoveShaderDefine(ptr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
        }
        
        /// <summary>
        /// U1 reads the native result as one byte, zero meaning false and any other value true,
        /// instead of the default four-byte BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_FindShaderDefine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool ColladaFactory_FindShaderDefine(System.IntPtr define);
        
        /// <summary>
        /// The result is captured first so the buffer can be freed before returning.
        /// </summary>
        public static bool FindShaderDefine(string define)  {
            var ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(define);
            var rtn = ColladaFactory_FindShaderDefine(ptr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
            return rtn;
        }// Batching controls
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_AddBatchedMesh", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ColladaFactory_AddBatchedMesh(System.IntPtr path);
        
        /// <summary>
        /// The path buffer is freed right after the call, so native code must copy the path if it
        /// keeps it.
        /// </summary>
        public static void AddBatchedMesh(string path)  {
            var ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
            ColladaFactory_AddBatchedMesh(ptr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
        }
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_ClearBatchedColladaDb", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ColladaFactory_ClearBatchedColladaDb();
        
        public static void ClearBatchedColladaDb()  {
            ColladaFactory_ClearBatchedColladaDb();
        }
        
        /// <summary>
        /// One-byte bool return, as for FindShaderDefine.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_GetNeedVertexColor1Stream", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool ColladaFactory_GetNeedVertexColor1Stream();
        
      
        public static bool GetNeedVertexColor1Stream()  {
            return ColladaFactory_GetNeedVertexColor1Stream();
        }
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_SetNeedVertexColor1Stream", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ColladaFactory_SetNeedVertexColor1Stream([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool value);
        
        /// <summary>
        /// The extern's U1 attribute sends the flag as a single byte.
        /// </summary>
        public static void SetNeedVertexColor1Stream([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool value)  {
            ColladaFactory_SetNeedVertexColor1Stream(value);
        }          // Hardware transform feedback
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_GetCustomHardwareTransformFeedbackeffect", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern System.IntPtr ColladaFactory_GetCustomHardwareTransformFeedbackeffect();
        
        /// <summary>
        /// The returned pointer is decoded by MarshalNativeToManaged and is not released here.
        /// </summary>
        public static string GetCustomHardwareTransformFeedbackeffect()  {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ColladaFactory_GetCustomHardwareTransformFeedbackeffect());
        }
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_SetCustomHardwareTransformFeedbackeffect", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ColladaFactory_SetCustomHardwareTransformFeedbackeffect(System.IntPtr effectFilename);
        
        /// <summary>
        /// The filename buffer is freed right after the call, so native code must copy it.
        /// </summary>
        public static void SetCustomHardwareTransformFeedbackeffect(string effectFilename)  {
            var ptr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(effectFilename);
            ColladaFactory_SetCustomHardwareTransformFeedbackeffect(ptr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
        }       
        
        /// <summary>
        /// The instance accessors take the pointer from Self, unlike the static shader, batching
        /// and feedback calls.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_GetCreateCustomRootSceneNode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool ColladaFactory_GetCreateCustomRootSceneNode(System.IntPtr self);
        
        [System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "ColladaFactory_SetCreateCustomRootSceneNode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ColladaFactory_SetCreateCustomRootSceneNode(System.IntPtr self, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool value);
    }
}
