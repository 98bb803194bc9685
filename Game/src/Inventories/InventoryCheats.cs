/*
 * Debug-menu commands, each tagged Debug("Inventory"), that edit the global Inventory directly.
 * Where a parameter carries DebugMethodParam, its string matches the name of a property here that
 * maps menu labels to argument values. Some commands also report the change with a
 * TypedNetworkMessage. Others, such as RemoveCharacter and ResetHammers, only change local state.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Boosters;
using Game.DataTables;
using Game.Items;
using Game.Online;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Newtonsoft.Json.Linq;

namespace Game.Inventories
{
    public static class InventoryCheats
    {
        private static World World => GameApplication.Instance.World;
        
        [Debug("Inventory")]
        public static void RemoveCharacter([DebugMethodParam("CheatCharacters")] CharacterData character)
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            inventory.RemoveItem(character);
        }
        
        /// <summary>
        /// Maps each enabled character's Id to its data. The whole expression is null when no
        /// CharacterDataTable component exists.
        /// </summary>
        public static Dictionary<string, object> CheatCharacters => World.GetGlobalComponent<CharacterDataTable>()?.EnabledCharacters.ToDictionary(ch => ch.Id, ch => (object)ch);

        
        [Debug("Inventory")]
        public static void RemoveAllCharacters()
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            // The keys are copied into a list first so the loop does not enumerate the collection
            // it removes from. RemoveAllItem raises no events here.
            var characterItems = inventory.Items.Keys.OfType<CharacterData>().ToList();
            for (int i = 0; i < characterItems.Count(); ++i)
            {
                inventory.RemoveAllItem(characterItems.ElementAt(i));
            }
        }

        /// <summary>
        /// Grants one of every character in the table, not only the enabled ones. It skips
        /// characters already owned so their counts stay as they are, then sends the cheat message
        /// with a zero payload.
        /// </summary>
        [Debug("Inventory")]
        public static void GiveAllCharacters()
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            var allCharacters = World.GetGlobalComponent<CharacterDataTable>().Characters.Values;

            foreach (var c in allCharacters)
            {
                if (!inventory.HasItem(c))
                {
                    inventory.AddItem(c);
                }
            }
            TypedNetworkMessage<object>.Send(ENetworkMessageType.CHEAT_ADD_ALL_CHARACTERS, 0);
        }
        
        /// <summary>
        /// An owned character is taken down by one and added back, so a count of 3 goes to 2 and
        /// returns to 3 while both item events fire. An unowned one just gains one, and an unknown
        /// id does nothing.
        /// </summary>
        [Debug("Inventory")]
        public static void UnlockMinnie()
        {
            var inventory = World.GetGlobalComponent<Inventory>();

            var allCharacters = World.GetGlobalComponent<CharacterDataTable>().Characters.Values;
            var minnieCharacter = allCharacters.FirstOrDefault(characterData => characterData.Id == "C_Minnie");

            if (minnieCharacter != null)
            {
                if (inventory.HasItem(minnieCharacter))
                {
                    inventory.RemoveItem(minnieCharacter);
                }

                inventory.AddItem(minnieCharacter);
            }

        }

        /// <summary>
        /// Builds a new label-to-amount map on each read. Negative values go through AddItem's
        /// subtraction path and can remove a booster entry.
        /// </summary>
        private static Dictionary<string, object> CheatSmallAmounts => new Dictionary<string, object>()
        {
            {"1", 1},
            {"5", 5},
            {"10", 10},
            {"100", 100},
            {"-1", -1},
            {"-5", -5},
            {"-10", -10},
            {"-100", -100},
        };

        [Debug("Inventory")] public static void AddBoosterBomb([DebugMethodParam("CheatSmallAmounts")] int amount) { AddItem(new BoosterBomb(), amount); }
        [Debug("Inventory")] public static void AddBoosterRocket([DebugMethodParam("CheatSmallAmounts")] int amount) { AddItem(new BoosterRocket(), amount); }
        [Debug("Inventory")] public static void AddBoosterDiscoBall([DebugMethodParam("CheatSmallAmounts")] int amount) { AddItem(new BoosterDiscoBall(), amount); }

        /// <summary>
        /// Clears four booster kinds but not the skill charge, rearrange, row clearer or column
        /// clearer ones, then sends the cheat message.
        /// </summary>
        [Debug("Inventory")]
        public static void RemoveAllBoosters()
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            inventory.RemoveAllItem(new BoosterBomb());
            inventory.RemoveAllItem(new BoosterRocket());
            inventory.RemoveAllItem(new BoosterDiscoBall());
            inventory.RemoveAllItem(new BoosterHammer());
            TypedNetworkMessage<object>.Send(ENetworkMessageType.CHEAT_REMOVE_ALL_BOOSTERS, 0);
        }

        [Debug("Inventory")] public static void AddBoosterHammer([DebugMethodParam("CheatSmallAmounts")] int amount) { AddItem(new BoosterHammer(), amount); }
        [Debug("Inventory")] public static void AddBoosterSkillCharge([DebugMethodParam("CheatSmallAmounts")] int amount) { AddItem(new BoosterSkillCharge(), amount); }
        [Debug("Inventory")] public static void AddBoosterRearrange([DebugMethodParam("CheatSmallAmounts")] int amount) { AddItem(new BoosterRearrange(), amount); }
        [Debug("Inventory")] public static void AddBoosterRowClearer([DebugMethodParam("CheatSmallAmounts")] int amount) { AddItem(new BoosterRowClearer(), amount); }
        [Debug("Inventory")] public static void AddBoosterColumnClearer([DebugMethodParam("CheatSmallAmounts")] int amount) { AddItem(new BoosterColumnClearer(), amount); }
        
        /// <summary>
        /// Clears hammers locally only; no network message is sent.
        /// </summary>
        [Debug("Inventory")] public static void ResetHammers()
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            inventory.RemoveAllItem(new BoosterHammer());
        }

        /// <summary>
        /// Updates the local inventory first, then sends the item Id and the signed amount as JSON,
        /// for example {"item": id, "amount": -5} for a removal of five.
        /// </summary>
        public static void AddItem(IInventoryItem item, int amount = 1)
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            inventory.AddItem(item, amount);

            var jsonObject = new JObject
            {
                {"item", item.Id},
                {"amount", amount}
            };
            TypedNetworkMessage<JToken>.Send(ENetworkMessageType.CHEAT_ADD_ITEM, jsonObject);
        }
    }
}
