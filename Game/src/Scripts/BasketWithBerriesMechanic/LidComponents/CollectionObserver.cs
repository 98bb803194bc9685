/*
 * Turns global tile-collection animation events and one condition's fulfillment into three lid
 * callbacks: started, ended and fulfilled. Events are filtered by the condition's
 * TileTypeToCollect tag. A count of animations in flight makes started fire only for the first of
 * overlapping tiles and ended only when the last one lands. Start subscribes; Stop unsubscribes
 * and also clears the three callbacks.
 */
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Ixtarex.Engine;

namespace Game.Scripts.BasketWithBerriesMechanic.LidComponents
{
    public class CollectionObserver
    {
        /// <summary>
        /// Number of target tiles whose collection animation has started but not yet completed.
        /// </summary>
        private uint collectionCount = 0;

        public TileCollectionCondition Condition { get; set; }

        public System.Action CollectionStarted;
        public System.Action CollectionEnded;
        public System.Action CollectionFulfilled;

        private EventManager EventManager =>
            GameApplication.Instance.World.GetGlobalComponent<EventManager>();

        private bool IsCollecting => collectionCount != 0;

        public void Start()
        {
            Condition.TileConditionFulfilled += OnTileConditionFulfilled;
            EventManager.OnTileCollectionAnimationStarted += OnTileCollectionAnimationStarted;
            EventManager.OnTileCollectionAnimationComplete += OnTileCollectionAnimationComplete;
        }

        public void Stop()
        {
            // With the callbacks cleared, a later Start raises nothing until they are assigned
            // again.
            ClearActions();
            Condition.TileConditionFulfilled -= OnTileConditionFulfilled;
            EventManager.OnTileCollectionAnimationStarted -= OnTileCollectionAnimationStarted;
            EventManager.OnTileCollectionAnimationComplete -= OnTileCollectionAnimationComplete;
        }

        private void OnTileConditionFulfilled(string tag)
        {
            if (IsTargetTag(tag))
            {
                CollectionFulfilled?.Invoke();
            }
        }

        void OnTileCollectionAnimationStarted(string tag)
        {
            if (!IsTargetTag(tag))
            {
                return;
            }

            // Example: tiles A and B start, count 0→1 fires CollectionStarted and 1→2 fires
            // nothing; A completes 2→1, then B completes 1→0 and fires CollectionEnded.
            if (!IsCollecting)
            {
                CollectionStarted?.Invoke();
            }

            collectionCount++;
        }

        void OnTileCollectionAnimationComplete(string tag)
        {
            if (!IsTargetTag(tag))
            {
                return;
            }

            collectionCount--;

            if (!IsCollecting)
            {
                CollectionEnded?.Invoke();
            }
        }

        /// <summary>
        /// Compares with the current condition's tag on each call, so the filter follows any change
        /// of TileTypeToCollect.
        /// </summary>
        bool IsTargetTag(string tag) => Condition.TileTypeToCollect == tag;

        void ClearActions()
        {
            CollectionStarted = null;
            CollectionEnded = null;
            CollectionFulfilled = null;
        }
    }
}
