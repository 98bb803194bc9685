/*
 * Encodes managed strings as zero-terminated UTF-8 buffers in COM task memory for native calls.
 * GetInstance hands out one shared marshaler whatever cookie is passed. Every buffer from
 * MarshalManagedToNative must be released through CleanUpNativeData.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixtarex.Engine
{
    [ComVisible(true)]
    public partial class UTF8StringMarshaler : ICustomMarshaler
    {
        private static ICustomMarshaler marshalerInstance = new UTF8StringMarshaler();
        public static ICustomMarshaler GetInstance(string optionalCookie)
        {
            return marshalerInstance;
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeCoTaskMem(pNativeData);
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            // Anything that is not a string, null included, yields a zero pointer.
            if (!(ManagedObj is string))
                return IntPtr.Zero;

            return EncodeToUtf8(ManagedObj as string);
        }

        private IntPtr EncodeToUtf8(string toEncode)
        {
            var encoded = Encoding.UTF8.GetBytes(toEncode);
            // One extra byte holds the terminating zero; "é" encodes to 2 bytes, so 3 are
            // allocated.
            var nativeData = Marshal.AllocCoTaskMem(encoded.Length + 1);
            Marshal.Copy(encoded, 0, nativeData, encoded.Length);
            Marshal.WriteByte(nativeData + encoded.Length, (byte)'\0');
            return nativeData;
        }
    }
}
