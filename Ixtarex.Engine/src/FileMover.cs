/*
 * Moves a file from one path to another through the native library. The static Move converts both
 * paths to native UTF-8 buffers, calls FileMover_Move, then frees the buffers. Instances
 * separately wrap a native object created by ConstructNative, where a zeroed handle counts as
 * disposed and only an owned handle is destructed. Move needs no instance, so it works without
 * constructing or disposing one.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ixtarex.Util.Aspects;
using Ixtarex.Collections;
using Ixtarex.Collections.Base;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Utils;

namespace Ixtarex.Engine
{
    public class FileMover : IDisposable, INativeReference
    {
        [TemplateIgnore(true)]
        private IntPtr self = IntPtr.Zero;
        private bool disposed = false;

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FileMover_Destruct(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr FileMover_Construct();
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FileMover_Move(IntPtr fromPath, IntPtr toPath);


        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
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
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// When InitSelf received autoDestroy false, the handle is left for the native side to free
        /// and self is not cleared.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                FileMover_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            this.Dispose2(true);
            System.GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)((System.Object)this)).Dispose();
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (Disposing != null)
                    {
                        Disposing();
                    }
                }
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Writes a console warning only; it does not call CloseHandle.
        /// </summary>
        ~FileMover()
        {
            System.Console.WriteLine("WARNING: Object of type FileMover was not disposed");
        }

        /// <summary>
        /// Creates the native object and takes ownership with autoDestroy true, so Dispose will
        /// destruct it. The finalizer stays registered until then. Being virtual, it lets a
        /// subclass change how the handle is obtained.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(FileMover_Construct(), true);
        }


        /// <summary>
        /// Both UTF-8 buffers are created before the native call and freed after it, so the native
        /// side may use them only while FileMover_Move runs.
        /// </summary>
        public static void Move(string fromPath, string toPath)
        {
            IntPtr fromPath_pinvoke = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fromPath); // in String
            IntPtr toPath_pinvoke = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(toPath); // in String
            FileMover_Move(fromPath_pinvoke, toPath_pinvoke);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fromPath_pinvoke);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(toPath_pinvoke);
        }

        private bool autoDestroy = true;

    }

}
