// Stand-in for the Ixtarex engine's UIRootComponent, base of the SWF UI component (native engine library absent).
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine
{
	public class UIRootComponent : Component
	{
		private bool rootCreated;

		/// <summary>Assembly-qualified name of the root MovieClip class, e.g. "UserInterface.Root, UserInterface".</summary>
		public static string DefaultRootClassName { get; set; } = "UserInterface.Root, UserInterface";

		public string RootClassName { get; set; }

		public string Path { get; set; }

		public DisplayObject Root { get; private set; }

		protected override void OnCreate()
		{
			base.OnCreate();
			if (!rootCreated)
			{
				rootCreated = true;
				CreateRoot();
			}
		}

		protected override void OnDestroy()
		{
			if (rootCreated)
			{
				rootCreated = false;
				DestroyRoot();
			}
			base.OnDestroy();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			Advance();
		}

		protected internal virtual void CreateRoot()
		{
			var stage = FindSWFComponent()?.Stage;
			string className = RootClassName ?? DefaultRootClassName;
			if (stage == null || string.IsNullOrEmpty(className)) return;
			var type = Type.GetType(className, true);
			Root = (DisplayObject)Activator.CreateInstance(type);
			stage.AddChild(Root);
		}

		internal virtual void DestroyRoot()
		{
			Root?.Dispose();
			Root = null;
		}

		protected virtual void Advance() { }

		internal virtual void OnEndRenderLayer(RenderInfo renderInfo) { }

		protected virtual SWFComponent FindSWFComponent() { return null; }
	}
}
