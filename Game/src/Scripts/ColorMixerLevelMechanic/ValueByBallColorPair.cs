/*
 * Value-type entry pairing one ball color with a value of type T.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.ColorMixerLevelMechanic
{
	public struct ValueByBallColorPair<T>
	{
		public Game.Utils.BallColorUtils.BallColor BallColor { get; set; }

		public T Value { get; set; }
	}
}
