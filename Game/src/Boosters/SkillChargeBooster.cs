/*
 * Lets the player spend a skill charge booster. Activate checks for the item or for infinite mode
 * and darkens the background. Use consumes the item unless infinite mode is on, saves, overcharges
 * the skill and calls Deactivate, which undarkens the background and raises
 * OnSkillChargeBoosterDeactivated.
 */
using System;
using Game.BoardEffects;
using Ixtarex.Engine.UI;
using Game.Localization;
using Game.Inventories;
using Game.Components;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Game.CharacterSkills;
using Game.Items;

namespace Game.Boosters
{
    public class SkillChargeBooster : Component
    {
        [Debug]
        public static bool EnableSkillChargeButton { get; set; } = false; // Enables the SkillChargeButton despite the level not being unlocked yet.

        public bool IsInfiniteAllowed { get; set; }

        public bool IsActive { get; private set; }

        public event Action OnSkillChargeBoosterDeactivated;

        // Check BoosterLocker class for a more complete explanation of the unlock system.
        const string SkillChargeBoosterTutorialLevelName = "SkillChargeTuto";
        public static int? UnlockLevel => BoosterLocker.GetUnlockLevel(SkillChargeBoosterTutorialLevelName);
        /// <summary>
        /// The debug flag overrides the lock check.
        /// </summary>
        public static bool IsBoosterLocked => EnableSkillChargeButton ? false : BoosterLocker.IsBoosterLocked(UnlockLevel);
        public string SkillChargeItemId => BoosterType.BoosterSkillCharge.ToString();
        Inventory inventory => World.GetGlobalComponent<Inventory>();

        public bool CanActivate()
        {
            // Holding the item is detected by a non-null key in the inventory pair; infinite mode
            // skips that check.
            return inventory.GetKeyValuePair(SkillChargeItemId).Key != null || IsInfiniteAllowed;
        }

        public bool Activate()
        {
            // IsActive is overwritten on each call, so a failed activation also clears an earlier
            // active state.
            IsActive = CanActivate();
            if(IsActive)
            {
                World.GetGlobalComponent<BoardEffectManager>().DarkenBackground();
            }
            return IsActive;
        }

        public void Deactivate()
        {
            IsActive = false;
            World.GetGlobalComponent<BoardEffectManager>().UndarkenBackground();
            OnSkillChargeBoosterDeactivated?.Invoke();
        }

        public void Use()
        {
            // Use does nothing unless an earlier Activate succeeded.
            if(IsActive)
            {
                if(!IsInfiniteAllowed)
                {
                    var skillchargeBoosterItem = inventory.GetKeyValuePair(SkillChargeItemId);
                    inventory.RemoveItem(skillchargeBoosterItem.Key);
                    // Saving right after the removal makes the spent booster persist.
                    World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
                }

                SkillCharge.OverChargeSkill();
                // Deactivate also undarkens the background and notifies listeners.
                Deactivate();
            }
        }
    }
}
