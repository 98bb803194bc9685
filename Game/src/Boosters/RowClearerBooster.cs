/*
 * Row-clearer form of ExplosiveBoosterComponent: it supplies the row blast tile template and
 * booster type, and binds the BoosterRowClearer inventory item to the base class's checks, top-up
 * and event hooks. Its static lock state comes from the "RowClearerTuto" tutorial level through
 * BoosterLocker, unless a debug flag forces it open.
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
    public class RowClearerBooster : ExplosiveBoosterComponent
    {
        const string RowClearerBoosterTutorialLevelName = "RowClearerTuto";

        public override string FakeTileTemplate => "Templates/Tiles/RowClearBlast.tx";
        public override BoosterType BoosterType => BoosterType.BoosterRowClearer;

        [Ixtarex.Engine.UI.Diagnostics.Debug("Debug")]
        public static bool EnableRowClearerButton { get; set; } = false;

        /// <summary>
        /// Looked up afresh from both data tables on every read; null means no lock.
        /// </summary>
        public static int? UnlockLevel => BoosterLocker.GetUnlockLevel(RowClearerBoosterTutorialLevelName);

        public static bool IsBoosterLocked
        {
            get
            {
                // The debug flag overrides the level comparison.
                if (EnableRowClearerButton)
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
            inventory.AddItem(new BoosterRowClearer(), 1);
        }

        /// <summary>
        /// Only a BoosterRowClearer that has stock and can be used passes; null or other item types
        /// give false.
        /// </summary>
        internal override bool CanUseBooster(IInventoryItem inventoryItem)
        {
            if (inventoryItem is BoosterRowClearer booster)
            {
                if (booster.HasItem() && booster.CanUse())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passes only when BoosterRowClearer.Use returns true; for null or another type, Use is
        /// not called and the result is false.
        /// </summary>
        internal override bool CanUseBoosterOnTile(IInventoryItem inventoryItem)
        {
            if ((inventoryItem as BoosterRowClearer)?.Use() == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises the generic OnBoosterUsed with this type, then the row-specific UI event; either
        /// handler may be unset.
        /// </summary>
        internal override void RaiseBoosterTimeEvent()
        {
            World.GetGlobalComponent<EventManager>().OnBoosterUsed?.Invoke(BoosterType);
            World.GetGlobalComponent<EventManager>().UI_RowClearerTime?.Invoke();
        }

        /// <summary>
        /// Invoked from Deactivate once the fake tile is gone and the background is restored.
        /// </summary>
        internal override void RaiseDeactivationEvent()
        {
            World.GetGlobalComponent<EventManager>().UI_OnRowClearerDeactivate?.Invoke();
        }
    }
}
