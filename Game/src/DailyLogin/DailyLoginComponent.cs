/*
 * Runs the daily login reward. On entering the main menu it asks the server for a reward, but only
 * if the feature is enabled and the player has completed enough levels. When a reply passed to
 * HandleDailyRewardMessage carries a gifts object, it is parsed into a DailyRewardData: each gift
 * is added through the reward facade and reported to tracking, and the week's reward images are
 * built from the data table. The result is kept in RewardData and announced through
 * OnRewardAcquired until ClaimReward clears it. OnStop relies on the event manager fetched in
 * OnStart, so OnStart must run first.
 */
using Game.DataTables;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.Inventories;
using Game.Rewards;
using Game.Online;
using Game.Scripts.Events;
using Game.Levels;
using Game.Tracking.DataClasses;
using Game.Tracking;
using Game.Tutorials;

using Newtonsoft.Json.Linq;

namespace Game.DailyLogin
{
	[ComponentAttribute("DailyLoginComponent")]
	public class DailyLoginComponent : Component
	{
		public event EventHandler OnRewardAcquired;

		public DailyRewardData     RewardData { get; private set; }

		private EventManager eventManager;

		public override void OnStart()
		{
			eventManager = World.GetGlobalComponent<EventManager>();

			eventManager.OnEnterMainMenu += EnteredMainMenu;
		}

		public override void OnStop()
		{
			eventManager.OnEnterMainMenu -= EnteredMainMenu;
		}

		private void EnteredMainMenu(EnterMainMenuEventArgs args)
		{
			HandleDailyLogin();
		}

		//Daily Reward Request
		private void CheckDailyReward()
		{
			TypedNetworkMessage<object>.Send(ENetworkMessageType.CHECK_DAILY_REWARD, 0);
		}

		public void HandleDailyLogin()
		{
			if(World.GetGlobalComponent<Features>().IsDailyLoginEnabled)
			{
				var requiredLevel = World.GetGlobalComponent<ConfigDataTable>().Config.DailyRewardRequiredLevel;
				// With no entries in the save's completed-level list the count is taken as 0
				// without asking LevelManager; for example, required level 3 with 5 levels
				// completed sends the check.
				long levelCompleted = (World.GetGlobalComponent<PlayerSave>().SaveData.LevelsCompleted.Count < 1)
					? 0 
					: World.GetGlobalComponent<LevelManager>().LevelsCompleted;

				if (requiredLevel <= levelCompleted)
				{
					CheckDailyReward();
				}
			}
		}

		public void HandleDailyRewardMessage(NetworkMessage msg)
		{
			var jsonData            = ((MessageJsonParam)msg).Value;
			// Only a reply whose JSON object has a gifts key is treated as a reward, and any other
			// reply is ignored; the cast expects the value to be a JObject.
			bool gifts = ((JObject)jsonData).ContainsKey("gifts");

			if (gifts)
			{
				var rewardData      = ParseDayReward((MessageJsonParam)msg);
				AcquireReward(rewardData);
				// Runs after ParseDayReward has already added the gifts, so the counter rises once
				// per rewarded reply.
				World.GetGlobalComponent<PlayerSave>().SaveData.DirtinessCounter++;

            }
        }
		
        private void AcquireReward(DailyRewardData rewardData)
		{
			RewardData = rewardData;

			if (OnRewardAcquired != null)
			{
				OnRewardAcquired(this, EventArgs.Empty);
			}
		}

		public void ClaimReward()
		{
			// RewardData then stays null until the next rewarded reply.
			RewardData = null;
		}

