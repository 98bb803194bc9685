/*
 * Delays each tile by its angle around the area's first position, so the action sweeps around that
 * point across TileActionDuration.
 */
using Ixtarex.Engine;
using Game.Components;
using Game.Utils;
using Game.Scripts.TapLogic;
using Game.CharacterSkills;

namespace Game.Scripts.CharacterSkills
{
	[Component("Scripts/Character Skills/Cogsworth")]
	public class CogsworthSkill : PaintAreaSkill
	{
		public override Time CalcDelay(Tile tile, int affectedTilesCount)
		{
			var firstTilePosition = AreaOfEffect?.GetFirstAreaPosition() ?? Vector3.Zero;

			var direction = new Vector2(tile.GameObject.WorldPosition - firstTilePosition);
			direction.Normalize();

			// A tile on the first position gives a NaN direction and angle zero; InvLerpClamped
			// maps 0 to 2π onto 0 to 1 of the duration.
			var angle = direction.IsNaN ? Angle.Zero : -GameMath.Atan2(direction.Y, direction.X) + Angle.Pi * 0.5f;
			var angleRelative = GameMathExtension.InvLerpClamped(Angle.Zero.Radians, (float)System.Math.PI * 2, angle.Normalize().Radians);

			var delay = TileActionOffset + TileActionDuration * angleRelative;

			return delay;
		}
	}
}
