/*
 * Defines a Bundle inventory item, and Parse creates a new one only for the exact id "Bundle".
 */
using Game.Items;

namespace Game.Rewards
{
    public class Bundle : InventoryItemBase
    {
        const string kId = "Bundle";
        public override string Id => kId;

        #region Item type parsing

        public static Bundle Parse(string resourceName) => resourceName == kId ? new Bundle() : null;
        #endregion

    }
}
