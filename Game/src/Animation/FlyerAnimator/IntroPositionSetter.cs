/*
 * When the component starts, copies the configured intro position onto the flyer parameter
 * override of the Tile on the same object.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Scripts;

namespace Game.Animation.FlyerAnimator
{
	public class IntroPositionSetter : Component, IFastAccess
	{
		public Vector3 IntroPosition { get; set; }
		public override void OnStart()
		{
			Tile tile = GetComponent<Tile>();

			tile.FlyerParamsOverride.IntroPosition = IntroPosition;
		}
	}
}
