/*
 * Holds typed link parameters, applies them, and writes them to a native builder handle.
 */
using System;

namespace Ixtarex.Firebase.DynamicLinks
{
    public interface IDynamicLinkParametersBuilder<T> where T : IDynamicLinkParameters
    {
        T Parameters { get; }

        void applyParameters();

        void BuildNative(IntPtr nativeDynamicLinkBuilder);
    }
}
