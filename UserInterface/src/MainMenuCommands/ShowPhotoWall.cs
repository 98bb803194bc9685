/*
 * Opens the photo wall screen for the given parameters. UI input is disabled, the menu's UI
 * elements are hidden and awaited, the screen is pushed with blur, and the main-menu map is hidden
 * when present.
 */
using System.Threading.Tasks;
using Game.DataTables;
using Game.Levels;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class ShowPhotoWall : AsyncCommand<PhotoWall.Parameters>
    {
        private readonly UIMenu menu;

        public ShowPhotoWall(UIMenu menu)
        {
            this.menu = menu;
        }

        public override async Task ExecuteAsync(PhotoWall.Parameters parameters)
        {
            var photoWall = new PhotoWall(parameters);

            // Input is switched off before the hide animation starts, so taps cannot reach the
            // menu while it transitions.
            FlashTools.DisableUiInput(true);
            await menu.HideUIElements(true);
            await FlashTools.PushScreenWithBlurAsync(photoWall);

            Root.GetGlobalComponent<Game.Scripts.MainMenuLogic>()?.Map?.Hide();
        }
    }
}
