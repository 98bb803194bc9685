// Stand-in for the Ixtarex engine's CollisionLayer: index of a row of BasePhysics.CollisionMatrix (native engine library absent).
namespace Ixtarex.Engine
{
	public enum CollisionLayer
	{
		Default = 0,
		GroundLayer = 1,
		None = 31,
	}
}
