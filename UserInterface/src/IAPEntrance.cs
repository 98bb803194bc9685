/*
 * Decides whether the in-app purchase shop may be opened from various entry points. Each public
 * check combines three private conditions: IAP availability, the player's completed level count
 * against the configured shop level, and completion of the gold tutorial. All of these are read
 * from global components on every call.
 */
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.Tutorials;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace UserInterface
{
    public static class IAPEntrance
    {
        /// <summary>
        /// The shop button needs IAP and either enough completed levels or a finished gold
        /// tutorial. The top bar reuses this exact rule.
        /// </summary>
        public static bool CanEnterFromShopButton() => HasIAP() && (HasShopRequiredLevel() || IsGoldTutorialFinished());
        public static bool CanEnterFromTopBar() => CanEnterFromShopButton();
        /// <summary>
        /// Offers ignore the tutorial, so a player who finished the gold tutorial but is below the
        /// level requirement can use the shop button but not offers.
        /// </summary>
        public static bool CanEnterFromOffers() => HasIAP() && HasShopRequiredLevel();
        public static bool CanEnterFromAnywhere() => HasIAP();

        private static bool HasIAP()
        {
            var online = GameApplication.Instance.World.GetGlobalComponent<EasyOnlineComponent>();
            // Any status other than ONLINE returns true straight away, without consulting the IAP
            // manager.
            if (online.ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE)
                return true;

            var iapManager = GameApplication.Instance.GetSystem<IAPManager>();
            // When online, entry is allowed only once the IAP manager reports it has refreshed.
            return iapManager.IsRefreshed;
        }

        private static bool HasShopRequiredLevel()
        {
            uint RequiredLevel = Root.GetGlobalComponent<ConfigDataTable>().Config.ShopRequiredLevel;
            int currentLevel = Root.GetGlobalComponent<PlayerSave>().LevelsCompleted;
            // The uint and int are compared as long, so this holds when LevelsCompleted reaches
            // the configured level. For example, a requirement of 5 with 5 levels done passes.
            return RequiredLevel <= currentLevel;
        }

        private static bool IsGoldTutorialFinished()
        {
            var TutorialManager = Root.GetGlobalComponent<TutorialManager>();
            var result = TutorialManager.IsTutorialFinished("GoldTutorial");
            return result;
        }
    }
}
