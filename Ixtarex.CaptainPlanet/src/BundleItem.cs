/*
 * Reads an item name and its quantities from JSON, and derives the bonus granted when the current
 * quantity exceeds the replaced one.
 */
using Newtonsoft.Json.Linq;

namespace Ixtarex.CaptainPlanet
{
	public class BundleItem
	{
		public string Item { get; }
		public int Quantity { get; }
		public int? ReplacedQuantity { get; }

		public int BonusAmount { get { return HasAmountPromotion ? Quantity - ReplacedQuantity.Value : 0; } }
		public double BonusAmountPercent { get { return HasAmountPromotion && ReplacedQuantity != 0 ? (100.0 * (Quantity - ReplacedQuantity.Value) / ReplacedQuantity.Value) : 0; } }
		public bool HasAmountPromotion { get { return ReplacedQuantity != null && Quantity > ReplacedQuantity; } }

		internal BundleItem(JObject bundleItemData)
		{
			Item = bundleItemData.Value<string>("item");
			Quantity = bundleItemData.Value<int?>("quantity") ?? 0;
			// A missing replaced_quantity defaults to Quantity, which means no amount promotion.
			// Quantity 120 against 100 gives BonusAmount 20 and BonusAmountPercent 20.
			ReplacedQuantity = bundleItemData.Value<int?>("replaced_quantity") ?? Quantity;
		}
	}
}
