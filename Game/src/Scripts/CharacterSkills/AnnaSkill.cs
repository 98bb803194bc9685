/*
 * Delays each tile's action so the skill's tiles act two at a time, one TileActionDuration step
 * per pair.
 */
using Ixtarex.Engine;
using Game.Components;
using System.ComponentModel;
using Game.Scripts.TapLogic;
using Game.CharacterSkills;

namespace Game.Scripts.CharacterSkills
{
	[Component("Scripts/Character Skills/Anna")]
	public class AnnaSkill : SeekerSkill
	{
		public override Time CalcDelay(Tile tile, int affectedTilesCount)
		{
			int tileIndex = affectedTiles.FindIndex(x => x == tile);

			// Integer division pairs indices: 0 and 1 get step 0, 2 and 3 get step 1.
			return TileActionOffset + TileActionDuration * (tileIndex / numOfBallsThrownTheSameTime);
		}

		int numOfBallsThrownTheSameTime = 2;
	}
}
