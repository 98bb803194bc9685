/*
 * Drives a crab whose parent object carries a collection condition and a rope. While the condition
 * progresses, the label shows how many items remain and a celebration plays. Once the condition is
 * fulfilled, it is removed, the crab counts as executing and it jumps, waiting for the board to
 * unfreeze if needed. The prepare-skill event then cuts the parent's rope, ends execution and
 * destroys the parent after DestroyAfterCutTime.
 */
using Game.Components;
using Game.Labels;
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Crab")]
    public class CrabAnimationController : CharacterAnimationController, IFastAccess
    {
        public LabelText LabelText { get; set; }
        public LabelTile LabelTile { get; set; }
        public Time DestroyAfterCutTime { get; set; } = Time.FromSeconds(3.0f);

        public bool IsFulfilled { get; private set; } = false;

        public override bool IsExecuting => isExecuting;

        private EventManager eventManager;
        private ConditionHandler conditionHandler;
        private Condition condition;

        public override void OnStart()
        {
            base.OnStart();

            // The condition and its handler live on the parent object, and every handler
            // subscribed below uses them.
            conditionHandler = GameObject.Parent.GetComponent<ConditionHandler>();
            condition = GameObject.Parent.GetComponent<Condition>();
            condition.PropertyChanged += Condition_PropertyChanged;

            conditionHandler.ConditionFulfilled += ConditionHandler_ConditionFulfilled;

            OnPrepareSkillEvent += CrabAnimationController_OnPrepareSkillEvent;

            eventManager = World.GetGlobalComponent<EventManager>();

            // Only a TileCollectionCondition gives an icon; any other condition leaves the tile
            // type null.
            LabelTile.TileType = IconType();
            UpdateCounter();
        }

        private void Condition_PropertyChanged(Component sender, string propertyName)
        {
            if (propertyName == nameof(Condition.Progress))
            {
                UpdateCounter();
                PlayCelebrate(false);
            }
        }

        private void ConditionHandler_ConditionFulfilled()
        {
            isExecuting = true;
            IsFulfilled = true;

            // Unsubscribed at once, so this handler runs at most once.
            conditionHandler.ConditionFulfilled -= ConditionHandler_ConditionFulfilled;
            GameObject.Parent.RemoveComponent(condition);

            if (World.GetGlobalComponent<Level>().Frozen)
            {
                // A frozen board postpones the jump; CutAnimation removes itself from
                // OnUnfreezeBoard, so it runs for one unfreeze only.
                eventManager.OnUnfreezeBoard += CutAnimation;
            } 
            else
            {
                CutAnimation();
            }
        }

        private void CutAnimation()
        {
            ForceAnimation("jump");
            eventManager.OnUnfreezeBoard -= CutAnimation;
        }

        private void CrabAnimationController_OnPrepareSkillEvent()
        {
            // First throws if the parent has no Catenary2D; the cutter is optional, and the cut
            // starts from the skill flyer's global start position.
            Catenary2D catenary2D = GameObject.Parent.AllComponents.OfType<Catenary2D>().First();
            GameObject.Parent.GetComponent<CatenaryCutter>()?.CutTheRope(catenary2D, SkillFlyerGlobalStartPosition);

            isExecuting = false;

            DelayedDestroy();
        }

        /// <summary>
        /// Waits DestroyAfterCutTime and then destroys the parent; any exception is swallowed,
        /// since an async void method has no caller to observe it.
        /// </summary>
        private async void DelayedDestroy()
        {
            try
            {
                await Task.Delay((int)DestroyAfterCutTime.Milliseconds);
                GameObject?.Parent?.Destroy();
            }
            catch
            {

            }
        }

        private string IconType()
        {
            return GameObject?.Parent != null && condition is TileCollectionCondition tileCollectionCondition ? tileCollectionCondition.TileTypeToCollect : null;
        }

        private void UpdateCounter()
        {
            if (LabelText == null)
            {
                return;
            }

            string text = string.Empty;
            int remaining = condition.GetRemaining();
            // A count of zero or less shows an empty label, while three remaining shows "3".
            if (remaining > 0)
            {
                text = remaining.ToString();
            }
            LabelText.Text = text;
        }
    }
}
