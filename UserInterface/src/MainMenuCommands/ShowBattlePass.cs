/*
 * Opens the battle pass screen while its event is active, and calls BattlePassItem.Instance.Use
 * before every opening.
 */
using System.Threading.Tasks;
using Game.Items;
using Game.Rewards;
using Game.SideProgress.BattlePass;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowBattlePass : AsyncCommand
    {
        public override bool CanExecute()
        {
            BattlePassDataProvider battlePassData = Root.GetGlobalComponent<BattlePassDataProvider>();
            // Either the pass should be shown and free rewards remain unclaimed, or
            // BattlePassItem.Instance.HasItem(1) is true; both branches need an active event.
            return (battlePassData.IsEventActive && battlePassData.ShouldShowBattlePass && !battlePassData.HasAllFreeRewards()) ||
                   (battlePassData.IsEventActive && BattlePassItem.Instance.HasItem(1));
        }

        public override async Task ExecuteAsync()
        {
            // Use runs on every execution, including when the first condition alone enabled the
            // command.
            BattlePassItem.Instance.Use();
            await FlashTools.PushScreenWithBlurAsync(new BattlePass());
        }
    }
}
