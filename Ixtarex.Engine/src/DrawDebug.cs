/*
 * Forwards requests to draw debug shapes (points, lines, axis-aligned boxes, circles, arrows and
 * four-point polygons) to the native "nativeengine" library. Each public static Draw method calls
 * a protected static wrapper. The wrapper takes the addresses of its by-value parameters and
 * passes those pointers, with a duration, to a Cdecl entry point. No managed state is shared
 * between these calls, and SwapAndClear is a separate native call that takes no arguments. An
 * instance can also hold a native handle, set through InitSelf and released through the Dispose
 * pattern by DrawDebug_Destruct.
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
    public class DrawDebug : IDisposable, INativeReference
    {
        [TemplateIgnore(true)]
        private IntPtr self = IntPtr.Zero;
        /// <summary>
        /// Guards Dispose2 so the Disposing event, the handle release and the flag update happen at
        /// most once.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Every entry point is imported with the Cdecl convention. Struct arguments are declared
        /// as IntPtr because the wrappers below pass the addresses of local copies rather than
        /// marshalling the structs by value.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_Destruct(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawPoint_private(IntPtr point, IntPtr color, double duration);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawLine_private(IntPtr line, IntPtr color, double duration);
        /// <summary>
        /// The three DrawLine overloads need distinct native names (no suffix, 0 and 1) because
        /// exported C functions cannot be overloaded by signature.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawLine_private0(IntPtr start, IntPtr end, IntPtr color, double duration);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawLine_private1(IntPtr start, IntPtr dir, float length, IntPtr color, double duration);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawAABB_private(IntPtr min, IntPtr max, IntPtr color, double duration);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawCircle_private(IntPtr center, float radius, IntPtr color, double duration);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawArrow_private(IntPtr position, IntPtr dir, IntPtr color, double duration);
        /// <summary>
        /// U1 marshals filled as a single byte instead of the four-byte Win32 BOOL that P/Invoke
        /// uses for bool by default.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawPoly_private(IntPtr a, IntPtr b, IntPtr c, IntPtr d, IntPtr color, [MarshalAs(UnmanagedType.U1)] bool filled, double duration);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_SwapAndClear();


        /// <summary>
        /// Throws whenever the handle is zero, which covers a handle never set by InitSelf and one
        /// cleared by CloseHandle. With autoDestroy false, CloseHandle leaves the pointer in place,
        /// so Self still returns it after Dispose.
        /// </summary>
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

        /// <summary>
        /// Raised by Dispose2 only on the explicit-dispose path (disposing true), before
        /// CloseHandle runs, so handlers can still read Self.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Stores the native pointer and whether this object owns it. Passing autoDestroy false
        /// leaves ownership with the native side: CloseHandle will not destruct the pointer, and
        /// finalization is suppressed, so no warning is printed for an undisposed wrapper.
        /// </summary>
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
        /// Destructs only when a handle is present and owned, then zeroes self so a second call
        /// cannot destruct the same pointer twice.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                DrawDebug_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Both Dispose entry points end here. Dispose2 releases the handle, then the finalizer is
        /// suppressed so the not-disposed warning is not printed.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose2(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Casts to IDisposable to reach the explicit implementation, so public and interface calls
        /// share one path.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)((System.Object)this)).Dispose();
        }

        /// <summary>
        /// The disposed flag makes repeated calls no-ops. In this class Dispose2 is only called
        /// with true, and an override that skips the base call leaves CloseHandle unrun.
        /// </summary>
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
        /// Writes a console warning only; it does not call Dispose2 or CloseHandle.
        /// </summary>
        ~DrawDebug()
        {
            System.Console.WriteLine("WARNING: Object of type DrawDebug was not disposed");
        }


        /// <summary>
        /// point and color are by-value parameters living in this method's frame, so taking their
        /// address needs no fixed statement. The pointers are valid only until this method returns,
        /// so the native call cannot keep them.
        /// </summary>
        protected static unsafe void DrawPoint_private(Vector3 point, Color color, double duration)
        {
            IntPtr point_pinvoke = new IntPtr(&point);
            IntPtr color_pinvoke = new IntPtr(&color);

            DrawDebug_DrawPoint_private(point_pinvoke, color_pinvoke, duration);
        }

        protected static unsafe void DrawLine_private(Line3 line, Color color, double duration)
        {
            IntPtr line_pinvoke = new IntPtr(&line);
            IntPtr color_pinvoke = new IntPtr(&color);

            DrawDebug_DrawLine_private(line_pinvoke, color_pinvoke, duration);
        }

        protected static unsafe void DrawLine_private(Vector3 start, Vector3 end, Color color, double duration)
        {
            IntPtr start_pinvoke = new IntPtr(&start);
            IntPtr end_pinvoke = new IntPtr(&end);
            IntPtr color_pinvoke = new IntPtr(&color);

            DrawDebug_DrawLine_private0(start_pinvoke, end_pinvoke, color_pinvoke, duration);
        }

        /// <summary>
        /// Direction and length are passed separately, and dir is forwarded exactly as given, with
        /// no normalization on the managed side.
        /// </summary>
        protected static unsafe void DrawLine_private(Vector3 start, Vector3 dir, float length, Color color, double duration)
        {
            IntPtr start_pinvoke = new IntPtr(&start);
            IntPtr dir_pinvoke = new IntPtr(&dir);
            IntPtr color_pinvoke = new IntPtr(&color);

            DrawDebug_DrawLine_private1(start_pinvoke, dir_pinvoke, length, color_pinvoke, duration);
        }

        /// <summary>
        /// min and max are forwarded unchecked, in that order.
        /// </summary>
        protected static unsafe void DrawAABB_private(Vector3 min, Vector3 max, Color color, double duration)
        {
            IntPtr min_pinvoke = new IntPtr(&min);
            IntPtr max_pinvoke = new IntPtr(&max);
            IntPtr color_pinvoke = new IntPtr(&color);

            DrawDebug_DrawAABB_private(min_pinvoke, max_pinvoke, color_pinvoke, duration);
        }

        protected static unsafe void DrawCircle_private(Vector3 center, float radius, Color color, double duration)
        {
            IntPtr center_pinvoke = new IntPtr(&center);
            IntPtr color_pinvoke = new IntPtr(&color);

            DrawDebug_DrawCircle_private(center_pinvoke, radius, color_pinvoke, duration);
        }

        protected static unsafe void DrawArrow_private(Vector3 position, Vector3 dir, Color color, double duration)
        {
            IntPtr position_pinvoke = new IntPtr(&position);
            IntPtr dir_pinvoke = new IntPtr(&dir);
            IntPtr color_pinvoke = new IntPtr(&color);

            DrawDebug_DrawArrow_private(position_pinvoke, dir_pinvoke, color_pinvoke, duration);
        }

        /// <summary>
        /// The four corners go to the native side in argument order a, b, c, d, and filled is
        /// forwarded as a one-byte bool.
        /// </summary>
        protected static unsafe void DrawPoly_private(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color, [MarshalAs(UnmanagedType.U1)] bool filled, double duration)
        {
            IntPtr a_pinvoke = new IntPtr(&a);
            IntPtr b_pinvoke = new IntPtr(&b);
            IntPtr c_pinvoke = new IntPtr(&c);
            IntPtr d_pinvoke = new IntPtr(&d);
            IntPtr color_pinvoke = new IntPtr(&color);

            DrawDebug_DrawPoly_private(a_pinvoke, b_pinvoke, c_pinvoke, d_pinvoke, color_pinvoke, filled, duration);
        }

        /// <summary>
        /// Touches no managed state; its whole effect lies in the native library.
        /// </summary>
        public static void SwapAndClear()
        {
            DrawDebug_SwapAndClear();
        }

        /// <summary>
        /// In every public Draw method, duration defaults to 0.0 and is forwarded unchanged. These
        /// methods only delegate to the protected wrappers, which subclasses can also call
        /// directly.
        /// </summary>
        public static void DrawPoint(Vector3 point, Color color, double duration = 0.0)
        {
            DrawPoint_private(point, color, duration);
        }

        public static void DrawLine(Line3 line, Color color, double duration = 0.0)
        {
            DrawLine_private(line, color, duration);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, double duration = 0.0)
        {
            DrawLine_private(start, end, color, duration);
        }

        public static void DrawLine(Vector3 start, Vector3 dir, float length, Color color, double duration = 0.0)
        {
            DrawLine_private(start, dir, length, color, duration);
        }

        public static void DrawAABB(Vector3 min, Vector3 max, Color color, double duration = 0.0)
        {
            DrawAABB_private(min, max, color, duration);
        }

        public static void DrawCircle(Vector3 center, float radius, Color color, double duration = 0.0)
        {
            DrawCircle_private(center, radius, color, duration);
        }

        public static void DrawArrow(Vector3 position, Vector3 dir, Color color, double duration = 0.0)
        {
            DrawArrow_private(position, dir, color, duration);
        }

        public static void DrawPoly(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color, bool filled, double duration = 0.0)
        {
            DrawPoly_private(a, b, c, d, color, filled, duration);
        }

        /// <summary>
        /// Defaults to true, so an object counts as owning its handle until InitSelf says
        /// otherwise.
        /// </summary>
        private bool autoDestroy = true;

    }

}
