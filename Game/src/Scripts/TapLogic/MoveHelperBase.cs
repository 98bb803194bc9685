/*
 * Base for action helpers that act only on an idle board. It caches the tap logic, level and input
 * handler at start, then lets subclasses add their own start work and conditions.
 */
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Game.Scripts.TapLogic
{
    public abstract class MoveHelperBase : ActionHelperBase
    {
        private FreeBlastTapLogic tapLogic;
        private Level level;
        private InputHandler inputHandler;

        protected abstract bool CheckMoveHelperConditions();

        /// <summary>
        /// Subclasses add start work through OnStartMoveHelper, which runs after these fields are
        /// set.
        /// </summary>
        protected override void OnStartActionHelper()
        {
            tapLogic = World.GetGlobalComponent<FreeBlastTapLogic>();
            level = World.GetGlobalComponent<Level>();
            inputHandler = World.GetGlobalComponent<InputHandler>();

            OnStartMoveHelper();
        }

        protected virtual void OnStartMoveHelper()
        {
        }

        /// <summary>
        /// The subclass check runs last and only if every shared idle-board check passed.
        /// </summary>
        protected override bool CheckActionHelperConditions()
        {
            return tapLogic.IsTimeToHelp
                && tapLogic.CurrentSelectionCluster == null
                && !level.AreTilesMoving
                && !inputHandler.InputBlocked
                && CheckMoveHelperConditions();
        }
    }
}
