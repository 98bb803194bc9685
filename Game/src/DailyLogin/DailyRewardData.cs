/*
 * Holds one parsed daily reward: the server's week, day and week type, the gifts granted, and
 * image descriptors for this week and possibly the next. RewardImageData reads a descriptor of the
 * form name#amount.
 */
using System.Collections.Generic;

using Game.Rewards;

namespace Game.DailyLogin
{
	public class DailyRewardData
	{
		public int Week { get; set; }
		public int Day { get; set; }
		public int WeekType { get; set; }
		public List<QuantifiedReward> Gifts { get; set; } = new List<QuantifiedReward>();
		public List<RewardImageData> CurrentWeekRewards { get; set; }
		public List<RewardImageData> NextWeekRewards { get; set; }
	}

	public class RewardImageData
	{
		public string ImageName { get; private set; }
		public int Amount { get; private set; } = 0;
		public bool IsBundle { get; private set; } = false;

		public RewardImageData(string RewardImageData)
		{
			// Any descriptor containing Bundle, anywhere and case-sensitively, becomes a bundle
			// image with Amount 0.
			if (RewardImageData.Contains("Bundle"))
			{
				IsBundle = true;
				ImageName = "Bundle";
			}
			else
			{
				string[] rewardInfo = RewardImageData.Split('#');

				// Without exactly one '#', ImageName stays null and Amount 0; "Coins#x" gives
				// Amount 0.
				if (rewardInfo.Length == 2)
				{
					ImageName = rewardInfo[0];

					int.TryParse(rewardInfo[1], out int amount);
					Amount = amount;
				}
			}
		}
	}
}
