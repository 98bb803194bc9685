/*
 * Defines the battle pass as an inventory item with the fixed id "SideProgressBattlePass". A
 * single lazily created instance is shared and returned by Parse. Using the item asks the
 * BattlePassDataProvider to purchase the battle pass.
 */
using Game.Items;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Rewards
{
    public class BattlePassItem : InventoryItemBase
    {
        public override string Id => Name;
        public const string Name = "SideProgressBattlePass";

        #region Overrides

        public override bool CanUse()
        {
            return true;
        }

        private static BattlePassItem instance = null;
        public static BattlePassItem Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BattlePassItem();
                }
                return instance;
            }
        }

        #endregion

        #region Item type parsing

        /// <summary>
        /// The comparison is exact and case-sensitive: only "SideProgressBattlePass" yields the
        /// shared instance, and any other id gives null.
        /// </summary>
        public static BattlePassItem Parse(string itemId) => itemId == Name ? Instance : null;
        #endregion

        public override bool Use()
        {
            bool consumed = base.Use();
            // The purchase runs only when the base class reported the item as consumed.
            if (consumed)
            {
                var provider = GameApplication.Instance.World.GetGlobalComponent<SideProgress.BattlePass.BattlePassDataProvider>();
                provider.PurchaseBattlePass();
            }
            return consumed;
        }
    }
}