		private DailyRewardData ParseDayReward(MessageJsonParam msgJson)
		{
			var dailyRewardData = new DailyRewardData();

			dailyRewardData.Week = (int)msgJson.Value["week"];
			dailyRewardData.Day = (int)msgJson.Value["day"];
			dailyRewardData.WeekType = (int)msgJson.Value["week_type"];

			var dailyRewards = msgJson.Value["gifts"];
			var rewardFacade = World.GetGlobalComponent<RewardFacade>();

			// Each property of gifts maps a reward id to an amount; ids that don't parse to a
			// reward with a non-empty Id are dropped.
			foreach (var property in dailyRewards)
			{
				var pro = (JProperty)property;
				var reward = rewardFacade.Parse(pro.Name);
				
				if(reward != null && !string.IsNullOrEmpty(reward.Id))
				{
					dailyRewardData.Gifts.Add(new QuantifiedReward(reward, (int)pro.Value));
				}
			}

			// Day is zero-based and the step counts days overall from 1: week 2, day 3 gives 2*7 +
			// 4 = 18.
			int income_step = (dailyRewardData.Week * 7 + (dailyRewardData.Day + 1));
			// Gifts enter the inventory here, during parsing, before AcquireReward stores the
			// data.
			SaveRewardsToInventory(dailyRewardData.Gifts, income_step);

			dailyRewardData.CurrentWeekRewards = GetWeekRewards(dailyRewardData.Week);
			List<RewardImageData> nextWeekRewards = null;
			// On a week's last day (Day 6) the next week's images are loaded too; on any other day
			// NextWeekRewards is null.
			if ((dailyRewardData.Day + 1) == 7)
			{
				nextWeekRewards = GetWeekRewards(dailyRewardData.Week + 1);
			}

			dailyRewardData.NextWeekRewards = nextWeekRewards;

			return dailyRewardData;
		}

		public List<RewardImageData> GetWeekRewards(int week)
		{
			List<RewardImageData> weekRewards = new List<RewardImageData>();
			DailyLoginDataTable dataTable = World.GetGlobalComponent<DailyLoginDataTable>();
			List < Game.DataTables.DailyRewardsWeek > currentWeek = null;

			// Weeks past the table's end reuse the last configured week, so with 4 weeks, week 5
			// shows index 3.
			if (week >= dataTable.DailyRewardsWeek.Count)
			{
				//Get last week data
				currentWeek = dataTable.DailyRewardsWeek.Last();
			}
			else
			{
				currentWeek = dataTable.DailyRewardsWeek[week];
			}

			foreach (var dailyRewards in currentWeek)
			{
				// When the main pool holds a character the player already owns, the alternate pool
				// and image are used instead.
				bool awardAltRewards = AwardAltReward(dailyRewards);

				List<QuantifiedReward> quantifiedRewards = QuantifiedReward.Convert(
					awardAltRewards ? dailyRewards.AltRewardPoolData : dailyRewards.RewardPoolData
				);

				// Add reward image data
				weekRewards.Add(
					new RewardImageData(
						awardAltRewards ? dailyRewards.AltReward : dailyRewards.Reward
					)
				);
			}

			return weekRewards;
		}

		private void SaveRewardsToInventory(List<QuantifiedReward> quantifiedRewards, int income_step = 0)
		{			
			foreach (var reward in quantifiedRewards)
			{
				// Tracking is sent only for rewards the facade reports as added.
				bool success = World.GetGlobalComponent<RewardFacade>().Add(reward);

                if (success)
                {
					GameTrackingComponent.ItemName itemName = default(GameTrackingComponent.ItemName);
					// An id that matches no ItemName member, ignoring case, leaves itemName at its
					// default value.
					Enum.TryParse(reward.Reward.Id, true, out itemName);

					CurrencyItemIncomeArgs incomeArgs = new CurrencyItemIncomeArgs();
					incomeArgs.item_name01 = itemName;
					incomeArgs.item_amount01 = reward.Amount;
					incomeArgs.progress_index = TrackingHelperFunctions.GetPlayerProgress();
					incomeArgs.income_source = GameTrackingComponent.IncomeSource.DAILY_REWARD;
					incomeArgs.income_criteria = GameTrackingComponent.IncomeCriteria.DAILY_LOGIN;
					incomeArgs.income_step = income_step;

					World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(incomeArgs);
				}
			}
		}

		private bool AwardAltReward(DailyRewardsWeek rewardData)
		{
			RewardFacade		rewardFacade	= World.GetGlobalComponent<RewardFacade>();
			Inventory			inventory		= World.GetGlobalComponent<Inventory>();
			bool				isNewCharacter	= false;

			// The check looks only at the main pool and stops at the first owned character.
			foreach (var rewardPool in rewardData.RewardPoolData)
			{
				IReward reward	= rewardFacade.Parse(rewardPool.Id);

				// Alt rewards will always be characters currently
				if(reward is CharacterData characterData && inventory.HasItem(characterData))
				{
					isNewCharacter = true;
					break;
				}
			}

			return isNewCharacter;
		}
	}
}
