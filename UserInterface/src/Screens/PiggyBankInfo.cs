/*
 * Shows the piggy bank info popup. When added to the stage it hides the top bar, loads an idle
 * piggy animation into the render clip, and fills the texts with localized strings using the
 * manager's reward multiplier and minimum threshold. It then lays out the column and fades in
 * every child except the background. Closing fades the same children out and then pops the menu
 * stack. Each finished tween calls DisableUiInput(false, Name), but only the hide path disables
 * input first.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Runtime.CompilerServices;
using Game.Components.PiggyBank;
using Game.Levels;
using UserInterface.Components;
using UserInterface.Redirections;

namespace UserInterface.Screens
{
	public class PiggyBankInfo : UIMenu
	{
		public TemplateBg bg;
		public Textfield textTitle;
		public Textfield textDesc;
		public Textfield textOne;
		public Textfield textTwo;
		public Textfield textThree;
		public Textfield textOpen;
		public Textfield textMultiplier;
		public UIButton btnPlay;
		public UIButton btnClose;
		public MovieClip render;
		public MovieClip arrow1;
		public MovieClip arrow2;
		public MovieClip iconGold;
		public MovieClip picture;
		GameObject piggyObject;
		EmbeddedAnimatorComponent animator;

		public class Redirection : UserInterface.Redirections.Redirection
		{

		}

		public override InteractiveObject BackKeyHandler => btnClose;

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			MovieClips.Topbar.Instance.Hide(true);

			Anchor(HorizontalAnchor.CENTER, 0.0f);

			piggyObject = FlashTools.LoadTemplate(render, "Templates/PiggyBank.tx", null, false, 150.0f, 0.0f);
			animator = piggyObject.GetChildByName("event_piggy_bank").GetComponent<EmbeddedAnimatorComponent>();
			animator.CurrentClipName = "piggy_idle";

			PiggyBankManager piggyBankManager = Root.GetGlobalComponent<PiggyBankManager>();

			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

			textOpen.AntiSpillType = AntiSpillType.SHRINK_FONT_SIZE;

			textTitle.HtmlText = Root.Instance.Localization.FormatString(LocIds.UI.PiggyBankInfoTitle);
			textDesc.HtmlText = Root.Instance.Localization.FormatString(LocIds.UI.PiggyBankInfoDesc, piggyBankManager.RewardMultiplier);
			textOne.HtmlText = Root.Instance.Localization.FormatString(LocIds.UI.PiggyBankInfoOne);
			textTwo.HtmlText = Root.Instance.Localization.FormatString(LocIds.UI.PiggyBankInfoTwo);
			textThree.HtmlText = Root.Instance.Localization.FormatString(LocIds.UI.PiggyBankInfoThree);
			textOpen.HtmlText = Root.Instance.Localization.FormatString(LocIds.UI.PiggyBankInfoOpen, piggyBankManager.MinimumTreshold);

			textMultiplier.HtmlText = Root.Instance.Localization.FormatString(LocIds.common.MultiplyAmount, piggyBankManager.RewardMultiplier);

			btnPlay.LabelID = LocIds.UI.Play;
			btnPlay.Anchor(VerticalAnchor.BOTTOM, 228.0f);

			btnClose.TouchTap += BtnClose_TouchTap;

			// If there is no LevelManager, the null-conditional gives null, which is not equal to
			// true, so the play button is hidden.
			if (Root.GetGlobalComponent<LevelManager>()?.HasPlayableLevel() == true)
			{
				btnPlay.TouchTap += BtnPlay_TouchTap;
			}
			else
			{
				btnPlay.Visible = false;
			}

			// Places textOpen so its bottom edge sits half a button height above the top of the
			// play button. This must run before the arrow is centered, because the centering uses
			// textOpen.
			textOpen.Y = btnPlay.GetBounds(this).Top - btnPlay.Height / 2 - textOpen.Height;

			// Records arrow2's old Y so its shift can be measured. For example, if it moves from
			// 400 to 430 when centered, deltaY is 30.
			float deltaY = arrow2.Y;
			FlashTools.VerticalCenterDisplayObject(arrow2, textDesc, textOpen);
			deltaY = arrow2.Y - deltaY;

			// Moves the listed children by the same deltaY, so they keep their spacing relative to
			// the arrow.
			foreach (DisplayObject child in new DisplayObject[] { picture, textOne, textTwo, textThree, arrow1, iconGold, textMultiplier, render })
			{
				child.Y += deltaY;
			}

			StartShowAnimation();
		}

		void BtnPlay_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			Redirect(new LevelIntro.Redirection());
		}

		private void StartShowAnimation()
		{
			// Sets the alpha to zero first, so no child shows at full opacity before its fade
			// begins.
			foreach (DisplayObject child in Children)
			{
				if (child != bg)
				{
					child.Alpha = 0.0f;
				}
			}

			var tween = new TweenSequence();

			float duration = 250.0f;
			TweenProperties tweenProperties = new TweenProperties(new { Alpha = 1.0f }, 150);
			foreach (DisplayObject child in Children)
			{
				if (child != bg)
				{
					tween.Add(new Tween(child, duration, tweenProperties));
					// Raises Delay by 25 after each tween is added, so later children get larger
					// delays.
					tweenProperties.Delay += 25;
				}
			}

			tween.OnComplete = (object _) =>
			{
				FlashTools.DisableUiInput(false, Name);
			};

			tween.Play();
		}

		void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			StartHideAnimation();
		}

		private void StartHideAnimation()
		{
			// Blocks input while fading out, so another tap cannot start a second hide or a
			// redirect midway.
			FlashTools.DisableUiInput(true, Name);

			var tween = new TweenSequence();

			float duration = 250.0f;
			TweenProperties tweenProperties = new TweenProperties(new { Alpha = 0.0f });
			foreach (DisplayObject child in Children)
			{
				if (child != bg)
				{
					tween.Add(new Tween(child, duration, tweenProperties));
					tweenProperties.Delay += 20;
				}
			}

			tween.OnComplete = (object _) =>
			{
				FlashTools.DisableUiInput(false, Name);
				// Pops the menu stack only after input is enabled again and every child has faded
				// out.
				Root.Instance.MenuStack.Pop();
			};

			tween.Play();
		}
	}
}
