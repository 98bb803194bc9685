/*
 * Shows the rules of the active battle pass event with a countdown to its end. On stage entry it
 * finds the event. If there is none, it plays the hide animation and pops itself. Otherwise it
 * fills up to eight numbered description slots, stacks them vertically with their tick icons, fits
 * and centres the content between the image and the close button, and then starts the show
 * animation. The close handler is attached only after the show animation ends and is detached on
 * the first tap. A per-frame handler refreshes the timer label until the event ends or the screen
 * leaves the stage.
 */
using System;
using System.Collections.Generic;
using Game.Components;
using Game.SideProgress.BattlePass;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
	[Aspect]
	public class VillainPassInfo : UIMenu
	{
		public TemplateBg bg = null;
		public UITimer timer = null;
		public Textfield textTitle = null;
		public MovieClip content = null;
		public MovieClip battlePassImage = null;
		public MovieClip stars = null;
		public UIButton btnClose = null;

		public override InteractiveObject BackKeyHandler => btnClose;

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);

			base.Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.Middle);
			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

			BattlePassDataProvider battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
			// The cast makes currentBattlePass null when no rewarding provider is active, and the
			// screen then closes.
			BattlePassProgressEvent currentBattlePass = (battlePassDataProvider.GetActiveProvider() as BattlePassRewarding)?.SocialEvent as BattlePassProgressEvent;
			if (currentBattlePass == null)
			{
				StartHideAnimation();
				return;
			}
			// The character name comes from the premium featured reward id: an id R is looked up
			// as "Characters.R".
			string characterRewardName = battlePassDataProvider.PremiumFeaturedReward.Reward.Id;
			string characterName = Root.Instance.Localization.FormatString("Characters." + characterRewardName);
			string eventTitle = Root.Instance.Localization.FormatString(currentBattlePass.EventTitle);
			string battlePassTheme = (string)currentBattlePass.BattlePassTheme;
			// This flag drives three things below: the starting offset, whether slot 7 is shown,
			// and which text key slot 6 uses.
			bool hasPassiveLivesReward = currentBattlePass.Rewarding.PassiveLifeReward > 0;

			// If the event doesn't have a passive life reward, offset each description 100 px lower.
			float posY = hasPassiveLivesReward ? 0 : 100;

			// Slot i reads textDesc_i and iconTick_i and normally uses text key
			// UI.BattlePassInfoDesc(i+1), so slot 0 uses key 1 and slot 7 uses key 8.
			for (int i = 0; i < 8; ++i)
			{
				var descriptionChild = content.GetChildByName("textDesc_" + i) as Textfield;
				var iconChild = content.GetChildByName("iconTick_" + i);

				// If the event has no passive lives reward, show only 7 descriptions
				if (hasPassiveLivesReward == false && i == 7)
				{
					descriptionChild.Visible = false;
					iconChild.Visible = false;
					break;
				}

				descriptionChild.AntiSpillType = AntiSpillType.Red;

				int indexDesc = 1 + i;
				// Slot 3, and slot 6 when the event has a passive life reward, keep fields null,
				// so their text is formatted with no arguments.
				object[] fields = null;

				switch (i)
				{
					case 0:
						fields = new object[] { battlePassTheme, characterName };
						break;
					case 1:
					case 2:
					case 7:
						fields = new object[] { battlePassTheme };
						break;
					case 4:
						// Show the character token reward value
						var charactersTable = Root.GetGlobalComponent<Game.DataTables.CharacterDataTable>();
						Game.DataTables.CharacterData characterData = null;
						string characterGoldValue = string.Empty;
						// If the showable character is missing from the table, the gold value
						// stays empty and the text is formatted without a number.
						charactersTable.Characters.TryGetValue(currentBattlePass.ShowableCharacter, out characterData);
						if(characterData != null)
						{
							characterGoldValue = Root.Instance.Localization.FormatNumber(characterData.CompensationGoldValue);
						}
						
						fields = new object[] { characterName , characterGoldValue};
						break;
					case 5:
						fields = new object[] { battlePassTheme, eventTitle };
						break;
					case 6:
						if (!hasPassiveLivesReward)
						{
							// Without a passive life reward, slots 0 to 5 use keys 1 to 6, slot 6
							// takes key 8, and slot 7 is hidden, so key 7 is never shown.
							++indexDesc;
							fields = new object[] { battlePassTheme };
						}
						break;
					default:
						break;
				}
				descriptionChild.HtmlText = Root.Instance.Localization.FormatString("UI.BattlePassInfoDesc" + indexDesc, fields);

				// Each text sits at the running posY with its tick 58 px lower, and the next text
				// starts 16 px below this text's height. For example, with no passive reward and a
				// text 40 px tall, the text is at 100, its tick at 158, and the next text at 156.
				descriptionChild.Y = posY;
				iconChild.Y = posY + 58;
				posY = descriptionChild.Y + descriptionChild.TextHeight + 16;
			}

			timer.Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.Right, 16f);

			var title = eventTitle;
			textTitle.AntiSpillType = AntiSpillType.Yellow;
			textTitle.HtmlText = Root.Instance.Localization.FormatString(title);

			// The gap is measured in this menu's coordinates, from the bottom of the image to the
			// top of the close button; taller content is reduced to fit that gap and is then
			// centred in it.
			float maxHeight = this.btnClose.GetBounds(this).Top - this.battlePassImage.GetBounds(this).Bottom;
			if (this.content.Height > maxHeight)
			{
				this.content.Height = maxHeight;
			}

			FlashTools.VerticalCenterDisplayObject(this.content, this.battlePassImage, this.btnClose);
			// The handler is removed in OnRemovedFromStage or by the handler itself.
			this.EnterFrame += this.BuyBattlePassInfo_EnterFrame;
			StartShowAnimation();
		}

		private void StartShowAnimation()
		{
			// Subscribing to the close tap only in the completion callback stops a tap from
			// starting the hide while the show is still running.
			FlashTools.StartShowAnimation(new List<DisplayObject> { textTitle, timer, battlePassImage, stars }, 
				new List<DisplayObject> { content, btnClose},
				() => btnClose.TouchTap += BtnClose_TouchTap
			);
		}

		private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// Detaching first means further taps during the hide cannot start a second hide or a
			// second pop.
			btnClose.TouchTap -= BtnClose_TouchTap;
			StartHideAnimation();
		}

		/// <summary>
		/// This is also called from OnAddedToStage when there is no event; in that case the hide
		/// runs without a show having played.
		/// </summary>
		private void StartHideAnimation()
		{
			FlashTools.StartHideAnimation(new List<DisplayObject> { textTitle, timer, battlePassImage, stars },
				new List<DisplayObject> { content, btnClose },
				() =>
				{
					Root.Instance.MenuStack.Pop();
				}
			);
		}

		protected override void OnRemovedFromStage(object sender, EventArgs e)
		{
			base.OnRemovedFromStage(sender, e);
			this.EnterFrame -= this.BuyBattlePassInfo_EnterFrame;
		}

		private void BuyBattlePassInfo_EnterFrame(object sender, EventArgs e)
		{
			// If the screen has left the stage, the handler detaches and does nothing more.
			if (this.Stage == null)
			{
				this.EnterFrame -= this.BuyBattlePassInfo_EnterFrame;
				return;
			}
			var timeManager = Root.GetGlobalComponent<TimeManager>();
			var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();

			// When the event is inactive the value stays zero, so the label shows a zero duration
			// and the check below detaches the handler.
			var timerEndTime = TimeSpan.Zero;
			if (battlePassDataProvider.IsEventActive)
			{
				timerEndTime = timeManager.GetRemainingServerTime(battlePassDataProvider.GetEventEndTime());
			}
			timer.Label = Root.Instance.Localization.FormatDuration(timerEndTime, maxNumberOfUnits: 2);

			// Once the remaining time reaches zero, updates stop and the label keeps its last
			// value.
			if (timerEndTime <= TimeSpan.Zero)
			{
				this.EnterFrame -= this.BuyBattlePassInfo_EnterFrame;
			}
		}
	}
}
