/*
 * Sends the player to the ten-level challenge event's main screen after a social event level. The
 * constructor subscribes to LevelManager.SceneLoading, and each load that carries level info sets
 * a flag, mirrored into Root.Instance.IsEventMenuRedirectionNeeded, to whether that level is a
 * SocialEvent level. CanExecute needs the flag and a running TenLevelChallengeEvent. Execute
 * clears the flag before starting the redirection, so it fires once per such level. Dispose drops
 * the scene-loading subscription.
 */
using System;
using Game.Levels;
using Game.Scripts;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Ixtarex.Engine;
using UserInterface.Commands;
using UserInterface.Redirections;
using Redirection = UserInterface.Screens.TenLevelChallengeEventMain.Redirection;

namespace UserInterface.MainMenuCommands
{
    public class RedirectToTenLevelChallengeEventMainCommand : Command, IDisposable
    {
        /// <summary>
        /// Set on scene loads and cleared by Execute.
        /// </summary>
        private bool isRedirectionEnabled;

        private bool IsTenLevelChallengeEventActive => TenLevelChallengeEvent != null;

        /// <summary>
        /// Looked up on every access, so it reflects whether the event is running right now.
        /// </summary>
        private TenLevelChallengeEvent TenLevelChallengeEvent => World.GetGlobalComponent<SEMComponent>().RunningEvent<TenLevelChallengeEvent>();

        private LevelManager LevelManager => World.GetGlobalComponent<LevelManager>();

        private MainMenuLogic MainMenuLogic => World.GetGlobalComponent<MainMenuLogic>();

        private World World => GameApplication.Instance.World;

        public RedirectToTenLevelChallengeEventMainCommand()
        {
            isRedirectionEnabled = false;
            LevelManager.SceneLoading += OnLoadingScene;
        }

        public void Dispose()
        {
            LevelManager.SceneLoading -= OnLoadingScene;
        }

        public override bool CanExecute()
        {
            bool canExecute = isRedirectionEnabled && IsTenLevelChallengeEventActive;

            return canExecute;
        }

        public override void Execute()
        {
            isRedirectionEnabled = false;
            RedirectToTenLevelChallengeEventMain();
        }

        /// <summary>
        /// Declared async void, so Execute returns before the redirection task finishes.
        /// </summary>
        private async void RedirectToTenLevelChallengeEventMain()
        {
	        Redirection redirection = CreateRedirection();
	        var redirectionTask = new RedirectionTask().Run(redirection);
	        await redirectionTask;
        }

        private Redirection CreateRedirection()
        {
			return new Redirection();
        }

        private void OnLoadingScene(object sender, SceneLoadEventArgs args)
        {
			LevelInfo level = args.LevelInfo;
			// Loads without level info leave the flag as the last level load set it.
			bool isLevelValid = level != null;
			if(isLevelValid)
			{
				// Any SocialEvent level counts here; the running-event check in CanExecute narrows
				// this to the ten-level challenge.
				bool isTenLevelChallengeEventLevel = level.Type == LevelType.SocialEvent;

				isRedirectionEnabled = Root.Instance.IsEventMenuRedirectionNeeded = isTenLevelChallengeEventLevel;
			}
        }
    }
}
