/*
 * An event button for the degrading win-streak event that shows the reward icon for current
 * progress and reloads it whenever the event's score changes. The constructor subscribes to the
 * current Event's ScoreChanged, if an Event exists, and OnEventChanged re-subscribes when a
 * different event arrives. The subscriptions live in the inherited disposables collection.
 * ShowScoreAnimation returns a completed false task. ShowReward reveals the icon with a particle
 * template and a bounce scale.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
	using System;
	using System.Threading.Tasks;
	using Game.SocialEvents.ConcreteEvents;
	using Ixtarex.Engine.UI.Animation;
	using Ixtarex.Util;
	using UserInterface.Screens;

	public class ButtonDegradingWinStreak : SocialEventButton<DegradingWinStreakEvent>
	{
		public Ixtarex.Engine.UI.Flash.Display.MovieClip hitzone;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip bg;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip iconReward;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip effectContainer;
		
		/// <summary>
		/// The latest ScoreChanged subscription is kept so that it can be taken back out of
		/// disposables on an event change.
		/// </summary>
		System.IDisposable scoreChanged;

		public override Task<bool> ShowScoreAnimation() => Task.FromResult(false);

		public ButtonDegradingWinStreak ()
		{
			StartUpdateStatusOnScoreChanged();

			this.EventChanged += OnEventChanged;
		}

		public override void Dispose()
		{
			base.Dispose();

			this.EventChanged -= OnEventChanged;
		}

		public void LoadIconReward() => CreateRewardIconLoader().LoadIcon();

		protected override void UpdateStatus() => LoadIconReward();

		void OnEventChanged(DegradingWinStreakEvent degradingWinStreakEvent)
		{
			StopUpdateStatusOnScoreChanged();

			StartUpdateStatusOnScoreChanged();
		}
		
		void StartUpdateStatusOnScoreChanged()
		{
			// With no event yet nothing is subscribed; OnEventChanged tries again once an event is
			// set.
			if (Event == null)
			{
				return;
			}

			scoreChanged = Event.Scoring.ScoreChanged.Subscribe(OnScoreChanged);
			disposables.Add(scoreChanged);
		}
		
		void StopUpdateStatusOnScoreChanged()
		{
			if (scoreChanged != null)
			{
				// The old subscription is removed from disposables before
				// StartUpdateStatusOnScoreChanged adds a new one.
				disposables.Remove(scoreChanged);
			}
		}
		
		private void OnScoreChanged(int score) => LoadIconReward();

		private Screens.DegradingWinStreakEventScreen.RewardIconLoader CreateRewardIconLoader()
		{
			// A new loader is built for each load, so it reads the progress reward at that moment
			// and uses the button's CancellationToken.
			var rewardIconLoader = new Screens.DegradingWinStreakEventScreen.RewardIconLoader()
			{
				Render = iconReward,
				QuantifiedRewards = Event.Rewarding.GetCurrentProgressReward(),
				CancellationToken = CancellationToken
			};

			return rewardIconLoader;
		}

		public void ShowReward(TweenCancellationToken tweenCancellationToken)
		{
			iconReward.Visible = true;
			
			FlashTools.LoadTemplate(effectContainer, "Templates/UIParticles/WinStreakEventIconOn.tx", null, false, 150, 0, FlashTools.DisplayAlign.FIT, true);
			
			// The icon scales from 0.4 to 1 over 500 with a bounce, and the caller's token can
			// cancel it.
			Tween.FromTo(iconReward, 500, new TweenProperties(null, 0, Easing.Bounce.EaseOut),
				new {ScaleX = 0.4f , ScaleY = 0.4f}, new {ScaleX = 1f, ScaleY = 1f}, tweenCancellationToken);
		}
	}
}
