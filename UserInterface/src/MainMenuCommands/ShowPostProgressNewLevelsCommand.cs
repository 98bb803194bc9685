/*
 * Announces newly added post-progress levels once the region line has no next level, post progress
 * is not Started and new levels are flagged. Online, it shows the first-time screen for the
 * Unknown state or the new-levels screen for Learned. It then marks the state Started, clears the
 * new-levels flag and raises OnNewPostProgressLevelsAdded. Offline, a no-internet screen is shown
 * at most once per instance and the flags are left as they are, so the command qualifies again
 * later.
 */
using System.Threading.Tasks;
using Game.Levels;
using Game.Online;
using Game.PostProgress;
using Game.Scripts;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class ShowPostProgressNewLevelsCommand : AsyncCommand
    {
        private readonly LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
        /// <summary>
        /// Unlike levelManager, this is looked up on every access, so it does not depend on when
        /// the command was constructed.
        /// </summary>
        private PostProgressManager postProgressManager => Root.GetGlobalComponent<PostProgressManager>();

        private bool alreadyShownNoInternet = false;
        
        public override bool CanExecute()
        {
            return levelManager.LevelLines.ContainsKey(LevelType.Region) && 
                   !levelManager.HasNextLevel(LevelType.Region) &&
                   postProgressManager.SaveData.PostProgressState != PostProgressState.Started && 
                   postProgressManager.HasNewLevels;
        }

        public override async Task ExecuteAsync()
        {
            bool hasInternet = Root.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus ==
                               EasyOnlineComponent.EConnectionStatus.ONLINE;
            if(hasInternet)
            {
                if(postProgressManager.PostProgressState == PostProgressState.Unknown)
                {
                    var postFinalLevelScreen = new Screens.PostFinalLevel();            
                    await FlashTools.PushScreenWithBlurAsync(postFinalLevelScreen);
                }
                else if(postProgressManager.PostProgressState == PostProgressState.Learned)
                {
                    var postProgressNewLevelsScreen = new Screens.PostProgressNewLevels();            
                    await FlashTools.PushScreenWithBlurAsync(postProgressNewLevelsScreen);
                }

                // Reached for every online state that passed CanExecute, including states neither
                // screen handles. Any state other than Started therefore ends here as Started.
                postProgressManager.PostProgressState = PostProgressState.Started;
                postProgressManager.HasNewLevels = false;
                Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnNewPostProgressLevelsAdded?.Invoke();
            }
            else if(!alreadyShownNoInternet)
            {
                alreadyShownNoInternet = true;
                var postProgressNoInternetScreen = new Screens.PostProgressNoInternet();            
                await FlashTools.PushScreenWithBlurAsync(postProgressNoInternetScreen);
            }

            // Input is re-enabled on every path, including when the no-internet screen was already
            // shown and nothing was pushed.
            FlashTools.DisableUiInput(false);
        }
    }
}
