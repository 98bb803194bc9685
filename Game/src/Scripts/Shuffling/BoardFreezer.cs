/*
 * Pauses physics on the board by setting Simulated to false on the rigid bodies of active tiles
 * and on active catenaries, and later turns it back on. FreezeBoard must run before UnfreezeBoard,
 * because it fills the two lists that UnfreezeBoard walks and then nulls. While the board is
 * frozen, any tile added to the level is also frozen and tracked.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.Shuffling
{
    public class BoardFreezer
    {
        private EventManager EventManager => this.World.GetGlobalComponent<EventManager>();
        private World World => GameApplication.Instance.World;

        /// <summary>
        /// Null outside a freeze. It holds the bodies that were switched off, so UnfreezeBoard
        /// re-enables only those.
        /// </summary>
        private List<RigidBody2D> frozenRigidBody2Ds = null;
        private List<Catenary2D> frozenCatenaries = null;

        public void FreezeBoard()
        {
            // Tiles added during the freeze reach OnTileAdded, which freezes them and appends them
            // to frozenRigidBody2Ds so they are unfrozen with the rest.
            this.EventManager.OnTileAdded += this.OnTileAdded;

            this.frozenRigidBody2Ds = this.CollectRigidBody2Ds();
            this.frozenCatenaries = this.CollectCatenaries();

            this.frozenRigidBody2Ds.ForEach(this.Freeze);
            this.frozenCatenaries.ForEach(this.Freeze);
        }

        public void UnfreezeBoard()
        {
            this.EventManager.OnTileAdded -= this.OnTileAdded;

            // Components that went inactive while frozen are left with Simulated off.
            this.frozenRigidBody2Ds
                .Where(this.IsActive)
                .ForEach(this.Unfreeze);

            this.frozenCatenaries
                .Where(this.IsActive)
                .ForEach(this.Unfreeze);

            this.frozenRigidBody2Ds.Clear();
            this.frozenCatenaries.Clear();

            this.frozenRigidBody2Ds = null;
            this.frozenCatenaries = null;
        }

        private void OnTileAdded(Tile tile)
        {
            this.Freeze(tile.RigidBody);

            // There is no active check here, unlike in CollectRigidBody2Ds; the filter in
            // UnfreezeBoard decides later.
            this.frozenRigidBody2Ds.Add(tile.RigidBody);
        }

        private List<RigidBody2D> CollectRigidBody2Ds() => this.World.GetGlobalComponent<Level>().AllTiles
            .Where(this.IsActive)
            .Select(tile => tile.RigidBody)
            .ToList();

        private List<Catenary2D> CollectCatenaries() => this.World.EnumerateActiveComponents<Catenary2D>(ComponentGroupOptions.Inclusive)
            .Where(this.IsActive)
            .ToList();

        private bool IsActive(Component component) => component.Active;

        private void Freeze(RigidBody2D rigidBody2D) => rigidBody2D.Simulated = false;
        private void Freeze(Catenary2D catenary2D) => catenary2D.Simulated = false;

        private void Unfreeze(RigidBody2D rigidBody2D) => rigidBody2D.Simulated = true;
        private void Unfreeze(Catenary2D catenary2D) => catenary2D.Simulated = true;
    }
}
