/*
 * Builds a read-only store entry from one JSON item and derives display prices and promotion
 * figures from it. The constructor handles two layouts. A restore record, marked subscription
 * false and restore true, sets only the id, the amount and the item type, then returns early. A
 * regular offer also reads texts and images, the first billing method and a "category" list of
 * key:value tags. Price getters forward to the BillingMethod, and the promotion getters return
 * zero, false or null while ForbidPromo is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.CaptainPlanet
{
    public class IapStoreItem
    {
        string badge;

        public string EntryId { get; }
        /// <summary>
        /// Returns Name after encoding it to UTF-8 bytes and decoding them again.
        /// </summary>
        public string GetName() { return Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(Name)); }
        public string Name          { get; }
        public bool IsHidden { get; }

        public bool? IsSubscription      { get; }
        public string ItemType            { get; }
        public string Description          { get; }
        public int? Sku               { get; }
        public int? Cid               { get; }
        public string CampaignSpecificId        { get; }
        public string Background           { get; }
        public string UnderageBackground    { get; }
        public string Icon           { get; }
        public string OfferIcon { get; }

        public string Price { get { return BillingMethod.DisplayPrice; } }
        public string PriceISO { get { return BillingMethod.DisplayPriceISO; } }
        public double PriceValue { get { return BillingMethod.Price; } }
        public string RegularPrice { get { return BillingMethod.ReplacedDisplayPrice; } }
        public string RegularPriceISO { get { return BillingMethod.ReplacedDisplayPriceISO; } }
        public double? RegularPriceValue { get { return BillingMethod.ReplacedPrice; } }
        /// <summary>
        /// ForbidPromo overrides whatever the billing method reports.
        /// </summary>
        public bool HasPricePromotion { get { return !ForbidPromo && BillingMethod.HasPricePromotion; } }
        public double ReductionPercent { get { return BillingMethod.ReductionPercent; } }
        /// <summary>
        /// Gets 0 when no combo discount. 
        /// Gets percentage when a combo discount takes place. For example, 10 means 10% combo discount.
        /// </summary>
        public double ComboDiscount {
            get {
                // Bundles, offers without both an amount and a price promotion, and zero amounts
                // all report no combo discount; the zero checks also keep the divisions below away
                // from zero.
                if (HasBundleItems || !HasAmountPromotion || !HasPricePromotion || 0 == ReplacedAmount || 0 == Amount)
                    return 0.0;
                
                double regularUnitPrice = (double)(RegularPriceValue / ReplacedAmount);
                double discountedUnitPrice = PriceValue / Amount;
                // Example: regular price 10 for 100 units gives 0.1 per unit, promo price 10 for
                // 125 units gives 0.08 per unit, so (0.1 / 0.08 - 1) * 100 = 25.
                double comboDiscount = (regularUnitPrice / discountedUnitPrice - 1) * 100;
                return comboDiscount;
            }
        }
        public int Amount { get; }
        public int? ReplacedAmount { get; }

        //in case of bundle item, these amounts are for the bundle as a whole
        public int BonusAmount { get { return (HasBundleItems || !HasAmountPromotion) ? 0 : Amount - ReplacedAmount.Value; } }

        public double BonusAmountPercent
        {
            get
            {
                // Short-circuiting means ReplacedAmount.Value is read only after
                // HasAmountPromotion is true, which for non-bundle items requires it to have a
                // value.
                if (HasBundleItems || !HasAmountPromotion || ReplacedAmount.Value == 0) //no replace amount may mean no normal bonus amount
                    return 0.0;

                // Example: Amount 125 and ReplacedAmount 100 give (1.25 - 1) * 100 = 25 percent.
                return ((double)Amount / (double)ReplacedAmount.Value - 1) * 100.0;
            }
        }
        /// <summary>
        /// A bundle counts as promoted if any of its items is; a plain item counts only when its
        /// quantity exceeds the replaced quantity.
        /// </summary>
        public bool HasAmountPromotion {  get { return !ForbidPromo && (HasBundleItems ? BundleItems.Any(x => x.HasAmountPromotion) : ReplacedAmount.HasValue && Amount > ReplacedAmount.Value); } }
        public int? SubscriptionDuration { get; }
        public int? RemainingPurchaseCount  { get; }
        public string PromotionEndTime     { get; }

        public bool IsHubPromo          { get; }
        public bool IsFeatured          { get; }
        public bool IsLimitationVisible         { get; }
        public bool CharacterShopCard { get; }
        public bool IsEarlyUnlock       { get; }
        public int? FeaturedIndex    { get; }
        public int? Index { get; }
        public string Badge {
            // The parsed badge is still kept in the backing field, and only the getter hides it
            // while promotions are forbidden.
            get { return ForbidPromo ? null : badge; }
            private set { badge = value; }
        }
        public string ShopType { get; }

        private BillingMethod BillingMethod { get; }
        /// <summary>
        /// BundleItems is never null because the constructor falls back to an empty sequence.
        /// </summary>
        public bool HasBundleItems { get { return BundleItems.Any(); } }
        public bool ForbidPromo { get; private set; }
        public List<BundleItem> BundleItems { get; }
        public List<BundleItem> SubscriptionRewards { get; }
        
        /// <summary>
        /// ForbidPromo and BundleItems are set before any branch because HasBundleItems and the
        /// promotion getters depend on them.
        /// </summary>
        public IapStoreItem(JToken itemJson, bool forbidPromo=false)
        {
            ForbidPromo = forbidPromo;
            var restore = itemJson.Value<bool?>("restore");
            IsSubscription = itemJson.Value<bool?>("subscription");
            // A missing "bundle" key yields null through ?. and falls back to an empty list.
            BundleItems = new List<BundleItem>(itemJson["bundle"]?.Select(x => new BundleItem(x as JObject)) ?? Enumerable.Empty<BundleItem>());
            SubscriptionRewards = new List<BundleItem>(itemJson["subscription_rewards"]?.Select(x => new BundleItem(x as JObject)) ?? Enumerable.Empty<BundleItem>());
            // Both flags must be present and explicit; a missing "subscription" or "restore" key
            // sends the item down the regular path.
            if (IsSubscription.HasValue && !IsSubscription.Value && restore.HasValue && restore.Value)
            {
                EntryId = itemJson.Value<string>("id");

                if (HasBundleItems)
                {
                    Amount = 1;
                    // A bundle gets the fixed type "bundle" when no "group" is given.
                    ItemType = itemJson.Value<string>("group") ?? "bundle"; //have to have some kind of group
                    return;
                }
                var restoreAmount = itemJson.Value<int?>("amount");
                // Non-bundle restore records must carry "amount", because .Value throws
                // InvalidOperationException on a missing value.
                Amount = restoreAmount.Value;
                ItemType = itemJson.Value<string>("item_type");
                return;
            }
            EntryId = itemJson.Value<string>("entry_id");

            if (HasBundleItems)
            {
                Amount = 1;
                ItemType = itemJson.Value<string>("group") ?? "bundle"; //have to have some kind of group
            }
            else
            {
                var quantity = itemJson.Value<int?>("quantity");
                // Non-bundle offers must carry "quantity", because .Value throws on null;
                // "replaced_quantity" may be absent and then disables the amount promotion.
                Amount = quantity.Value;
                ReplacedAmount = itemJson.Value<int?>("replaced_quantity");
                ItemType = itemJson.Value<string>("item");
            }
            
            Name = itemJson.Value<string>("name");
            Description = itemJson.Value<string>("description");
            Sku = itemJson.Value<int?>("sku");
            Cid = itemJson.Value<int?>("cid");
            CampaignSpecificId = itemJson.Value<string>("_id");
            Background = itemJson.Value<string>("background_image");
            Icon = itemJson.Value<string>("icon");
            SubscriptionDuration = itemJson.Value<int?>("sub_duration");

            // Only the first entry of "billing_methods" is used for all price properties.
            BillingMethod = new BillingMethod(itemJson["billing_methods"].First as JObject); 
            var hidden = itemJson.Value<bool?>("hidden");
            // "hidden" must be present, because .Value throws on null.
            IsHidden = hidden.Value;

            RemainingPurchaseCount = itemJson.Value<int?>("remaining");
            PromotionEndTime = itemJson["promotion"]?.Value<string>("end_date");
            var categories = itemJson["category"];
            // Each category is a string tag such as "featured:true" or "index=3"; the key part is
            // case-insensitive and surrounding spaces are ignored.
            foreach (var category in categories)
            {
                // Splitting on ':' or '=' turns "badge: 'New'" into "badge" and " 'New'", and the
                // badge case then trims it to New; a value holding another separator gives three
                // parts and is ignored.
                var categoryComponents = category.Value<string>().Split(new char[] { ':', '=' });

                if (categoryComponents.Length == 2)
                {
                    switch (categoryComponents[0].Trim().ToLower())
                    {
                        // A value that does not parse as a bool sets the flag to false.
                        case "hubpromo": IsHubPromo = bool.TryParse(categoryComponents[1], out bool tmp) ? tmp : false; break;
                        case "featured": IsFeatured = bool.TryParse(categoryComponents[1], out tmp) ? tmp : false; break;
                        case "early_unlock": IsEarlyUnlock = bool.TryParse(categoryComponents[1], out tmp) ? tmp : false; break;
                        case "limitationvisible": IsLimitationVisible = bool.TryParse(categoryComponents[1], out tmp) ? tmp : false; break;
                        case "character_shop_card": CharacterShopCard = bool.TryParse(categoryComponents[1], out tmp) ? tmp : false; break;
                        // A value that does not parse as an int leaves the index null.
                        case "featuredindex": FeaturedIndex = int.TryParse(categoryComponents[1], out int tmp2) ? (int?)tmp2 : null; break; 
                        case "index": Index = int.TryParse(categoryComponents[1], out tmp2) ? (int?)tmp2 : null; break; 
                        case "badge": Badge = categoryComponents[1].Trim().Trim(new char[] { '\'', '"' }); break;
                        // The tag is read after "background_image", so it overrides the image from
                        // that field.
                        case "background": Background = categoryComponents[1].Trim().Trim(new char[] { '\'', '"' }); break;
                        case "underage_background": UnderageBackground = categoryComponents[1].Trim().Trim(new char[] { '\'', '"' }); break;
                        case "offericon": OfferIcon = categoryComponents[1].Trim().Trim(new char[] { '\'', '"' }); break;
                        case "shoptype": ShopType = categoryComponents[1].Trim().Trim(new char[] { '\'', '"' }); break;
                        default: break;
                    }
                }
                else
                {
                    // A bare tag without a value is recognised only for early_unlock, which it
                    // switches on.
                    switch (categoryComponents[0].Trim().ToLower())
                    {
                        case "early_unlock": IsEarlyUnlock = true; break;
                    }
                }

            }
        }
    }
}
