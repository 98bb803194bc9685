/*
 * A popup that shows a title and description given by the caller, an accept button, and a fixed
 * character loaded into render in its neutral pose. Accept plays the hide animation and, when it
 * ends, removes the screen as a popup rather than popping the menu stack.
 */
using System;
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.Screens
{
	[Aspect]
	public class WelcomeScreen : UIMenu
	{
		public TemplateBg bg = null;
		public MovieClip bgPanel = null;
		public Ixtarex.Engine.UI.Flash.Text.Textfield textTitle = null;
		public Ixtarex.Engine.UI.Flash.Text.Textfield textDesc = null;
		public UIButton btnAccept = null;
		public MovieClip render = null;

		private string title;
		private string description;

		/// <summary>
		/// Both strings are set as HTML text as they are, with no localization lookup.
		/// </summary>
		public WelcomeScreen(string title, string description)
		{
			this.title = title;
			this.description = description;
		}

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);

			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

			base.Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.Middle);

			btnAccept.TouchTap += BtnAccept_TouchTap;

			btnAccept.LabelID = "UI.WelcomeScreenButton";
			textTitle.HtmlText = title;
			textDesc.HtmlText = description;

			var charactersTable = Root.GetGlobalComponent<Game.DataTables.CharacterDataTable>();

			Game.DataTables.CharacterData character = null;
			// If the key is missing, TryGetValue leaves character null, and that null is still
			// passed to LoadCharacter.
			charactersTable.Characters.TryGetValue("C_Merlin", out character);

			// The load is synchronous, so the pose can be forced right away; the result is used
			// without a null check.
			var newCharacter = FlashTools.LoadCharacter(render, character);

			var animator = newCharacter.GetComponent<CharacterAnimationController>();
			animator.ForceAnimation("pose_neutral");
		}

		private void BtnAccept_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			Close();
		}

		private void Close()
		{
			// Detaching before the hide stops repeated taps from starting another hide or removing
			// the popup twice.
			btnAccept.TouchTap -= BtnAccept_TouchTap;

			FlashTools.StartHideAnimation(
				new DisplayObject[] { render },
				new DisplayObject[] { bgPanel, textTitle, textDesc, btnAccept }, 
				() => { Root.Instance.RemovePopup(this); });
		}

	}
}
