// Stand-in for the native graphics library's glitch.collada bindings (headless: no animation data; native library absent).
using System;
using System.Collections.Generic;
using Ixtarex.Engine;

namespace glitch.collada
{
    /// <summary>
    /// AnimationSet and AnimationDictionary record what is added; Compile does nothing and every
    /// animator or dictionary handle is IntPtr.Zero.
    /// </summary>
    public class SChannel
    {
        public enum Type
        {
            Translation,
            Rotation,
            Scale,
            Visibility,
            Material,
            Morph,
        }
    }

    public interface IBakeable
    {
    }

    public class AnimationSet
    {
        readonly List<ColladaDatabase> libraries = new List<ColladaDatabase>();

        public void AddAnimationLibrary(ColladaDatabase database) => libraries.Add(database);
        public void Compile() { }
        public IntPtr CreateAnimator() => IntPtr.Zero;
    }

    public class AnimationDictionary
    {
        readonly List<(string Clip, int Library, int Index)> clips = new List<(string, int, int)>();

        public AnimationDictionary(AnimationSet set) { Set = set; }

        public AnimationSet Set { get; }
        public IntPtr Handle => IntPtr.Zero;
        public void AddClip(string clip, int library, int index) => clips.Add((clip, library, index));
    }
}
