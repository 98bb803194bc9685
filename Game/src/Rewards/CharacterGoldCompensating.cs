/*
 * Decides whether receiving a character earns gold compensation. This holds only when the
 * CharacterData has a positive CompensationGoldValue and the global Inventory holds more than one
 * of that character. The resulting reward is that value as Gold currency.
 */
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Ixtarex.Engine;

namespace Game.Rewards
{
    public class CharacterGoldCompensating
    {
        public CharacterData CharacterData { get; set; }

        public bool IsEntitledForCharacterGoldCompensation() => HasGoldCompensation() && HasMoreInInventory();

        public QuantifiedReward CreateCharacterGoldCompensationReward() => new QuantifiedReward(new Currency(CurrencyType.Gold), GetCompensationGoldValue());
        
        private int GetCompensationGoldValue() => HasGoldCompensation() ? this.CharacterData.CompensationGoldValue : 0;

        private bool HasGoldCompensation() => this.CharacterData != null && this.CharacterData.CompensationGoldValue > 0;

        /// <summary>
        /// The caller adds the character first, so a count of 2 means a duplicate.
        /// HasGoldCompensation runs before this, so a null CharacterData never reaches it.
        /// </summary>
        private bool HasMoreInInventory() => this.Inventory.AmountOf(this.CharacterData) > 1;

        private Inventory Inventory => GameApplication.Instance.World.GetGlobalComponent<Inventory>();
    }
}
