/*
 * A joker tile that turns into the puffy fish version of a spawned tile.
 */
using Game.DataTables;
using Ixtarex.Engine;

namespace Game.Scripts {

	[Component("Scripts/JokerPuffyFish",false)]
	public class JokerPuffyFish : JokerTile {
		public override ItemData GetTileData() => JokerDataFactory.GetJokerPuffyFishData();
	}
}
