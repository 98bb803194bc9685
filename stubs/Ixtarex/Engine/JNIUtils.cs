// Stand-in for the Ixtarex engine's Android JNI helpers (native engine library absent; unused off Android).
using System;

namespace Ixtarex.Engine
{
	public static class JNIUtils
	{
		public static bool AttachEnv(IntPtr env) => false;

		public static void DetachEnv() { }

		public static IntPtr GetClass(string className) => IntPtr.Zero;
	}
}
