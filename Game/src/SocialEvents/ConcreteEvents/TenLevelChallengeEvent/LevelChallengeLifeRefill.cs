/*
 * Refills the lives of a trial-based scoring each time the SEM component reports participation in
 * a social event whose scoring is TrialBasedLevelCompleteScoring. OnStart subscribes and OnStop
 * disposes the subscription, so refills happen only between those two calls.
 */
namespace Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent
{
    using System;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using Ixtarex.Engine;

    using Scoring;

    [ComponentSystem(ComponentSystemCreationMode.Off)]
    public class LevelChallengeLifeRefill : Component
	{
		private SEMComponent SEMComponent 
			=> this.World.GetGlobalComponent<SEMComponent>();

		private System.IDisposable disposables;

		public override void OnStart()
		{
			this.disposables = new CompositeDisposable
			{
				this
					.WhenParticipatedInEvent()
					.Subscribe((TrialBasedLevelCompleteScoring s) => s.RefillLives())
			};
		}

		public override void OnStop()
		{
			this.disposables?.Dispose();
		}

		private IObservable<TrialBasedLevelCompleteScoring> WhenParticipatedInEvent()
		{
			// Scoring objects of any other type are dropped by OfType and trigger no refill.
			return this
				.SEMComponent
				.ParticipatedSocialEvent
				.Select(e => e.GetScoring())
				.OfType<TrialBasedLevelCompleteScoring>();
		}
	}
}
