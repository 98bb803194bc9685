// Stand-in for the Ixtarex engine's UI 2D transform Matrix (native engine library absent).
using System;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	/// <summary>Affine 2D transform; a * b applies a first, then b.</summary>
	public struct Matrix : IEquatable<Matrix>
	{
		public float A, B, C, D, Tx, Ty;

		public static float Deg2Rad(float degrees) { return degrees * (float)(System.Math.PI / 180.0); }
		public static readonly Matrix Identity = new Matrix(1, 0, 0, 1, 0, 0);

		public Matrix(float a, float b, float c, float d, float tx, float ty)
		{
			A = a; B = b; C = c; D = d; Tx = tx; Ty = ty;
		}

		public static Matrix TranslationMatrix(Vector3 t) { return new Matrix(1, 0, 0, 1, t.X, t.Y); }
		public static Matrix TranslationMatrix(Vector2 t) { return new Matrix(1, 0, 0, 1, t.X, t.Y); }
		public static Matrix TranslationMatrix(float x, float y) { return new Matrix(1, 0, 0, 1, x, y); }
		public static Matrix ScaleMatrix(Vector3 s) { return new Matrix(s.X, 0, 0, s.Y, 0, 0); }
		public static Matrix ScaleMatrix(float x, float y) { return new Matrix(x, 0, 0, y, 0, 0); }
		public static Matrix RotationZ(float radians)
		{
			float c = (float)System.Math.Cos(radians), s = (float)System.Math.Sin(radians);
			return new Matrix(c, s, -s, c, 0, 0);
		}

		public Vector3 Translation { get { return new Vector3(Tx, Ty, 0); } set { Tx = value.X; Ty = value.Y; } }

		public Matrix Inverse()
		{
			float det = A * D - B * C;
			if (det == 0) return Identity;
			float ia = D / det, ib = -B / det, ic = -C / det, id = A / det;
			return new Matrix(ia, ib, ic, id, -(Tx * ia + Ty * ic), -(Tx * ib + Ty * id));
		}

		public static Matrix operator *(Matrix m, Matrix n)
		{
			return new Matrix(m.A * n.A + m.B * n.C, m.A * n.B + m.B * n.D,
				m.C * n.A + m.D * n.C, m.C * n.B + m.D * n.D,
				m.Tx * n.A + m.Ty * n.C + n.Tx, m.Tx * n.B + m.Ty * n.D + n.Ty);
		}

		public static Vector2 operator *(Matrix m, Vector2 p)
		{
			return new Vector2(p.X * m.A + p.Y * m.C + m.Tx, p.X * m.B + p.Y * m.D + m.Ty);
		}

		public static Vector3 operator *(Matrix m, Vector3 p)
		{
			return new Vector3(p.X * m.A + p.Y * m.C + m.Tx, p.X * m.B + p.Y * m.D + m.Ty, p.Z);
		}

		public bool Equals(Matrix o) { return A == o.A && B == o.B && C == o.C && D == o.D && Tx == o.Tx && Ty == o.Ty; }
		public override bool Equals(object obj) { return obj is Matrix m && Equals(m); }
		public override int GetHashCode() { return HashCode.Combine(A, B, C, D, Tx, Ty); }
		public static bool operator ==(Matrix a, Matrix b) { return a.Equals(b); }
		public static bool operator !=(Matrix a, Matrix b) { return !a.Equals(b); }
	}
}
