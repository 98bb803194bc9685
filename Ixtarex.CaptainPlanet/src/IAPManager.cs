/*
 * Wraps the native in-app purchase object. The constructor hands three static callbacks to native
 * construction, and each ISystem update forwards the frame time to native code. Store data arrives
 * as JSON, either from native code through IapRefreshed or from managed code through PreLoadItems.
 * ParseItemJson turns that JSON into the AllIapItems list, resets the asset flag and raises
 * OnIapRefreshed. DownloadIrisAssets then fetches icons and backgrounds for visible items, sharing
 * in-flight requests through a cache keyed by asset name. Purchase results come back through the
 * transaction and pack callbacks, which find the registered manager and raise its events.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using static Ixtarex.CaptainPlanet.CaptainPlanet;

namespace Ixtarex.CaptainPlanet
{
    public class IAPManager : IDisposable, INativeReference, ISystem
    {
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        private bool autoDestroy = true;

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_Destruct(IntPtr self);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IAPManager_Construct(IapRefreshedCallback iapRefreshedCallback, TransactionFinishedCallback transactionFinishedCallback, IapPackPurchasedCallback iapPackPurchasedCallback);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_OnUpdate_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_OnUpdate_private(IntPtr self, double deltaT);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_AddIapSignature_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_AddIapSignature_private(IntPtr self, IntPtr version, IntPtr key, uint seed1, uint seed2);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_ClearIapSignatures_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_ClearIapSignatures_private(IntPtr self);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_SetIapKey_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_SetIapKey_private(IntPtr self, uint k0, uint k1, uint k2, uint k3);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_SetIapGameObject_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_SetIapGameObject_private(IntPtr self, IntPtr data, uint seed1, uint seed2);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_RefreshStore_internal", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_RefreshStore_internal(IntPtr self, IntPtr iapConfig);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_HasPendingTransaction", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool IAPManager_HasPendingTransaction(IntPtr self);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_CheckIfLimitationsActive", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool IAPManager_CheckIfLimitationsActive(IntPtr self);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_AddPendingTransaction", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_AddPendingTransaction(IntPtr self, IntPtr transactionId, IntPtr entryId);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_HandlePendingTransaction", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_HandlePendingTransaction(IntPtr self);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_GetActiveTransactionEntryIds", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IAPManager_GetActiveTransactionEntryIds(IntPtr self);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_OnReconnect", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IAPManager_OnReconnect(IntPtr self);

        [DllImport("NativeCaptainPlanet", EntryPoint = "IAPManager_BuyIapItem", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool IAPManager_BuyIapItem(IntPtr self, IntPtr entryId, int purchaseLocation);

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        protected event Action Disposing;

        /// <summary>
        /// With autoDestroy false the handle is treated as borrowed: it is never destructed here
        /// and finalization is suppressed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            // Zeroing self after destruction makes Self throw ObjectDisposedException, so every
            // wrapper below fails fast after Dispose on an owned handle.
            if (self != IntPtr.Zero && autoDestroy)
            {
                IAPManager_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        protected virtual void Dispose2(bool disposing)
        {
            // Repeated calls return early. Disposing fires only on explicit Dispose and before the
            // handle closes, so handlers can still use Self.
            if (disposed)
                return;

            if (disposing)
                Disposing?.Invoke();

            CloseHandle();
            disposed = true;
        }

        ~IAPManager()
        {
            // Reached only when Dispose was never called on an owned handle. It only logs.
            Console.WriteLine("WARNING: Object of type IAPManager was not disposed");
        }

        protected virtual void ConstructNative(IapRefreshedCallback iapRefreshedCallback, TransactionFinishedCallback transactionFinishedCallback, IapPackPurchasedCallback iapPackPurchasedCallback)
        {
            InitSelf(IAPManager_Construct(iapRefreshedCallback, transactionFinishedCallback, iapPackPurchasedCallback), true);
        }

        protected void OnUpdate_private(double deltaT)
        {
            IAPManager_OnUpdate_private(((INativeReference)this).Self, deltaT);
        }

        protected void AddIapSignature_private(string version, string key, uint seed1, uint seed2)
        {
            var handle = ((INativeReference)this).Self;
            // Each string becomes its own UTF-8 buffer. Both buffers are released only after the
            // native call returns.
            var nativeVersion = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(version);
            var nativeKey = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
            IAPManager_AddIapSignature_private(handle, nativeVersion, nativeKey, seed1, seed2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeVersion);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeKey);
        }

        protected void ClearIapSignatures_private()
        {
            IAPManager_ClearIapSignatures_private(((INativeReference)this).Self);
        }

        protected void SetIapKey_private(uint k0, uint k1, uint k2, uint k3)
        {
            IAPManager_SetIapKey_private(((INativeReference)this).Self, k0, k1, k2, k3);
        }

        protected void SetIapGameObject_private(string data, uint seed1, uint seed2)
        {
            var handle = ((INativeReference)this).Self;
            var nativeData = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(data);
            IAPManager_SetIapGameObject_private(handle, nativeData, seed1, seed2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeData);
        }

        public void RefreshStore_internal(string iapConfig)
        {
            var handle = ((INativeReference)this).Self;
            // The config buffer is valid only during this call and is freed as soon as the native
            // call returns.
            var nativeIapConfig = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(iapConfig);
            IAPManager_RefreshStore_internal(handle, nativeIapConfig);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeIapConfig);
        }

        public bool HasPendingTransaction()
        {
            return IAPManager_HasPendingTransaction(((INativeReference)this).Self);
        }

        public bool CheckIfLimitationsActive()
        {
            return IAPManager_CheckIfLimitationsActive(((INativeReference)this).Self);
        }

        public void AddPendingTransaction(string transactionId, string entryId)
        {
            var handle = ((INativeReference)this).Self;
            var nativeTransactionId = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(transactionId);
            var nativeEntryId = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(entryId);
            IAPManager_AddPendingTransaction(handle, nativeTransactionId, nativeEntryId);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeTransactionId);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeEntryId);
        }

        public void HandlePendingTransaction()
        {
            IAPManager_HandlePendingTransaction(((INativeReference)this).Self);
        }

        /// <summary>
        /// The raw native pointer is returned as is. Reading whatever it points to is left to the
        /// caller.
        /// </summary>
        public IntPtr GetActiveTransactionEntryIds()
        {
            return IAPManager_GetActiveTransactionEntryIds(((INativeReference)this).Self);
        }

        public void OnReconnect()
        {
            IAPManager_OnReconnect(((INativeReference)this).Self);
        }

        public bool BuyIapItem(string entryId, int purchaseLocation)
        {
            var handle = ((INativeReference)this).Self;
            var nativeEntryId = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(entryId);
            // The native result is captured before the entry id buffer is freed, then returned.
            var result = IAPManager_BuyIapItem(handle, nativeEntryId, purchaseLocation);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeEntryId);
            return result;
        }

        public event Action<bool> OnIapRefreshed;
        public event Action<string, string, int, string, string> OnTransactionFinished;
        public event Action<IapTransactionInfo> OnIapPackPurchased;
        public event Action OnAssetsDownloaded;

        /// <summary>
        /// ParseItemJson replaces the whole list rather than editing it, so references held by
        /// callers keep the old list.
        /// </summary>
        public List<IapStoreItem> AllIapItems { get; private set; } = new List<IapStoreItem>();
        public bool IsRefreshed { get; set; }
        public bool IsAssetsDownloaded { get; set; }

        public IEnumerable<IapStoreItem> AllVisibleIapItems => AllIapItems.Where(i => !i.IsHidden);
        /// <summary>
        /// A null shopType, the default, matches only items whose ShopType is null, not every item.
        /// </summary>
        public IEnumerable<IapStoreItem> GetIapItems(string shopType = null) => AllVisibleIapItems.Where(i => i.ShopType == shopType);


        //If a campaign is live at a moment - end time of the campaign as a string needs to be parsed
        public string CampaignEndTime { get; private set; }


        //A component that is needed for multiple parts of the iris assets but we don't need it anywhere outside this class
        //First get assets from Gaia, after that convert the background to mobile splashscreen if background property is found
        private ConcurrentCache<string, Task> ongoingIrisRequests = new ConcurrentCache<string, Task>();

        [Preserve]
        public IAPManager()
        {
            // The static delegate fields are passed instead of method groups, so the delegates
            // handed to native code are the rooted instances.
            ConstructNative(IapRefreshedCallbackDelegate, TransactionFinishedCallbackDelegate, IapPackPurchasedCallbackDelegate);
        }

        void ISystem.OnCreate()
        {
        }

        void ISystem.OnUpdate(double dt)
        {
            // Forwards each frame's delta time to the native object.
            OnUpdate_private(dt);
        }

        void ISystem.OnDestroy()
        {
        }
        
        public void SetupParameters(List<(string, string, uint, uint)> signatures, uint[] iapKey,
            (string, uint, uint) iapGameObject)
        {
            // Clearing first makes each call replace the whole signature set instead of appending
            // to it.
            ClearIapSignatures_private();
            for (var i = 0; i < signatures.Count; i++)
            {
                AddIapSignature_private(signatures[i].Item1, signatures[i].Item2, signatures[i].Item3, signatures[i].Item4);
            }

            // The key is sent only when exactly four values are given. Null or any other length
            // leaves the previously set key in place.
            if (iapKey != null && iapKey.Length == 4)
            {
                SetIapKey_private(iapKey[0], iapKey[1], iapKey[2], iapKey[3]);
            }

            // A null or empty game-object string skips the call, keeping whatever was set before.
            if (!string.IsNullOrEmpty(iapGameObject.Item1))
            {
                SetIapGameObject_private(iapGameObject.Item1, iapGameObject.Item2, iapGameObject.Item3);
            }

        }

        public Task DownloadIrisAssets()
        {
            // Once set, no new download starts until ParseItemJson resets the flag for a new item
            // list.
            if (IsAssetsDownloaded)
                return Task.CompletedTask;

            //Clean all done tasks
            ongoingIrisRequests.Clean(task => task.IsCanceled || task.IsCompleted || task.IsFaulted);
            
            // The flag and event are set only if every asset task succeeds. If any task faults or
            // is cancelled, the returned continuation ends cancelled and IsAssetsDownloaded stays
            // false, so a later call retries.
            return Task.WhenAll(AllVisibleIapItems.SelectMany(TasksFromIapItem))
                .ContinueWith(t =>
                {
                    IsAssetsDownloaded = true;
                    OnAssetsDownloaded?.Invoke();
                }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }
        
        IEnumerable<Task> TasksFromIapItem(IapStoreItem item)
        {
            // This is a lazy iterator, so requests start only as WhenAll enumerates it. GetOrAdd
            // keys by asset name, so items sharing an icon await one shared task.
            if (!string.IsNullOrEmpty(item.Icon))
                yield return ongoingIrisRequests.GetOrAdd(item.Icon, GaiaAsync.GetAndSaveAsset);

            if (!string.IsNullOrEmpty(item.OfferIcon))
                yield return ongoingIrisRequests.GetOrAdd(item.OfferIcon, GaiaAsync.GetAndSaveAsset);

            if (!string.IsNullOrEmpty(item.Background))
            {
                // The cached task for a background includes the splash-screen extraction, so any
                // caller awaiting it waits for both steps. The factory ignores its argument and
                // reads item.Background, which is the same key.
                yield return ongoingIrisRequests.GetOrAdd(item.Background, assetName => GaiaAsync.GetAndSaveAsset(item.Background).ContinueWith(t =>
                {
                    // Extraction runs only when the download reports the NONE response code.
                    // Reading t.Result rethrows if the download task itself failed.
                    if (t.Result.ResponseCode == GaiaRequest.GaiaResponse.NONE)
                    {
                        //now set the background as the splashscreen
                        var contentFile = GaiaAsync.GetIrisAssetsPath(item.Background, false);
                        // Every ".data" is removed from the content path, so for example
                        // assets/bg.data becomes assets/bg.
                        var outputFile = contentFile.Replace(".data", "");
                        using (var archive = System.IO.Compression.ZipFile.OpenRead(contentFile))
                        {
                            // Only the portrait splash image is taken from the archive, and any
                            // existing file at the output path is overwritten.
                            archive.GetEntry("img/splashscreen_portrait.png").ExtractToFile(outputFile, true);
                        }
                    }
                }));
            }
        }

        public void PreLoadItems(string itemsJsonStr)
        {
            // Cached JSON goes through the same parser with isRefreshed false, so items are read
            // from the "prices" key.
            ParseItemJson(itemsJsonStr);
        }

        /// <summary>
        /// The static field keeps this delegate alive while native code holds its function pointer.
        /// A delegate created per call could be garbage collected.
        /// </summary>
        private static IapRefreshedCallback IapRefreshedCallbackDelegate = IapRefreshed;
        [MonoTouch.MonoPInvokeCallback(typeof(IapRefreshedCallback))]
        private static void IapRefreshed(IntPtr itemsJsonStr)
        {
            //Managed code needs to unmarshal all data that will be reffered in future so that we don't access
            //already freed memory - MonoPInvokeCallbacks do not handle correctly UTF8StringMarshaler

            string itemsJsonStrManaged = MoreMarshal.NativeStringToString(itemsJsonStr);
            
            // Parsed as a real refresh, reading the "items" key and setting IsRefreshed to true.
            ParseItemJson(itemsJsonStrManaged, true);
        }
        
        private static void ParseItemJson(string itemsJsonStrManaged, bool isRefreshed = false)
        {
            // Malformed JSON throws here, before any manager state changes.
            var json = JObject.Parse(itemsJsonStrManaged);
            // The callback is static, so the manager is looked up through the application's system
            // registry.
            var manager = Ixtarex.Engine.GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.IAPManager>();
            
            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            // When purchase incentives are forbidden, every IapStoreItem is built with forbidPromo
            // true.
            bool forbidPromo = captainPlanet.IsRestrictionPresent(Ixtarex.CaptainPlanet.CaptainPlanet.CompliancyRestriction.FORBID_PURCHASE_INCENTIVES);

            // For example, PreLoadItems with {"prices":[…]} reads "prices", while a native refresh
            // with {"items":[…]} reads "items". A payload carrying only the other key yields an
            // empty list.
            string itemsType = isRefreshed ? "items" : "prices";

            // A missing key gives an empty list rather than null.
            manager.AllIapItems = (json[itemsType]?.Select(x => new IapStoreItem(x, forbidPromo))
                                     ?? Enumerable.Empty<IapStoreItem>()).ToList(); // Return default empty list if json[itemsType] == null
            manager.IsRefreshed = isRefreshed;
            // Reset so the next DownloadIrisAssets call fetches assets for the new list.
            manager.IsAssetsDownloaded = false;
            // Null when the JSON has no promotion object or the object has no end_date.
            manager.CampaignEndTime = json["promotion"]?.Value<string>("end_date");
            // Subscribers get false after preloaded prices and true after a native refresh.
            manager.OnIapRefreshed?.Invoke(isRefreshed);
        }

        
        private static TransactionFinishedCallback TransactionFinishedCallbackDelegate = TransactionFinished;
        [MonoTouch.MonoPInvokeCallback(typeof(TransactionFinishedCallback))]
        private static void TransactionFinished(string entryId, string ecommTransactionId, int errorCode, IntPtr errorMessage, IntPtr errorString)
        {
            // The ?. operators cover both a missing manager and no subscribers. The two error
            // pointers are copied to managed strings before handlers run.
            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.IAPManager>()?.OnTransactionFinished?.Invoke(entryId, ecommTransactionId, errorCode, MoreMarshal.NativeStringToString(errorMessage), MoreMarshal.NativeStringToString(errorString));
        }

        
        private static IapPackPurchasedCallback IapPackPurchasedCallbackDelegate = IapPackPurchased;
        [MonoTouch.MonoPInvokeCallback(typeof(IapPackPurchasedCallback))]
        private static void IapPackPurchased(
            string entry_id, 
            string country_code, 
            string content_currency_code, 
            string content_id, 
            string original_content_id, 
            int purchase_location, 
            string  store_certificate,
            string  decrypted_store_certificate,
            string  encoded_store_certificate,
            string  store_signature,
            string  transaction_id,
            int     transaction_cid, 
            int     transaction_sku,
            double  price_paid, 
            double  price_promo_percentage, 
            double  quantity_promo_percentage, 
            bool    restore, 
            bool    subscription, 
            bool    redeem)
        {
            // Each native argument is copied one-to-one into a managed transaction record before
            // OnIapPackPurchased fires.
            var iapTranaction = new IapTransactionInfo()
            {
                entryId = entry_id,
                countryCode = country_code,
                contentCurrencyCode = content_currency_code,
                contentId = content_id,
                originalContentId = original_content_id,
                purchaseLocation = purchase_location,
                storeCertificate = store_certificate,
                decryptedStoreCertificate = decrypted_store_certificate,
                encodedStoreCertificate = encoded_store_certificate,
                storeSignature = store_signature,
                transactionId = transaction_id,
                transactionCid = transaction_cid,
                transactionSku = transaction_sku,
                pricePaid = price_paid,
                pricePromoPercentage = price_promo_percentage,
                quantityPromoPercentage = quantity_promo_percentage,
                restore = restore,
                subscription = subscription,
                redeem = redeem
            };
            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.IAPManager>().OnIapPackPurchased?.Invoke(iapTranaction);
        }

        /// <summary>
        /// Must match the native callback argument for argument. The three flags are marshalled as
        /// one-byte booleans.
        /// </summary>
        public delegate void IapPackPurchasedCallback(
            string entry_id,
            string country_code,
            string content_currency_code,
            string content_id,
            string original_content_id,
            int purchase_location,
            string store_certificate,
            string decrypted_store_certificate,
            string encoded_store_certificate,
            string store_signature,
            string transaction_id,
            int transaction_cid,
            int transaction_sku,
            double price_paid,
            double price_promo_percentage,
            double quantity_promo_percentage,
            [MarshalAs(UnmanagedType.U1)] bool restore,
            [MarshalAs(UnmanagedType.U1)] bool subscription,
            [MarshalAs(UnmanagedType.U1)] bool redeem);

        /// <summary>
        /// Takes a raw pointer instead of a string, so IapRefreshed copies the text itself before
        /// parsing.
        /// </summary>
        public delegate void IapRefreshedCallback(IntPtr itemsJsonStr);

        /// <summary>
        /// The error message and error string arrive as raw pointers and are converted in
        /// TransactionFinished.
        /// </summary>
        public delegate void TransactionFinishedCallback(string entryId, string ecommTransactionId, int errorCode, IntPtr errorMessage, IntPtr errorString);
    }
}
