/*
 * Swaps clockwise and counter-clockwise culling, since mirroring reverses triangle winding; any
 * other cull mode is returned unchanged.
 */
using Ixtarex.Engine;

namespace Game.Utils
{
	public static class CullModeExtension
	{
		public static CullMode Mirrored(this CullMode cullMode)
		{
			switch (cullMode)
			{
				case CullMode.Clockwise: return CullMode.CounterClockwise;
				case CullMode.CounterClockwise: return CullMode.Clockwise;
				default: return cullMode;
			}
		}
	}
}
