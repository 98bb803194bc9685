/*
 * Turns the eight-way Direction enum into a unit Vector2, a degree value, an Angle, or a rotation
 * Quaternion about a caller-given axis. ToQuaternion calls ToAngle, which calls ToDegrees, so
 * those three share one degree table while ToVector2 keeps its own. Any value outside the eight
 * members throws NotSupportedException.
 */
using System;
using Ixtarex.Engine;

namespace Game.Utils
{
	public static class DirectionUtils
	{	
		public static Vector2 ToVector2(this Direction direction)
		{
			switch (direction)
			{
				case Direction.Up: return new Vector2(0, 1);
				// Diagonals are normalized so every returned vector has length 1; (1, 1) becomes
				// roughly (0.707, 0.707).
				case Direction.UpRight: return new Vector2(1, 1).GetNormalized();
				case Direction.Right: return new Vector2(1, 0);
				case Direction.DownRight: return new Vector2(1, -1).GetNormalized();
				case Direction.Down: return new Vector2(0, -1);
				case Direction.DownLeft: return new Vector2(-1, -1).GetNormalized();
				case Direction.Left: return new Vector2(-1, 0);
				case Direction.UpLeft: return new Vector2(-1, 1).GetNormalized();
				default: throw new NotSupportedException($"Unknown {nameof(Direction)}: {direction}");
			}
		}

		public static Quaternion ToQuaternion(this Direction direction, Vector3 axis)
		{
			Angle angle = direction.ToAngle();
			Quaternion quaternion = Quaternion.FromAngleAxis(angle, axis);
			return quaternion;
		}
		
		public static Angle ToAngle(this Direction direction)
		{
			float degrees = direction.ToDegrees();
			Angle angle = Angle.FromDegrees(degrees);
			return angle;
		}

		public static float ToDegrees(this Direction direction)
		{
			switch (direction)
			{
				// Degrees count from Left at 0 in 45-degree steps, reaching Up at 90 and Right at
				// 180.
				case Direction.Left: return 0;
				case Direction.UpLeft: return 45;
				case Direction.Up: return 90;
				case Direction.UpRight: return 135;
				case Direction.Right: return 180;
				case Direction.DownRight: return 225;
				case Direction.Down: return 270;
				case Direction.DownLeft: return 315;
				default: throw new NotSupportedException($"Unknown {nameof(Direction)}: {direction}");
			}
		}
	}
}
