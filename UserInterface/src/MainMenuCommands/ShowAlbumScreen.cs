/*
 * Opens a new album screen by pushing it onto the root menu stack, with no precondition of its
 * own.
 */
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowAlbumScreen : Command
    {
        public override void Execute()
        {
            var screen = new AlbumScreen();
            Root.Instance.MenuStack.Push(screen);
        }
    }
}
