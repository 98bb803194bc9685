/*
 * Decides whether offers may be shown and opens the offers screen. Availability needs an IAP
 * manager, permission from IAPEntrance, an online connection and downloaded assets. It also needs
 * at least one hub-promo item that has no missing DLC and is not expired. Executing pushes the
 * Offers screen with blur and then hides the main-menu map when one exists. GetOfferItems builds
 * the item list that callers pass in as parameters, filtering by hub promo and missing DLC but not
 * by expiry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game;
using Game.Characters.Utils;
using Game.DataTables;
using Game.Online;
using Game.Scripts;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowOffersCommand : AsyncCommand<ShowOffersCommand.Parameters>
    {
        public class Parameters
        {
            public List<IapStoreItem> IapStoreItems { get; set; }
            public int CurrentIconIndex { get; set; } = 0;
        }

        public override bool CanExecute(Parameters parameters)
        {
            return AreOffersAvailable();
        }

        public override async Task ExecuteAsync(Parameters parameters)
        {
            var offersScreen = new Offers(parameters.IapStoreItems, parameters.CurrentIconIndex);
            await FlashTools.PushScreenWithBlurAsync(offersScreen);
            // The map is hidden only after the push completes; the null-conditional calls skip
            // this when MainMenuLogic or its map is absent.
            Root.GetGlobalComponent<MainMenuLogic>()?.Map?.Hide();
        }

        public List<IapStoreItem> GetOfferItems()
        {
            var iapManager = GameApplication.Instance.GetSystem<IAPManager>();
            // Without an IAP manager an empty list is returned rather than null, so callers can
            // pass the result straight into Parameters.
            if (iapManager == null) return new List<IapStoreItem>();

            var offerItems = iapManager.GetIapItems()
                .Where(i => i.IsHubPromo)
                .Where(i => !Game.DlcManager.Instance.GetMissingDlcForIapItem(i).Any())
                .ToList();
            return offerItems;
        }

        private bool AreOffersAvailable()
        {
            var online = Root.GetGlobalComponent<EasyOnlineComponent>();
            var iapManager = GameApplication.Instance.GetSystem<IAPManager>();
            var timeManager = Root.GetGlobalComponent<Game.Components.TimeManager>();
            // The null check comes first, so short-circuiting keeps the later conditions from
            // touching iapManager when it is missing.
            return !(iapManager is null)
                && IAPEntrance.CanEnterFromOffers()
                && online.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE
                && iapManager.IsAssetsDownloaded
                && iapManager.GetIapItems().Any(i => i.IsHubPromo
                                                      && !Game.DlcManager.Instance.GetMissingDlcForIapItem(i).Any()
                                                      && !i.IsExpired());
        }
    }
}
