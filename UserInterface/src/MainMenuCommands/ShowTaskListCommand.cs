/*
 * Opens the stories and quests list from the main menu. It first awaits the hiding of the main
 * menu's UI elements. It then builds lists of the active main stories and the upcoming stories
 * from progression and pushes a screen showing both.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Game.Components;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowTaskListCommand : AsyncCommand
    {
        private readonly MainMenu mainMenu;

        public ShowTaskListCommand(MainMenu mainMenu)
        {
            this.mainMenu = mainMenu;
        }

        public override async Task ExecuteAsync()
        {
            await mainMenu.HideUIElements(true);

            Progression progression = Root.GetGlobalComponent<Progression>();
            // ToList materializes both sequences before they are passed to the screen.
            var mainStories = progression.CreateActiveMainStories().ToList();
            var comingStories = progression.CreateComingStories().ToList();
            StoriesQuests storiesQuests = new StoriesQuests(mainStories, comingStories);
            Root.Instance.MenuStack.Push(storiesQuests);
        }
    }
}
