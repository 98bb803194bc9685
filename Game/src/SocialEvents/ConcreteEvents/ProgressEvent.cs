/*
 * Declares a milestone-based social event and a console logger that dumps its state. ProgressEvent
 * takes its unlock level from ConfigDataTable and caps its score at the last milestone's token
 * requirement. ProgressEventLogger is given a ProgressEvent and a Header through its properties.
 * LogInfo then builds a multi-line report from private formatting properties, each of which reads
 * the event, its Scoring and its Rewarding. That report is written to standard output.
 */
namespace Game.SocialEvents.ConcreteEvents
{
	using System.Linq;
	using Game.SocialEvents.Scoring;
	using Game.SocialEvents.Rewarding;
	using Game.Tracking;
	using Ixtarex.Engine;
	using Game.DataTables;

	public class ProgressEvent : SocialEvent<LevelCompleteScoring, MilestoneRewarding>
	{
		/// <summary>
		/// Public static field, so any code can reassign the identifier.
		/// </summary>
		public static string EntryId = "ProgressEvent";

		[EventTuning("_title", SEMTemplateAttribute.EventTemplateType.Text, null, "title")]
		public MultilingualString Title { get; private set; }

		[EventTuning("_description", SEMTemplateAttribute.EventTemplateType.Text, null, "description")]
		public MultilingualString Description { get; private set; }

		public override int RequiredLevel
		{
			get
			{
				// Read from the global config table on every access, so a config change is seen at
				// the next read.
				return GameApplication.Instance.World.GetGlobalComponent<ConfigDataTable>().Config.ProgressEventRequiredLevel;
			}
		}

		protected override void OnInit()
		{
			// LastOrDefault yields null on an empty milestone list, and the cap then falls back to
			// -1. Example: milestones needing 5 and 12 tokens give MaxScore 12.
			Scoring.MaxScore = Rewarding.Milestone.LastOrDefault()?.RequiredTokens ?? -1;
		}

        protected override void CopyProgressFrom(SocialEvent<LevelCompleteScoring, MilestoneRewarding> other) { }

        internal override GameTrackingComponent.IncomeSource GetTrackingIncomeSource() 
            => GameTrackingComponent.IncomeSource.TLE_PROGRESS3MILLESTONE;

        internal override GameTrackingComponent.TleType GetTrackingTleType()
            => GameTrackingComponent.TleType.PROGRESS3MILLESTONE;
	}

    /// <summary>
    /// Formats a ProgressEvent's availability, score, claims, localized texts, milestones, rewards
    /// and activity into one text block for debugging.
    /// </summary>
    public class ProgressEventLogger
    {
        /// <summary>
        /// Resolved once, when the logger is constructed. A GameApplication world must therefore
        /// already exist at that point.
        /// </summary>
        private readonly Ixtarex.Engine.LocalizationComponent localization = GameApplication.Instance.World.GetGlobalComponent<LocalizationComponent>();


        public ProgressEvent ProgressEvent { get; set; }
        public string Header { get; set; }

        /// <summary>
        /// The header and the availability line are always written. Every other line dereferences
        /// ProgressEvent, so those lines are added only when it is set.
        /// </summary>
        public void LogInfo()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine(this.Header);

            builder.AppendLine(this.IsAvailable);
            if (this.ProgressEvent != null)
            {
                builder.AppendLine(this.Score);
                builder.AppendLine(this.ClaimsCount);
                builder.AppendLine(this.Title);
                builder.AppendLine(this.Description);
                builder.AppendLine(this.ScoreMilestones);
                builder.AppendLine(this.Rewards); 
                builder.AppendLine(this.AllUnclaimedRewards);
                builder.AppendLine(this.HasProgress);
                builder.AppendLine(this.Progress);
                builder.AppendLine(this.IsActiveOnCurrentLevel);
            }

            System.Console.WriteLine(builder.ToString());
        }

        private string IsAvailable => $"{nameof(ProgressEvent)} is available = {this.ProgressEvent != null}";
        private string Score => $"{nameof(ProgressEvent.Scoring.Score)} = {this.ProgressEvent.Scoring.Score}";
        private string ClaimsCount => $"{nameof(ProgressEvent.Rewarding.ClaimsCount)} = {this.ProgressEvent.Rewarding.ClaimsCount}";
        /// <summary>
        /// The tuned title is converted to string and then to LocId so the localization component
        /// can format it. Description below uses the same path.
        /// </summary>
        private string Title => $"Title = {this.localization.FormatString((LocId)(string)this.ProgressEvent.Title)}";
        private string Description => $"Description = {this.localization.FormatString((LocId)(string)this.ProgressEvent.Description)}";
        private string HasProgress => $"{nameof(ProgressEvent.Rewarding.HasProgress)} = {this.ProgressEvent.Rewarding.HasProgress}";
        private string Progress => $"{nameof(ProgressEvent.Rewarding.Progress)} = {this.ProgressEvent.Rewarding.Progress}";
        /// <summary>
        /// Compares by reference the first running ProgressEvent on the current level with the
        /// logged one.
        /// </summary>
        private string IsActiveOnCurrentLevel => $"{nameof(IsActiveOnCurrentLevel)} = {GameApplication.Instance.World.GetGlobalComponent<EventActivity>().GetFirstRunningEventOnCurrentLevel<ProgressEvent>() == this.ProgressEvent}";
        private string ScoreMilestones => this.FormatCollection(nameof(ScoreMilestones), this.ProgressEvent.Rewarding.Milestone.Select(ms => ms.RequiredTokens));
        private string Rewards => this.Format2dCollection(nameof(Rewards), this.ProgressEvent.Rewarding.Milestone.Select(ms => ms.Reward));
        private string AllUnclaimedRewards => this.Format2dCollection(nameof(ProgressEvent.Rewarding.AllUnclaimedRewards), this.ProgressEvent.Rewarding.AllUnclaimedRewards);

        /// <summary>
        /// Formats each inner list as a comma-joined line. Example: [[a,b],[c]] named Rewards gives
        /// "Rewards =", then "a,b", then "c" on separate lines. An empty outer collection returns
        /// only "name =" with no trailing newline.
        /// </summary>
        private string Format2dCollection<T>(string name, System.Collections.Generic.IEnumerable<System.Collections.Generic.List<T>> collection)
        {
            if (!collection.Any())
            {
                return $"{name} =";
            }

            var formattedScoreMilestones = collection.Select(element => string.Join(",", element));
            return this.FormatCollection(name, formattedScoreMilestones);
        }

        /// <summary>
        /// Writes the name, then one element per line. An empty collection still leaves a newline
        /// after "name =", unlike the early return above.
        /// </summary>
        private string FormatCollection<T>(string name, System.Collections.Generic.IEnumerable<T> collection) => $"{name} =" + System.Environment.NewLine + string.Join(System.Environment.NewLine, collection);
    }
}
