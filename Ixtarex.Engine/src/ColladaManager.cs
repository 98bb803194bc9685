/*
 * Wraps a native manager of databases keyed by file name from the nativeengine library as an
 * engine system. The constructor creates the native object through ConstructNative. OnCreate
 * subscribes to the application's DataChanged event so that the database for a changed file path
 * is released, and OnDestroy removes that subscription. Lookup, release and cache calls each read
 * the handle through the Self getter, marshal any file name into a UTF-8 buffer, call the matching
 * native entry point and free the buffer. After Dispose destroys the handle, every one of these
 * calls throws ObjectDisposedException.
 */
using System;

using System.Runtime.InteropServices;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [DependsOn(typeof(PerformanceOptionSystem))]
    [DependsOn(typeof(GraphicsSystem))]
    [DependsOf(typeof(TemplateSystem))]
    public class ColladaManager : ISystem, IDisposable, INativeReference
    {
        /// <summary>
        /// Native handle, where IntPtr.Zero means destroyed; every public method reads it through
        /// Self.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        /// <summary>
        /// When false, CloseHandle leaves the native object alive and the finalizer is suppressed.
        /// </summary>
        private bool autoDestroy = true;

        [DllImport("nativeengine", EntryPoint = "ColladaManager_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ColladaManager_Destruct(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "ColladaManager_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaManager_Construct();

        [DllImport("nativeengine", EntryPoint = "ColladaManager_GetDatabase", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaManager_GetDatabase(IntPtr self, IntPtr fileName, IntPtr factory);

        [DllImport("nativeengine", EntryPoint = "ColladaManager_GetDatabase0", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaManager_GetDatabase0(IntPtr self, IntPtr fileName);

        [DllImport("nativeengine", EntryPoint = "ColladaManager_ReleaseDatabase", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ColladaManager_ReleaseDatabase(IntPtr self, IntPtr fileName);

        [DllImport("nativeengine", EntryPoint = "ColladaManager_ReleaseDatabase0", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ColladaManager_ReleaseDatabase0(IntPtr self, IntPtr fileName, [MarshalAs(UnmanagedType.U1)] bool forceRemoveFromCache);

        [DllImport("nativeengine", EntryPoint = "ColladaManager_ReleaseAllDatabases", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ColladaManager_ReleaseAllDatabases(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "ColladaManager_ReleaseAllDatabases0", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ColladaManager_ReleaseAllDatabases0(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool clearAllDatabase);

        [DllImport("nativeengine", EntryPoint = "ColladaManager_KeepInCache", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ColladaManager_KeepInCache(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool keep);

        [DllImport("nativeengine", EntryPoint = "ColladaManager_IsCacheActivated", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool ColladaManager_IsCacheActivated(IntPtr self);

        /// <summary>
        /// ConstructNative is virtual, so a subclass override runs from here before the subclass's
        /// own constructor body.
        /// </summary>
        [Preserve]
        public ColladaManager()
        {
            ConstructNative();
        }

        void ISystem.OnCreate()
        {
            // This handler keeps the system reachable from GameApplication.Instance until
            // OnDestroy removes it, so the two calls must be paired.
            GameApplication.Instance.DataChanged += FileSystem_DataChanged;
        }

        void ISystem.OnDestroy()
        {
            GameApplication.Instance.DataChanged -= FileSystem_DataChanged;
        }

        /// <summary>
        /// No per-frame work is done, because everything is driven by direct calls and the
        /// DataChanged event.
        /// </summary>
        void ISystem.OnUpdate(double dt)
        {
            
        }

        private void FileSystem_DataChanged(object sender, Ixtarex.Engine.GameApplication.DataChangedEventArgs e)
        {
            // Uses the one-argument release, not the overload that takes forceRemoveFromCache.
            ReleaseDatabase(e.FilePath);
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // Once Dispose has zeroed the handle, any call that needs it fails here instead of
                // passing a zero pointer to native code.
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        protected event Action Disposing;

        /// <summary>
        /// Takes ownership of a native pointer; with autoDestroy false, this object never destroys
        /// it and the finalizer is suppressed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The handle is zeroed right after the destructor call, so the native object is destroyed
        /// at most once.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                ColladaManager_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            // Suppressing finalization keeps the not-disposed warning from printing after a proper
            // Dispose.
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Disposing subscribers run while the handle is still valid, and the handle is closed
        /// afterwards.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
                Disposing?.Invoke();

            CloseHandle();
            disposed = true;
        }

        ~ColladaManager()
        {
            // The finalizer only warns; it never destroys the native object.
            Console.WriteLine("WARNING: Object of type ColladaManager was not disposed");
        }

        protected virtual void ConstructNative()
        {
            // Creates the native object with autoDestroy true, so Dispose destroys it.
            InitSelf(ColladaManager_Construct(), true);
        }

        /// <summary>
        /// Self is read before marshalling, so a disposed manager throws before any buffer is
        /// allocated; the native database pointer is returned as is.
        /// </summary>
        public IntPtr GetDatabase(string fileName, IntPtr factory)
        {
            IntPtr nativeSelf = ((INativeReference)this).Self;
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeFileName = marshaler.MarshalManagedToNative(fileName);
            IntPtr result = ColladaManager_GetDatabase(nativeSelf, nativeFileName, factory);
            marshaler.CleanUpNativeData(nativeFileName);
            return result;
        }

        /// <summary>
        /// Same as the overload above, but without a factory pointer.
        /// </summary>
        public IntPtr GetDatabase(string fileName)
        {
            IntPtr nativeSelf = ((INativeReference)this).Self;
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeFileName = marshaler.MarshalManagedToNative(fileName);
            IntPtr result = ColladaManager_GetDatabase0(nativeSelf, nativeFileName);
            marshaler.CleanUpNativeData(nativeFileName);
            return result;
        }

        public void ReleaseDatabase(string fileName)
        {
            IntPtr nativeSelf = ((INativeReference)this).Self;
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeFileName = marshaler.MarshalManagedToNative(fileName);
            ColladaManager_ReleaseDatabase(nativeSelf, nativeFileName);
            marshaler.CleanUpNativeData(nativeFileName);
        }

        /// <summary>
        /// forceRemoveFromCache is passed straight to the native release.
        /// </summary>
        public void ReleaseDatabase(string fileName, bool forceRemoveFromCache)
        {
            IntPtr nativeSelf = ((INativeReference)this).Self;
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeFileName = marshaler.MarshalManagedToNative(fileName);
            ColladaManager_ReleaseDatabase0(nativeSelf, nativeFileName, forceRemoveFromCache);
            marshaler.CleanUpNativeData(nativeFileName);
        }

        public void ReleaseAllDatabases()
        {
            ColladaManager_ReleaseAllDatabases(((INativeReference)this).Self);
        }

        public void ReleaseAllDatabases(bool clearAllDatabase)
        {
            // clearAllDatabase is passed to the native call unchanged.
            ColladaManager_ReleaseAllDatabases0(((INativeReference)this).Self, clearAllDatabase);
        }

        public void KeepInCache(bool keep)
        {
            // The flag goes only to the native manager, and no managed field records it.
            ColladaManager_KeepInCache(((INativeReference)this).Self, keep);
        }

        public bool IsCacheActivated()
        {
            return ColladaManager_IsCacheActivated(((INativeReference)this).Self);
        }
    }
}
