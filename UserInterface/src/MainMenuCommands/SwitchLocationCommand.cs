/*
 * Moves the main menu map to the location that a transport story left pending. The command is
 * available only while the main menu is the top screen and such a location is set. After the cloud
 * transition the pending location is cleared, which makes CanExecute false again.
 */
using System.Threading.Tasks;
using Ixtarex.Engine;
using Game.Components;
using Game.Components.CampaignMap;
using Game.Scripts;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class SwitchLocationCommand : AsyncCommand
    {
        public override bool CanExecute()
        {
            Map map = Root.GetGlobalComponent<MainMenuLogic>().Map;
            if(Root.Instance.MenuStack.Top is MainMenu menu && map.LocationAfterTransportStory != null)
            {
                return true;
            }

            return false;
        }

        public override async Task ExecuteAsync()
        {
            Map map = Root.GetGlobalComponent<MainMenuLogic>().Map;
            await map.SwitchLocationWithClouds(map.LocationAfterTransportStory);
            map.LocationAfterTransportStory = null;
        }
    }
}
