/*
 * Shows a life balance together with a time or status text, refreshed on every Ticker tick. Init
 * stores which life currency to track, sets the icon and visibility for it, loads the balance and
 * subscribes to the tick. Each tick, UpdateLife picks one display in order of precedence. A
 * level-challenge life shows a cooldown or a count. Otherwise, infinite lives show their remaining
 * time, missing lives show the time to the next one, and full lives show a status string. The add
 * button's visibility also gates CanEnter, so tapping only redirects to the out-of-lives screen
 * while that button shows.
 */
using System;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Game.DataTables;
using Game.Tracking;
using Game.Components;
using Game.SocialEvents;
using Game.SocialEvents.Scoring;
using UserInterface.Components;
using UserInterface.Screens;

namespace UserInterface.MovieClips
{
	[HasFastAccess]
	public class TopbarSlotLife : TopbarSlot
	{
		/// <summary>
		/// Requires the add button to be visible and the top menu's type to be absent from
		/// disabledOn.
		/// </summary>
		protected override bool CanEnter => buttonAdd.Visible && !disabledOn.Contains(Root.Instance.MenuStack.Top.GetType());

		private readonly Type[] disabledOn = { typeof(LotteryWheel) };
		
		public MovieClip bg;

		public UIButton buttonAdd;
		public UITextField textTime;
		public MovieClip infinity;
		public bool ShouldUpdate { get; set; } = true;
		CurrencyType LifeType = CurrencyType.Invalid;

		public TopbarSlotLife()
			: base(GameTrackingComponent.UiAction.IAP_BAR_LIVES_TAPPED)
		{ }

		public void Init(CurrencyType lifeType)
		{
			LifeType = lifeType;
			switch (lifeType)
			{
				case CurrencyType.SideProgressEventLife:
					icon.GotoAndStop("TLELife");
					IsAmountVisible = true;
					DisableUpdating = false;
					break;
				case CurrencyType.LevelChallengeLife:
					icon.GotoAndStop("LevelChallengeLife");
					// Level-challenge lives hide the amount, infinity marker and add button, and
					// economy updates ignore them.
					DisableUpdating = true;
					IsAmountVisible = false;
					Label = string.Empty;
					infinity.Visible = false;
					bg.GotoAndStop(1);
					buttonAdd.Visible = false;
					break;
				default:
					icon.GotoAndStop("Life");
					IsAmountVisible = true;
					DisableUpdating = false;
					break;
			}
			// Must follow the assignment of LifeType, because InitValue reads the balance of that
			// currency.
			InitValue(Root.GetGlobalComponent<Economy>());

			// Removing before adding keeps the handler attached only once when Init is called
			// repeatedly.
			Ticker.Instance.Tick -= Instance_Tick;
			Ticker.Instance.Tick += Instance_Tick;
		}

		protected override void OnTouchTap(object sender, TouchEventArgs touchEvent)
		{
			(Root.Instance.MenuStack.Top as UIMenu)?.Redirect(new Screens.OutOfLives.Redirection(LifeType));
		}

		public override void Dispose()
		{
			base.Dispose();
			// Detaches from the global Ticker so it stops calling a disposed slot.
			Ticker.Instance.Tick -= Instance_Tick;
		}

		protected override void Economy_OnCurrencyChanged(CurrencyType currency, long amount)
		{
			if (LifeType != CurrencyType.LevelChallengeLife && currency == LifeType)
			{
				SetAmount(amount, false);
			}
		}

		protected override void InitValue(Economy economy, bool instant = true)
		{
			if (LifeType != CurrencyType.LevelChallengeLife)
			{
				SetAmount(economy.GetBalance(LifeType), instant);
			}
		}

		private void Instance_Tick(object sender, EventArgs e)
		{
			UpdateLife();
		}

		public void UpdateLife()
		{
			LifeManager lifeManager;
			// When refresh is off, the slot is off stage or there is no LifeManager, only the
			// label toggle at the end runs.
			if (ShouldUpdate && Stage != null && (lifeManager = Root.GetGlobalComponent<LifeManager>()) != null)
			{
				int remainingSeconds;
				if (LifeType == CurrencyType.LevelChallengeLife)
				{
					// Uses the first valid social event whose scoring is trial-based. If there is
					// none, the text is left unchanged.
					var trialScoring = Root.GetGlobalComponent<SEMComponent>()
						.ValidEvents.Select(e => e.GetScoring())
						.OfType<TrialBasedLevelCompleteScoring>()
						.FirstOrDefault();

					if (trialScoring != null)
					{
						// An active cooldown shows the server time until its end. Otherwise, the
						// current level-challenge life count is shown.
						if (trialScoring.LifeCooldown != null)
						{
							var timeToBeFullTimeSpan = Root.GetGlobalComponent<TimeManager>().GetRemainingServerTime(trialScoring.LifeCooldown.EndTime);
							SetTime(Root.Instance.Localization.FormatDuration(timeToBeFullTimeSpan));
						}
						else
						{
							var amount = lifeManager.NumberOfLives(CurrencyType.LevelChallengeLife);
							SetTime(Root.Instance.Localization.FormatMoney(amount));
						}
					}
				}
				else if (lifeManager.HasInfiniteLives(LifeType))
				{
					remainingSeconds = lifeManager.RemainingInfiniteLivesTimeSeconds(LifeType);
					infinity.Visible = true;
					Time totalTime = Time.FromSeconds(remainingSeconds);
					SetTime(Root.Instance.Localization.FormatDuration(totalTime));
					bg.GotoAndStop(1);
					buttonAdd.Visible = false;
				}
				else if (lifeManager.MissingLives(LifeType) > 0)
				{
					// The cast truncates, so 59.8 seconds becomes 59.
					remainingSeconds = (int)lifeManager.GetRemainingTimeUntilLifeGeneration(LifeType).TotalSeconds;
					infinity.Visible = false;
					Time totalTime = Time.FromSeconds(remainingSeconds);
					// SetTime sets the add button from currentAmount first, and the branch below
					// then overrides it for this tick.
					SetTime(Root.Instance.Localization.FormatDuration(totalTime));
					if (lifeManager.NumberOfLives(LifeType) > 0)
					{
						bg.GotoAndStop(1);
						buttonAdd.Visible = false;
					}
					else
					{
						bg.GotoAndStop(0);
						buttonAdd.Visible = true;
					}
				}
				else
				{
					SetTime(Root.Instance.Localization.FormatString("UI.LivesFull"));
					infinity.Visible = false;
					bg.GotoAndStop(1);
					buttonAdd.Visible = false;
				}
			}
			// Hides the amount whenever the infinity marker shows, even when the refresh above was
			// skipped.
			LabelSprite.Visible = !infinity.Visible;
		}

		public void SetTime(string s)
		{
			textTime.Label = s;
			if (LifeType != CurrencyType.LevelChallengeLife)
			{
				// Shows the add button only when the base slot's displayed amount is zero.
				buttonAdd.Visible = currentAmount == 0;
			}
		}
	}
}
