/*
 * Reads one billing option's fields from a JSON object and derives promotion figures from them.
 * The constructor copies the raw fields. It then builds each ISO display string by taking the span
 * from the first digit to the last digit of the display price and putting the currency code in
 * front. HasPricePromotion and ReductionPercent are recomputed on every read from Price and
 * ReplacedPrice.
 */
using Newtonsoft.Json.Linq;

namespace Ixtarex.CaptainPlanet
{
	public class BillingMethod
	{
		/// <summary>
		/// Digit set used to find where the numeric part of a display price starts and where it
		/// ends.
		/// </summary>
		private static readonly char[] Numbers = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

		public string BillingType { get; }
		public string Name { get; }
		public string Currency { get; }
		public string CurrencySymbol { get; }
		public double Price { get; }
		public string DisplayPrice { get; }
		public string DisplayPriceISO { get; }
		public double? ReplacedPrice { get; }
		public string ReplacedDisplayPrice { get; }
		public string ReplacedDisplayPriceISO { get; }

		public bool HasPricePromotion { get { return !string.IsNullOrEmpty(ReplacedDisplayPrice) && ReplacedPrice != null && ReplacedPrice > Price; } }

		public double ReductionPercent
		{
			get
			{
				if (!HasPricePromotion || ReplacedPrice == 0)
				{
					return 0.0;
				}

				// With Price 8 and ReplacedPrice 10 this gives (0.8 - 1) * 100 = -20, so a
				// reduction comes out as a negative percentage.
				return (Price / ReplacedPrice.Value - 1.0) * 100;
			}
		}

		internal BillingMethod(JObject bundleItemData)
		{
			BillingType = bundleItemData.Value<string>("type");
			Name = bundleItemData.Value<string>("name");
			Currency = bundleItemData.Value<string>("currency");
			CurrencySymbol = bundleItemData.Value<string>("currency_symbol");
			Price = bundleItemData.Value<double>("price");
			DisplayPrice = bundleItemData.Value<string>("display_price");
			ReplacedPrice = bundleItemData.Value<double>("replaced_price");
			ReplacedDisplayPrice = bundleItemData.Value<string>("replaced_display_price");

			if (!string.IsNullOrEmpty(DisplayPrice))
			{
				int firstNumber = DisplayPrice.IndexOfAny(Numbers);
				int endNumber = DisplayPrice.LastIndexOfAny(Numbers) + 1;
				// For DisplayPrice "$4.99" and Currency "USD", the digits span indexes 1 to 4,
				// which gives "USD 4.99". With no digit the text is kept unchanged, and an empty
				// DisplayPrice leaves this null.
				DisplayPriceISO = firstNumber < 0 ? DisplayPrice : Currency + " " + DisplayPrice.Substring(firstNumber, endNumber - firstNumber);
			}
			if (!string.IsNullOrEmpty(ReplacedDisplayPrice))
			{
				int firstNumber = ReplacedDisplayPrice.IndexOfAny(Numbers);
				int endNumber = ReplacedDisplayPrice.LastIndexOfAny(Numbers) + 1;
				ReplacedDisplayPriceISO = firstNumber < 0 ? ReplacedDisplayPrice : Currency + " " + ReplacedDisplayPrice.Substring(firstNumber, endNumber - firstNumber);
			}
		}
	}
}
