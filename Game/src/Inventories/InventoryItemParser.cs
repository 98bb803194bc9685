/*
 * Turns an id into an inventory item by trying each type's Parse in a fixed order and taking the
 * first non-null result, or null when none matches. ToStr maps back through the item's Id.
 */
using System;
using System.Linq;
using Game.Boosters;
using Game.Items;
using Game.Items.AdTokens;
using Game.Rewards;
using Game.Components.PiggyBank;
using System.Collections.Generic;

namespace Game.Inventories
{
    public static class InventoryItemParser
    {
        public static IInventoryItem FromStr(string itemId)
        {
            var parserList = new List<Func<string, IInventoryItem>>
            {
                Booster.Parse,
                CharacterRewardManager.Parse,
                AvatarRewardManager.Parse,
                LotteryToken.Parse,
                RandomBoosterToken.Parse,
                Bundle.Parse,
                PiggyBankItem.Parse,
                BattlePassItem.Parse,
            };

            // Select runs lazily, so parsers after the first match are never called. If two
            // parsers accept the same id, the earlier one wins.
            var inventoryItem = parserList.Select(parser => parser(itemId)).FirstOrDefault(item => item != null);
            return inventoryItem;
        }

        public static string ToStr(IInventoryItem item)
        {
            return item.Id;
        }
    }
}
