/*
 * Shows up to three reward slots for the win streak event of its parent ButtonWinStreak. Each slot
 * is a reward clip, a glow clip and an effect clip, kept in parallel arrays by index. UpdateStatus
 * hides the whole icon when there is no event; otherwise it fills the slots from the event's
 * current progress rewards. AnimateHideBooster fades one slot out with a particle effect, and
 * ShowNext fades in the first hidden slot after refreshing progress.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Game.Rewards;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Aspects;
using Game.SocialEvents;

namespace UserInterface.MovieClips
{
	public class IconWinStreak : Control
	{
		public MovieClip render;
		public MovieClip reward_0;
		public MovieClip reward_1;
		public MovieClip reward_2;
		public MovieClip glow_0;
		public MovieClip glow_1;
		public MovieClip glow_2;
		public MovieClip effect_0;
		public MovieClip effect_1;
		public MovieClip effect_2;

		private Ixtarex.Engine.UI.Flash.Display.MovieClip[] rewardMcs;
		private Ixtarex.Engine.UI.Flash.Display.MovieClip[] glowMcs;
		private Ixtarex.Engine.UI.Flash.Display.MovieClip[] effectMcs;

		/// <summary>
		/// Null when the parent is not a ButtonWinStreak or has no event, and UpdateStatus then
		/// hides the icon.
		/// </summary>
		private WinStreakEvent winStreakEvent => (Parent as ButtonWinStreak)?.Event;

		static IconWinStreak()
		{
			//#NSAspects
		}

		public IconWinStreak()
		{
			// Slot i maps to reward_i, glow_i and effect_i; the loops index all three arrays by
			// rewardMcs.Length, so they must stay the same length.
			rewardMcs  = new MovieClip[] { reward_0, reward_1, reward_2 };
			glowMcs    = new MovieClip[] { glow_0, glow_1, glow_2 };
			effectMcs  = new MovieClip[] { effect_0, effect_1, effect_2 };
		}
		
		public void UpdateStatus()
		{
			if (winStreakEvent != null)
			{
				UpdateProgress();
				Visible = true;
			}
			else
			{
				Visible = false;
			}
		}

		private void UpdateProgress()
		{
			SetProgress(winStreakEvent.Rewarding.GetCurrentProgressReward());
		}

		public void SetProgress(IReadOnlyList<QuantifiedReward> rewards)
		{
			for (int i = 0; i < rewardMcs.Length; i++)
			{
				// ElementAtOrDefault yields null past the end of the list, so two rewards fill
				// slots 0 and 1 and hide slot 2.
				QuantifiedReward reward = rewards.ElementAtOrDefault(i);
				MovieClip rewardMc      = rewardMcs[i];
				MovieClip glowMc        = glowMcs[i];

				if (reward == null)
				{
					glowMc.Visible =
					rewardMc.Visible   = false;

					continue;
				}

				glowMc.Visible =
				rewardMc.Visible   = true;

				// The reward clip's frame is chosen by the reward's id.
				rewardMc.GotoAndStop(reward.Reward.Id);
			}
		}

		internal void AnimateHideBooster(int index, float delay)
		{
			MovieClip rewardMc = rewardMcs[index];
			MovieClip glowMc   = glowMcs[index];
			MovieClip effect   = effectMcs[index];

			var tweenProperties = new TweenProperties(new { Alpha = 0f }, delay)
			{
				OnStart = _ =>
				{
					// Only the tween for slot 0 plays the failure sound, so hiding every slot
					// plays it from one slot only.
					if (index == 0)
					{
						Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tle_event_failed");
					}
					
					FlashTools.LoadTemplate(effect, "Templates/UIParticles/WinStreakEventIconOff.tx");
				}
			};

			Tween.To(
				rewardMc,
				150f,
				tweenProperties
			);

			Tween.To(
				glowMc,
				150f,
				tweenProperties
			);
		}

		public void ShowNext()
		{
			int rewardIndex;
			for (rewardIndex = 0; rewardIndex < rewardMcs.Length; rewardIndex++)
			{
				// Slots fill from the front, so the first hidden slot is the next one to show; if
				// all three are visible, nothing happens.
				if (!rewardMcs[rewardIndex].Visible)
				{
					break;
				}
			}
			if (rewardIndex < rewardMcs.Length)
			{
				// Refreshes visibility and frames from the current rewards, and the chosen slot
				// then fades from alpha 0 to 1 over 150 tween time units.
				UpdateProgress();

				MovieClip rewardMc = rewardMcs[rewardIndex];
				MovieClip glowMc = glowMcs[rewardIndex];
				MovieClip effect = effectMcs[rewardIndex];

				var tweenProperties = new TweenProperties(null)
				{
					FromValues = new { Alpha = 0f },
					ToValues = new { Alpha = 1f }
				};

				Tween.To(
					rewardMc,
					150f,
					tweenProperties
				);

				Tween.To(
					glowMc,
					150f,
					tweenProperties
				);

				FlashTools.LoadTemplate(effect, "Templates/UIParticles/WinStreakEventIconOn.tx");
			}
		}
	}
}
