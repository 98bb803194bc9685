/*
 * Inventory item with a fixed id; Parse yields a new instance for that exact id and null for any
 * other string.
 */
namespace Game.Items.AdTokens
{
    public class RandomBoosterToken : InventoryItemBase
    {
        private const string kId = "random_booster_token";

        public override string Id => kId;

        public static RandomBoosterToken Parse(string resourceName)
        {
            if (resourceName == kId) 
            { 
                return new RandomBoosterToken(); 
            }

            return null;
        }
    }
}
