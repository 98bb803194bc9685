/*
 * Offers a screen once per game version, when progression is in a static void section but not in a
 * dynamic one. Executing stores the current version in the save data, sends a message about the
 * shown version and pushes the screen. From then on CanExecute stays false until the game version
 * changes.
 */
using System.Threading.Tasks;
using Ixtarex.Engine;
using Game.Components;
using Game.Online;
using Game.Scripts;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowStaticVoicReached : AsyncCommand
    {
        private Progression progression => Root.GetGlobalComponent<Progression>();
        private PlayerSave playerSave => Root.GetGlobalComponent<PlayerSave>();

        public override bool CanExecute()
        {
            return progression.IsInDynamicVoidSection() == false && progression.IsInStaticVoidSection() &&
                   playerSave.SaveData.AvailableActionPointLastVersion != GameApplication.Instance.Version;
        }

        public override Task ExecuteAsync()
        {
            playerSave.SaveData.AvailableActionPointLastVersion = GameApplication.Instance.Version;
            TypedNetworkMessage<object>.Send(ENetworkMessageType.AvailableActionPointsLastShownVersion, 0, 0u);
            return new AvailableActionPointReached(false).PushScreenWithBlurAsync();
        }
    }
}
