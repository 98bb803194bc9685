/*
 * Delegate that takes a string and returns an IntPtr, the callback shape for native string
 * creation.
 */
using System;

namespace Ixtarex.Sequences
{
    public delegate IntPtr CreateNativeStringCallback(string str);
}
