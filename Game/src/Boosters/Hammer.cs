/*
 * Hammer form of ExplosiveBoosterComponent: it supplies the hammer blast tile template and booster
 * type, and binds the BoosterHammer inventory item to the base class's checks, top-up and events.
 * Its static lock state follows the "HammerTuto" tutorial level through BoosterLocker, unless the
 * debug flag forces it open.
 */
using Ixtarex.Engine;
using Game.Scripts;
using Game.Tutorials;
using Game.Inventories;
using Game.Items;
using Game.BoardEffects;
using Game.Scripts.Events;
using Ixtarex.Aspects;

namespace Game.Boosters
{
    public class Hammer : ExplosiveBoosterComponent
    {
        [Ixtarex.Engine.UI.Diagnostics.Debug("ABTest")]
        public static bool SnapOnTile { get; set; } = true;

        [Ixtarex.Engine.UI.Diagnostics.Debug("Debug")]
        public static bool EnableHammerButton { get; set; } = false;

        public override string FakeTileTemplate => "Templates/Tiles/HammerBlast.tx";
        public override BoosterType BoosterType => BoosterType.BoosterHammer;
        /// <summary>
        /// Recomputed on each read from the tutorial and level tables; null means never locked.
        /// </summary>
        public static int? UnlockLevel => BoosterLocker.GetUnlockLevel("HammerTuto");

        public static bool IsBoosterLocked
        {
            get
            {
                // The debug flag skips the level comparison entirely.
                if (EnableHammerButton)
                {
                    return false;
                }

                return BoosterLocker.IsBoosterLocked(UnlockLevel);
            }
        }

        /// <summary>
        /// Called by Activate when infinite use is allowed and the stock is zero; adds one hammer.
        /// </summary>
        internal override void AddBoosterInventoryItem()
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            inventory.AddItem(new BoosterHammer(), 1);
        }

        /// <summary>
        /// Only a BoosterHammer that has stock and reports CanUse passes; null or any other item
        /// type gives false.
        /// </summary>
        internal override bool CanUseBooster(IInventoryItem inventoryItem)
        {
            if(inventoryItem is BoosterHammer booster)
            {
                if(booster.HasItem() && booster.CanUse())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passes only when BoosterHammer.Use returns true; null or another item type gives false
        /// without calling Use.
        /// </summary>
        internal override bool CanUseBoosterOnTile(IInventoryItem inventoryItem)
        {
            if((inventoryItem as BoosterHammer)?.Use() == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises the generic OnBoosterUsed with this type first, then the hammer UI event; unset
        /// handlers are skipped.
        /// </summary>
        internal override void RaiseBoosterTimeEvent()
        {
            World.GetGlobalComponent<EventManager>().OnBoosterUsed?.Invoke(BoosterType);
            World.GetGlobalComponent<EventManager>().UI_HammerTime?.Invoke();
        }

        /// <summary>
        /// Invoked from Deactivate after the fake tile is destroyed and the background is restored.
        /// </summary>
        internal override void RaiseDeactivationEvent()
        {
            World.GetGlobalComponent<EventManager>().UI_OnHammerDeactivate?.Invoke();
        }
    }
}
