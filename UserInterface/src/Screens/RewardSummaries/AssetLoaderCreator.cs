/*
 * Chooses the AssetLoader for a purchase summary by testing the data in a fixed priority. A piggy
 * bank store item comes first, then a store item that matches the rewards, then the progress event
 * entry, and the bundle item loader is the fallback.
 */
namespace UserInterface.Screens.RewardSummaries
{
    using MovieClips;
    using Game.SocialEvents.ConcreteEvents;

    public class AssetLoaderCreator : Creator<AssetLoader>
    {
        public AssetLoaderCreator(Data data) : base(data)
        {
        }

        public override AssetLoader Create()
        {
            // When StoreItem is null the comparison yields null, which is not true, so the next
            // branch is tried.
            if(data.StoreItem?.ItemType.Equals("PiggyBank") == true)
            {
                return new PiggyBankLoader();
            }
            else if(StoreItemValidator.HasValidStoreItem(data))
            {
                return new IrisAssetLoader();
            }
            else if(data.EntryId == ProgressEvent.EntryId)
            {
                return new ProgressEventBagLoader();
            }
            else
            {
                return new BundleItemLoader();
            }
        }
    }
}
