/*
 * Keeps the native library name as a compile-time constant, so it can be used inside attribute
 * arguments such as DllImport.
 */
namespace Ixtarex.Engine
{
    static class NativeBox2D
    {       
        public const string DllName = "NativeBox2D";
    }
}
