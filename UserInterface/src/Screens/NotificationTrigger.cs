/*
 * Decides whether to push the screen that asks the player to enable push notifications, and pushes
 * it when allowed. Each public trigger first works out its own condition: a character id listed in
 * config, or a per-trigger show count still under its configured limit. It then passes that
 * condition to CanShowNotification. That gate also needs the popup not to be accepted yet, no
 * compliance restriction against remote notifications, and the fatigue period to have passed. A
 * debug flag skips all of these checks. When the gate passes, a timestamp is written to local
 * storage and a Notifications menu is pushed onto the menu stack.
 */
using Game;
using Game.Components;
using Game.Components.Notifications;
using Game.DataTables;
using Game.SaveData;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using MovieClip = Ixtarex.Engine.UI.Flash.Display.MovieClip;


namespace UserInterface.Screens {

    /// <summary>
    /// This class serves to launch better notification messages,
    /// limiting the amount and frequency of requests to the OS.
    /// </summary>
    public static class NotificationTrigger {

        /// <summary>
        /// Debug switch; when true, CanShowNotification returns true without looking at the
        /// accepted flag, the restriction, the per-trigger limit or the fatigue period.
        /// </summary>
        [Debug("Debug")]
        public static bool AlwaysShowNotification { get; set; } = false;

        /// <summary>
        /// Turns false for good once NotificationPopupAccepted is set, which the screen's Yes
        /// button does. After that no trigger fires unless the debug flag is on.
        /// </summary>
        private static bool KCanShowNotification =>
            !PlayerSaveData.NotificationPopupAccepted &&
            !GameApplication.Instance.GetSystem<CaptainPlanet>()
            .IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.FORBID_REMOTE_NOTIFICATIONS);

        private static ConfigDataTable.ConfigData Config => Root
            .GetGlobalComponent<ConfigDataTable>().Config;

        private static PlayerSaveData PlayerSaveData => Root
            .GetGlobalComponent<PlayerSave>().SaveData;

        private static TimeManager TimeManager => Root.GetGlobalComponent<TimeManager>();

        private static EncryptableLocalStorageComponent Lst => Root
            .GetGlobalComponent<EncryptableLocalStorageComponent>();


        /// <summary>
        /// Has no show counter, so it can fire every time a character whose Id is in the config
        /// list unlocks, as long as the other gates pass.
        /// </summary>
        public static bool TriggerCharacterUnlock(CharacterData characterData) {
            var unlocksList = Config.NotificationPopUpAfterCharacterUnlock;
            var canUnlocks = unlocksList.Contains(characterData.Id);
            return CanShowNotification(canUnlocks)
                   && ShowAndReturnTrue();
        }


        public static bool TriggerOutOfLives() {
            var remainingAmount = Config.NotificationPopUpAmountAtOutOfLife;
            var shownAmount = PlayerSaveData.NotificationPopupShownAtOutOfLife;
            var canLife = remainingAmount > shownAmount;
            return CanShowNotification(canLife)
                   && ++PlayerSaveData.NotificationPopupShownAtOutOfLife > 0 // increment
                   && ShowAndReturnTrue();
        }


        public static bool TriggerDailyLogin() {
            var remainingAmount = Config.NotificationPopUpAmountDailyReward;
            var shownAmount = PlayerSaveData.NotificationPopupShownAtDailyReward;
            var canDaily = remainingAmount > shownAmount;
            return CanShowNotification(canDaily)
                   && ++PlayerSaveData.NotificationPopupShownAtDailyReward > 0
                   && ShowAndReturnTrue();
        }


        private static bool CanShowNotification(bool isNotificationRemained) {
            return AlwaysShowNotification
                   || (KCanShowNotification
                       && isNotificationRemained
                       && IsFatigueOver());
        }

        /// <summary>
        /// Example: with NotificationPopupFatigueHours = 24, this is true only if the stored
        /// fatigue date is earlier than 24 hours before the current TimeManager timestamp.
        /// </summary>
        private static bool IsFatigueOver() {
            return Lst.NotificationPopupFatigueDate <
                   TimeManager.GetTimeStamp().AddHours(-Config.NotificationPopupFatigueHours);
        }

        private static void ShowNotification() {
            // Writes the current timestamp as a string into local storage before the screen is
            // built.
            Lst.NotificationPopupFatigue = TimeManager.GetTimeStamp().ToString();

            var title = FlashTools.ToUppercase(Root.Instance.Localization
                .FormatString("UI.EnablePN_Title_1"));

            var description = Root.Instance.Localization
                .FormatString("UI.EnablePN_Desc_1");

            var buildNotification = new Notifications(title, description);

            Root.Instance.MenuStack.Push(buildNotification);
        }

        private static bool ShowAndReturnTrue() {
            ShowNotification();
            return true;
        }
        
    }

}
