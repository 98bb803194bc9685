/*
 * Copies one native pending-link record into managed fields, then asks FirebaseDynamicLinksManager
 * to delete the native record. The fields are read at consecutive offsets in this order: link
 * pointer, 64-bit timestamp, version pointer, 32-bit match type and message pointer. Each string
 * is a NUL-terminated UTF-8 buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class PendingDynamicLinkData
    {
        // UTF8
        private Encoding encoding = new UTF8Encoding(false, false);

        /// <summary>
        /// Scans for the terminating zero byte to get the length, then decodes that many bytes,
        /// with invalid sequences replaced rather than thrown; for the bytes 68 69 0 the length is
        /// 2. A zero pointer gives null.
        /// </summary>
        private string StringFromNativeUtf8(IntPtr nativePtr)
        {
            if (nativePtr == IntPtr.Zero)
                return null;
            var len = 0;
            while (Marshal.ReadByte(nativePtr, len) != 0) ++len;
            var buffer = new byte[len];
            Marshal.Copy(nativePtr, buffer, 0, buffer.Length);
            return encoding.GetString(buffer);
        }

        public string link;

        public UInt64 clickTimestamp;

        public string minimumAppVersion;

        public LinkMatchType matchType;

        public string exceptionMessage;

        /// <summary>
        /// A zero pointer leaves every field at its default and deletes nothing.
        /// </summary>
        public PendingDynamicLinkData(IntPtr nativePendingDynamicLinkData)
        {
            if (nativePendingDynamicLinkData != IntPtr.Zero)
            {
                IntPtr fieldAddress;

                // In a 64-bit process the offsets are 0, 8, 16, 24 and 28; in a 32-bit process
                // they are 0, 4, 12, 16 and 20.
                fieldAddress = nativePendingDynamicLinkData + 0;
                link = StringFromNativeUtf8(Marshal.ReadIntPtr(fieldAddress));

                fieldAddress = fieldAddress + Marshal.SizeOf(typeof(System.IntPtr));
                clickTimestamp = (UInt64)Marshal.ReadInt64(fieldAddress);

                fieldAddress = fieldAddress + Marshal.SizeOf(typeof(System.Int64));
                minimumAppVersion = StringFromNativeUtf8(Marshal.ReadIntPtr(fieldAddress));

                fieldAddress = fieldAddress + Marshal.SizeOf(typeof(System.IntPtr));
                matchType = (LinkMatchType)Marshal.ReadInt32(fieldAddress);

                fieldAddress = fieldAddress + Marshal.SizeOf(typeof(System.Int32));
                // Every string is copied into managed memory before the native record is deleted
                // below.
                exceptionMessage = StringFromNativeUtf8(Marshal.ReadIntPtr(fieldAddress));


                //clean up native data
                FirebaseDynamicLinksManager.DeletePendingDynamicLink(nativePendingDynamicLinkData);

            }

        }
    }
}
