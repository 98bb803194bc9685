/*
 * Declares an empty component type with no fields or behaviour of its own.
 */
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Scripts
{
	class FootPrint : Component, IFastAccess
	{
	}
}
