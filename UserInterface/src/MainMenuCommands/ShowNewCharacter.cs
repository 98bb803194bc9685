/*
 * Displays the character-unlock screen for a given character: it hides the main menu's UI
 * elements, waits for that to finish, then pushes a GetCharacter screen onto the menu stack.
 */
using System.Threading.Tasks;
using Game.DataTables;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowNewCharacter : AsyncCommand<ShowNewCharacter.Parameters>
    {
        private readonly MainMenu mainMenu;
        
        public ShowNewCharacter(MainMenu mainMenu)
        {
            this.mainMenu = mainMenu;
        }

        /// <summary>
        /// Null parameters or a null character both disable the command; ExecuteAsync does not
        /// check again.
        /// </summary>
        public override bool CanExecute(Parameters parameters)
        {
            return parameters?.Character != null;
        }

        public override async Task ExecuteAsync(Parameters parameters)
        {
            await mainMenu.HideUIElements(true);
            
            Root.Instance.MenuStack.Push(new GetCharacter(parameters.Character));
        }

        /// <summary>
        /// Carries the character to show to ExecuteAsync.
        /// </summary>
        public class Parameters
        {
            public CharacterData Character { get; set; }
        }
    }
}
