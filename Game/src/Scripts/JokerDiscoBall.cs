/*
 * A joker tile that turns into the disco ball powerup version of a spawned tile.
 */
using Game.DataTables;
using Ixtarex.Engine;

namespace Game.Scripts {

	[Component("Scripts/JokerDiscoBall",false)]
	public class JokerDiscoBall : JokerTile {
		public override ItemData GetTileData() => JokerDataFactory.GetJokerDiscoBallData();
	}
}
