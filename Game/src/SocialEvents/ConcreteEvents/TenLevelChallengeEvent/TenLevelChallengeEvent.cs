/*
 * Declares the ten-level challenge social event. It uses trial-based level-complete scoring and
 * milestone rewards, and exposes downloadable-content and display data. Tuned properties name the
 * levels file, the mandatory DLCs, the theme and the main character. OnInit loads the levels file
 * into LevelChallengeLevelDataTable. Static debug actions adjust LevelManager's LevelChallenge
 * line and every trial-based scoring among the SEM component's valid events, keeping the two in
 * step.
 */
namespace Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent
{
    using System.Collections.Generic;
    using System.Linq;

    using DataTables;
    using Rewarding;
    using Scoring;

    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Diagnostics;
    using Game.Tracking;
    using Levels;
    using Rewards;
    using Ixtarex.Util;

    public class TenLevelChallengeEvent
        : SocialEvent<TrialBasedLevelCompleteScoring, MilestoneRewarding>
        , IHasIrisAsset
        , IDownloadableContent
		, IShowableEventContent
	{
		private static LevelManager LevelManager 
            => GameApplication.Instance.World.GetGlobalComponent<LevelManager>();

		private static SEMComponent SemComponent 
            => GameApplication.Instance.World.GetGlobalComponent<SEMComponent>();
		
		/// <summary>
		/// Re-queried on every access. Valid events whose scoring is not
		/// TrialBasedLevelCompleteScoring are skipped.
		/// </summary>
		private static IEnumerable<TrialBasedLevelCompleteScoring> AllScoring
			=> SemComponent
				.ValidEvents
				.Select(e => e.GetScoring())
				.OfType<TrialBasedLevelCompleteScoring>();

		[Debug("Events")]
		public static void GainLevelChallengeProgress()
		{
			if (LevelManager.HasNextLevel(LevelType.LevelChallenge))
			{
				var levelLine = LevelManager.LevelLines[LevelType.LevelChallenge];
				levelLine.LevelsCompleted += 1;

				AllScoring.ForEach(s => s.AddScore(1, true, true));
			}
		}

		[Debug("Events")]
		public static void LoseLevelChallengeProgress()
		{
			// The guard reads LevelManager.LevelsCompleted, while the decrement below applies to
			// the LevelChallenge line. Every trial-based score is then set one lower.
			if (LevelManager.LevelsCompleted > 0)
			{
				var levelLine = LevelManager.LevelLines[LevelType.LevelChallenge];
				levelLine.LevelsCompleted -= 1;

				AllScoring.ForEach(s => s.SetScore(s.Score - 1, true));
			}
		}

		[Debug("Events")]
		public static void StopLevelChallengeCooldown()
		{
			// Ends the life cooldown of every trial-based scoring at once.
			AllScoring.ForEach(s => s.LifeCooldown.End());
		}

		[EventTuning("_title", SEMTemplateAttribute.EventTemplateType.Text, null, null)]
		public MultilingualString Title { get; private set; }

		[EventTuning("_levels_file", SEMTemplateAttribute.EventTemplateType.PlainText, null, null)]
		public string LevelsFile { get; private set; }

		[EventTuning("_mandatory_dlc", SEMTemplateAttribute.EventTemplateType.PlainText, null, null)]
		public string MandatoryDlc { get; private set; }

		[EventTuning("_theme", SEMTemplateAttribute.EventTemplateType.PlainText, null, null)]
		public string Theme { get; private set; }

		[EventTuning("_main_character_id", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(QuantifiedReward), null)]
		public QuantifiedReward MainCharacter { get; private set; }

		[EventTuning("_event_status_bg", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath), null)]
		public IrisAssetPath EventStatusBg { get; private set; }

		public string EventTitle => this.Title;
		public string UIEventId => "TenLevelChallenge";
		public bool IsBattlePass => false;
		/// <summary>
		/// Uses the id of the tuned main character reward. MainCharacter must be set before this is
		/// read.
		/// </summary>
		public string ShowableCharacter => this.MainCharacter.Reward.Id;
		public string CollectibleTag => this.Scoring.ScoreIndicatorTag;
		/// <summary>
		/// Fixed at 1 item per level.
		/// </summary>
		public int CollectedAmountInLevel => 1;

		public bool IsEligibleForMultiplier => this.Scoring.IsEligibleForScoreMultiplier();
		public bool HasScoreMultiplier => this.Scoring.HasScoreMultiplier;

		/// <summary>
		/// Has no EventTuning attribute, and nothing shown here assigns it.
		/// </summary>
		public IrisAssetPath MainScreenBg { get; private set; }

		public override int RequiredLevel
		{
			get { return 0; }
		}

		IEnumerable<string> IDownloadableContent.MandatoryDlcs
        {
            get
            {
                // Splits the tuned comma list and trims each entry. Example: "a, b" gives "a" and
                // "b". A null MandatoryDlc gives an empty sequence.
                return this.MandatoryDlc?.Split(',').Select(dlc => dlc.Trim()) ?? Enumerable.Empty<string>();
            }
        }

		IEnumerable<string> IDownloadableContent.AdditionalDlcs => Enumerable.Empty<string>();

        protected override void CopyProgressFrom(
            SocialEvent<TrialBasedLevelCompleteScoring, MilestoneRewarding> other) { }

        internal override GameTrackingComponent.IncomeSource GetTrackingIncomeSource() 
            => GameTrackingComponent.IncomeSource.TEN_LEVEL_CHALLENGE;

        internal override GameTrackingComponent.TleType GetTrackingTleType()
            => GameTrackingComponent.TleType.TENLEVELCHALLENGE;

        protected override void OnInit()
		{
			// NOTE: not a mistake that World can be null. Server is currently being initialised with null World
			// but this has to be here to be safe
			// (event reward's ability to show up correctly is based on correct dlc being downloaded before event init)
			var world = GameApplication.Instance.World;
			// Loads the tuned levels file into the level-challenge data table during init. With a
			// null world, nothing is loaded.
			world?
				.GetGlobalComponent<LevelChallengeLevelDataTable>()
				.Load(this.LevelsFile);
		}
	}
}
