/*
 * Defers a tile's action until its delay ends. It then hits the destructible items on the tile's
 * game object and runs either the full action or the intermezzo hook, depending on whether the
 * tile should now be destroyed. OnStart gathers the tile and its items, and Init sets the delay,
 * callback and provider type. After either hook, the completion callback receives the tile and the
 * component removes itself. WillBeDestroyed lets subclasses predict the outcome without hitting
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Destructible;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts
{
    [FastImpl]
    public abstract class TileAction : DelayedComponent, IPausable
    {
        private          List<DestructibleItem> destructibleItems;
        private          bool                   indestructible;
        protected        Tile                   Tile                     { get; private set; }
        /// <summary>
        /// Passed to each item's TryToDestroy as the source of the hit; defaults to the user.
        /// </summary>
        protected        ClusterProviderType    providerType         = ClusterProviderType.User;
        private          Action<Tile>           onCollectionComplete = null;

        protected abstract void OnTileAction();
        
        protected abstract void OnTileActionIntermezzo();

        /// <summary>
        /// A null delay is treated as zero.
        /// </summary>
        protected void Init(Time? delay, Action<Tile> onCollectionComplete,
            ClusterProviderType providerType = ClusterProviderType.User)
        {
            Init(delay ?? Time.Zero);
            this.onCollectionComplete = onCollectionComplete;
            this.providerType         = providerType;
        }

        public override void OnStart()
        {
            Tile                = GetComponent<Tile>();
            // Filled once here, so items added to the game object later are never hit by this
            // action.
            destructibleItems   = new List<DestructibleItem>();
            Tile.GameObject.AllActiveComponents
                .Where(component => component is DestructibleItem)
                .ForEach(component => destructibleItems.Add(component as DestructibleItem));
            var tiedUp = Tile.IsTiedUp;
            // A tied-up tile counts as indestructible: its items still take hits, but the full
            // action never runs.
            indestructible = Tile.Indestructible || tiedUp;
        }

        protected override void OnDelayEnded() => Act();

        private void Act()
        {
            var destroy = TryToDestroy();
            if (destroy)
            {
                OnTileAction();
            }
            else
            {
                OnTileActionIntermezzo();
            }

            // Runs after both branches, so the callback fires and the component is removed whether
            // or not the tile was destroyed.
            OnActEnd();
        }

        /// <summary>
        /// Hits items in order and stops after the first survivor. For items A (dies), B (survives)
        /// and C, only A and B are hit and the result is false. With no items the result is true
        /// unless the tile is indestructible.
        /// </summary>
        private bool TryToDestroy()
        {
            var destroy = true;
            if (destructibleItems.Count > 0)
            {
                foreach (var d in destructibleItems)
                {
                    if (destroy == false)
                    {
                        break;
                    }

                    d.Hit();
                    d.TryToDestroy(providerType);
                    destroy = d.IsAlive() == false;
                }
            }

            if (indestructible)
            {
                destroy = false;
            }

            return destroy;
        }

        protected virtual void OnActEnd()
        {
            onCollectionComplete?.Invoke(Tile);
            GameObject.RemoveComponent(this);
        }

        /// <summary>
        /// Same walk as TryToDestroy without hitting. It is true only when every item is barely
        /// alive, or when there are none, and it is false for an indestructible tile.
        /// </summary>
        protected bool WillBeDestroyed()
        {
            var willBeDestroyed = true;
            if (destructibleItems.Count > 0)
            {
                foreach (var d in destructibleItems)
                {
                    if (willBeDestroyed == false)
                    {
                        break;
                    }

                    willBeDestroyed = d.IsBarelyAlive();
                }
            }

            if (indestructible)
            {
                willBeDestroyed = false;
            }

            return willBeDestroyed;
        }
    }
}
