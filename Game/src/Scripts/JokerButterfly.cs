/*
 * A joker tile that turns into the butterfly version of a spawned tile.
 */
using Game.DataTables;
using Ixtarex.Engine;

namespace Game.Scripts {

	[Component("Scripts/JokerButterfly",false)]
	public class JokerButterfly : JokerTile {
		public override ItemData GetTileData() => JokerDataFactory.GetJokerButterflyData();
	}
}
