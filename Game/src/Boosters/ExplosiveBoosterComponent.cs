/*
 * Drives a booster that is aimed with a fake tile. Activate checks the inventory, spawns the fake
 * tile from FakeTileTemplate and darkens the board. MoveTo drags that tile and attaches it to the
 * level on the first move. UseOnTile then either hands the tile to FreeBlastTapLogic as a deferred
 * tap or calls Deactivate. Subclasses supply the item checks, the inventory top-up and the events
 * through internal virtual hooks, whose base versions refuse use and do nothing. IsActive is the
 * shared state that gates every step.
 */
using Game.Items;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Game.Inventories;
using Ixtarex.Engine;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Tutorials;
using Ixtarex.Util;
using Game.BoardEffects;
using Ixtarex.Aspects;

namespace Game.Boosters
{
    public class ExplosiveBoosterComponent : Component
    {
        /// <summary>
        /// Cached body of the fake tile, set together with FakeTileObject and cleared in
        /// Deactivate; MoveTo positions the tile through it.
        /// </summary>
        RigidBody2D fakeTileRigidBody = null;

        [FileName("Fake Tile", "*.bdae")] public virtual string FakeTileTemplate { get; set; } = null;
        public string ItemId => BoosterType.ToString();
        public virtual BoosterType BoosterType { get; set; }
        public GameObject FakeTileObject { get; private set; } = null;
        /// <summary>
        /// Requires a created fake tile; reading it while FakeTileObject is null throws
        /// NullReferenceException.
        /// </summary>
        public Tile FakeTile => FakeTileObject.GetComponent<Tile>();
        public bool IsActive { get; private set; } = false;
        public bool IsInfiniteAllowed { get; set; }

        /// <summary>
        /// While inactive, passes if the subclass hook accepts the inventory entry for ItemId or
        /// infinite use is allowed; an already active booster is refused.
        /// </summary>
        public bool CanActivate()
        {
            if (!IsActive)
            {
                var booster = World.GetGlobalComponent<Inventory>().GetKeyValuePair(ItemId);
                return CanUseBooster(booster.Key) || IsInfiniteAllowed;
            }

            return false;
        }

        [Verb, Composable]
        public bool Activate()
        {
            if (!IsActive)
            {
                var booster = World.GetGlobalComponent<Inventory>().GetKeyValuePair(ItemId);
                // With infinite use and an empty stock, one item is added first so the inventory
                // holds something for this booster.
                if (IsInfiniteAllowed && booster.Value == 0)
                {
                    var inventory = World.GetGlobalComponent<Inventory>();
                    AddBoosterInventoryItem();
                    booster = World.GetGlobalComponent<Inventory>().GetKeyValuePair(ItemId);
                }
                // The check is repeated here so that the same rules as CanActivate decide,
                // including after the top-up.
                if (CanActivate())
                {
                    IsActive = true;
                    GenerateFakeTile();
                    World.GetGlobalComponent<BoardEffectManager>().DarkenBackground();
                    return true;
                }
            }

            return false;
        }

        public void Deactivate()
        {
            if (IsActive)
            {
                // The tile is only attached to the level once MoveTo has run, so removal is
                // skipped if it was never moved.
                if (FakeTileObject.Parent != null)
                {
                    World.GetGlobalComponent<Level>().RemoveTile(FakeTile);
                }

                fakeTileRigidBody = null;
                FakeTileObject.Destroy();
                IsActive = false;

                World.GetGlobalComponent<BoardEffectManager>().UndarkenBackground();
                RaiseDeactivationEvent();
            }
        }

        void GenerateFakeTile()
        {
            // With no template nothing is created, and FakeTileObject keeps its previous value.
            if (FakeTileTemplate != null)
            {
                FakeTileObject = World.CreateObjectFromFile(FakeTileTemplate, "BoosterFakeTile");
                fakeTileRigidBody = FakeTileObject.GetComponent<RigidBody2D>();
            }
        }

        public void MoveTo(Vector3 position)
        {
            if (IsActive)
            {
                // The fake tile is recreated if it was destroyed while the booster stayed active.
                if (FakeTileObject.Destroyed)
                {
                    GenerateFakeTile();
                }

                // Attaching on the first move is what makes Deactivate's Parent check remove it
                // later.
                if (FakeTileObject.Parent == null)
                {
                    World.GetGlobalComponent<Level>().AddTile(FakeTile);
                }
                fakeTileRigidBody.SetPosition(new Vector2(position));
            }
        }

        public void UseOnTile()
        {
            if (!IsActive)
            {
                return;
            }

            // Taps are ignored while a booster placement is in progress and the current tutorial
            // allows generating boosters; with no tutorial at all, the ?? true makes this count as
            // allowed.
            bool isTutorialActive = World.GetGlobalComponent<GameLogic>().BoosterPlacementInProgress &&
                (World.GetGlobalComponent<TutorialManager>().CurrentTutorial?.CanGenerateBoosters ?? true);

            if (isTutorialActive)
            {
                return;
            }

            World.GetGlobalComponent<BoardEffectManager>().UndarkenBackground();

            var fakeCluster = World.GetGlobalComponent<Clusterizer>().GetTargetCluster(FakeTile);

            // if there is no valid tile under the fake tile or if we tap exactly over the fake tile again
            if (fakeCluster?.None() != false
                || (fakeCluster.TilesInCluster.Count() == 1 && fakeCluster.TilesInCluster.First() == FakeTile))
            {
                // IsActive stays true here, so a later tap can still use the booster.
                return;
            }

            var booster = World.GetGlobalComponent<Inventory>().GetKeyValuePair(ItemId);
            // The subclass hook calls the item's Use; only a true result lets the blast go ahead.
            if (CanUseBoosterOnTile(booster.Key))
            {
                // IsActive is cleared without destroying the fake tile, because the deferred tap
                // still needs FakeTile; no deactivation event is raised on this path.
                IsActive = false;
                World.GetGlobalComponent<FreeBlastTapLogic>().DeferredTap(FakeTile);
                RaiseBoosterTimeEvent();
            }
            else
            {
                // A refused use tears down the fake tile, restores the background and raises the
                // deactivation event.
                Deactivate();
            }
        }

        /// <summary>
        /// Base hooks refuse every item, so a plain component can activate only when
        /// IsInfiniteAllowed is set.
        /// </summary>
        internal virtual bool CanUseBooster(IInventoryItem inventoryItem)
        {
            return false;
        }

        internal virtual bool CanUseBoosterOnTile(IInventoryItem inventoryItem)
        {
            return false;
        }

        internal virtual void AddBoosterInventoryItem()
        {
        }

        internal virtual void RaiseBoosterTimeEvent()
        {

        }

        internal virtual void RaiseDeactivationEvent()
        {

        }
    }
}
