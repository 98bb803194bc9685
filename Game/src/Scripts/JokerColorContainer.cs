/*
 * A joker tile that turns into the color container version of a spawned tile.
 */
using Game.DataTables;
using Ixtarex.Engine;

namespace Game.Scripts {

	[Component("Scripts/JokerColorContainer",false)]
	public class JokerColorContainer : JokerTile {
		public override ItemData GetTileData() => JokerDataFactory.GetJokerColorContainerData();
	}
}
