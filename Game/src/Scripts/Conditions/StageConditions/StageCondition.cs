/*
 * Base class for conditions that should make progress only during one stage of a staged level.
 * SetStage assigns the stage, OnStart looks up the level, and subclasses call IsConditionActive
 * before counting progress. With RestrictToStage false, the condition is enabled at start and
 * counts in every stage.
 */
using Game.Scripts.Stages;
using Ixtarex.Aspects;

namespace Game.Scripts.Conditions.StageConditions
{
    public class StageCondition : Condition, IFastAccess
    {
        public bool RestrictToStage { get; set; } = true;

        protected Stage conditionStage;
        protected StagedLevel stagedLevel;
        protected bool conditionActive = false;

        public void SetStage(Stage conditionStage)
        {
            this.conditionStage = conditionStage;
        }

        public override void OnStart()
        {
            base.OnStart();
            stagedLevel = World.GetGlobalComponent<StagedLevel>();

            if (!RestrictToStage)
            {
                EnableCondition();
            }
        }

        public override void OnStop()
        {
            DisableCondition();
        }

        public virtual void EnableCondition()
        {
            conditionActive = true;
        }

        protected bool IsConditionActive()
        {
            // && binds tighter than ||. An unrestricted condition is always active, while a
            // restricted one must be enabled, have a stage and a level, and its stage must be the
            // current one.
            return !RestrictToStage || conditionActive && conditionStage != null && stagedLevel != null && conditionStage == stagedLevel.CurrentStage;
        }

        protected virtual void DisableCondition()
        {
            conditionActive = false;
        }
    }
}
