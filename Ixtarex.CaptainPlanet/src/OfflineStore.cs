using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Ixtarex.CaptainPlanet
{
    /// <summary>
    /// Contains the data for the permanent offer period.
    /// </summary>
    public class OfflinePromoData
    {
        /// <summary>
        /// When this instance of permanent offer expires.
        /// </summary>
        public DateTime EndTime { get; }
        /// <summary>
        /// The description of this permanent offer.
        /// </summary>
        public String Description{get;}
        /// <summary>
        /// Initializes an instance of <see cref="OfflinePromoData"/>.
        /// </summary>
        /// <param name="endTime"><see cref="EndTime"/></param>
        /// <param name="description"><see cref="Description"/></param>
        public OfflinePromoData(DateTime endTime, String description)
        {
            EndTime = endTime;
            Description = description;
        }
    }
    /// <summary>
    /// Contains the prices for a item in offline store.
    /// </summary>
    public class OfflineStoreItemPrice
    {
        /// <summary>
        /// Currency to be charged with, ISO 4217 format.
        /// </summary>
        public String Currency { get; }
        /// <summary>
        /// Price of the item.
        /// </summary>
        public double Price { get; }
        /// <summary>
        /// Initializes an instance of the prices represented by json.
        /// </summary>
        /// <param name="jsonPrice">the price json object.</param>
        public OfflineStoreItemPrice(JObject jsonPrice)
        {
            // Either field may be missing from the JSON; SafeGet is used so that a missing field
            // does not end the parse.
            Currency = jsonPrice.SafeGetString("currency");
            Price = jsonPrice.SafeGet<double>("price");
        }
        
    }
    /// <summary>
    /// Contains the details of a billing method. Refer to <see cref="OfflineStoreItemPrice"/>.
    /// </summary>
    public class OfflineStoreBillingMethod
    {
        /// <summary>
        /// The name of this billing method.
        /// </summary>
        public String Name { get; }
        /// <summary>
        /// The type of this billing method.
        /// </summary>
        public String Type { get; }
        /// <summary>
        /// Prices regarding the item with this billing method.
        /// </summary>
        public List<OfflineStoreItemPrice> ItemPrices { get; } = new List<OfflineStoreItemPrice>();
        /// <summary>
        /// Replaced prices of the item for promos.
        /// </summary>
        public List<OfflineStoreItemPrice> ReplacedPrices {
            get;
        } = new List<OfflineStoreItemPrice>();
        /// <summary>
        /// Both "price" and "replaced_price" must be present as arrays of objects. The order of
        /// entries in the JSON is kept in the lists.
        /// </summary>
        public OfflineStoreBillingMethod(JObject jsonBillingMethod)
        {
            Name = jsonBillingMethod.SafeGetString("name");
            Type = jsonBillingMethod.SafeGetString("type");
            foreach(JObject price in jsonBillingMethod["price"])
            {
                ItemPrices.Add(new OfflineStoreItemPrice(price));
            }
            // ReplacedPrices stays empty when the array is empty, meaning there is no promo price
            // for this method.
            foreach(JObject replacedPrice in jsonBillingMethod["replaced_price"])
            {
                ReplacedPrices.Add(new OfflineStoreItemPrice(replacedPrice));
            }
        }
    }
    /// <summary>
    /// Contains the details regarding the bundleitem.
    /// </summary>
    public class OfflineStoreBundleitem
    {
        /// <summary>
        /// The SKUs of this bundleitem.
        /// </summary>
        public String Item { get; }
        /// <summary>
        /// The quantity of the bundleitem.
        /// </summary>
        public int Quantity { get; }
        /// <summary>
        /// the replaced quantity of the bundleitem if there's a permanent offer for this bundleitem.
        /// </summary>
        public int? ReplacedQuantity { get; }
        /// <summary>
        /// Indicate whether or not in a permanent offer period.
        /// </summary>
        public bool HasPromo { get { return ReplacedQuantity != null; } }
        /// <summary>
        /// Initializes an instance of the bundle item represented by json.
        /// </summary>
        /// <param name="jsonBundleItem">the json object of the bundle item.</param>
        public OfflineStoreBundleitem(JObject jsonBundleItem)
        {
            // A missing "item" or "quantity" does not stop the parse, because SafeGet is used for
            // both.
            Item = jsonBundleItem.SafeGetString("item");
            Quantity = jsonBundleItem.SafeGetInt("quantity");
            // Nullable on purpose: a missing "replaced_quantity" gives null, and HasPromo reports
            // false. For example, quantity 5 with replaced_quantity 8 means the promo shows 8
            // instead of 5.
            ReplacedQuantity = jsonBundleItem.SafeGet<int?>("replaced_quantity");
        }
    }
}
