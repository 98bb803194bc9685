/*
 * Waits for its ConditionHandler to report fulfilment, then makes the tile tappable, takes it out
 * of magnetic and sends it to the world's FreeBlastTapLogic as a deferred tap. Until then an
 * optional label shows how much of the first tile condition remains. OnStart subscribes to both
 * events and OnStop unsubscribes the same cached condition.
 */
using Game.Labels;
using Game.Scripts.Conditions;
using Ixtarex.Engine;

namespace Game.Scripts.TapLogic
{
    [Component("Scripts/TapLogic/Conditional Tap", false)]
    public class ConditionalTap : Component
    {
        private Tile tile;
        private FreeBlastTapLogic tapLogic;
        private TileCollectionCondition tileCollectionCondition;

        public ConditionHandler ConditionHandler { get; set; }
        public bool ShowRemainingCounter { get; set; }
        public LabelText LabelText { get; set; }

        public override void OnStart()
        {
            ConditionHandler.ConditionFulfilled += ConditionFulfilled;

            // The handler must have at least one tile condition, and only the first one drives the
            // counter.
            tileCollectionCondition = ConditionHandler.TileConditions[0];
            tileCollectionCondition.PropertyChanged += TileConditionPropertyChanged;
            tile = GetComponent<Tile>();
            tapLogic = World.GetGlobalComponent<FreeBlastTapLogic>();

            UpdateCounter();
        }

        public override void OnStop()
        {
            ConditionHandler.ConditionFulfilled -= ConditionFulfilled;
            tileCollectionCondition.PropertyChanged -= TileConditionPropertyChanged;
        }

        private void TileConditionPropertyChanged(Component sender, string propertyName)
            => UpdateCounter();

        private void ConditionFulfilled()
        {
            tile.IsTappable = true;
            tile.IsInMagnetic = false;

            tapLogic.DeferredTap(tile, false);
        }

        private void UpdateCounter()
        {
            if (LabelText != null)
            {
                string text = string.Empty;
                if (ShowRemainingCounter)
                {
                    int remaining = tileCollectionCondition.GetRemaining();

                    // A remaining count of zero or less clears the label, so the number disappears
                    // once the condition is met.
                    if (remaining > 0)
                    {
                        text = remaining.ToString();
                    }
                }

                LabelText.Text = text;
            }
        }
    }
}
