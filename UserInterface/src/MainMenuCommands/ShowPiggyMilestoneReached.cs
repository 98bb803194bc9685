/*
 * Opens the piggy bank screen for a milestone when the manager flags the popup and the device is
 * online.
 */
using System.Threading.Tasks;
using Game.Components.PiggyBank;
using Game.Online;
using Game.Scripts;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    internal class ShowPiggyMileStoneReached : AsyncCommand
    {
        public override bool CanExecute()
        {
            var online = Root.GetGlobalComponent<EasyOnlineComponent>();
            var piggyBankManager = Root.GetGlobalComponent<PiggyBankManager>();
            var hasInternet = online.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE;

            return piggyBankManager.ShouldShowMileStonePopup && hasInternet;
        }

        public override Task ExecuteAsync()
        {
            // The flag is cleared before the screen is pushed, so the popup is not offered again
            // while the screen is still open. Offline, the flag stays set and the popup waits for
            // a later check.
            Root.GetGlobalComponent<PiggyBankManager>().ShouldShowMileStonePopup = false;
            return FlashTools.PushScreenWithBlurAsync(new Screens.PiggyBank());
        }
    }
}
