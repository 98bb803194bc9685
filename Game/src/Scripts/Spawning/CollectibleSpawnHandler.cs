/*
 * Decides which collectible item the spawner should produce and whether one may spawn right now.
 * OnStart caches global components and subscribes to SEMComponent.OnPostStarted. When that fires,
 * SetCollectibleItem takes the first running CollectionEvent on the current level, or else the
 * first CollectionSagaMapEvent. If that event is unfinished, it resolves the event's tile type to
 * ItemData and a tile tag. Spawners check ShouldSpawnFromQueue or ShouldSpawnCollectible and then
 * call DequeueItemData, which hands out queued items in order before the event collectible. OnStop
 * disposes the subscription.
 */
using Game.Components;
using Game.DataTables;
using Game.SideProgress.BattlePass;
using Game.Scripts.Events;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.Tracking;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;

namespace Game.Scripts.Spawning
{
    public class CollectibleSpawnHandler : Component
    {
        private Level level;
        private EventActivity eventActivity;
        private CollectionEvent collectionEvent;
        private CollectionSagaMapEvent collectionSagaMapEvent;
        private ItemDataTable itemDataTable;
        private GameLogic gameLogic;

        /// <summary>
        /// Filled by AddToSpawnQueue; while it holds anything, DequeueItemData returns its items
        /// instead of CollectibleItemData.
        /// </summary>
        private Queue<ItemData> spawnQueue;
        private ItemData CollectibleItemData { get; set; }
        private string CollectibleItemTag { get; set; }
        private bool SpawnFromQueue => spawnQueue.Count > 0;

        private IDisposable disposables;

        public override void OnStart()
        {
            spawnQueue = new Queue<ItemData>();
            gameLogic = World.GetGlobalComponent<GameLogic>();
            eventActivity = World.GetGlobalComponent<EventActivity>();
            itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            level = World.GetGlobalComponent<Level>();

            disposables = new CompositeDisposable()
            {
                World.GetGlobalComponent<SEMComponent>().OnPostStarted.Subscribe(_ => SetCollectibleItem())
            };
        }

        public override void OnStop() => disposables?.Dispose();

        void SetCollectibleItem()
        {
            // Both lookups are kept in fields because MaxSpawnAmountReached checks them later in
            // the same priority order.
            collectionEvent = eventActivity.GetFirstRunningEventOnCurrentLevel<CollectionEvent>();
            collectionSagaMapEvent = eventActivity.GetFirstRunningEventOnCurrentLevel<CollectionSagaMapEvent>();

            // A running CollectionEvent takes precedence, and the saga map event is used only when
            // there is none. If the chosen event is already complete, CollectibleItemData is not
            // assigned here and keeps its previous value.
            if (collectionEvent != null)
            {
                if (!((IBattlePassDataProvider)collectionEvent.Rewarding).IsEventCompleted())
                {
                    AssignCollectibleItemData(collectionEvent.TileTypeToSpawn);
                }
            }
            else if (collectionSagaMapEvent != null)
            {
                if (!collectionSagaMapEvent.Rewarding.MaxProgressReached())
                {
                    AssignCollectibleItemData(collectionSagaMapEvent.TileTypeToSpawn);
                }
            }

            var oneLinerTracking = World.GetGlobalComponent<OneLinerTracking>();
            // Tracking receives an empty string when no collectible item is set.
            oneLinerTracking.CollectibleItemTag = CollectibleItemData?.Id ?? string.Empty;
        }

        /// <summary>
        /// Returns null when the queue is empty and no collectible item is set.
        /// </summary>
        public ItemData DequeueItemData() => SpawnFromQueue ? spawnQueue.Dequeue() : CollectibleItemData;

        private void AssignCollectibleItemData(string tileTypeToSpawn)
        {
            if (string.IsNullOrEmpty(tileTypeToSpawn)) { return; }


            // A missing key leaves items null, which clears CollectibleItemData and leaves the old
            // tag in place.
            itemDataTable.Items.TryGetValue(tileTypeToSpawn, out ItemData items);
            CollectibleItemData = items;

            if (CollectibleItemData == null) { return; }

            CollectibleItemTag = World.GetGlobalComponent<TileTagCache>().GetTag(CollectibleItemData.TemplateFilename);
        }

        private bool MaxSpawnAmountReached()
        {
            if (collectionEvent != null)
            {
                // The cap counts as reached once unaccounted tokens meet or exceed SpawnAmount.
                // For example, SpawnAmount 5 with 5 unaccounted tokens gives 0, so spawning stops.
                return collectionEvent.SpawnAmount - collectionEvent.Scoring.UnaccountedTokens <= 0;
            }
            else if (collectionSagaMapEvent != null)
            {
                return collectionSagaMapEvent.SpawnAmount - collectionSagaMapEvent.Scoring.UnaccountedTokens <= 0;
            }

            return false;
        }

        internal bool ShouldSpawnFromQueue() => SpawnFromQueue;
        internal bool ShouldSpawnCollectible(SpawningPoint spawningPoint)
        {
            // Every condition must hold. One of them rejects the spawn while any tile on stage
            // already carries the collectible tag, so this check lets a new collectible appear
            // only when none is present.
            return CollectibleItemData != null &&
                    !gameLogic.IsLevelEnded &&
                    !MaxSpawnAmountReached() &&
                    !level.GetTilesOnStage(true, true, true).Any(t => t.Tag == CollectibleItemTag) &&
                    spawningPoint.CanSpawnCollectible();
        }

        public void AddToSpawnQueue(ItemData itemData)
        {
            // Null items are ignored, so DequeueItemData never returns a null from the queue.
            if (itemData != null)
            {
                spawnQueue.Enqueue(itemData);
            }
        }
    }
}
