/*
 * Wraps applying the Hestia config as a UI command whose availability follows the online
 * component's CanApplyHestiaConfig flag and its change event. Dispose must be called to detach the
 * handler from the long-lived global component.
 */
using System;
using Game.Online;
using Game.Scripts.Events;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class ApplyHestiaConfigCommand : Command, IDisposable
    {
        private readonly EasyOnlineComponent easyOnline;

        public ApplyHestiaConfigCommand()
        {
            easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            easyOnline.CanApplyHestiaConfigChanged += CanApplyHestiaConfigChanged;
        }

        public void Dispose()
        {
            easyOnline.CanApplyHestiaConfigChanged -= CanApplyHestiaConfigChanged;
        }

        public override bool CanExecute() => easyOnline.CanApplyHestiaConfig;

        public override void Execute()
        {
            // Passing forced: false makes this the non-forced apply; listeners of
            // OnAfterHestiaApplied are notified only after the apply call returns.
            easyOnline.ApplyHestiaConfig(forced: false);

            var eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnAfterHestiaApplied?.Invoke();
        }

        private void CanApplyHestiaConfigChanged(object sender, EventArgs args) => RaiseCanExecuteChanged();
    }
}
