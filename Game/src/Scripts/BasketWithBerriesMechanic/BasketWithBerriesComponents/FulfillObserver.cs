/*
 * Watches two tile-collection conditions and raises Fulfilled when a fulfillment event finds both
 * fulfilled. The basket polls IsFulfilling and IsFulfilled to work out whether it is executing.
 * StartListenConditions and StopListenConditions add and remove the same handler on both
 * conditions, so calls must be paired.
 */
using Game.Scripts.Conditions;

namespace Game.Scripts.BasketWithBerriesMechanic.BasketWithBerriesComponents
{
    public class FulfillObserver
    {
        public TileCollectionCondition LeftCondition { get; set; }
        public TileCollectionCondition RightCondition { get; set; }

        public System.Action Fulfilled;

        public bool IsFulfilling => LeftCondition.AnyFlyerInMovement || RightCondition.AnyFlyerInMovement;
        public bool IsFulfilled => LeftCondition.Fulfilled && RightCondition.Fulfilled;
        bool IsAllConditionFulfilled => LeftCondition.Fulfilled && RightCondition.Fulfilled;

        public void StartListenConditions()
        {
            LeftCondition.TileConditionFulfilled += OnConditionFulfilled;
            RightCondition.TileConditionFulfilled += OnConditionFulfilled;
        }

        public void StopListenConditions()
        {
            LeftCondition.TileConditionFulfilled -= OnConditionFulfilled;
            RightCondition.TileConditionFulfilled -= OnConditionFulfilled;
        }

        private void OnConditionFulfilled(string tag)
        {
            // Either side can finish first; only an event that finds both fulfilled raises
            // Fulfilled, and a later event while both stay fulfilled raises it again.
            if (IsAllConditionFulfilled)
            {
                Fulfilled?.Invoke();
            }
        }
    }
}
