/*
 * Shows a booster's count or lock state on a button. Init records the booster type and the lock
 * flag. Refresh reads the inventory count for that booster, takes one off when the current random
 * booster has the same type, and assigns the result to Amount. Setting Amount redraws the
 * background, icon and amount badge. Init does not redraw, so a changed lock flag shows only after
 * the next Refresh.
 */
using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using UserInterface;
using UserInterface.MovieClips;
using Ixtarex.Engine.UI.Flash.Filters;
using Game.Boosters;
using Game.Components;
using Game.Inventories;
using Game.Tutorials;

namespace UserInterface.MovieClips
{
    public class ButtonActivateBooster : UIButton , IFastAccess
    {
        public Game.Boosters.BoosterType BoosterType { get; set; }

        public MovieClip bg;
        public MovieClip icon;
        public BoosterSlotAmount boosterSlotAmount;

        int amount = 0;
        public bool IsInfinite;
        public bool IsLocked { get; protected set; } = false;

        public int Amount
        {
            get => amount;
            private set
            {
                amount = value;
                UpdateBgAndIcons();
            }
        }

        /// <summary>
        /// Sets saturation 1 on both backgrounds before choosing a frame. Locked desaturates the
        /// icon and hides the badge; otherwise IsInfinite picks either the infinity icon or the
        /// number text, never both.
        /// </summary>
        void UpdateBgAndIcons()
        {
            bg.SetSaturation(1);
            boosterSlotAmount.GetChildByName("bg").SetSaturation(1);
            if (IsLocked)
            {
                bg.GotoAndStop("locked");
                icon.Desaturate();
                boosterSlotAmount.Visible = false;
            }
            else
            {
                bg.GotoAndStop("normal");
                boosterSlotAmount.iconInfinity.Visible = IsInfinite;
                boosterSlotAmount.tf.Visible = !IsInfinite;
                boosterSlotAmount.Label = Root.Instance.Localization.FormatNumber(amount);
            }
        }

        public ButtonActivateBooster()
        {
            // Disables pointer input on the amount badge and all of its children, so the badge
            // itself does not take touches.
            boosterSlotAmount.MouseChildren = boosterSlotAmount.MouseEnabled = false;
            TouchEndAudio = string.Empty;
        }

        public void Refresh()
        {
            var inventory = Root.GetGlobalComponent<Inventory>();
            var randomBoosterRewardGiver = Root.GetGlobalComponent<RandomBoosterRewardGiver>();

            // Example: the inventory holds 3 of this booster and the current random booster has
            // the same type, so Amount becomes 3 - 1 = 2. With no current random booster, ?.
            // yields null, the comparison is false and nothing is taken off.
            int amountFromRandomBooster = randomBoosterRewardGiver.CurrentRandomBooster?.Type == BoosterType ? 1 : 0;
            
            Amount = inventory.GetKeyValuePair(TutorialUtils.GetBoosterId(BoosterType)).Value - amountFromRandomBooster;
        }

        public void Init(Game.Boosters.BoosterType boosterType, bool isLocked = false, int? unlockLevel = null)
        {
            BoosterType = boosterType;
            IsLocked = isLocked;
        }
    }
}
