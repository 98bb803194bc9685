/*
 * Rewards a player by milestones: each milestone needs a token count, and the score from
 * GetScoreSafe decides how many are reached and which reward applies now. ReadTemplate sorts the
 * milestones by requirement after loading, and the current-reward lookup depends on that order.
 */
namespace Game.SocialEvents.Rewarding
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Game.Rewards;
	using Game.SocialEvents.TemplateReaders;
	using Newtonsoft.Json.Linq;
	
	
	public class AdvantageRewarding : EventRewarding
	{
		[Milestones("", SEMTemplateAttribute.EventTemplateType.AppendList, typeof(MilestoneData), null)]
		public List<MilestoneData> Milestone { get; private set; }

		public bool HasProgress => Progress > 0;

		/// <summary>
		/// Counts reached milestones; with thresholds 10, 25, 50 and a score of 30 this gives 2.
		/// </summary>
		public int Progress => Milestone.Count(r => r.RequiredTokens <= GetScoreSafe());

		/// <summary>
		/// An empty milestone list counts as completed, since 0 &gt;= 0.
		/// </summary>
		public override bool IsCompleted => Progress >= Milestone.Count;

		internal override sealed void ReadTemplate(JToken template)
		{
			base.ReadTemplate(template);
			// Ascending order lets LastOrDefault below return the highest reached milestone.
			Milestone.Sort((MilestoneData a, MilestoneData b) =>  a.RequiredTokens - b.RequiredTokens);
		}

		protected override void CopyProgressFrom(EventRewarding other)
		{
		}

		public IReadOnlyList<QuantifiedReward> GetCurrentProgressReward()
		{
			// With thresholds 10, 25, 50 and a score of 30 this picks the 25 milestone; below 10
			// it is null and an empty list is returned.
			MilestoneData milestoneData = Milestone.LastOrDefault(m => m.RequiredTokens <= GetScoreSafe());
			return milestoneData?.Reward ?? new List<QuantifiedReward>();
		}

		public override bool HasUncheckedRewards()
		{
			return false;
		}

		public class MilestoneData : ISEMTemplateReadable
		{
			[SEMTemplate("_condition", SEMTemplateAttribute.EventTemplateType.Integer, null, "sub.condition")]
			public int RequiredTokens { get; private set; }

			[SEMTemplate("_reward", SEMTemplateAttribute.EventTemplateType.MultiList, typeof(QuantifiedReward), "sub.award")]
			public List<QuantifiedReward> Reward { get; private set; }

			bool ISEMTemplateReadable.ParseFromSEM(JToken jToken)
			{
				TemplateReader.Populate(jToken, this);
				return true;
			}
		}
	}
}
