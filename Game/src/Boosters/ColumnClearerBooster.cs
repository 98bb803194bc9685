/*
 * Column-clearer form of ExplosiveBoosterComponent: it supplies the blast tile template and
 * booster type, and plugs the BoosterColumnClearer inventory item into the base class's checks,
 * top-up and event hooks. Its static lock state comes from the "ColumnClearerTuto" tutorial level
 * through BoosterLocker, unless a debug flag forces the button open.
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
    public class ColumnClearerBooster : ExplosiveBoosterComponent
    {
        const string ColumnClearerBoosterTutorialLevelName = "ColumnClearerTuto";

        public override string FakeTileTemplate => "Templates/Tiles/ColumnClearBlast.tx";
        public override BoosterType BoosterType => BoosterType.BoosterColumnClearer;

        [Ixtarex.Engine.UI.Diagnostics.Debug("Debug")]
        public static bool EnableColumnClearerButton { get; set; } = false;

        /// <summary>
        /// Recomputed on every read through both data tables; null means no lock applies.
        /// </summary>
        public static int? UnlockLevel => BoosterLocker.GetUnlockLevel(ColumnClearerBoosterTutorialLevelName);

        public static bool IsBoosterLocked
        {
            get
            {
                // The debug flag overrides the level check entirely.
                if (EnableColumnClearerButton)
                {
                    return false;
                }

                return BoosterLocker.IsBoosterLocked(UnlockLevel);
            }
        }

        /// <summary>
        /// Used by Activate when infinite use is allowed and the stock is zero; adds exactly one
        /// item.
        /// </summary>
        internal override void AddBoosterInventoryItem()
        {
            var inventory = World.GetGlobalComponent<Inventory>();
            inventory.AddItem(new BoosterColumnClearer(), 1);
        }

        /// <summary>
        /// Only a BoosterColumnClearer that both has stock and can be used passes; null or any
        /// other item type gives false.
        /// </summary>
        internal override bool CanUseBooster(IInventoryItem inventoryItem)
        {
            if (inventoryItem is BoosterColumnClearer booster)
            {
                if (booster.HasItem() && booster.CanUse())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Calls Use on the item and passes only when it returns true; for null or another item
        /// type, Use is never called and the result is false.
        /// </summary>
        internal override bool CanUseBoosterOnTile(IInventoryItem inventoryItem)
        {
            if ((inventoryItem as BoosterColumnClearer)?.Use() == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises the generic OnBoosterUsed with this type first, then the column-specific UI
        /// event; either handler may be unset.
        /// </summary>
        internal override void RaiseBoosterTimeEvent()
        {
            World.GetGlobalComponent<EventManager>().OnBoosterUsed?.Invoke(BoosterType);
            World.GetGlobalComponent<EventManager>().UI_ColumnClearerTime?.Invoke();
        }

        /// <summary>
        /// Invoked from Deactivate after the fake tile is gone and the background is restored.
        /// </summary>
        internal override void RaiseDeactivationEvent()
        {
            World.GetGlobalComponent<EventManager>().UI_OnColumnClearerDeactivate?.Invoke();
        }
    }
}
