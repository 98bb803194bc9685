/*
 * Scores level-challenge wins with a limited number of tries. When LevelChallengeLife reaches
 * zero, the score resets and a cooldown of ResetTime starts; when it ends, the run counter rises
 * and lives are topped up to NumberOfTries. RunNum, ConsecutiveLosses and the cooldown are
 * persisted through JSON, and subscriptions are grouped in two disposable holders that the remove
 * methods dispose and recreate.
 */
namespace Game.SocialEvents.Scoring
{
	using System;
	using System.Collections.Generic;
	using System.Reactive;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using Ixtarex.Engine;
	using Game.DataTables;
	using Newtonsoft.Json;
	using Game.Scripts.Events;
	using Game.Components;
	using Game.Cooldowns;
	using Game.Levels;
	using Game.Utils;

	public class TrialBasedLevelCompleteScoring : EventScoring
	{
		[EventTuning("_number_of_tries", SEMTemplateAttribute.EventTemplateType.Integer, null, null)]
		public int NumberOfTries { get; private set; }

		[EventTuning("_reset_time", SEMTemplateAttribute.EventTemplateType.Time, null, null)]
		public TimeSpan ResetTime { get; private set; }

		[JsonProperty("RunNum")]
		public int RunNum { get; private set; } = 0;

		[JsonProperty("ConsecutiveLosses")]
		public int ConsecutiveLosses { get; set; } = 0;

		[JsonProperty("Cooldown")]
		public Cooldown LifeCooldown
		{
			get => lifeCooldown;
			// Every non-null assignment, including one from JSON, subscribes to the cooldown's end
			// and registers it with CooldownManager. Both handles are stored in generalDisposables
			// so RemoveGeneralListeners releases them.
			private set
			{
				if (value != null)
				{
					
				}

				lifeCooldown = value;
				if (lifeCooldown != null)
				{
					IDisposable disposable = lifeCooldown.Ended.Subscribe(_ => CooldownEnded());
					IDisposable toDispose = CooldownManager.Register(lifeCooldown);

					CompositeDisposable generalDisposable = generalDisposables.Value;
					generalDisposable.Add(disposable);
					generalDisposable.Add(toDispose);
				}
			}
		}

		private LazyDisposable<CompositeDisposable> gameDisposables = new LazyDisposable<CompositeDisposable>();
		private LazyDisposable<CompositeDisposable> generalDisposables = new LazyDisposable<CompositeDisposable>();

		private World World => GameApplication.Instance.World;

		private EventManager EventManager => World.GetGlobalComponent<EventManager>();

		private CooldownManager CooldownManager => World.GetGlobalComponent<CooldownManager>();

		private TimeManager TimeManager => World.GetGlobalComponent<TimeManager>();

		private LifeManager LifeManager => World.GetGlobalComponent<LifeManager>();

		private PlayerSaveStorage PlayerSaveStorage => World.GetGlobalComponent<PlayerSaveStorage>();

		private IEnumerable<IDisposable> CreateGameSubscriptions()
		{
			var whenSucceededLevelFinished = WhenEventLevelFinished()
									.Where(a => a.Success)
									.Subscribe(a => AddScore(1));

			yield return whenSucceededLevelFinished;

			yield return WhenEventLevelFinished()
				.Subscribe(a => UpdateConsecutiveLosses(a.Success));
		}

		private IEnumerable<IDisposable> CreateGeneralSubscriptions()
		{
			yield return WhenLivesDepleted()
				.Subscribe(_ => StartCooldown());
		}

		/// <summary>
		/// Limits level-finish notifications to LevelChallenge levels for both scoring and the loss
		/// counter.
		/// </summary>
		private IObservable<LevelFinishedEventArgs> WhenEventLevelFinished()
		{
			return EventManager.WhenLevelFinished
						.Where(a => a.LevelInfo.Type == LevelType.LevelChallenge);
		}

		private void UpdateConsecutiveLosses(bool success)
		{
			// A win clears the streak and a loss extends it: loss, loss, win, loss leaves 1.
			if (success)
			{
				ConsecutiveLosses = 0;
			}
			else
			{
				ConsecutiveLosses++;
			}
		}

		protected override void RemoveGameListeners()
		{
			gameDisposables.Dispose();
			// A fresh holder replaces the disposed one so later subscriptions are not added to an
			// already disposed container.
			gameDisposables = new LazyDisposable<CompositeDisposable>();

			base.RemoveGameListeners();
		}

		protected override void RemoveGeneralListeners()
		{
			generalDisposables.Dispose();
			generalDisposables = new LazyDisposable<CompositeDisposable>();

			base.RemoveGeneralListeners();
		}

		private IObservable<Unit> WhenLivesDepleted()
		{
			// Fires only when the LevelChallengeLife amount changes and the count is then zero.
			return LifeManager.LifeAmountChanged
							  .Where(c => c == CurrencyType.LevelChallengeLife)
							  .Where(_ => LifeManager.NumberOfLives(CurrencyType.LevelChallengeLife) == 0)
							  .Select(_ => Unit.Default);
		}

		private void StartCooldown()
		{
			SetScore(0);

			// The cooldown runs from server time, and saving right away stores it together with
			// the reset score.
			LifeCooldown = new Cooldown(TimeManager.ServerNow, ResetTime);
			PlayerSaveStorage.SerializeAll();
		}

		private void CooldownEnded()
		{
			// Clears the backing field directly, skipping the setter, so no new subscription or
			// registration is made.
			lifeCooldown = null;
			RunNum++;

			RefillLives();
			PlayerSaveStorage.SerializeAll();
		}

		public void RefillLives()
		{
			long numberOfLives = LifeManager.NumberOfLives(CurrencyType.LevelChallengeLife);
			// Tops lives up to NumberOfTries: with 3 tries and 1 life it gains 2, and with 5 lives
			// Math.Max keeps it at 0.
			long amountOfLivesToRefillTo = Math.Max(0, NumberOfTries - numberOfLives);
			LifeManager.GainLife(CurrencyType.LevelChallengeLife, amountOfLivesToRefillTo, null);
		}

		private Cooldown lifeCooldown;
	}
}
