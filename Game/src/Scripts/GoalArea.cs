/*
 * An area whose tiles always finish with the Collect ending action.
 */
using Ixtarex.Engine;

namespace Game.Scripts {

	[Component("Scripts/GoalArea",false)]
	public class GoalArea : AreaBase {
		public override TapLogic.EndingAction GetActionOnEnd(Tile tile) {
			return TapLogic.EndingAction.Collect;
		}
	}
}
