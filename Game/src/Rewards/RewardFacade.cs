/*
 * Passes reward parsing and granting to every other active IRewardManager, collected at start. The
 * first manager that returns a reward or reports success wins, so enumeration order decides
 * priority. Names ending in "Tutorial" are handled as their base name.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;

namespace Game.Rewards
{
	public class RewardFacade : Component, IRewardManager
	{
		private IRewardManager[] rewardManagers;
		
		public IReward Parse(string rewardName)
		{
			// Null or empty names give null without asking any manager.
			if (string.IsNullOrEmpty(rewardName)) return null;

			rewardName = AsNonTutorialVariant(rewardName);

			foreach (IRewardManager rewardManager in rewardManagers)
			{
				IReward reward = rewardManager.Parse(rewardName);
				

				if (reward != null) return reward;
			}

			return null;
		}

		/// <summary>
		/// The property name is the reward name and its value the amount, cast to int. This returns
		/// null for unknown names.
		/// </summary>
		public QuantifiedReward Parse(JProperty rewardProperty)
		{
			QuantifiedReward rewardAndParams = null;

			IReward reward = Parse(rewardProperty.Name);
			if (reward != null)
			{
				rewardAndParams = new QuantifiedReward(reward, (int)rewardProperty.Value);
			}

			return rewardAndParams;
		}

		/// <summary>
		/// Expects a JSON object whose children are properties; unknown reward names are dropped.
		/// </summary>
		public List<QuantifiedReward> ParseQuantifiedRewards(JToken rewardsArray)
		{
			return rewardsArray.Cast<JProperty>()
			                   .Select(Parse)
			                   .Where(r => r != null)
			                   .ToList();
		}

		public bool Add(QuantifiedReward reward)
		{
			return Add(reward.Reward, reward.Amount);
		}

		public bool Add(IReward reward, int amount)
		{
			if (reward == null) return false;

			foreach (IRewardManager rewardManager in rewardManagers)
			{
				bool success = rewardManager.Add(reward, amount);

				if (success) return true;
			}

			return false;
		}

		/// <summary>
		/// This returns the parsed reward even when no manager accepted it.
		/// </summary>
		public IReward Add(string rewardName, int amount = 1)
		{
			IReward reward = Parse(rewardName);
			if (reward != null)
			{
				Add(reward, amount);
			}

			return reward;
		}

		public override void OnStart()
		{
			// Excluding itself stops Parse and Add from recursing into this facade. This must run
			// before any Parse or Add.
			rewardManagers = World.EnumerateActiveComponents<IRewardManager>()
			                      .Where(x => x != this)
			                      .ToArray();
		}

		/// <summary>
		/// For example, "CoinsTutorial" becomes "Coins".
		/// </summary>
		private string AsNonTutorialVariant(string rewardName)
		{
			if (rewardName.EndsWith("Tutorial"))
			{
				rewardName = rewardName.Substring(0, rewardName.LastIndexOf("Tutorial"));
			}

			return rewardName;
		}
	}
}
