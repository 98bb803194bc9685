// Stand-in for the Ixtarex engine's UI effect object: a game object shown in the UI, with its embedded animator.
using Ixtarex.Engine.UI.Flash.Media;

namespace Ixtarex.Engine.UI.VFX
{
	public class VFX : WorldObject
	{
		public VFX(GameObject gameObject, string templateFilename = null) : base(gameObject)
		{
			TemplateFilename = templateFilename;
		}

		public string TemplateFilename { get; }

		public EmbeddedAnimatorComponent AnimatorComponent { get { return GameObject?.GetComponent<EmbeddedAnimatorComponent>(); } }

		public bool Loop
		{
			get { return AnimatorComponent?.Loop ?? false; }
			set { if (AnimatorComponent != null) AnimatorComponent.Loop = value; }
		}

		public new Vector3 Rotation
		{
			get { return new Vector3(RotationX, RotationY, base.Rotation); }
			set { RotationX = value.X; RotationY = value.Y; base.Rotation = value.Z; }
		}
	}
}
