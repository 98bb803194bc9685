/*
 * Shows the post-progress "that's it" screen when three things hold: the region line has no next
 * level, post progress has started, and the post-progress region has no next level either. Once
 * the push completes, the state moves to Learned. That stops this command qualifying, because it
 * requires Started.
 */
using System.Threading.Tasks;
using Game.Levels;
using Game.Online;
using Game.PostProgress;
using Game.Scripts;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class ShowPostProgressCompletedCommand : AsyncCommand
    {
        /// <summary>
        /// Both managers are fetched once, at construction, so the command must be created after
        /// these global components exist.
        /// </summary>
        private readonly LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
        private readonly PostProgressManager postProgressManager = Root.GetGlobalComponent<PostProgressManager>();
        
        public override bool CanExecute()
        {
            return levelManager.LevelLines.ContainsKey(LevelType.Region) && 
                   !levelManager.HasNextLevel(LevelType.Region) &&
                   postProgressManager.SaveData.PostProgressState == PostProgressState.Started && 
                   !levelManager.HasNextLevel(LevelType.PostProgressRegion);
        }

        public override async Task ExecuteAsync()
        {
            var postProgressThatsItScreen = new Screens.PostProgressThatsIt();            
            await FlashTools.PushScreenWithBlurAsync(postProgressThatsItScreen);
            
            postProgressManager.PostProgressState = PostProgressState.Learned;
        }
    }
}
