/*
 * A full-screen notice that a photo was unlocked. On stage entry it sets up texts and buttons,
 * then starts two loads without waiting for them: a character into render and a photo template
 * into photo. It groups its display objects into top, bottom, button and fade lists so the show
 * animation and the close animation move the same groups. Show redirects to the next active main
 * story, or back to the story given to the constructor. A cancellation source created on stage
 * entry is cancelled on removal, which stops a character load that is still running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using UserInterface.Components;
using static UserInterface.Screens.MainMenu;

namespace UserInterface.Screens
{
	[Aspect]
	public class UnlockPhoto : UIMenu
	{
		public TemplateBg bg = null;
		public Ixtarex.Engine.UI.Flash.Text.Textfield textTitle = null;
		public Ixtarex.Engine.UI.Flash.Text.Textfield textDesc = null;
		public UIButton btnShow = null;
		public UIButton btnClose = null;
		public MovieClip photo = null;
		public MovieClip render = null;

		private List<DisplayObject> topObjects = null;
		private List<DisplayObject> bottomObjects = null;
		private List<DisplayObject> buttonObjects = null;

		private List<object> fadeObjects = null;
		private Story story;

		private CancellationTokenSource cancellationTokenSource;

		public UnlockPhoto(Story story)
		{
			this.story = story;
		}

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);

			// A new source is made on each stage entry because OnRemovedFromStage cancels it, and
			// a cancelled source cannot be reused.
			cancellationTokenSource = new CancellationTokenSource();

			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

			base.Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.Middle);

			MovieClips.Topbar.Instance.Hide(true);

			textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.UnlockPhotoTitle");
			textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.UnlockPhotoDesc");
			btnShow.LabelID = "UI.Show";

			btnShow.TouchTap += BtnShow_TouchTap;
			btnClose.TouchTap += BtnClose_TouchTap;

			// Neither load is awaited, so the show animation starts at once; only the character
			// load is given the cancellation token.
			ShowCharacter().FireAndForgetTask();

			FlashTools.LoadTemplateAsync(photo, "Templates/PhotoWall/Photo.tx", 1.5f).FireAndForgetTask();

			// These lists are kept in fields so BtnClose_TouchTap can pass the same groups to
			// StartHideAnimation; they stay null until the screen enters the stage.
			topObjects = new List<DisplayObject>
			{
				textTitle
			};

			bottomObjects = new List<DisplayObject>
			{
				photo,
				render,
				textDesc
			};

			buttonObjects = new List<DisplayObject>
			{
				btnShow,
				btnClose
			};

			fadeObjects = new List<object>
			{
				bg
			};

			// Input stays off for the whole show animation and is turned back on only by its
			// completion callback.
			FlashTools.DisableUiInput();

			FlashTools.StartShowAnimation
			(
				topObjects,
				bottomObjects,
				buttonObjects,
				fadeObjects,
				() => FlashTools.DisableUiInput(false)
			);
		}

		/// <summary>
		/// The lookup uses a fixed character key. The null-conditional skips forcing the pose when
		/// the load returns no character.
		/// </summary>
		private async Task ShowCharacter()
		{
			var charactersTable = Root.GetGlobalComponent<CharacterDataTable>();
			var characterMickey = charactersTable.Characters["C_Mickey"];

			var newCharacter = await FlashTools.LoadCharacterAsync(render, characterMickey, cancellationToken: cancellationTokenSource.Token);
			newCharacter?.GetComponent<CharacterAnimationController>().ForceAnimation("pose_neutral");
		}
		
		protected override void OnRemovedFromStage(object sender, EventArgs e)
		{
			base.OnRemovedFromStage(sender, e);

			cancellationTokenSource.Cancel();
		}

		private void BtnShow_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			// With another active main story, the redirect opens it at index 0; otherwise it
			// returns to the constructor's story.
			var nextStory = Root.GetGlobalComponent<Progression>().NextActiveMainStory();

			if (nextStory != null)
			{
				Redirect(new NarrativeRedirection(new POIAndCustomization(nextStory, 0)));
			}
			else
			{
				Redirect(new NarrativeRedirection(story.POIAndCustomization));
			}			
		}

		private void BtnClose_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			// Input is blocked during the hide animation, so taps cannot trigger anything twice;
			// the callback turns input back on before popping this menu.
			FlashTools.DisableUiInput();

			FlashTools.StartHideAnimation
			(
				topObjects,
				bottomObjects,
				buttonObjects,
				fadeObjects,
				() =>
				{
					FlashTools.DisableUiInput(false);
					Root.Instance.MenuStack.Pop();
				}
			);
		}

		/// <summary>
		/// The back key is routed to the close button, so it plays the same hide animation and pop.
		/// </summary>
		public override InteractiveObject BackKeyHandler => btnClose;
	}
}
