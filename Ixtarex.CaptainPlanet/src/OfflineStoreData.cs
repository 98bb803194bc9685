/*
 * Builds an in-memory view of an offline store from JSON. OfflineStoreData turns each entry of the
 * "prices" array into an OfflineStoreItem and, when a "promotion" object exists, keeps its parsed
 * end date and description. Each item reads its scalar fields, an optional category list and an
 * optional promotion end date, then wraps every billing method entry. An item with a group becomes
 * a bundle that takes the group as its name. Price lookups scan the billing methods in order and
 * return the first match for a currency.
 */
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.CaptainPlanet
{
    public class OfflineStoreItem
    {
        public string Name { get; }
        public int Quantity { get; }
        public int? ReplacedQuantity { get; }
        public bool Hidden { get; }

        /// <summary>
        /// True only when "replaced_quantity" was read as a non-null value.
        /// </summary>
        public bool HasPromo { get { return ReplacedQuantity != null; } }
        public bool IsBundle { get { return BundleItems.Count > 0; } }

        private readonly DateTime? _promoEndDate;
        public DateTime? PromoEndDate
        {
            get { return _promoEndDate; }
        }

        public List<string> Categories { get; } = new List<string>();
        public List<OfflineStoreBillingMethod> BillingMethods { get; } = new List<OfflineStoreBillingMethod>();
        public List<OfflineStoreBundleitem> BundleItems { get; } = new List<OfflineStoreBundleitem>();

        public OfflineStoreItem(JObject jsonOfflineItem)
        {
            Name = jsonOfflineItem.SafeGetString("item");
            Quantity = jsonOfflineItem.SafeGetInt("quantity");
            ReplacedQuantity = jsonOfflineItem.SafeGet<int?>("replaced_quantity");
            Hidden = jsonOfflineItem.SafeGetBool("hidden");

            var promo = jsonOfflineItem["promotion"];
            if (promo != null)
                _promoEndDate = promo.SafeGetDateTime("end_date");

            // When the array is present, the whole list is replaced by a new one; otherwise
            // Categories stays the empty list from its initializer.
            string[] category = jsonOfflineItem.SafeGetArray<string>("category");
            if (category != null)
                Categories = category.ToList();

            // "billing_methods" must exist and hold objects. A missing key gives null, and
            // enumerating it throws.
            foreach (JObject billingMethod in jsonOfflineItem["billing_methods"])
            {
                BillingMethods.Add(new OfflineStoreBillingMethod(billingMethod));
            }

            var group = jsonOfflineItem.SafeGetString("group");
            // When a group is given, the item is a bundle. The group replaces the name read from
            // "item", and the quantity is forced to 1, so the bundle counts as one unit whatever
            // "quantity" held.
            if (group != string.Empty)
            {
                Name = group;
                Quantity = 1;

                foreach (JObject bundleItem in jsonOfflineItem["bundle"])
                {
                    BundleItems.Add(new OfflineStoreBundleitem(bundleItem));
                }
            }
        }

        /// <summary>
        /// Walks the billing methods in list order and returns the first price whose currency
        /// matches exactly, case-sensitively, or null if none has one. Example: methods A {USD
        /// 1.99} and B {USD 2.49, EUR 2.29} give 1.99 for "USD" and 2.29 for "EUR".
        /// </summary>
        public double? GetPrice(string currency)
        {
            foreach (OfflineStoreBillingMethod billingMethods in BillingMethods)
            {
                OfflineStoreItemPrice price = billingMethods.ItemPrices.FirstOrDefault(x => x.Currency == currency);
                if (price != null)
                    return price.Price;
            }

            return null;
        }

        /// <summary>
        /// Same first-match scan as GetPrice, but over each method's ReplacedPrices.
        /// </summary>
        public double? GetReplacedPrice(string currency)
        {
            foreach (OfflineStoreBillingMethod billingMethods in BillingMethods)
            {
                OfflineStoreItemPrice price = billingMethods.ReplacedPrices.FirstOrDefault(x => x.Currency == currency);
                if (price != null)
                    return price.Price;
            }

            return null;
        }
    }

    public class OfflineStoreData
    {
        public OfflinePromoData PromoData { get; }
        public List<OfflineStoreItem> Items { get; } = new List<OfflineStoreItem>();

        public OfflineStoreData(JToken offlineStoreJson)
        {
            // "prices" is required; a missing key makes the enumeration throw.
            foreach (JObject itemJson in offlineStoreJson["prices"])
            {
                Items.Add(new OfflineStoreItem(itemJson));
            }

            var promoData = offlineStoreJson["promotion"];
            // PromoData stays null when the store JSON has no "promotion" key.
            if (promoData != null)
            {
                var endDate = DateTimeUtil.FromISO8601(promoData.SafeGetString("end_date"));
                var promoDesription = promoData.SafeGetString("description");

                PromoData = new OfflinePromoData(endDate, promoDesription);
            }
        }
    }
}
