/*
 * Shows saved pointcuts held by PointcutHandler as announcement or compensation popups. The
 * constructor subscribes to the handler's arrival event, and Dispose removes that subscription. On
 * each arrival the command raises CanExecuteChanged if an unchecked pointcut now exists, so
 * listeners can run it. Execute takes one saved pointcut from the handler and shows the matching
 * popup.
 */
using System;
using Game.Online;
using Game.Scripts;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class ShowSavedPointcuts : Command, IDisposable
    {
        private bool disposed = false;

        public ShowSavedPointcuts()
        {
            Root.GetGlobalComponent<PointcutHandler>().OnPointcutArrived += OnPointcutArrived;
        }

        public void Dispose()
        {
            // The disposed flag makes repeated Dispose calls unsubscribe only once.
            if (!disposed)
            {
                Root.GetGlobalComponent<PointcutHandler>().OnPointcutArrived -= OnPointcutArrived;
                disposed = true;
            }
        }

        public override bool CanExecute()
        {
            return Root.GetGlobalComponent<PointcutHandler>().HasAnyUncheckedPointcuts();
        }

        public override void Execute()
        {
            PointcutData pointcutData = Root.GetGlobalComponent<PointcutHandler>().GetSavedPointcut();
            ShowPointcut(pointcutData);
        }


        private void ShowPointcut(PointcutData pointcutData)
        {
            // Only the two listed types show a popup; any other type falls through the switch and
            // nothing is shown.
            switch (pointcutData.pointcutType)
            {
                case PointcutType.ANNOUNCEMENT:
                    Root.Instance.UI_ShowAnnouncementPopup(pointcutData.message);
                    break;
                case PointcutType.COMPENSATION:
                    Root.Instance.UI_ShowCompensationPopup(pointcutData.rewards, pointcutData.message);
                    break;
            }
        }

        private void OnPointcutArrived()
        {
            if (CanExecute())
            {
                RaiseCanExecuteChanged();
            }
        }
    }
}
