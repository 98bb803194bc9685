// Stand-in for the Ixtarex engine's SceneNodeComponent, the base of native-backed components (native engine library absent).
using System;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	public class SceneNodeComponent : Component, INativeReference, IDisposable
	{
		private IntPtr self;
		private bool disposed;

		public SceneNodeComponent() : this(IntPtr.Zero)
		{
		}

		public SceneNodeComponent(IntPtr sceneNode)
		{
			SceneNode = sceneNode;
			ConstructNative();
		}

		protected IntPtr SceneNode { get; }

		protected event Action Disposing;

		public SceneNodeCullMode CullMode { get; set; }

		public virtual AxisBox3 WorldBoundingBox => AxisBox3.Empty;

		protected virtual void ConstructNative() { }

		protected void InitSelf(IntPtr handle, bool autoDestroy = true)
		{
			self = handle;
		}

		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		protected IntPtr Self => ((INativeReference)this).Self;

		internal IntPtr Handle => self;

		protected static int GetFastAccessToken(FastTokenKey key, int level) => LookupFastToken(key, level);

		public virtual void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			Disposing?.Invoke();
			self = IntPtr.Zero;
		}
	}
}
