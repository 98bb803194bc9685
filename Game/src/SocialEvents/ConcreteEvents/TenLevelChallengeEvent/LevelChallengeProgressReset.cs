/*
 * Sets the completed-level count of the LevelChallenge level line back to zero in two cases: on
 * joining an event with TrialBasedLevelCompleteScoring, and when level-challenge lives run out.
 * Both subscriptions are created in OnStart and held in one CompositeDisposable, which OnStop
 * disposes.
 */
namespace Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent
{
	using System;
	using System.Reactive;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;

	using Components;
	using DataTables;
	using Game.Levels;
	using Ixtarex.Engine;
	using Scoring;

	[ComponentSystem(ComponentSystemCreationMode.Off)]
	public class LevelChallengeProgressReset : Component
	{
		private SEMComponent SEMComponent 
			=> this.World.GetGlobalComponent<SEMComponent>();

		private LevelManager LevelManager
			=> this.World.GetGlobalComponent<LevelManager>();

		private LifeManager LifeManager
			=> this.World.GetGlobalComponent<LifeManager>();

		private System.IDisposable disposables;

		public override void OnStart()
		{
			// Both triggers lead to the same reset, so joining an event and running out of lives
			// have the same effect on progress.
			this.disposables = new CompositeDisposable
			{
				this.WhenParticipatedInLevelChallengeEvent().Subscribe(_ => this.ResetProgress()),
				this.WhenLivesDepleted().Subscribe(_ => this.ResetProgress()),
			};
		}

		public override void OnStop()
		{
			this.disposables?.Dispose();
		}

		private IObservable<Unit> WhenParticipatedInLevelChallengeEvent()
		{
			return this
				.SEMComponent
				.ParticipatedSocialEvent
				.Select(e => e.GetScoring())
				.OfType<TrialBasedLevelCompleteScoring>()
				.Select(_ => Unit.Default);
		}

		private IObservable<Unit> WhenLivesDepleted()
		{
			// Passes only changes to LevelChallengeLife, and only when that count then reads
			// exactly 0. Changes to other currencies, or changes that leave lives above zero, do
			// nothing.
			return this
				.LifeManager
				.LifeAmountChanged
				.Where(c => c == CurrencyType.LevelChallengeLife)
				.Where(_ => this.LifeManager.NumberOfLives(CurrencyType.LevelChallengeLife) == 0)
				.Select(_ => Unit.Default);
		}

		private void ResetProgress()
		{
			// Only the level line's counter is reset here. Event scores are not touched by this
			// component.
			this.LevelManager.LevelLines[LevelType.LevelChallenge].LevelsCompleted = 0;
		}
	}
}
