/*
 * Runs a screen for a three-milestone progress event, with a character, a bag template, a progress
 * bar with a score cursor, milestone ticks, a countdown and reward tooltips. When the screen is
 * added to the stage, input is disabled, layout is applied, assets load in the background and the
 * bar and ticks are set up. Then a show animation runs. When it ends, the screen either plays the
 * progress animation and claims unclaimed rewards, shows the first milestone tooltip when the
 * score is zero, or simply re-enables input. The cancellation objects cts and tcts are created on
 * add and fired on removal, so pending delays, loads and the tick tween stop when the screen
 * leaves. Per-frame handlers refresh the countdown and, during the bar fill, keep the cursor on
 * the bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MovieClips;
using Game;
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Rewards;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Game.Utils;
using UserInterface.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Util;

namespace UserInterface.Screens
{
	public class ProgressEventScreen : UIMenu
	{
		public TemplateBg							bg;
		public Textfield							textTitle;
		public Textfield							textDesc;
		public UIProgressBar						progressBar;
		public Textfield							textProgress_0;
		public Textfield							textProgress_1;
		public Textfield							textProgress_2;
		public MovieClip							iconTick_0;
		public MovieClip							iconTick_1;
		public MovieClip							iconTick_2;
		public ProgressEventCursor					cursor;
		public MovieClip							render;
		public MovieClip							renderBags;
		public MovieClip							hitzoneBags;
		public UITimer								timer;
		public UIButton								btnPlay;
		public UIButton								btnClose;

		private List<DisplayObject>					topObjects;
		private List<DisplayObject>					bottomObjects;
		private List<DisplayObject>					buttonObjects;
		private List<object>						fadeObjects;
		private GameObject							minnieObject;
		private ChestContentTooltipBubble			tooltip;
		private GameObject							bagObject;

		private readonly ProgressEvent				progressEvent;
		private CancellationTokenSource				cts;
		private TweenCancellationToken				tcts;

		public ProgressEventScreen(ProgressEvent progressEvent)
		{
			this.progressEvent = progressEvent;
			// The == true turns a null from the ?. chain into false. So Play is hidden when max
			// progress is reached, when there is no LevelManager, or when it reports no playable
			// level.
			btnPlay.Visible = !this.progressEvent.Rewarding.MaxProgressReached() && Root.GetGlobalComponent<LevelManager>()?.HasPlayableLevel() == true;
		}

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			// Input stays disabled until the show-animation callback re-enables it. This happens
			// directly, or after the delayed tooltip in the zero-score branch.
			FlashTools.DisableUiInput(true, Name);

			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
			Topbar.Instance.Hide(true);
			Anchor(HorizontalAnchor.Center, 0);
			btnPlay.Anchor(VerticalAnchor.Bottom, 228);

			// btnPlay is anchored first because OnResize centers render between textDesc and
			// btnPlay.
			OnResize(null, null);
			// The tokens must exist before ShowCharacter and ShowBags, which pass cts.Token to
			// their loads.
			cts = new CancellationTokenSource();
			tcts = new TweenCancellationToken();
			ShowCharacter();
			// bagObject stays null until this load finishes. ShowProgressAnimation reads it only
			// after a 500 ms delay plus the bar fill time.
			MoreAsync.FireAndForgetTask(ShowBags());

			textTitle.HtmlText	= Root.Instance.Localization.FormatString(progressEvent.Title);
			textDesc.HtmlText	= Root.Instance.Localization.FormatString(progressEvent.Description);

			btnPlay.LabelID		= "UI.Play";
			btnClose.TouchTap	+= BtnClose_TouchTap;
			btnPlay.TouchTap	+= BtnPlay_TouchTap;
			hitzoneBags.TouchTap += Bags_TouchTap;

			InitProgress();

			EnterFrame			+= ProgressEventScreen_EnterFrame;

			topObjects			= new List<DisplayObject> { textTitle, textDesc, timer };
			bottomObjects		= new List<DisplayObject> { render, renderBags, cursor, progressBar, textProgress_0, textProgress_1, textProgress_2, iconTick_0, iconTick_1, iconTick_2 };
			buttonObjects		= new List<DisplayObject> { btnPlay, btnClose };
			fadeObjects			= new List<object> { bg.gameObject };

			FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
			{
				// A null from AllUnclaimedRewards makes the lifted comparison false, so that case
				// falls through to the score checks.
				if (progressEvent.Rewarding.AllUnclaimedRewards?.Count() > 0)
				{
					MoreAsync.FireAndForgetTask(ShowProgressAnimation());
				}
				else if (progressEvent.Scoring.Score == 0)
				{
					// With no score yet, the tooltip for milestone 0 opens after one second to
					// show the first reward.
					TweenFactory.DelayedCall(1000, p =>
					{
						InitToolTip(0);
						FlashTools.DisableUiInput(false, Name);
					});
				}
				else
				{
					FlashTools.DisableUiInput(false, Name);
				}
			});
		}

		private void ShowCharacter()
		{
			var	charaDataTable	= Root.GetGlobalComponent<CharacterDataTable>();
			// The loaded object is kept in minnieObject for the celebrate animation. If the
			// callback gets null, minnieObject stays null and the celebrate step is skipped by its
			// ?. call.
			var characterData	= charaDataTable.Characters["C_MinnieVacation"];
			var chara			= FlashTools.LoadCharacterAsyncAndContinueWith(render, characterData, false, null, (go, b) =>
			{
				minnieObject = go;
				go?.GetComponent<CharacterAnimationController>()
					.ForceAnimation("pose_show", 0, true);
			}, cts.Token);
			MoreAsync.FireAndForgetTask(chara);
		}
		
		private async Task ShowBags()
		{
			bagObject = await FlashTools.LoadTemplateAsync(renderBags, "Templates/UIParticles/ProgressEventBags.tx", null, false, 0f,0f, cts.Token);
			// All three text effects start disabled. ShowProgressAnimation enables only the one
			// for the milestone just reached.
			bagObject.GetChildByName("node_fx_text_01", true).Enabled = false;
			bagObject.GetChildByName("node_fx_text_02", true).Enabled = false;
			bagObject.GetChildByName("node_fx_text_03", true).Enabled = false;
		}

		protected override void OnResize(object sender, EventArgs e)
		{
			base.OnResize(sender, e);
			// Only render is recentered. Every item in the moved array then gets the same Y delta,
			// so it keeps its offset from render. For example, if render goes from 400 to 430,
			// each item moves down by 30.
			var old		= render.Y;
			FlashTools.VerticalCenterDisplayObject(render, textDesc, btnPlay);

			old			= render.Y - old;
			var moved	= new DisplayObject[] { progressBar, iconTick_0, iconTick_1, iconTick_2, hitzoneBags, renderBags, textProgress_0, textProgress_1, textProgress_2 };
			foreach (var item in moved)
			{
				item.Y	+= old;
			}
		}

		private async Task ShowProgressAnimation()
		{
			// A cancelled delay throws an OperationCanceledException, and
			// ThrowIfCancellationRequested checks again after each await. The empty catch ends the
			// sequence quietly when the screen is removed mid-animation.
			try
			{
				var cancellationToken = cts.Token;
				await Task.Delay(500, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				minnieObject?.GetComponent<CharacterAnimationController>().PlayCelebrate(false);

				// InitProgress set the bar to the previous milestone. Assigning the real score
				// here starts the fill, and the delay below waits FillDuration for it to finish.
				progressBar.Value	= GetProgressBarValue(progressEvent.Scoring.Score);
				// While the bar fills, the cursor follows the mask top every frame. The handler is
				// removed once the fill delay ends.
				EnterFrame			+= ProgressEventScreen_ProgressBarValueChange;
				FlashTools.AnimateTint(cursor, 500, 0, uint.MaxValue);

				await Task.Delay((int)progressBar.FillDuration, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				EnterFrame			-= ProgressEventScreen_ProgressBarValueChange;

				cursor.Label		= progressEvent.Scoring.Score.ToString();
				cursor.Y			= progressBar.msk.GetBounds(this).Top;

				var progress		= progressEvent.Rewarding.Progress;
				// Progress counts reached milestones from 1, so Progress 2 enables
				// node_fx_text_02. After the decrement it reveals iconTick_1 and hides
				// textProgress_1.
				var fx				= bagObject.GetChildByName("node_fx_text_0" + progress, true);
				fx.Enabled			= true;
				var animator		= fx.GetChildByName("fx_lc_item_UI_impact").GetComponent<EmbeddedAnimatorComponent>();
				animator.Time		= 0;
				// The effect hides itself when its clip raises the clipEnd event.
				animator.EventHandlers += (sender, e) =>
				{
					if (e.Name == "clipEnd")
					{
						fx.Enabled	= false;
					}
				};
				await Task.Delay(200, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				progress--;
				var iconTick		= GetChildByName("iconTick_" + progress) as MovieClip;
				var textProgress	= GetChildByName("textProgress_" + progress) as Textfield;
				iconTick.Visible	= true;
				textProgress.Visible = false;
				// The tick grows from 20% scale and zero alpha with a bounce. tcts lets removal
				// stop the tween.
				iconTick.From(500, new TweenProperties(new { ScaleX = 0.2f, ScaleY = 0.2f, Alpha = 0f }, 0, Bounce.EaseOut), tcts);
				await Task.Delay(1000, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				ClaimAllUnclaimedRewards();
			}
			catch (OperationCanceledException)
			{
			}
		}

		private void ClaimAllUnclaimedRewards()
		{
			// All unclaimed reward groups are flattened into one sequence for the summary screen
			// pushed below.
			var unclaimedRewards = progressEvent.Rewarding.AllUnclaimedRewards.SelectMany(unclaimedRewards => unclaimedRewards.Select(reward => reward));
			progressEvent.Rewarding.ClaimAllUnclaimedRewards();
			
			var rewardScreen = RewardSummaries.RewardScreenFactory.CreateFromData(new Screens.RewardSummaries.Data
			{
				EntryId = ProgressEvent.EntryId,
				Rewards = unclaimedRewards.CombineRewards().ToList(),
				TitleId = "UI.ClaimUnclaimedRewards"
			});
			Root.Instance.MenuStack.Push(rewardScreen);
		}

		private void Bags_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			var top		= hitzoneBags.GetBounds(Stage).Top;
			var bottom	= hitzoneBags.GetBounds(Stage).Bottom;
			var tap		= touchEvent.StagePos.Y;

			// A tap at the top edge gives 0 and one at the bottom edge gives 1. Floor(p*3) splits
			// this into thirds, and 2 minus that maps the top third to milestone 2 and the bottom
			// third to milestone 0. A tap at 0.5 gives floor(1.5)=1, so index 1.
			var percentage = (tap - top) / (bottom - top);
			var index = 2 - (int)GameMath.Floor(percentage * 3);
			InitToolTip(index);
		}
		
		private void InitToolTip(int index)
		{
			// Only one tooltip exists at a time, so the previous one is detached and disposed.
			if (tooltip != null)
			{
				tooltip.Parent?.RemoveChild(tooltip);
				tooltip.Dispose();
				tooltip = null;
			}

			var x = renderBags.GetBounds(this).Center.X;
			// Tooltips for higher milestones sit higher, matching the tap mapping. With Height
			// 300, index 0 gives Y-75 and index 2 gives Y-275.
			var y = renderBags.Y - renderBags.Height / 3f * (index + 0.75f);
			tooltip = FlashTools.CreateRewardToolTip(progressEvent.Rewarding.Milestone.ElementAt(index).Reward, x, y, true);
			AddChild(tooltip);
		}

		private void BtnPlay_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			Redirect(new LevelIntro.Redirection());
		}

		private void ProgressEventScreen_EnterFrame(object sender, EventArgs e)
		{
			var timeManager = Root.GetGlobalComponent<TimeManager>();
			// The countdown shows zero when progressEvent is null.
			var remainingTime = TimeSpan.Zero;
			if (progressEvent != null)
			{
				remainingTime = timeManager.GetRemainingServerTime(progressEvent.EndTime); 
			}
			timer.Label = Root.Instance.Localization.FormatDuration(remainingTime, 2);
		}

		/// <summary>
		/// Each of the first three milestones owns a third of the bar, filled in proportion between
		/// the previous threshold and its own. With thresholds 10, 30 and 60 and score 20:
		/// milestone 0 is passed (1/3), then (20-10)/(30-10)*1/3 = 1/6 is added, giving 0.5. A
		/// score of 60 or more gives 1.
		/// </summary>
		private float GetProgressBarValue(int score)
		{
			const float progressBarPartValue	= 1f / 3f;
			var value							= 0f;
			var lastRequireTokens				= 0f;
			for (int i = 0; i < 3; i++)
			{
				var requireTokens = progressEvent.Rewarding.Milestone.ElementAt(i).RequiredTokens;
				if (score < requireTokens)
				{
					value			+= (score - lastRequireTokens) / (requireTokens - lastRequireTokens) * progressBarPartValue;
					break;
				}

				value				+= progressBarPartValue;
				lastRequireTokens	= requireTokens;
			}
			return value;
		}

		private void InitProgress()
		{
			var unclaimedRewards	= progressEvent.Rewarding.AllUnclaimedRewards?.Count() > 0;
			int score				= progressEvent.Scoring.Score;

			if (unclaimedRewards)
			{
				// With unclaimed rewards, the bar starts at the milestone before the newest
				// reached one, so the animation can play the last step. Progress 2 starts at
				// milestone 0's tokens, and Progress 1 gives index -1 and starts at 0.
				var incompleteStep	= progressEvent.Rewarding.Progress - 2;
				if (incompleteStep >= 0 && incompleteStep < progressEvent.Rewarding.Milestone.Count)
				{
					score			= progressEvent.Rewarding.Milestone.ElementAt(incompleteStep).RequiredTokens;
				}
				else
				{
					score			= 0;
				}
			}

			progressBar.SetInitValue(GetProgressBarValue(score));

			cursor.Label			= score.ToString();
			cursor.Y				= progressBar.msk.GetBounds(this).Top;

			for (int i = 0; i < 3; i++)
			{
				var iconTick		= GetChildByName("iconTick_" + i) as MovieClip;
				var textProgress	= GetChildByName("textProgress_" + i) as Textfield;
				var requireTokens	= progressEvent.Rewarding.Milestone.ElementAt(i).RequiredTokens;
				// When rewards are unclaimed, the newest milestone still shows its token text, and
				// its tick is revealed by the animation. With Progress 2 and unclaimed rewards,
				// only iconTick_0 shows.
				var showText		= progressEvent.Rewarding.Progress - (unclaimedRewards ? 1 : 0) > i;
				iconTick.Visible	= showText;
				textProgress.Visible = !showText;
				textProgress.HtmlText = requireTokens.ToString();
			}
		}

		private void ProgressEventScreen_ProgressBarValueChange(object sender, EventArgs e)
		{
			cursor.Y = progressBar.msk.GetBounds(this).Top;
		}

		private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			FlashTools.DisableUiInput(true, Name);

			// tooltip may be null when none was opened. It is added so that an open tooltip fades
			// with the rest of the screen.
			fadeObjects.Add(tooltip);
			FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
			{
				Root.Instance.MenuStack.Remove(this);
			});
		}

		protected override void OnRemovedFromStage(object sender, EventArgs e)
		{
			base.OnRemovedFromStage(sender, e);
			// Both handlers are unsubscribed here. Removing a handler that was never added has no
			// effect.
			EnterFrame -= ProgressEventScreen_EnterFrame;
			EnterFrame -= ProgressEventScreen_ProgressBarValueChange;
			// Cancelling cts ends pending delays and loads. Invoking tcts stops the tick tween
			// that was given that token.
			cts?.Cancel();
			tcts?.Invoke();
		}

		/// <summary>
		/// The back key acts on the close button, so it follows the same hide-and-remove path.
		/// </summary>
		public override InteractiveObject BackKeyHandler
		{
			get
			{
				return btnClose;
			}
		}
	}
}
