/*
 * Shows one line of narrative dialogue: localized body text, an optional speaker tag, and either a
 * continue icon or a choice button with a price. The arrow frame comes from the bubble arrow
 * position. ShowCharacter loads a speaker's character model into the left or right render slot.
 * The last slot and speaker are remembered, so a repeated call for the same speaker and side
 * changes only the pose and does not reload the model.
 */
using Game.Characters.Animators;
using Game.DataTables;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using Game;

namespace UserInterface.MovieClips
{
	public class NarrativeBubble : Control
	{
		public enum Side
		{
			Left,
			Right
		}

		public Textfield tf;
		public BubbleTag tag;
		public Components.UIButtonBuy btnChoose;
		
		public MovieClip iconContinue;

		public MovieClip tail;
		public MovieClip renderLeft;
		public MovieClip renderRight;

		private string lastPose;
		private MovieClip lastRender;
		private string lastSpeakerNameID;
		private GameObject lastCharacterObj;

		/// <summary>
		/// Write-only; the value given is a localization ID, not display text.
		/// </summary>
		public string LabelID { set { tf.HtmlText = Root.Instance.Localization.FormatString(new LocId(value)); } }

		public string SpeakerNameID { set { tag.Label = Root.Instance.Localization.FormatString(new LocId(value)); } }

		public NarrativeBubble()
		{
			tf.VAlign = TextFormatVAlign.Middle;
		}

		public NarrativeBubble(Screens.Narrative.BubbleArrowPosition bubbleArrowPosition,
		                       string speakerName, string textId, NarrativeButton button = null, bool hideIconContinue = false)
		{
			// The enum value is used directly as the frame index, so its order has to match the
			// clip's frames.
			GotoAndStop((int) bubbleArrowPosition);

			if (tag != null && speakerName != null)
			{
				tag.Label = Root.Instance.Localization.FormatString(new LocId(speakerName));
			}

			tf.VAlign = TextFormatVAlign.Middle;
			tf.AntiSpillType = AntiSpillType.Spill;
			this.LabelID = textId;
			this.X = Root.Instance.Stage.LocalViewportSize.X / 2;

			// With a choice button the continue icon is always hidden; without one it shows unless
			// hideIconContinue is set.
			btnChoose.Visible = button != null;
			if (hideIconContinue)
			{
				iconContinue.Visible = false;
			}
			else
			{
				iconContinue.Visible = button == null;
			}

			if (button != null)
			{
				btnChoose.text.Label = button.Description;
				btnChoose.SetPrice(button.Price);

				if (button.Price.Amount > 0)
				{
					// Only priced choices get right-aligned text; free choices keep their default
					// alignment.
					btnChoose.text.tf.Align = TextFormatAlign.Right;
				}

				// Shrinks the text area by the button height plus a 16-unit gap, leaving room for
				// the button.
				this.tf.Height -= btnChoose.Height + 16f;
			}
		}

		public void ShowCharacter(Side side, string speakerNameID, string pose)
		{
			var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();

			CharacterData characterData;
			// An empty or unknown speaker ID leaves both render slots and the remembered state
			// untouched.
			if (!String.IsNullOrEmpty(speakerNameID) && characterDataTable.Characters.TryGetValue(speakerNameID, out characterData))
			{
				MovieClip movieClip;
				switch (side)
				{
					// Any value other than Right falls back to the left slot.
					default:
					case Side.Left: movieClip = renderLeft; break;
					case Side.Right: movieClip = renderRight; break;
				}

				movieClip.Visible = true;

				if (movieClip != lastRender || speakerNameID != lastSpeakerNameID)
				{
					// Forcing the character object to be reloaded due to the fact that the movieclips are being recycled.
					// Otherwise the GameObject now contained in the movieclip may have a renderer which for whatever reason is disabled.
					lastCharacterObj = FlashTools.LoadCharacter(movieClip, characterData);
				}
				// This runs on every call, so a new pose is applied even when the existing model
				// was kept.
				lastCharacterObj?.GetComponent<CharacterAnimationController>()?.DisableAnimatorWithClip(pose, 10f);

				lastPose = pose;
				lastRender = movieClip;
				lastSpeakerNameID = speakerNameID;
			}
		}

		public void ForceHideTailAndTag()
		{
			if (tail != null)
				tail.Visible = false;

			if (tag != null)
				tag.Visible = false;
		}
	}
}
