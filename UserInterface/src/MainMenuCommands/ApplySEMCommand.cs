/*
 * Exposes applying and cleaning up received social events as a command that is available only
 * while the main menu has a map loaded. Because that condition is polled rather than pushed, the
 * command re-raises CanExecuteChanged on new social events, DLC mounts and Iris asset downloads.
 * The two observable subscriptions are owned by one disposable, while the asset event uses a plain
 * handler, so Dispose has to release both.
 */
using System;
using System.Reactive.Disposables;
using Game;
using Game.Scripts;
using Game.Scripts.Events;
using Game.SocialEvents;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class ApplySEMCommand : Command, IDisposable
    {
        private readonly IDisposable disposables;

        public ApplySEMCommand()
        {
            // Collecting both subscriptions lets Dispose end them with a single call.
            var d = new CompositeDisposable();

            d.Add(Root.GetGlobalComponent<SEMComponent>().ReceivedSocialEvents.Subscribe((_) => RaiseCanExecuteChanged()));


            d.Add(DlcManager.Instance.WhenDlcMounted.Subscribe(_ => RaiseCanExecuteChanged()));

            disposables = d;

            var eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnIrisAssetDownloaded += EventManager_OnIrisAssetDownloaded;
        }

        public void Dispose()
        {
            disposables.Dispose();

            var eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnIrisAssetDownloaded -= EventManager_OnIrisAssetDownloaded;
        }

        public override bool CanExecute() => IsMapAvailable;

        public override void Execute()
        {
            Root.GetGlobalComponent<SEMComponent>().ApplyAndCleanupEvents();
        }

        /// <summary>
        /// The null-conditional makes a missing MainMenuLogic component count as no map, so
        /// CanExecute returns false instead of throwing.
        /// </summary>
        private bool IsMapAvailable => Root.GetGlobalComponent<MainMenuLogic>()?.Map != null;

        private void SEMComponent_ReceiveSocialEvents() => RaiseCanExecuteChanged();

        private void DlcManager_OnDlcMounted(string dlcName) => RaiseCanExecuteChanged();

        private void EventManager_OnIrisAssetDownloaded(string assetName) => RaiseCanExecuteChanged();
    }
}
