/*
 * A button with a "downloading" ribbon that ShowRibbon scales open horizontally and that closes on
 * its own after 3000 ms. A single TweenCancellationToken field holds the pending tweens and
 * delayed call. Each show or hide invokes the previous token before making a new one, and removal
 * from the stage cancels whatever is still pending.
 */
using System;

namespace UserInterface.MovieClips
{
	using Ixtarex.Engine.UI.Animation;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Text;
	using Ixtarex.Util;

	public class ButtonDLC : UserInterface.Components.UIButton
	{
		public MovieClip ribbon;

		TweenCancellationToken cancellationToken;

		const float kAnimTime = 150;

		public ButtonDLC ()
		{
			// The ribbon starts collapsed to 0.01 scale and hidden, and its text is localized once
			// here.
			ribbon.ScaleX = 0.01f;
			ribbon.Visible = false;
			var tf = ribbon.GetChildByName ("tf") as Textfield;
			tf.AntiSpillType = AntiSpillType.VERTICAL_BOTTOM_CENTER;
			tf.VAlign = TextFormatVAlign.MIDDLE;
			tf.HtmlText = Root.Instance.Localization.FormatString ("UI.DLCDownloadingRibbon");
		}

		public void ShowRibbon ()
		{
			if (this.cancellationToken != null) {
				this.cancellationToken.Invoke (false);
			}

			this.cancellationToken = new TweenCancellationToken ();

			ribbon.Visible = true;
			Tween.To (ribbon, kAnimTime, new { ScaleX = 1f }, this.cancellationToken);
			Tween.DelayedCall (3000, HideRibbon, this.cancellationToken);

			this.RemovedFromStage += ButtonDLC_RemovedFromStage;
		}

		void ButtonDLC_RemovedFromStage (object sender, EventArgs e)
		{
			// The handler unsubscribes itself when it fires.
			this.RemovedFromStage -= ButtonDLC_RemovedFromStage;

			if (this.cancellationToken != null && this.cancellationToken.HasBeenInvoked == false) {
				this.cancellationToken.Invoke (false);
			}
		}

		void HideRibbon (object param)
		{
			if (this.cancellationToken != null && this.cancellationToken.HasBeenInvoked == false) {
				this.cancellationToken.Invoke (false);
			}
			// The closing tween gets a fresh token so removal from the stage can still cancel it;
			// the ribbon is hidden only when the tween completes.
			this.cancellationToken = new TweenCancellationToken ();
			Tween.To (ribbon, kAnimTime, new TweenProperties (new { ScaleX = 0.01f }) {
				OnComplete = _ => {
					ribbon.Visible = false;
				}
			}, this.cancellationToken);
		}
	}
}
