/*
 * Inventory item with a fixed id whose Parse returns a new token only for that exact id and null
 * otherwise.
 */
namespace Game.Items.AdTokens
{
    public class LotteryToken : InventoryItemBase
    {
        private const string kId = "lottery_token";

        public override string Id => kId;

        public static LotteryToken Parse(string resourceName)
        {
            if (resourceName == kId)
            {
                return new LotteryToken();
            }

            return null;
        }
    }
}
