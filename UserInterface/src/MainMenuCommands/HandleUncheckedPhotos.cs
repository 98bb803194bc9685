/*
 * Reveals the next unseen narrative photo reward on the photo wall. CanExecute looks for any
 * NarrativePhotoData among Progression's unchecked story rewards. ExecuteAsync opens the wall for
 * the first photo's narrative with RevealPhoto set, and removes that photo from the unchecked list
 * only after the wall command completes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.Narrative;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class HandleUncheckedPhotos : AsyncCommand
    {
        private readonly ShowPhotoWall showPhotoWall;

        public HandleUncheckedPhotos(ShowPhotoWall showPhotoWall)
        {
            // Null is rejected here so ExecuteAsync can call the command without a check.
            this.showPhotoWall = showPhotoWall ?? throw new ArgumentNullException(nameof(showPhotoWall));
        }
        
        public override bool CanExecute()
        {
            var p = Root.GetGlobalComponent<Progression>();

            return p.UncheckedStoryRewards.OfType<NarrativePhotoData>().Any();
        }

        public override async Task ExecuteAsync()
        {
            var progression = Root.GetGlobalComponent<Progression>();
            // The null check covers the list having no photo left by the time this runs.
            var newPhoto = progression.UncheckedStoryRewards.OfType<NarrativePhotoData>().FirstOrDefault();
            if (newPhoto != null)
            {
                var menu = new UIMenu();
                var parameters = new PhotoWall.Parameters {NarrativeId = newPhoto.NarrativeId, RevealPhoto = true};

                await showPhotoWall.ExecuteAsync(parameters);

                progression.UncheckedStoryRewards.Remove(newPhoto);
            }
        }
    }
}
