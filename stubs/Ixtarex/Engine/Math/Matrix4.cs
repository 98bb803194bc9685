// Stand-in for the Ixtarex engine's Matrix4 (native engine library absent).
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    // Row-major, 16 floats as the native side writes them.
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix4
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static readonly Matrix4 Identity = new Matrix4 { M11 = 1f, M22 = 1f, M33 = 1f, M44 = 1f };

        public unsafe float this[int row, int column]
        {
            get { fixed (float* p = &M11) return p[row * 4 + column]; }
            set { fixed (float* p = &M11) p[row * 4 + column] = value; }
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            var r = new Matrix4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }
    }
}
