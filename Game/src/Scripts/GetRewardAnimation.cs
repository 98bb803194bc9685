/*
 * Draws a MovieClip into a bitmap, scaled and shifted, and binds that bitmap as a texture on a
 * material parameter. It then plays a one-shot clip on the object's animator and switches to a
 * looping idle clip once the first clip ends. The render clip and offset are stored so the
 * parameterless verb can repeat the draw.
 */
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Util;

namespace Game.Scripts {
	[Component("Scripts/RewardLocation", false)]
	public class GetRewardAnimation : Component {

		[FastField] public MaterialComponent Material { get; set; }
		[FastField] public MovieClip render { get; set; }
		[FastField] public Vector2 Offset { get; set; }
		[FastField] public bool Transparent { get; set; } = true;
		[FastField] public string MaterialTextureName { get; set; } = "DiffuseTex";
		[FastField] public int BitMapScale { get; set; } = 2;
		[FastField] public float Scale { get; set; } = 1.92f;
		[FastField] public string ActionClipName { get; set; } = "reward_object_get";
		[FastField] public string IdleClipName { get; set; } = "reward_object_idle";
		[FastField]  EmbeddedAnimatorComponent animator { get; set; }

		[Verb]
		public void Apply() {
			// Reuses the clip and offset stored by the last call.
			Apply(render, Offset);
		}

		public void Apply(MovieClip render, Vector2? offset = null) {
			this.render = render;
			Offset = offset ?? Vector2.Zero;

			// The size is the clip size times BitMapScale; a 100x50 clip at scale 2 gives a
			// 200x100 bitmap.
			var bitmap = new BitmapData((int)render.Width*BitMapScale, (int)render.Height*BitMapScale, Transparent);
			var matrix = Matrix.Identity;

			// For a 100x50 clip, aspectFix is 2, so X scales by 3.84 and Y by 1.92 at the default
			// Scale.
			var aspectFix = render.Width / render.Height;
			matrix *= Matrix.ScaleMatrix(new Vector3(aspectFix * Scale, Scale, 0));
			matrix *= Matrix.TranslationMatrix(new Vector3(render.Width, render.Height, 0));
			matrix *= Matrix.TranslationMatrix(new Vector3(Offset.X, Offset.Y, 0));

			bitmap.Draw(render, matrix);

			// If no parameter has this name, the texture is not bound.
			Material.Material.GetParameter(MaterialTextureName)?.SetValueTexture(bitmap.TextureHandle);
			HandleAnimations();
		}

		public void HandleAnimations() {

			animator = GetComponent<EmbeddedAnimatorComponent>();
			animator.Loop = false;
			animator.CurrentClipName = ActionClipName;

			// Removing before adding keeps a single subscription when this runs more than once.
			animator.EventHandlers -= Animator_EventHandlers;
			animator.EventHandlers += Animator_EventHandlers;

		}

		private void Animator_EventHandlers(object sender, AnimatorEventArgs e) {
			// After the first clip ends, the handler unsubscribes, so later clip ends do not reset
			// the idle loop.
			if (e.Name == "clipEnd") {
				animator.CurrentClipName = IdleClipName;
				animator.Loop = true;
				animator.EventHandlers -= Animator_EventHandlers;
			}
		}
	}
}
