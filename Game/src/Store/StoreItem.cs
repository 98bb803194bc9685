using System;
using System.Linq;
using Game.DataTables;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine.TableLoader;
using Newtonsoft.Json;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace Game.Store
{
    /// <summary>
    /// An item for sale
    /// </summary>
    public class StoreItem : GenericElement<string>
    {
        #region Properties
        /// <summary>
        /// Null for the placeholder item built from a null source; IsValid and Id depend on this.
        /// </summary>
        private OfflineStoreItem offlineStoreItem;
        /// <summary>
        /// The item is valid
        /// </summary>
        public bool IsValid => offlineStoreItem != null;

        /// <summary>
        /// The shop id
        /// </summary>
        public string Id => offlineStoreItem?.Name ?? "__DUMMY__";

        /// <summary>
        /// Amount of items to receive
        /// </summary>
        public int Quantity { get; }

        /// <summary>
        /// Price
        /// </summary>
        public Price Price { get; }

        /// <summary>
        /// Price before the promotion
        /// </summary>
        public Price OldPrice { get; }

        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// Constructor
        /// </summary>
        public StoreItem(OfflineStoreItem item)
        {
            Quantity = 0;

            Price = new Price();
            OldPrice = null;

            offlineStoreItem = null;
            if (item != null)
            {
                offlineStoreItem = item;

                // Only the first price of the first billing method is used. If it is missing or
                // its currency name is not a CurrencyType, the unaffordable default price stays in
                // place.
                OfflineStoreItemPrice productPrice = item.BillingMethods.FirstOrDefault()?.ItemPrices.FirstOrDefault();
                if (productPrice != null && Enum.TryParse(productPrice.Currency, out CurrencyType itemPriceCurrency))
                {
                    Price = new Price(itemPriceCurrency, (int)productPrice.Price);
                }

                // The replaced price is the pre-promotion price; OldPrice stays null when there is
                // none, which marks the item as not on promotion.
                OfflineStoreItemPrice productOldPrice = item.BillingMethods.FirstOrDefault()?.ReplacedPrices.FirstOrDefault();
                if (productOldPrice != null && Enum.TryParse(productOldPrice.Currency, out CurrencyType oldPriceCurrency))
                {
                    OldPrice = new Price(oldPriceCurrency, (int)productOldPrice.Price);
                }

                Quantity = offlineStoreItem?.Quantity ?? 0;

                // Adjust Promo
                DateTime? promoEndTime = GameApplication.Instance.World.GetGlobalComponent<StoreManager>().offlinePromoData?.EndTime;
                // The promotion counts as over only when there is an old price and a promo end
                // time earlier than now in UTC; without an end time the promotion never expires
                // here.
                bool promoIsOver = OldPrice != null && promoEndTime.HasValue && (promoEndTime.Value.Ticks - (DateTime.UtcNow.Ticks) < 0);
                if (promoIsOver)
                {
                    // After the promotion ends the item sells at its old price again, and promo
                    // items go back to the quantity they had before the promotion.
                    Price = OldPrice;
                    OldPrice = null;
                    if(item.HasPromo) Quantity = offlineStoreItem?.ReplacedQuantity ?? 0;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Test if the item can be bought
        /// </summary>
        /// <returns>true if the player has the required amount, false otherwise</returns>
        public bool CanBuy()
        {
            Components.Economy economy = GameApplication.Instance.World.GetGlobalComponent<Components.Economy>();
            // Affordable means nothing is missing; the amount is compared in the item's own
            // currency.
            return economy.GetMissingAmount(Price.Currency, Price.Amount) == 0;
        }

        /// <summary>
        /// Buy the item
        /// </summary>
        /// <param name="trackingArgsModifyCallback">Provide if you have anything to track about the purchase event</param>
        /// <returns>true if the transaction is successful, false otherwise</returns>
        public async System.Threading.Tasks.Task<bool> Buy(Action<Tracking.DataClasses.CurrencySpentArgs> trackingArgsModifyCallback)
        {
            Components.Economy economy = GameApplication.Instance.World.GetGlobalComponent<Components.Economy>();
            // The missing amount is computed before any purchase so the in-app purchase screen can
            // be offered exactly the shortfall.
            long missingAmount = economy.GetMissingAmount(Price.Currency, Price.Amount);
            bool canBuy = missingAmount == 0;

            if (!canBuy)
            {
                bool isIAPTransactionSuccessful = false;
                // Only a gold shortfall offers an in-app purchase; other currencies simply fail.
                if (Price.Currency == CurrencyType.Gold)
                {
                    try
                    {
                        var completion = new System.Threading.Tasks.TaskCompletionSource<bool>(
                            System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
                        // If no handler is attached the task is never completed and this await
                        // does not return.
                        GameApplication.Instance.World.GetGlobalComponent<EventManager>().UI_ShowIAP?.Invoke(completion, missingAmount);
                        isIAPTransactionSuccessful = await completion.Task;
                    }
                    catch (System.Threading.Tasks.TaskCanceledException) { } // ignore, do nothing at the moment
                }
            }

            if (canBuy)
            {
                // Spending goes through the economy so the spend event is recorded; the callback
                // lets the caller fill in the event fields.
                economy.Spend(Price.Currency, Price.Amount, true, trackingArgsModifyCallback);
            }

            // The result reflects only whether the balance covered the price when the check was
            // made.
            return canBuy;
        }

        /// <summary>
        /// Buy the item, with a confirmation popup
        /// </summary>
        /// <param name="trackingArgsModifyCallback">Provide if you have anything to track about the purchase event</param>
        /// <returns>true if the transaction is successful, false otherwise</returns>
        public async System.Threading.Tasks.Task<bool> BuyWithConfirmation(Action<Tracking.DataClasses.CurrencySpentArgs> trackingArgsModifyCallback)
        {
            // show popup
            {
                var completion = new System.Threading.Tasks.TaskCompletionSource<bool>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
                // If no popup handler is attached the task is never completed and this method
                // waits indefinitely.
                GameApplication.Instance.World.GetGlobalComponent<EventManager>().UI_ShowYesNoPopup?.Invoke(
                    completion, GameApplication.Instance.World.GetGlobalComponent<global::Ixtarex.Engine.LocalizationComponent>().FormatString("UI.IAPConfirmationDesc"));
                bool isConfirmed = await completion.Task;

                if (isConfirmed)
                {
                    // The balance is checked again inside Buy after confirmation, since it may
                    // have changed while the popup was open.
                    return await Buy(trackingArgsModifyCallback);
                }
            }
            
            return false;
        }
        #endregion
    }
}
