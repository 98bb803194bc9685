/*
 * Base for loaders that fill a purchase summary screen: Init stores the screen and store item,
 * then runs the subclass Init hook; subclasses implement LoadAsset and may override Dispose.
 */
using Ixtarex.CaptainPlanet;
using System;

namespace UserInterface.Screens.RewardSummaries
{
    public abstract class AssetLoader : IDisposable
    {
        protected PurchaseSummary screen;
        protected IapStoreItem storeItem;

        public abstract void LoadAsset();

        public void Init(PurchaseSummary screen, IapStoreItem storeItem)
        {
            this.screen = screen;
            this.storeItem = storeItem;

            Init();
        }

        public virtual void Dispose()
        {
        }

        protected virtual void Init()
        {
        }
    }
}
