/*
 * Shows the piggy bank info screen when the piggy bank manager reports it was just activated,
 * calling ResetDeactivation before the screen is pushed.
 */
using System.Threading.Tasks;
using Game.Components.PiggyBank;
using Game.Scripts;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{

    
    internal class ShowPiggyFirstTime : AsyncCommand
    {
        public override bool CanExecute()
        {
            var piggyManager = Root.GetGlobalComponent<PiggyBankManager>();
            
            return piggyManager.JustGotActivated;
        }
        

        public override Task ExecuteAsync()
        {
            Root.GetGlobalComponent<PiggyBankManager>().ResetDeactivation();
            return FlashTools.PushScreenWithBlurAsync(new Screens.PiggyBankInfo());
        }
    }
}
