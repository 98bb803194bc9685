/*
 * Names the native library loaded by the wrapper's DllImport declarations.
 */
namespace Ixtarex.Firebase.Crashlytics
{
    internal static class NativeFirebaseCrashlytics
    {
        public const string DllName = "NativeFirebaseCrashlytics";
    }
}
