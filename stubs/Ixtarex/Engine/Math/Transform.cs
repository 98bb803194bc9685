// Stand-in for the Ixtarex engine's Transform (native engine library absent).
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Transform
    {
        public Vector3 Translation;
        public Quaternion Rotation;
        public Vector3 Scale;

        public static readonly Transform Identity = new Transform { Rotation = Quaternion.Identity, Scale = Vector3.One };

        public Transform(Vector3 translation, Quaternion rotation, Vector3 scale) { Translation = translation; Rotation = rotation; Scale = scale; }

        public Vector3 TransformPoint(Vector3 p) => Translation + Rotation * (p * Scale);
    }
}
