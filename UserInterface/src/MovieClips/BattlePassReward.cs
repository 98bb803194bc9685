/*
 * Shows one battle pass reward slot and lets the player claim it. SetupItem only stores the reward
 * and two flags and subscribes to AddedToStage. The visual work waits until the control is on
 * stage. There, the handler builds the icon, amount, background, lock and tick, and hooks the tap
 * handlers. Claiming marks the reward claimed, pushes a reward screen and hides the claim button.
 */
using System.Linq;
using System.Collections.Generic;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

using UserInterface.Components;

using Game.Components;
using System;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Rewards;
using UserInterface.Screens.RewardSummaries;
using UserInterface.Screens;
using Game.Utils;
using Ixtarex.Templates;
using Game.SideProgress.BattlePass;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class BattlePassReward : Control
	{
		public MovieClip bg;
		public Textfield textAmount;
		public MovieClip fx;
		public IconCurrencies icon;
		public MovieClip iconLock;
		public MovieClip iconTick;
		public UIButton btnClaim;

		private bool showClaim;
		private bool showGoldLock;

		public Reward battlePassReward { get; private set; }
		public QuantifiedReward reward { get; private set; }

		public GameObject goldLockObject { get; private set; }

		public void SetupItem(Reward battlePassReward, bool showClaim, bool showGoldLock)
		{
			this.battlePassReward = battlePassReward;
			this.showClaim = showClaim;
			this.showGoldLock = showGoldLock;

			textAmount.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.CheckReferenceHeight | Ixtarex.Engine.UI.Flash.Text.AntiSpillType.HeightFit;

			// The fields set above are read only when this handler runs, after the control reaches
			// the stage.
			AddedToStage += BattlePassReward_AddedToStage;
		}

		private void BattlePassReward_AddedToStage(object sender, EventArgs e)
		{
			// Unsubscribing first makes the setup run once, even if the control is later added to
			// a stage again.
			AddedToStage -= BattlePassReward_AddedToStage;

			reward = battlePassReward.GetQuantifiedReward();

			FlashTools.ShowReward(reward.Reward, icon, null, false);
			icon.Y = -42f;

			btnClaim.LabelID = "UI.Claim";

			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.DOWNLOADABLE)
			{
				var rewardName = reward.Reward.ToString();
				var qualitySettings = Root.GetGlobalComponent<GamePerformanceOptionApplier>();

				// On the downloadable platform at VfxQuality 1, a reward whose string contains
				// that text gets its icon at Y 35 instead of -42.
				if (qualitySettings.VfxQuality == 1 && rewardName.Contains("C_Sally"))
				{
					icon.Y = 35f;
				}
			}

			FlashTools.SetRewardAmount(textAmount, reward.Reward, reward.Amount);
			// Free rewards use the "free" frame and child clip; any other reward uses the "extra"
			// frame and stops the "gold" child.
			bool isFreeReward = battlePassReward is FreeReward;
			bg.GotoAndStop(isFreeReward ? "free" : "extra");
			(bg.GetChildByName(isFreeReward ? "free" : "gold") as MovieClip).Stop();

			if (showGoldLock)
			{
				// The lock template loads into iconLock, which stays visible, so a tap on this
				// slot shows the pass-locked text.
				goldLockObject = FlashTools.LoadTemplate(iconLock, "Templates/UIParticles/EventPassGoldLock.tx", 1.5f, true, 150f, 0, FlashTools.DisplayAlign.FIT, true, false);
				goldLockObject.UseStencilTest();
				var goldLockClips = goldLockObject.AllComponents.OfType<EmbeddedAnimatorComponent>().ToList();
				// Each animator jumps to the end of the close clip without looping, so the lock
				// appears already closed instead of playing its animation.
				goldLockClips.ForEach((a) => { a.Loop = false; a.CurrentClipName = "close_goldlock"; a.Time = a.CurrentClipLength; });
				goldLockObject.GetChildByName("fx_event_battlePass_goldLock", false).Enabled = false;
			}
			else
			{
				iconLock.Visible = false;
			}

			// The tick shows only for a reward already in the Claimed state.
			iconTick.Visible = battlePassReward.State == RewardState.Claimed;

			btnClaim.Visible = showClaim;

			if (battlePassReward is ExtraReward)
			{
				FlashTools.LoadTemplate(bg, "Templates/UIParticles/EventPassReward.tx", null, false, 150f, 0, FlashTools.DisplayAlign.FIT, true, false, true);
			}

			btnClaim.TouchTap += BtnClaim_TouchTap;
			TouchTap += BattlePassReward_TouchTap;
		}

		private void BattlePassReward_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// The lock is checked first, so a gold-locked reward shows the pass message even when
			// its tier is also unreached; the tier message needs an Unlocked state with no claim
			// button shown.
			if (iconLock.Visible)
			{
				ShowFloatingText(touchEvent, "UI.EventFloatingTextPassLocked");
			}
			else if (battlePassReward.State == RewardState.Unlocked && !btnClaim.Visible)
			{
				ShowFloatingText(touchEvent, "UI.EventFloatingTextTierLocked");
			}
		}

		private void ShowFloatingText(TouchEventArgs touchEvent, string locId)
		{
			Root.Instance.ShowFloatingText(touchEvent.StagePos, Root.Instance.Localization.FormatString(locId));
		}

		private void BtnClaim_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// Input is disabled before the claim and before the reward screen is pushed.
			FlashTools.DisableUiInput(true);
			battlePassReward.Claim();

			RewardScreen rewardScreen = RewardScreenFactory.CreateFromData(new Data
			{
				Rewards = new List<QuantifiedReward>() { reward },
				TitleId = "UI.TLETierComplete"
			});
			Root.Instance.MenuStack.Push(rewardScreen);

			// Removing the handler and hiding the button stops this control from claiming the same
			// reward twice.
			btnClaim.TouchTap -= BtnClaim_TouchTap;
			btnClaim.Visible = false;
			iconTick.Visible = true;
		}
	}
}
