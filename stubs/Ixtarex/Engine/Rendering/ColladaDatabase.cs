// Stand-in for the Ixtarex engine's ColladaDatabase and IrrFactory (headless: no scene files are read; native engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public class ColladaDatabase
    {
        public string FileName { get; private set; }

        public static ColladaDatabase FromFile(string fileName, object options) => new ColladaDatabase { FileName = fileName };

        public int GetAnimationClipCount() => 0;
        public string GetAnimationClip(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        public static IntPtr ConstructAnimator(string fileName) => IntPtr.Zero;
        public static IntPtr ConstructAnimatorPackacge(string fileName) => IntPtr.Zero;
        public static IntPtr ConstructScene(string fileName, World world, object options) => IntPtr.Zero;
        public static void ReleaseScene(IntPtr scene) { }
        public static IEnumerable<ColladaDatabaseNode> GetNodeChildren(IntPtr node) => Enumerable.Empty<ColladaDatabaseNode>();
    }

    public static class IrrFactory
    {
        public static bool SkipColladaRootNodeChildren { get; set; } = true;
    }
}
