/*
 * Opens the piggy bank screen whenever the manager says the maximum notification should be shown;
 * this command changes no manager state itself, so that decision rests wholly with
 * ShouldShowMaximumNotification.
 */
using System.Threading.Tasks;
using Game.Components.PiggyBank;
using Game.Scripts;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    internal class ShowPiggyMaxReached : AsyncCommand
    {
        public override bool CanExecute()
        {
            var piggyBankManager = Root.GetGlobalComponent<PiggyBankManager>();
            
            return piggyBankManager.ShouldShowMaximumNotification();
        }

        public override Task ExecuteAsync()
        {
            return FlashTools.PushScreenWithBlurAsync(new Screens.PiggyBank());
        }
    }
}
