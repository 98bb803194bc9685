// Stand-in for the Ixtarex engine's DisplayObject, root of the Flash-style display list (native engine library absent).
using System;
using System.Linq;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class DisplayObject : IFastAccess, IDisposable
	{
		private float x, y, z, scaleX = 1, scaleY = 1, scaleZ = 1, rotationZ;
		private HorizontalAnchor hAnchor;
		private VerticalAnchor vAnchor;
		private float hAnchorOffset, vAnchorOffset;
		private Vector2 contentSize;
		private bool hasContentSize;

		public DisplayObject() { }

		public string Name { get; set; }
		public DisplayObjectContainer Parent { get; internal set; }
		public Stage Stage { get { return this as Stage ?? Parent?.Stage; } }
		public bool IsDisposed { get; private set; }
		public bool Visible { get; set; } = true;
		public float Alpha { get; set; } = 1f;
		public BlendMode BlendMode { get; set; } = BlendMode.Normal;
		public ColorTransform ColorTransform { get; set; } = ColorTransform.Identity;
		public Vector2 Pivot { get; set; }
		public object Tag { get; set; }

		// A child the movie places (a blank stand-in for its symbol), as opposed to one the code adds.
		internal bool OnTimeline { get; set; }

		public event EventHandler AddedToStage;
		public event EventHandler RemovedFromStage;

		public float X { get { return x; } set { x = value; } }
		public float Y { get { return y; } set { y = value; } }
		public float Z { get { return z; } set { z = value; } }
		public float ScaleX { get { return scaleX; } set { scaleX = value; } }
		public float ScaleY { get { return scaleY; } set { scaleY = value; } }
		public float ScaleZ { get { return scaleZ; } set { scaleZ = value; } }
		public float RotationZ { get { return rotationZ; } set { rotationZ = value; } }
		public float Rotation { get { return rotationZ; } set { rotationZ = value; } }
		public float RotationX { get; set; }
		public float RotationY { get; set; }
		public float Saturation { get; set; } = 1f;

		public float AbsoluteAlpha { get { return Parent != null ? Alpha * Parent.AbsoluteAlpha : Alpha; } }

		public Vector2 NormalizedPivot
		{
			get { var b = LocalBounds; return b.IsValid && b.Width > 0 && b.Height > 0 ? new Vector2((Pivot.X - b.Left) / b.Width, (Pivot.Y - b.Top) / b.Height) : Vector2.Zero; }
			set { var b = LocalBounds; if (b.IsValid) Pivot = new Vector2(b.Left + value.X * b.Width, b.Top + value.Y * b.Height); }
		}

		public Vector3 AbsoluteTranslation { get { var m = GetAbsoluteMatrix(); return new Vector3(m.Tx, m.Ty, z); } }

		public Vector3 Translation
		{
			get { return new Vector3(x, y, z); }
			set { x = value.X; y = value.Y; z = value.Z; }
		}

		public Vector3 Scale
		{
			get { return new Vector3(scaleX, scaleY, scaleZ); }
			set { scaleX = value.X; scaleY = value.Y; scaleZ = value.Z; }
		}

		public Matrix Matrix
		{
			get
			{
				return Matrix.ScaleMatrix(scaleX, scaleY) * Matrix.RotationZ(Matrix.Deg2Rad(rotationZ)) * Matrix.TranslationMatrix(x, y);
			}
			set
			{
				x = value.Tx; y = value.Ty;
				scaleX = (float)System.Math.Sqrt(value.A * value.A + value.B * value.B);
				scaleY = (float)System.Math.Sqrt(value.C * value.C + value.D * value.D);
				if (value.A * value.D - value.B * value.C < 0) scaleY = -scaleY;
				rotationZ = (float)(System.Math.Atan2(value.B, value.A) / Matrix.Deg2Rad(1f));
			}
		}

		public float Width
		{
			get { var b = GetBounds(Parent); return b.IsValid ? b.Width : 0; }
			set
			{
				var lb = LocalBounds;
				if (lb.IsValid && lb.Width > 0) scaleX = value / lb.Width;
				else SetContentSize(new Vector2(scaleX != 0 ? value / scaleX : value, hasContentSize ? contentSize.Y : 0));
			}
		}

		public float Height
		{
			get { var b = GetBounds(Parent); return b.IsValid ? b.Height : 0; }
			set
			{
				var lb = LocalBounds;
				if (lb.IsValid && lb.Height > 0) scaleY = value / lb.Height;
				else SetContentSize(new Vector2(hasContentSize ? contentSize.X : 0, scaleY != 0 ? value / scaleY : value));
			}
		}

		public Vector2 Size
		{
			get { return new Vector2(Width, Height); }
			set { Width = value.X; Height = value.Y; }
		}

		protected void SetContentSize(Vector2 size)
		{
			contentSize = size;
			hasContentSize = true;
		}

		public Rectangle LocalBounds { get { return UpdateLocalBounds(); } }

		public virtual Rectangle UpdateLocalBounds()
		{
			return hasContentSize ? new Rectangle(0, 0, contentSize.X, contentSize.Y) : Rectangle.Invalid;
		}

		public Matrix GetAbsoluteMatrix()
		{
			var m = Matrix;
			for (var p = Parent; p != null; p = p.Parent) m = m * p.Matrix;
			return m;
		}

		public Rectangle AbsoluteBounds { get { return LocalBounds.Transform(GetAbsoluteMatrix()); } }
		public Rectangle WorldBounds { get { return AbsoluteBounds; } }

		public Rectangle GetBounds(DisplayObject targetCoordinateSpace)
		{
			var m = GetAbsoluteMatrix();
			if (targetCoordinateSpace != null) m = m * targetCoordinateSpace.GetAbsoluteMatrix().Inverse();
			return LocalBounds.Transform(m);
		}

		public Rectangle GetAlignmentBounds(DisplayObject targetCoordinateSpace = null)
		{
			return GetBounds(targetCoordinateSpace ?? Parent);
		}

		public Rectangle LocalViewport
		{
			get
			{
				var stage = Stage;
				if (stage == null) return Rectangle.Invalid;
				return GlobalToLocal(stage.GlobalViewport);
			}
		}

		public Vector2 LocalToGlobal(Vector2 p) { return GetAbsoluteMatrix() * p; }
		public Vector2 GlobalToLocal(Vector2 p) { return GetAbsoluteMatrix().Inverse() * p; }
		public Rectangle LocalToGlobal(Rectangle r) { return r.Transform(GetAbsoluteMatrix()); }
		public Rectangle GlobalToLocal(Rectangle r) { return r.Transform(GetAbsoluteMatrix().Inverse()); }

		public bool HitTestPoint(Vector2 global)
		{
			var b = AbsoluteBounds;
			return b.IsValid && b.ContainsPoint(global);
		}

		public void PositionRelativeTo(DisplayObject target, VerticalAnchor vAnchor = VerticalAnchor.None, float vOffset = 0, bool keepInsideInnerSpace = false, HorizontalAnchor hAnchor = HorizontalAnchor.None, float hOffset = 0, bool useAlignmentBounds = false)
		{
			PositionRelativeTo(target.GetBounds(Parent), vAnchor, vOffset, keepInsideInnerSpace, hAnchor, hOffset, useAlignmentBounds);
		}

		public void PositionRelativeTo(Rectangle target, VerticalAnchor vAnchor = VerticalAnchor.None, float vOffset = 0, bool keepInsideInnerSpace = false, HorizontalAnchor hAnchor = HorizontalAnchor.None, float hOffset = 0, bool useAlignmentBounds = false)
		{
			var b = GetBounds(Parent);
			if (!b.IsValid) b = new Rectangle(x, y, 0, 0);
			x += LayoutMath.Place(b.Left, b.Width, target.Left, target.Width, (int)hAnchor, hOffset, keepInsideInnerSpace) - b.Left;
			y += LayoutMath.Place(b.Top, b.Height, target.Top, target.Height, (int)vAnchor, vOffset, keepInsideInnerSpace) - b.Top;
		}

		/// <summary>Keeps the object at an edge or the centre of its anchor area; applied again on stage and on resize.</summary>
		public void Anchor(HorizontalAnchor anchor, float offset = 0)
		{
			hAnchor = anchor;
			hAnchorOffset = offset;
			ApplyAnchors();
		}

		public void Anchor(VerticalAnchor anchor, float offset = 0)
		{
			vAnchor = anchor;
			vAnchorOffset = offset;
			ApplyAnchors();
		}

		protected internal virtual Rectangle GetAnchorArea()
		{
			return Parent != null ? Parent.LocalViewport : Rectangle.Invalid;
		}

		internal void ApplyAnchors()
		{
			if (hAnchor == HorizontalAnchor.None && vAnchor == VerticalAnchor.None) return;
			var area = GetAnchorArea();
			if (area.IsValid) PositionRelativeTo(area, vAnchor, vAnchorOffset, true, hAnchor, hAnchorOffset);
		}

		internal void NotifyAddedToStage()
		{
			ApplyAnchors();
			OnAddedToStageInternal();
			if (this is DisplayObjectContainer c)
				foreach (var child in c.Children.ToArray()) child.NotifyAddedToStage();
			AddedToStage?.Invoke(this, EventArgs.Empty);
		}

		internal void NotifyRemovedFromStage()
		{
			RemovedFromStage?.Invoke(this, EventArgs.Empty);
			if (this is DisplayObjectContainer c)
				foreach (var child in c.Children.ToArray()) child.NotifyRemovedFromStage();
		}

		internal virtual void OnAddedToStageInternal() { }

		internal virtual void DoDisplay(IntPtr renderHandler, DisplayParams displayParams) { }

		public virtual void DisplayRender(IntPtr renderHandler, DisplayParams displayParams) { }

		public virtual void Dispose()
		{
			if (IsDisposed) return;
			IsDisposed = true;
			Parent?.RemoveChild(this);
		}

		public override string ToString() { return GetType().Name + (Name != null ? " '" + Name + "'" : ""); }

		public virtual void SetFastValue(int token, int level, object value) { }
		public virtual object GetFastValue(int token, int level) { return null; }
		protected void __n93c51a8a61f0a7dde6eca4fe(int token, int level, object value) { }
		protected object __n7e112281d370f3d69a0cd4d1(int token, int level) { return null; }
		protected void StackSetFastValue(int token, int level, object value) { }
		protected object StackGetFastValue(int token, int level) { return null; }
		protected void SetInheritedFastValue(int token, int level, object value) { }
		protected object GetInheritedFastValue(int token, int level) { return null; }
		protected void SFV(int token, int level, object value) { }
		protected object GFV(int token, int level) { return null; }
		protected void SetFastValueAtLevel(int token, int level, object value) { }
		protected object GetFastValueAtLevel(int token, int level) { return null; }
	}
}
