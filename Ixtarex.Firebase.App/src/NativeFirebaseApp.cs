/*
 * Native library name that all DllImport declarations here use.
 */
namespace Ixtarex.Firebase.App {
	internal static class NativeFirebaseApp {
		public const string DllName = "NativeFirebaseApp";
	}
}
