/*
 * Exposes the native library name as one compile-time constant string.
 */
using System;

namespace Ixtarex.CaptainPlanet {
	internal static class NativeCaptainPlanet {
		public const String DllName = "NativeCaptainPlanet";
	}
}
