/*
 * Board component for the berry basket. It wires a FulfillObserver to a Collector and an
 * AnimationController, so that once both lid conditions are fulfilled the basket tile is collected
 * and the collect animation plays, each after its own delay. As an IBoardActivity it reports
 * IsExecuting: true while a tile flies toward either lid, and still true once both conditions are
 * fulfilled. OnStart and OnStop add and remove the same handlers, so they must run in pairs.
 */
using Game.BoardElements;
using Game.Scripts.BasketWithBerriesMechanic.BasketWithBerriesComponents;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts.BasketWithBerriesMechanic
{
    [Component("Scripts/LevelMechanics/BasketWithBerries/BasketWithBerries")]
    public class BasketWithBerries : Component, IBoardActivity
    {
        public BasketWithBerriesData Data { get; set; }

        public FulfillObserver FulfillObserver { get; set; }
        public Collector Collector { get; set; }
        public AnimationController AnimationController { get; set; }

        public bool IsExecuting => FulfillObserver.IsFulfilling || FulfillObserver.IsFulfilled;

        System.EventHandler onExecutingChanged;
        /// <summary>
        /// Last IsExecuting value OnUpdate has seen. It starts false, so a basket that is already
        /// executing on its first update raises the event once.
        /// </summary>
        bool wasExecuting;

        public event System.EventHandler OnExecutingChanged
        {
            add { onExecutingChanged += value; }
            remove { onExecutingChanged -= value; }
        }

        #region MonoBehavior

        public override void OnStart()
        {
            FulfillObserver?.StartListenConditions();

            // Both handlers run from the same Fulfilled call.
            FulfillObserver.Fulfilled += Collector.Collect;
            FulfillObserver.Fulfilled += AnimationController.PlayCollectAnimation;
        }

        public override void OnStop()
        {
            FulfillObserver?.StopListenConditions();

            FulfillObserver.Fulfilled -= Collector.Collect;
            FulfillObserver.Fulfilled -= AnimationController.PlayCollectAnimation;
        }

        /// <summary>
        /// The lid conditions raise nothing when a tile starts or ends its flight, so a change of
        /// IsExecuting is noticed here and passed on to the subscribers.
        /// </summary>
        public override void OnUpdate()
        {
            if (IsExecuting != wasExecuting)
            {
                // The two values differ, so flipping the stored bool brings it in line with
                // IsExecuting.
                wasExecuting = !wasExecuting;
                onExecutingChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        #endregion
    }

    public class BasketWithBerriesData
    {
        public Conditions.TileCollectionCondition LeftLidCondition { get; set; }
        public Conditions.TileCollectionCondition RightLidCondition { get; set; }
    }
}
