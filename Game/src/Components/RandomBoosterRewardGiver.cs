/*
 * Grants random boosters as priced rewards and remembers the last one granted. The current booster
 * is stored only as its id in the online save data. The CurrentRandomBooster setter writes that
 * id, and OnStart rebuilds the booster from it. The overrides supply the reward giver's steps:
 * sending the use-token request, reading the booster from the reply, adding it and tracking it.
 * IsAvailable decides per level whether the reward may be offered.
 */
#pragma warning disable 649

using System;
using System.Threading.Tasks;
using Game.Boosters;
using Game.DataTables;
using Game.Inventories;
using Game.Items.AdTokens;
using Game.Levels;
using Game.Online;
using Game.Rewards;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components
{
    [Component("Components/RandomBoosterRewardGiver")]
    public class RandomBoosterRewardGiver : PricedRewardGiver<RandomBoosterToken, Booster>, IFastAccess
    {
        private RewardFacade rewardFacade;
        private OnlineOnlyComponent onlineOnly;
        private ConfigDataTable configDataTable;
        private Booster currentRandomBooster;
        
        public Booster CurrentRandomBooster
        {
            get => this.currentRandomBooster;
            private set
            {
                this.currentRandomBooster = value;
                // Setting null also clears the saved id.
                this.CurrentRandomBoosterId = value != null ? value.Id : null;
            }
        }

        private string CurrentRandomBoosterId
        {
            // Reads through onlineOnly, so it works only after OnStart has fetched that component.
            get => this.onlineOnly.SaveData.RandomRewards.RandomBooster;
            set => this.onlineOnly.SaveData.RandomRewards.RandomBooster = value;
        }

        public override void OnStart()
        {
            base.OnStart();
            this.rewardFacade = this.World.GetGlobalComponent<RewardFacade>();
            this.onlineOnly = this.World.GetGlobalComponent<OnlineOnlyComponent>();
            this.configDataTable = this.World.GetGlobalComponent<ConfigDataTable>();
            // Has to follow the onlineOnly lookup, because the saved id is read through it.
            this.CurrentRandomBooster = Booster.Parse(CurrentRandomBoosterId);
        }

        public void UseCurrentBooster()
        {
            // Marks the booster as used up, which also clears the saved id.
            this.CurrentRandomBooster = null;
        }
        
        public bool IsAvailable(LevelInfo level)
        {
            switch (level.Type)
            {
                case LevelType.Main:
                    // Main levels unlock at the configured level: with an unlock level of 10,
                    // level 9 gives false and level 10 gives true; side progress event levels
                    // never offer it and all other types always do.
                    return level.Number >= this.configDataTable.Config.RandomBoosterUnlockLevel;
                case LevelType.SideProgressEvent:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The request carries two zero arguments.
        /// </summary>
        protected override Task<NetworkMessage> SendUseTokenMessage() => TypedNetworkMessage<object>.SendRPC(ENetworkMessageType.USE_RANDOM_BOOSTER_TOKEN, 0, 0);
        
        protected override Booster ParseReward(NetworkMessage message)
        {
            Booster parsedReward = null;
            
			// Any reply other than a string parameter, or a string that does not parse to a
			// Booster, gives null.
			if (message is MessageStringParam stringParam)
			{
				var serializedReward = stringParam.Value;
				parsedReward = this.rewardFacade.Parse(serializedReward) as Booster;
			}
            
            return parsedReward;
        }

        protected override bool AddReward(Booster reward)
        {
            var adSuccessful = this.rewardFacade.Add(reward, 1);

            // The booster becomes current even when adding it fails.
            this.CurrentRandomBooster = reward;

            return adSuccessful;
        }

        protected override void TrackReward(Booster reward)
        {
            // Reports a single unit of the booster as an ad reward, with income_step fixed at 0.
            var gtd = new CurrencyItemIncomeArgs
            {
                item_name01 = TrackingHelperFunctions.GetItemName(reward.Id),
                item_amount01 = 1,
                progress_index = TrackingHelperFunctions.GetPlayerProgress(),
                income_source = GameTrackingComponent.IncomeSource.AD_REWARD,
                income_criteria = GameTrackingComponent.IncomeCriteria.AD_REWARD_CLAIMED,
                income_step = 0
            };
            this.World.GetGlobalComponent<GameTrackingComponent>()
                .OnCurrencyItemIncomes(gtd);
        }
    }
}
