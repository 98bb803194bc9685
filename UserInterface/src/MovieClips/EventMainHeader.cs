/*
 * Event banner control whose frame and texts are filled by a pluggable updater object rather than
 * by itself. SetCustomUpdater has to be called before the control reaches the stage, because the
 * one-shot AddedToStage handler calls UpdateHeader, which forwards straight to the updater and
 * would fail on a null one. The updater writes into this header's public clips and then calls
 * Update_BattlePassButton_TouchTap, so the unlock tap goes to the purchase screen only while the
 * pass is not bought.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class EventMainHeader : Control // EventMainHeader
    {
        public Textfield textFreeReward;
        public Textfield textEventCompletedTitle;
        public Textfield textEventCompletedDesc;
        public BattlePassButton battlePassButton;
        public MovieClip renderFreeReward;
        public UIButton btnCheck;
        public IconEventTier tier;
        public MovieClip iconNotification;

        public EventMainHeader() : base()
        {
            AddedToStage += EventMainHeader_AddedToStage;
        }

        private IEventMainHeaderUpdater updater;
        public void SetCustomUpdater(IEventMainHeaderUpdater updater)
        {
            this.updater = updater;
            // The back-reference lets the updater write into this header's public fields.
            updater.header = this;
        }

        private void EventMainHeader_AddedToStage(object sender, System.EventArgs e)
        {
            // Unsubscribing first makes the setup run once, even if the control is later removed
            // and added to the stage again.
            AddedToStage -= EventMainHeader_AddedToStage;

            textFreeReward.AntiSpillType = AntiSpillType.H;
            textFreeReward.HtmlText = Root.Instance.Localization.FormatString("UI.EventMainHeaderFreeReward");

            battlePassButton.btnUnlock.Visible = false;

            UpdateHeader();

            btnCheck.TouchTap += BtnCheck_TouchTap;
        }

        public void UpdateHeader()
        {
            updater.UpdateHeader();
        }


        private void BattlePassButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            FlashTools.DisableUiInput();
            UserInterface.Screens.BuyBattlePass.ShowScreen();
        }

        private void BtnCheck_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            UserInterface.Screens.BattlePass.ShowBattlePassScreen();
        }

        internal void Update_BattlePassButton_TouchTap(bool isBattlePassPurchased)
        {
            // Removing the handler first keeps at most one subscription, so repeated header
            // updates do not stack handlers and open the purchase screen several times.
            battlePassButton.TouchTap -= BattlePassButton_TouchTap;

            if (!isBattlePassPurchased)
            {
                battlePassButton.TouchTap += BattlePassButton_TouchTap;
            }
        }
    }
}
