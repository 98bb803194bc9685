/*
 * Opens the main screen of the ten level challenge event while one is running. The running event
 * is fetched from the social event component on every access. CanExecute therefore reflects the
 * current state, and Execute hands the screen whichever event is running at that moment.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Levels;
using Game.SideProgress;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.Tutorials;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.Screens;
using Debug = Ixtarex.Engine.UI.Diagnostics.DebugAttribute;
using SEMComponent = Game.SocialEvents.SEMComponent;

namespace UserInterface.MainMenuCommands
{
    public class ShowTenLevelChallengeEventMainCommand : Command
    {
        private bool IsTenLevelChallengeEventActive => TenLevelChallengeEvent != null;

        private TenLevelChallengeEvent TenLevelChallengeEvent => GameApplication.Instance.World.GetGlobalComponent<SEMComponent>().RunningEvent<TenLevelChallengeEvent>();

        public override bool CanExecute() => IsTenLevelChallengeEventActive;

        public override void Execute() => ShowTenLevelChallengeEventMainScreen();

        private void ShowTenLevelChallengeEventMainScreen()
        {
            TenLevelChallengeEventMain tenLevelChallengeEventMain = new TenLevelChallengeEventMain(TenLevelChallengeEvent);
            // Input is blocked only around the push and is released as soon as Push returns.
            using(FlashTools.BlockInput(this))
            {
                Root.Instance.MenuStack.Push(tenLevelChallengeEventMain);
            }
        }
    }
}
