/*
 * Launches Pointcut once per command instance, when the player is online and the hard tutorial has
 * ended. Connection status changes and scene loads into the main menu re-run UpdateState, which
 * caches the result and raises CanExecuteChanged only on a change. Execute passes the first-launch
 * flag to Pointcut, clears it, serializes all save data and marks the command as executed, which
 * disables it.
 */
using System;
using Ixtarex.Engine;
using Game.Components;
using Game.Levels;
using Game.Online;
using Game.Tutorials;
using Ixtarex.CaptainPlanet;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class TriggerLaunchPointcutCommand : Command, IDisposable
    {
        private bool canExecute;
        private EasyOnlineComponent EasyOnline { get; }
        private LevelManager LevelManager { get; }

        private TutorialManager TutorialManager => Root.GetGlobalComponent<TutorialManager>();

        /// <summary>
        /// Once set, it keeps CanExecuteInternal false for the rest of this instance's life.
        /// </summary>
        private bool executed = false;

        public TriggerLaunchPointcutCommand()
        {
            EasyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            LevelManager = Root.GetGlobalComponent<LevelManager>();
            EasyOnline.OnConnectionStatusChanged += ConnectionStatusChanged;
            LevelManager.SceneLoaded += SceneLoaded;
            UpdateState();
        }

        public void Dispose()
        {
            EasyOnline.OnConnectionStatusChanged -= ConnectionStatusChanged;
            LevelManager.SceneLoaded -= SceneLoaded;
        }

        public override bool CanExecute() => canExecute;

        public override void Execute()
        {
            var playerSave = Root.GetGlobalComponent<PlayerSave>();
            Pointcut.Launch(playerSave.SaveData.IsFirstLaunch);
            playerSave.SaveData.IsFirstLaunch = false;
            // Serializing at once stores the cleared first-launch flag, so a later launch passes
            // false to Pointcut.
            Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            executed = true;
            UpdateState();
        }

        private void ConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus connectionStatus) => UpdateState();
        private void SceneLoaded(object sender, SceneLoadEventArgs args)
        {
            // Loads of any other scene are ignored.
            if(LevelManager.IsInMainMenu)
            {
                UpdateState();
            }
        }

        private void UpdateState()
        {
            bool state = CanExecuteInternal();
            if(state != canExecute)
            {
                canExecute = state;
                RaiseCanExecuteChanged();
            }
        }

        private bool CanExecuteInternal()
        {
            return !executed && EasyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE &&
                   TutorialManager.IsHardTutorialEnded();
        }
    }
}
