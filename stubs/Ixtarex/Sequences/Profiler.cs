// Stand-in for the Ixtarex engine's sequence profiler hooks (engine library absent).
using System;

namespace Ixtarex.Sequences
{
    public static class Profiler
    {
        public static CreateNativeStringCallback CreateNativeStringCallback { get; set; }
        public static Action<string> PushEventManagedStringCallback { get; set; }
        public static Action<IntPtr> PushEventNativeStringCallback { get; set; }
        public static Action PopEventCallback { get; set; }
    }
}
