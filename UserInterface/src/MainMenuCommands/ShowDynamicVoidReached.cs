/*
 * Shows the dynamic void reached screen once per game version while the player is in the dynamic
 * void section. ExecuteAsync stores the current version in the save data and sends a tracking
 * network message before pushing the screen, so later checks under the same version return false
 * even if the screen is dismissed early.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;
using UserInterface.Commands;
using Game.Components;
using Game.Online;
using UserInterface.Screens;
using Ixtarex.Engine;

namespace UserInterface.MainMenuCommands
{
    public class ShowDynamicVoidReached : AsyncCommand
    {
        /// <summary>
        /// Both components are looked up on every access rather than cached.
        /// </summary>
        private Progression progression => Root.GetGlobalComponent<Progression>();
        
        private PlayerSave playerSave => Root.GetGlobalComponent<PlayerSave>();

        public override bool CanExecute()
        {
            return progression.IsInDynamicVoidSection()
                   && playerSave.SaveData.AvailableActionPointLastVersionDynamic != GameApplication.Instance.Version;
        }
        
        public override Task ExecuteAsync()
        {
            playerSave.SaveData.AvailableActionPointLastVersionDynamic = GameApplication.Instance.Version;
            TypedNetworkMessage<object>.Send(ENetworkMessageType.TrackDynamicVoidReached, 0);
            return FlashTools.PushScreenWithBlurAsync(new AvailableActionPointReachedDynamic());
        }
    }
}
