/*
 * Base for commands that open a status screen for a social event of type TSocialEvent. Subclasses
 * supply the event, the availability check and a default screen. ExecuteAsync builds the screen,
 * pushes it with a blur and completes only once the screen has been removed from the stage.
 */
using System;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Components.CampaignMap;
using Game.Scripts;
using Game.SocialEvents;
using UserInterface.Commands;
using UserInterface.Components;

namespace UserInterface.MainMenuCommands
{
    public abstract class ShowSocialEventScreenCommand<TSocialEvent> : AsyncCommand where TSocialEvent : SocialEvent
    {
        protected abstract TSocialEvent SocialEvent { get; }

        public abstract override bool CanExecute();

        protected abstract UIMenu CreateMenu();

        public Func<TSocialEvent, UIMenu> MenuCreator { get; set; }

        protected SEMComponent Sem =>
            Root.GetGlobalComponent<SEMComponent>();

        public override async Task ExecuteAsync()
        {
            await ShowScreen();
        }

        private async Task ShowScreen()
        {
            // A MenuCreator assigned by the caller takes precedence; CreateMenu is used only when
            // MenuCreator is unset or returns null.
            UIMenu screen = MenuCreator?.Invoke(SocialEvent) ?? CreateMenu();
            await screen.PushScreenWithBlurAsync();
            await screen.WhenRemovedFromStage();
        }
    }
}
