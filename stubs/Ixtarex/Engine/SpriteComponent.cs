// Stand-in for the Ixtarex engine's SpriteComponent (headless: texture, colour and opacity kept, nothing drawn; native engine library absent).
using System;

namespace Ixtarex.Engine
{
	public class SpriteComponent : SceneNodeComponent
	{
		public SpriteComponent() { }
		public SpriteComponent(IntPtr sceneNode) : base(sceneNode) { }

		public string TextureName { get; set; }
		public Color32 Color { get; set; } = Color32.White;
		public float Opacity { get; set; } = 1f;
	}
}
