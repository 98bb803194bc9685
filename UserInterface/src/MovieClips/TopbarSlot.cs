/*
 * Shows a currency amount on a tappable button and counts the label toward a target value. When
 * added to the stage it subscribes to the Economy's currency changes and initialises its value,
 * retrying on each Ticker tick until the Economy component exists; removal undoes this setup.
 * Subclasses override InitValue and Economy_OnCurrencyChanged to feed SetAmount, which either
 * snaps the label or attaches RefreshAmount to EnterFrame to step the shown value toward the
 * target. Every tap is tracked, and it is passed to OnTouchTap only when CanEnter allows.
 */
using System;
using Ixtarex.Engine;
using Game;
using Game.Components;
using Game.DataTables;
using Game.Tracking;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using Ixtarex.Aspects;
using static Game.Tracking.GameTrackingComponent;

namespace UserInterface.MovieClips
{
    [FastAccessProvider]
    public abstract class TopbarSlot : UIButton
    {
        public MovieClip icon;

        /// <summary>
        /// targetAmount is the last value given to SetAmount; currentAmount is what the label shows
        /// while it counts toward that value.
        /// </summary>
        protected long targetAmount;
        protected long currentAmount;

        protected readonly UiAction uiAction;


        protected abstract bool CanEnter { get; }


        private bool disableUpdating = false;
        public bool DisableUpdating
        {
            get { return this.disableUpdating; }
            // Any assignment re-attaches RefreshAmount exactly once; while true the handler stays
            // attached but returns early, so clearing the flag resumes counting on the next frame.
            set
            {
                this.disableUpdating = value;
                this.EnterFrame -= RefreshAmount;
                this.EnterFrame += RefreshAmount;
            }
        }


        protected bool IsAmountVisible { get; set; } = true;


        public TopbarSlot(UiAction uiAction) : base()
        {
            this.uiAction = uiAction;

            AddedToStage += ReferenceButton_AddedToStage;
            TouchTap += ReferenceButton_TouchTap;
        }

        public void UpdateToRealValue(bool instant = false)
        {
            var economy = Root.GetGlobalComponent<Economy>();
            // Animates by default, whereas the stage-add path calls InitValue with its own default
            // of instant.
            InitValue(economy, instant);
        }

        private void ReferenceButton_AddedToStage(object sender, EventArgs e)
        {
            // This handler doubles as a Ticker retry: removing it first keeps at most one pending
            // retry, and it re-adds itself each tick until the Economy component exists.
            Ticker.Instance.Tick -= ReferenceButton_AddedToStage;

            var economy = Root.GetGlobalComponent<Economy>();
            if (economy == null)
            {
                Ticker.Instance.Tick += ReferenceButton_AddedToStage;
                return;
            }

            economy.OnCurrencyChanged += Economy_OnCurrencyChanged;
            InitValue(economy);
            // Registered only after a successful init, so removal undoes exactly this setup.
            RemovedFromStage += ReferenceButton_RemovedFromStage;
        }

        private void ReferenceButton_RemovedFromStage(object sender, EventArgs e)
        {
            var economy = Root.GetGlobalComponent<Economy>();
            economy.OnCurrencyChanged -= Economy_OnCurrencyChanged;
            this.EnterFrame -= RefreshAmount;
            // Also drops any pending tick retry, and unregisters itself so a later add does not
            // register it twice.
            Ticker.Instance.Tick -= ReferenceButton_AddedToStage;
            RemovedFromStage -= ReferenceButton_RemovedFromStage;
            
        }

        private void ReferenceButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Every tap is tracked, even when CanEnter blocks OnTouchTap.
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(uiAction);
            if (CanEnter)
            {
                OnTouchTap(sender, touchEvent);
            }
        }

        protected abstract void OnTouchTap(object sender, TouchEventArgs touchEvent);

        protected virtual void Economy_OnCurrencyChanged(CurrencyType currency, long amount)
        {
        }

        protected virtual void InitValue(Economy economy, bool instant = true)
        {
        }

        public void SetAmount(long amount, bool instant = false)
        {
            this.targetAmount = amount;
            if (instant)
            {
                // An instant set snaps the label, the shown amount and the label scale; with
                // IsAmountVisible false the label is empty.
                Label = IsAmountVisible ? Root.Instance.Localization.FormatMoney(amount) : "";
                currentAmount = amount;
                LabelSprite.ScaleX = LabelSprite.ScaleY = 1.0f;
            }
            else
            {
                // Removing before adding keeps a single RefreshAmount subscription however often
                // SetAmount is called.
                this.EnterFrame -= RefreshAmount;
                this.EnterFrame += RefreshAmount;
            }
        }

        public long GetDisplayedAmount()
        {
            return this.currentAmount;
        }

        public long GetAmount()
        {
            return this.targetAmount;
        }

        private void RefreshAmount(object sender, EventArgs e)
        {
            if (DisableUpdating)
            {
                return;
            }

            float diff = targetAmount - currentAmount;
            // Gaps smaller than 2 snap to the target and stop the per-frame updates.
            if (Math.Abs(diff) < 2.0f)
            {
                currentAmount = targetAmount;
                // restore the Scale value just in case some other effect changed it
                LabelSprite.ScaleX = LabelSprite.ScaleY = 1.0f;
                this.EnterFrame -= RefreshAmount;
            }
            else
            {
                // Steps 10% of the gap when it exceeds 10, otherwise 1; from 0 toward 100 this
                // gives 10, 19, 28 and so on, and from 95 it gives 96, 97, 98, 99, then snaps to
                // 100.
                float newValue = currentAmount + (Math.Abs(diff) > 10.0f ? diff * 0.1f : (diff > 0.0f ? 1 : -1));
                if (diff > 0.0f)
                {
                    // Rounding toward the target makes each step move at least one unit; from 0
                    // toward 12 the step value 1.2 rounds up to 2.
                    currentAmount = GameMath.CeilInt(newValue);
                }
                else
                {
                    currentAmount = GameMath.FloorInt(newValue);
                }

                // If we want to achieve a Bounce efect instead of a Shrink efect, change LabelSprite to GraphicItem
                LabelSprite.ScaleX = LabelSprite.ScaleY = GameMath.Lerp(LabelSprite.ScaleY, 1.0f, 0.15f);
            }

            // Runs in both branches, so the snapped value is shown too; it falls back to plain
            // ToString when localization is unavailable.
            this.Label = IsAmountVisible ? Root.Instance?.Localization?.FormatMoney(currentAmount) ?? currentAmount.ToString() : string.Empty;
        }
    }
}
