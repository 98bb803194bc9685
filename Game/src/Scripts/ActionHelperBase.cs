/*
 * Base class for in-level helpers: each optimized update, a subclass's Help runs only when the
 * shared gameplay gate and the subclass's own condition both pass. OnStart and OnOptimizedUpdate
 * are sealed; subclasses hook in through OnStartActionHelper, after the global components are
 * cached, and OnUpdateActionHelper, after the help check.
 */
using Game.Scripts;
using Game.Characters;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Stages;

namespace Game.Scripts {
    public abstract class ActionHelperBase : OptimizedComponent {
        #region FIELDS

        private GameLogic gameLogic;
        private Level level;
        private StagedLevel stagedLevel;

        private CharacterManager characterManager;

        #endregion


        #region ABSTRACT METHODS

        protected abstract bool CheckActionHelperConditions();
        protected abstract void Help();

        #endregion


        #region LIFECYCLE

        public sealed override void OnStart() {
            base.OnStart();
            gameLogic = World.GetGlobalComponent<GameLogic>();
            level = World.GetGlobalComponent<Level>();
            stagedLevel = World.GetGlobalComponent<StagedLevel>();
            characterManager = World.GetGlobalComponent<CharacterManager>();

            //Order matters
            OnStartActionHelper();
        }
        protected virtual void OnStartActionHelper() { }

        public sealed override void OnOptimizedUpdate() {
            // Short-circuit evaluation means the subclass condition is not evaluated while the
            // shared gate is closed.
            if (CheckConditions() && CheckActionHelperConditions()) {
                Help();
            }

            //Order matters
            OnUpdateActionHelper();
        }
        protected virtual void OnUpdateActionHelper() { }

        #endregion


        #region METHODS

        /// <summary>
        /// Open only while no collection is running and the level has started but not ended. A
        /// missing StagedLevel counts as not in transition, and the character must be absent or
        /// have its skill idle.
        /// </summary>
        private bool CheckConditions() {
            return !level.IsCollecting
                   && gameLogic.IsLevelStarted
                   && !gameLogic.IsLevelEnded
                   && !(stagedLevel?.IsInTransition ?? false)
                   && (characterManager.Character == null || characterManager.Character.Skill.State == CharacterSkill.CharacterSkillState.Idle);
        }

        #endregion
    }
}
