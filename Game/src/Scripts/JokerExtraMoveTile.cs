/*
 * A joker tile that turns into a randomly chosen extra-move tile.
 */
using Game.DataTables;
using Ixtarex.Engine;

namespace Game.Scripts {

	[Component("Scripts/JokerExtraMoveTile",false)]
	public class JokerExtraMoveTile : JokerTile {
		public override ItemData GetTileData() => JokerDataFactory.GetJokerExtraMoveData();
	}
}
