/*
 * Handles character rewards. The character always goes into the global Inventory first. The gold
 * compensation is then checked against the updated count, and when entitled the gold is granted
 * through the RewardFacade. A successful grant is reported to tracking with the character id
 * converted to the tracking enum. Parse looks the id up in the character data table.
 */
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Game.SaveData;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Tracking;
using System;

namespace Game.Rewards
{
    public class CharacterRewardManager : PermanentComponent<InventorySaveData>, IRewardManager
    {
        private RewardFacade RewardFacade => World.GetGlobalComponent<RewardFacade>();
        private IRewardManager Inventory => World.GetGlobalComponent<Inventory>();

        /// <summary>
        /// The amount is ignored, so one character is added per call.
        /// </summary>
        public bool Add(IReward reward, int amount = 1) => TryAddCharacter(reward);

        private bool TryAddCharacter(IReward reward)
        {
            if (reward is CharacterData characterData)
            {
                // The character must be added before the compensation check, because entitlement
                // needs an inventory count above 1. For example, owning one and receiving a second
                // gives a count of 2, which pays gold.
                Inventory.Add(reward);
                TryAddCharacterGoldCompensationReward(characterData);
                // Returns true for any character, whether or not compensation was paid.
                return true;
            }

            return false;

        }

        private bool TryAddCharacterGoldCompensationReward(CharacterData characterData)
        {
            var compensating = new CharacterGoldCompensating() { CharacterData = characterData };
            if (compensating.IsEntitledForCharacterGoldCompensation())
            {
                QuantifiedReward goldCompensationReward = compensating.CreateCharacterGoldCompensationReward();
                bool isSuccessful = RewardFacade.Add(goldCompensationReward);
                if (isSuccessful)
                {
                    TrackGoldCompensation(characterData.Id, goldCompensationReward.Amount);
                }
                // Returns true whenever entitled, even if RewardFacade.Add failed. Only tracking
                // depends on that success.
                return true;
            }

            return false;
        }

        #region Item type parsing

        IReward IRewardManager.Parse(string rewardName) => Parse(rewardName);

        public static CharacterData Parse(string itemId)
        {
            World world = GameApplication.Instance.World;
            CharacterDataTable templateProvider = world.GetGlobalComponent<CharacterDataTable>();
            // The TryGetValue result is ignored, so an unknown id leaves characterData at its
            // default, null.
            templateProvider.Characters.TryGetValue(itemId, out CharacterData characterData);
            return characterData;
        }
        #endregion

        private void TrackGoldCompensation(string compensatedCharacterId, int goldAmount)
        {
            GameTrackingComponent.ItemName itemName = new GameTrackingComponent.ItemName();
            // When the id names no enum member, TryParse fails and sets itemName to the enum's
            // default value.
            Enum.TryParse(compensatedCharacterId, out itemName);

            Game.Tracking.DataClasses.CurrencyItemIncomeArgs incomeArgs = new Game.Tracking.DataClasses.CurrencyItemIncomeArgs()
            {
                income_criteria = GameTrackingComponent.IncomeCriteria.CHARACTER_COMPENSATION,
                income_source = GameTrackingComponent.IncomeSource.CHARACTER_COMPENSATION,
                income_step = 0,
                progress_index = TrackingHelperFunctions.GetPlayerProgress(),
                gold_earned = goldAmount,
                compensated_character = itemName
            };

            World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(incomeArgs);
        }
    }
}
