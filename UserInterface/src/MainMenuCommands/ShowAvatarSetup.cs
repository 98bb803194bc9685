/*
 * Prompts for avatar setup when the caller's condition holds, the saved display info has no
 * avatar, and the online connection is ONLINE. The screen is pushed without awaiting, so Execute
 * returns at once.
 */
using System;
using Game.Online;
using UserInterface.Commands;
using UserInterface.Screens;
using Ixtarex.Util;

namespace UserInterface.MainMenuCommands
{
    public class ShowAvatarSetup : Command
    {
        private readonly Func<bool> condition;

        public ShowAvatarSetup(Func<bool> condition)
        {
            this.condition = condition ?? throw new ArgumentNullException(nameof(condition));
        }

        public override bool CanExecute()
        {
            var saveData = Root.GetGlobalComponent<OnlineOnlyComponent>().SaveData;
            
            // The condition runs first; the connection status is read only when it and the
            // empty-avatar check both pass.
            return condition() && string.IsNullOrEmpty(saveData.UserDisplayInfo.Avatar) && Root.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE;
        }

        public override void Execute()
		{
			FlashTools.PushScreenWithBlurAsync(new AvatarSetup()).FireAndForget();
        }
    }
}
