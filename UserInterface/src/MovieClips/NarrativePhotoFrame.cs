/*
 * Sets up the photo-taking overlay once it is on stage. It picks a platform-specific hint and
 * moves the hud to the vertical middle of the viewport, shifting the slider, photo background and
 * photo button by the same amount. It then puts a half-transparent black backdrop under
 * everything. The constructor turns off mouse input on the frame, the hud and the photo
 * background.
 */
using Game.Leaderboard;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public class NarrativePhotoFrame : Control
	{
		public Textfield textHint;
		public UIButton btnPhoto;
		public System.Action OnPhotoButtonTapped;
		public MovieClip photoBg;
		public MovieClip hud;
		public NarrativePhotoDragSlider dragSlider;
		private Sprite bg;

		public NarrativePhotoFrame()
		{
			AddedToStage += NarrativePhotoFrame_AddedToStage;

			photoBg.MouseEnabled = hud.MouseEnabled = MouseEnabled = false;
		}

		private void NarrativePhotoFrame_AddedToStage(object sender, System.EventArgs e)
		{
			// UWP gets its own hint string; all other platforms share one.
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP)
			{
				textHint.HtmlText = Root.Instance.Localization.FormatString("UI.NarrativePhotoHintWin");
			}
			else
			{
				textHint.HtmlText = Root.Instance.Localization.FormatString("UI.NarrativePhotoHint");
			}

			// Move the hud down
			var heightDiff = hud.Y;
			hud.Y = Stage.LocalViewport.Height / 2;
			heightDiff = hud.Y - heightDiff;

			dragSlider.Y +=  heightDiff;
			photoBg.Y += heightDiff;
			btnPhoto.Y += heightDiff;

			bg = new Sprite();
			bg.Name = "bg";
			bg.Graphics.BeginFill(0x000000);
			bg.Graphics.DrawRect(0, 0, Stage.LocalViewport.Width, Stage.LocalViewport.Height);
			// The second rectangle covers the hud's bounds, centred horizontally and spanning half
			// the hud's height on each side of hud.Y.
			bg.Graphics.DrawRect((Stage.LocalViewport.Width - hud.Width) / 2, hud.Y - hud.Height / 2, hud.Width, hud.Height);
			bg.X = (1080 - Stage.LocalViewport.Width) / 2;
			bg.Alpha = .5f;
			bg.MouseEnabled = false;
			// Index 0 puts the backdrop behind every existing child.
			AddChildAt(bg, 0);

			Anchor(HorizontalAnchor.Center);

			dragSlider.Init(false);

			this.photoBg.Visible = false;
			this.btnPhoto.LabelID = "UI.Take_Photo";
			this.btnPhoto.TouchEndAudio = "sfx_ui_take_photo";

			var btnPhotoHitZone = this.btnPhoto.GetChildByName("hitzone");
			// Enlarges the hitzone by 20% on each axis, then recentres it on the button's origin
			// by offsetting it by half its new size.
			btnPhotoHitZone.ScaleX *= 1.2f;
			btnPhotoHitZone.ScaleY *= 1.2f;
			btnPhotoHitZone.X = -btnPhotoHitZone.Width / 2;
			btnPhotoHitZone.Y = -btnPhotoHitZone.Height / 2;
		}
	}
}
